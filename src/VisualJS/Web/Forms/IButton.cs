/*
 * Button contract: multiple-click prevention, validation check mode, and an object ID accessor.
 */
using System.Windows.Forms;
using VisualJS.Service;

namespace VisualJS.Web.Forms
{
    public interface IButton
    {
        bool PreventMultipleClicks { get; set; }
        CheckValidations ValidationsCheckMode { get; set; }
        string ObjectId();
    }
}
