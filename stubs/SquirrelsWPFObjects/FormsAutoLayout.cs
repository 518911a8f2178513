// Stand-in for the maker's SquirrelsWPFObjects library (not served by any registry): FormsAutoLayout, which holds the
// side of the screen the control window is docked to in the device-window auto layout.
namespace SquirrelsWPFObjects
{
    public static class FormsAutoLayout
    {
        /// <summary>Side the main window sits on; values are above 0 (the caller treats 0 or less as "no auto layout").</summary>
        public enum MainWindowDirection
        {
            MAIN_WINDOW_DIRECTION_LEFT = 1,
            MAIN_WINDOW_DIRECTION_TOP = 2,
            MAIN_WINDOW_DIRECTION_RIGHT = 3,
            MAIN_WINDOW_DIRECTION_BOTTOM = 4
        }
    }
}
