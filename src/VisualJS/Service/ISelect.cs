/*
 * Single-method contract for types that report an object ID as a string.
 */
namespace VisualJS.Service
{
    public interface ISelect
    {
        string ObjectId();
    }
}
