/*
 * Presents the trial state and a license key form. The constructor fills the status texts from the
 * stored trial start date. The user can continue the trial (offered only while it has not
 * expired), open the purchase page, quit, or enter a key. An entered key is formatted and passed
 * to the license check; a valid key is stored in the registry settings and the window closes,
 * otherwise an error is shown and the key stays selected for correction.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Squirrels;

namespace Reflector
{
    /// <summary>
    /// Interaction logic for TrialWindow.xaml
    /// Shows how much of the trial is left and lets the user register a license key.  A key the
    /// license check accepts is stored in ReflectorRegistrySettings.LicenseKey and the window closes;
    /// MainWindow.TrialWindowInstance_Closed then finishes the registration, continues the trial or,
    /// when the trial has expired, closes Reflector.
    /// </summary>
    public partial class TrialWindow : Window
    {
        const string TAG = "TRIALWND";

        // Length of the trial, as ReflectorLicense.CheckIsTrialExpired counts it
        private const int TRIALDAYS = 7;

        public TrialWindow()
        {
            InitializeComponent();
            this.Icon = App.GetIcon();
            this.Title = App.APPNAME;

            this.RefreshTrialStatus();
        }

        /// <summary>
        /// Show or hide the license key entry.
        /// </summary>
        public void ShowEnterLicenseKey(bool showEnterLicenseKey)
        {
            // The entry panel and the button that reveals it are kept mutually exclusive.
            this.EnterLicenseKeyPanel.Visibility = (showEnterLicenseKey ? Visibility.Visible : Visibility.Collapsed);
            this.ShowEnterLicenseKeyButton.Visibility = (showEnterLicenseKey ? Visibility.Collapsed : Visibility.Visible);

            if (showEnterLicenseKey)
            {
                // Focus is requested through the dispatcher at Input priority rather than
                // directly, so it runs after the panel has become visible and been laid out; a
                // collapsed text box cannot take focus.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => this.LicenseKeyTextBox.Focus()));
            }
        }

        /// <summary>
        /// Show an error under the license key; null or empty clears it.
        /// </summary>
        public void ShowErrorMessage(string message)
        {
            // When called from another thread, the method re-runs itself synchronously on the
            // window's dispatcher, because the error text block may only be touched from the
            // thread that owns it.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new Action(() => this.ShowErrorMessage(message)));
                return;
            }

            if (string.IsNullOrEmpty(message))
            {
                this.ErrorMessageText.Text = string.Empty;
                this.ErrorMessageText.Visibility = Visibility.Collapsed;
                return;
            }

            Logger.I(TAG, "[UX] [License] Showing license error: " + message);
            this.ErrorMessageText.Text = message;
            this.ErrorMessageText.Visibility = Visibility.Visible;
        }

        private void RefreshTrialStatus()
        {
            // IsTrialExpired also loads ReflectorLicense.TrialStartDate
            if (ReflectorLicense.IsTrialExpired)
            {
                this.TrialStatusText.Text = "Your Reflector 4 trial has expired.";
                this.TrialDescriptionText.Text = "Enter a license key to keep using Reflector 4.";
                this.ContinueTrialButton.Visibility = Visibility.Collapsed;
                return;
            }

            // Remaining days are rounded up: if the trial started 5.2 days ago, 1.8 days remain
            // and daysLeft is 2; with 0.3 days left it is 1.
            int daysLeft = (int)Math.Ceiling((ReflectorLicense.TrialStartDate.AddDays(TRIALDAYS) - DateTime.Now).TotalDays);
            // Zero or less only arises when the remaining time has run out while IsTrialExpired
            // still reported the trial as running.
            if (daysLeft <= 0)
            {
                this.TrialStatusText.Text = "Less than a day left in your trial.";
            }
            else if (daysLeft == 1)
            {
                this.TrialStatusText.Text = "1 day left in your trial.";
            }
            else
            {
                this.TrialStatusText.Text = daysLeft.ToString() + " days left in your trial.";
            }

            this.TrialDescriptionText.Text = "Reflector 4 shows a watermark during the trial. Enter a license key to register it.";
            this.ContinueTrialButton.Visibility = Visibility.Visible;
        }

        private void RegisterLicenseKey()
        {
            // Clearing first matters: the check further down uses the error's visibility to tell
            // whether CheckLicenseIsValid showed its own message during this attempt.
            this.ShowErrorMessage(null);

            string enteredKey = this.LicenseKeyTextBox.Text;
            if (string.IsNullOrWhiteSpace(enteredKey))
            {
                this.ShowErrorMessage("Please enter a license key.");
                return;
            }

            Logger.I(TAG, "[UX] [License] User entered a license key");

            // The key is trimmed before formatting, so surrounding spaces never reach the license
            // check.
            string licenseKey = ReflectorLicense.FormatLicense(enteredKey.Trim());

            if (ReflectorLicense.CheckLicenseIsValid(licenseKey) == true)
            {
                Logger.I(TAG, "[UX] [License] License key is valid");

                // MainWindow.TrialWindowInstance_Closed stores and validates it and removes the watermark
                ReflectorRegistrySettings.LicenseKey = licenseKey;
                this.Close();
                return;
            }

            Logger.I(TAG, "[UX] [License] License key is not valid");

            // The license check may already have given a more specific reason (wrong OS, product or version)
            if (this.ErrorMessageText.Visibility != Visibility.Visible)
            {
                this.ShowErrorMessage("The license key you entered is not valid.");
            }

            // Focusing the box and selecting the whole key lets the user retype it at once.
            this.LicenseKeyTextBox.Focus();
            this.LicenseKeyTextBox.SelectAll();
        }

        private void BuyButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.I(TAG, "[UX] [License] User clicked buy button");

            try
            {
                // A failure to open the page is logged and otherwise ignored, and the window stays
                // open.
                Process.Start(App.GetBackupPurchaseURL());
            }
            catch (Exception ex)
            {
                Logger.E(TAG, "[UX] [License] Unable to open the purchase page. Exception: " + ex.Message);
            }
        }

        private void ContinueTrialButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.I(TAG, "[UX] [License] User clicked continue trial button");
            this.Close();
        }

        private void LicenseKeyTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Enter is marked handled so the key press is not processed further once
                // registration has started.
                e.Handled = true;
                this.RegisterLicenseKey();
            }
        }

        private void QuitButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.I(TAG, "[UX] [License] [CLOSE] User clicked quit button");
            MainWindow.CloseBecauseOfAppSessionEnding();
        }

        private void RegisterButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.I(TAG, "[UX] [License] User clicked register button");
            this.RegisterLicenseKey();
        }

        private void ShowEnterLicenseKeyButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.I(TAG, "[UX] [License] User clicked enter license key button");
            this.ShowEnterLicenseKey(true);
        }
    }
}
