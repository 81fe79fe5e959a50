/*
 * Names the three themes: Default, Black and Modern.
 */
namespace VisualJS.Kernel
{
    public enum Theme
    {
        Default,
        Black,
        Modern
    }
}
