using System.Windows.Forms;

namespace Menus
{
    /// <summary>
    /// Derives from ContextMenu only so it can reach the protected static BuildMenuScript.
    /// </summary>
    internal sealed class ContextMenuScripts : VisualJS.Web.Forms.ContextMenu
    {
        public static string GetMenuScript(VisualJS.Web.Forms.ContextMenu menu, string name, string parentName)
        {
            return BuildMenuScript(ref menu, ref name, ref parentName);
        }
    }
}
