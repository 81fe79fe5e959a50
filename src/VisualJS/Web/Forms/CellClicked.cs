/*
 * Handler signature that reports a clicked cell by its row and column indexes.
 */
using System.Drawing.Design;
using System.Windows.Forms;
using VisualJS.Service;

namespace VisualJS.Web.Forms
{
    public delegate void CellClickedEventHandler(int row, int column);
}
