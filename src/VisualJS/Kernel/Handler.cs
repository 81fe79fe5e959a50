using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using PokeIn.Internal;
using VisualJS.Service;
using VisualJS.Web.Forms;

namespace VisualJS.Kernel
{
    /// <summary>
    /// The client description of one control: what the client needs to build it, with the
    /// descriptions of its children.
    /// </summary>
    public class Handler
    {
        /// <summary>
        /// The control's client object: the form's name, or a child's path under the form with
        /// the names joined by 'é', as Controller.GetControl resolves it.
        /// </summary>
        internal string Name;
        internal string Kind;
        internal Rectangle Bounds;
        internal string Text;
        internal bool Visible;
        internal bool Enabled;
        internal List<Handler> Children = new List<Handler>();
        /// <summary>
        /// The context menu scripts of the control and its children.
        /// </summary>
        internal string Menus = "";

        /// <summary>
        /// Describes the control and those of its children that are service handles; a
        /// VisualJS context menu is rendered and bound to the control it sits on.
        /// </summary>
        internal static Handler Describe(Control control, string name, string kind, bool visible)
        {
            Handler handler = new Handler { Name = name, Kind = kind, Bounds = control.Bounds, Text = control.Text, Visible = visible, Enabled = control.Enabled };
            Web.Forms.ContextMenu menu = control.ContextMenu as Web.Forms.ContextMenu;
            if (menu != null)
            {
                menu.HostControl = control;
                handler.Menus = global::Menus.ContextMenuScripts.GetMenuScript(menu, name + "Ctx", name);
            }
            string parent = control is Web.Forms.Form ? "" : name;
            foreach (Control child in control.Controls)
            {
                Control c = child;
                IHandle service = c as IHandle;
                if (service != null && global::Controls.ControlHandleDetector.IsServiceHandle(ref c))
                {
                    Handler childHandler;
                    service.Handle(out childHandler, parent);
                    handler.Children.Add(childHandler);
                    handler.Menus += childHandler.Menus;
                }
            }
            return handler;
        }

        internal string Script()
        {
            StringBuilder s = new StringBuilder("{name:\"").Append(PokeIn.JSON.Tidy(Name))
                .Append("\",kind:\"").Append(Kind)
                .Append("\",bounds:[").Append(Bounds.X).Append(',').Append(Bounds.Y).Append(',').Append(Bounds.Width).Append(',').Append(Bounds.Height)
                .Append("],text:\"").Append(PokeIn.JSON.Tidy(Text))
                .Append("\",visible:").Append(Visible ? "true" : "false")
                .Append(",enabled:").Append(Enabled ? "true" : "false")
                .Append(",children:[");
            for (int i = 0; i < Children.Count; i++)
            {
                if (i > 0) s.Append(',');
                s.Append(Children[i].Script());
            }
            return s.Append("]}").ToString();
        }

        /// <summary>
        /// Writes the form's description into the module: the module takes the form's name and
        /// the script that declares the form, its children and their context menus.
        /// </summary>
        internal static void WriteModule(Web.Forms.Form form, ref Handler handler, ref ModuleDefiner module, bool newCode)
        {
            module.ModuleName = form.Name;
            if (newCode) module.Code = new StringBuilder();
            module.Code.Append("var " + form.Name + "=" + PokeIn.JSON.Method("VisualJS.Form", new JSON(handler.Script())) + ";");
            module.Code.Append(handler.Menus);
        }
    }
}
