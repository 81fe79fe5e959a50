using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Comet.Sessions;
using PokeIn.Comet;
using VisualJS.Charts;
using VisualJS.Kernel;
using VisualJS.Service;

namespace VisualJS.Web.Forms
{
    /// <summary>
    /// A panel on a form's client; a Chart draws on it.
    /// </summary>
    public class Panel : System.Windows.Forms.Panel, IHandle, ClientBridge.IClientControl
    {
        /// <summary>
        /// The chart drawn on the panel.
        /// </summary>
        internal Chart chart;
        /// <summary>
        /// The client's last click on the chart: the serie's name, "_P_" and the point index.
        /// </summary>
        internal string clickedData = "";
        string clientId;
        bool visible = true;
        List<RenderJob> renderJobs = new List<RenderJob>();

        public int ZOrder { get; set; }

        public string NameTip
        {
            get { return Name; }
        }

        /// <summary>
        /// Set while a client's value is applied, so that it is not sent back.
        /// </summary>
        internal bool CallingGarbage { get; set; }

        public EventOrigin OriginOfEvent
        {
            get { return CallingGarbage ? EventOrigin.Client : EventOrigin.Internal; }
        }

        /// <summary>
        /// Where the client's mouse event data arrives.
        /// </summary>
        internal string Value
        {
            get { return clickedData; }
            set { clickedData = value; }
        }

        /// <summary>
        /// The client of the panel's form.
        /// </summary>
        public string ClientID
        {
            get
            {
                Form form = FindForm() as Form;
                return form != null ? form.ClientID : clientId;
            }
            set { clientId = value; }
        }

        public string OriginalName
        {
            get { return Name; }
        }

        public List<RenderJob> PreRenderJobQue
        {
            get { return renderJobs; }
        }

        /// <summary>
        /// The panel's client object: its path under the form, names joined by 'é'.
        /// </summary>
        internal string ClientObject
        {
            get
            {
                string path = Name;
                for (Control parent = Parent; parent != null && !(parent is System.Windows.Forms.Form); parent = parent.Parent)
                    path = parent.Name + "é" + path;
                return path;
            }
        }

        public void SendToClient(string message)
        {
            if (FormRegistry.ProcessControlUpdate(this)) return;
            CometWorker.SendToClient(ClientID, message);
        }

        public void SendToClient(ref StringBuilder message)
        {
            SendToClient(message.ToString());
        }

        public new void Handle(out Handler handler, string parentControl)
        {
            foreach (RenderJob job in renderJobs.ToArray()) job(this);
            renderJobs.Clear();
            handler = Handler.Describe(this, parentControl == "" ? Name : parentControl + "é" + Name, "Panel", visible);
        }

        /// <summary>
        /// Calls the function of the panel's client chart object.
        /// </summary>
        public void ExecJS(string function, params object[] args)
        {
            SendToClient(PokeIn.JSON.Method(ClientObject + ".chart." + function, args));
        }

        /// <summary>
        /// Calls the global client function with the panel's client object first.
        /// </summary>
        public void RunScript(string function, params object[] args)
        {
            object[] all = new object[args.Length + 1];
            all[0] = new JSON(ClientObject);
            args.CopyTo(all, 1);
            SendToClient(PokeIn.JSON.Method(function, all));
        }

        void SendChange(string property, object value)
        {
            Form form = FindForm() as Form;
            if (form != null && form.OnClient && !CallingGarbage) SendToClient(PokeIn.JSON.Method(ClientObject + ".set", property, value));
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            SendChange("Text", Text);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            SendChange("Size", new[] { Width, Height });
        }

        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);
            SendChange("Location", new[] { Left, Top });
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            SendChange("Enabled", Enabled);
        }

        /// <summary>
        /// Visible reads false while the form has no window, so the panel keeps its own.
        /// </summary>
        protected override void SetVisibleCore(bool value)
        {
            visible = value;
            base.SetVisibleCore(value);
            SendChange("Visible", value);
        }

        public void OnEvents(object sender, string extra, EventType e)
        {
            switch (e)
            {
                case EventType.SizeChanged: OnSizeChanged(EventArgs.Empty); break;
                case EventType.LocationChanged: OnLocationChanged(EventArgs.Empty); break;
                case EventType.Enter: OnEnter(EventArgs.Empty); break;
                case EventType.Leave: OnLeave(EventArgs.Empty); break;
                case EventType.DoubleClick: OnDoubleClick(EventArgs.Empty); break;
                case EventType.KeyDown: OnKeyDown(new KeyEventArgs((Keys)Enum.Parse(typeof(Keys), extra))); break;
                case EventType.KeyUp: OnKeyUp(new KeyEventArgs((Keys)Enum.Parse(typeof(Keys), extra))); break;
            }
        }

        public void OnMouseEvents(object sender, MouseEventArgs a, EventType e)
        {
            switch (e)
            {
                case EventType.MouseDown: OnMouseDown(a); break;
                case EventType.MouseUp:
                    OnMouseUp(a);
                    OnClick(a);
                    OnMouseClick(a);
                    break;
                case EventType.MouseWheel: OnMouseWheel(a); break;
            }
        }
    }
}
