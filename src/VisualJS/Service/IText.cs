/*
 * Contract for objects that expose an ID string and read-write Text.
 */
namespace VisualJS.Service
{
    public interface IText
    {
        string ObjectId();
        string Text { get; set; }
    }
}
