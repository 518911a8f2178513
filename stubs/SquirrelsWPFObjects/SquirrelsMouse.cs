// Stand-in for the maker's SquirrelsWPFObjects library (not served by any registry): SquirrelsMouse, the cursor shown
// while the control window is dragged.
using System.Windows;
using System.Windows.Input;

namespace SquirrelsWPFObjects
{
    public static class SquirrelsMouse
    {
        public enum ResizeDirection
        {
            None,
            Unknown,
            Move
        }

        /// <summary>Shows the cursor for the direction (the move cursor for Move, the window's normal cursor otherwise).</summary>
        public static void SetResizeCursor(Window window, ResizeDirection direction)
        {
            if (window == null)
            {
                return;
            }
            window.Cursor = direction == ResizeDirection.Move ? Cursors.SizeAll : null;
        }

        /// <summary>Gives the window back its normal cursor.</summary>
        public static void ResetCursor(Window window)
        {
            if (window != null)
            {
                window.Cursor = null;
            }
        }
    }
}
