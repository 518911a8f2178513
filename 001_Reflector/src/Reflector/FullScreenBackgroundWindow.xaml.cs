/*
 * Covers each display with a full-screen background window that shows a configured color and,
 * optionally, the current desktop wallpaper. A static dictionary keyed by screen holds the open
 * windows. OpenFullscreenBackgrounds creates windows only for screens that have none yet. The
 * other static methods act on every entry in the dictionary to refresh the background, toggle the
 * cursor or close the windows. Each window starts at its screen's top-left corner in
 * device-independent units, maximizes once loaded, and asks the main window to redisplay its
 * device windows whenever it is activated.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Squirrels;
using System.Windows.Forms;
using System.Collections.Generic;

namespace Reflector
{
    public partial class FullScreenBackgroundWindow : Window
    {
        private const string TAG = "FullScreen";

        #region Static Elements
        internal System.Windows.Forms.Screen Screen;
        /// <summary>
        /// Stays null until the first OpenFullscreenBackgrounds call, and every static helper
        /// treats null or empty as nothing to do. Keying by screen lets a repeated open call skip
        /// screens that already have a window.
        /// </summary>
        private static Dictionary<System.Windows.Forms.Screen, FullScreenBackgroundWindow> Windows;
        #endregion

        /// <summary>
        /// This constructor is private, so windows come only from OpenFullscreenBackgrounds. The
        /// top and left values are already device-independent. The window shows itself before the
        /// caller adds it to the dictionary.
        /// </summary>
        private FullScreenBackgroundWindow(System.Windows.Forms.Screen screen, double top, double left)
        {
            InitializeComponent();

            Screen = screen;
            this.Top = top;
            this.Left = left;
            this.Icon = App.GetIcon();
            this.Loaded += FullScreenBackgroundWindow_Loaded;
            
            // Runs before Show, so the background is set by the time the window first appears.
            ApplyBackground();

            if (ReflectorConfigSettings.ShowFullscreenBackgroundWindowBorder)
            {
                DebugBorder.Visibility = Visibility.Visible;
            }

            this.Show();
        }
        public void ShowMouseCursor(bool show)
        {
            // Cursor requests are ignored while the device-window list does not exist.
            if (DeviceWindow.OpenDeviceWindows == null)
            {
                return;
            }
            if (show)
            {
                // A null cursor drops the override, so the normal inherited cursor returns.
                Cursor = null;
            }
            else
            {
                Cursor = System.Windows.Input.Cursors.None;
            }
        }
        private void FullScreenBackgroundWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Maximizing only after Loaded makes the window fill the monitor its top-left position
            // put it on.
            this.WindowState = WindowState.Maximized;
            Logger.D(TAG, "[UX] [FULLSCREEN] Fullscreen background window position and size: " + this.Top.ToString() + "," + this.Left.ToString() + "  " + this.ActualWidth.ToString() + " x " + this.ActualHeight.ToString());

        }
        private void FullScreenBackgroundWindow_Activated(object sender, EventArgs e)
        {
            // Any activation of a background window, such as a click on it, makes the main window
            // redisplay its device windows.
            MainWindow.MainWindowInstance.RedisplayDeviceWindows();
        }
        /// <summary>
        /// The old wallpaper image and canvas children are cleared first, so a refresh never leaves
        /// stale content. The color comes next, then the wallpaper. Each wallpaper failure logs and
        /// returns early, which leaves just the color. An empty color setting keeps whatever
        /// Background the window already had.
        /// </summary>
        private void ApplyBackground()
        {
            // Clear cached desktop reflection
            DesktopBackgroundViewboxImage.Source = null;

            // Clear other stuff
            if (DesktopBackgroundCanvas.Children != null)
            {
                DesktopBackgroundCanvas.Children.Clear();
            }

            // if background specified, apply it
            if (!string.IsNullOrEmpty(ReflectorSettings.FullscreenBackground))
            {
                try
                {
                    // The converter accepts strings such as "Black" or "#FF000000". An invalid
                    // string throws, is logged, and leaves the previous background.
                    Background = (SolidColorBrush)new BrushConverter().ConvertFrom(ReflectorSettings.FullscreenBackground);
                }
                catch
                {
                    Logger.E(TAG, "[UX] [BKGD] Unable to set fullscreen background. Color is not valid.");
                }
            }
            if (ReflectorSettings.UseDesktopBackground)
            {
                SquirrelsWPFObjects.DesktopWallpaper desktop_wallpaper = null;
                try
                {
                    desktop_wallpaper = SquirrelsWPFObjects.DesktopWallpaper.GetCurrentDesktopWallpaper();
                }
                catch (Exception e)
                {
                    Logger.W(TAG, "[UX] [BKGD] Unable to get desktop wallpaper. Exception: " + e.Message);
                    return;
                }
                if (desktop_wallpaper == null)
                {
                    Logger.W(TAG, "[UX] [BKGD] Unable to get desktop wallpaper.");
                    return;
                }
                else if (string.IsNullOrWhiteSpace(desktop_wallpaper.ImageFileLocation))
                {
                    Logger.W(TAG, "[UX] [BKGD] Wallpaper doesn't have file location, cannot load.");
                    return;
                }

                Logger.V(TAG, "[UX] [BKGD] Wallpeper file: " + desktop_wallpaper.ImageFileLocation);

                // load the image into an image source
                ImageSource image_source = null;
                try
                {
                    // RelativeOrAbsolute lets a plain Windows path such as C:\x.jpg parse as an
                    // absolute file URI.
                    image_source = BitmapFrame.Create(new Uri(desktop_wallpaper.ImageFileLocation, UriKind.RelativeOrAbsolute));
                }
                catch (Exception e)
                {
                    Logger.E(TAG, "[UX] [BKGD] Unable to create wallpaper as image source.  Exception: " + e.Message);
                    return;
                }
                if (image_source == null)
                {
                    Logger.W(TAG, "[UX] [BKGD] Unable to create wallpaper as image source.");
                    return;
                }

                // With an Invalid style the image source stays null, so only the color shows.
                if (desktop_wallpaper.Style != SquirrelsWPFObjects.DesktopWallpaper.WallpaperStyle.Invalid)
                {
                    DesktopBackgroundViewboxImage.Source = image_source;

                    // Fill distorts the aspect ratio to cover the screen. UniformToFill keeps the
                    // ratio and crops. With None the image keeps its natural size and the overflow
                    // is clipped. Uniform keeps the ratio and fits the whole image.
                    switch (desktop_wallpaper.Style)
                    {
                        case SquirrelsWPFObjects.DesktopWallpaper.WallpaperStyle.Stretched:
                            DesktopBackgroundViewbox.Stretch = Stretch.Fill;
                            break;
                        case SquirrelsWPFObjects.DesktopWallpaper.WallpaperStyle.Fill:
                            DesktopBackgroundViewbox.Stretch = Stretch.UniformToFill;
                            break;
                        case SquirrelsWPFObjects.DesktopWallpaper.WallpaperStyle.Span:
                            DesktopBackgroundViewbox.Stretch = Stretch.UniformToFill;
                            break;
                        case SquirrelsWPFObjects.DesktopWallpaper.WallpaperStyle.Tiled:
                            DesktopBackgroundViewbox.ClipToBounds = true;
                            DesktopBackgroundViewbox.Stretch = Stretch.None;
                            break;
                        default:
                            DesktopBackgroundViewbox.Stretch = Stretch.Uniform;
                            break;
                    }
                }
            }
        }
        internal static void SetShowMouseCursor(bool show)
        {
            if (Windows == null || Windows.Count == 0)
            {
                return;
            }
            foreach (var window in Windows.Values)
            {
                window.ShowMouseCursor(show);
            }
        }
        /// <summary>
        /// Clearing the dictionary after closing makes the next open call recreate a window for
        /// every screen.
        /// </summary>
        internal static void CloseFullscreenBackgrounds()
        {
            if (Windows == null || Windows.Count == 0)
            {
                return;
            }
            foreach (var window in Windows.Values)
            {
                window.Close();
            }
            Windows.Clear();
        }
        /// <summary>
        /// Only re-applies the background to existing windows, for example after settings change.
        /// New screens get no window here.
        /// </summary>
        internal static void RefreshFullscreenBackgrounds()
        {
            if (Windows == null || Windows.Count == 0)
            {
                return;
            }
            foreach (var window in Windows.Values)
            {
                window.ApplyBackground();
            }
        }
        internal static void OpenFullscreenBackgrounds()
        {
            if (Windows == null)
            {
                Windows = new Dictionary<System.Windows.Forms.Screen, FullScreenBackgroundWindow>();
            }
            foreach (System.Windows.Forms.Screen screen in DeviceWindow.GetScreens())
            {
                if (Windows.ContainsKey(screen))
                {
                    continue;
                }

                System.Drawing.Rectangle screenBounds = screen.Bounds;
                HwndSourceParameters sourceParams = new HwndSourceParameters();
                // A temporary HwndSource is placed one pixel inside the screen's top-left so it
                // sits on that monitor. Its device-to-DIP transform then converts the bounds; at a
                // 1.5 scale factor, pixel X 3840 becomes 2560.
                sourceParams.SetPosition(screenBounds.X + 1, screenBounds.Y + 1);
                HwndSource hwndSource = new HwndSource(sourceParams);

                // convert screen position to device independent point
                System.Windows.Point convertedTopLeft = new System.Windows.Point(0, 0);
                convertedTopLeft = hwndSource.CompositionTarget.TransformFromDevice.Transform(new System.Windows.Point(screenBounds.X, screenBounds.Y));
                // The source exists only for this conversion, so it is disposed at once.
                hwndSource.Dispose();
                var screenLeft = convertedTopLeft.X;
                var screenTop = convertedTopLeft.Y;

                // Y goes in as top and X as left, matching the constructor's parameter order.
                var fullScreenBackgroundWindow = new FullScreenBackgroundWindow(screen, screenTop, screenLeft);
                Windows.Add(screen, fullScreenBackgroundWindow);

                if (ReflectorConfigSettings.DisableAlwaysOnTop)
                {
                    // This setting is applied after the constructor has already shown the window.
                    fullScreenBackgroundWindow.Topmost = false;
                }
            }
        }
    }
}
