/*
 * Icon choices for a message box: error, warning, information and question.
 */
namespace VisualJS.Web.Forms
{
    public enum MessageBoxIcons
    {
        Error,
        Warning,
        Information,
        Question
    }
}
