namespace VisualJS.Kernel
{
    /// <summary>
    /// The screen widths a form is meant for. A zero Min or Max leaves that side open; 0 and 0
    /// accept any width.
    /// </summary>
    public struct ScreenWidth
    {
        public int Min { get; set; }
        public int Max { get; set; }
    }
}
