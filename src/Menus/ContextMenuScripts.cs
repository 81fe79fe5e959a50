using System.Windows.Forms;

namespace Menus
{
    /// <summary>
    /// Derives from ContextMenu only so it can reach the protected static ToString.
    /// </summary>
    internal sealed class ContextMenuScripts : VisualJS.Web.Forms.ContextMenu
    {
        public static string GetMenuScript(VisualJS.Web.Forms.ContextMenu menu, string name, string parentName)
        {
            // Copies into locals so they can be passed by ref.
            return ToString(ref menu, ref name, ref parentName);
        }
    }
}
