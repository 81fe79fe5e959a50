/*
 * Checks the script a Chart sends to its connected client. xUnit builds a new instance for each
 * test, so every test gets its own connection from App.Start and a chart on that form's Box panel
 * holding one line serie, "sales", with the point (1,10). Dispose closes the connection. The tests
 * expect four things: nothing is sent before Draw; Draw sends a single init script; later serie,
 * data and axis changes go out as separate calls; and mouse and load events from the client come
 * back to the chart.
 */
using System;
using System.Collections.Generic;
using VisualJS.Charts;
using Xunit;

namespace VisualJS.Tests
{
    /// <summary>
    /// A chart on a connected form's panel: what reaches the client.
    /// </summary>
    public class ChartTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this connection exists by the
        /// time the constructor reads TestForm.Last.
        /// </summary>
        readonly Client client = App.Start();
        readonly Chart chart;

        public ChartTests()
        {
            chart = new Chart(TestForm.Last.Box);
            chart["sales"][SerieType.Line].Show = true;
            chart["sales"].Items.Add(new ChartData(1, 10));
            // Drains what connecting and building the chart queued, so each test's own Listen sees
            // only what that test triggers.
            client.Listen();
        }

        public void Dispose()
        {
            client.Close();
        }

        [Fact]
        public void DrawSendsTheChartOnce()
        {
            chart.AddUpdateSerie("sales");
            chart.XAxis.Ticks = 5;
            chart.YAxis.FormatterFunction = "v";
            chart["dropped"][SerieType.Point].Show = true;
            chart.RemoveSerie("dropped");
            // Before the first Draw, serie updates, axis settings and removals are all expected to
            // queue nothing.
            Assert.Empty(client.Listen());
            chart.Draw();
            chart.Draw();
            List<string> messages = client.Listen();
            // Two Draw calls in a row are expected to yield exactly one message.
            Assert.Single(messages);
            // The init script carries the data and style of each serie, then the serie names, then
            // the options; "dropped" is absent because it was removed before drawing.
            Assert.StartsWith("box.chart.init([{data:[{x:1,y:10}],Line:{markers:true,steps:false,fill:0}}],[\"sales\"],{chart:{", messages[0]);
            // The YAxis FormatterFunction set to "v" is expected to close the options as
            // yLabel:'v'.
            Assert.EndsWith(",yLabel:'v'}})", messages[0]);
        }

        [Fact]
        public void SeriesAreUpdatedAndRemoved()
        {
            chart.Draw();
            client.Listen();
            chart["sales"].Label = "Sales";
            // With false the update script leaves out the data array and carries only the style
            // and the legend from Label.
            chart.AddUpdateSerie("sales", false);
            // Removing a serie the chart does not have sends nothing; exactly two messages are
            // expected.
            chart.RemoveSerie("unknown");
            chart.RemoveSerie("sales");
            Assert.Equal(new[] { "box.chart.addUpdateSerie(\"sales\",{Line:{markers:true,steps:false,fill:0},legend:'Sales'})", "box.chart.removeSerie(\"sales\")" }, client.Listen());
        }

        [Fact]
        public void DataIsAddedAndPiesAreDrawnAgain()
        {
            chart.Draw();
            client.Listen();
            chart.AddDataRange("sales", new[] { new ChartData(2, 20), new ChartData(3, 30) }, true);
            Assert.Equal(new[] { "box.chart.addDataRange(\"sales\",[{x:2,y:20},{x:3,y:30}],true)" }, client.Listen());
            // Starting from the single point (1,10), adding (2,20) and (3,30) with the flag true
            // is expected to leave only the y=30 point in the server's list.
            Assert.Equal(new double[] { 30 }, chart["sales"].Items.ConvertAll(d => d.Y));
            chart["share"][SerieType.Pie].Show = true;
            chart.AddData("share", new ChartData(40, "North"));
            List<string> messages = client.Listen();
            Assert.Single(messages);
            Assert.StartsWith("box.chart.init(", messages[0]);
            // Adding data to a pie serie is expected to send a whole new init rather than an
            // addData call.
            Assert.Contains("multiRadius:true", messages[0]);
        }

        [Fact]
        public void AxisChangesAfterDrawingAreSent()
        {
            chart.Draw();
            client.Listen();
            chart.YAxis.Max = 50;
            chart.XAxis.FormatterFunction = "function(v){return v;}";
            // After Draw each axis change is sent at once, one setAxisProperty call per property,
            // with the value written raw: 50 unquoted and the function text as code.
            List<string> messages = client.Listen();
            Assert.Equal(2, messages.Count);
            Assert.StartsWith("VisualJS.Charts.setAxisProperty(box,", messages[0]);
            Assert.EndsWith(".max\",50)", messages[0]);
            Assert.EndsWith(".tickFormatter\",function(v){return v;})", messages[1]);
        }

        [Fact]
        public void ClickOnTheChartGivesSerieAndPoint()
        {
            // The fifth argument is the clicked target. "sales_P_3" is expected to split into
            // serie "sales" and point 3.
            client.Call("MouseEvent", "Left", "1", "1", "0", "sales_P_3", "MouseUp", "box");
            Assert.Equal("sales", chart.GetClickedSerieName());
            Assert.Equal(3, chart.GetClickedPointIndex());
            client.Call("MouseEvent", "Left", "1", "1", "0", "cancel", "MouseUp", "box");
            // A target without that shape gives an empty serie name and point index -1.
            Assert.Equal("", chart.GetClickedSerieName());
            Assert.Equal(-1, chart.GetClickedPointIndex());
        }

        [Fact]
        public void ChartLoadDrawsAgain()
        {
            chart.Draw();
            client.Listen();
            // A ChartLoad call for "box" answers in its own reply with a fresh init.
            List<string> messages = client.Call("ChartLoad", "box");
            Assert.Single(messages);
            Assert.StartsWith("box.chart.init(", messages[0]);
        }

        [Fact]
        public void SerieScriptRules()
        {
            chart["empty"].Label = "typo";
            // A serie that has only a Label and no type shown is expected to make BuildSerieJson
            // throw.
            Assert.Throws<Exception>(() => chart.BuildSerieJson("empty"));
            Serie pie = chart["share"][SerieType.Pie];
            pie.InnerRadius = 0.5f;
            pie.LabelRadius = 0.2f;
            chart["share"].Items.Add(new ChartData(40, "Say \"hi\""));
            // InnerRadius becomes ratio and LabelRadius becomes percentOffset. The label's quotes
            // are escaped once for the script string, and the ChartData value is written as y.
            Assert.Equal("{data:[{label:\"Say \\\"hi\\\"\",y:40}],Arc:{Pie:{markers:false,ratio:0.5,label:{percentOffset:0.2}}}}", chart.BuildSerieJson("share"));
            chart["mixed"][SerieType.Line].Show = true;
            chart["mixed"][SerieType.Pie].PieLabelFormatter = "%";
            chart["mixed"].Label = "Mix";
            // Setting PieLabelFormatter alone, without Show, is still expected to emit the Pie
            // part with unit '%'. With false the data part is left out and legend comes last.
            Assert.Equal("{Line:{markers:true,steps:false,fill:0},Arc:{Pie:{markers:false,label:{unit:'%'}}},legend:'Mix'}", chart.BuildSerieJson("mixed", false));
        }
    }
}
