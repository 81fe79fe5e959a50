/*
 * Message box results; the values skip 2, which MessageBoxType uses for Ok.
 */
namespace VisualJS.Web.Forms
{
    public enum MessageBoxResult
    {
        No = 0,
        Yes = 1,
        Cancel = 3,
        Abort = 4,
        Retry = 5,
        Ignore = 6
    }
}
