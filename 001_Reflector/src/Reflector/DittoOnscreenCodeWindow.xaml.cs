/*
 * Shows the onscreen code a device user must enter, either as a full centered panel or as a small
 * corner badge on a given screen. The constructor picks the layout from the main window's
 * DittoOnscreenCodePosition. It then scales the window size, margins and close-button size by a
 * per-screen factor, and only after that places the window in a corner, because the corner math
 * subtracts the scaled Width and Height. SetCode and SetIsModerator change the shown text later.
 * Mouse movement shows the close button, and a 2.5-second timer hides it again.
 */
using Squirrels;
using SquirrelsWPFObjects;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using RFServerWrapper;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Drawing;

namespace Reflector
{
    /// <summary>
    /// Interaction logic for DittoOnscreenCodeWindow.xaml
    /// </summary>
    public partial class DittoOnscreenCodeWindow : Window
    {
        private const string TAG = "DTOSCWND";

        /// <summary>
        /// Base sizes in device-independent units for the full and small layouts;
        /// UpdateSizingAndScaling multiplies them by the screen's scale factor.
        /// </summary>
        private const double DEFAULTCLOSEBUTTONSIZE = 25;
        private const double DEFAULTCLOSEBUTTONSMALLLAYOUTSIZE = 17;
        private const double DEFAULTWINDOWHEIGHT = 335;
        private const double DEFAULTWINDOWWIDTH = 525;
        private const double DEFAULTWINDOWSMALLLAYOUTHEIGHT = 150;
        private const double DEFAULTWINDOWSMALLLAYOUTWIDTH = 300;

        /// <summary>
        /// Viewbox margins for each layout, scaled the same way and stored under the
        /// OnscreenCodeViewboxMargin resource key.
        /// </summary>
        private Thickness DEFAULTONSCREENCODEVIEWBOXMARGIN = new Thickness(75, 60, 75, 50);
        private Thickness DEFAULTONSCREENCODEVIEWBOXSMALLLAYOUTMARGIN = new Thickness(40, 17, 40, 17);


        /// <summary>
        /// Hides the close button 2.5 seconds after the last mouse move; the constructor does not
        /// start it, so hiding only begins after the first move.
        /// </summary>
        private DispatcherTimer CloseButtonVisibilityTimer;

        /// <summary>
        /// True for a corner position on a known screen; selects the smaller size constants.
        /// </summary>
        private bool UseSmallLayout = false;
        private bool IsModerator = false;

        /// <summary>
        /// Last corner applied; it holds the enum's default value until UpdatePosition stores one.
        /// </summary>
        private WinDTReceiverOnscreenCodePosition Position;
        private System.Windows.Forms.Screen Screen;



        /// <summary>
        /// A null screen, or a Center or Unknown position, selects the full layout with header and
        /// body text and keeps the default startup location. Any other position switches to manual
        /// placement and shows the corner header alone.
        /// </summary>
        public DittoOnscreenCodeWindow(string onScreenCode, System.Windows.Forms.Screen screen)
        {
            InitializeComponent();


            Icon = Reflector.App.GetIcon();
            Title = "Ditto Receiver";

            Screen = screen;

            SetCode(onScreenCode);

            if ((Screen == null) || (Reflector.MainWindow.MainWindowInstance.DittoOnscreenCodePosition == WinDTReceiverOnscreenCodePosition.WinDTReceiverOnscreenCodePositionUnknown) || (Reflector.MainWindow.MainWindowInstance.DittoOnscreenCodePosition == WinDTReceiverOnscreenCodePosition.WinDTReceiverOnscreenCodePositionCenter))
            {
                UseSmallLayout = false;

                OnscreenCodeCenterHeader.Visibility = Visibility.Visible;
                OnscreenCodeBody.Visibility = Visibility.Visible;
                OnscreenCodeCornerHeader.Visibility = Visibility.Collapsed;
            }
            else
            {
                WindowStartupLocation = WindowStartupLocation.Manual;
                UseSmallLayout = true;

                OnscreenCodeCenterHeader.Visibility = Visibility.Collapsed;
                OnscreenCodeBody.Visibility = Visibility.Collapsed;
                OnscreenCodeCornerHeader.Visibility = Visibility.Visible;
            }

            UpdateSizingAndScaling();

            // Positioning reads Screen.Bounds, so it is skipped when no screen was given.
            if (Screen != null)
            {
                UpdatePosition(MainWindow.MainWindowInstance.DittoOnscreenCodePosition);
            }

            CloseButtonVisibilityTimer = new DispatcherTimer();
            CloseButtonVisibilityTimer.Interval = TimeSpan.FromSeconds(2.5);
            CloseButtonVisibilityTimer.Tick += CloseButtonVisibilityTimer_Tick;
        }


