/*
 * Handler signature that receives a ListView.Range when a range is selected.
 */
using System;
using System.Windows.Forms;

namespace VisualJS.Web.Forms
{
    public delegate void RangeSelectedEventHandler(ListView.Range range);
}
