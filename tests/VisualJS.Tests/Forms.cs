using System;
using System.Collections.Generic;
using System.Windows.Forms;
using VisualJS.Kernel;
using VisualJS.Web.Forms;
using Xunit;

namespace VisualJS.Tests
{
    /// <summary>
    /// A form as a user writes one: a panel holding another, a context menu, and handlers that
    /// note what the client raised.
    /// </summary>
    public class TestForm : VisualJS.Web.Forms.Form
    {
        public static TestForm Last;
        public VisualJS.Web.Forms.Panel Box = new VisualJS.Web.Forms.Panel { Name = "box" };
        public VisualJS.Web.Forms.Panel Inner = new VisualJS.Web.Forms.Panel { Name = "inner" };
        public MenuItem OpenItem = new MenuItem("Open");
        public List<string> Seen = new List<string>();
        public DateTime Due { get; set; }
        public double Ratio { get; set; }

        public TestForm(string clientId)
            : base(clientId)
        {
            Text = "Test";
            Box.Controls.Add(Inner);
            Controls.Add(Box);
            ContextMenu = new VisualJS.Web.Forms.ContextMenu();
            ContextMenu.MenuItems.Add(OpenItem);
            OpenItem.Click += (s, e) => Seen.Add("Menu");
            Load += (s, e) => { Seen.Add("Load"); Text = "Loaded"; };
            KeyDown += (s, e) => Seen.Add("KeyDown " + e.KeyCode);
            FormClosed += (s, e) => Seen.Add("Closed");
            Inner.MouseUp += (s, e) => Seen.Add("Inner MouseUp " + e.X + "," + e.Y);
            OnMessage += (sender, message, data) => Seen.Add("Message " + message + " " + data);
            Last = this;
        }

        public TestForm()
            : this(CurrentClientId())
        {
        }

        public void Add(int a, double b)
        {
            Seen.Add("Add " + (a + b));
        }

        public void Mark(int index, bool value)
        {
            Seen.Add("Mark " + index + " " + value);
        }

        public void Label(int index, string value)
        {
            Seen.Add("Label " + index + " " + value);
        }

        public void PrintImage()
        {
            new PrintDocument().Print(new System.Drawing.Bitmap(4, 3), "Report");
        }

        public void Title()
        {
            VisualJS.Page.DocumentTitle("Title of " + Text);
        }
    }

    public class WideForm : TestForm
    {
        public WideForm(string clientId) : base(clientId) { }
    }

    /// <summary>
    /// Forms for the choice among several forms: narrow (up to 800), touch, and the catch-all.
    /// </summary>
    public class NarrowForm : VisualJS.Web.Forms.Form
    {
        public NarrowForm(string clientId) : base(clientId) { PreferredScreenSize = new ScreenWidth { Min = 0, Max = 800 }; }
    }

    public class TouchForm : VisualJS.Web.Forms.Form
    {
        public TouchForm(string clientId) : base(clientId) { TouchPreferred = true; }
    }

    public class AnyForm : VisualJS.Web.Forms.Form
    {
        public AnyForm(string clientId) : base(clientId) { }
        public AnyForm() : this(CurrentClientId()) { }
    }

    public static class App
    {
        /// <summary>
        /// Sets the application up as Global.asax does. Its last step, the client bundle, fails
        /// here: its files are named by hidden strings and not shipped.
        /// </summary>
        public static void Create(params Type[] forms)
        {
            Exception ex = Record.Exception(() =>
            {
                if (forms.Length == 1) VisualJS.Page.CreateApplication(forms[0]);
                else VisualJS.Page.CreateApplication(forms);
            });
            Assert.Equal("Content Not Found!", ex.Message);
        }

        public static Client Start(params Type[] forms)
        {
            Create(forms.Length == 0 ? new[] { typeof(TestForm) } : forms);
            return Client.Connect();
        }

        public static string Key(int offset)
        {
            return z.ResourceStrings.awr(offset);
        }

        /// <summary>
        /// Waits for what a handler run by BeginInvoke adds.
        /// </summary>
        public static void WaitFor(Func<bool> done)
        {
            for (int i = 0; i < 200 && !done(); i++) System.Threading.Thread.Sleep(10);
            Assert.True(done());
        }
    }
}
