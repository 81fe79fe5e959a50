/*
 * Delegate signature for handlers that take a single string value.
 */
using System.Windows.Forms;
using VisualJS.Service;
using VisualJS.Web.Forms;

namespace VisualJS.Kernel
{
    public delegate void ClientEvent(string value);
}
