namespace Display {
    using VisualJS.Kernel;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Holds a screen width setting and whether resizing is allowed.
    /// </summary>
    internal sealed class ScreenInfo {
        internal ScreenWidth WidthSetting;
        internal bool Resizable;

        /// <summary>
        /// Initializes a new instance of the ScreenInfo class.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ScreenInfo(ScreenWidth widthSetting, bool resizable) {
            WidthSetting = widthSetting;
            Resizable = resizable;
        }
    }
}
