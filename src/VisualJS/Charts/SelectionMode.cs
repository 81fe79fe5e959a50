/*
 * Names the axes a chart selection uses: none, X, Y, or both.
 */
namespace VisualJS.Charts
{
    public enum SelectionMode
    {
        NONE,
        X,
        Y,
        XY
    }

}
