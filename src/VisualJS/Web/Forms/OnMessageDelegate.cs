/*
 * Message handler signature: sender, message text, and an arbitrary data object.
 */
namespace VisualJS.Web.Forms
{
    public delegate void OnMessage(object sender, string message, object data);
}
