/*
 * Control extension: edits code through a by-ref StringBuilder, and exposes a commit callback and
 * a DesignMode flag.
 */
using System.Text;
using VisualJS.Web.Forms;

namespace VisualJS.Service
{
    public interface IExtendedControl
    {
        void Extend(ref StringBuilder code);
        RenderDelegate OnCommit { get; }
        bool DesignMode { get; }
    }
}
