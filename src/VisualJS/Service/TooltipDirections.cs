/*
 * Compass directions for tooltips: east, west, south and north.
 */
namespace VisualJS.Service
{
    public enum TooltipDirections
    {
        East,
        West,
        South,
        North
    }
}
