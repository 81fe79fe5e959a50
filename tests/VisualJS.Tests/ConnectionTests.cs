/*
 * Tests the connection life cycle and page-level setup: connecting and receiving a form's script,
 * rejecting bad form types, choosing a form by screen width and touch, leaving, error answers,
 * page commands, event handler replacement, the design-time guard, and the page control's startup
 * script. App.Create registers form types and App.Start connects one client. Handlers are added to
 * VisualJS.Page's static events before the connection whose events they should see.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using Comet.Sessions;
using PokeIn.Comet;
using VisualJS.Web.Forms;
using Xunit;

namespace VisualJS.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void ClientConnectsAndGetsItsForm()
        {
            ConnectionDetails seen = null;
            // The delegate has a ref parameter, so the lambda must spell out its parameter types.
            VisualJS.Page.OnClientConnected += (ConnectionDetails details, ref Dictionary<string, object> list) => seen = details;
            Client client = App.Start();
            Assert.Equal(client.Id, seen.ClientId);
            Assert.Contains("var TestForm=VisualJS.Form({name:\"TestForm\",kind:\"Form\"", client.Code);
            // The nested panel is expected to reach the client under the name "boxéinner".
            Assert.Contains("{name:\"boxéinner\",kind:\"Panel\"", client.Code);
            // The form's context menu script is expected inline, with its single "Open" item,
            // enabled and without an icon.
            Assert.Contains("ctxMnInstance_TestFormCtx = { name: 'TestFormCtx', menuItems: [], parentSignature: ' TestForm ', trackedParentSignature: false };"
                + "ctxMnInstance_TestFormCtx.menuItems[0] = { text: \"Open\", icon: '', enabled: true, subMenu: [ ] };ctxMnInstance_TestFormCtx;var len = TestForm.length;", client.Code);
            // The form is expected to hold the very details object that the connect event
            // received.
            Assert.Same(seen, TestForm.Last.GetConnectionDetails());
            Assert.Equal(client.Id, TestForm.Last.ClientID);
            client.Close();
        }

        [Fact]
        public void SetupRejectsWhatIsNotAForm()
        {
            App.Create(typeof(AnyForm));
            Assert.ThrowsAny<Exception>(() => VisualJS.Page.CreateApplication((Type)null));
            Assert.ThrowsAny<Exception>(() => VisualJS.Page.CreateApplication(typeof(WideForm)));
            Assert.ThrowsAny<Exception>(() => VisualJS.Page.CreateApplication(new[] { typeof(AnyForm), typeof(string) }));
            // Each rejected call must leave the registration made by App.Create unchanged.
            Assert.Equal(new[] { typeof(AnyForm) }, FormRegistry.TrackedTypes);
        }

        [Fact]
        public void SettingsSectionIsOptional()
        {
            App.Create(typeof(AnyForm));
            VisualJS.Kernel.SettingsFactory.Initalize();
            // Initalize with no settings section present must keep the registered form types.
            Assert.Equal(new[] { typeof(AnyForm) }, FormRegistry.TrackedTypes);
        }

        [Fact]
        public void FormIsChosenByScreenWidthAndTouch()
        {
            App.Create(typeof(NarrowForm), typeof(TouchForm), typeof(AnyForm));
            // App.Key gives the query parameter names that the page reads for screen width and
            // touch.
            string width = App.Key(53254), touch = App.Key(53266);
            // With NarrowForm, TouchForm and AnyForm registered, width 500 is expected to choose
            // NarrowForm and width 900 AnyForm.
            Assert.Contains("var NarrowForm=", Client.Connect(width + "=500").Code);
            Assert.Contains("var AnyForm=", Client.Connect(width + "=900").Code);
            // A missing width is expected to choose NarrowForm, as for a narrow screen.
            Assert.Contains("var NarrowForm=", Client.Connect("").Code);
            // The same width 500 plus touch=true is expected to choose TouchForm instead.
            Assert.Contains("var TouchForm=", Client.Connect(width + "=500&" + touch + "=true").Code);
        }

        [Fact]
        public void ClientLeaves()
        {
            string left = null;
            VisualJS.Page.OnClientDisconnected += id => left = id;
            Client client = App.Start();
            TestForm form = TestForm.Last;
            int count = VisualJS.Page.ActiveClientCount;
            // Leaves a message box pending so the test can check that closing clears it.
            MessageBox.Show("Pending", form, r => { });
            client.Close();
            // The disconnect event may arrive later than Close returns, so the test polls until it
            // reports this client's id.
            App.WaitFor(() => left == client.Id);
            Assert.True(form.IsDisposed);
            Assert.False(MessageBox.IsMessageBoxActive(form));
            Assert.Equal(count - 1, VisualJS.Page.ActiveClientCount);
            // Get is used instead of Listen because Listen would fail its own assertion on the
            // error answer.
            Assert.Contains("unknown client", Client.Get("cmd=listen&id=" + client.Id));
        }

        [Fact]
        public void UnknownObjectGetsAnErrorAnswer()
        {
            Client client = App.Start();
            // An object name the connection does not know is expected to yield an error entry
            // naming it.
            Assert.Contains("\"error\":\"unknown object nothing\"", Client.Get("cmd=call&id=" + client.Id + "&object=nothing&method=Event"));
            client.Close();
        }

        [Fact]
        public void PageCommandsReachTheClient()
        {
            Client client = App.Start();
            Assert.Contains(client.Call("CallMT0", "frm", "Title"), m => m.Contains("Title of Test"));
            VisualJS.Page.DocumentTitle("Direct", client.Id);
            VisualJS.Page.RedirectPage(client.Id, "/next?q='x'");
            List<string> messages = client.Listen();
            Assert.Contains(messages, m => m.Contains("Direct"));
            Assert.Contains(messages, m => m.Contains("/next?q=\\u0027x\\u0027"));
            VisualJS.Page.SetAPPVersion(12);
            // The version number is expected to be stored as its text under a register key.
            Assert.Equal("12", VisualJS.Kernel.ComponentRegister.GetText(App.Key(56042)));
            bool committed = false;
            VisualJS.Page.RegisterControl(new Extended { OnCommit = () => committed = true });
            // RegisterControl is expected to run the control's OnCommit at once.
            Assert.True(committed);
            client.Close();
        }

        [Fact]
        public void OneHandlerPerPageEvent()
        {
            int first = 0, second = 0;
            VisualJS.Page.OnFormOpenRequest += (d, n) => first++;
            VisualJS.Page.OnFormOpenRequest += (d, n) => second++;
            Client client = App.Start();
            client.Call("Open", "AnyForm");
            Assert.Equal(0, first);
            // Only the handler added last is expected to run, so adding a handler replaces the
            // earlier one.
            Assert.Equal(1, second);
            client.Close();
        }

        [Fact]
        public void DesignTimeGuardStopsSending()
        {
            Client client = App.Start();
            TestForm form = TestForm.Last;
            var container = new System.ComponentModel.Container();
            bool disposed = false;
            var component = new System.ComponentModel.Component();
            component.Disposed += (s, e) => disposed = true;
            container.Add(component);
            form.Site = new DesignSite(container);
            // With a site that reports DesignMode, SendToClient is expected to dispose the
            // components of the site's container and queue nothing.
            form.SendToClient("design");
            Assert.True(disposed);
            Assert.DoesNotContain("design", client.Listen());
            // Resets the site so later use of this form is not in design mode.
            form.Site = null;
            client.Close();
        }

        [Fact]
        public void PageControlStartsTheForm()
        {
            var page = new System.Web.UI.Page();
            var control = new PageControl { ID = "app", HandlerURL = "Handler.aspx", FormName = "Sample.MainForm, Sample" };
            page.Controls.Add(control);
            control.Start();
            // A control with both HandlerURL and FormName is expected to register a startup script
            // keyed by App.Key(19646) plus its ClientID.
            Assert.True(page.ClientScript.IsStartupScriptRegistered(typeof(VisualJSControl), App.Key(19646) + control.ClientID));
            var empty = new PageControl { ID = "empty" };
            page.Controls.Add(empty);
            empty.Start();
            // Without them, no startup script is registered.
            Assert.False(page.ClientScript.IsStartupScriptRegistered(typeof(VisualJSControl), App.Key(19646) + empty.ClientID));
        }

        class PageControl : VisualJSControl
        {
            /// <summary>
            /// OnInit is protected, so this subclass exposes it for the test.
            /// </summary>
            public void Start() { OnInit(EventArgs.Empty); }
        }

        class Extended : VisualJS.Service.IExtendedControl
        {
            public void Extend(ref System.Text.StringBuilder code) { }
            public RenderDelegate OnCommit { get; set; }
            public bool DesignMode { get { return false; } }
        }

        /// <summary>
        /// A minimal site that always reports design mode and returns the container it was given;
        /// it offers no services and no component.
        /// </summary>
        class DesignSite : System.ComponentModel.ISite
        {
            readonly System.ComponentModel.IContainer container;
            public DesignSite(System.ComponentModel.IContainer container) { this.container = container; }
            public System.ComponentModel.IComponent Component { get { return null; } }
            public System.ComponentModel.IContainer Container { get { return container; } }
            public bool DesignMode { get { return true; } }
            public string Name { get; set; }
            public object GetService(Type serviceType) { return null; }
        }
    }
}
