/*
 * Marks whether an event arose internally or came from the client.
 */
namespace VisualJS.Service
{
    public enum EventOrigin
    {
        Internal,
        Client
    }

}
