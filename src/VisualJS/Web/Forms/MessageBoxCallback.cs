/*
 * Callback signature that is handed the resulting MessageBoxResult button value.
 */
namespace VisualJS.Web.Forms
{
    public delegate void MessageBoxCallback(MessageBoxResult button);
}
