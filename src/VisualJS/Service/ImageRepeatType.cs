/*
 * Image repeat modes: no repeat, along X, along Y, or both axes.
 */
namespace VisualJS.Service
{
    public enum ImageRepeatType
    {
        NoRepeat,
        RepeatX,
        RepeatY,
        RepeatXY
    }
}
