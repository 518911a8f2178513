/*
 * Shows a small always-on-top window on each screen with a connection URL and room code, keeping
 * one instance per screen in a static dictionary. ShowDittoMirroringConnectionInfoWindows creates
 * or reuses the window for every screen that DeviceWindow.GetScreens returns, moves it to the
 * requested corner and refreshes its text. CloseDittoMirroringConnectionInfoWindows closes them
 * all and empties the dictionary. When a window loses activation, or the static reapply method is
 * called, a one-shot one-second timer sets Topmost again and activates the window. Corner
 * positions are worked out in device-independent units from the screen's pixel bounds.
 */
using Squirrels;
using SquirrelsWPFObjects;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Interop;
using RFServerWrapper;
using System.Windows.Threading;
using System.Drawing;

namespace Reflector
{
    /// <summary>
    /// Interaction logic for DittoMirroringConnectionInfoWindow.xaml
    /// </summary>
    public partial class DittoMirroringConnectionInfoWindow : Window
    {
        private const string TAG = "DTConnInfoWnd";

        /// <summary>
        /// Shared routed command for leaving full screen from this window.
        /// </summary>
        public static RoutedCommand ExitFullScreenCommand = new RoutedCommand();

        internal System.Windows.Forms.Screen Screen;
        /// <summary>
        /// Last corner applied by UpdatePosition; a new request for the same corner is compared
        /// against it and skipped.
        /// </summary>
        internal WinDTReceiverConnectionInfoPosition Position;

        /// <summary>
        /// False until the first UpdatePosition call, so that first call always places the window
        /// even when the requested corner equals Position's default value.
        /// </summary>
        private bool IsPositioned = false;

        /// <summary>
        /// One-shot timer: each tick stops it before reapplying Topmost, so it fires once per
        /// start.
        /// </summary>
        private DispatcherTimer ReapplyTopmostTimer;

        /// <summary>
        /// One window per screen, shared by all the static methods; it stays null until the first
        /// Show call creates it.
        /// </summary>
        private static Dictionary<System.Windows.Forms.Screen, DittoMirroringConnectionInfoWindow> Windows;




        /// <summary>
        /// The window is positioned before it is shown, so UpdatePosition relies on GridAll's set
        /// Width and Height rather than measured sizes; the topmost timer is created here but only
        /// started by deactivation or the static reapply method.
        /// </summary>
        public DittoMirroringConnectionInfoWindow(System.Windows.Forms.Screen screen, WinDTReceiverConnectionInfoPosition position)
        {
            InitializeComponent();

            Screen = screen;

            UpdatePosition(position);


            Icon = Reflector.App.GetIcon();

            this.Deactivated += DittoMirroringConnectionInfoWindow_Deactivated;
            this.Loaded += DittoMirroringConnectionInfoWindow_Loaded;





            Topmost = true;

            ReapplyTopmostTimer = new DispatcherTimer();
            ReapplyTopmostTimer.Interval = new TimeSpan(0, 0, 1);
            ReapplyTopmostTimer.Tick += ReapplyTopmostTimer_Tick;

        }


        private void ReapplyTopmostTimer_Tick(object sender, EventArgs e)
        {
            ReapplyTopmostTimer.Stop();

            ReapplyTopmost();
        }


        /// <summary>
        /// Losing activation to another window starts the one-second delay, after which this window
        /// is made topmost and activated again.
        /// </summary>
        private void DittoMirroringConnectionInfoWindow_Deactivated(object sender, EventArgs e)
        {
            StartReapplyTopmostTimer();
        }


        private void DittoMirroringConnectionInfoWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Logger.D(TAG, "[UX] [CONNINFOBAR] Mirroring connection info window position and size: " + Top.ToString() + "," + Left.ToString() + "  " + this.ActualWidth.ToString() + " x " + this.ActualHeight.ToString());
        }


