/*
 * Produces a Handler through an out parameter for a parent name, and exposes z-order, name tip and
 * event origin.
 */
using VisualJS.Kernel;

namespace VisualJS.Service
{
    public interface IHandle
    {
        void Handle(out Handler handler, string parentControl);
        int ZOrder { set; get; }
        string NameTip { get; }
        EventOrigin OriginOfEvent { get; }
    }
}
