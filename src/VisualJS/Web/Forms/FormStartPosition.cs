/*
 * Form placement modes: manual, centered on screen, or kept centered, optionally by size.
 */
namespace VisualJS.Web.Forms
{
    public enum FormStartPosition
    {
        Manual,
        CenterScreen,
        KeepInCenter,
        KeepInCenterBySize
    }
}
