/*
 * Lists the chart series kinds: bar, line, point and pie.
 */
namespace VisualJS.Charts
{
    public enum SerieType
    {
        Bar,
        Line,
        Point,
        Pie,
    }
}