        /// <summary>
        /// The button is disabled before Close, so a further click while the window closes raises
        /// no second Click.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.I(TAG, "[UX] [DTOSC] User clicked OSC window close button");

            CloseButton.IsEnabled = false;

            Close();
        }


        private void GridAll_MouseMove(object sender, MouseEventArgs e)
        {
            RefreshCloseButtonHiddenUXState(sender);
        }


        /// <summary>
        /// The timer stops itself and collapses the button, so it hides once per countdown.
        /// </summary>
        private void CloseButtonVisibilityTimer_Tick(object sender, EventArgs e)
        {
            CloseButtonVisibilityTimer.Stop();
            CloseButton.Visibility = Visibility.Collapsed;
        }


        /// <summary>
        /// Each move restarts the hide countdown: the button reappears and stays visible until 2.5
        /// seconds pass without movement.
        /// </summary>
        private void RefreshCloseButtonHiddenUXState(object sender)
        {
            CloseButtonVisibilityTimer.Stop();
            CloseButton.Visibility = Visibility.Visible;
            CloseButtonVisibilityTimer.Start();
        }


        public void SetCode(string onScreenCode)
        {
            OnscreenCodeText.Text = onScreenCode;
        }


        /// <summary>
        /// Both headers are set, so the text is correct whichever layout is visible.
        /// </summary>
        public void SetIsModerator(bool isModerator)
        {
            IsModerator = isModerator;

            if (IsModerator)
            {
                OnscreenCodeCenterHeader.Text = "Moderator Code";
                OnscreenCodeCornerHeader.Text = "Moderator Code";
                OnscreenCodeBody.Text = "Enter the code to begin moderating.";
            }
            else
            {
                OnscreenCodeCenterHeader.Text = "Onscreen Code";
                OnscreenCodeCornerHeader.Text = "Onscreen Code";
                OnscreenCodeBody.Text = "Enter this security code in the Ditto Connect\napp on your device to begin sharing.";
            }
        }


