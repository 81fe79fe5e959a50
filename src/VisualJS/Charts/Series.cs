/*
 * Holds chart series settings as plain mutable data. Serie stores how one chart type looks: fill,
 * pie radii, label radius and formatter, fill and stroke colors, bar width and flags. Series
 * groups a list of ChartData items with a label, a line color and at most one Serie per SerieType,
 * which its indexer creates on first access. The fields are internal, so code in the same assembly
 * can read them directly, and the property wrappers pass values through unchecked.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using VisualJS.Web.Forms;
using System.Runtime.CompilerServices;

namespace VisualJS.Charts {
    /// <summary>
    /// Its setters store any value without range checks, so a negative radius or a fill above 1 is
    /// kept as given.
    /// </summary>
    public class Serie {
        internal bool show = false;
        internal bool steps = false;
        internal bool horizontal = false;

        internal float fill = 0.4f;
        internal float innerRadius = 1.0f;
        internal float radius = 1.0f;
        /// <summary>
        /// Defaults to -1, unlike the other two radii, which start at 1.
        /// </summary>
        internal float labelRadius = -1.0f;
        internal string pieLabelFormatter = "";

        internal Color fillColor = Color.Transparent;
        internal Color strokeColor = Color.White;

        internal float barWidth = 1.0f;

        /// <summary>
        /// od .show()
        /// </summary>
        public bool Show {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get { return show; }
            [MethodImpl( MethodImplOptions.NoInlining )]
            set { show = value; }
        }
        /// <summary>
        /// Pokud je nastavena na true a Type je Bar, sloupce se nebudou překrývat
        /// </summary>
        public bool Steps {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get { return steps; }
            [MethodImpl( MethodImplOptions.NoInlining )]
            set { steps = value; }
        }
        /// <summary>
        /// Pokud je nastavena na true a Type je Bar, sloupce se zobrazí horizontálně (do leva)
        /// </summary>
        public bool Horizontal {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get { return horizontal; }
            [MethodImpl( MethodImplOptions.NoInlining )]
            set { horizontal = value; }
        }

        /// <summary>
        /// od .fill()
        /// </summary>
        public float Fill {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get { return fill; }
            [MethodImpl( MethodImplOptions.NoInlining )]
            set { fill = value; }
        }
        /// <summary>
        /// od .innerRadius()
        /// </summary>
        public float InnerRadius {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get { return innerRadius; }
            [MethodImpl( MethodImplOptions.NoInlining )]
            set { innerRadius = value; }
        }
        /// <summary>
        /// od .radius()
        /// </summary>
        public float Radius {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get { return radius; }
            [MethodImpl( MethodImplOptions.NoInlining )]
            set { radius = value; }
        }
        /// <summary>
        /// od .labelRadius()
        /// </summary>
        public float LabelRadius {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get { return labelRadius; }
            [MethodImpl( MethodImplOptions.NoInlining )]
            set { labelRadius = value; }
        }
        /// <summary>
        /// od .labelFormatter()
        /// </summary>
        public string PieLabelFormatter {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get { return pieLabelFormatter; }
            [MethodImpl( MethodImplOptions.NoInlining )]
            set { pieLabelFormatter = value; }
        }
        /// <summary>
        /// od .fillColor()
        /// </summary>
        public Color FillColor {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get { return fillColor; }
            [MethodImpl( MethodImplOptions.NoInlining )]
            set { fillColor = value; }
        }
        /// <summary>
        /// od .color(  , barva, )
        /// </summary>
        public Color StrokeColor {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get { return strokeColor; }
            [MethodImpl( MethodImplOptions.NoInlining )]
            set { strokeColor = value; }
        }
        /// <summary>
        /// od .barWidth()
        /// </summary>
        public float BarWidth {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get { return barWidth; }
            [MethodImpl( MethodImplOptions.NoInlining )]
            set { barWidth = value; }
        }
    }

    public class Series {
        /// <summary>
        /// Created once and never replaced; Items has no setter and returns this same list, so
        /// callers add and remove data through it.
        /// </summary>
        internal List<ChartData> items = new List<ChartData>();
        /// <summary>
        /// Keyed by SerieType, so each type maps to at most one Serie; the indexer fills it lazily.
        /// </summary>
        internal Dictionary<SerieType, Serie> seriesByType = new Dictionary<SerieType, Serie>();
        internal Color lineColor = Color.Transparent;
        internal string label = "";

        public List<ChartData> Items {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get { return items; }
        }

        /// <summary>
        /// Vrací objekt určené serie typu
        /// </summary>
        public Serie this[SerieType type] {
            // Reading creates the entry. On an empty Series, series[SerieType.Line] adds a new
            // Serie with fill 0 and returns it, and ContainsType(SerieType.Line) is true
            // afterwards even if nothing was set. Later reads return that same instance, so
            // changes made through it persist.
            [MethodImpl( MethodImplOptions.NoInlining )]
            get {
                //Pokud neobsahuje tento typ
                if (seriesByType.ContainsKey( type ) == false) {
                    // Added before the fill check so that seriesByType[type] on the next lines
                    // resolves the new entry.
                    seriesByType.Add( type, new Serie() );
                    if(type == SerieType.Line || type == SerieType.Point) {
                        // Line and Point start with fill 0 instead of the 0.4 field default; every
                        // other type keeps 0.4.
                        seriesByType[type].fill = 0.0f;
                    }
                }
                // Both paths end here and return the stored instance rather than a copy, since
                // Serie is a class.
                return seriesByType[type];
            }
        }
        /// <summary>
        /// Zjistí zda obsahuje daný typ
        /// </summary>
        /// <param name="type">Sledovaný typ serie</param>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public bool ContainsType(SerieType type) {
            // Checks without creating anything, unlike the indexer, so it can test for a type
            // before any settings are read.
            return seriesByType.ContainsKey(type);
        }
        /// <summary>
        /// Odstraní daný typ
        /// </summary>
        /// <param name="type">Odstraňovaný typ serie</param>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public void RemoveType(SerieType type) {
            // Does nothing when the type is absent; a later indexer read recreates it with default
            // values, so earlier settings are lost.
            seriesByType.Remove(type);
        }
        /// <summary>
        /// od .color(  , barva, )
        /// </summary>
        public Color LineColor {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get { return lineColor; }
            [MethodImpl( MethodImplOptions.NoInlining )]
            set { lineColor = value; }
        }
        /// <summary>
        /// od .label = labl
        /// </summary>
        public string Label {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get { return label; }
            [MethodImpl( MethodImplOptions.NoInlining )]
            set { label = value; }
        }
    }
}
