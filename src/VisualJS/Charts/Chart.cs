/*
 * Chart keeps chart settings and named series on the server and turns them into script object
 * literals that are sent through the panel's ExecJS calls. Before Draw runs, the property setters
 * only store values, and Draw later reads them all into one "init" call together with the series
 * array and the list of names. Once drawn is set, each setter pushes its own updateOptions call.
 * Series methods then send only their own changes. Series are created on demand by the indexer and
 * held in a dictionary keyed by name, and BuildSerieJson turns one of them into a literal. Adding
 * data to a pie series clears drawn and calls Draw again, which resends the whole chart.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using VisualJS.Web.Forms;
using VisualJS.Kernel;

namespace VisualJS.Charts
{
    public class Chart
    {
        public enum LayoutPositions { NE, NW, SE, SW }
        /// <summary>
        /// Panel that runs the script calls; the constructor also links it back to this chart.
        /// </summary>
        internal Panel panel;
        /// <summary>
        /// Set by Draw; it decides whether setters and series methods talk to the page or only
        /// store values.
        /// </summary>
        internal bool drawn = false;
        internal Axis horizontalAxis, verticalAxis;
        internal Color gridTint = "#D7D7D7".ToColor(),
            backgroundTint = Color.Transparent,
            backgroundEndTint = Color.Transparent;
        internal SelectionMode selectionMode;
        internal bool navigationEnabled = false;
        internal bool zoomEnabled = false;
        internal bool legendsShown = true;
        internal Chart.LayoutPositions legendPlacement;
        internal Chart.LayoutPositions helperPlacement = LayoutPositions.SE;
        /// <summary>
        /// Series by name, in the order the dictionary yields them; Draw sends them in that order.
        /// </summary>
        internal Dictionary<string, Series> seriesByName = new Dictionary<string, Series>();

        public Chart(Panel panel)
        {
            this.panel = panel;
            // Both axes start from a literal with ranges 0 to 100, a tick interval of 10 and a
            // default label.
            this.horizontalAxis = new Axis(this, "{ranges:[0,100],tickInterval:10,label:\"X Axis\"}");
            this.verticalAxis = new Axis(this, "{ranges:[0,100],tickInterval:10,label:\"Y Axis\"}");
            panel.chart = this;
        }

        public Axis XAxis { get { return this.horizontalAxis; } }
        public Axis YAxis { get { return this.verticalAxis; } }
        
        public Color GridColor
        {
            get { return gridTint; }
            set
            {
                this.gridTint = value;
                // Before drawing, the stored value is enough because Draw reads the field; after
                // drawing, the change has to be pushed to the page.
                if (this.drawn)
                    this.panel.ExecJS("chart.updateOptions({chart:{gridColor:'{0}'}});", "gridColor", gridTint.ToWebColor());
            }
        }

        public Color BackgroundColor
        {
            get { return backgroundTint; }
            set
            {
                this.backgroundTint = value;
                if (this.drawn)
                    this.panel.ExecJS("chart.updateOptions({chart:{backgroundColor:'{0}'}});", "backgroundColor", backgroundTint.ToWebColor());
            }
        }

        public Color BackgroundColorEnd
        {
            get { return backgroundEndTint; }
            set
            {
                this.backgroundEndTint = value;
                if (this.drawn)
                    this.panel.ExecJS("chart.updateOptions({chart:{backgroundColorEnd:'{0}'}});", "backgroundColorEnd", backgroundEndTint.ToWebColor());
            }
        }

        public bool Navigation
        {
            get { return navigationEnabled; }
            set
            {
                this.navigationEnabled = value;
                if (this.drawn)
                    this.panel.ExecJS("chart.updateOptions({chart:{navigation:{0}}});", "navigation", navigationEnabled.ToString().ToLower());
            }
        }

        public bool Zoom
        {
            get { return zoomEnabled; }
            set
            {
                this.zoomEnabled = value;
                if (this.drawn)
                    this.panel.ExecJS("chart.updateOptions({chart:{zoom:{0}}});", "zoom", zoomEnabled.ToString().ToLower());
            }
        }

        public bool ShowLegends
        {
            get { return legendsShown; }
            set
            {
                this.legendsShown = value;
                if (this.drawn)
                    this.panel.ExecJS("chart.updateOptions({chart:{showLegends:{0}}});", "showLegends", legendsShown.ToString().ToLower());
            }
        }

        public Chart.LayoutPositions LegendPosition
        {
            get { return this.legendPlacement; }
            set
            {
                this.legendPlacement = value;
                if (this.drawn)
                    this.panel.ExecJS("chart.updateOptions({chart:{legendPosition:'{0}'}});", "legendPosition", this.legendPlacement.ToString().ToLower());
            }
        }

        public Chart.LayoutPositions HelperPosition
        {
            get { return this.helperPlacement; }
            set
            {
                this.helperPlacement = value;
                if (this.drawn)
                    this.panel.ExecJS("chart.updateOptions({chart:{helpPosition:'{0}'}});", "helpPosition", this.helperPlacement.ToString().ToLower());
            }
        }

        public Series this[string name]
        {
            get
            {
                // Reading an unknown name adds an empty Series. That series is then part of Draw,
                // which throws for it until it is given a type.
                if (!this.seriesByName.ContainsKey(name))
                    this.seriesByName.Add(name, new Series());
                return this.seriesByName[name];
            }
        }

        /// <summary>
        /// Builds the script object for one series: an optional data array, then one option block
        /// per type, with pie options collected separately and appended last as Arc.
        /// </summary>
        internal string BuildSerieJson(string serieName, bool sendData = true)
        {
            // The dictionary indexer throws for a name that was never added.
            Series serie = this.seriesByName[serieName];
            // At least one type is required, because the option blocks below supply the closing
            // braces that the trailing options rely on.
            if (serie.seriesByType.Count == 0)
                throw new Exception(serieName + " serie does not have a valid type!");

            string str = "{";

            if (sendData)
            {
                //parse the data items
                str += "data:[";
                int count = 0;
                foreach (ChartData data in serie.Items)
                {
                    // A comma goes before each item except the first.
                    if (count++ > 0) str += ",";
                    // Pie items carry a label with its quotes escaped plus a value, for example
                    // {label:"A",y:5}; the others carry {x:1,y:2}.
                    if (!serie.ContainsType(SerieType.Pie))
                        str += "{x:" + data.X + ",y:" + data.Y + "}";
                    else
                        str += "{label:\"" + data.PieLabel.Replace("\"", "\\\"") + "\",y:" + data.Value + "}";
                }
                // The comma after the array is for the type blocks that always follow.
                str += "],";
            }

            string pieStr = "";
            int i = 0;
            foreach (SerieType serieType in serie.seriesByType.Keys)
            {
                // The separator depends on i, which counts only non-pie blocks, and a pie block
                // adds none, so it leaves no stray comma wherever it is placed.
                if (i > 0 && serieType != SerieType.Pie) str += ",";

                string subStr="";
                Serie aSerie = serie[serieType];
                // Each case opens a block named after its type, writes its own fields and leaves
                // the block open so the shared options below can still be added.
                switch (serieType)
                {
                    case SerieType.Bar:
                        subStr += "Bar:{thickness:" + aSerie.show.ToString().ToLower() + ",stacked:" + aSerie.horizontal.ToString().ToLower() + ",bundled:" + aSerie.barWidth.ToString();
                        break;

                    case SerieType.Line:
                        subStr += "Line:{markers:" + aSerie.show.ToString().ToLower();
                        subStr += ",steps:" + aSerie.Steps.ToString().ToLower();
                        break;

                    case SerieType.Point:
                        subStr += "Point:{markers:" + aSerie.show.ToString().ToLower();
                        break;

                    case SerieType.Pie:
                        subStr += "Pie:{markers:" + aSerie.show.ToString().ToLower();
                        // Ratio and image are written only when the value is more than 0.01 away
                        // from 1. For example, 0.5 gives ",ratio:0.5", while 1.005 is left out.
                        subStr += (Math.Abs(aSerie.innerRadius - 1) > 0.01f) ? ",ratio:" + aSerie.innerRadius : "";
                        subStr += (Math.Abs(aSerie.radius - 1) > 0.01f) ? ",image:" + aSerie.radius : "";
                        // The label sub-block is written only when labelRadius is more than 0.1
                        // away from -1 or when a formatter is set.
                        if (Math.Abs(aSerie.labelRadius + 1) > 0.1f || aSerie.pieLabelFormatter != "")
                        {
                            subStr += ",label:{";
                            subStr += (Math.Abs(aSerie.labelRadius + 1) > 0.1f) ? "percentOffset:" + aSerie.labelRadius : "";
                            // A comma goes before unit only if percentOffset was written, which
                            // shows as the text no longer ending in "{". For example, labelRadius
                            // -1 with formatter "%" gives ",label:{unit:'%'}".
                            subStr += (aSerie.pieLabelFormatter != "") ? (subStr.EndsWith("{") ? "" : ",") + "unit:'" + aSerie.pieLabelFormatter + "'" : "";
                            subStr += "}";
                        }
                        // Label color is sent only when it differs from White.
                        subStr += (aSerie.strokeColor != Color.White) ? ",labelColor:'" + aSerie.strokeColor.ToWebColor() + "'" : "";
                        break;
                }
                // Only Bar and Line blocks get fill, plus a border of width 2 when fillColor is
                // not Transparent.
                if (serieType != SerieType.Point && serieType != SerieType.Pie)
                {
                    subStr += ",fill:" + aSerie.Fill.ToString().ToLower();
                    if (aSerie.fillColor != Color.Transparent)
                        subStr += ",border:{color:'" + aSerie.fillColor.ToWebColor() + "',width:2}";
                }

                subStr += "}";
                // The pie block is held back so it can be wrapped as Arc:{Pie:{...}} after every
                // other block.
                if (serieType == SerieType.Pie)
                    pieStr = subStr;
                else
                {
                    str += subStr;
                    i++;
                }
            }

            if (pieStr != "")
            {
                // Arc follows the data or the last block, with a comma after a block.
                if (str.EndsWith("}"))
                    str += ",";
                str += "Arc:{" + pieStr + "}";
            }

            // These options start with a comma because something is always written before them: a
            // block or Arc.
            if (serie.lineColor != Color.Transparent)
                str += ",fillColor:'" + serie.lineColor.ToWebColor() + "'";
            // The legend is written only when a label is set.
            if (serie.label != "")
                str += ",legend:'" + serie.label + "'";
            str += "}";
            return str;
        }

        public string GetClickedSerieName()
        {
            // clickedData is expected to look like "name_P_index". Anything at or below 0 means
            // either no marker or an empty name, so "sales_P_3" gives "sales".
            int i = this.panel.clickedData.IndexOf("_P_");
            if (i <= 0) return ""; //error or cancel
            return this.panel.clickedData.Substring(0, i);
        }

        public int GetClickedPointIndex()
        {
            // The point index follows the "_P_" marker, as in GetClickedSerieName. Returns -1
            // when the marker is missing or nothing follows it; if parsing fails, TryParse sets
            // the index to 0.
            int i = this.panel.clickedData.IndexOf("_P_");
            if (i <= 0 || i + 3 == this.panel.clickedData.Length) return -1; //error or cancel
            int.TryParse(this.panel.clickedData.Substring(i + 3), out i);
            return i;
        }

        #region Public API
        public void Draw()
        {
            // Draw runs only once; AddDataRange clears drawn when it needs a full rebuild.
            if (this.drawn) return;
            this.drawn = true;

            string str = "[";
            // The names are collected in the same order as the series array, so each entry matches
            // one element.
            string[] strs = new string[this.seriesByName.Keys.Count];
            int j = 0;
            foreach (string s in this.seriesByName.Keys)
            {
                // The text is longer than "[" once a series has been written, so a comma is added
                // before every later series.
                if (str.Length > 1) str += ",";
                str += BuildSerieJson(s, true);
                strs[j++] = s;
            }
            str += "]";

            //build base string
            string prevStr = "{chart:{";
            // Axis ranges, ticks and colors are written as chart options; each is followed by a
            // comma except the last one at backgroundColorEnd.
            prevStr += "xMinRange:" + this.horizontalAxis.TicksValue.ToString() + ",";
            prevStr += "yMinRange:" + this.verticalAxis.TicksValue.ToString() + ",";
            prevStr += "selectionMode:'" + this.selectionMode.ToString().ToLower() + "',";
            prevStr += "showLegends:" + this.legendsShown.ToString().ToLower() + ",";
            prevStr += "navigation:" + this.navigationEnabled.ToString().ToLower() + ",";
            prevStr += "zoom:" + this.zoomEnabled.ToString().ToLower() + ",";
            prevStr += "helpPosition:'" + this.helperPlacement.ToString().ToLower() + "',";
            prevStr += "legendPosition:'" + this.legendPlacement.ToString().ToLower() + "',";

            prevStr += "minY:" + this.verticalAxis.MinValue.ToString() + ",";
            prevStr += "maxY:" + this.verticalAxis.MaxValue.ToString() + ",";
            prevStr += "minX:" + this.horizontalAxis.MinValue.ToString() + ",";
            prevStr += "maxX:" + this.horizontalAxis.MaxValue.ToString() + ",";
            prevStr += "tickX:" + this.horizontalAxis.TickDecimalsValue.ToString() + ",";
            prevStr += "tickY:" + this.verticalAxis.TickDecimalsValue.ToString() + ",";
            prevStr += "gridColor:'" + gridTint.ToWebColor() + "',";
            prevStr += "backgroundColor:'" + backgroundTint.ToWebColor() + "',";
            prevStr += "backgroundColorEnd:'" + backgroundEndTint.ToWebColor() + "'";
            // "$x" in a time formatter is replaced with "_X" before it is sent.
            if (this.horizontalAxis.TimeFormatValue != "")
                prevStr += ",xLabelFormatter:" + this.horizontalAxis.TimeFormatValue.Replace("$x", "_X") + "";
            if (this.verticalAxis.TimeFormatValue != "")
                prevStr += ",yLabelFormatter:" + this.verticalAxis.TimeFormatValue.Replace("$x", "_X") + "";
            if (this.horizontalAxis.MonthNameList != null) prevStr += ",xGridPositions:" + PokeIn.JSON.ArrayTo(this.horizontalAxis.MonthNameList);
            if (this.verticalAxis.MonthNameList != null) prevStr += ",yGridPositions:" + PokeIn.JSON.ArrayTo(this.verticalAxis.MonthNameList);
            if (this.horizontalAxis.FormatterValue != "") prevStr += ",xLabel:'" + this.horizontalAxis.FormatterValue + "'";
            if (this.verticalAxis.FormatterValue != "") prevStr += ",yLabel:'" + this.verticalAxis.FormatterValue + "'";

            //check if any serie is a pie
            foreach (Series s in this.seriesByName.Values)
                if (s.seriesByType.ContainsKey(SerieType.Pie))
                {
                    prevStr += ",multiRadius:true";
                    break;
                }

            // This closes both the chart object and the outer object.
            prevStr += "}}";

            //panel data
            this.panel.ExecJS("init", new JSON(str), strs, new JSON(prevStr));
        }

        /// <param name="serieName">name of the serie</param>
        /// <param name="sendSerieData">indicates whether the data points of the serie are sent</param>
        public void AddUpdateSerie(string serieName, bool sendSerieData = true)
        {
            // Before drawing nothing is sent, because Draw will include every series as it stands
            // at that point.
            if (!this.drawn) return;

            string json = BuildSerieJson(serieName, sendSerieData);
            this.panel.ExecJS("addUpdateSerie", serieName, new JSON(json));
        }

        public void RemoveSerie(string serieName)
        {
            // Only names that were actually removed are reported to the page, and only once it
            // is drawn, so removing an unknown series does nothing.
            if (seriesByName.Remove(serieName) && this.drawn)
                this.panel.ExecJS("removeSerie", serieName);
        }

        public void AddData(string serieName, ChartData data, bool sliceBack = false)
        {
            AddDataRange(serieName, new ChartData[] { data }, sliceBack);
        }

        public void AddDataRange(string serieName, ChartData[] data, bool sliceBack = false)
        {
            //check if the serie is a pie
            bool needRedraw = false;
            // An unknown name throws here, because this method does not create series the way the
            // indexer does.
            Series s = seriesByName[serieName];
            if (s.seriesByType.ContainsKey(SerieType.Pie)) needRedraw = true;

            // With sliceBack, as many items are removed from the front as were added, so the count
            // stays the same. For example, 10 items plus 2 new ones become 12, and then the first
            // 2 are removed to leave 10.
            s.items.AddRange(data);
            if (sliceBack)/*delete n index*/
                s.items.RemoveRange(0, data.Length);

            //send only if it is already drawn!
            if (this.drawn)
            {
                //update
                bool isPie = s.seriesByType.ContainsKey(SerieType.Pie);
                // Only the new items are sent, in the same item format BuildSerieJson uses.
                string str = "[";
                foreach (ChartData a in data)
                {
                    if (str.Length > 1) str += ",";
                    if (!isPie)
                        str += "{x:" + a.X + ",y:" + a.Y + "}";
                    else
                        str += "{label:\"" + a.PieLabel.Replace("\"", "\\\"") + "\",y:" + a.Value + "}";
                }

                //Lets exec JS
                str += "]";
                // The page gets sliceBack too, so it can drop the same number of old points.
                if (!needRedraw)
                    this.panel.ExecJS("addDataRange", serieName, new JSON(str), sliceBack);
                else
                {
                    //we need to redraw the thing!
                    this.drawn = false;
                    this.Draw();
                }
            }
        }
        #endregion
    }
}
