/*
 * Runs the main window's helper work: restoring saved settings into device selections and network
 * interfaces, finishing startup, shutting down, creating and updating device windows, building the
 * settings menu, and refreshing status indicators, renderers and the sleep state. FinalizeStartup
 * creates ServerThread once and starts the server on it. CloseReflector later stops the server,
 * joins that thread and destroys the server, in that order. ServerWrapper, ConnectedDevices and
 * the static DeviceWindow.OpenDeviceWindows map, keyed by client index, are the state that most of
 * these methods share. Many UI steps are posted to the dispatcher at Background priority, so they
 * run after the work already queued.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using SquirrelsWPFControls;
using SquirrelsWPFObjects;

namespace Reflector {
	/// <summary>
	/// MainWindow contains all the main UI stuff such as the main window, the overlay,
	///     the connection indicators, notification window, etc.
	/// </summary>
	public partial class MainWindow : Window, RFServerWrapper.IRFServerWrapperCallback, Squirrels.ISQLicenseValidationCallback {

		#region Settings Management

		/// <summary>
		/// Check for saved settings and apply them / set the view accordingly
		/// </summary>
		private void CheckSavedSettings() {
			// Settings are read from storage only when the shared store has not been loaded yet,
			// so a second call reuses what is already in memory.
			if (!SquirrelsSettings.SettingsLoaded) {
				ReflectorSettings.LoadSettings();
			}
			// This flag stays true across every restore step below and is cleared only after the
			// last one.
			InProcessOfManuallySettingValue = true;

			// An Off level is not pushed, so the logger keeps whatever level it already has.
			if (ReflectorSettings.LoggingLevel != Squirrels.LogLevel.Off) {
				SetLoggingLevel(ReflectorSettings.LoggingLevel);
			}

			string lastRecordingInputDevice = ReflectorSettings.LastRecordingInputDevice;
			List<RFServerWrapper.RFWinAudioInputDevice> audioInputDevices = GetAudioInputDevices();
			// "[NULL]" is the saved marker for choosing no microphone: every device is deselected
			// and the selected source is cleared. Otherwise the first device whose Id matches,
			// ignoring case, is selected. If none matches, nothing changes.
			if (lastRecordingInputDevice == "[NULL]") {
				foreach (RFServerWrapper.RFWinAudioInputDevice audioInputDevice in audioInputDevices) {
					audioInputDevice.IsSelected = false;
				}
				SetSelectedAudioSource(null);
			} else {
				foreach (RFServerWrapper.RFWinAudioInputDevice audioInputDevice in audioInputDevices) {
					if (string.Equals(audioInputDevice.Id, lastRecordingInputDevice, StringComparison.OrdinalIgnoreCase)) {
						audioInputDevice.IsSelected = true;
						SetSelectedAudioSource(audioInputDevice);
						break;
					}
				}
			}

			string lastWebcamDevice = ReflectorSettings.LastWebcamDevice;
			List<RFServerWrapper.RFWinWebcamDevice> webcamDevices = GetWebcamDevices();
			// Same matching as for audio, except that the "[NULL]" branch only clears the
			// IsSelected flags and does not call SetSelectedWebcamSource.
			if (lastWebcamDevice == "[NULL]") {
				foreach (RFServerWrapper.RFWinWebcamDevice webcamDevice in webcamDevices) {
					webcamDevice.IsSelected = false;
				}
			} else {
				foreach (RFServerWrapper.RFWinWebcamDevice webcamDevice in webcamDevices) {
					if (string.Equals(webcamDevice.Id, lastWebcamDevice, StringComparison.OrdinalIgnoreCase)) {
						webcamDevice.IsSelected = true;
						SetSelectedWebcamSource(webcamDevice);
						break;
					}
				}
			}
			// The saved voice-over volume is applied on every call, whatever the device results
			// were.
			SetVoiceOverVolume(ReflectorSettings.VoiceOverVolume);

			// The enabled and preferred ids are re-saved from NetworkInterfaces. Example: A is
			// enabled and preferred, B is only enabled, C is neither; this saves activate [A, B]
			// and preferred [A]. An empty or null dictionary skips the save.
			if (ReflectorSettings.UseSpecificNetworkInterfaces && NetworkInterfaces != null && NetworkInterfaces.Count > 0) {
				List<string> networkInterfacesToActivate = new List<string>();
				List<string> networkInterfacesToBePreferred = new List<string>();
				foreach (RFNetworkInterface networkInterface in NetworkInterfaces.Values) {
					if (networkInterface.IsEnabled) {
						networkInterfacesToActivate.Add(networkInterface.Id);
					}
					if (networkInterface.IsPreferred) {
						networkInterfacesToBePreferred.Add(networkInterface.Id);
					}
				}
				SaveNetworkInterfaces(networkInterfacesToActivate, networkInterfacesToBePreferred);
			}


			InProcessOfManuallySettingValue = false;
		}

		private void CheckWebViewBrowserCompatibility() {
			SquirrelsWebBrowserUtility.WebViewBrowserVersions setting = ReflectorRegistrySettings.WebViewBrowserVersion;
			bool shouldStore = false;
			// Any stored version other than IE11 is overwritten with IE11; if IE11 is already
			// stored, nothing is written.
			if (setting != SquirrelsWebBrowserUtility.WebViewBrowserVersions.IE11) {
				shouldStore = true;
			}
			if (shouldStore) {
				ReflectorRegistrySettings.StoreWebViewBrowserVersion(SquirrelsWebBrowserUtility.WebViewBrowserVersions.IE11);
			}
		}

		/// <summary>
		/// Clear the device cache, this also prompts user to accept new devices.
		/// </summary>
		internal void ClearDeviceCache() {
			// Clear the settings and prompt the user to accept
			ReflectorSettings.ClearRememberedDevices();

			// Remembered devices are cleared even when nothing is connected. Connected devices are
			// then set back to NotYetPrompted with no remembered result, which is the state a
			// device has before any prompt.
			if (ConnectedDevices == null || ConnectedDevices.Count < 1) {
				return;
			}

			foreach (Device device in ConnectedDevices.Values) {
				device.PromptResult = Device.PromptResults.NotYetPrompted;
				device.IsPromptResultRemembered = false;
			}
		}

		#endregion Settings Management

		#region Reflector Closing

		/// <summary>
		/// Close Reflector 4 (clean things up)
		/// </summary>
		private void CloseReflector() {
			bool shouldClose;
			// The check and the set happen under IsReflectorClosingLock, so the teardown below
			// runs at most once. Any later caller, from any thread, gets shouldClose false and
			// returns at once.
			lock (IsReflectorClosingLock) {
				if (IsReflectorClosing) {
					shouldClose = false;
				} else {
					_IsReflectorClosing = true;
					shouldClose = true;
				}
			}
			if (!shouldClose) {
				return;
			}
			Squirrels.Logger.I(TAG, "[UX] [CLOSE] Closing Reflector 4");

			// Set before the Close call near the end of this method.
			AllowToClose = true;

			if (ServerWrapper != null) {
				ServerWrapper.SetIsClosing();
			}

			// False asks to re-enable sleep. RefreshSleepState does that only when no devices are
			// connected or waiting and no screen is being captured, so sleep can stay disabled
			// here until the connections below are closed.
			RefreshSleepState(false);

			//Restore taskbar
			SquirrelsWindowsEnvironment.ShowTaskbar(true);

			// Send priority with Invoke runs StartCloseHangTimer synchronously, ahead of other
			// queued dispatcher work, before the slower teardown begins.
			Dispatcher.Invoke(StartCloseHangTimer, System.Windows.Threading.DispatcherPriority.Send);

			if (OwnedWindows != null && OwnedWindows.Count > 0) {
				Squirrels.Logger.I(TAG, "[UX] [CLOSE] Closing owned windows (main window)");
				// Each owned window is closed inside its own try block, so an exception from one
				// window does not stop the rest from closing.
				foreach (Window window in OwnedWindows) {
					try {
						window.Close();
					} catch (Exception ex) {
						Squirrels.Logger.I(TAG, "[UX] [CLOSE] Unable to close child window " + window.GetType().ToString() + ". Exception: " + ex.Message);
					} finally {
						Squirrels.Logger.I(TAG, "[UX] [CLOSE] Unable to close some child window.  Can't get info on it.");
					}
				}
			}
			if (QuickConnectWindowInstance != null) {
				QuickConnectWindowInstance.Close();
			}
			Squirrels.Logger.I(TAG, "[UX] [CLOSE] Unregistering user session change");
			if (UserSessionChangedHandlerRegistered) {
				SquirrelsWindowsSystemFunctions.UnregisterSessionChangeHandler(this);
			}

			Squirrels.Logger.I(TAG, "[UX] [CLOSE] Stopping display checking timer");
			if (CheckDisplaySizesTimer != null) {
				CheckDisplaySizesTimer.Stop();
			}

			// Teardown order: close connections and pause one second, call NativeStop, join the
			// server thread, then call NativeDestroy. Destroy runs only after the join has
			// finished or timed out.
			if (HasConnectedDevices) {
				Squirrels.Logger.I(TAG, "[UX] [CLOSE] Connections still active.  Closing connections");
				CloseAllConnections();
				Squirrels.Logger.I(TAG, "[UX] [CLOSE] Connections closed");
				System.Threading.Thread.Sleep(1000); // Wait a sec for stuff to clean up
			}

			if (ServerWrapper != null) {
				Squirrels.Logger.I(TAG, "[UX] [CLOSE] Stopping server");
				ServerWrapper.NativeStop();
				Squirrels.Logger.I(TAG, "[UX] [CLOSE] Server stopped");
			}

			if (ServerThread != null) {
				Squirrels.Logger.I(TAG, "[UX] [CLOSE] Joining server thread");
				bool didJoin;
				try {
					// The join waits at most DEVICERECONNECTGRACEPERIOD. A timeout and an
					// exception both count as not joined, and the thread reference is dropped in
					// either case.
					didJoin = ServerThread.Join(DEVICERECONNECTGRACEPERIOD);
				} catch (Exception) {
					didJoin = false;
				}
				if (didJoin) {
					Squirrels.Logger.I(TAG, "[UX] [CLOSE] Server thread joined");
				} else {
					Squirrels.Logger.E(TAG, "[UX] [CLOSE] Failed to join server thread");
				}
				ServerThread = null;
			}

			if (ServerWrapper != null) {
				try {
					Squirrels.Logger.I(TAG, "[UX] [CLOSE] Destroying server");
					ServerWrapper.NativeDestroy();
					Squirrels.Logger.I(TAG, "[UX] [CLOSE] Server destroyed");
				} catch (Exception ex) {
					Squirrels.Logger.I(TAG, "[UX] [CLOSE] Unable to destroy server.  Exception: " + ex.ToString());
				}
			}
			// Exceptions from Close are swallowed so that ForceAppShutdown is always reached.
			try {
				Close();
			} catch (Exception) {
			}

			ForceAppShutdown();
		}

		private void CloseRemotePairingWindow() {
			// Setting the reference to null makes a repeated call a no-op.
			if (RemotePairingWindowInstance != null) {
				RemotePairingWindowInstance.Close();
				RemotePairingWindowInstance = null;
			}
		}

		#endregion Reflector Closing

		#region Device Windows

		/// <summary>
		/// Create the window for a device that is mirroring or streaming video,
		///     or update the window that is already open for it.
		/// </summary>
		/// <param name="device">Device</param>
		private void CreateOrUpdateDeviceWindow(Device device) {
			// Only devices that are mirroring or streaming video get a window, and local-display
			// clients never get one.
			bool isShowingContent = device.DeviceState == Device.DeviceStates.Mirroring || device.DeviceState == Device.DeviceStates.StreamingVideo;
			if (!isShowingContent || device.ClientConnectionDeviceType == RFServerWrapper.RFWinClientDeviceType.RFWinClientDeviceLocalDisplay) {
				return;
			}

			DeviceWindow deviceWindow;
			// A missing entry for ClientIndex means no window exists yet. The Closed handler is
			// attached before any early return, so even a window that is never shown is wired up.
			if (DeviceWindow.OpenDeviceWindows == null || !DeviceWindow.OpenDeviceWindows.ContainsKey(device.ClientIndex)) {
				deviceWindow = new DeviceWindow(device);
				deviceWindow.Closed += DeviceWindow_Closed;
				// When the approval was to hide, or the connection setting is connect-and-hide,
				// the window is built but not shown. The device is marked not visible, and the
				// method returns before the fullscreen step.
				if (device.PromptResult == Device.PromptResults.ApprovedAndHidden || ReflectorSettings.OnConnection == RFServerWrapper.RFServerWrapperDeviceStartupVisibility.RFServerWrapperDeviceStartupVisibilityConnectAndHide) {
					SetDeviceVisibility(deviceWindow.Device, false);
					return;
				}
				// When the window must wait for a pixel buffer and none has arrived yet, it stays
				// unshown. A later call takes the existing-window branch and shows it there once a
				// buffer exists.
				if (device.WindowShouldWaitForPixelBuffer) {
					if (device.ClientHasMirroringPixelBuffer || device.ClientHasVideoPixelBuffer) {
						deviceWindow.Show();
						deviceWindow.FadeIn();
					}
				} else {
					deviceWindow.Show();
					// With the classic renderer, a render is requested explicitly for whichever
					// mode the device is in.
					if (App.UseClassicRenderer) {
						if (device.DeviceState == Device.DeviceStates.Mirroring) {
							RendererMirroringRequestRender(device.Client);
						} else {
							RendererVideoRequestRender(device.Client);
						}
					}
					deviceWindow.FadeIn();
				}
			} else {
				deviceWindow = DeviceWindow.OpenDeviceWindows[device.ClientIndex];
				// Orientation is pushed only when it differs from the one the window already
				// shows.
				if (deviceWindow.SelectedOrientation != device.ClientOrientation) {
					deviceWindow.SetOrientation(device.ClientOrientation, null);
				}

				// A window that was created but never loaded is shown here, once it is visible and
				// has a buffer. Otherwise, with the classic renderer, a fresh render is requested.
				if (!deviceWindow.IsLoaded && device.WindowShouldWaitForPixelBuffer && device.ClientIsVisible) {
					if (device.ClientHasMirroringPixelBuffer || device.ClientHasVideoPixelBuffer) {
						deviceWindow.Show();
						deviceWindow.FadeIn();
					}
				} else if (App.UseClassicRenderer) {
					if (device.DeviceState == Device.DeviceStates.Mirroring) {
						RendererMirroringRequestRender(device.Client);
					} else {
						RendererVideoRequestRender(device.Client);
					}
				}

				// Keep the shown frame in sync with the device's frame
				if (deviceWindow.IsFrameShown && device.Frame != null) {
					// The frame is reset only when it actually changed, so repeated updates do not
					// reapply the same frame.
					if (deviceWindow.SelectedDeviceFrame == null || !deviceWindow.SelectedDeviceFrame.Equals(device.Frame)) {
						deviceWindow.SetSelectedDeviceFrame(device.Frame, true);
					}
				}

				// Hide the frame for frameless content and bring it back afterwards
				if (device.SwitchForFrameLessContent.HasValue) {
					// SwitchForFrameLessContent is a one-shot value. True remembers whether the
					// frame was shown and hides it. False restores the frame only if it had been
					// shown. It is then reset to null, so each switch is acted on once.
					if (device.SwitchForFrameLessContent == true) {
						deviceWindow.WasFrameShownBefore = deviceWindow.IsFrameShown;
						if (deviceWindow.IsFrameShown) {
							deviceWindow.ShowFrame(false, true);
						}
					} else if (deviceWindow.WasFrameShownBefore == true) {
						deviceWindow.WasFrameShownBefore = null;
						deviceWindow.ShowFrame(true, true);
					}
					device.SwitchForFrameLessContent = null;
				}
				// Bounds are recalculated on every update of an existing window, whatever changed.
				deviceWindow.SetBounds();
			}

			// Fullscreen is reapplied at Background priority, after the show and fade work already
			// queued on the dispatcher.
			if (ReflectorSettings.DisplayFullscreen || IsFullScreen) {
				Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => {
					SetFullScreen(true);
				}));
			}
		}

		#endregion Device Windows

		#region Menus

		private void CreateMainContextMenu() {
			// The menu is rebuilt from scratch on each call, using the two styles from the
			// window's Resources.
			MainContextMenu = new ContextMenu();
			Style settingsMenuStyle = (Style) Resources["SettingsContextMenuStyle"];
			Style settingsMenuItemStyle = (Style) Resources["SettingsContextMenuItemStyle"];
			MainContextMenu.Style = settingsMenuStyle;

			// Debug-only items and their separator appear only when the config flag is set.
			if (ReflectorConfigSettings.ShowDebugMenuOptions) {
				Squirrels.Logger.I(TAG, "Showing debug menu options");
				MenuItem clearIgnoredAds = new MenuItem();
				clearIgnoredAds.Header = "Clear Ignored Ads";
				clearIgnoredAds.Click += ClearIgnoredAds_Click;
				clearIgnoredAds.Style = settingsMenuItemStyle;
				MainContextMenu.Items.Add(clearIgnoredAds);

				MenuItem clearPairedModerators = new MenuItem();
				clearPairedModerators.Header = "Clear Paired Moderators";
				clearPairedModerators.Click += ClearPairedModerators_Click;
				clearPairedModerators.Style = settingsMenuItemStyle;
				MainContextMenu.Items.Add(clearPairedModerators);

				MenuItem removeLicense = new MenuItem();
				removeLicense.Header = "Remove License";
				removeLicense.Click += RemoveLicense_Click;
				removeLicense.Style = settingsMenuItemStyle;
				MainContextMenu.Items.Add(removeLicense);

				MainContextMenu.Items.Add(new Separator());
			}

			MenuItem preferences = new MenuItem();
			preferences.Header = "Preferences...";
			preferences.Click += ShowPreferencesMenuItem_Click;
			preferences.Style = settingsMenuItemStyle;
			MainContextMenu.Items.Add(preferences);

			MenuItem checkForUpdates = new MenuItem();
			checkForUpdates.Header = "Check for updates...";
			checkForUpdates.Click += CheckForUpdatesMenuItem_Click;
			checkForUpdates.Style = settingsMenuItemStyle;
			MainContextMenu.Items.Add(checkForUpdates);

			MenuItem about = new MenuItem();
			about.Header = "About Reflector 4...";
			about.Click += AboutMenuItem_Click;
			about.Style = settingsMenuItemStyle;
			MainContextMenu.Items.Add(about);

			MenuItem help = new MenuItem();
			help.Header = "Help and Support";
			help.Click += HelpMenuItem_Click;
			help.Style = settingsMenuItemStyle;
			MainContextMenu.Items.Add(help);

			// Register is added only when the check returns false. A null result hides it, just as
			// true does.
			bool? licenseIsValid = ReflectorLicense.CheckLicenseIsValid(ReflectorRegistrySettings.LicenseKey);
			if (licenseIsValid == false) {
				MenuItem register = new MenuItem();
				register.Header = "Register";
				register.Click += EnterLicenseMenuItem_Click;
				register.Style = settingsMenuItemStyle;
				MainContextMenu.Items.Add(register);
			}

			MainContextMenu.Items.Add(new Separator());

			MenuItem exit = new MenuItem();
			exit.Header = "Quit Reflector 4";
			exit.Click += ExitMenuItem_Click;
			exit.Style = settingsMenuItemStyle;
			MainContextMenu.Items.Add(exit);

			// The menu is attached to SettingsButton and opens directly below it.
			SettingsButton.ContextMenu = MainContextMenu;
			SettingsButton.ContextMenu.PlacementTarget = SettingsButton;
			SettingsButton.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
		}
		#endregion Menus

		#region Device Control
		public void DenyRemotePairing(Int32 deviceId) {
			// The device id is passed to the server wrapper unchanged.
			ServerWrapper.DenyRemotePairing(deviceId);
		}
		#endregion


		private void DoDebugStuff() {
			if (DeviceWindow.OpenDeviceWindows != null && DeviceWindow.OpenDeviceWindows.Count > 0) {
				foreach (DeviceWindow deviceWindow in DeviceWindow.OpenDeviceWindows.Values) {
				}
			}
		}

		private void FinalizeStartup() {
			// Once ServerThread exists, this method does nothing. That makes a second call, such
			// as one after registering a key, harmless.
			if (ServerThread != null) {
				return; // already started (e.g. a key was registered while running)
			}
			// The import prompt appears only when migration is possible and the stored decline
			// flag does not parse as true; a missing or unparseable value counts as not declined.
			// Accepting migrates, reloads settings and notifies; declining stores "true" so the
			// prompt is not shown again.
			if (ServerWrapper.CanMigrateFromRF3()) {
				string declinedSettingsImportString = GetKVStoreValue("DeclinedRF2SettingsImport", true);
				bool didDecline = false;
				bool didDeclineVal;
				if (SquirrelsWPFExtendedFunctionality.TryParseBool(declinedSettingsImportString, out didDeclineVal)) {
					didDecline = didDeclineVal;
				}
				if (!didDecline) {
					// RF 2 file exists and we want to import settings, show message and migrate settings
					ImportSettingsMessageWindow = new SquirrelsWPFControls.MessageWindow("You previously used Reflector 2 on this computer. Do you want to import your previous settings?", "Import Settings", "Import", "Start Fresh");
					ImportSettingsMessageWindow.ShowDialog();
					if (ImportSettingsMessageWindow.DialogResult == true) {
						ServerWrapper.MigrateFromRF3();
						ReflectorSettings.LoadSettings();
						SettingsDidChange(false);
					} else {
						SetValueInKVStore("DeclinedRF2SettingsImport", "true", true, false);
					}
				}
			}
			// Runs whether or not a migration took place, before the server thread starts.
			SettingsDidChange(false);
			// The server runs on a background thread, so it does not keep the process alive by
			// itself.
			ServerThread = new System.Threading.Thread(StartupServerThread);
			ServerThread.IsBackground = true;
			ServerThread.Start();
			UpdateQuickConnectCode();

			// A DialogResult of false sets DontRemindProjectTo and saves settings, so this message
			// is skipped at later startups; any other result shows it again next time.
			if (!ReflectorSettings.DontRemindProjectTo && IsMiracastProjectToEnabled()) {
				// Windows' own Miracast receiver takes the connections meant for Reflector
				SquirrelsWPFControls.MessageWindow projectToMessageWindow = new SquirrelsWPFControls.MessageWindow("Windows' \"Project to this PC\" is turned on, so Miracast devices may connect to Windows instead of Reflector. You can turn it off in Windows Settings under System > Projecting to this PC.", "Project to this PC", "OK", "Don't Remind Me");
				projectToMessageWindow.ShowDialog();
				if (projectToMessageWindow.DialogResult == false) {
					ReflectorSettings.DontRemindProjectTo = true;
					ReflectorSettings.SaveSettings();
				}
			}

			// Taskbar presence is turned on only for a window without a ParentWindow, and only
			// after queued dispatcher work has run.
			Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => {
				if (ParentWindow == null) {
					ShowInTaskbar = true;
				}
			}));

			NetworkChange.NetworkAddressChanged += NetworkChange_NetworkAddressChanged;

			Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => {
				if (ReflectorSettings.ShowQuickConnectWindowOnStartup || ReflectorRegistrySettings.ShowQuickConnectAtStartup) {
					ShowQuickConnectWindow();
				}

				//Default to not showing the menu
				ShowMenu(!ReflectorRegistrySettings.OpenMenuAtStartup);
				if (ReflectorRegistrySettings.OpenMenuAtStartup) {
					// The tracker below runs with TrackSize false, so the saved entry holds only
					// the location. The current Width and Height are filled in before the position
					// is applied, and a null parse applies nothing.
					WindowPosition position = WindowPosition.ParseFromString(ServerWrapper.GetValueFromSQKVStore("MainWindowLastPosition", true), ',');
					if (position != null) {
						// Add window width and height info
						position.Width = Width;
						position.Height = Height;

						Squirrels.Logger.I(TAG, "[UX] [MNWND] Applying saved position: " + position.ToString());
						if (!position.ApplyPositionToWindow(this)) {
							Squirrels.Logger.E(TAG, "[UX] [MNWND] Unable to apply saved position.");
						}
					}
				}
				SquirrelsWPFWindowPositionTracker positionTracker = SquirrelsWPFWindowPositionTracker.BeginTrackingWindowPosition(this, SaveWindowPosition);
				positionTracker.TrackSize = false;

				if (ReflectorConfigSettings.EnableDecodedFrameLogging) {
					Squirrels.Logger.V(TAG, "[UX] Enabling decoded frame logging");
					ServerWrapper.SetEnableDecodedFrameLogging(true);
				}
			}));
		}

		public void FixRenderers(bool updateRendererContext, bool includeInitialDelay) {
			// This only does anything with the classic renderer and at least one open device
			// window. Updating the context starts UpdateRenderersTimer after 3 seconds, or after 1
			// second when no initial delay is wanted. Otherwise RefreshRenderersCount is reset and
			// RefreshRenderersTimer is started.
			if (!App.UseClassicRenderer) {
				return;
			}
			if (DeviceWindow.OpenDeviceWindows == null || DeviceWindow.OpenDeviceWindows.Count < 1) {
				return;
			}
			Squirrels.Logger.V(TAG, "Fixing renderers");
			if (updateRendererContext) {
				if (includeInitialDelay) {
					UpdateRenderersTimer.Interval = new TimeSpan(0, 0, 3); //3 seconds
				} else {
					UpdateRenderersTimer.Interval = new TimeSpan(0, 0, 1); //1 second
				}
				UpdateRenderersTimer.Start();
			} else {
				RefreshRenderersCount = 0;
				RefreshRenderersTimer.Start();
			}
		}
		private void ForceAppShutdown() {
			try {
				// Any exception from Shutdown is ignored, so the caller's teardown finishes either
				// way.
				Application.Current.Shutdown();
			} catch {
			}
		}

		/// <summary>
		/// Get last disconnected time, used to keep track of whether we
		///    try to rejoin a device automatically
		/// </summary>
		/// <param name="device">Device</param>
		/// <param name="lastDisconnectTime">Last Disconnect Time in UTC.</param>
		/// <returns>bool did find device</returns>
		private bool GetDeviceLastDisconnectTime(Device device, out DateTime? lastDisconnectTime) {
			// The hardware id is tried before the Bonjour id, and the first key found wins.
			// Example: if "H1" is absent and "B7" is present, B7's time is returned with true. If
			// both ids are blank, or neither is found, the result is false with a null time.
			lastDisconnectTime = null;
			string deviceHardwareId;
			string deviceBonjourId;
			device.GetPossibleIds(out deviceHardwareId, out deviceBonjourId);
			if (string.IsNullOrWhiteSpace(deviceHardwareId) && string.IsNullOrWhiteSpace(deviceBonjourId)) {
				return false;
			}

			string matchId = null;
			if (!string.IsNullOrWhiteSpace(deviceHardwareId)) {
				matchId = deviceHardwareId;
				if (DeviceLastConnectedTimes.ContainsKey(matchId)) {
					lastDisconnectTime = DeviceLastConnectedTimes[matchId];
					return true;
				}
			}

			if (!string.IsNullOrWhiteSpace(deviceBonjourId)) {
				matchId = deviceBonjourId;
				if (DeviceLastConnectedTimes.ContainsKey(matchId)) {
					lastDisconnectTime = DeviceLastConnectedTimes[matchId];
					return true;
				}
			}
			return false;
		}

		public string GetIPAddress() {
			string ip = "?";
			// Resolves the local host name and keeps the last IPv4 address in the list. If there
			// is none, it returns "?". Exceptions from Dns are not caught here.
			foreach (System.Net.IPAddress address in System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName()).AddressList) {
				if (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork) {
					ip = address.ToString();
				}
			}
			return ip;
		}

		private static string GetLocalDeviceID() {
			// A stored ID is preferred, then the environment's device ID, then "GENERATED-" plus a
			// new Guid. The result is stored on every call, so later runs reuse the same value.
			string deviceId = SquirrelsProgramData.GetStoredValueForKey("LocalDeviceID", true);
			if (string.IsNullOrWhiteSpace(deviceId)) {
				deviceId = SquirrelsWindowsEnvironment.GetDeviceId();
				Squirrels.Logger.V(TAG, "[UX] Retrieved local device ID: " + (string.IsNullOrWhiteSpace(deviceId) ? "[null]" : deviceId));
			} else {
				Squirrels.Logger.V(TAG, "[UX] Retrieved saved local device ID: " + (string.IsNullOrWhiteSpace(deviceId) ? "[null]" : deviceId));
			}
			if (string.IsNullOrWhiteSpace(deviceId)) {
				deviceId = "GENERATED-" + System.Guid.NewGuid().ToString();
				Squirrels.Logger.V(TAG, "[UX] Generated device ID: " + deviceId);
			}
			SquirrelsProgramData.StoreValueForKey("LocalDeviceID", deviceId, true);
			return deviceId;
		}

		private int ComparePreCacheStatus(Dictionary<string, int> lhs, Dictionary<string, int> rhs) {
			// Orders entries by their "id" value, ascending; ids 3, 1, 2 become 1, 2, 3. An entry
			// without an "id" key makes the lookup throw KeyNotFoundException.
			return lhs["id"].CompareTo(rhs["id"]);
		}

		/// <summary>
		/// GetPreCacheStatus - Get status of (app) pre-caching, sorted by id
		/// </summary>
		/// <returns>Pre-cache status.</returns>
		private List<Dictionary<string, int>> GetPreCacheStatus() {
			List<Dictionary<string, int>> preCacheStatusList = ServerWrapper.GetPreCacheStatus();
			preCacheStatusList.Sort(ComparePreCacheStatus);
			return preCacheStatusList;
		}

		private void GetRememberedDeviceData(Device device) {
			// RememberedDataRecovered is set only when a remembered entry is found, so a device
			// with no match is looked up again on each later call.
			if (device == null) {
				return;
			}
			if (device.RememberedDataRecovered) {
				return; // Don't get this info more than once
			}
			bool foundFuzzyMatch;
			Device remembered = ReflectorSettings.GetRememberedDeviceWithCurrentDevice(device, out foundFuzzyMatch);
			if (remembered != null) {
				device.RememberedDataRecovered = true;
				device.IsPromptResultRemembered = remembered.IsPromptResultRemembered;
				device.PromptResult = remembered.PromptResult;
				if (remembered.Frame != null) {
					// Re-select the device frame - be sure the device category match, too (or
					// it's a clean match in device id's)
					if (device.DeviceCategory == Device.DeviceCategories.Unknown && device.Client != null) {
						Squirrels.Logger.D(TAG, "[UX] [REMDVCS] Connected device doesn't have device category, attempt to update from core");
						device.Client.UpdateClientDeviceType();
						if (device.DeviceCategory == Device.DeviceCategories.Unknown) {
							Squirrels.Logger.W(TAG, "[UX] [REMDVCS] Could not update device type / category, may not be able to select saved frame");
						}
					}
					// The saved frame is used when the categories are equal, or when
					// foundFuzzyMatch is true even though they differ; in any other case the
					// device keeps its current frame.
					if (remembered.Frame.DeviceCategory == device.DeviceCategory) {
						Squirrels.Logger.I(TAG, "[UX] [REMDVCS] Found remembered device frame.");
						device.Frame = remembered.Frame;
					} else if (foundFuzzyMatch) {
						Squirrels.Logger.I(TAG, "[UX] [REMDVCS] Connected device ID matches what is saved, use found frame regardless of type / category.");
						device.Frame = remembered.Frame;
					}
				}

				// Don't override device scaling with last set AirParrot scaling (for AirParrot device types)
				if (device.ClientConnectionDeviceType != RFServerWrapper.RFWinClientDeviceType.RFWinClientDeviceLocalCamera) {
					device.Scaling = remembered.Scaling;
				}
				// NaN marks a position that was never saved, so the window position is restored
				// only when both coordinates are real numbers.
				if (!double.IsNaN(remembered.RememberedDeviceWindowLeft) && !double.IsNaN(remembered.RememberedDeviceWindowTop)) {
					device.RememberedDeviceWindowLeft = remembered.RememberedDeviceWindowLeft;
					device.RememberedDeviceWindowTop = remembered.RememberedDeviceWindowTop;
				}
			}
		}

		private void HideMenu() {
			HideMenu(false);
		}

		private void HideMenu(bool forceHide) {
			// Returns early if the window is already hidden, unless hiding is forced. The window
			// is hidden by minimizing it, not by changing Visibility. If minimizing throws,
			// IsWindowShowing keeps its old value.
			if (!forceHide && Visibility == Visibility.Hidden) {
				return;
			}
			Squirrels.Logger.I(TAG, "[UX] [MNWND] Hiding main window");
			try {
				WindowState = WindowState.Minimized;
			} catch (Exception ex) {
				Squirrels.Logger.E(TAG, "[UX] [MNWND] ERROR: Unable to minimize main widnow.  Exception: " + ex.Message);
				return;
			}
			IsWindowShowing = false;
		}

		private void LogMachineSpecs() {
			// Each value is converted to text, and an empty result is logged as "[null]". The
			// model string always contains the joining space, so it is never empty.
			string memory = SquirrelsWindowsEnvironment.Memory.ToString();
			string model = SquirrelsWindowsEnvironment.SystemManufacturer + " " + SquirrelsWindowsEnvironment.SystemModel;
			string cores = SquirrelsWindowsEnvironment.NumberOfProcessorCores.ToString();
			string speed = SquirrelsWindowsEnvironment.CpuSpeed.ToString();
			string cpuType = SquirrelsWindowsEnvironment.CpuType.ToString();

			Squirrels.Logger.I(TAG, "[UX] [SPECS] CPU Type:    " + (string.IsNullOrEmpty(cpuType) ? "[null]" : cpuType));
			Squirrels.Logger.I(TAG, "[UX] [SPECS] CPU Freq:    " + (string.IsNullOrEmpty(speed) ? "[null]" : speed));
			Squirrels.Logger.I(TAG, "[UX] [SPECS] CPU Cores:   " + (string.IsNullOrEmpty(cores) ? "[null]" : cores));
			Squirrels.Logger.I(TAG, "[UX] [SPECS] Memory:      " + (string.IsNullOrEmpty(memory) ? "[null]" : memory));
			Squirrels.Logger.I(TAG, "[UX] [SPECS] Model:       " + (string.IsNullOrEmpty(model) ? "[null]" : model));
		}

		private void OpenSquirrelsSite() {
			// Process.Start with a URL string hands it to the shell, which opens it in the default
			// browser.
			Process.Start("http://www.vendor-site.example/");
		}

		#region Play / Pause Video

		private void PauseVideoForDevice(Device device) {
			// ClientIndex is the key the server uses to identify the client.
			ServerWrapper.PauseVideoForClient(device.ClientIndex);
		}

		private void PlayVideoForDevice(Device device) {
			ServerWrapper.PlayVideoForClient(device.ClientIndex);
		}

		#endregion Play / Pause Video

		private void ReapplyWindowContext() {
			//Reactivate the window
			Activate();

			//Move it to the front
			Topmost = true;
		}

		public void RedisplayDeviceWindows() {
			// Visible devices in fullscreen are made topmost, shown, faded in and activated;
			// otherwise Topmost follows GetAlwaysOnTop. The fullscreen button state is refreshed
			// for every window, including hidden ones.
			if (DeviceWindow.OpenDeviceWindows != null && DeviceWindow.OpenDeviceWindows.Count > 0) {
				foreach (DeviceWindow deviceWindow in DeviceWindow.OpenDeviceWindows.Values) {
					if (deviceWindow.Device.ClientIsVisible) {
						if (IsFullScreen) {
							deviceWindow.Topmost = true;
							deviceWindow.Show();
							deviceWindow.FadeIn();

							deviceWindow.Activate();
						} else {
							deviceWindow.Topmost = GetAlwaysOnTop();
							deviceWindow.UpdateSettingsAlwaysOnTopButtonState();
						}
					}
					deviceWindow.UpdateSettingsDisplayFullscreenButtonState();
				}
			}
		}

		#region Connected Device List

		/// <summary>
		/// Refresh the list of currently connected devices. (Good for when
		/// device gets renamed or settings changed).
		/// 
		/// Doesn't ignore the fact that there's nothing connected
		/// </summary>
		private void RefreshConnectedDevicesList() {
			RefreshConnectedDevicesList(false);
		}

		/// <summary>
		/// Refresh the list of currently connected devices. (Good for when
		/// device gets renamed or settings changed).
		/// </summary>
		/// <param name="ignoreEmptyListCheck">Ignore the fact that there's nothing connected</param>
		private void RefreshConnectedDevicesList(bool ignoreEmptyListCheck) {
			// The flag prevents the refresh from running inside itself, and an empty device set is
			// skipped unless the caller overrides that check.
			if (IsCurrentlyRefreshingConnectedDevicesList || (!ignoreEmptyListCheck && !HasConnectedDevices)) {
				return;
			}

			IsCurrentlyRefreshingConnectedDevicesList = true;
			// A new collection replaces ItemsSource as a whole, in the order of
			// ConnectedDevices.Values.
			System.Collections.ObjectModel.ObservableCollection<Device> listedDevices = new System.Collections.ObjectModel.ObservableCollection<Device>();
			foreach (Device device in ConnectedDevices.Values) {
				listedDevices.Add(device);
			}
			ConnectedDeviceListBox.ItemsSource = listedDevices;
			IsCurrentlyRefreshingConnectedDevicesList = false;
		}
		#endregion Connected Device List

		#region Connected Indicator

		private void RefreshDirectorConnectedIndicator() {
			string name = "Not Connected";
			// When connected but no name comes back, the tooltip still says "Not Connected". The
			// button is collapsed whenever no director is connected.
			bool isConnected = ServerWrapper.IsDirectorConnected();
			if (isConnected) {
				string connectedDirectorName = ServerWrapper.GetConnectedDirectorName();
				if (connectedDirectorName != null) {
					name = connectedDirectorName;
				}
			}
			if (isConnected) {
				ReflectorDirectorConnectedButton.Visibility = Visibility.Visible;
			} else {
				ReflectorDirectorConnectedButton.Visibility = Visibility.Collapsed;
			}
			ReflectorDirectorConnectedButton.ToolTip = "Reflector Director: " + name;
		}

		private void RefreshStudentConnectedIndicator() {
			// Examples: 0 collapses the button and shows "No devices connected"; 1 shows "1 Device
			// Connected"; 5 shows "5 Devices Connected".
			int studentsConnected = ServerWrapper.NumberOfStudentsConnected();

			if (studentsConnected > 0) {
				ReflectorStudentConnectedButton.Visibility = Visibility.Visible;
			} else {
				ReflectorStudentConnectedButton.Visibility = Visibility.Collapsed;
			}
			string connectedText = "No devices connected";
			if (studentsConnected > 0) {
				if (studentsConnected == 1) {
					connectedText = "1 Device Connected";
				} else {
					connectedText = studentsConnected.ToString() + " Devices Connected";
				}
			}
			ReflectorStudentConnectedButton.ToolTip = "Reflector Student: " + connectedText;
		}
		#endregion Connected Indicator

		private void RefreshRenderers() {
			// Posted at Background priority. Windows streaming video get the video back-buffer
			// points and the rest get the mirroring ones, and the classic renderer also refreshes
			// that back buffer. An exception is logged and ends the loop for the windows that
			// remain.
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => {
				try {
					foreach (DeviceWindow deviceWindow in DeviceWindow.OpenDeviceWindows.Values) {
						if (deviceWindow.StreamingState == RFServerWrapper.RFServerWrapperCurrentlyStreaming.RFServerWrapperCurrentlyStreamingVideo) {
							if (App.UseClassicRenderer) {
								deviceWindow.SetVideoBackBufferPoints(true);
								deviceWindow.RefreshVideoBackBuffer();
							} else {
								deviceWindow.SetVideoBackBufferPoints();
							}
						} else {
							if (App.UseClassicRenderer) {
								deviceWindow.SetMirroringBackBufferPoints(true);
								deviceWindow.RefreshMirroringBackBuffer();
							} else {
								deviceWindow.SetMirroringBackBufferPoints();
							}
						}
					}
				} catch (Exception ex) {
					Squirrels.Logger.I(TAG, "Exception refreshing renderers: " + ex.Message);
				}
			}));
		}

		#region Other Helpers
		/// <summary>
		/// Disabling is skipped when sleep is already off. Re-enabling happens only when no screen
		/// is being captured and no devices are connected or waiting on a prompt, with a null
		/// collection counted as empty.
		/// </summary>
		private void RefreshSleepState(bool shouldDisable) {
			Squirrels.Logger.V(TAG, "[UX] Checking sleep state. Intend to disable? " + shouldDisable.ToString());
			if (shouldDisable) {
				// Disable sleep when connected
				if (SquirrelsWindowsSystemFunctions.SleepDisabled) {
					Squirrels.Logger.V(TAG, "[UX] Sleep already disabled.");
				} else {
					Squirrels.Logger.I(TAG, "[UX] Disabling sleep");
					SquirrelsWindowsSystemFunctions.DisableSleep();
				}
			} else {
				// Re-enable if disabled and there are no connected devices
				if (SquirrelsWindowsSystemFunctions.SleepDisabled) {
					if (!IsCapturingScreen && (ConnectedDevices == null || ConnectedDevices.Count == 0) && (ConnectedDevicesWaitingOnPrompt == null || ConnectedDevicesWaitingOnPrompt.Count == 0)) {
						Squirrels.Logger.I(TAG, "[UX] Re-enabling sleep");
						SquirrelsWindowsSystemFunctions.EnableSleep();
					} else {
						Squirrels.Logger.V(TAG, "[UX] Devices still connected (or screen being captured). Not enabling.");
					}
				} else {
					Squirrels.Logger.V(TAG, "[UX] Sleep not disabled. No need to enable.");
				}
			}
		}
		#endregion Other Helpers
	}
}
