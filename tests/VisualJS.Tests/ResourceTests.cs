/*
 * Tests the server-side helpers of VisualJS: registering resources and serving them through the
 * handler URL, one-shot print pages, the settings that rebuild the base script, the background
 * timer, conversion helpers, how content lists report changes, and how validation rules are
 * rewritten. Served URLs are compared against the resource target that the constructor sets. The
 * print test starts an application and client through App.Start and closes the client at the end.
 * The settings test changes static state and restores it in finally.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Comet.Sessions;
using PokeIn.Comet;
using VisualJS.Kernel;
using VisualJS.Service;
using VisualJS.Web.Forms;
using Xunit;

namespace VisualJS.Tests
{
    /// <summary>
    /// Client resources, settings, printing, timers and the helpers forms rest on.
    /// </summary>
    public class ResourceTests
    {
        public ResourceTests()
        {
            // xUnit builds a new instance for each test, so every test sees this prefix in URLs it
            // expects.
            CometSettings.ResourceTarget = "/Handler.aspx?resource=";
        }

        [Fact]
        public void ResourcesAreRegisteredAndServed()
        {
            Assert.True(ComponentRegister.Register(typeof(ResourceTests)));
            // A second registration of the same type reports false.
            Assert.False(ComponentRegister.Register(typeof(ResourceTests)));
            ComponentRegister.RegisterFolder(typeof(ResourceTests).Assembly, "Client.Scripts");
            // Scripts from the folder are registered under "Client.Scripts." names, and their text
            // carries URLs built from ResourceTarget.
            Assert.Equal("var a = \"/Handler.aspx?resource=a.png\";", ComponentRegister.GetText("Client.Scripts.a.js"));
            // The handler takes the name after "resource=" and serves the same text here despite
            // the trailing "?v=1".
            Assert.Equal("var a = \"/Handler.aspx?resource=a.png\";", Client.Get("resource=Client.Scripts.a.js?v=1"));
            // An unknown name gives an empty reply through the handler, while GetText throws for
            // it.
            Assert.Equal("", Client.Get("resource=missing"));
            Assert.Throws<Exception>(() => ComponentRegister.GetText("missing"));

            ComponentRegister.SetText("one", "1", Encoding.UTF8);
            ComponentRegister.SetText("two", "2", Encoding.UTF8);
            // Merge joins the sources in array order ("1" then "2" gives "12") and removes the
            // sources, as the next asserts show.
            ComponentRegister.Merge(new[] { "one", "two" }, "both", "text/plain", Encoding.UTF8);
            Assert.Equal("12", ComponentRegister.GetText("both"));
            Assert.False(ResourceManager.IsResourceExist("one"));
            // Merging into a name that already exists throws.
            Assert.Throws<Exception>(() => ComponentRegister.Merge(new[] { "two" }, "both", "text/plain", Encoding.UTF8));
            ComponentRegister.SetText("three", "3", Encoding.UTF8);
            // When one source is missing the merge throws, keeps "three" and creates no "partial".
            Assert.Throws<Exception>(() => ComponentRegister.Merge(new[] { "three", "missing" }, "partial", "text/plain", Encoding.UTF8));
            Assert.Equal("3", ComponentRegister.GetText("three"));
            Assert.False(ResourceManager.IsResourceExist("partial"));

            byte[] data;
            // When nothing is found, data stays null and no exception is thrown.
            ComponentRegister.ReadEmbeddedResource(typeof(ResourceTests).Assembly, out data, "nothing");
            Assert.Null(data);
        }

        [Fact]
        public void PrintSendsAOneShotPage()
        {
            Client client = App.Start();
            // The first reply entry is a print(...) call whose page URL holds the client id and
            // "_DrawImg_".
            string print = client.Call("CallMT0", "frm", "PrintImage")[0];
            Assert.StartsWith("print(\"/Handler.aspx?resource=/" + client.Id + "_DrawImg_", print);
            // Takes the page name from the text after "resource=" and trims the closing quote and
            // parenthesis.
            string page = print.Substring(print.IndexOf("resource=") + "resource=".Length).TrimEnd(')', '"');
            string html = Client.Get("resource=" + page);
            Assert.Contains("<title>Report</title>", html);
            Assert.Contains("width = '4' height = '3'", html);
            // A second fetch is empty, so the page is served once. The resource named without the
            // slash and ".html" stays registered.
            Assert.Equal("", Client.Get("resource=" + page));
            Assert.True(ResourceManager.IsResourceExist(page.TrimStart('/').Replace(".html", "")));
            client.Close();
        }

        [Fact]
        public void SettingsKeepTheBaseScript()
        {
            string jquery = Settings.JQueryBase;
            Assert.Contains("jQuery", jquery);
            Settings.ChartSupport = true;
            Assert.True(Settings.ChartSupport && Settings.JQuerySupport);
            Settings.ChartSupport = false;
            // Setting the theme fails with the same "Content Not Found!" as App.Create, yet the
            // value is stored.
            Assert.Equal("Content Not Found!", Record.Exception(() => Settings.ActiveTheme = Theme.Black).Message);
            Assert.Equal(Theme.Black, Settings.ActiveTheme);

            FormRegistry.CachedScript = "forms";
            try
            {
                Settings.JQueryBase = "base";
                // The served base script holds the cached forms script first and then the JQuery
                // base, and it ends in ";".
                Assert.Equal("forms" + App.Key(54622) + "base" + App.Key(54630) + ";", ComponentRegister.GetText(App.Key(54640)));
            }
            finally
            {
                FormRegistry.CachedScript = "";
                Settings.JQueryBase = jquery;
                Settings.ThemeValue = Theme.Modern;
            }
        }

        [Fact]
        public void TimerTicksOnItsOwnThreadUntilStopped()
        {
            var timer = new VisualJS.Web.Forms.Timer { Interval = 10 };
            int ticks = 0;
            int thread = 0;
            timer.Start();
            // The handler is attached after Start and still receives ticks.
            timer.Tick += (s, e) => { ticks++; thread = System.Threading.Thread.CurrentThread.ManagedThreadId; };
            Assert.True(timer.Enabled);
            // Waits at most about 2 seconds (200 × 10 ms).
            App.WaitFor(() => ticks >= 2);
            timer.Stop();
            // The first sleep lets a tick already under way finish. After that the count must not
            // change.
            System.Threading.Thread.Sleep(50);
            int stopped = ticks;
            System.Threading.Thread.Sleep(50);
            Assert.Equal(stopped, ticks);
            Assert.NotEqual(System.Threading.Thread.CurrentThread.ManagedThreadId, thread);
        }

        [Fact]
        public void Conversions()
        {
            Assert.NotEqual(Cursors.Hand.ToCursorName(), Cursors.Arrow.ToCursorName());
            Assert.Equal(App.Key(16880), Cursors.Default.ToCursorName());

            var images = new ImageList { Tag = "icons" };
            images.Images.Add(new Bitmap(2, 2));
            string url = images.GetImageURL(0);
            // The URL is built from the Tag and the index ("icons" + 0), and "icons0" is
            // registered.
            Assert.Equal("/Handler.aspx?resource=" + App.Key(16908) + "icons0" + App.Key(16924), url);
            Assert.True(ResourceManager.IsResourceExist("icons0"));
            // A repeated call returns the same string instance.
            Assert.Same(url, images.GetImageURL(0));
            Assert.Equal("", new ImageList().GetImageURL(0));

            DateTime day = new DateTime(2026, 12, 13);
            // Chart data is in milliseconds: one day is 24×60×60×1000 = 86400000.
            Assert.Equal(86400000, day.AddDays(1).ToChartData() - day.ToChartData());
            // The ticks lost in the ToDateTime round trip are added back before the values are
            // compared.
            Assert.Equal(day.AddDays(1), (day.ToChartData() + 86400000).ToDateTime().AddTicks(day.Ticks - day.ToChartData().ToDateTime().Ticks));
            Assert.Equal(new byte[] { 0xC3, 0xA9 }, "é".ToBytes());
            Assert.Equal(App.Key(17212), Color.Transparent.ToWebColor());
            Assert.Equal(Color.White, "not a colour".ToColor());
        }

        [Fact]
        public void ContentListsReportTheirChanges()
        {
            var control = new Counting();
            ContentBox.ContentBoxList list = new ContentBox(control).Contents;
            list.Add("a");
            list.BeginUpdate();
            list.Add("b");
            list.Insert(0, "c");
            list.EndUpdate();
            list.Clear();
            // Five changes give three reports, so the Add and Insert between BeginUpdate and
            // EndUpdate are not reported one by one.
            Assert.Equal(3, control.Updates);
            Assert.Empty(list);
        }

        [Fact]
        public void ValidationRulesCallTheValue()
        {
            var rule = (ValidationRule)ValidationRule.Define("age", "Values(0) > 17", "Too young");
            // "Values(0)" becomes a call on $value that passes this and the index.
            Assert.Equal("$value.Call(this, 0) > 17", rule.Rule);
            Assert.Equal("Too young", rule.Message);
        }

        /// <summary>
        /// Counts each UpdateContentList call the list makes.
        /// </summary>
        class Counting : IContentList
        {
            public int Updates;
            public void UpdateContentList() { Updates++; }
        }
    }
}
