/*
 * Holds one chart point as doubles: either an X/Y pair for plotted series, or a single value with
 * a label for pie slices. Constructors that take a DateTime convert it through ToChartData, so
 * each coordinate ends up in the same double field whatever type it started as. The properties
 * just read and write those fields.
 */
using System;
using System.Web;

namespace VisualJS.Charts
{
    public class ChartData
    {
        /// <summary>
        /// All fields start at zero and pieLabel at null, so a point built by an X/Y constructor
        /// keeps Value at 0 and PieLabel null, and a pie point keeps X and Y at 0.
        /// </summary>
        internal double xValue = 0;
        internal double yValue = 0;
        internal double numericValue = 0;
        internal string pieLabel = null;

        public double X { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        get { return xValue; } [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        set { xValue = value; } }
        public double Y { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        get { return yValue; } [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        set { yValue = value; } }
        public double Value { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        get { return numericValue; } [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        set { numericValue = value; } }
        public string PieLabel { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        get { return pieLabel; } [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        set { pieLabel = value; } }

        /// <summary>
        /// Leaves every field at its default, so values must then be set through the properties.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ChartData() { }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ChartData(double _x, double _y)
        {
            this.xValue = _x;
            this.yValue = _y;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ChartData(DateTime _x, double _y)
        {
            // The date goes through the ToChartData extension so it lands in the same double field
            // as a numeric X would; the mixed overloads below do the same for whichever side is a
            // DateTime.
            this.xValue = _x.ToChartData();
            this.yValue = _y;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ChartData(double _x, DateTime _y)
        {
            this.xValue = _x;
            this.yValue = _y.ToChartData();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ChartData(DateTime _x, DateTime _y)
        {
            this.xValue = _x.ToChartData();
            this.yValue = _y.ToChartData();
        }
        /// <summary>
        /// Pie-slice form: fills only Value and PieLabel, and stores the label as given, null
        /// included.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ChartData(double _val, string _pieLabel)
        {
            this.numericValue = _val;
            this.pieLabel = _pieLabel;
        }
    }
}