        /// <summary>
        /// Does nothing unless the main window reports full screen; if switching off the Ditto
        /// full-screen mode returns false, it falls back to the main window's general
        /// SetFullScreen(false).
        /// </summary>
        private void ExitFullScreenCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (MainWindow.MainWindowInstance.IsFullScreenOpen)
            {
                Logger.I(TAG, "[UX] [CONNINFOBAR] Exit fullscreen command executed");

                bool res = MainWindow.MainWindowInstance.SetDittoMainWindowFullscreenMode(false);

                if (!res)
                {
                    MainWindow.MainWindowInstance.SetFullScreen(false);
                }
            }
        }


        private void ReapplyTopmost()
        {
            Topmost = true;

            this.Activate();
        }


        /// <summary>
        /// Stop then Start restarts the one-second countdown, so several deactivations within a
        /// second lead to a single reapply instead of several.
        /// </summary>
        private void StartReapplyTopmostTimer()
        {
            ReapplyTopmostTimer.Stop();
            ReapplyTopmostTimer.Start();
        }


        /// <summary>
        /// Blank or whitespace values are skipped, so a caller can update one field while the other
        /// keeps its previous text.
        /// </summary>
        private void UpdateInfo(string url, string roomCode)
        {
            if (!string.IsNullOrWhiteSpace(url))
            {
                ConnectAtUrlText.Text = url;
            }

            if (!string.IsNullOrWhiteSpace(roomCode))
            {
                RoomCodeText.Text = roomCode;
            }
        }


        /// <summary>
        /// Converts the screen's pixel bounds to device-independent units through the transform of
        /// a temporary HwndSource placed one pixel inside that screen, then picks the window's
        /// top-left from the requested corner. For example, bounds 1920,0 at 1920x1080 with a 1.5
        /// scale give origin 1280,0 and size 1280x720; TopRight with a GridAll width of 400 yields
        /// Left 1280+1280-400 = 2160 and Top 0.
        /// </summary>
        private void UpdatePosition(WinDTReceiverConnectionInfoPosition position)
        {
            if (IsPositioned && (Position == position))
            {
                return;
            }
            IsPositioned = true;
            Position = position;

            System.Drawing.Rectangle screenRect = Screen.Bounds;
            HwndSourceParameters sourceParameters = new HwndSourceParameters();
            sourceParameters.SetPosition(screenRect.X + 1, screenRect.Y + 1);
            HwndSource hwndTarget = new HwndSource(sourceParameters);
            System.Windows.Point topLeftPixelsTransformedTopLeft = new System.Windows.Point(0, 0);
            System.Windows.Point screenSizeTransformed = new System.Windows.Point(0, 0);
            topLeftPixelsTransformedTopLeft = hwndTarget.CompositionTarget.TransformFromDevice.Transform(new System.Windows.Point(screenRect.X, screenRect.Y));
            screenSizeTransformed = hwndTarget.CompositionTarget.TransformFromDevice.Transform(new System.Windows.Point(screenRect.Width, screenRect.Height));
            // The HwndSource is needed only for its transform and is disposed once both points are
            // converted.
            hwndTarget.Dispose();

            double targetLeft = topLeftPixelsTransformedTopLeft.X;
            double targetTop = topLeftPixelsTransformedTopLeft.Y;

            switch (this.Position)
            {
                case WinDTReceiverConnectionInfoPosition.WinDTReceiverConnectionInfoPositionTopLeft:
                    targetLeft = topLeftPixelsTransformedTopLeft.X;
                    targetTop = topLeftPixelsTransformedTopLeft.Y;
                    break;
                case WinDTReceiverConnectionInfoPosition.WinDTReceiverConnectionInfoPositionTopRight:
                    targetLeft = (topLeftPixelsTransformedTopLeft.X + screenSizeTransformed.X - this.GridAll.Width);
                    targetTop = topLeftPixelsTransformedTopLeft.Y;
                    break;
                case WinDTReceiverConnectionInfoPosition.WinDTReceiverConnectionInfoPositionBottomRight:
                    targetLeft = (topLeftPixelsTransformedTopLeft.X + screenSizeTransformed.X - this.GridAll.Width);
                    targetTop = (topLeftPixelsTransformedTopLeft.Y + screenSizeTransformed.Y - this.GridAll.Height);
                    break;
                // Unknown and any unlisted value fall back to the bottom-left corner.
                case WinDTReceiverConnectionInfoPosition.WinDTReceiverConnectionInfoPositionUnknown:
                case WinDTReceiverConnectionInfoPosition.WinDTReceiverConnectionInfoPositionBottomLeft:
                default:
                    targetLeft = topLeftPixelsTransformedTopLeft.X;
                    targetTop = topLeftPixelsTransformedTopLeft.Y + screenSizeTransformed.Y - this.GridAll.Height;
                    break;
            }

            Logger.I(TAG, "[UX] [CONNINFOBAR] Mirroring connection info window on screen " + (string.IsNullOrWhiteSpace(Screen.DeviceName) ? "[null]" : Screen.DeviceName) + 
                                                                                             " at " + this.Position.ToString().Replace("WinDTReceiverConnectionInfoPosition", "") +
                                                                                             "(" + targetTop.ToString() + "," + targetLeft.ToString() + " TL)");

            this.Left = targetLeft;
            this.Top = targetTop;

            this.Topmost = true;
        }




        /// <summary>
        /// Closes every tracked window and clears the dictionary, so the next Show call builds
        /// fresh windows.
        /// </summary>
        internal static void CloseDittoMirroringConnectionInfoWindows()
        {
            if ((Windows == null) || (Windows.Count == 0))
            {
                return;
            }

            foreach (DittoMirroringConnectionInfoWindow window in Windows.Values)
            {
                window.Close();
            }
            Windows.Clear();
        }


        /// <summary>
        /// With delayActivate set, each window's timer start is posted to the application
        /// dispatcher at Background priority, so it runs after pending higher-priority work and the
        /// reapply follows one second later. Otherwise Topmost is reapplied and the window
        /// activated at once.
        /// </summary>
        internal static void ReapplyTopmostOnDittoMirroringConnectionInfoWindows(bool delayActivate)
        {
            if ((Windows == null) || (Windows.Count == 0))
            {
                return;
            }

            foreach (DittoMirroringConnectionInfoWindow window in Windows.Values)
            {
                if (delayActivate)
                {
                    App.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                    {
                        window.StartReapplyTopmostTimer();
                    }));
                }
                else
                {
                    window.ReapplyTopmost();
                }
            }
        }


        /// <summary>
        /// Returns true when at least one screen was handled and false when GetScreens yields none.
        /// Windows for screens that are not in the current list stay in the dictionary untouched.
        /// </summary>
        internal static bool ShowDittoMirroringConnectionInfoWindows(string url, string roomCode, WinDTReceiverConnectionInfoPosition position)
        {
            bool res = false;

            if (Windows == null)
            {
                Windows = new Dictionary<System.Windows.Forms.Screen, DittoMirroringConnectionInfoWindow>();
            }

            foreach (System.Windows.Forms.Screen screen in DeviceWindow.GetScreens())
            {
                DittoMirroringConnectionInfoWindow window = null;

                if (Windows.ContainsKey(screen))
                {
                    window = Windows[screen];

                    // An existing window moves only if the corner changed, because of
                    // UpdatePosition's early return.
                    window.UpdatePosition(position);
                }
                else
                {
                    window = new DittoMirroringConnectionInfoWindow(screen, position);
                    Windows.Add(screen, window);
                }

                window.UpdateInfo(url, roomCode);

                window.Topmost = true;
                window.Show();

                res = true;
            }

            return res;
        }
    }
}