        /// <summary>
        /// Returns early when the position equals the stored one. It also returns for Center,
        /// Unknown or an unlisted value, leaving the window where it is. Otherwise it converts the
        /// screen's pixel bounds to device-independent units through a temporary HwndSource one
        /// pixel inside that screen and aligns the window's corner with the screen's. For example,
        /// bounds 0,0 at 2560x1440 with a 2.0 scale give a 1280x720 area; BottomRight with a
        /// 600x300 window sets Left 680 and Top 420.
        /// </summary>
        private void UpdatePosition(WinDTReceiverOnscreenCodePosition position)
        {
            if ((Position == position))
            {
                return;
            }
            Position = position;

            System.Drawing.Rectangle screenRect = Screen.Bounds;
            HwndSourceParameters sourceParameters = new HwndSourceParameters();
            sourceParameters.SetPosition(screenRect.X + 1, screenRect.Y + 1);
            HwndSource hwndTarget = new HwndSource(sourceParameters);
            System.Windows.Point topLeftPixelsTransformedTopLeft = new System.Windows.Point(0, 0);
            System.Windows.Point screenSizeTransformed = new System.Windows.Point(0, 0);
            topLeftPixelsTransformedTopLeft = hwndTarget.CompositionTarget.TransformFromDevice.Transform(new System.Windows.Point(screenRect.X, screenRect.Y));
            screenSizeTransformed = hwndTarget.CompositionTarget.TransformFromDevice.Transform(new System.Windows.Point(screenRect.Width, screenRect.Height));
            hwndTarget.Dispose();

            double targetLeft = topLeftPixelsTransformedTopLeft.X;
            double targetTop = topLeftPixelsTransformedTopLeft.Y;

            switch (this.Position)
            {
                case WinDTReceiverOnscreenCodePosition.WinDTReceiverOnscreenCodePositionTopLeft:
                    targetLeft = topLeftPixelsTransformedTopLeft.X;
                    targetTop = topLeftPixelsTransformedTopLeft.Y;
                    break;
                case WinDTReceiverOnscreenCodePosition.WinDTReceiverOnscreenCodePositionTopRight:
                    targetLeft = (topLeftPixelsTransformedTopLeft.X + screenSizeTransformed.X - this.Width);
                    targetTop = topLeftPixelsTransformedTopLeft.Y;
                    break;
                case WinDTReceiverOnscreenCodePosition.WinDTReceiverOnscreenCodePositionBottomRight:
                    targetLeft = (topLeftPixelsTransformedTopLeft.X + screenSizeTransformed.X - this.Width);
                    targetTop = (topLeftPixelsTransformedTopLeft.Y + screenSizeTransformed.Y - this.Height);
                    break;
                case WinDTReceiverOnscreenCodePosition.WinDTReceiverOnscreenCodePositionBottomLeft:
                    targetLeft = topLeftPixelsTransformedTopLeft.X;
                    targetTop = topLeftPixelsTransformedTopLeft.Y + screenSizeTransformed.Y - this.Height;
                    break;
                // Center and Unknown have no corner; Position is already stored, but the window
                // keeps its current placement.
                case WinDTReceiverOnscreenCodePosition.WinDTReceiverOnscreenCodePositionCenter:
                case WinDTReceiverOnscreenCodePosition.WinDTReceiverOnscreenCodePositionUnknown:
                default:
                    return;
            }

            Logger.I(TAG, "[UX] [OSC] OSC window on screen " + (string.IsNullOrWhiteSpace(Screen.DeviceName) ? "[null]" : Screen.DeviceName) +
                                                                                             " at " + this.Position.ToString().Replace("WinDTReceiverOnscreenCodePosition", "") +
                                                                                             "(" + targetTop.ToString() + "," + targetLeft.ToString() + " TL)");

            this.Left = targetLeft;
            this.Top = targetTop;

            this.Topmost = true;
        }


        /// <summary>
        /// Reads the scale factor and screen size from GetScreenSizingScaleFactor; that call
        /// overwrites the 1920x1080 and 1.0 starting values. For example, a factor of 1.5 in the
        /// small layout gives a 450x225 window, a 25.5 close button and the 40,17,40,17 margins
        /// scaled by 1.5.
        /// </summary>
        private void UpdateSizingAndScaling()
        {
            double screenWidth = 1920;
            double screenHeight = 1080;
            double scaleFactor = 1.0;

            scaleFactor = SquirrelsWindowsEnvironment.GetScreenSizingScaleFactor(Screen, out screenWidth, out screenHeight);
            Logger.V(TAG, "[UX] [DT] [OSC] Scaling factor: " + scaleFactor.ToString());

            if (UseSmallLayout)
            {
                base.Width = DEFAULTWINDOWSMALLLAYOUTWIDTH * scaleFactor;
                base.Height = DEFAULTWINDOWSMALLLAYOUTHEIGHT * scaleFactor;

                // Stored as window resources, so elements that refer to these keys pick up the
                // scaled values.
                this.Resources["OnscreenCodeViewboxMargin"] = SquirrelsWPFExtendedFunctionality.ScaleThickness(DEFAULTONSCREENCODEVIEWBOXSMALLLAYOUTMARGIN, scaleFactor);
                this.Resources["CloseButtonSize"] = DEFAULTCLOSEBUTTONSMALLLAYOUTSIZE * scaleFactor;
            }
            else
            {
                base.Width = DEFAULTWINDOWWIDTH * scaleFactor;
                base.Height = DEFAULTWINDOWHEIGHT * scaleFactor;

                this.Resources["OnscreenCodeViewboxMargin"] = SquirrelsWPFExtendedFunctionality.ScaleThickness(DEFAULTONSCREENCODEVIEWBOXMARGIN, scaleFactor);
                this.Resources["CloseButtonSize"] = DEFAULTCLOSEBUTTONSIZE * scaleFactor;
            }
        }
    }
}
