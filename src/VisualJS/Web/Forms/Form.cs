using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Comet.Sessions;
using PokeIn.Comet;
using PokeIn.Internal;
using VisualJS.Kernel;
using VisualJS.Service;

namespace VisualJS.Web.Forms
{
    /// <summary>
    /// A form served to one client. The server keeps it as a Windows Forms form without a
    /// window; the client builds it from its description, raises its events and sets its values
    /// through the Controller, and changes made by server code are sent to the client.
    /// </summary>
    public class Form : System.Windows.Forms.Form, ClientBridge.IClientControl
    {
        /// <summary>
        /// The form's id.
        /// </summary>
        internal long formId;
        /// <summary>
        /// The client id.
        /// </summary>
        internal string clientId;
        internal ConnectionDetails connection;
        /// <summary>
        /// Set for the form a client gets when it connects.
        /// </summary>
        internal bool isConnectForm;
        internal bool isActive;
        internal bool MessageBoxScriptSent;
        internal ModuleQueue moduleQueue = new ModuleQueue();
        /// <summary>
        /// The form's OnMessage handlers.
        /// </summary>
        internal OnMessage messageHandlers;
        /// <summary>
        /// Set once Show has registered the form with its client.
        /// </summary>
        internal bool shown;
        List<RenderJob> renderJobs = new List<RenderJob>();

        /// <summary>
        /// Client modules queued to follow the form's own code.
        /// </summary>
        internal sealed class ModuleQueue
        {
            internal List<ModuleDefiner> modules = new List<ModuleDefiner>();
        }

        /// <summary>
        /// Called when the client calls back the form (vjThreadMethod9).
        /// </summary>
        public RenderDelegate OnCallBack;

        /// <summary>
        /// The screen widths the form is meant for, when the application has several forms.
        /// </summary>
        public ScreenWidth PreferredScreenSize { get; set; }

        /// <summary>
        /// The form is meant for touch screens, when the application has several forms.
        /// </summary>
        public bool TouchPreferred { get; set; }

        public Form(string clientId)
        {
            this.clientId = clientId;
            formId = FormRegistry.NextRequestId();
            Name = GetType().Name;
        }

        /// <summary>
        /// A form for the client of the current form context.
        /// </summary>
        public Form()
            : this(CurrentClientId())
        {
        }

        /// <summary>
        /// The client id of the current thread's form context, "" when there is none.
        /// </summary>
        public static string CurrentClientId()
        {
            object id = Thread.GetData(Thread.GetNamedDataSlot("VJS_FRAMEID"));
            return id == null ? "" : id.ToString();
        }

        public string ClientID
        {
            get { return clientId; }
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

        public ConnectionDetails GetConnectionDetails()
        {
            if (connection == null) FormRegistry.GetConnection(clientId, out connection);
            return connection;
        }

        /// <summary>
        /// Set while a client's value is applied, so that it is not sent back.
        /// </summary>
        internal bool CallingGarbage { get; set; }

        /// <summary>
        /// The client has the form.
        /// </summary>
        internal bool OnClient
        {
            get { return isConnectForm || shown; }
        }

        public void SendToClient(string message)
        {
            if (FormRegistry.ProcessControlUpdate(this)) return;
            CometWorker.SendToClient(clientId, message);
        }

        public void SendToClient(ref StringBuilder message)
        {
            SendToClient(message.ToString());
        }

        /// <summary>
        /// Runs the queued render jobs and describes the form with its children.
        /// </summary>
        public new void Handle(out Handler handler)
        {
            foreach (RenderJob job in renderJobs.ToArray()) job(this);
            renderJobs.Clear();
            handler = Handler.Describe(this, Name, "Form", true);
        }

        /// <summary>
        /// Sends the form to its client, shown in the client's element target.
        /// </summary>
        public void Show(string target)
        {
            Show(target, false);
        }

        /// <summary>
        /// With renderOnly the form is rendered, but neither registered nor sent.
        /// </summary>
        public void Show(string target, bool renderOnly)
        {
            Form form = this;
            if (!renderOnly) FormRegistry.RegisterForm(clientId, ref form);
            ModuleDefiner module;
            FormRegistry.BuildModuleScript(ref form, out module);
            if (renderOnly) return;
            shown = true;
            SendToClient(module.Code.ToString() + PokeIn.JSON.Method(Name + ".show", target));
        }

        /// <summary>
        /// Raised by messages sent to the forms of this form's name.
        /// </summary>
        public event OnMessage OnMessage
        {
            add { messageHandlers += value; }
            remove { messageHandlers -= value; }
        }

        /// <summary>
        /// Sends a message to every open form of this form's name, this one included.
        /// </summary>
        public void Broadcast(string message, object data)
        {
            FormRegistry.BroadcastFromForm(this, ref message, ref data);
        }

        /// <summary>
        /// Sends a message to every open form of the given name.
        /// </summary>
        public static void Broadcast(string formName, string message, object data)
        {
            FormRegistry.BroadcastToGroup(formName, ref message, ref data);
        }

        void SendChange(string property, object value)
        {
            if (OnClient && !CallingGarbage) SendToClient(PokeIn.JSON.Method(Name + ".set", property, value));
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
        /// The form is shown by its client only, never as a window on the server.
        /// </summary>
        protected override void SetVisibleCore(bool value)
        {
            SendChange("Visible", value);
        }

        public void OnEvents(object sender, string extra, EventType e)
        {
            switch (e)
            {
                case EventType.Load: OnLoad(EventArgs.Empty); break;
                case EventType.SizeChanged: OnSizeChanged(EventArgs.Empty); break;
                case EventType.LocationChanged: OnLocationChanged(EventArgs.Empty); break;
                case EventType.Enter: OnEnter(EventArgs.Empty); break;
                case EventType.Leave: OnLeave(EventArgs.Empty); break;
                case EventType.DoubleClick: OnDoubleClick(EventArgs.Empty); break;
                case EventType.KeyDown: OnKeyDown(new KeyEventArgs((Keys)Enum.Parse(typeof(Keys), extra))); break;
                case EventType.KeyUp: OnKeyUp(new KeyEventArgs((Keys)Enum.Parse(typeof(Keys), extra))); break;
                case EventType.FormClosed:
                    OnFormClosed(new FormClosedEventArgs(CloseReason.UserClosing));
                    Dispose();
                    break;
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

        /// <summary>
        /// A disposed form leaves the registry.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && OnClient)
            {
                Form form = this;
                FormRegistry.UnregisterForm(clientId, ref form);
            }
            base.Dispose(disposing);
        }
    }
}
