/*
 * Static entry point that applications use to set up and drive the web forms runtime.
 * CreateApplication validates the form types, records them in FormRegistry, and creates each one
 * once to capture its ScreenInfo and run Show. It then marks setup done and builds the resource
 * bundles. The three events each keep a single subscriber in the internal handler fields. The
 * remaining members forward to CometWorker to send script commands to a client, report client
 * counts and paths, or store text values through ComponentRegister.
 */
namespace VisualJS { 
    using PokeIn.Comet;
    using System;
    using Comet.Sessions;
    using Display;
    using VisualJS.Kernel;
    using VisualJS.Service;
    using VisualJS.Web.Forms;
    using z;
    
    
    public static class Page {
        
        /// <summary>
        /// Single handler behind OnClientConnected. It is internal so that other code in this
        /// assembly can invoke it.
        /// </summary>
        internal static PokeIn.Comet.DefineClassObjects ClientConnectedHandler;
        
        internal static PokeIn.Comet.ClientDisconnectedDelegate ClientDisconnectedHandler;
        
        internal static VisualJS.FormOpenDelegate FormOpenHandler;
        
        /// <summary>
        /// Bootstrap.Touch runs before the text value is registered, which is the same order the
        /// Settings static constructor uses.
        /// </summary>
        static Page() {
            Startup.Bootstrap.Touch();
            VisualJS.Kernel.ComponentRegister.SetText(ResourceStrings.awr(56068), ResourceStrings.awr(56094), PokeIn.Comet.CometSettings.SerializationEncoding);
        }
        
