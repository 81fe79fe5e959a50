/*
 * Grow/shrink modes: none, by width or height, keeping X/Y, or kept centered.
 */
namespace VisualJS.Service
{
    public enum GrowShrink
    {
        None,
        ByWidth,
        ByHeight,
        ByWidthKeepX,
        ByHeightKeepY,
        ByWHKeepXY,
        KeepInCenter
    }
}
