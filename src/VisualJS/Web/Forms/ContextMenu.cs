/*
 * Mirrors a Windows Forms context menu as a JavaScript object. BuildMenuScript declares
 * ctxMnInstance_<name> and fills its menuItems array through BuildItemsScript. BuildItemsScript
 * recurses into submenus and stamps each MenuItem.Tag with that item's index path. SetIcon and
 * UpdateMenuItemOnClient later rebuild one item's assignment from that tag and send it through
 * HostControl. They do nothing unless BuildMenuScript has recorded MenuName and HostControl is
 * assigned. Both paths read icon URLs from IconUrls.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Web;
using ClientBridge;

namespace VisualJS.Web.Forms
{
    /// <summary>
    /// VisualJS ContextMenu.
    /// </summary>
    [System.Drawing.ToolboxBitmap(typeof(System.Windows.Forms.ContextMenu))]
    [Description("VisualJS Context Menu")]
    public class ContextMenu : System.Windows.Forms.ContextMenu
    {
        /// <summary>
        /// Empty until BuildMenuScript runs; SendMenuItemUpdate treats empty as "not rendered yet"
        /// and sends nothing.
        /// </summary>
        internal string MenuName;
        internal Control HostControl;
        /// <summary>
        /// Keyed by MenuItem instance; an item with no entry is emitted with an empty icon string.
        /// </summary>
        internal Dictionary<MenuItem, string> IconUrls;

        public ContextMenu()
        {
            MenuName = string.Empty;
            IconUrls = new Dictionary<MenuItem, string>();
        }

        protected static string BuildMenuScript(ref ContextMenu menu, ref string name, ref string parentName)
        {
            string instanceName = "ctxMnInstance_" + name;
            // parentName is split at 'é', and only the first piece, trimmed, goes into
            // parentSignature.
            string s = instanceName + " = { name: '" + name + "', menuItems: [], parentSignature: ' "
                + parentName.Split('é')[0].Trim() + " ', trackedParentSignature: false };";

            if (menu.MenuItems.Count > 0)
            {
                // Skipped for an empty menu, so menuItems stays [].
                s += BuildItemsScript("menuItems[", instanceName, menu.MenuItems, ref menu);
            }
            s += instanceName + ";" + "var len = ";
            // Here the whole parentName, not just its first piece, is used as a JavaScript
            // expression.
            s += parentName + ".length;";

            // Recording the name is what later lets SendMenuItemUpdate address this instance.
            menu.MenuName = name;

            return s;
        }

        /// <summary>
        /// Recurses into submenus by extending the index path, so a second child of item 0 gets the
        /// path "menuItems[0].subMenu[1".
        /// </summary>
        internal static string BuildItemsScript(string indexString, string instanceName, Menu.MenuItemCollection items, ref ContextMenu menu)
        {
            string s = "";
            int count = items.Count;

            for (int i = 0; i < count; i++)
            {
                s += instanceName + ".";
                MenuItem item = items[i];

                string iconUrl = "";

                if (menu.IconUrls.ContainsKey(item))
                {
                    iconUrl = menu.IconUrls[item];
                }
                // For path "menuItems[" and i = 2 this emits "…menuItems[2] = { text: "…", icon:
                // '…', enabled: true, subMenu: [ ] };". Text and icon are JavaScript-escaped, and
                // the bool is lower-cased.
                s += indexString + i.ToString() +
                    "] = { text: \"" + HttpUtility.JavaScriptStringEncode(item.Text) + "\", icon: '" + HttpUtility.JavaScriptStringEncode(iconUrl) + "'" +
                    ", enabled: " + item.Enabled.ToString().ToLower() + ", subMenu: [ ] };";

                // Overwrites any existing Tag with the prefix plus the unclosed path, e.g.
                // "menuItems[2".
                item.Tag = "SertV8.getDisabledContext_Tag_" + indexString + i.ToString();

                if (item.MenuItems.Count > 0)
                {
                    // Children are emitted after their parent, so the parent's empty subMenu array
                    // exists before they are indexed into it.
                    s += BuildItemsScript(indexString + i.ToString() + "].subMenu[", instanceName, item.MenuItems, ref menu);
                }
            }

            return s;
        }

        /// <summary>
        /// Sets the icon for the menu item.
        /// </summary>
        public void SetIcon(MenuItem item, string iconURL)
        {
            IconUrls[item] = iconURL;
            this.SendMenuItemUpdate(ref item);
        }
        /// <summary>
        /// Updates the menu item on the client.
        /// </summary>
        public void UpdateMenuItemOnClient(MenuItem item)
        {
            this.SendMenuItemUpdate(ref item);
        }
        internal void SendMenuItemUpdate(ref MenuItem item)
        {
            if (this.MenuName != string.Empty && this.HostControl != null)
            {
                // A null Tag throws here, and a Tag without the prefix throws below, so only items
                // tagged by BuildItemsScript can be updated.
                string tag = item.Tag.ToString();
                if (tag.StartsWith("SertV8.getDisabledContext_Tag_"))
                {
                    tag = tag.Replace("SertV8.getDisabledContext_Tag_", "");
                }
                else
                {
                    throw new Exception("ctx.UpdateMenuItemOnClient: ContextMenu.reactId and ContextMenu.contextMenuSetOnControl should only be set internally (VisualJS).");
                }

                string iconUrl = "";

                if (this.IconUrls.ContainsKey(item))
                {
                    iconUrl = this.IconUrls[item];
                }
                // Closes the stored path with "]" and rebuilds the same assignment
                // BuildItemsScript wrote, with the item's current text, icon and enabled state.
                tag = "ctxMnInstance_" + this.MenuName + "." + tag
                    + "] = { text: \"" + HttpUtility.JavaScriptStringEncode(item.Text) + "\", icon: '" + HttpUtility.JavaScriptStringEncode(iconUrl)
                    + "', enabled: " + item.Enabled.ToString().ToLower()
                    + ", subMenu: [ ] };";

                ((IClientControl)this.HostControl).SendToClient(tag);
            }
        }
        /// <summary>
        /// Removes the icon property for the given item.
        /// </summary>
        public void RemoveIcon(MenuItem item)
        {
            // Only the local map changes. No script is sent, so the client keeps the old icon
            // until the item is updated again.
            this.IconUrls.Remove(item);
        }
    }
}
