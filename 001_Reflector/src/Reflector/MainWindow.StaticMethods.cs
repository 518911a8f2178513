/*
 * Collects MainWindow's helpers for device connections, context menus, settings lookups and the
 * native server bridge held in ServerWrapper. Instance methods update the shared ConnectedDevices,
 * ConnectedDevicesWaitingOnPrompt and DeviceLastConnectedTimes maps as clients connect, change
 * type or disconnect. The static members reach the same state through MainWindowInstance, so other
 * windows can call them without holding a reference. CloseConnection is the main teardown path: it
 * removes a client index from the window maps, the device maps and the prompt list, then tells
 * ServerWrapper unless the core itself reported the disconnect. Menu builders return fresh WPF
 * controls wired to click handlers the caller supplies, and renderer calls pass through to
 * ServerWrapper, several only when App.UseClassicRenderer is set.
 */
using RFServerWrapper;
using Squirrels;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Color = System.Windows.Media.Color;
using ContextMenu = System.Windows.Controls.ContextMenu;
using Vector = System.Windows.Vector;

namespace Reflector
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window, IRFServerWrapperCallback, ISQLicenseValidationCallback
	{
		#region Official split button header audio context menu

        /// <summary>
        /// Builds and opens the frame picker for the device at the given client index, anchored on
        /// the button that was clicked. Nothing opens when the index has no connected device or
        /// when GenerateFrameSelectionContextMenu returns no items. The menu is attached to
        /// button.ContextMenu before IsOpen is set, so WPF places it relative to that button.
        /// </summary>
        private void ShowSelectFrameContextMenu(int index, System.Windows.Controls.Button button)
        {
            ContextMenu contextMenu = new ContextMenu();

            Device device = null;
            // Looks the device up by client index; an unknown index leaves device null and the
            // method returns without showing anything.
            if (ConnectedDevices.ContainsKey(index) == true)
            {
                device = ConnectedDevices[index];
            }

            if (device == null)
            {
                return;
            }

            // The device's current frame is passed as the selected one so that its entry is
            // checked, and true asks for Viewbox-scaled icons instead of fixed 25-pixel images.
            List<System.Windows.Controls.MenuItem> menuItems = GenerateFrameSelectionContextMenu(device, device.Frame, DeviceFrameMenuItem_Click, NoFrameMenuItem_Click, true);
            if ((menuItems == null) || (menuItems.Count() < 1))
            {
                return;
            }

            foreach (System.Windows.Controls.MenuItem menuItem in menuItems)
            {
                // Alignment is set per item here because GenerateFrameSelectionContextMenu leaves
                // item alignment at its defaults.
                menuItem.HorizontalContentAlignment = HorizontalAlignment.Left;
                menuItem.VerticalContentAlignment = VerticalAlignment.Center;

                contextMenu.Items.Add(menuItem);
            }

            // A new menu replaces any earlier one on the button on each call, so the checked
            // entries reflect the device's frame at the moment of the click.
            button.ContextMenu = contextMenu;
            button.ContextMenu.IsOpen = true;

            Logger.I(TAG, "[UX] [MNWND] Showing device (" + device.Name + ") frame selection menu");
        }

        /// <summary>
        /// Opens the settings menu already attached to SettingsButton without rebuilding it; a menu
        /// that is already open is left as it is.
        /// </summary>
        private void ShowSettingsButtonContextMenu()
        {
            if (SettingsButton.ContextMenu.IsOpen == false)
            {
                SettingsButton.ContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Reuses one TrialWindow: it is created on first use and the Closed handler is attached
        /// once, so repeated calls bring the same window forward with Activate instead of stacking
        /// copies.
        /// </summary>
        private void ShowTrialWindow(bool showEnterLicense)
        {
            if (TrialWindowInstance == null)
            {
                TrialWindowInstance = new TrialWindow();
                TrialWindowInstance.Closed += TrialWindowInstance_Closed;
            }

            // When true, the window is switched to its license-key entry view before it is shown.
            if (showEnterLicense == true)
            {
                TrialWindowInstance.ShowEnterLicenseKey(true);
            }

            TrialWindowInstance.Show();
            TrialWindowInstance.Activate();
        }

        /// <summary>
        /// Stop followed by Start begins a fresh interval, so calling this again while the timer
        /// runs pushes its expiry further out. A null CloseHangTimer makes this a no-op, as it does
        /// for StopCloseHangTimer.
        /// </summary>
        private void StartCloseHangTimer()
        {
            if (CloseHangTimer == null)
            {
                return;
            }

            Logger.I(TAG, "[UX] [CLOSE] Starting close hang timer");

            CloseHangTimer.Stop();
            CloseHangTimer.Start();
        }

        /// <summary>
        /// Starts the native server with the broadcast name, the AirPlayPassword and
        /// DefaultResolution from ReflectorSettings.
        /// </summary>
        private void StartupServerThread()
        {
            Logger.V(TAG, "Startup server thread");

            string broadcastName = ReflectorSettings.BroadcastName;
            string airPlayPassword = ReflectorSettings.AirPlayPassword;

            // The stored password is sent only when AirPlaySecurityMode is the string mode; for
            // any other mode null is passed, so a stored password has no effect under those modes.
            if (ReflectorSettings.AirPlaySecurityMode != RFServerWrapperAirPlaySecurityMode.RFServerWrapperAirPlaySecurityModeString)
            {
                airPlayPassword = null;
            }

            ServerWrapper.NativeRun(broadcastName, airPlayPassword, ReflectorSettings.DefaultResolution);
        }

        private void StopCloseHangTimer()
        {
            if (CloseHangTimer == null)
            {
                return;
            }

            Logger.I(TAG, "[UX] [CLOSE] Stopping close hang timer");
            CloseHangTimer.Stop();
        }

        /// <summary>
        /// Snapshots the OperationalStatus of each interface that CheckIfValidBroadcastInterface
        /// accepts, keyed by interface Id. The dictionary is replaced on each call, so interfaces
        /// that have disappeared drop out, and it stays empty when no network is available.
        /// </summary>
        private void StoreStateOfBroadcastNetworkInterfaces()
        {
            BroadcastNetworkInterfaceStates = new Dictionary<string, OperationalStatus>();

            if (NetworkInterface.GetIsNetworkAvailable() == true)
            {
                NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface networkInterface in networkInterfaces)
                {
                    if (CheckIfValidBroadcastInterface(networkInterface))
                    {
                        // Removing the entry before Add keeps a repeated Id from throwing; the
                        // last status seen for that Id is the one kept.
                        if (BroadcastNetworkInterfaceStates.ContainsKey(networkInterface.Id))
                        {
                            BroadcastNetworkInterfaceStates.Remove(networkInterface.Id);
                        }

                        BroadcastNetworkInterfaceStates.Add(networkInterface.Id, networkInterface.OperationalStatus);
                    }
                }
            }
        }

        /// <summary>
        /// Leaves at most one device emphasized: the device at the index flips its flag and every
        /// other device is cleared. Calling this twice with the same index takes that device from
        /// false to true and back to false, so no device ends up emphasized. The layout is redone
        /// before the server is told.
        /// </summary>
        private void ToggleDeviceIsEmphasized(int index, bool updateServer)
        {
            foreach (Device device in ConnectedDevices.Values)
            {
                if (device.ClientIndex == index)
                {
                    device.IsDeviceEmphasized = !device.IsDeviceEmphasized;
                }
                else
                {
                    device.IsDeviceEmphasized = false;
                }
            }

            UpdateDeviceWindowLayout(true);

            if (updateServer == true)
            {
                // The server value is flipped from what ServerWrapper reports for this index,
                // independent of the local flags changed above.
                bool newEmphasizedState = !ServerWrapper.GetClientEmphasized(index);

                ServerWrapper.SetClientEmphasized(index, newEmphasizedState);
            }
        }

        /// <summary>
        /// Records DateTime.Now as the last connection time for a device. Entries under either of
        /// its IDs are removed first, then the time is stored under deviceId when it is present,
        /// otherwise under originalDeviceId. Example: deviceId "A" with originalDeviceId "B"
        /// removes both and adds only "A"; with only "B" set, "B" is refreshed. A null device, or
        /// two blank IDs, changes nothing.
        /// </summary>
        private void UpdateDeviceLastConnectedTime(Device device)
        {
            if (device == null)
            {
                return;
            }

            string deviceId = null;
            string originalDeviceId = null;
            device.GetPossibleIds(out deviceId, out originalDeviceId);
            if (string.IsNullOrWhiteSpace(deviceId) && string.IsNullOrWhiteSpace(originalDeviceId))
            {
                return;
            }

            string idToUpdate = null;
            if (string.IsNullOrWhiteSpace(originalDeviceId) == false)
            {
                idToUpdate = originalDeviceId;

                if (DeviceLastConnectedTimes.ContainsKey(idToUpdate) == true)
                {
                    DeviceLastConnectedTimes.Remove(idToUpdate);
                }
            }

            // Checked after originalDeviceId, so when both IDs are set deviceId overwrites
            // idToUpdate and becomes the only key kept.
            if (string.IsNullOrWhiteSpace(deviceId) == false)
            {
                idToUpdate = deviceId;

                if (DeviceLastConnectedTimes.ContainsKey(idToUpdate) == true)
                {
                    DeviceLastConnectedTimes.Remove(idToUpdate);
                }
            }

            if (string.IsNullOrWhiteSpace(idToUpdate) == false)
            {
                DeviceLastConnectedTimes.Add(idToUpdate, DateTime.Now);
            }
        }

        /// <summary>
        /// Merges a client connection report into its Device and returns the device only when the
        /// caller should present it as new. A device still waiting on the approval prompt gets the
        /// new connection, but the method returns null for it. A client not yet in ConnectedDevices
        /// goes through AttemptToConnectDevice first, and null is returned if that fails. Along the
        /// way the method fills in a missing ID and category, reapplies remembered data, adjusts
        /// the frame after a device-type change and refreshes the device list.
        /// </summary>
        private Device UpdateDeviceWithClientInfo(RFWinClientConnection clientConnection, Device.DeviceStates? deviceState = null)
        {
            Device device = null;
            bool showNewDevice = true;

            // Devices waiting on the prompt are updated in place and marked so that they are not
            // returned for display.
            if (ConnectedDevicesWaitingOnPrompt.ContainsKey(clientConnection.Index) == true)
            {
                Device deviceWaitingForPrompt = ConnectedDevicesWaitingOnPrompt[clientConnection.Index];
                deviceWaitingForPrompt.Client = clientConnection;

                device = deviceWaitingForPrompt;
                showNewDevice = false;

                // Opens the approval prompt only when the connection setting is Prompt and no
                // prompt window exists; an open prompt window is not replaced.
                if (ReflectorSettings.OnConnection == RFServerWrapperDeviceStartupVisibility.RFServerWrapperDeviceStartupVisibilityPrompt)
                {
                    if (DevicePromptWindowInstance == null)
                    {
                        ShowPromptToApproveWindow(device);
                    }
                }
            }
            else if (ConnectedDevices != null)
            {
                if (ConnectedDevices.ContainsKey(clientConnection.Index) == false)
                {
                    // On failure the update stops with null; on success the device is read from
                    // ConnectedDevices below.
                    if (AttemptToConnectDevice(clientConnection) == false)
                    {
                        return null;
                    }
                }
            }

            if (device == null)
            {
                // HasConnectedDevices is also false when MainWindowInstance or ConnectedDevices is
                // null, so null is returned instead of indexing a missing or empty map.
                if (HasConnectedDevices == true)
                {
                    device = ConnectedDevices[clientConnection.Index];
                }
                else
                {
                    return null;
                }
                
                device.Client = clientConnection;
            }

            // Remembered data is looked up only until it has been recovered once, and only while
            // the ID is empty or the placeholder "UNKNOWNDEVICE", or while the category is
            // Unknown.
            if (device.RememberedDataRecovered == false)
            {
                if (string.IsNullOrEmpty(device.Id) || device.Id == "UNKNOWNDEVICE" || device.DeviceCategory == Device.DeviceCategories.Unknown)
                {
                    // The connection is asked to update its ID or device type before
                    // GetRememberedDeviceData runs on the device.
                    if (string.IsNullOrEmpty(clientConnection.Id) || clientConnection.Id == "UNKNOWNDEVICE")
                    {
                        Logger.I(TAG, "[UX] Device doesn't have ID. Attempt to retrieve");
                        clientConnection.UpdateClientId();
                    }

                    if (device.DeviceCategory == Device.DeviceCategories.Unknown)
                    {
                        Logger.I(TAG, "[UX] Device has unknown category. Attempt to retrieve");
                        clientConnection.UpdateClientDeviceType();
                    }

                    GetRememberedDeviceData(device);
                }
            }

            // A supplied state overrides the device's state; passing null leaves the state
            // unchanged.
            if (deviceState.HasValue == true)
            {
                device.DeviceState = deviceState.Value;
            }

            // This block runs once per device-type change, because OldDeviceType is set to
            // DeviceType at its end.
            if (device.Client.OldDeviceType != device.Client.DeviceType)
            {
                // A move into or out of frameless content only toggles SwitchForFrameLessContent;
                // the frame is left untouched in that case.
                if ((device.Client.DeviceType == RFServerWrapper.RFWinClientDeviceType.RFWinClientDeviceFramelessContent) || (device.Client.OldDeviceType == RFServerWrapper.RFWinClientDeviceType.RFWinClientDeviceFramelessContent))
                {
                    if (device.Client.DeviceType == RFServerWrapper.RFWinClientDeviceType.RFWinClientDeviceFramelessContent)
                    {
                        device.SwitchForFrameLessContent = true;
                    }
                    else
                    {
                        device.SwitchForFrameLessContent = false;
                    }
                }
                else
                {
                    // For any other type change the frame is looked up again with the same
                    // DeviceType and FrameColor but with the cast ratio of the new client type; a
                    // null result is handled by the default-frame step below.
                    if (device.Frame != null)
                    {
                        // Need to switch to a frame of the new device type, if it exists. (it might not)
                        device.Frame = DeviceFrame.GetDeviceFrame(device.Frame.DeviceType, device.Frame.FrameColor, Device.GetCastDeviceRatioByClientDeviceType(device.ClientConnectionDeviceType));
                    }
                }

                device.Client.OldDeviceType = device.Client.DeviceType;
            }

            // A missing frame, whether it was never set or was cleared by the lookup above, falls
            // back to the default frame for the connection's device type.
            if (device.Frame == null)
            {
                Logger.I(TAG, "[UX] Getting default device frame for " + device.ClientConnectionDeviceType.ToString().Replace("RFWinClientDevice", ""));
                device.Frame = DeviceFrame.GetDefaultDeviceFrame(device.ClientConnectionDeviceType);
            }

            RefreshConnectedDevicesList();

            // Prompted devices were updated but fall through to null here, so the caller does not
            // display them yet.
            if (showNewDevice == true)
            {
                return device;
            }

            return null;
        }

        /// <summary>
        /// Refreshes the quick-connect code shown in QuickConnectText. With a network available, a
        /// code is read from ServerWrapper and pushed back as the remote-display code. Without one,
        /// the grid is disabled and the text reads "Network Disconnected", which also becomes the
        /// stored QuickConnectCode.
        /// </summary>
        private void UpdateQuickConnectCode()
        {
            if (NetworkInterface.GetIsNetworkAvailable() == true)
            {
                QuickConnectGrid.IsEnabled = true;
                QuickConnectCode = ServerWrapper.GetQuickConnectCode();
                ServerWrapper.UpdateRemoteDisplayQuickConnectCode(QuickConnectCode);
            }
            else
            {
                QuickConnectGrid.IsEnabled = false;
                QuickConnectCode = "Network Disconnected";
            }

            QuickConnectText.Text = QuickConnectCode;
        }

        /// <summary>
        /// Asks the native renderer to update for every open device window, queued on the
        /// dispatcher at Background priority so that the UI thread runs it after higher-priority
        /// work. Only the classic renderer needs this step.
        /// </summary>
        private void UpdateRenderers()
        {
            if (App.UseClassicRenderer == false)
            {
                // Don't need to do anything if we are on the new renderer
                return;
            }

            Application.Current.Dispatcher.BeginInvoke(

                            DispatcherPriority.Background,

                            new Action(() =>
                            {
                                // An exception stops the loop for the remaining windows; it is
                                // logged at info level and not rethrown.
                                try
                                {
                                    foreach (var window in DeviceWindow.OpenDeviceWindows.Values)
                                    {
                                        ServerWrapper.RendererUpdate(window.Device.ClientIndex);
                                    }
                                }
                                catch (Exception e)
                                {
                                    Logger.I(TAG, "Exception updating renderers: " + e.Message);
                                }
                            })
                        );
        }

        /// <summary>
        /// Accepts only a non-empty code of exactly four characters and forwards it with the device
        /// ID to ServerWrapper. Example: "123" and "12345" return false without sending anything,
        /// while "1234" is sent and returns true. True means the code was sent, not that pairing
        /// succeeded.
        /// </summary>
        internal bool VerifyRemoteDevicePairing(string deviceName, string code, int deviceId)
        {
            if (string.IsNullOrEmpty(code) == true)
            {
                return false;
            }

            // Only a 4 digit code is valid at this point
            if ((code.Length > 4) || (code.Length < 4))
            {
                return false;
            }

            ServerWrapper.SendRemotePairCode(code, deviceId);

            return true;
        }
        #endregion Official split button header audio context menu

        #region Static methods

        /// <summary>
        /// True only when MainWindowInstance exists and its ConnectedDevices map has at least one
        /// entry; a null instance or map reads as false instead of throwing.
        /// </summary>
        internal static bool HasConnectedDevices
        {
            get
            {
                if ((MainWindowInstance != null) &&
                    (MainWindowInstance.ConnectedDevices != null) &&
                    (MainWindowInstance.ConnectedDevices.Count > 0))
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Read-only view of _IsReflectorClosing; CloseConnection reads it inside
        /// IsReflectorClosingLock.
        /// </summary>
        internal static bool IsReflectorClosing
        {
            get
            {
                return _IsReflectorClosing;
            }
        }
        /// <summary>
        /// Has the AsyncCallback shape, taking an IAsyncResult, so it can be handed to asynchronous
        /// delegate calls that require a completion callback.
        /// </summary>
        private static void AsyncDelegateDidCallback(IAsyncResult obj)
        {
            // Nothing to do here really
        }

        /// <summary>
        /// Clears a key in the server's key-value store; an empty key or a missing ServerWrapper
        /// makes this a silent no-op. useSecure is passed through unchanged.
        /// </summary>
        internal static void ClearValueInKVStore(string key, bool useSecure)
        {
            if (string.IsNullOrEmpty(key) == true)
            {
                return;
            }

            if (ServerWrapper == null)
            {
                return;
            }

            ServerWrapper.ClearValueInKVStore(key, useSecure);
        }

        /// <summary>
        /// Closes the connection of each open device window, then empties ConnectedDevices in one
        /// step. Devices still waiting on the prompt are not touched here.
        /// </summary>
        internal static void CloseAllConnections()
        {
            Logger.I(TAG, "Closing all connections");

            foreach (var window in DeviceWindow.OpenDeviceWindows.Values)
            {
                window.CloseConnection();
            }

            MainWindowInstance.ConnectedDevices.Clear();
        }

        /// <summary>
        /// Convenience overload: with device and window passed as null, the full overload looks
        /// both up from the index.
        /// </summary>
        internal static void CloseConnection(int index, bool disconnectCameFromCore)
        {
            CloseConnection(index, disconnectCameFromCore, null, null);
        }

        /// <summary>
        /// Tears down everything known about a client index. It finds the device window and the
        /// Device in whichever maps hold them, and removes the index from OpenDeviceWindows,
        /// WebcamWindows, ConnectedDevices and the prompt waiting list. It then closes the window's
        /// connection, records the last connected time, and tells ServerWrapper to drop the
        /// client's connections unless the disconnect came from the core. Missing entries are
        /// skipped, so an index that was already removed still reaches the server call (when the
        /// disconnect is not from the core) and the list refresh.
        /// </summary>
        internal static void CloseConnection(int index, bool disconnectCameFromCore, Device device, DeviceWindow deviceWindow)
        {
            Logger.I(TAG, "[UX] Closed connection " + index.ToString() + ((device == null) ? ("") : (": " + device.Name)));

            bool hadVisibleWindow = false;

            // Arguments left null are filled in from the open window, so the later steps work
            // whether or not the caller passed them.
            if (DeviceWindow.OpenDeviceWindows != null)
            {
                if (DeviceWindow.OpenDeviceWindows.ContainsKey(index) == true)
                {
                    if (deviceWindow == null)
                    {
                        deviceWindow = DeviceWindow.OpenDeviceWindows[index];
                    }

                    if ((device == null) && (deviceWindow != null))
                    {
                        device = deviceWindow.Device;
                    }

                    if (device != null)
                    {
                        if (device.Client != null)
                        {
                            // When a local camera closes, the webcam-on image is hidden;
                            // SetIsWebcamOn(false) is skipped when the core reported the
                            // disconnect.
                            if (device.Client.DeviceType == RFServerWrapper.RFWinClientDeviceType.RFWinClientDeviceLocalCamera)
                            {
                                MainWindowInstance.WebcamButtonWebcamOnImage.Visibility = System.Windows.Visibility.Hidden;
                                if (disconnectCameFromCore == false)
                                {
                                    SetIsWebcamOn(false);
                                }
                            }
                        }
                    }

                    if (deviceWindow != null)
                    {
                        // The layout is redone at the end only if a visible window closed while
                        // other windows remain. Count is read before the Remove below, so with two
                        // open windows and one closing, Count is 2 and the relayout runs.
                        if (deviceWindow.IsVisible == true)
                        {
                            if (DeviceWindow.OpenDeviceWindows.Count > 1)
                            {
                                hadVisibleWindow = true;
                            }
                        }
                    }

                    DeviceWindow.OpenDeviceWindows.Remove(index);
                }
            }

            if (device != null)
            {
                // Webcam devices can also sit in WebcamWindows under the same index, and that
                // window is used if none was found above.
                if (device.DeviceCategory == Device.DeviceCategories.Webcam)
                {
                    if (DeviceWindow.WebcamWindows != null)
                    {
                        if (DeviceWindow.WebcamWindows.ContainsKey(index) == true)
                        {
                            if (deviceWindow == null)
                            {
                                deviceWindow = DeviceWindow.WebcamWindows[index];
                            }

                            DeviceWindow.WebcamWindows.Remove(index);
                        }
                    }
                }
            }

            // CloseConnection runs on the window only after the window has been taken out of the
            // maps.
            if (deviceWindow != null)
            {
                deviceWindow.CloseConnection();
                deviceWindow = null;
            }

            // The device is taken from ConnectedDevices if it is still unknown, so the steps below
            // have it even when no window existed.
            if (HasConnectedDevices == true)
            {
                if (MainWindowInstance.ConnectedDevices.ContainsKey(index) == true)
                {
                    if (device == null)
                    {
                        device = MainWindowInstance.ConnectedDevices[index];
                    }

                    MainWindowInstance.ConnectedDevices.Remove(index);
                }
            }

            // A device still awaiting approval is removed from the waiting list and from any open
            // prompt window, so the prompt no longer offers it.
            if (MainWindowInstance.ConnectedDevicesWaitingOnPrompt != null)
            {
                if (MainWindowInstance.ConnectedDevicesWaitingOnPrompt.ContainsKey(index) == true)
                {
                    if (device == null)
                    {
                        device = MainWindowInstance.ConnectedDevicesWaitingOnPrompt[index];
                    }

                    Logger.I(TAG, "[UX] [APRVPRMT] Removing device " + device.Name + " from list of waiting on prompt (closing connection)");

                    MainWindowInstance.ConnectedDevicesWaitingOnPrompt.Remove(index);

                    if (MainWindowInstance.DevicePromptWindowInstance != null)
                    {
                        MainWindowInstance.DevicePromptWindowInstance.RemoveDevice(index);
                    }
                }
            }

            // Runs with whatever device was found; UpdateDeviceLastConnectedTime ignores a null
            // device.
            MainWindowInstance.UpdateDeviceLastConnectedTime(device);

            // Server cleanup is skipped for disconnects reported by the core and for debug
            // devices.
            if (disconnectCameFromCore == false)
            {
                if ((device == null) || (device.IsDebugDevice == false))
                {
                    bool isNotClosing = true;
                    // The closing flag is read under IsReflectorClosingLock, and
                    // RemoveAllConnectionsForClient is skipped while Reflector is closing;
                    // RemovePromptedAndApprovedDevice runs either way.
                    lock (MainWindowInstance.IsReflectorClosingLock)
                    {
                        if (MainWindow.IsReflectorClosing == true)
                        {
                            isNotClosing = false;
                        }
                    }

                    if (isNotClosing == true)
                    {
                        ServerWrapper.RemoveAllConnectionsForClient(index);
                    }

                    MainWindowInstance.RemovePromptedAndApprovedDevice(device);
                }
            }

            // Clears the remembered selection when it is this device, matched either by reference
            // or by client index.
            if (MainWindowInstance.PreviouslySelectedDevice != null)
            {
                if (device != null)
                {
                    if ((MainWindowInstance.PreviouslySelectedDevice == device) ||
                        (MainWindowInstance.PreviouslySelectedDevice.ClientIndex == device.ClientIndex))
                    {
                        MainWindowInstance.PreviouslySelectedDevice = null;
                    }
                }
            }

            device = null;

            // When the last device has gone, full-screen mode is turned off.
            if (HasConnectedDevices == false)
            {
                if (MainWindowInstance.IsFullScreen)
                {
                    MainWindowInstance.SetFullScreenIsOpen(false);
                }
            }

            if (hadVisibleWindow == true)
            {
                UpdateDeviceWindowLayout(true);
            }

            // The device list is refreshed and DittoDevicesChanged is called on every close, even
            // when nothing was found for the index.
            MainWindowInstance.RefreshConnectedDevicesList();
            MainWindowInstance.DittoDevicesChanged();
        }

        /// <summary>
        /// Shuts Reflector down through CloseReflector when the Windows session ends, without extra
        /// logging.
        /// </summary>
        internal static void CloseBecauseOfAppSessionEnding()
        {
            MainWindowInstance.CloseReflector();
        }

        internal static void CloseBecauseOfUpdating()
        {
            Logger.I(TAG, "[UX] [Update] [CLOSE] Closing because of installing an update");

            MainWindowInstance.CloseReflector();
        }

        /// <summary>
        /// Builds the frame choices for a device as a list of menu items that the caller adds to
        /// its own menu. Each frame item's Tag holds a KeyValuePair of the device and the frame,
        /// and the optional No Frame item holds the device with a null frame, so one click handler
        /// can read both. When the root frame's alternates cover several device types, one submenu
        /// per type is produced; with a single type the frames are returned flat. Null is returned
        /// for a null device or when no root frame can be found.
        /// </summary>
        internal static List<System.Windows.Controls.MenuItem> GenerateFrameSelectionContextMenu(Device device, DeviceFrame selectedFrame, RoutedEventHandler frameSelectionClickEventHandler, RoutedEventHandler noFrameSelectionClickEventHandler, bool useViewboxForIcons)
        {
            if (device == null)
            {
                return null;
            }

            // With no frame set, the default frame for the default type of the device's category
            // becomes the root whose alternates are listed.
            DeviceFrame rootDeviceFrame = device.Frame;
            if (rootDeviceFrame == null)
            {
                rootDeviceFrame = DeviceFrame.GetDefaultDeviceFrame(Device.GetDefaultDeviceTypeByCategory(device.DeviceCategory));
            }
            if (rootDeviceFrame == null)
            {
                return null;
            }

            // Collects each device type once, in DeviceTypeOrderingIndex order, which fixes the
            // order of the submenus.
            List<Device.DeviceTypes> deviceTypesInList = new List<Device.DeviceTypes>();
            IOrderedEnumerable<DeviceFrame> sortedAlternateFramesForDevice = rootDeviceFrame.AlternateDeviceFrames.OrderBy(f => f.DeviceTypeOrderingIndex);
            foreach (var alternateFrame in sortedAlternateFramesForDevice)
            {
                if (deviceTypesInList.Contains(alternateFrame.DeviceType) == false)
                {
                    deviceTypesInList.Add(alternateFrame.DeviceType);
                }
            }

            List<System.Windows.Controls.MenuItem> contextOptions = new List<System.Windows.Controls.MenuItem>();

            // No Frame is added only when a handler is supplied, and it is checked while the
            // device is hiding its frame.
            if (noFrameSelectionClickEventHandler != null)
            {
                System.Windows.Controls.MenuItem noFrameItem = new System.Windows.Controls.MenuItem();
                noFrameItem.Header = "No Frame";
                noFrameItem.Tag = new KeyValuePair<Device, DeviceFrame>(device, null);
                noFrameItem.IsCheckable = true;
                if (device.IsFrameShown == false)
                {
                    noFrameItem.IsChecked = true;
                }

                noFrameItem.Click += noFrameSelectionClickEventHandler;

                contextOptions.Add(noFrameItem);
            }

            // The ratio suffix is computed once from the connection's device type, and only when
            // the root frame is a cast type; otherwise it stays empty.
            string castDeviceRatioString = "";
            if (Device.IsCastDeviceType(rootDeviceFrame.DeviceType) == true)
            {
                castDeviceRatioString = Device.GetCastRatioString(Device.GetCastDeviceRatioByClientDeviceType(device.ClientConnectionDeviceType));
            }

            // With more than one type, each type becomes a parent item whose ItemsSource is the
            // list of its frames, sorted by Name.
            if (deviceTypesInList.Count > 1)
            {
                foreach (Device.DeviceTypes deviceType in deviceTypesInList)
                {
                    System.Windows.Controls.MenuItem deviceTypeItem = new System.Windows.Controls.MenuItem();
                    
                    if (Device.IsCastDeviceType(deviceType) == true)
                    {
                        deviceTypeItem.Header = Device.GetDeviceTypeName(deviceType) + " " + castDeviceRatioString;
                    }
                    else
                    {
                        deviceTypeItem.Header = Device.GetDeviceTypeName(deviceType);
                    }

                    List<System.Windows.Controls.MenuItem> frameItems = new List<System.Windows.Controls.MenuItem>();

                    // Get frames for device type, ordered
                    IEnumerable<DeviceFrame> frames = rootDeviceFrame.AlternateDeviceFrames.Where((alternateFrame) => { return (alternateFrame.DeviceType == deviceType); });
                    // A type with no matching frame gets no parent item, so an empty submenu is
                    // never added.
                    if ((frames != null) &&
                        (frames.Any() == true))
                    {
                        foreach (DeviceFrame frame in frames.OrderBy((f) => f.Name))
                        {
                            System.Windows.Controls.MenuItem frameItem = new System.Windows.Controls.MenuItem();

                            if (selectedFrame != null)
                            {
                                // An item is checked when it matches the selected frame's
                                // DeviceType and FrameColor; it does not have to be the same
                                // object.
                                if ((selectedFrame.DeviceType == frame.DeviceType) &&
                                    (selectedFrame.FrameColor == frame.FrameColor))
                                {
                                    frameItem.IsChecked = true;
                                }
                            }

                            Image frameImage = new Image();
                            frameImage.Source = frame.IconSource;
                            // A Viewbox lets the icon scale to the menu's icon area; without it
                            // the image is fixed at 25 by 25.
                            if (useViewboxForIcons == true)
                            {
                                Viewbox viewbox = new Viewbox();
                                viewbox.Child = frameImage;

                                frameItem.Icon = viewbox;
                            }
                            else
                            {
                                frameImage.Height = 25;
                                frameImage.Width = 25;
                                frameItem.Icon = frameImage;
                            }

                            if (Device.IsCastDeviceType(deviceType) == true)
                            {
                                // The header reads as the type name, the cast ratio when there is
                                // one, a colon, then the colour name.
                                frameItem.Header = Device.GetDeviceTypeName(deviceType) + " " + castDeviceRatioString + ": " + DeviceFrame.GetFrameColorName(frame.FrameColor);
                            }
                            else
                            {
                                frameItem.Header = Device.GetDeviceTypeName(deviceType) + ": " + DeviceFrame.GetFrameColorName(frame.FrameColor);
                            }

                            frameItem.Tag = new KeyValuePair<Device, DeviceFrame>(device, frame);

                            frameItem.Click += frameSelectionClickEventHandler;

                            frameItems.Add(frameItem);
                        }

                        deviceTypeItem.ItemsSource = frameItems;

                        contextOptions.Add(deviceTypeItem);
                    }
                }
            }
            else
            {
                // Single type: the frames are added directly to the returned list, with the same
                // checking, icon and header rules as in the branch above.
                Device.DeviceTypes deviceType = deviceTypesInList[0];
                IEnumerable<DeviceFrame> frames = rootDeviceFrame.AlternateDeviceFrames.Where((alternateFrame) => { return (alternateFrame.DeviceType == deviceType); });
                if ((frames != null) &&
                    (frames.Any() == true))
                {
                    foreach (DeviceFrame frame in frames.OrderBy((f) => f.Name))
                    {
                        System.Windows.Controls.MenuItem frameItem = new System.Windows.Controls.MenuItem();
                        if (selectedFrame != null)
                        {
                            if ((selectedFrame.DeviceType == frame.DeviceType) &&
                                (selectedFrame.FrameColor == frame.FrameColor))
                            {
                                frameItem.IsChecked = true;
                            }
                        }

                        Image frameImage = new Image();
                        frameImage.Source = frame.IconSource;
                        if (useViewboxForIcons == true)
                        {
                            Viewbox viewbox = new Viewbox();
                            viewbox.Child = frameImage;

                            frameItem.Icon = viewbox;
                        }
                        else
                        {
                            frameImage.Height = 25;
                            frameImage.Width = 25;
                            frameItem.Icon = frameImage;
                        }

                        if (Device.IsCastDeviceType(deviceType) == true)
                        {
                            frameItem.Header = Device.GetDeviceTypeName(deviceType) + " " + castDeviceRatioString + ": " + DeviceFrame.GetFrameColorName(frame.FrameColor);
                        }
                        else
                        {
                            frameItem.Header = Device.GetDeviceTypeName(deviceType) + ": " + DeviceFrame.GetFrameColorName(frame.FrameColor);
                        }

                        frameItem.Tag = new KeyValuePair<Device, DeviceFrame>(device, frame);

                        frameItem.Click += frameSelectionClickEventHandler;

                        contextOptions.Add(frameItem);
                    }
                }
            }

            return contextOptions;
        }

        /// <summary>
        /// ReflectorConfigSettings.DisableAlwaysOnTop takes precedence over the user's AlwaysOnTop
        /// preference.
        /// </summary>
        internal static bool GetAlwaysOnTop()
        {
            if (ReflectorConfigSettings.DisableAlwaysOnTop)
            {
                return false;
            }

            return ReflectorSettings.AlwaysOnTop;
        }

        internal static ContextMenu GetContextMenu() // This gets called by the settings button on the new header (main window) and right click for the older devices
        {
            // MainContextMenu is rebuilt through CreateMainContextMenu on each call before that
            // instance is returned.
            MainWindowInstance.CreateMainContextMenu();
            return MainWindowInstance.MainContextMenu;
        }

        /// <summary>
        /// Asks the native server for the default orientation of the device's client index; device
        /// must not be null.
        /// </summary>
        internal static RFServerWrapperDeviceOrientation GetDefaultDeviceOrientation(Device device)
        {
            return ServerWrapper.GetDefaultDeviceOrientation(device.ClientIndex);
        }

        /// <summary>
        /// Uses the broadcast name unless it is blank or UseSystemName is set, in which case the
        /// machine name is used.
        /// </summary>
        private static string GetDisplayName()
        {
            string displayName = ReflectorSettings.BroadcastName;

            if ((string.IsNullOrWhiteSpace(displayName) == true) || (ReflectorSettings.UseSystemName == true))
            {
                displayName = Environment.MachineName;
            }

            return displayName;
        }

        /// <summary>
        /// Builds a fresh audio menu: a voice-over volume slider, a separator, a None item, and one
        /// checkable item per audio input device, sorted by name. The caller's handlers are
        /// attached to the slider and to every item. Input items carry their RFWinAudioInputDevice
        /// in Tag, while None has no Tag.
        /// </summary>
        internal static ContextMenu GenerateHeaderAudioContextMenu(RoutedEventHandler audioMenuItemClickEventHandler, RoutedPropertyChangedEventHandler<double> voiceOverVolumeSliderValueChangedEventHandler)
        {
            ContextMenu headerAudioContextMenu = new ContextMenu();

            // Add the voice over volume slider
            BitmapImage bitmapImage = new BitmapImage(new Uri("pack://application:,,,/" + Assembly.GetExecutingAssembly().GetName().Name + ";component/Resources/Menu/volume-up.png", UriKind.RelativeOrAbsolute));
            Image volumeImage = new Image();
            volumeImage.Source = bitmapImage;
            volumeImage.Width = 20;
            volumeImage.Height = 20;

            // The slider runs from 0 to 100 while VoiceOverVolume is stored as a fraction: 0.35
            // shows as 35, and a NaN setting starts the slider at 50.
            Slider voiceOverVolumeSlider = new Slider();
            voiceOverVolumeSlider.Width = 150;
            voiceOverVolumeSlider.Maximum = 100;
            voiceOverVolumeSlider.Minimum = 0;
            if (!double.IsNaN(ReflectorSettings.VoiceOverVolume))
            {
                voiceOverVolumeSlider.Value = ReflectorSettings.VoiceOverVolume * 100;
            }
            else
            {
                voiceOverVolumeSlider.Value = 50;
            }
            voiceOverVolumeSlider.ValueChanged += voiceOverVolumeSliderValueChangedEventHandler;

            System.Windows.Controls.MenuItem voiceOverVolumeItem = new System.Windows.Controls.MenuItem();
            voiceOverVolumeItem.Icon = volumeImage;
            voiceOverVolumeItem.Header = voiceOverVolumeSlider;
            voiceOverVolumeItem.IsCheckable = false;
            // StaysOpenOnClick keeps the menu open when the slider item is clicked, so the volume
            // can be adjusted without the menu closing.
            voiceOverVolumeItem.StaysOpenOnClick = true;

            headerAudioContextMenu.Items.Add(voiceOverVolumeItem);

            headerAudioContextMenu.Items.Add(new Separator());

            // None - Set to none
            System.Windows.Controls.MenuItem noneMenuItem = new System.Windows.Controls.MenuItem();
            noneMenuItem.IsCheckable = true;
            noneMenuItem.Header = "None";
            noneMenuItem.Click += audioMenuItemClickEventHandler;
            headerAudioContextMenu.Items.Add(noneMenuItem);

            // Audio input devices
            List<RFWinAudioInputDevice> audioInputDevices = GetAudioInputDevices();
            // None is checked only when no input device reports IsSelected, which includes the
            // case of an empty device list.
            bool foundSelectedAudioInputDevice = false;
            if ((audioInputDevices != null) &&
                (audioInputDevices.Count > 0))
            {
                foreach (RFWinAudioInputDevice audioInputDevice in audioInputDevices)
                {
                    System.Windows.Controls.MenuItem audioInputDeviceItem = new System.Windows.Controls.MenuItem();

                    audioInputDeviceItem.IsCheckable = true;
                    audioInputDeviceItem.IsChecked = audioInputDevice.IsSelected;
                    audioInputDeviceItem.Header = audioInputDevice.Name;
                    audioInputDeviceItem.Tag = audioInputDevice;
                    audioInputDeviceItem.Click += audioMenuItemClickEventHandler;

                    headerAudioContextMenu.Items.Add(audioInputDeviceItem);

                    if (audioInputDevice.IsSelected == true)
                    {
                        foundSelectedAudioInputDevice = true;
                    }
                }
            }
            noneMenuItem.IsChecked = !foundSelectedAudioInputDevice;

            return headerAudioContextMenu;
        }

        /// <summary>
        /// Refreshes AudioInputDevices first, then returns its values as a new list sorted by Name.
        /// </summary>
        internal static List<RFWinAudioInputDevice> GetAudioInputDevices()
        {
            UpdateAudioInputDevices();

            return AudioInputDevices.Values.OrderBy(f => f.Name).ToList();
        }

        /// <summary>
        /// Returns null for an empty key or while ServerWrapper is missing; otherwise reads through
        /// ServerWrapper, with useSecure defaulting to true.
        /// </summary>
        internal static string GetKVStoreValue(string key, bool useSecure = true)
        {
            if (string.IsNullOrEmpty(key) == true)
            {
                return null;
            }

            if (ServerWrapper == null)
            {
                return null;
            }

            return ServerWrapper.GetValueFromSQKVStore(key, useSecure);
        }

        internal static List<Dictionary<string, int>> PreCacheStatus()
        {
            return MainWindowInstance.GetPreCacheStatus();
        }

        /// <summary>
        /// Refreshes WebcamDevices first, then returns its values as a new list sorted by Name.
        /// </summary>
        internal static List<RFWinWebcamDevice> GetWebcamDevices()
        {
            UpdateWebcamDevices();

            return WebcamDevices.Values.OrderBy(f => f.Name).ToList();
        }

        internal static void OpenAboutWindow()
        {
            MainWindowInstance.ShowAboutWindow();
        }

        internal static void PauseVideo(Device device)
        {
            MainWindowInstance.PauseVideoForDevice(device);
        }

        internal static void PlayVideo(Device device)
        {
            MainWindowInstance.PlayVideoForDevice(device);
        }

        /// <summary>
        /// Turns recording on or off for every open window that is mirroring and whose device is
        /// not already in the requested state; windows in other streaming states are skipped.
        /// </summary>
        private static void RecordAll(bool record)
        {
            if ((DeviceWindow.OpenDeviceWindows == null) ||
                (DeviceWindow.OpenDeviceWindows.Count < 1))
            {
                return;
            }

            foreach (DeviceWindow deviceWindow in DeviceWindow.OpenDeviceWindows.Values)
            {
                if (deviceWindow.Device.IsRecording != record)
                {
                    if (deviceWindow.StreamingState == RFServerWrapperCurrentlyStreaming.RFServerWrapperCurrentlyStreamingMirroring)
                    {
                        deviceWindow.SetRecording(record);

                        // Need to update stream state
                        if (deviceWindow.Device.IsWebcam == true)
                        {
                            // Matches by ClientIndex and stops at the first match, setting
                            // IsRecording on that ConnectedDevices entry as well.
                            foreach (Device device in MainWindowInstance.ConnectedDevices.Values)
                            {
                                if (device.ClientIndex == deviceWindow.Device.ClientIndex)
                                {
                                    device.IsRecording = record;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds NetworkInterfaces from the native list, sorted by name and keyed by Id. A null
        /// or empty native list sets NetworkInterfaces to null rather than to an empty map. When
        /// UseSpecificNetworkInterfaces is off, every interface is marked enabled; otherwise
        /// IsEnabled keeps whatever RFNetworkInterface set.
        /// </summary>
        internal static void RefreshNetworkInterfaces()
        {
            List<RFWinNetworkInterface> nativeInterfaces = ServerWrapper.GetNetworkInterfaces();
            if ((nativeInterfaces == null) || (nativeInterfaces.Count < 1))
            {
                NetworkInterfaces = null;
                return;
            }

            NetworkInterfaces = new Dictionary<string, RFNetworkInterface>();
            foreach (RFWinNetworkInterface nativeInterface in nativeInterfaces.OrderBy(f => f.Name))
            {
                RFNetworkInterface networkInterface = new RFNetworkInterface(nativeInterface);
                if (ReflectorSettings.UseSpecificNetworkInterfaces == false)
                {
                    networkInterface.IsEnabled = true;
                }

                NetworkInterfaces.Add(networkInterface.Id, networkInterface);
            }
        }

        /// <summary>
        /// Queues a refresh of the paired-remotes view at Background priority; nothing happens if
        /// the preferences window is not open when the queued action runs.
        /// </summary>
        internal static void RefreshPairedRemotes()
        {
            Application.Current.Dispatcher.BeginInvoke(

                            DispatcherPriority.Background,

                            new Action(() =>
                            {
                                if (MainWindowInstance.PreferencesWindowInstance != null)
                                {
                                    MainWindowInstance.PreferencesWindowInstance.RefreshPairedRemotes();
                                }
                            })
                        );
        }

        #region Ditto
        /// <summary>
        /// Portal base addresses; GetDittoAccountPortalURL picks one according to
        /// ReflectorConfigSettings.UseQAEndpoints.
        /// </summary>
        private const string DITTOPORTALURL = @"https://portal.receiver.example";
        private const string DITTOPORTALURLQA = @"https://portal-qa.receiver.example";

        /// <summary>
        /// True when the registry holds both an organization ID and a deployment code, and that
        /// code differs from the one stored as overriding in the key-value store. ClearPairingInfo
        /// stores the current code there, so after clearing, the same registry code no longer
        /// counts until the registry value changes.
        /// </summary>
        internal static bool CheckIfHasPreGeneratedDeploymentCodeInfo()
        {
            return string.IsNullOrWhiteSpace(ReflectorRegistrySettings.DittoOrganizationId) == false &&
                string.IsNullOrWhiteSpace(ReflectorRegistrySettings.DittoDeploymentCode) == false &&
                ReflectorRegistrySettings.DittoDeploymentCode != GetKVStoreValue("DittoOverridingPreGeneratedDeploymentCode");
        }

        /// <summary>
        /// True when the registry holds a pairing code that differs from the overriding code stored
        /// by ClearPairingInfo.
        /// </summary>
        internal static bool CheckIfHasPreGeneratedPairingCodeInfo()
        {
            return string.IsNullOrWhiteSpace(ReflectorRegistrySettings.DittoPairingCode) == false &&
                ReflectorRegistrySettings.DittoPairingCode != GetKVStoreValue("DittoOverridingPreGeneratedPairingCode");
        }

        /// <summary>
        /// True if either kind of pre-generated information is still in effect.
        /// </summary>
        internal static bool CheckIfHasPreGeneratedPairingInfo()
        {
            return CheckIfHasPreGeneratedDeploymentCodeInfo() || CheckIfHasPreGeneratedPairingCodeInfo();
        }

        /// <summary>
        /// Only requests the status from ServerWrapper; no result is returned here.
        /// </summary>
        internal static void CheckDittoReceiverStatus()
        {
            Logger.I(TAG, "[UX] [DT] Checking Ditto receiver status");
            ServerWrapper.RequestDittoStatus();
        }

        /// <summary>
        /// Stores the current registry codes as overridden before clearing the pairing, so the
        /// CheckIfHasPreGenerated methods stop reporting them.
        /// </summary>
        internal static void ClearPairingInfo()
        {
            Logger.I(TAG, "[UX] [DT] Clearing Ditto pairing information");
            SetOverridingPreGeneratedDeploymentCode(ReflectorRegistrySettings.DittoDeploymentCode);
            SetOverridingPreGeneratedPairingCode(ReflectorRegistrySettings.DittoPairingCode);
            ServerWrapper.ClearDittoPairing();
        }

        internal static string GetDittoAccountPortalURL()
        {
            return ReflectorConfigSettings.UseQAEndpoints ? DITTOPORTALURLQA : DITTOPORTALURL;
        }

        /// <summary>
        /// Returns only the host part of the portal address.
        /// </summary>
        internal static string GetDittoAccountPortalFriendlyURL()
        {
            return new Uri(GetDittoAccountPortalURL()).Host;
        }

        internal static bool OpenPortalURL()
        {
            return OpenDittoURL(GetDittoAccountPortalURL());
        }

        internal static bool OpenRoomLinkingURL(string pairingCode)
        {
            // A null code becomes an empty string, and the code is escaped for the query, so "AB
            // 12" becomes "AB%2012".
            return OpenDittoURL(GetDittoAccountPortalURL() + "/link?code=" + Uri.EscapeDataString(pairingCode ?? ""));
        }

        internal static bool OpenRoomPairingURL(string pairingCode)
        {
            return OpenDittoURL(GetDittoAccountPortalURL() + "/pair?code=" + Uri.EscapeDataString(pairingCode ?? ""));
        }

        /// <summary>
        /// Hands the address to the shell through Process.Start; any exception is logged and turned
        /// into false instead of being thrown.
        /// </summary>
        private static bool OpenDittoURL(string url)
        {
            try
            {
                Logger.I(TAG, "[UX] [DT] Opening " + url);
                System.Diagnostics.Process.Start(url);
                return true;
            }
            catch (Exception ex)
            {
                Logger.E(TAG, "[UX] [DT] Unable to open " + url + ". Exception: " + ex.Message);
                return false;
            }
        }

        internal static bool PairWithCode(string pairingCode, string pairingToken)
        {
            Logger.I(TAG, "[UX] [DT] [PAIR] Pairing with pre-generated code");
            return ServerWrapper.PairWithCodeAndToken(pairingCode, pairingToken);
        }

        internal static bool PairWithOrganizationDeploymentCode(string organizationId, string deploymentCode, string room, string deviceName)
        {
            Logger.I(TAG, "[UX] [DT] [PAIR] Pairing with organization deployment code");
            return ServerWrapper.PairWithOrganizationDeploymentCode(organizationId, deploymentCode, room, deviceName);
        }

        internal static bool RequestDittoGenerateRoomPairingCode()
        {
            Logger.I(TAG, "[UX] [DT] [PAIR] Requesting pairing code");
            return ServerWrapper.RequestDittoGeneratePairingCode();
        }

        internal static void SetOverridingPreGeneratedDeploymentCode(string deploymentCode)
        {
            SetValueInKVStore("DittoOverridingPreGeneratedDeploymentCode", deploymentCode);
        }

        internal static void SetOverridingPreGeneratedPairingCode(string dittoPairingCode)
        {
            SetValueInKVStore("DittoOverridingPreGeneratedPairingCode", dittoPairingCode);
        }

        /// <summary>
        /// Returns false when no Ditto main window exists; otherwise returns the window's own
        /// result.
        /// </summary>
        internal bool SetDittoMainWindowFullscreenMode(bool setFullscreen)
        {
            if (DittoMainWindowInstance == null)
            {
                return false;
            }

            return DittoMainWindowInstance.SetWindowFullscreenMode(setFullscreen);
        }

        /// <summary>
        /// Fetches the help text and help-desk contact details from ServerWrapper and shows them
        /// modally. The owner is set only if it is visible, and ShowDialog blocks until the window
        /// closes.
        /// </summary>
        internal static void ShowDittoHelp(Window owner)
        {
            Logger.I(TAG, "[UX] [DT] Showing Ditto help");
            DittoHelpWindow helpWindow = new DittoHelpWindow(ServerWrapper.GetDittoHelpText(), ServerWrapper.GetDittoHelpDeskEmail(), ServerWrapper.GetDittoHelpDeskPhone(), ServerWrapper.GetDittoHelpDeskURL());
            if (owner != null && owner.IsVisible)
            {
                helpWindow.Owner = owner;
            }
            helpWindow.ShowDialog();
        }

        /// <summary>
        /// The current signage content finished its loops, or could not be shown: play on from the current item
        /// the Ditto core handed over, or take a failed one down.
        /// </summary>
        internal static void SkipCurrentSignageContent(bool didFinish)
        {
            Logger.I(TAG, "[UX] [DT] [SIGNAGE] Skipping signage content " + (MainWindowInstance.DittoSignageId ?? "[null]") + (didFinish ? " (finished)" : " (failed)"));
            // A failed item also clears DittoSignagePath; a finished item keeps it.
            if (didFinish == false)
            {
                MainWindowInstance.DittoSignagePath = null;
            }

            // The refresh is queued on the main window's dispatcher, so this can be called from
            // another thread; it is skipped if no Ditto window exists when it runs.
            MainWindowInstance.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                if (MainWindowInstance.DittoMainWindowInstance != null)
                {
                    MainWindowInstance.DittoMainWindowInstance.RefreshSignageAsync();
                }
            }));
        }
        #endregion Ditto

        #region Renderer
        internal static void RendererDestroy(int clientIndex)
        {
            // Dispatcher.Invoke is synchronous: the caller waits until the UI thread has run
            // RendererDestroy for that index.
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                ServerWrapper.RendererDestroy(clientIndex);
            }));
        }

        /// <summary>
        /// Like RendererLock, RendererMirroringGetBackBufferDirty and
        /// RendererMirroringRequestRender, this is a no-op unless the classic renderer is in use;
        /// the index-based calls go to ServerWrapper unconditionally.
        /// </summary>
        internal static void RendererDumpDirectX()
        {
            if (App.UseClassicRenderer == false)
            {
                return;
            }

            ServerWrapper.RendererDumpDirectX();
        }

        internal static void RendererLock(RFWinClientConnection client)
        {
            if (App.UseClassicRenderer == false)
            {
                return;
            }

            ServerWrapper.RendererLock(client);
        }

        internal static void RendererMirroringForceRebuild(int clientIndex)
        {
            ServerWrapper.RendererMirroringForceRebuild(clientIndex);
        }

        /// <summary>
        /// Passes a zeroed pointer by ref for the wrapper to fill; if the wrapper does not set it,
        /// IntPtr.Zero is returned.
        /// </summary>
        internal static IntPtr RendererMirroringGetBackBuffer(int clientIndex)
        {
            IntPtr renderTarget = IntPtr.Zero;
            ServerWrapper.RendererMirroringGetBackBuffer(clientIndex, ref renderTarget);
            return renderTarget;
        }

        /// <summary>
        /// Always false under the new renderer, so callers never see a dirty back buffer there.
        /// </summary>
        internal static bool RendererMirroringGetBackBufferDirty(RFWinClientConnection client)
        {
            if (App.UseClassicRenderer == false)
            {
                return false;
            }

            return ServerWrapper.RendererMirroringGetBackBufferDirty(client);
        }

        internal static bool RendererMirroringRender(int clientIndex)
        {
            return ServerWrapper.RendererMirroringRender(clientIndex);
        }

        internal static void RendererMirroringRequestRender(RFWinClientConnection client)
        {
            if (App.UseClassicRenderer == false)
            {
                return;
            }

            ServerWrapper.RendererMirroringRequestRender(client);
        }

        internal static bool RendererMirroringSetAdapterPoint(int clientIndex, int xPoint, int yPoint)
        {
            return ServerWrapper.RendererMirroringSetAdapterPoint(clientIndex, xPoint, yPoint);
        }
        #endregion Renderer
        #endregion Static methods
    }
}
