/*
 * Delegate signature that receives PokeIn connection details and a form name string.
 */
using System.Web;
using System.Windows.Forms;

using PokeIn.Comet;

namespace VisualJS
{
    public delegate void FormOpenDelegate(ConnectionDetails details, string formName);
}
