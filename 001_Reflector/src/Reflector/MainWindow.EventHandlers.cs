/*
 * Handles the main window's clicks, menu items, close requests, system display, time and session
 * changes, and a set of dispatcher timers, and decides whether each newly connected client device
 * is shown, hidden, held for a user prompt or disconnected. A new connection goes through
 * AttemptToConnectDevice into CheckDeviceSavedStartupVisibility. That method uses the device's
 * remembered prompt result or the DevicesPromptedAndApproved table of (cell, ip, mac) id triples
 * before SetDeviceIsFullyConnected runs. Undecided devices wait in ConnectedDevicesWaitingOnPrompt
 * until CheckDeviceStartupVisibility resumes them. Most timers stop themselves on tick so their
 * work runs once per start, and UpdateRenderersTimer hands off to RefreshRenderersTimer for a
 * bounded number of refreshes. Shared flags such as IsReflectorClosing, AbsorbWebcamButtonClick
 * and InProcessOfManuallySettingValue coordinate handlers that otherwise run independently.
 */
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shell;
using Microsoft.Win32;
using Squirrels;
using SquirrelsWPFControls;
using SquirrelsWPFObjects;
using RFServerWrapper;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;

using Forms = System.Windows.Forms;

namespace Reflector
{
    //! Interaction logic for MainWindow.xaml
    public partial class MainWindow : Window, IRFServerWrapperCallback, ISQLicenseValidationCallback
    {
        #region Event Handlers

        /// <summary>
        /// Toggles recording for every connected device, or shows a message if none are connected.
        /// The button is disabled while the handler runs and re-enabled at the end on both
        /// branches.
        /// </summary>
        private void RecordButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindowInstance.RecordButton.IsEnabled = false;

            if (ConnectedDevices.Count > 0)
            {
                Logger.I(TAG, "[UX] User clicked Record mode button");
                // RecordAll receives the inverse of the current state. The label is then chosen
                // from IsRecording as it stands after the call, so if the call leaves IsRecording
                // unchanged, the label still matches the real state.
                RecordAll(!IsRecording);

                if (IsRecording)
                {
                    this.RecordButtonTextBlock.Text = "Stop";
                } else
                {
                    this.RecordButtonTextBlock.Text = "Record All";
                }
            } else
            {
                MessageWindow.ShowDialog("Cannot record when no devices are connected.", this);
            }

            MainWindowInstance.RecordButton.IsEnabled = true;
        }

        /// <summary>
        /// Clearing the reference lets the command-line timer skip this window in its activation
        /// pass, and lets a new progress window be created later.
        /// </summary>
        private void RecordingProgressWindowInstance_Closed(object sender, EventArgs e)
        {
            Logger.I(TAG, "Recording progress window closed");
            RecordingProgressWindowInstance = null;
        }

        private void ReflectorDirectorConnectedButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.I(TAG, "[UX] [MNWND] User clicked Reflector Director button");
            ReflectorDirectorConnectedButton.IsEnabled = false;
            // ShowPreferencesWindow runs first because SetSelectedTab is called on
            // PreferencesWindowInstance, which that call is expected to supply.
            ShowPreferencesWindow();
            PreferencesWindowInstance.SetSelectedTab(PreferencesWindow.PreferencesTabs.Director);
            ReflectorDirectorConnectedButton.IsEnabled = true;
        }

        private void ReflectorStudentConnectedButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.I(TAG, "[UX] [MNWND] User clicked Reflector Student button");
            ReflectorStudentConnectedButton.IsEnabled = false;
            // Same order as the Director button: show the preferences window, then switch it to
            // the Student tab.
            ShowPreferencesWindow();
            PreferencesWindowInstance.SetSelectedTab(PreferencesWindow.PreferencesTabs.Student);
            ReflectorStudentConnectedButton.IsEnabled = true;
        }

        /// <summary>
        /// When shutdown is already underway (IsReflectorClosing), the close is only logged. Any
        /// other close of the main window starts a full application close through CloseReflector.
        /// </summary>
        private void ReflectorMainWindow_Closed(object sender, EventArgs e)
        {
            if (IsReflectorClosing)
            {
                Logger.I(TAG, "[UX] Main window closed.");

            } else
            {
                Logger.I(TAG, "[UX] Main window closed.  Closing app.");
                CloseReflector();
            }
        }

        /// <summary>
        /// Confirmation is skipped once the app is closing, and is asked only when AllowToClose is
        /// false and devices are connected. Any dialog result other than true, including dismissing
        /// it, cancels the close, and HideMenu then does not run.
        /// </summary>
        private void ReflectorMainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (IsReflectorClosing)
            {
                return;
            }

            if (!AllowToClose && HasConnectedDevices)
            {
                var msgWindow = new MessageWindow(
                    "There are devices currently connected.  Are you sure you would like to quit Reflector 4?",
                    "Quit Reflector 4",
                    "Yes",
                    "Cancel");

                // The dialog is owned by the main window only while that window is visible. When
                // it is hidden the dialog is shown without an owner.
                if (IsVisible)
                {
                    msgWindow.Owner = this;
                }

                if (msgWindow.ShowDialog() != true)
                {
                    e.Cancel = true;
                    return;
                }
            }

            HideMenu();
        }

        /// <summary>
        /// Asks for confirmation, overwrites the stored license key, expires the trial and offers a
        /// restart. Answering anything but Yes to the first dialog leaves the license untouched.
        /// </summary>
        private void RemoveLicense_Click(object sender, RoutedEventArgs e)
        {
            Logger.I(TAG, "[UX] User clicked remove license menu item");

            var msgWindow = new MessageWindow(
                "Are you sure you would like to remove your license?  This may not remove the license for existing users of this machine, but it will prevent activations for any new users.",
                "",
                "Yes",
                "No");

            if (IsVisible)
            {
                msgWindow.Owner = this;
            }

            if (msgWindow.ShowDialog() != true)
            {
                return;
            }

            // The same key string is written to both program data and registry settings, so the
            // two stores agree before ExpireTrial runs.
            var licenseKey = "null";
            SquirrelsProgramData.StoreKey(licenseKey);
            ReflectorRegistrySettings.LicenseKey = licenseKey;

            ReflectorLicense.ExpireTrial();

            var restart_msgWindow = new MessageWindow(
                "Removing the license requires that the application restarts before changes take effect.  Would you like to restart now?",
                "",
                "Yes",
                "No");

            if (IsVisible)
            {
                restart_msgWindow.Owner = this;
            }

            // Restarting is optional: declining keeps the app running with the license already
            // removed from storage.
            if (restart_msgWindow.ShowDialog() == true)
            {
                RestartReflector();
            }

        }

        private void SettingsButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.I(TAG, "[UX] User clicked settings button");
            ShowSettingsButtonContextMenu();
        }

        /// <summary>
        /// Flips the visibility of the last selected device; it does nothing when no device has
        /// been selected yet.
        /// </summary>
        private void ShowHideCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Logger.I(TAG, "Show/Hide command executed");

            if (MainWindowInstance.PreviouslySelectedDevice == null)
            {
                return;
            }

            SetDeviceVisibility(PreviouslySelectedDevice, !PreviouslySelectedDevice.ClientIsVisible);
        }

        private void ShowUiOutputMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The exact type check means only a plain MenuItem is accepted; a subclass or any
            // other sender is ignored.
            if (sender == null || sender.GetType() != typeof(MenuItem))
            {
                return;
            }
            var senderMenuItem = (MenuItem)sender;

            // The menu item's Tag is expected to hold the connection id as a boxed int, which is
            // the key into OpenDeviceWindows.
            var connectionId = (int)senderMenuItem.Tag;

            // Returns quietly when there are no open device windows or none for this connection,
            // so the dictionary indexer below cannot throw for a missing key.
            if (DeviceWindow.OpenDeviceWindows == null || DeviceWindow.OpenDeviceWindows.Count < 1 || !DeviceWindow.OpenDeviceWindows.ContainsKey(connectionId))
            {
                return;
            }

            DeviceWindow.OpenDeviceWindows[connectionId].OutputUiSizes();
        }

        private void ShowPreferencesMenuItem_Click(object sender, RoutedEventArgs e)
        {
            Logger.I(TAG, "[UX] User clicked show preferences menu item");
            ShowPreferencesWindow();
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            Logger.I(TAG, "[UX] [Screen] Detected screen size/settings change.");

            // The old count is captured before CheckDisplaySizes overwrites NumberOfDisplays.
            // Going from 1 to 2 displays passes true to FixRenderers, while going from 2 to 1
            // passes false.
            int oldNumberOfDisplays = NumberOfDisplays;

            CheckDisplaySizes();
            DeviceWindow.GetScreens();

            if (App.UseClassicRenderer)
            {
                FixRenderers(true, (NumberOfDisplays > oldNumberOfDisplays));
            }
        }

        private static void SystemEvents_TimeChanged(object sender, EventArgs e)
        {
            Logger.I(TAG, "System event time changed.");
            // TimeZoneInfo caches time-zone data; clearing it makes later local-time conversions
            // read the current system settings.
            TimeZoneInfo.ClearCachedData();
        }

        private void TitleBarMoveGrid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // If dragging for resize, return
            if (ResizeLastDirection != SquirrelsMouse.ResizeDirection.None && ResizeLastDirection != SquirrelsMouse.ResizeDirection.Unknown)
            {
                return;
            }

            // Execute window drag
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                SetDragMove();
            }
        }

        private void TitleBarMoveGrid_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Restores the normal cursor after a drag or resize on the title bar ends.
            SquirrelsMouse.ResetCursor(this);
        }

        /// <summary>
        /// Runs when the trial window closes. If startup was paused for the trial decision
        /// (IsWaitingForContinueTrial), it picks one of three paths: a valid stored key registers
        /// and finishes startup, an unexpired trial just finishes startup, and an expired trial
        /// closes the app.
        /// </summary>
        private void TrialWindowInstance_Closed(object sender, EventArgs e)
        {
            Logger.I(TAG, "[UX] [License] Trial window closed");
            // Cleared first so the command-line timer and the register path no longer treat the
            // trial window as open.
            TrialWindowInstance = null;

            if (IsReflectorClosing)
            {
                return;
            }

            if (IsWaitingForContinueTrial)
            {
                if (ReflectorLicense.CheckLicenseIsValid(ReflectorRegistrySettings.LicenseKey) == true)
                {
                    // Both flags are reset before ValidateBL so validation of the newly valid key
                    // starts from an unvalidated state.
                    ReflectorRegistrySettings.PhonedHome = false;
                    ReflectorRegistrySettings.BLWasValidated = false;

                    var license = new ReflectorLicense();
                    license.ValidateBL(ReflectorRegistrySettings.LicenseKey, this);

                    Logger.I(TAG, "[UX] [License] Reflector 4 registered");

                    SquirrelsProgramData.StoreKey(ReflectorRegistrySettings.LicenseKey);
                    // The registration date is stored as text produced by SquirrelsConversion from
                    // the current local time.
                    SetValueInKVStore("RegistrationDate", SquirrelsConversion.ConvertDateTimeToString(DateTime.Now), true, false);

                    // The context menu is rebuilt and SetPRD is applied before FinalizeStartup, so
                    // startup completes with the registered state in place.
                    CreateMainContextMenu();
                    ServerWrapper.SetPRD();
                    FinalizeStartup();
                } else if (!ReflectorLicense.IsTrialExpired)
                {
                    Logger.I(TAG, "[UX] [License] Still in trial period. Continue using Reflector 4");
                    FinalizeStartup();
                } else
                {
                    Logger.I(TAG, "[UX] [License] Trial expired. Close Reflector 4.");
                    CloseReflector();
                }

                // The flag is cleared after any of the three paths, so a later close of a trial
                // window does not rerun this decision.
                IsWaitingForContinueTrial = false;
            }
        }

        private void UserSession_Changed(object sender, RoutedEventArgs e)
        {
            Logger.I(TAG, "Another user signon detected.  Closing Reflector to avoid broadcast conflicts");
            // Any session change closes the whole app rather than trying to keep running alongside
            // another session.
            CloseReflector();
        }

        private void VoiceOverVolumeSlider_ValueChanged(object sender, EventArgs e)
        {
            // Only do stuff if the app has completely loaded and we were not doing manual settings
            if (!IsLoaded || InProcessOfManuallySettingValue)
            {
                return;
            }

            if (sender == null || sender.GetType() != typeof(Slider))
            {
                return;
            }

            Logger.I(TAG, "[UX] User changed value on volume slider");

            var changedSlider = (Slider)sender;
            // The guard flag is set while the value is applied and saved; the check above ignores
            // change events raised during that time and those raised before the window has loaded.
            InProcessOfManuallySettingValue = true;

            // Normalises the slider to a fraction of its range. A value of 40 with a Maximum of
            // 100 gives 0.4, which is applied to playback, stored in settings and saved.
            var currentVolume = changedSlider.Value / changedSlider.Maximum;
            SetVoiceOverVolume(currentVolume);
            ReflectorSettings.VoiceOverVolume = currentVolume;

            ReflectorSettings.SaveSettings();

            InProcessOfManuallySettingValue = false;
        }

        /// <summary>
        /// Toggles the webcam on or off. If the selection button was just used, this click is
        /// consumed once: the flag is reset and nothing is toggled.
        /// </summary>
        private void WebcamButton_Click(object sender, RoutedEventArgs e)
        {
            if (AbsorbWebcamButtonClick)
            {
                AbsorbWebcamButtonClick = false;
                return;
            }

            Logger.I(TAG, "[UX] User clicked webcam button");

            WebcamButton.IsEnabled = false;
            SetIsWebcamOn(!IsWebcamOn);
            WebcamButton.IsEnabled = true;
        }

        private void WebcamSelectionButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.I(TAG, "[UX] User clicked webcam selection button");

            // Set so that the next WebcamButton_Click is swallowed instead of toggling the webcam.
            AbsorbWebcamButtonClick = true;

            WebcamSelectionButton.IsEnabled = false;
            ShowWebcamButtonContextMenu();
            WebcamSelectionButton.IsEnabled = true;
        }

        private void WebcamMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (sender != null && sender.GetType() == typeof(MenuItem))
            {
                var senderMenuItem = (MenuItem)sender;

                // A null Tag means no specific webcam, passed on as null; otherwise the Tag is
                // cast to the webcam device it was built with.
                if (senderMenuItem.Tag == null)
                {
                    SetSelectedWebcamSource(null);
                } else
                {
                    SetSelectedWebcamSource((RFWinWebcamDevice)senderMenuItem.Tag);
                }
            }
        }

        #endregion Event Handlers


        #region Event Handlers - Timers

        /// <summary>
        /// Polls the primary screen's working area and, only when it differs from the cached value,
        /// queues a display refresh at Background priority. CheckDisplaySizes updates the cached
        /// area, so later ticks stop queueing until the area changes again.
        /// </summary>
        private void CheckDisplaySizesTimer_Tick(object sender, EventArgs e)
        {
            if (PrimaryScreenWorkingArea != Forms.Screen.PrimaryScreen.WorkingArea)
            {
                Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(delegate
                {
                    CheckDisplaySizes();
                    DeviceWindow.GetScreens();
                }));
            }
        }

        /// <summary>
        /// Polls for arguments handed over by another instance of the app. When some arrive, it
        /// handles an optional REGISTER key, brings an open window to the front or shows the main
        /// menu, and then restarts itself.
        /// </summary>
        private void CheckPassedCommandLineArgsTimer_Tick(object sender, EventArgs e)
        {
            var passedCommandLineArgs = SquirrelsSettings.RetrievePassedCommandLineArgs();

            if (passedCommandLineArgs == null || passedCommandLineArgs.Length == 0)
            {
                return;
            }

            // The timer is stopped while the arguments are handled so further ticks cannot
            // re-enter this method; it is restarted at the end through the dispatcher.
            CheckPassedCommandLineArgsTimer.Stop();

            Logger.I(TAG, "[UX] [CMD] Found input from another instance");
            CmdlnArgs = SquirrelsWindowsEnvironment.ParseCommandlineArguments(passedCommandLineArgs, "?");
            Logger.V(TAG, "[UX] [CMD] Input from another instance processed");

            if (CmdlnArgs != null && CmdlnArgs.Count > 0)
            {
                //Check if the register command exists
                if (CmdlnArgs.ContainsKey("REGISTER"))
                {
                    var registerCommandKey = CmdlnArgs["REGISTER"];
                    Logger.I(TAG, "Key provided via URI");
                    // The supplied key is normalised by FormatLicense before validation. It
                    // replaces the stored key only when it is non-empty and valid.
                    registerCommandKey = ReflectorLicense.FormatLicense(registerCommandKey);

                    //Check if license is formatted correctly and is valid
                    if (!String.IsNullOrEmpty(registerCommandKey) && ReflectorLicense.CheckLicenseIsValid(registerCommandKey) == true)
                    {
                        //Replace license key in registry and program data
                        ReflectorRegistrySettings.LicenseKey = registerCommandKey;
                        SquirrelsProgramData.StoreKey(registerCommandKey);
                    }

                    // This checks the stored key, not the supplied one. A valid key already on
                    // record also triggers validation, SetPRD, closing of the trial window and a
                    // menu rebuild, even if the supplied key was rejected.
                    if (ReflectorLicense.CheckLicenseIsValid(ReflectorRegistrySettings.LicenseKey) == true)
                    {
                        ReflectorLicense license = new ReflectorLicense();
                        license.ValidateBL(ReflectorRegistrySettings.LicenseKey, this);
                        ServerWrapper.SetPRD();
                        if (TrialWindowInstance != null)
                        {
                            TrialWindowInstance.Close();
                        }

                        CreateMainContextMenu();
                    }
                }
            }

            // When the main window is hidden, each open secondary window is activated in turn, and
            // any one of them, or full-screen mode, stops the main menu from being shown. For
            // example, with only Preferences open, Preferences is activated and ShowMenu is not
            // called.
            if (!IsVisible)
            {
                var showMainWindow = true;

                if (IsFullScreen)
                {
                    showMainWindow = false;
                }

                if (AboutWindowInstance != null)
                {
                    AboutWindowInstance.Activate();
                    showMainWindow = false;

                    Logger.V(TAG, "[UX] [CMD] About window shown");
                }

                if (DevicePromptWindowInstance != null)
                {
                    DevicePromptWindowInstance.Activate();
                    showMainWindow = false;

                    Logger.V(TAG, "[UX] [CMD] Device Prompt window shown");
                }

                if (OnscreenCodeWindowInstance != null)
                {
                    OnscreenCodeWindowInstance.Activate();
                    showMainWindow = false;

                    Logger.V(TAG, "[UX] [CMD] Onscreen code window shown");
                }

                if (PreferencesWindowInstance != null)
                {
                    PreferencesWindowInstance.Activate();
                    showMainWindow = false;

                    Logger.V(TAG, "[UX] [CMD] Preferences window shown");
                }

                if (QuickConnectWindowInstance != null)
                {
                    QuickConnectWindowInstance.Activate();
                    showMainWindow = false;

                    Logger.V(TAG, "[UX] [CMD] Quick Connect window shown");
                }

                if (RecordingProgressWindowInstance != null)
                {
                    RecordingProgressWindowInstance.Activate();
                    showMainWindow = false;
                }

                if (RemotePairingWindowInstance != null)
                {
                    RemotePairingWindowInstance.Activate();
                    showMainWindow = false;

                    Logger.V(TAG, "[UX] [CMD] Remote pairing window shown");
                }

                if (TrialWindowInstance != null)
                {
                    TrialWindowInstance.Activate();
                    showMainWindow = false;

                    Logger.V(TAG, "[UX] [CMD] Trial window shown");
                }

                if (DeviceWindow.OpenDeviceWindows != null && DeviceWindow.OpenDeviceWindows.Count > 0)
                {
                    // Only the first device window whose device is visible is activated; the loop
                    // stops after it.
                    foreach (var deviceWindow in DeviceWindow.OpenDeviceWindows.Values)
                    {
                        if (deviceWindow.Device.ClientIsVisible)
                        {
                            deviceWindow.Activate();
                            showMainWindow = false;

                            Logger.V(TAG, "[UX] [CMD] Device window shown");

                            break;
                        }
                    }
                }

                if (showMainWindow)
                {
                    ShowMenu();
                    Logger.V(TAG, "[UX] [CMD] Window shown");
                }
            }

            // Start timer again when window priority is back to normal, so main window will be activated if/before timer fires again
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(delegate {
                CheckPassedCommandLineArgsTimer.Start();
            }));
        }

        /// <summary>
        /// Watchdog for shutdown: if this fires, closing has taken too long, so the timer stops
        /// itself and forces the app down.
        /// </summary>
        private void CloseHangTimer_Tick(object sender, EventArgs e)
        {
            CloseHangTimer.Stop();
            Logger.E(TAG, "[UX] [CLOSE] There was a hang while closing.  The timer has fired to fix the issue and stop the app");
            ForceAppShutdown();
        }

        private void DebugTimer_Tick(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Each tick refreshes once and re-arms the timer while RefreshRenderersCount is below the
        /// limit. UpdateRenderersTimer_Tick resets the count to 0, so one update leads to limit + 1
        /// refreshes; with a limit of 3, that means 4.
        /// </summary>
        private void RefreshRenderersTimer_Tick(object sender, EventArgs e)
        {
            RefreshRenderersTimer.Stop();
            RefreshRenderers();

            if (RefreshRenderersCount < REFRESHRENDERERSMAXATTEMPTS)
            {
                RefreshRenderersCount++;
                RefreshRenderersTimer.Start();
            }
        }

        private void RestartBroadcastTimer_Tick(object sender, EventArgs e)
        {
            // One-shot: the timer is stopped before the broadcast restart so it runs once per
            // start.
            RestartBroadcastTimer.Stop();
            ServerWrapper.RestartBroadcast();
        }

        private void UpdateDeviceWindowLayoutTimer_Tick(object sender, EventArgs e)
        {
            UpdateDeviceWindowLayoutTimer.Stop();

            // The force flag is read and cleared before the layout starts, so a request made while
            // the layout runs sets it again for the next tick instead of being lost.
            var forceArrange = UpdateDeviceWindowLayoutForceArrange;
            UpdateDeviceWindowLayoutForceArrange = false;

            var updateDeviceWindowLayoutAsyncDelegate = new UpdateDeviceWindowLayoutAsyncDelegate(UpdateDeviceWindowLayoutDoLayout);
            // The layout runs asynchronously through the delegate's BeginInvoke. The delegate
            // itself is passed as the state object, giving AsyncDelegateDidCallback access to the
            // instance that started the call.
            updateDeviceWindowLayoutAsyncDelegate.BeginInvoke(forceArrange, new AsyncCallback(AsyncDelegateDidCallback), updateDeviceWindowLayoutAsyncDelegate);
        }

        private void UpdateRenderersTimer_Tick(object sender, EventArgs e)
        {
            // With the classic renderer off, this returns without stopping the timer, so it keeps
            // ticking and doing nothing.
            if (!App.UseClassicRenderer)
            {
                return;
            }

            UpdateRenderersTimer.Stop();
            UpdateRenderers();
            // Resetting the counter before starting RefreshRenderersTimer gives the refresh chain
            // its full number of attempts after every update.
            RefreshRenderersCount = 0;

            RefreshRenderersTimer.Start();
        }

        #endregion Event Handlers - Timers


        #region Device management

        /// <summary>
        /// Records a device's approved prompt choice under its id triple so a later connection with
        /// a matching id can reuse the choice. Devices with no cell, ip or mac id are skipped
        /// because they could never be matched.
        /// </summary>
        private void AddPromptedAndApprovedDevice(Device device)
        {
            if (device == null)
            {
                return;
            }

            const int cCountNeededForMatch = 3;

            string cell;
            string ip;
            string mac;
            device.GetPossibleIds(out cell, out ip, out mac);

            if (String.IsNullOrWhiteSpace(cell) && String.IsNullOrWhiteSpace(ip) && String.IsNullOrWhiteSpace(mac))
            {
                return;
            }

            // Remove anything in this list that has become irrelevant
            RemovePromptedAndApprovedDevice(device);

            if (device.PromptResult != Device.PromptResults.ApprovedAndHidden && device.PromptResult != Device.PromptResults.ApprovedAndShown)
            {
                // Only let approved prompt results through
                return;
            }

            // The order cell, ip, mac matters: CheckDevicesPromptedAndApproved compares indexes 0,
            // 1 and 2 in that same order.
            var possibleIds = new string[cCountNeededForMatch] { cell, ip, mac};

            ReflectorSettings.LogRememberedDevicesWriteLine(" [APRVPRMT] Adding prompted and approved device " + device.ToString());

            DevicesPromptedAndApproved.Add(possibleIds, device.PromptResult);
        }

        /// <summary>
        /// Returns true only when a new connection becomes a fully connected device. It returns
        /// false when the app is closing, when the connection index is already known (the device
        /// info is refreshed instead), or when the saved-visibility check holds the device back or
        /// disconnects it.
        /// </summary>
        private bool AttemptToConnectDevice(RFWinClientConnection clientConnection)
        {
            // If app is quitting, don't try to connect!
            if (IsReflectorClosing)
            {
                return false;
            }

            Device device = null;

            // If device already has window, skip it.  This happens when the name is changed
            // in iOS, for example
            if (ConnectedDevices.ContainsKey(clientConnection.Index) || ConnectedDevicesWaitingOnPrompt.ContainsKey(clientConnection.Index))
            {
                UpdateDeviceWithClientInfo(clientConnection);
                return false;
            }

            // Set the client ID if we can
            clientConnection.UpdateClientId();
            clientConnection.UpdateClientDeviceType();

            device = new Device(clientConnection);
            GetRememberedDeviceData(device);
            if (clientConnection.DeviceType == RFWinClientDeviceType.RFWinClientDeviceLocalDisplay)
            {
                // Local displays always use stretch scaling, overriding any scaling loaded from
                // remembered data just above.
                device.Scaling = RFWinLayoutScaleMode.RFWinLayoutScaleModeStretch;
            }

            // If setting is to remember and devices and relatively few are unwanted, then some might be disconnected in this step
            if (!CheckDeviceSavedStartupVisibility(device))
            {
                // Don't display device or do anything if device is one that we've seen is unwanted
                return false;
            }

            SetDeviceIsFullyConnected(device);

            return true;
        }

        /// <summary>
        /// Resumes a device parked in ConnectedDevicesWaitingOnPrompt and ends by marking it
        /// connected and creating or updating its window. Connections not in the waiting list are
        /// ignored.
        /// </summary>
        private void CheckDeviceStartupVisibility(RFServerWrapper.RFWinClientConnection clientConnection)
        {
            if (!ConnectedDevicesWaitingOnPrompt.ContainsKey(clientConnection.Index))
            {
                return;
            }

            var device = ConnectedDevicesWaitingOnPrompt[clientConnection.Index];

            GetRememberedDeviceData(device);

            if (ReflectorSettings.OnConnection == RFServerWrapperDeviceStartupVisibility.RFServerWrapperDeviceStartupVisibilityPrompt)
            {
                // In prompt mode the check runs with promptedByCore set, so it opens no prompt
                // window itself; this method opens one when the device is still undecided and
                // stops there.
                if (CheckDeviceSavedStartupVisibility(device, true) == false)
                {
                    ShowPromptToApproveWindow(device);
                    return;
                }
            } else {
                // In other modes, the remembered prompt result maps to a startup visibility:
                // ApprovedAndShown becomes ConnectAndShow, ApprovedAndHidden becomes
                // ConnectAndHide, and any other result stays Prompt.
                var visibilityToSet = RFServerWrapperDeviceStartupVisibility.RFServerWrapperDeviceStartupVisibilityPrompt;

                if (device.PromptResult == Device.PromptResults.ApprovedAndShown)
                {
                    visibilityToSet = RFServerWrapperDeviceStartupVisibility.RFServerWrapperDeviceStartupVisibilityConnectAndShow;
                }

                if (device.PromptResult == Device.PromptResults.ApprovedAndHidden)
                {
                    visibilityToSet = RFServerWrapperDeviceStartupVisibility.RFServerWrapperDeviceStartupVisibilityConnectAndHide;
                }

                SetDeviceStartupVisibility(device, visibilityToSet, true);
            }

            SetDeviceIsFullyConnected(device);
            CreateOrUpdateDeviceWindow(device);
        }

        // Return true if device should be shown, or false if it shouldn't
        private bool CheckDeviceSavedStartupVisibility(Device device, bool promptedByCore = false)
        {
            // Always show the camera so we can record things
            if (device.DeviceCategory == Device.DeviceCategories.Webcam)
            {
                return true;
            }

            // Always show the local display
            if (device.DeviceCategory == Device.DeviceCategories.LocalDisplay)
            {
                return true;
            }

            if (ReflectorSettings.OnConnection == RFServerWrapperDeviceStartupVisibility.RFServerWrapperDeviceStartupVisibilityPrompt)
            {
                var returnValue = true;

                RFServerWrapperDeviceStartupVisibility? visibility = null;

                // There are some cases where the device may already have been prompted.  Check if that is the case first.
                if (device.IsPromptResultRemembered || CheckDevicesPromptedAndApproved(device, promptedByCore))
                {
                    Logger.I(TAG, "[UX] [APRVPRMT] Device " + device.Name + " has previous prompt to approve choice " + device.PromptResult);

                    switch (device.PromptResult)
                    {
                        case Device.PromptResults.Disconnected:
                            returnValue = false;
                            // A remembered Disconnected choice closes the connection at once and
                            // reports the device as not to be shown.
                            CloseConnection(device.ClientIndex, false, device, null);
                            break;

                        case Device.PromptResults.ApprovedAndHidden:
                            visibility = RFServerWrapperDeviceStartupVisibility.RFServerWrapperDeviceStartupVisibilityConnectAndHide;
                            break;

                        case Device.PromptResults.ApprovedAndShown:
                            visibility = RFServerWrapperDeviceStartupVisibility.RFServerWrapperDeviceStartupVisibilityConnectAndShow;
                            break;

                        default:
                            // Any other result, such as not yet prompted, keeps the device hidden
                            // and queues it once in the waiting list; the ContainsKey check
                            // prevents duplicate adds.
                            returnValue = false;
                            if (!ConnectedDevicesWaitingOnPrompt.ContainsKey(device.ClientIndex))
                            {
                                Logger.I(TAG, "[UX] [APRVPRMT] Adding device " + device.Name + " to list of waiting on prompt");
                                ConnectedDevicesWaitingOnPrompt.Add(device.ClientIndex, device);
                            }
                            break;
                    }

                    if (returnValue && DevicePromptWindowInstance != null)
                    {
                        // An approved device no longer needs its entry in an open prompt window,
                        // so that entry is removed.
                        DevicePromptWindowInstance.RemoveDevice(device.ClientIndex);
                    }
                } else
                {
                    Logger.I(TAG, "[UX] [APRVPRMT] Device " + (String.IsNullOrEmpty(device.Name) ? "[null]" : device.Name) + " doesn't have previous prompt to approve choice");
                    returnValue = false;
                    if (!ConnectedDevicesWaitingOnPrompt.ContainsKey(device.ClientIndex))
                    {
                        Logger.I(TAG, "[UX] [APRVPRMT] Adding device " + device.Name + " to list of waiting on prompt");
                        ConnectedDevicesWaitingOnPrompt.Add(device.ClientIndex, device);
                        // When promptedByCore is true, the caller is responsible for showing the
                        // prompt, so only the queueing happens here.
                        if (!promptedByCore)
                        {
                            ShowPromptToApproveWindow(device);
                        }
                    }
                }

                if (visibility != null)
                {
                    // Visibility is applied only for the two approved results; the other paths
                    // leave it unset.
                    SetDeviceStartupVisibility(device, visibility.Value, true);
                }

                return returnValue;
            }

            return true;
        }

        /// <summary>
        /// Looks for a stored approval that shares at least one non-empty id with the device. A
        /// match is used up: it is removed from the table whether or not it finally lets the device
        /// through.
        /// </summary>
        private bool CheckDevicesPromptedAndApproved(Device device, bool promptedByCore = false)
        {
            if (device == null)
            {
                return false;
            }

            if (DevicesPromptedAndApproved == null || DevicesPromptedAndApproved.Count == 0)
            {
                return false;
            }

            const int cCountNeededForMatch = 3;

            string cell;
            string ip;
            string mac;
            device.GetPossibleIds(out cell, out ip, out mac);

            if (String.IsNullOrWhiteSpace(cell) && String.IsNullOrWhiteSpace(ip) && String.IsNullOrWhiteSpace(mac))
            {
                // With no ids at all nothing can match, so unless promptedByCore is set, the user
                // is prompted straight away.
                if (!promptedByCore)
                {
                    Logger.I(TAG, "[UX] [REMDVCS] [APRVPRMT] Unable to get any ids about device.  Must prompt user to approve.");
                    ShowPromptToApproveWindow(device);
                }
                return false;
            }

            var foundRelatedMatch = false;
            string[] foundRelatedMatchingArray = null;
            Device.PromptResults foundRelatedMatchingPromptResult = Device.PromptResults.NotYetPrompted;
            string foundWeakMatchingId = null;
            var foundWeakMatchCell = false;
            var foundWeakMatchIp = false;
            var foundWeakMatchMac = false;
            foreach (KeyValuePair<string[], Device.PromptResults> kvp in DevicesPromptedAndApproved)
            {
                string[] possibleMatch = kvp.Key;
                Device.PromptResults possibleMatchPromptResult = kvp.Value;

                if (possibleMatch.Count() == cCountNeededForMatch)
                {
                    // The first entry sharing any one id wins and the loop stops. For a device
                    // with empty cell, ip X and mac Y, a stored entry [Z, X, Y] matches on both ip
                    // and mac.
                    if ((!String.IsNullOrEmpty(cell) && possibleMatch[0] == cell) || (!String.IsNullOrEmpty(ip) && possibleMatch[1] == ip) || (!String.IsNullOrEmpty(mac) && possibleMatch[2] == mac))
                    {
                        foundRelatedMatch = true;
                        foundRelatedMatchingArray = possibleMatch;
                        foundRelatedMatchingPromptResult = possibleMatchPromptResult;

                        if (!String.IsNullOrEmpty(cell) && possibleMatch[0] == cell)
                        {
                            foundWeakMatchCell = true;
                            foundWeakMatchingId = cell;
                        }

                        if (!String.IsNullOrEmpty(ip) && possibleMatch[1] == ip)
                        {
                            foundWeakMatchIp = true;
                            // The reported matching id prefers cell, then ip, then mac; in the
                            // example above it becomes X.
                            if (String.IsNullOrEmpty(foundWeakMatchingId))
                            {
                                foundWeakMatchingId = ip;
                            }
                        }

                        if (!String.IsNullOrEmpty(mac) && possibleMatch[2] == mac)
                        {
                            foundWeakMatchMac = true;
                            if (String.IsNullOrEmpty(foundWeakMatchingId))
                            {
                                foundWeakMatchingId = mac;
                            }
                        }

                        break;
                    }
                }
            }

            Logger.I(TAG, "[UX] [REMDVCS] [APRVPRMT] Results from check for current session device: " + promptedByCore + ", " + foundRelatedMatch + ", " + foundWeakMatchCell + ", " + foundWeakMatchIp + ", " + foundWeakMatchMac);

            // Ids are compared using IsNullOrEmpty, but this final check uses IsNullOrWhiteSpace,
            // so a match made only on a whitespace id is rejected here.
            if (!foundRelatedMatch || foundRelatedMatchingArray == null || String.IsNullOrWhiteSpace(foundWeakMatchingId))
            {
                return false;
            }

            // Found a match that hasn't expired and is valid
            DevicesPromptedAndApproved.Remove(foundRelatedMatchingArray);

            // A stored NotYetPrompted result grants nothing; the entry has already been removed,
            // and the device falls back to prompting.
            if (foundRelatedMatchingPromptResult == Device.PromptResults.NotYetPrompted)
            {
                ReflectorSettings.LogRememberedDevicesWriteLine(" [APRVPRMT] Found prompted and approved device that was somehow not yet prompted: " + device.ToString());
                return false;
            }

            // Only let first time devices through if we can see they've connected successfully to another session.  If they are new and don't send Session, then we don't know if they connected
            if (!promptedByCore && !foundWeakMatchMac)
            {
                DateTime? lastDisconnectTime;
                GetDeviceLastDisconnectTime(device, out lastDisconnectTime);
                if (lastDisconnectTime.HasValue)
                {
                    // If we have a last connect time earlier than 5 seconds ago, assume no other session is hanging around in limbo - otherwise, let the
                    // remembered result through
                    var safeLastDisconnectTime = lastDisconnectTime.Value;
                    ReflectorSettings.LogRememberedDevicesWriteLine(" [APRVPRMT] Device last connected " + lastDisconnectTime.ToString());
                    // With a grace period of 5000 ms, a device last disconnected 8 seconds ago is
                    // disconnected and rejected, while one disconnected 3 seconds ago is accepted.
                    if (safeLastDisconnectTime.AddMilliseconds(DEVICERECONNECTGRACEPERIOD) < DateTime.Now)
                    {
                        ReflectorSettings.LogRememberedDevicesWriteLine(" [APRVPRMT] Found prompted and approved device, but it last disconnected too long ago: " + device.ToString());

                        Logger.I(TAG, "[UX] [REMDVCS] [APRVPRMT] Disconnecting device " + device.Name + " because it was last conected too long ago");
                        CloseConnection(device.ClientIndex, false);

                        return false;
                    }
                }
            }

            ReflectorSettings.LogRememberedDevicesWriteLine(" [APRVPRMT] Found prompted and approved device " + device.ToString());

            // The device takes over the stored approved result, which the caller then maps to a
            // startup visibility.
            device.PromptResult = foundRelatedMatchingPromptResult;

            return true;
        }

        private void CheckDisplaySizes()
        {
            // Fills the screen-bound, taskbar and display-count fields in one call;
            // SystemEvents_DisplaySettingsChanged reads NumberOfDisplays before and after it.
            SquirrelsWindowsEnvironment.CheckDisplaySizes(out MaxScreenTop, out MaxScreenBottom, out MaxScreenLeft, out MaxScreenRight, out PrimaryScreenTaskbarPosition, out PrimaryScreenTaskbarSize, out NumberOfDisplays);

            // Cached so CheckDisplaySizesTimer_Tick can detect later changes to the working area
            // by comparison.
            PrimaryScreenWorkingArea = Forms.Screen.PrimaryScreen.WorkingArea;
            // Caps the window at three quarters of the work area height; a 1040-pixel work area
            // gives a MaxHeight of 780.
            MaxHeight = System.Windows.SystemParameters.WorkArea.Height * 0.75;

            Logger.D(TAG, "[UX] [Screen] Screen size:");
            Logger.D(TAG, "[UX] [Screen]   max screen top          = " + MaxScreenTop);
            Logger.D(TAG, "[UX] [Screen]   max screen bottom       = " + MaxScreenBottom);
            Logger.D(TAG, "[UX] [Screen]   max screen left         = " + MaxScreenLeft);
            Logger.D(TAG, "[UX] [Screen]   max screen right        = " + MaxScreenRight);
            Logger.D(TAG, "[UX] [Screen] Taskbar position:         " + PrimaryScreenTaskbarPosition);
            Logger.D(TAG, "[UX] [Screen] Taskbar size:             " + PrimaryScreenTaskbarSize);
            Logger.D(TAG, "[UX] [Screen] Number of displays:       " + NumberOfDisplays);
        }

        /// <summary>
        /// Returns true when a usable Ethernet or wireless interface is missing from the stored
        /// state map, or has changed to Up from any other status. On that path the stored snapshot
        /// is refreshed and the scan stops, so the same change is not reported twice. Returns false
        /// when no network is available or no snapshot exists.
        /// </summary>
        private bool CheckIfRestartBroadcastRequired()
        {
            var returnValue = false;

            if (NetworkInterface.GetIsNetworkAvailable() && BroadcastNetworkInterfaceStates != null)
            {
                var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                foreach (var networkInterface in networkInterfaces)
                {
                    if (CheckIfValidBroadcastInterface(networkInterface))
                    {
                        if (BroadcastNetworkInterfaceStates.ContainsKey(networkInterface.Id))
                        {
                            var previousOperationalStatus = BroadcastNetworkInterfaceStates[networkInterface.Id];

                            // An interface that was Up and still is, or one that is now down, does
                            // not require a restart.
                            if (networkInterface.OperationalStatus == OperationalStatus.Up && previousOperationalStatus != OperationalStatus.Up)
                            {
                                returnValue = true;
                                StoreStateOfBroadcastNetworkInterfaces();

                                break;
                            }

                        } else
                        {
                            Logger.V(TAG, "[UX] [NETPROPS] Needs to restart broadcast");

                            // The interface to broadcast through has been added/activated.  Restart broadcast.
                            returnValue = true;
                            StoreStateOfBroadcastNetworkInterfaces();
                            break;
                        }
                    }
                }
            }

            Logger.V(TAG, "[UX] [NETPROPS] No need to restart broadcast");

            return returnValue;
        }

        // Check NetworkInterfaceType and that the interface's addresses can be read
        private bool CheckIfValidBroadcastInterface(NetworkInterface networkInterface)
        {
            // Only Ethernet and 802.11 wireless interfaces count as broadcast interfaces.
            if (networkInterface.NetworkInterfaceType != NetworkInterfaceType.Ethernet && networkInterface.NetworkInterfaceType != NetworkInterfaceType.Wireless80211)
            {
                return false;
            }

            // Filtering out the interfaces without an IP Address:
            // The value of GetAllNetworkInterfaces() will include interfaces that TCP/IP is no longer bound to. Reference: https://msdn.microsoft.com/en-CA/library/system.net.networkinformation.networkinterface
            try
            {
                // Each address's family is read only so that a failure to read the interface's
                // addresses happens inside the try; any exception marks the interface invalid.
                var networkInterfaceAddresses = networkInterface.GetIPProperties().UnicastAddresses;

                foreach (var networkInterfaceAddress in networkInterfaceAddresses)
                {
                    var addressFamily = networkInterfaceAddress.Address.AddressFamily;
                }

            } catch (Exception)
            {
                return false;
            }

            return true;
        }

        #endregion Device Management
    }
}
