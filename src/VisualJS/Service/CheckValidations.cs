/*
 * Chooses where validations are checked: never, on the form, or on the parent.
 */
namespace VisualJS.Service
{
    public enum CheckValidations
    {
        Never,
        OnForm,
        OnParent
    }
}
