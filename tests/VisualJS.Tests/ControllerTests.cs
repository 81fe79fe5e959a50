/*
 * Tests what a connected client can drive through its controller, and what the server sends back.
 * xUnit builds a new instance for each test, so every test has its own connection from App.Start
 * and takes TestForm.Last as its form; Dispose closes that connection. Calls go through
 * Client.Call with a controller method name and string arguments. The expected results come from
 * three places: the call's own answer, a later Listen, and form.Seen, the form's record of what
 * reached it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using VisualJS.Web.Forms;
using Xunit;
using MessageBox = VisualJS.Web.Forms.MessageBox;

namespace VisualJS.Tests
{
    /// <summary>
    /// What the client does through its controller: events, values, calls, opening forms,
    /// message boxes, menus and messages between forms.
    /// </summary>
    public class ControllerTests : IDisposable
    {
        readonly Client client = App.Start();
        readonly TestForm form = TestForm.Last;

        public void Dispose()
        {
            client.Close();
        }

        [Fact]
        public void ClientEventsRaiseTheFormsEvents()
        {
            // Event arguments are the event name, the target ("frm" for the form itself) and extra
            // data. The Load handler's change of Text is expected back in this call's own answer.
            List<string> answer = client.Call("Event", "Load", "frm", "");
            client.Call("Event", "KeyDown", "frm", "Enter");
            client.Call("MouseEvent", "Left", "3", "4", "0", "", "MouseUp", "boxéinner");
            // "Enter" is expected to arrive as Keys.Enter, and the mouse event as coordinates 3,4
            // on the nested panel.
            Assert.Equal(new[] { "Load", "KeyDown " + Keys.Enter, "Inner MouseUp 3,4" }, form.Seen);
            Assert.Contains("TestForm.set(\"Text\",\"Loaded\")", answer);
        }

        [Fact]
        public void ClosedFormLeavesTheRegistry()
        {
            // FormsByName maps a form name to each client id and that client's forms.
            var forms = Comet.Sessions.FormRegistry.FormsByName["TestForm"];
            Assert.Contains(form, forms[client.Id]);
            client.Call("Event", "FormClosed", "frm", "");
            Assert.Contains("Closed", form.Seen);
            Assert.True(form.IsDisposed);
            // A FormClosed event from the client is expected to dispose the form and drop it from
            // its client's list.
            Assert.DoesNotContain(form, forms[client.Id]);
        }

        [Fact]
        public void ClientValuesAreSetAndNotSentBack()
        {
            List<string> echo = new List<string>();
            // Setter calls pass the value or values, then the property name, then the control.
            echo.AddRange(client.Call("SStr", "From client", "Text", "frm"));
            echo.AddRange(client.Call("SetSize", "640", "480", "Size", "frm"));
            echo.AddRange(client.Call("SetPoint", "5", "6", "Location", "box"));
            echo.AddRange(client.Call("SetBool", "false", "Enabled", "boxéinner"));
            echo.AddRange(client.Call("SNum", "0.25", "Ratio", "frm"));
            echo.AddRange(client.Call("SetDateTime", "2026-12-13", "Due", "frm"));
            // Indexed setters pass an index, a name, a value and the control; the form records
            // them in Seen instead of setting a property.
            client.Call("SetIndBoo", "2", "Mark", "true", "frm");
            client.Call("SetIndStr", "1", "Label", "one", "frm");
            // Values set by the client are expected not to be echoed back as set messages.
            Assert.Empty(echo);
            Assert.Equal("From client", form.Text);
            Assert.Equal(new System.Drawing.Size(640, 480), form.Size);
            Assert.Equal(new System.Drawing.Point(5, 6), form.Box.Location);
            Assert.False(form.Inner.Enabled);
            Assert.Equal(0.25, form.Ratio);
            Assert.Equal(new DateTime(2026, 12, 13), form.Due);
            Assert.Equal(new[] { "Mark 2 True", "Label 1 one" }, form.Seen);
        }

        [Fact]
        public void ServerChangesAreSent()
        {
            form.Text = "Server";
            form.Inner.Visible = false;
            form.Box.Size = new System.Drawing.Size(10, 20);
            // Server-side property changes are expected to be queued as set calls, in order, with
            // a Size written as [width,height].
            Assert.Equal(new[] { "TestForm.set(\"Text\",\"Server\")", "boxéinner.set(\"Visible\",false)", "box.set(\"Size\",[10,20])" }, client.Listen());
        }

        [Fact]
        public void ClientCallsMethodsWithConvertedArguments()
        {
            bool called = false;
            form.OnCallBack = () => called = true;
            client.Call("CallMT0", "frm", "vjThreadMethod9");
            // CallMT2 passes the control, the method name and two arguments; "2" and "0.5" are
            // expected to be converted and added, giving "Add 2.5" in Seen.
            client.Call("CallMT2", "frm", "Add", "2", "0.5");
            // Calling OnLoad is refused with an error answer; Client's no-error assertion then
            // throws, and its message carries the error text.
            Assert.Contains("Hackers not allowed", Assert.ThrowsAny<Exception>(() => client.Call("CallMT0", "frm", "OnLoad")).Message);
            Assert.True(called);
            Assert.Equal(new[] { "Add 2.5" }, form.Seen);
        }

        [Fact]
        public void ClientOpensAnotherForm()
        {
            string requested = null;
            VisualJS.Page.OnFormOpenRequest += (details, name) => requested = details.ClientId + " " + name;
            client.Call("Open", "Reports");
            // Opening by a plain name only raises OnFormOpenRequest, with the client id and the
            // name.
            Assert.Equal(client.Id + " Reports", requested);

            // A fresh transform, as the page had: Mono does not reset a TripleDES transform after
            // use, so StringCipher's own are right only for their first text in a process.
            byte[] plain = Encoding.UTF8.GetBytes(typeof(AnyForm).AssemblyQualifiedName + "|target");
            string secret = Convert.ToBase64String(System.Security.Cryptography.TripleDES.Create().CreateEncryptor(
                Encoding.UTF8.GetBytes(Encryption.StringCipher.CipherKey), Encoding.UTF8.GetBytes(Encryption.StringCipher.CipherIv)).TransformFinalBlock(plain, 0, plain.Length));
            // A name starting with "::VisualJS$" followed by the base64 cipher text of
            // "type|argument" is expected to open that type directly and show it with "target".
            List<string> answer = client.Call("Open", "::VisualJS$" + secret);
            Assert.Contains(answer, m => m.StartsWith("var AnyForm=VisualJS.Form(") && m.EndsWith("AnyForm.show(\"target\")"));
            Assert.Contains(client.Id, Comet.Sessions.FormRegistry.FormsByName["AnyForm"].Keys);
            VisualJS.Web.Forms.Form opened = Comet.Sessions.FormRegistry.FormsByName["AnyForm"][client.Id].Single(), active;
            Comet.Sessions.FormRegistry.MarkActiveForm(client.Id, form.formId);
            Comet.Sessions.FormRegistry.MarkActiveForm(client.Id, opened.formId);
            Comet.Sessions.FormRegistry.FindMarkedForm(client.Id, out active);
            // After two marks in turn, FindMarkedForm is expected to return the form marked last.
            Assert.Same(opened, active);
        }

        [Fact]
        public void MessageBoxAnswerRunsItsCallback()
        {
            MessageBoxResult? answer = null;
            MessageBox.Show("Title", "Sure?", form, MessageBoxType.YesNo, r => answer = r);
            Assert.True(MessageBox.IsMessageBoxActive(form));
            // The show call is expected to carry the title, the text, the button kind and the
            // owner form.
            Assert.Contains(client.Listen(), m => m.Contains(".show('Title', 'Sure?', 'YesNo', TestForm, 2, TestForm)"));
            // The client's answer to box 0 is expected to run the callback with Yes and clear the
            // active box.
            client.Call("Delegate", "0", "1");
            Assert.Equal(MessageBoxResult.Yes, answer);
            Assert.False(MessageBox.IsMessageBoxActive(form));
        }

        [Fact]
        public void OneMessageBoxPerClient()
        {
            MessageBoxCallback first = r => { };
            MessageBox.Show("First", form, first);
            MessageBox.Show("Same callback again", form, first);
            MessageBox.Show("No callback", form);
            Assert.Throws<Exception>(() => MessageBox.Show("Another", form, r => { }));
            // Showing again with the same callback, or with none, sends nothing and does not
            // throw; a different callback while a box is active throws. Only the first show is
            // sent.
            Assert.Single(client.Listen());
            MessageBox.AbortMessageBox(form);
            // Aborting is expected to send a destroy call and clear the active box.
            Assert.Equal(new[] { "mesb.destroy()" }, client.Listen());
            Assert.False(MessageBox.IsMessageBoxActive(form));
        }

        [Fact]
        public void MessageBoxColoursGoToAllClients()
        {
            MessageBox.ButtonBackgroundColor = System.Drawing.Color.Red;
            MessageBox.ButtonForeColor = System.Drawing.Color.White;
            MessageBox.BackgroundColor = System.Drawing.Color.Blue;
            MessageBox.ForeColor = System.Drawing.Color.Yellow;
            List<string> messages = client.Listen();
            // Each of the four colour setters is expected to send its own message to connected
            // clients, in the order they are set.
            Assert.Equal(4, messages.Count);
            Assert.StartsWith("mesb_bcolor(", messages[0]);
            Assert.StartsWith("mesb_ffcolor(", messages[3]);
            Client other = Client.Connect();
            // A client that connects afterwards is expected to get the colours in its connect
            // code.
            Assert.Contains(".fbcolor(", other.Code);
            other.Close();
            // The colours are static, so they are put back for later tests.
            MessageBox.ButtonBackgroundColor = System.Drawing.SystemColors.Control;
            MessageBox.ButtonForeColor = System.Drawing.Color.Black;
            MessageBox.BackgroundColor = System.Drawing.SystemColors.Control;
            MessageBox.ForeColor = System.Drawing.Color.Black;
        }

        [Fact]
        public void ContextMenuReachesTheClient()
        {
            var menu = (VisualJS.Web.Forms.ContextMenu)form.ContextMenu;
            menu.SetIcon(form.OpenItem, "open.png");
            // SetIcon is expected to resend the menu item script with the new icon.
            Assert.Equal(new[] { "ctxMnInstance_TestFormCtx.menuItems[0] = { text: \"Open\", icon: 'open.png', enabled: true, subMenu: [ ] };" }, client.Listen());
            menu.RemoveIcon(form.OpenItem);
            menu.UpdateMenuItemOnClient(form.OpenItem);
            Assert.Contains(client.Listen(), m => m.Contains("icon: ''"));
            // A Menu call with the menu name and item "m-0" is expected to reach the form as
            // "Menu".
            client.Call("Menu", "TestFormCtx", "m-0", "1", "2");
            Assert.Equal(new[] { "Menu" }, form.Seen);
            var nested = new VisualJS.Web.Forms.ContextMenu();
            nested.MenuItems.Add("File").MenuItems.AddRange(new[] { new MenuItem("New"), new MenuItem("Save") });
            // Nested items are expected to be addressed by subMenu index under their parent item.
            Assert.Contains("ctxMnInstance_m.menuItems[0].subMenu[1] = { text: \"Save\"", Menus.ContextMenuScripts.GetMenuScript(nested, "m", "p"));
        }

        [Fact]
        public void FormsMessageEachOther()
        {
            Client other = Client.Connect();
            TestForm second = TestForm.Last;
            // A form's Broadcast is expected to reach both connected TestForms, the sender
            // included; delivery is awaited because it can come after the call returns.
            form.Broadcast("hello", 1);
            App.WaitFor(() => form.Seen.Count == 1 && second.Seen.Count == 1);
            VisualJS.Web.Forms.Form.Broadcast("TestForm", "all", 2);
            App.WaitFor(() => second.Seen.Count == 2);
            // The static Broadcast by form name is expected to reach the second form as well,
            // after the first message.
            Assert.Equal(new[] { "Message hello 1", "Message all 2" }, second.Seen);
            other.Close();
        }
    }
}
