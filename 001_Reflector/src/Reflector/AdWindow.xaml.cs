/*
 * Shows an advertisement image loaded from a URL, opens the action target through the shell when
 * the image is clicked, and records a "don't show again" choice. If either requested dimension is
 * NaN, the image box is capped at two-thirds of the primary working area. Otherwise the box gets
 * the exact height and width passed in. The caller reads IgnoreAd after the window has closed,
 * because only Window_Closing sets it.
 */
using System;
using System.Windows.Input;
using System.Windows.Interop;

namespace Reflector
{
    /// <summary>
    /// Interaction logic for AdWindow.xaml
    /// </summary>
    public partial class AdWindow : System.Windows.Window
    {
        /// <summary>
        /// Passed to Process.Start when the image is clicked, so the shell decides how to open it.
        /// </summary>
        private string ActionURL;
        public string ImageURL;

        /// <summary>
        /// Becomes true only when the checkbox is checked at close time, and nothing in this class
        /// sets it back to false.
        /// </summary>
        public bool IgnoreAd;

        public AdWindow(string imageURL, double imageHeight, double imageWidth, string actionURL, string title)
        {
            this.ImageURL = imageURL;
            this.ActionURL = actionURL;
            InitializeComponent();
            this.Icon = App.GetIcon();
            // Default caption, replaced below only when a non-empty title is supplied.
            this.Title = "Reflector 4";

            if (!string.IsNullOrEmpty(title))
                this.Title = title;

            // NaN in either value switches to automatic sizing. The working area is in device
            // pixels, so it is converted to device-independent units before being capped. For
            // example, 1920x1080 at a 1.5 scale factor becomes 1280x720, which gives a maximum of
            // about 853.8 x 480.2.
            if (Double.IsNaN(imageHeight) || Double.IsNaN(imageWidth))
            {
                SquirrelsWPFObjects.SquirrelsCommonLogger.WriteLine("[UX] [ADS] [ADWND] Width and height set automatically");

                System.Drawing.Rectangle mainScreen = MainWindow.PrimaryScreenWorkingArea;
                HwndSourceParameters sourceParameters = new HwndSourceParameters();
                // Places the temporary source inside the primary working area, and its
                // CompositionTarget then supplies the device-to-WPF transform.
                sourceParameters.SetPosition(mainScreen.X + 1, mainScreen.Y + 1);

                HwndSource source = new HwndSource(sourceParameters);

                System.Windows.Point size = new System.Windows.Point(0, 0);
                size = source.CompositionTarget.TransformFromDevice.Transform(new System.Windows.Point(mainScreen.Width, mainScreen.Height));
                // The hidden source exists only to read the transform, so it is disposed as soon
                // as the size is known.
                source.Dispose();

                this.AdImageViewbox.MaxHeight = size.Y * 0.667;
                this.AdImageViewbox.MaxWidth = size.X * 0.667;
            }
            else
            {
                this.AdImageViewbox.Height = imageHeight;
                this.AdImageViewbox.Width = imageWidth;
            }

            this.AdImage.Source = SquirrelsWPFObjects.SquirrelsImageTools.GetImageFromUrl(imageURL);
        }

        private void AdImageGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Disabling the window stops further clicks from launching the target again while the
            // deferred close is pending.
            this.IsEnabled = false;
            SquirrelsWPFObjects.SquirrelsCommonLogger.WriteLine("[UX] [ADS] [ADWND] User clicked image");
            System.Diagnostics.Process.Start(ActionURL);
            
            // Close is queued at Background priority so it runs after the current mouse event has
            // finished, not inside the handler.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                new Action(() => { Close(); }));
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            SquirrelsWPFObjects.SquirrelsCommonLogger.WriteLine("[UX] [ADS] [ADWND] Window closing");
            if (DontShowAgainCheckbox.IsChecked == true)
            {
                this.IgnoreAd = true;
                SquirrelsWPFObjects.SquirrelsCommonLogger.WriteLine("[UX] [ADS] [ADWND] Set to not show again");
            }
        }
    }
}
