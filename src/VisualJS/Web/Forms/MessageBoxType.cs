/*
 * Message box button sets; the values 2 and 7–10 avoid MessageBoxResult's 0–6.
 */
namespace VisualJS.Web.Forms
{
    public enum MessageBoxType
    {
        Ok = 2,
        YesNo = 7,
        YesNoCancel = 8,
        AbortRetryIgnore = 9,
        OkCancel = 10
    }
}
