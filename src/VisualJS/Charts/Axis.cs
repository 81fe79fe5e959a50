/*
 * Holds the settings of one chart axis and keeps them in step with the client. Each setter stores
 * its value in a backing field. Once the owning chart's drawn flag is set, the setter also runs
 * VisualJS.Charts.setAxisProperty with a key made of the axis sign and a property name. Before
 * drawing, the values only live in the fields.
 */
namespace VisualJS.Charts
{
    /// <summary>
    /// A graph/chart axis.
    /// </summary>
    public class Axis
    {
        /// <summary>
        /// Every setter reads this chart's drawn flag and panel, and nothing checks it for null. So
        /// an Axis built with a null chart throws NullReferenceException on any set.
        /// </summary>
        internal Chart OwnerChart;

        /// <summary>
        /// Prefixed to every client key: an axis built with sign "x" sends "x.ticks", "x.min",
        /// "x.max" and so on.
        /// </summary>
        internal string AxisSign;
        internal double TicksValue;
        internal double MinValue;
        internal double MaxValue;
        internal int TickDecimalsValue;
        internal string[] MonthNameList;

        /// <summary>
        /// May be empty.
        /// </summary>
        internal string TimeFormatValue;
        /// <summary>
        /// May be empty.
        /// </summary>
        internal string FormatterValue;

        internal Axis(Chart chart, string sign)
        {
            // Both strings start empty rather than null, so TimeFormat and FormatterFunction
            // return "" until a caller assigns something else.
            TimeFormatValue = "";
            FormatterValue = "";

            OwnerChart = chart;
            AxisSign = sign;
        }

        public double Ticks
        {
            get
            {
                return TicksValue;
            }
            set
            {
                TicksValue = value;
                // Only a drawn chart gets the script call; assigning the same value again still
                // sends it again.
                if (OwnerChart.drawn)
                    OwnerChart.panel.RunScript("VisualJS.Charts.setAxisProperty", AxisSign + ".ticks", TicksValue);
            }
        }
        public double Min
        {
            get
            {
                return MinValue;
            }
            set
            {
                MinValue = value;
                if (OwnerChart.drawn)
                    OwnerChart.panel.RunScript("VisualJS.Charts.setAxisProperty", AxisSign + ".min", MinValue);
            }
        }
        public double Max
        {
            get
            {
                return MaxValue;
            }
            set
            {
                MaxValue = value;
                if (OwnerChart.drawn)
                    OwnerChart.panel.RunScript("VisualJS.Charts.setAxisProperty", AxisSign + ".max", MaxValue);
            }
        }
        public int TickDecimals
        {
            get
            {
                return TickDecimalsValue;
            }
            set
            {
                TickDecimalsValue = value;
                if (OwnerChart.drawn)
                    OwnerChart.panel.RunScript("VisualJS.Charts.setAxisProperty", AxisSign + ".tickDecimals", TickDecimalsValue);
            }
        }
        /// <summary>
        /// Write-only; the array reference is stored and passed to RunScript as it stands, null
        /// included.
        /// </summary>
        public string[] MonthNames
        {
            set
            {
                MonthNameList = value;
                if (OwnerChart.drawn)
                    OwnerChart.panel.RunScript("VisualJS.Charts.setAxisProperty", AxisSign + ".monthNames", MonthNameList);
            }
        }
        public string TimeFormat
        {
            get
            {
                return TimeFormatValue;
            }
            set
            {
                TimeFormatValue = value;
                if (OwnerChart.drawn)
                    OwnerChart.panel.RunScript("VisualJS.Charts.setAxisProperty", AxisSign + ".timeformat", TimeFormatValue);
            }
        }
        public string FormatterFunction
        {
            get
            {
                return FormatterValue;
            }
            set
            {
                FormatterValue = value;
                // Unlike TimeFormat, which sends its plain string, this wraps the text in
                // Kernel.JSON before sending it.
                if (OwnerChart.drawn)
                    OwnerChart.panel.RunScript("VisualJS.Charts.setAxisProperty", AxisSign + ".tickFormatter", new Kernel.JSON(FormatterValue));
            }
        }
    }
}
