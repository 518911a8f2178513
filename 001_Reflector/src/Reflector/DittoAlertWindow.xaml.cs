/*
 * Shows one full-screen alert window on each screen and reuses those windows for later alerts
 * through a static map keyed by Screen. ShowAlertWindows creates a window for any screen not yet
 * in the map and places it at that screen's top-left corner, converted from pixels to WPF units.
 * It then fills each window through UpdateInfo and shows it. The windows cancel every close until
 * CloseAlertWindows sets AllowToClose on each one, closes them and empties the map. UpdateInfo
 * chooses a simple layout when there is no instruction text and an advanced one otherwise, and
 * sizes the text areas by how many lines the text needs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Drawing;
using System.Windows.Forms;
using RFServerWrapper;

namespace Reflector
{
    /// <summary>
    /// Interaction logic for DittoAlertWindow.xaml
    /// </summary>
    public partial class DittoAlertWindow : Window
    {
        /// <summary>
        /// ShowAlertWindows creates this map the first time it runs, and CloseAlertWindows empties
        /// it. While a screen stays in the map, later alerts reuse its window instead of building a
        /// new one.
        /// </summary>
        private static Dictionary<Screen, DittoAlertWindow> Windows = null;

        const string TAG = "Ditto Alert";
        /// <summary>
        /// Only CloseAlertWindows sets this, just before it calls Close. While it is false, the
        /// Closing handler cancels every close, including one the user starts.
        /// </summary>
        internal bool AllowToClose = false;
       
        internal Screen Screen;

        /// <summary>
        /// Only ShowAlertWindows calls this. top and left are the screen's top-left corner in WPF
        /// units, and they decide which monitor the window opens on before Loaded maximizes it.
        /// </summary>
        private DittoAlertWindow(Screen screen, double top, double left)
        {
            InitializeComponent();
            Screen = screen;
            Top = top;
            Left = left;

            Icon = App.GetIcon();

            this.Loaded += DittoAlertWindow_Loaded;
            this.Closing += DittoAlertWindow_Closing;
        }

        private void DittoAlertWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (AllowToClose == false)
            {
                // Cancelling keeps the alert on screen until CloseAlertWindows closes it.
                e.Cancel = true;
            }
        }

        private void DittoAlertWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The window maximizes on the monitor that Top and Left placed it on, so it fills that
            // screen.
            WindowState = WindowState.Maximized;
            Squirrels.Logger.D(TAG, "[UX] [ALERT] Alert window position and size: " + Top.ToString() + "," + Left.ToString() + "  " + ActualWidth.ToString() + " x " + ActualHeight.ToString());
        }

        /// <summary>
        /// Shows either SimpleAlertGrid or AdvancedAlertGrid and fills in the visible one. It sets
        /// MaxHeight and MaxWidth so long text gets extra room, up to a fixed number of lines.
        /// </summary>
        void UpdateInfo(string id, string language, string identifier, WinDTAlertStatus status, WinDTAlertMessageType messageType, string scope, string note, string eventString, string title, string responseType, string affectedArea, WinDTAlertCategory category, WinDTAlertUrgency urgency, WinDTAlertSeverity severity, string description, string instruction, string updatedAtString, string expirationTimeString)
        {
            string severityString = severity.ToString();
            // Removes any "WinDTAlertSeverity" text from the enum name, so only the level word
            // appears.
            severityString = severityString.Replace("WinDTAlertSeverity", "");

            // If the instruction is null, empty or whitespace, the simple layout is used.
            // Otherwise the advanced layout shows the instruction as well.
            if (String.IsNullOrWhiteSpace(instruction))
            {
                SimpleAlertGrid.Visibility = Visibility.Visible;
                AdvancedAlertGrid.Visibility = Visibility.Collapsed;

                SimpleAlertTitleTextBlock.Text = title;
                SimpleAlertSeverityRun.Text = severityString;
                SimpleAlertDescriptionTextBlock.Text = description;

                // The height allowed for one line is 1.75 times the font size. For example, a
                // 20-point font gives 35.
                var descriptionTextBlockSingleLineHeight = SimpleAlertDescriptionTextBlock.FontSize * 1.75;

                var descriptionAvailableWidth = AlertsContainerGrid.Width - SimpleAlertInfoGrid.Margin.Left - SimpleAlertInfoGrid.Margin.Right;

                var lines = 0;
                // GetIsTextTrimmed reports whether the description overflows the given width and
                // returns a line count in lines. The height and width budgets grow only when it
                // returns true and lines is above zero.
                if (SquirrelsWPFObjects.SquirrelsWPFExtendedFunctionality.GetIsTextTrimmed(SimpleAlertDescriptionTextBlock.FontFamily, SimpleAlertDescriptionTextBlock.FontStyle, SimpleAlertDescriptionTextBlock.FontWeight, SimpleAlertDescriptionTextBlock.FontStretch, description, SimpleAlertDescriptionTextBlock.FlowDirection, SimpleAlertDescriptionTextBlock.FontSize, descriptionAvailableWidth, out lines))
                {
                    if (lines > 0)
                    {
                        var maxAdditionalLines = 4;
                        // The line count is capped at 4. Example: font 20, width 1000 and 6 lines.
                        // The count is capped to 4, so MaxHeight becomes 35 × 4 = 140 and MaxWidth
                        // becomes 1000 + 4 × 1000 × 0.5 = 3000.
                        if (lines > maxAdditionalLines)
                        {
                            lines = maxAdditionalLines;
                        }

                        descriptionTextBlockSingleLineHeight = descriptionTextBlockSingleLineHeight * lines;
                        descriptionAvailableWidth = descriptionAvailableWidth + (lines * descriptionAvailableWidth * 0.5);
                    }
                }

                // The Viewbox limits the height, and MaxWidth sets how wide the text wraps inside
                // it.
                SimpleAlertDescriptionViewbox.MaxHeight = descriptionTextBlockSingleLineHeight;
                SimpleAlertDescriptionTextBlock.MaxWidth = descriptionAvailableWidth;
            }
            else
            {
                SimpleAlertGrid.Visibility = Visibility.Collapsed;
                AdvancedAlertGrid.Visibility = Visibility.Visible;

                AdvancedAlertTitleTextBlock.Text = title;
                AdvancedAlertSeverityTextBlock.Text = severityString;
                AdvancedAlertDescriptionTextBlock.Text = description;
                AdvancedAlertInstructionTextBlock.Text = instruction;

                var descriptionTextBlockSingleLineHeight = AdvancedAlertDescriptionTextBlock.FontSize * 1.75;

                // The advanced layout subtracts the fixed first column and the info grid's right
                // margin from the container width.
                var descriptionAvailableWidth = AlertsContainerGrid.Width - AdvancedAlertGridColumn1.Width.Value - AdvancedAlertInfoGrid.Margin.Right;

                var lines = 0;
                if (SquirrelsWPFObjects.SquirrelsWPFExtendedFunctionality.GetIsTextTrimmed(AdvancedAlertDescriptionTextBlock.FontFamily, AdvancedAlertDescriptionTextBlock.FontStyle, AdvancedAlertDescriptionTextBlock.FontWeight, AdvancedAlertDescriptionTextBlock.FontStretch, description, AdvancedAlertDescriptionTextBlock.FlowDirection, AdvancedAlertDescriptionTextBlock.FontSize, descriptionAvailableWidth, out lines))
                {
                    if (lines > 0)
                    {
                        // The cap here is 3 lines, and width grows by only 5% per line. Example:
                        // width 800 with 3 lines gives 800 + 3 × 800 × 0.05 = 920.
                        var maxAdditionalLines = 3;
                        if (lines > maxAdditionalLines)
                        {
                            lines = maxAdditionalLines;
                        }

                        descriptionTextBlockSingleLineHeight = descriptionTextBlockSingleLineHeight * lines;
                        descriptionAvailableWidth = descriptionAvailableWidth + (lines * descriptionAvailableWidth * 0.05);
                    }
                }

                AdvancedAlertDescriptionViewbox.MaxHeight = descriptionTextBlockSingleLineHeight;
                AdvancedAlertDescriptionTextBlock.MaxWidth = descriptionAvailableWidth;


                var instructionTextBlockSingleLineHeight = AdvancedAlertInstructionTextBlock.FontSize * 1.75;

                var instructionAvailableWidth = AlertsContainerGrid.Width - AdvancedAlertGridColumn1.Width.Value - AdvancedAlertInfoGrid.Margin.Right;

                lines = 0;
                if (SquirrelsWPFObjects.SquirrelsWPFExtendedFunctionality.GetIsTextTrimmed(AdvancedAlertInstructionTextBlock.FontFamily, AdvancedAlertInstructionTextBlock.FontStyle, AdvancedAlertInstructionTextBlock.FontWeight, AdvancedAlertInstructionTextBlock.FontStretch, instruction, AdvancedAlertInstructionTextBlock.FlowDirection, AdvancedAlertInstructionTextBlock.FontSize, instructionAvailableWidth, out lines))
                {
                    if (lines > 0)
                    {
                        // The instruction gets more room than the description, up to 7 lines.
                        var maxAdditionalLines = 7;
                        if (lines > maxAdditionalLines)
                        {
                            lines = maxAdditionalLines;
                        }

                        instructionTextBlockSingleLineHeight = instructionTextBlockSingleLineHeight * lines;
                        instructionAvailableWidth = instructionAvailableWidth + (lines * instructionAvailableWidth * 0.05);
                    }
                }

                AdvancedAlertInstructionViewbox.MaxHeight = instructionTextBlockSingleLineHeight;
                AdvancedAlertInstructionTextBlock.MaxWidth = instructionAvailableWidth;

                // The expiry line is hidden when the expiration string is blank or cannot be
                // parsed, so no error is thrown.
                if (String.IsNullOrWhiteSpace(expirationTimeString))
                {
                    AdvancedAlertExpiresTextBlock.Visibility = Visibility.Collapsed;
                }
                else
                {
                    DateTime expirationDate;
                    if (DateTime.TryParse(expirationTimeString, out expirationDate))
                    {

                        // ToLocalTime treats a parsed value with unspecified kind as UTC. The text
                        // that follows shows the month-day-year date without leading zeros and the
                        // 12-hour time with AM/PM directly after the minutes.
                        var expiresTimeLocal = expirationDate.ToLocalTime();
                        AdvancedAlertExpiresRun.Text = expiresTimeLocal.ToString("M-d-yyyy") + " at " + expiresTimeLocal.ToString("h:mmtt");
                        AdvancedAlertExpiresTextBlock.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        AdvancedAlertExpiresTextBlock.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// This clears MainWindow.IsAlertShowing even when there are no windows to close.
        /// </summary>
        internal static void CloseAlertWindows()
        {
            MainWindow.IsAlertShowing = false;


            if (Windows == null || Windows.Count == 0)
            {
                return;
            }

            foreach (var win in Windows.Values)
            {
                // This flag must be set before Close, or the Closing handler cancels the close.
                win.AllowToClose = true;
                win.Close();
            }

            // After the map is emptied, the next ShowAlertWindows call builds new windows.
            Windows.Clear();
        }

        /// <summary>
        /// Returns true if GetScreens returned at least one screen and false if it returned none.
        /// Calling it again while windows are open updates the text in those same windows.
        /// </summary>
        internal static bool ShowAlertWindows(string id, string language, string identifier, WinDTAlertStatus status, WinDTAlertMessageType messageType, string scope, string note, string eventString, string title, string responseType, string affectedArea, WinDTAlertCategory category, WinDTAlertUrgency urgency, WinDTAlertSeverity severity, string description, string instruction, string updatedAtString, string expirationTimeString)
        {
            bool showing = false;

            if (Windows == null)
            {
                Windows = new Dictionary<Screen, DittoAlertWindow>();
            }


            foreach (Screen screen in Reflector.DeviceWindow.GetScreens())
            {
                DittoAlertWindow win = null;

                if (Windows.ContainsKey(screen) == true)
                {
                    win = Windows[screen];
                }
                else
                {
                    System.Drawing.Rectangle screenBounds = screen.Bounds;

                    // A temporary HwndSource placed just inside the screen's corner supplies a
                    // device-to-WPF transform. It is used only for that transform and disposed
                    // straight after.
                    var hwndSourceParams = new System.Windows.Interop.HwndSourceParameters();
                    hwndSourceParams.SetPosition(screenBounds.X + 1, screenBounds.Y + 1);

                    var hwndSource = new System.Windows.Interop.HwndSource(hwndSourceParams);
                    var LogicalScreenTopLeft = new System.Windows.Point(0, 0);
                    var LogicalScreenBottomRight = new System.Windows.Point(0, 0);

                    LogicalScreenTopLeft = hwndSource.CompositionTarget.TransformFromDevice.Transform(new System.Windows.Point(screenBounds.X, screenBounds.Y));
                    // Width and height are converted as points. At a 1.5 scale factor, 3840 × 2160
                    // pixels become 2560 × 1440 units. These two values are used only in the log
                    // line.
                    LogicalScreenBottomRight = hwndSource.CompositionTarget.TransformFromDevice.Transform(new System.Windows.Point(screenBounds.Width, screenBounds.Height));
                    hwndSource.Dispose();

                    var left = LogicalScreenTopLeft.X;
                    var top = LogicalScreenTopLeft.Y;
                    var width = LogicalScreenBottomRight.X;
                    var height = LogicalScreenBottomRight.Y;

                    Squirrels.Logger.I(TAG, "[ALERTS] New alert window on screen " + (String.IsNullOrWhiteSpace(screen.DeviceName) ? "[null]" : screen.DeviceName) + " at " + top.ToString() + "," + left.ToString() + " TL; " + width.ToString() + "," + height.ToString() + " WH");

                    win = new DittoAlertWindow(screen, top, left);
                    Windows.Add(screen, win);
                }

                win.UpdateInfo(id, language, identifier, status, messageType, scope, note, eventString, title, responseType, affectedArea, category, urgency, severity, description, instruction, updatedAtString, expirationTimeString);

                // Topmost is switched off only when the config asks for it. Otherwise it keeps the
                // value the window was created with.
                if (Reflector.ReflectorConfigSettings.DisableAlwaysOnTop)
                {
                    win.Topmost = false;
                }

                // Show is called on every pass, including for windows that are already visible and
                // have just been updated.
                win.Show();
                showing = true;
            }

            return (showing);
        }
    }
}
