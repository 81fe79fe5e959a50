/*
 * Single-method contract for types whose content list can be updated on demand.
 */
namespace VisualJS.Service
{
    public interface IContentList
    {
        void UpdateContentList();
    }
}
