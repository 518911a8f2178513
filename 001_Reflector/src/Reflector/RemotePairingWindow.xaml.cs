/*
 * Lets the user answer a remote device's pairing request. The window is built with the remote's
 * name and id, and Pair or Deny reports back to the main window with that id. Typing is filtered
 * to digits, and the Pair button is enabled only while the box holds a well-formed code. A code
 * the main window rejects leaves the window open with an error.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Squirrels;

namespace Reflector
{
    /// <summary>
    /// Interaction logic for RemotePairingWindow.xaml
    /// A remote (Reflector Director / Reflector Student) asks to pair: the user types the 4-digit code
    /// the remote shows, which goes back through MainWindow.VerifyRemoteDevicePairing, or denies it.
    /// </summary>
    public partial class RemotePairingWindow : Window
    {
        const string TAG = "RMTPAIRWND";

        private readonly string DeviceName;
        private readonly int DeviceId;

        public RemotePairingWindow(string deviceName, int deviceId)
        {
            this.DeviceName = deviceName;
            this.DeviceId = deviceId;

            InitializeComponent();
            this.Icon = App.GetIcon();
            this.Title = App.APPNAME;

            this.PairingMessageText.Text = "\"" + deviceName + "\" would like to pair with " + ReflectorSettings.BroadcastName + ".";

            // Focus goes to the code box only once the window has loaded, so the user can type the
            // code straight away.
            this.Loaded += (sender, e) => this.PairingCodeTextBox.Focus();
        }

        private void PairButton_Click(object sender, RoutedEventArgs e)
        {
            string code = this.PairingCodeTextBox.Text.Trim();

            Logger.I(TAG, "[UX] User entered pairing code for remote " + this.DeviceName);

            // The || short-circuits, so the main window is only asked to verify well-formed codes;
            // a malformed or rejected code gets the same message and the window stays open.
            if (!IsPairingCode(code) || !MainWindow.MainWindowInstance.VerifyRemoteDevicePairing(this.DeviceName, code, this.DeviceId))
            {
                this.ErrorMessageText.Text = "Please enter the 4-digit code shown on the remote.";
                this.ErrorMessageText.Visibility = Visibility.Visible;
                return;
            }

            this.Close();
        }

        private void DenyButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.I(TAG, "[UX] User denied pairing with remote " + this.DeviceName);

            MainWindow.MainWindowInstance.DenyRemotePairing(this.DeviceId);
            this.Close();
        }

        private void PairingCodeTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Digits only
            foreach (char c in e.Text)
            {
                // Rejecting the whole composition keeps letters out as they are typed;
                // IsPairingCode still checks the final text, which also covers input that does not
                // pass through this event, such as pasted text.
                if (!Char.IsDigit(c))
                {
                    e.Handled = true;
                    return;
                }
            }
        }

        private void PairingCodeTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.ErrorMessageText.Visibility = Visibility.Collapsed;
            this.PairButton.IsEnabled = IsPairingCode(this.PairingCodeTextBox.Text.Trim());
        }

        private static bool IsPairingCode(string code)
        {
            // Exactly four ASCII digits pass, e.g. "0427"; "427", "04271" or "04a7" fail, as do
            // digits outside '0'–'9' that Char.IsDigit would accept.
            if (string.IsNullOrEmpty(code) || code.Length != 4)
            {
                return false;
            }

            foreach (char c in code)
            {
                if (c < '0' || c > '9')
                {
                    return false;
                }
            }

            return true;
        }
    }
}