        public static event PokeIn.Comet.DefineClassObjects OnClientConnected {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            add {
                // Before the new delegate is combined, the first entry of the current invocation
                // list is removed. As a result, a new subscription through this accessor replaces
                // the previous one instead of adding to it. For example, subscribing A and then B
                // leaves only B.
                if (((ClientConnectedHandler != null) 
                            && (ClientConnectedHandler.GetInvocationList().Length > 0))) {
                    ClientConnectedHandler = ((PokeIn.Comet.DefineClassObjects)(System.Delegate.Remove(ClientConnectedHandler, ClientConnectedHandler.GetInvocationList()[0])));
                }
                ClientConnectedHandler = ((PokeIn.Comet.DefineClassObjects)(System.Delegate.Combine(ClientConnectedHandler, value)));
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            remove {
                if ((ClientConnectedHandler != null)) {
                    ClientConnectedHandler = ((PokeIn.Comet.DefineClassObjects)(System.Delegate.Remove(ClientConnectedHandler, value)));
                }
            }
        }
        
        public static event PokeIn.Comet.ClientDisconnectedDelegate OnClientDisconnected {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            add {
                // Same replace-on-add rule as OnClientConnected.
                if (((ClientDisconnectedHandler != null) 
                            && (ClientDisconnectedHandler.GetInvocationList().Length > 0))) {
                    ClientDisconnectedHandler = ClientDisconnectedHandler - ((PokeIn.Comet.ClientDisconnectedDelegate)(ClientDisconnectedHandler.GetInvocationList()[0]));
                }
                ClientDisconnectedHandler = ClientDisconnectedHandler + value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            remove {
                if ((ClientDisconnectedHandler != null)) {
                    ClientDisconnectedHandler = ClientDisconnectedHandler - value;
                }
            }
        }
        
        public static event VisualJS.FormOpenDelegate OnFormOpenRequest {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            add {
                // Same replace-on-add rule: only the latest subscriber stays.
                if (((FormOpenHandler != null) 
                            && (FormOpenHandler.GetInvocationList().Length > 0))) {
                    FormOpenHandler = FormOpenHandler - ((VisualJS.FormOpenDelegate)(FormOpenHandler.GetInvocationList()[0]));
                }
                FormOpenHandler = FormOpenHandler + value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            remove {
                if ((FormOpenHandler != null)) {
                    FormOpenHandler = FormOpenHandler - value;
                }
            }
        }
        
        public static void CreateApplication(Type form) {
            if ((form == null)) {
                throw new System.Exception(ResourceStrings.awr(54742));
            }
            // Only a type whose direct base is Form is accepted. Given class A : Form and class B
            // : A, A passes but B is rejected, because B.BaseType is A.
            if ((form.BaseType != typeof(VisualJS.Web.Forms.Form))) {
                throw new System.Exception(ResourceStrings.awr(54886));
            }
            VisualJS.Web.Forms.Form aux;
            string details;
            // The type is recorded before the instance is created, so it stays tracked even if
            // creation or Show fails below.
            FormRegistry.TrackedTypes = new Type[] { form };
            try {
                // A throwaway instance is created and shown only to capture its screen size, touch
                // preference and output. It is disposed straight away, even when Show fails.
                aux = ((VisualJS.Web.Forms.Form)(System.Activator.CreateInstance(form, ResourceStrings.awr(55058))));
                FormRegistry.TypeHandlers = new ScreenInfo[] { new ScreenInfo(aux.PreferredScreenSize, aux.TouchPreferred) };
                try {
                    aux.Show(ResourceStrings.awr(55066), true);
                }
                finally {
                    aux.Dispose();
                }
            }
            catch (System.Exception ex) {
                // The log details hold the stack trace followed by the inner exception's message,
                // when each is present. The exception is not rethrown.
                details = "";
                if ((ex.StackTrace != null)) {
                    details = (details + (ex.StackTrace + ResourceStrings.awr(55074)));
                }
                if ((ex.InnerException != null)) {
                    details = (details + ex.InnerException.Message);
                }
                PokeIn.Comet.CometWorker.AddLog((ResourceStrings.awr(55088) 
                            + (ex.Message + (ResourceStrings.awr(55128) + details))));
            }
            // Setup is marked done and the bundles are built even when the form failed above.
            FormRegistry.IsSetupDone = true;
            FormRegistry.BuildResourceBundles();
        }
        
        public static void CreateApplication(Type[] forms) {
            if ((forms == null)) {
                throw new System.Exception(ResourceStrings.awr(55138));
            }
            // Every type is checked before any state changes, so one invalid entry throws and
            // leaves TrackedTypes as it was. A null array throws before this loop runs.
            foreach (System.Type formType in forms) {
                if ((formType.BaseType != typeof(VisualJS.Web.Forms.Form))) {
                    throw new System.Exception(ResourceStrings.awr(55284));
                }
            }
            FormRegistry.TrackedTypes = forms;
            try {
                // Each ScreenInfo goes into the slot matching its form's position in the array. If
                // one form throws, the loop stops there: later forms are neither created nor
                // shown, and their slots stay null. An empty array shows nothing, but setup is
                // still completed.
                FormRegistry.TypeHandlers = new ScreenInfo[forms.Length];
                int i = 0;
                foreach (System.Type formType in forms) {
                    VisualJS.Web.Forms.Form instance = ((VisualJS.Web.Forms.Form)(System.Activator.CreateInstance(formType, ResourceStrings.awr(55456))));
                    FormRegistry.TypeHandlers[i++] = new ScreenInfo(instance.PreferredScreenSize, instance.TouchPreferred);
                    try {
                        instance.Show(ResourceStrings.awr(55464), true);
                    }
                    finally {
                        instance.Dispose();
                    }
                }
            }
            catch (System.Exception ex) {
                // Unlike the single-type overload, only the exception message is logged here.
                PokeIn.Comet.CometWorker.AddLog((ResourceStrings.awr(55472) + ex.Message));
            }
            FormRegistry.IsSetupDone = true;
            FormRegistry.BuildResourceBundles();
        }
        
        public static void RegisterControl(VisualJS.Service.IExtendedControl ctrl) {
            // Runs the control's commit callback if one is assigned, and does nothing otherwise.
            if ((ctrl.OnCommit != null)) {
                ctrl.OnCommit();
            }
        }
        
        /// <summary>
        /// Forwards the current request to CometWorker for processing.
        /// </summary>
        public static void Handle() {
            PokeIn.Comet.CometWorker.Handle();
        }
        
        public static int ActiveClientCount {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
                return PokeIn.Comet.CometWorker.ActiveClientCount;
            }
        }
        
        public static string ApplicationPath {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
                return PokeIn.Comet.CometWorker.GetApplicationPath();
            }
        }
        
        /// <summary>
        /// Reads and writes FormRegistry.IsStarted, so any other code that reads that flag sees the
        /// same value.
        /// </summary>
        public static bool ClientTipEnabled {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
                return FormRegistry.IsStarted;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set {
                FormRegistry.IsStarted = value;
            }
        }
        
        public static void DocumentTitle(string title) {
            // An empty id means no current client could be found. In that case the title is not
            // sent, and a log entry is written instead.
            string clientId = VisualJS.Web.Forms.Form.CurrentClientId();
            if ((clientId != string.Empty)) {
                // The title has one substring replaced before it is wrapped into the command text
                // sent to the client.
                PokeIn.Comet.CometWorker.SendToClient(clientId, ((ResourceStrings.awr(55512) 
                                + (title.Replace(ResourceStrings.awr(55548), ResourceStrings.awr(55554)) + ResourceStrings.awr(55562)))));
            }
            else {
                PokeIn.Comet.CometWorker.AddLog(ResourceStrings.awr(55568));
            }
        }
        
        public static void DocumentTitle(string title, string clientId) {
            // Sends to the given client directly. Unlike the one-argument overload, it does not
            // check the id first.
            PokeIn.Comet.CometWorker.SendToClient(clientId, ((ResourceStrings.awr(55906) 
                            + (title.Replace(ResourceStrings.awr(55942), ResourceStrings.awr(55948)) + ResourceStrings.awr(55956)))));
        }
        
        public static void RedirectPage(string clientId, string url) {
            // The url is escaped for a script string, so a quote in it can't end the command.
            PokeIn.Comet.CometWorker.SendToClient(clientId, (ResourceStrings.awr(55962) + (System.Web.HttpUtility.JavaScriptStringEncode(url) + ResourceStrings.awr(56034))));
        }
        
        public static void SetAPPVersion(int version) {
            // Stores the version as its decimal string, so 12 is stored as "12", using the
            // serialization encoding.
            VisualJS.Kernel.ComponentRegister.SetText(ResourceStrings.awr(56042), version.ToString(), PokeIn.Comet.CometSettings.SerializationEncoding);
        }
        
        public sealed class Internal {
            
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public static void CometWorkers_VisualJS_OnClientConnected(ConnectionDetails details, ref System.Collections.Generic.Dictionary<string, object> classList) {
                FormRegistry.RegisterConnection(details, ref classList);
            }
            
            public Internal() {
                Startup.Bootstrap.Touch();
            }
        }
    }
}
