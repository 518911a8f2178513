/*
 * Keeps a first-in, first-out queue of senders waiting for approval and shows the one at the
 * front, with a count of the others. A choice made with the buttons, or passed in through
 * SetPromptChoice, is written onto the device, optionally remembered through ReflectorSettings,
 * and handed to MainWindow.UpdateDeviceFromPromptWindow, after which the device leaves the queue.
 * RemoveDevice drops a device without applying any choice. The window closes itself when the queue
 * empties, and a user close while devices still wait marks each of them Disconnected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Squirrels;

namespace Reflector
{
    /// <summary>
    /// Interaction logic for DevicePromptWindow.xaml
    /// Asks the user to approve (shown or hidden) or deny each sender that connects while
    /// ReflectorSettings.OnConnection is set to prompt.  Senders are queued and asked about one at a time;
    /// each choice goes back through MainWindow.UpdateDeviceFromPromptWindow.
    /// </summary>
    public partial class DevicePromptWindow : Window
    {
        const string TAG = "DVCPRMPTWND";

        /// <summary>
        /// Arrival order; index 0 is the device the prompt text asks about, and AddDevice keeps at
        /// most one entry per ClientIndex.
        /// </summary>
        private readonly List<Device> DevicesWaitingOnPrompt = new List<Device>();

        public DevicePromptWindow(Device device)
        {
            InitializeComponent();
            this.Icon = App.GetIcon();
            this.Title = App.APPNAME;

            // AddDevice also fills in the prompt text, so the window opens already asking about
            // this device.
            this.AddDevice(device);
        }

        /// <summary>
        /// Queue another device to be approved or denied.
        /// </summary>
        public void AddDevice(Device device)
        {
            if (device == null)
            {
                return;
            }

            // Matched by ClientIndex, not by object, so a newer Device object for a connection
            // already waiting replaces the old one and keeps its place in the queue.
            int index = this.IndexOfWaitingDevice(device.ClientIndex);
            if (index >= 0)
            {
                // Same connection asked again: keep the newest device object for it
                this.DevicesWaitingOnPrompt[index] = device;
            }
            else
            {
                Logger.I(TAG, "[UX] [APRVPRMT] Asking to approve device " + GetDeviceName(device));
                this.DevicesWaitingOnPrompt.Add(device);
            }

            // false leaves the remember box as it is, because a device joining behind the front
            // one does not change the question being asked.
            this.RefreshPrompt(false);
        }

        /// <summary>
        /// The device is no longer waiting on this prompt (it disconnected, or its choice was made elsewhere).
        /// </summary>
        public void RemoveDevice(int clientIndex)
        {
            int index = this.IndexOfWaitingDevice(clientIndex);
            if (index < 0)
            {
                return;
            }

            Logger.I(TAG, "[UX] [APRVPRMT] Device " + GetDeviceName(this.DevicesWaitingOnPrompt[index]) + " no longer waiting on prompt");
            this.DevicesWaitingOnPrompt.RemoveAt(index);

            if (this.DevicesWaitingOnPrompt.Count == 0)
            {
                // Close runs Window_Closing, which finds the queue empty and denies nothing.
                this.Close();
            }
            else
            {
                // The remember box resets only when the front device left, since the box then
                // belongs to a new question; removing the third of three devices just updates the
                // waiting count.
                this.RefreshPrompt(index == 0);
            }
        }

        /// <summary>
        /// A paired Reflector Director chose the startup visibility for a device waiting on this prompt.
        /// </summary>
        public void SetPromptChoice(Device device, Device.PromptResults promptResult)
        {
            if (device == null)
            {
                return;
            }

            int index = this.IndexOfWaitingDevice(device.ClientIndex);
            if (index < 0)
            {
                return;
            }

            Device waitingDevice = this.DevicesWaitingOnPrompt[index];
            Logger.I(TAG, "[UX] [APRVPRMT] Remote chose " + promptResult.ToString() + " for device " + GetDeviceName(waitingDevice));
            // A remote choice is never remembered, whatever the local check box shows.
            this.ApplyPromptChoice(waitingDevice, promptResult, false);
        }

        private void ApproveAndShowButton_Click(object sender, RoutedEventArgs e)
        {
            Device device = this.CurrentDevice;
            if (device == null)
            {
                return;
            }

            Logger.I(TAG, "[UX] [APRVPRMT] User approved and showed device " + GetDeviceName(device));
            // IsChecked is a nullable bool; comparing with true treats the null (indeterminate)
            // state as not remembering.
            this.ApplyPromptChoice(device, Device.PromptResults.ApprovedAndShown, this.RememberChoiceCheckBox.IsChecked == true);
        }

        private void ApproveAndHideButton_Click(object sender, RoutedEventArgs e)
        {
            Device device = this.CurrentDevice;
            if (device == null)
            {
                return;
            }

            Logger.I(TAG, "[UX] [APRVPRMT] User approved and hid device " + GetDeviceName(device));
            this.ApplyPromptChoice(device, Device.PromptResults.ApprovedAndHidden, this.RememberChoiceCheckBox.IsChecked == true);
        }

        private void DenyButton_Click(object sender, RoutedEventArgs e)
        {
            Device device = this.CurrentDevice;
            if (device == null)
            {
                return;
            }

            Logger.I(TAG, "[UX] [APRVPRMT] User denied device " + GetDeviceName(device));
            // A denial is recorded as the Disconnected result.
            this.ApplyPromptChoice(device, Device.PromptResults.Disconnected, this.RememberChoiceCheckBox.IsChecked == true);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Closing the prompt while devices still wait on it denies them (without remembering the choice)
            if (this.DevicesWaitingOnPrompt.Count == 0 || MainWindow.IsReflectorClosing)
            {
                // An empty queue means the window closed itself after the last choice; during
                // application shutdown waiting devices are left untouched.
                return;
            }

            Logger.I(TAG, "[UX] [APRVPRMT] User closed the prompt window, denying " + this.DevicesWaitingOnPrompt.Count.ToString() + " waiting device(s)");

            // Iterates a copy because the loop removes from the list; removing before the
            // MainWindow call also means a RemoveDevice reached from it finds no match and returns
            // early.
            foreach (Device device in this.DevicesWaitingOnPrompt.ToArray())
            {
                this.DevicesWaitingOnPrompt.Remove(device);
                device.PromptResult = Device.PromptResults.Disconnected;
                device.IsPromptResultRemembered = false;
                MainWindow.UpdateDeviceFromPromptWindow(device);
            }
        }

        private void ApplyPromptChoice(Device device, Device.PromptResults promptResult, bool rememberChoice)
        {
            // Take it off the queue first: denying closes the connection, which calls RemoveDevice for it
            bool wasCurrentDevice = (this.CurrentDevice == device);
            this.DevicesWaitingOnPrompt.Remove(device);

            device.PromptResult = promptResult;
            device.IsPromptResultRemembered = rememberChoice;

            if (rememberChoice)
            {
                // Only choices made with the remember box checked are stored in the settings.
                ReflectorSettings.AddRememberedDevice(device);
            }

            MainWindow.UpdateDeviceFromPromptWindow(device);

            if (this.DevicesWaitingOnPrompt.Count == 0)
            {
                this.Close();
            }
            else
            {
                // When a remote choice removes a device that was not at the front, the question on
                // screen is unchanged and the remember box keeps its state.
                this.RefreshPrompt(wasCurrentDevice);
            }
        }

        private Device CurrentDevice
        {
            get
            {
                // Null only when nothing waits; every button handler and RefreshPrompt stop on
                // null.
                if (this.DevicesWaitingOnPrompt.Count == 0)
                {
                    return null;
                }

                return this.DevicesWaitingOnPrompt[0];
            }
        }

        private int IndexOfWaitingDevice(int clientIndex)
        {
            // Returns -1 when no waiting device has this ClientIndex, which every caller treats as
            // nothing to do.
            for (int i = 0; i < this.DevicesWaitingOnPrompt.Count; i++)
            {
                if (this.DevicesWaitingOnPrompt[i].ClientIndex == clientIndex)
                {
                    return i;
                }
            }

            return -1;
        }

        private void RefreshPrompt(bool currentDeviceChanged)
        {
            Device device = this.CurrentDevice;
            if (device == null)
            {
                return;
            }

            // For example, a device named Pad with broadcast name Studio gives the text: "Pad"
            // would like to connect to Studio.
            this.PromptText.Text = "\"" + GetDeviceName(device) + "\" would like to connect to " + ReflectorSettings.BroadcastName + ".";

            // The front device is not counted: 3 queued gives "2 more devices are waiting for
            // approval.", 2 queued gives the singular wording, and 1 hides the line.
            int othersWaiting = this.DevicesWaitingOnPrompt.Count - 1;
            if (othersWaiting > 0)
            {
                this.DevicesWaitingText.Text = (othersWaiting == 1 ? "1 more device is" : othersWaiting.ToString() + " more devices are") + " waiting for approval.";
                this.DevicesWaitingText.Visibility = Visibility.Visible;
            }
            else
            {
                this.DevicesWaitingText.Visibility = Visibility.Collapsed;
            }

            if (currentDeviceChanged)
            {
                // A new front device starts with the box unchecked, so a remember choice meant for
                // one device is not carried over to the next.
                this.RememberChoiceCheckBox.IsChecked = false;
            }
        }

        private static string GetDeviceName(Device device)
        {
            // Fallback label used both in the prompt text and in log lines for a device with no
            // usable name.
            if (device == null || string.IsNullOrWhiteSpace(device.Name))
            {
                return "A device";
            }

            return device.Name;
        }
    }
}
