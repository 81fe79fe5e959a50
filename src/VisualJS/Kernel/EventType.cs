/*
 * Numbers client event kinds explicitly from 1 to 21, so reordering members never renumbers them;
 * no member is 0, so default(EventType) matches no named kind.
 */
namespace VisualJS.Kernel
{
    public enum EventType
    {
        MouseDown = 1,
        MouseUp = 2,
        MouseWheel = 3,
        KeyDown = 4,
        KeyUp = 5,
        SelectedIndexChanged = 6,
        ValueChanged = 7,
        SizeChanged = 8,
        LocationChanged = 9,
        FormClosed = 10,
        Load = 11,
        Navigated = 12,
        DoubleClick = 13,
        ColumnClick = 14,
        Enter = 15,
        Leave = 16,
        Closed = 17,
        Opened = 18,
        Updated = 19,
        Edited = 20,
        InformationReceived = 21
    }
}
