/*
 * COM-visible delegate for a job that is run against a WinForms Control.
 */
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace VisualJS.Service
{
    [ComVisible(true)]
    public delegate void RenderJob(Control c);
}
