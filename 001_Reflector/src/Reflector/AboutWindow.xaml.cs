/*
 * The About window's code-behind: the constructor sets the icon, title and product text, and on
 * Loaded the window fills in the version and loads an HTML acknowledgements page embedded in the
 * assembly. Once that page has loaded, a Navigating handler is attached so later web or mail links
 * open outside the window. Buttons run an update check, with a message when none is found, and
 * open the output folder and its log file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using SquirrelsWPFControls;
using SquirrelsWPFObjects;

namespace Reflector
{
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            this.InitializeComponent();
            
            this.Icon = App.GetIcon();
            this.Title = "About Reflector 4";
            this.IconImage.Source = App.GetIcon();
            this.VersionProductText.Text = "Reflector 4";
        }

        private void AboutWindow_Closed(object sender, EventArgs e)
        {
        }

        private void AboutWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.SetVersionNumber();
            this.InitializeAcknowledgements();
        }

        private void AcknowledgementsWebBrowser_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // The acknowledgements are shown: from now on a clicked link opens in the default browser instead of replacing them
            this.AcknowledgementsWebBrowser.Navigating -= this.AcknowledgementsWebBrowser_Navigating;
            // Removing before adding keeps a single subscription even if LoadCompleted fires more
            // than once.
            this.AcknowledgementsWebBrowser.Navigating += this.AcknowledgementsWebBrowser_Navigating;
        }

        private void AcknowledgementsWebBrowser_Navigating(object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            // A null URI or any scheme other than http, https or mailto navigates normally inside
            // the control.
            if (e.Uri == null || !(e.Uri.Scheme == Uri.UriSchemeHttp || e.Uri.Scheme == Uri.UriSchemeHttps || e.Uri.Scheme == Uri.UriSchemeMailto)) {
                return;
            }

            // Cancelling keeps the acknowledgements on screen; the shell then opens the link, and
            // any failure is ignored.
            e.Cancel = true;
            try {
                Process.Start(e.Uri.AbsoluteUri);
            } catch {
            }
        }

        private void CheckForUpdates_Click(object sender, RoutedEventArgs e)
        {
            this.CheckForUpdates();
        }

        private void LocateLogFileButton_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            OpenLogFileAndFolder();
        }

        private void CheckForUpdates()
        {
            bool result = App.CheckForUpdates(true);
            // A false result is the only case that shows the no-updates message.
            if (!result) {
                MessageWindow messageWindow = new MessageWindow("No updates available at this time.");
                // WPF throws if Owner is set to a window that has not been shown, so ownership is
                // skipped while hidden.
                if (this.IsVisible) {
                    messageWindow.Owner = this;
                }
                messageWindow.ShowDialog();
            }
        }

        private void InitializeAcknowledgements()
        {
            // Spaces become underscores, giving
            // "Reflector.Resources.Product_Variants.Reflector_4.Acknowledgments.html".
            string resourceName = "Reflector.Resources.Product_Variants." + "Reflector 4".Replace(" ", "_") + ".Acknowledgments.html";
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
            this.AcknowledgementsWebBrowser.NavigateToStream(stream);
        }

        private void OpenLogFileAndFolder()
        {
            try {
                // If opening the folder fails, the log file is not opened either, because both
                // calls share one catch.
                Process.Start(SquirrelsWindowsEnvironment.GetDefaultOutputFileDirectory(ReflectorRegistrySettings.UseRoamingFolder));
                Process.Start(Path.Combine(SquirrelsWindowsEnvironment.GetDefaultOutputFileDirectory(ReflectorRegistrySettings.UseRoamingFolder), "Reflector 4.log"));
            } catch {
            }
        }

        private void SetVersionNumber()
        {
            this.VersionText.Text = App.GetAppVersion();
        }
    }
}
