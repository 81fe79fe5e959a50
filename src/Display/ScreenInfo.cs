namespace Display {
    using VisualJS.Kernel;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Holds a screen width setting and whether the form is meant for touch screens.
    /// </summary>
    internal sealed class ScreenInfo {
        /// <summary>
        /// Both fields stay writable after construction; the constructor only sets their starting
        /// values.
        /// </summary>
        internal ScreenWidth WidthSetting;
        internal bool TouchPreferred;

        /// <summary>
        /// Initializes a new instance of the ScreenInfo class.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ScreenInfo(ScreenWidth widthSetting, bool touchPreferred) {
            WidthSetting = widthSetting;
            TouchPreferred = touchPreferred;
        }
    }
}
