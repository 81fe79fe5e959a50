/*
 * Attaches and releases WinForms controls; ref parameters let an implementation replace the
 * caller's Control reference.
 */
using System.Windows.Forms;
using VisualJS.Kernel;
using VisualJS.Service;
using VisualJS.Web.Forms;

namespace ControlHooks
{
    interface IControlProcessor
    {
        void AttachControl(ref Control c);
        void ReleaseControl(ref Control c);
    }
}
