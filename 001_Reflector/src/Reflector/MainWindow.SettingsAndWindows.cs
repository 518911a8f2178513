/*
 * Glue between the main window, the settings store and the server wrapper, plus full-screen
 * handling and the secondary windows. SettingsDidChange reads the per-setting "ValueChanged" flags
 * on ReflectorSettings and pushes only changed values through the small Set* helpers to
 * ServerWrapper. It clears each flag it handles. Full screen is two-staged: SetFullScreen records
 * the wanted state, and SetFullScreenIsOpen applies it to the taskbar, the background windows and
 * every entry of the shared DeviceWindow.OpenDeviceWindows dictionary. The Show*Window methods
 * keep one instance per window kind in a field and reuse it while that field is non-null.
 */
#region Class namespaces
using RFServerWrapper;
using SquirrelsWPFObjects;
using Squirrels;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
#endregion

namespace Reflector
{
		#region Class definition
		public partial class MainWindow : Window, IRFServerWrapperCallback, ISQLicenseValidationCallback
		{
			#region Taskbar management
			/// <summary>
			/// Returns true on both paths, so callers get no status from the result. A hide request
			/// is skipped when the taskbar already reports hidden. A show request is always passed
			/// through.
			/// </summary>
			bool RefreshTaskbarState(bool show)
			{
				if (show == false && SquirrelsWindowsEnvironment.GetIsTaskbarHidden() == true) 
				{
					return true; // Can't hide if already hidden (such as by alt-tabbing out of and back into Reflector fullscreen)
				}
				SquirrelsWindowsEnvironment.ShowTaskbar(show);
				return true;
			}
			#endregion
			
			#region Public function overrides
			/// <summary>
			/// Scans DevicesPromptedAndApproved for an entry whose three-element key shares any
			/// non-blank id with the device, position by position. It removes the first such entry,
			/// using the key instance found by the scan. Example: device ids {"A", null, "C"}
			/// against key {"X", "Y", "C"}: slot 0 differs, slot 1 is skipped because it is blank,
			/// and slot 2 matches, so idForMatch becomes "C".
			/// </summary>
			void RemovePromptedAndApprovedDevice(Device device)
			{
				if (device == null)
				{
					return;
				}
			
				// Keys of any other length are ignored, so every index used below is within
				// bounds.
				int cCountNeededForMatch = 3;
				string[] deviceIDs = {null, null, null};
				// Fills the three slots in place. Any of them may come back null or blank.
				device.GetPossibleIds(out deviceIDs[0], out deviceIDs[1], out deviceIDs[2]);
				// With no usable id, nothing could match, because blank slots are excluded from
				// every comparison below.
				if (string.IsNullOrWhiteSpace(deviceIDs[0]) && string.IsNullOrWhiteSpace(deviceIDs[1]) && string.IsNullOrWhiteSpace(deviceIDs[2]))
				{
					return; // We don't have anything to look for
				}

				bool foundMatch = false;
				string[] keyForMatch = null;
				string idForMatch = null;
				foreach (KeyValuePair<String[], Device.PromptResults> keyValuePair in DevicesPromptedAndApproved)
				{
					string[] possibleMatch = keyValuePair.Key;
					Device.PromptResults promptResults = keyValuePair.Value;
					if (possibleMatch.Count() == cCountNeededForMatch)
					{
						// Whenever this outer test passes, one of the three inner branches also
						// passes, so the loop always stops at the first matching key.
						if ((!string.IsNullOrWhiteSpace(deviceIDs[0]) && possibleMatch[0] == deviceIDs[0]) || (!string.IsNullOrWhiteSpace(deviceIDs[1]) && possibleMatch[1] == deviceIDs[1]) || (!string.IsNullOrWhiteSpace(deviceIDs[2]) && possibleMatch[2] == deviceIDs[2]))
						{
							foundMatch = true;
							keyForMatch = possibleMatch;
						
							if (!string.IsNullOrWhiteSpace(deviceIDs[0]) && possibleMatch[0] == deviceIDs[0])
							{
								idForMatch = deviceIDs[0];
								break; // Break out since we've found an actual match rather than an exact name match
							}
							else if (!string.IsNullOrWhiteSpace(deviceIDs[1]) && possibleMatch[1] == deviceIDs[1])
							{
								idForMatch = deviceIDs[1];
								break; // Break out since we've found an actual match rather than an exact name match
							}
							else if (!string.IsNullOrWhiteSpace(deviceIDs[2]) && possibleMatch[2] == deviceIDs[2])
							{
								idForMatch = deviceIDs[2];
								break; // Break out since we've found an actual match rather than an exact name match
							}
						}
					}
				}
				// Ensures that both the key and the id that matched were captured before removing
				// anything.
				if (!foundMatch || keyForMatch == null || string.IsNullOrWhiteSpace(idForMatch) == true)
				{
					return;
				}
				
				ReflectorSettings.LogRememberedDevicesWriteLine(" [APRVPRMT] Removing prompted and approved device " + device.ToString());

				DevicesPromptedAndApproved.Remove(keyForMatch);
			}

			/// <summary>
			/// Stopping and then starting a DispatcherTimer resets its countdown. Repeated calls
			/// within the interval set in SetTimers therefore push the tick back, and only the last
			/// call leads to RestartBroadcastTimer_Tick. SetTimers must have run first, or the
			/// timer field is still null.
			/// </summary>
			private void RestartBroadcast()
			{
				RestartBroadcastTimer.Stop();
				RestartBroadcastTimer.Start();
			}

			/// <summary>
			/// Launches a new process from the running assembly's location before closing this
			/// instance. The order matters, because once CloseReflector runs, nothing after it here
			/// is relied on.
			/// </summary>
			private void RestartReflector()
			{
				System.Diagnostics.Process.Start(System.Windows.Application.ResourceAssembly.Location);
				CloseReflector();
			}

			/// <summary>
			/// Only the main window's own position is persisted, and a null position is ignored.
			/// Failures are logged rather than thrown.
			/// </summary>
			private void SaveWindowPosition(Window window, WindowPosition windowPosition)
			{
				if (window != this || windowPosition == null)
				{
					return;
				}

				try
				{
					Logger.V(TAG, "[UX] [MNWND] Saving window position: " + windowPosition.ToString());
					
					// Uses the invariant culture so the separator is always a dot, whatever the
					// locale. Left 100.5, Top 20, Width 800, Height 600 becomes
					// "100.5,20,800,600", which the commas split back into four numbers.
					string windowPositionString = windowPosition.Left.ToString(CultureInfo.InvariantCulture) + "," + windowPosition.Top.ToString(CultureInfo.InvariantCulture) + "," + windowPosition.Width.ToString(CultureInfo.InvariantCulture) + "," + windowPosition.Height.ToString(CultureInfo.InvariantCulture);
					ServerWrapper.SetValueInKVStore("MainWindowLastPosition", windowPositionString, true, false);
				}
				catch (Exception ex)
				{
					Logger.E(TAG, "[UX] [MNWND] ERROR: Could not save main window position.  Exception: " + ex.Message);
				}
			}

			private void SeekVideoForDevice(Device device, double time)
			{
				// The device must be non-null, since its ClientIndex selects the stream to seek.
				ServerWrapper.SeekVideoForClient(time, device.ClientIndex);
			}

			private void SetAirPlayPassword(string password)
			{
				// A null or empty password is not sent at all.
				if (String.IsNullOrEmpty(password) == true)
				{
					return;
				}

				ServerWrapper.SetAirPlayPassword(password);
			}

			private void SetAirPlaySecurityMode(RFServerWrapperAirPlaySecurityMode rfSecurityMode)
			{
				// Removes the enum type prefix for the log. For example,
				// RFServerWrapperAirPlaySecurityModeString is logged as "String".
				Logger.I(TAG, "[UX] [SETTINGS] Setting airplay security mode: " + rfSecurityMode.ToString().Replace("RFServerWrapperAirPlaySecurityMode", ""));

				ServerWrapper.SetAirPlaySecurityMode(rfSecurityMode);
			}
			
			private void SetBroadcastName(string broadcastName, bool usingSystemName)
			{
				Logger.I(TAG, "[UX] Setting broadcast name: " + (broadcastName == null ? "[null]" : broadcastName) + ", using system name: " + usingSystemName.ToString());
				
				// The flag is handed to the wrapper before the name, so it is already set when
				// SetBroadcastName runs.
				ServerWrapper.usingSystemName = usingSystemName;
				
				// A blank or whitespace name falls back to the machine name. The header then shows
				// exactly what was broadcast.
				if (string.IsNullOrWhiteSpace(broadcastName))
				{
					broadcastName = Environment.MachineName;
				}
				
				ServerWrapper.SetBroadcastName(broadcastName);
				HeaderText.Text = broadcastName;
				// The preferences window is refreshed only if one is open, so its overrides
				// reflect the new name.
				if (PreferencesWindowInstance != null)
				{
					PreferencesWindowInstance.CheckPreferenceOverrides();
				}
			}

			private void SetCustomBaseAudioPort(int? port)
			{
				// A null port is sent as 0.
				if (port != null)
				{
					ServerWrapper.SetBaseAudioPort(port.Value);
				}
				else
				{
					ServerWrapper.SetBaseAudioPort(0);
				}
			}
			
			private void SetDefaultResolution(RFServerWrapperOptimizeMode rfServerOptimizeMode)
			{
				ServerWrapper.SetOptimizeMode(rfServerOptimizeMode);
			}

			/// <summary>
			/// Promotes the state only from ConnectingWaitingForDefaultVisibility, so devices in
			/// other states keep their state. The device is then registered by ClientIndex if
			/// absent and dropped from the waiting-on-prompt set. The device list and the
			/// DittoDevicesChanged handling are then refreshed.
			/// </summary>
			private void SetDeviceIsFullyConnected(Device device)
			{
				Logger.I(TAG, "[UX] Device " + (string.IsNullOrEmpty(device.Name) ? "[null]" : device.Name) + " (" + device.ClientConnectionDeviceType.ToString().Replace("RFWinClientDevice", "") + ") is fully connected.");
				
				if (device.DeviceState == Device.DeviceStates.ConnectingWaitingForDefaultVisibility)
				{
					device.DeviceState = Device.DeviceStates.FullyConnected;
				}
				
				if (ConnectedDevices != null && ConnectedDevices.ContainsKey(device.ClientIndex) == false)
				{
					ConnectedDevices.Add(device.ClientIndex, device);
				}
				
				if (ConnectedDevicesWaitingOnPrompt.ContainsKey(device.ClientIndex))
				{
					Logger.I(TAG, "[UX] [APRVPRMT] Removing device " + (string.IsNullOrEmpty(device.Name) ? "[null]" : device.Name) + " from list of waiting on prompt (fully connected)");
					ConnectedDevicesWaitingOnPrompt.Remove(device.ClientIndex);
				}

				RefreshConnectedDevicesList();
				DittoDevicesChanged();
				
				// Retries adding the device to the remembered devices, because an earlier attempt
				// recorded that it could not be added.
				if (device.UnableToAddToRememberedDevicesPreviously == true)
				{
					ReflectorSettings.AddRememberedDevice(device);
				}
			}

			/// <summary>
			/// When shouldNotifyServer is false this does nothing. The visibility value is only
			/// ever forwarded to the server.
			/// </summary>
			private void SetDeviceStartupVisibility(Device device, RFServerWrapperDeviceStartupVisibility rfServerWrapperDeviceStartupVisibility, bool shouldNotifyServer)
			{
				if (shouldNotifyServer == true)
				{
					ServerWrapper.SetDeviceStartupVisibility(device.ClientIndex, rfServerWrapperDeviceStartupVisibility);
				}
			}

			private void SetDeviceStartupVisibilityMode(RFServerWrapperDeviceStartupVisibility rfServerWrapperDeviceStartupVisibility)
			{
				ServerWrapper.SetDeviceStartupVisibilityMode(rfServerWrapperDeviceStartupVisibility);
			}
			
			public void SetDeviceVisibility(Device device, bool isVisible)
			{
				SetDeviceVisibility(device, isVisible, true);
			}
			
			public void SetDeviceVisibility(Device device, bool isVisible, bool alertServerOfChange)
			{
				// Streams that are audio only skip the device-window toggle.
				if (device.ClientCurrentlyStreaming != RFServerWrapperCurrentlyStreaming.RFServerWrapperCurrentlyStreamingAudio)
				{
					DeviceWindow.SetWindowIsVisible(device.ClientIndex, isVisible);
				}
				
				if (alertServerOfChange == true)
				{
					ServerWrapper.SetClientVisibility(device.ClientIndex, isVisible);
				}
				
				RefreshConnectedDevicesList();
				
				// Runs for both showing and hiding when the main window is hidden. If no other
				// connected device is visible, the menu is shown. The device passed in is excluded
				// from the count.
				if (device.ClientCurrentlyStreaming != RFServerWrapperCurrentlyStreaming.RFServerWrapperCurrentlyStreamingAudio && this.IsVisible == false)
				{
					bool noOtherDeviceVisible = true;
					foreach (Device deviceInList in ConnectedDevices.Values)
					{
						if (deviceInList != device && deviceInList.ClientIsVisible == true)
						{
							noOtherDeviceVisible = false;
						}
					}
					
					if (noOtherDeviceVisible)
					{
						ShowMenu();
					}
				}
				
				// Becoming visible is what lets a pending full-screen request take effect.
				// SetFullScreen(true) now finds a visible device.
				if (isVisible)
				{
					if (ReflectorSettings.DisplayFullscreen || IsFullScreen) // Device was selected to be full screen on startup
					{
						SetFullScreen(true);
					}
				}
			}
			
			private void SetDisableAirPlay(bool disable)
			{
				// The config setting wins. When it is true, the protocol stays disabled whatever
				// the caller asked. A false config leaves the caller's value unchanged.
				if (ReflectorConfigSettings.DisableAirPlay)
				{
					disable = true;
				}
				
				ServerWrapper.SetDisableAirPlay(disable);
			}
			
			private void SetDisableChromecast(bool disable)
			{
				if (ReflectorConfigSettings.DisableGoogleCast)
				{
					disable = true;
				}
				
				ServerWrapper.SetDisableChromecast(disable);
			}
			
			private void SetDisableMiracast(bool disable)
			{
				if (ReflectorConfigSettings.DisableMiracast)
				{
					disable = true;
				}
				
				ServerWrapper.SetDisableMiracast(disable);
			}

			/// <summary>
			/// Unlike the other disable helpers, this has no config override.
			/// </summary>
			private void SetDisableSSP(bool disable)
			{
				ServerWrapper.SetDisableSSP(disable);
			}

			/// <summary>
			/// WPF's DragMove must be called while the left mouse button is down. It returns only
			/// after the button is released, so the cursor is set to the move shape for exactly the
			/// length of the drag. Top and Left are captured first, so a move is logged only if the
			/// window actually changed position.
			/// </summary>
			private void SetDragMove()
			{
				double top = this.Top;
				double left = this.Left;

				ResizeLastDirection = SquirrelsMouse.ResizeDirection.Move;
				SquirrelsMouse.SetResizeCursor(this, ResizeLastDirection);
				this.DragMove();
				ResizeLastDirection = SquirrelsMouse.ResizeDirection.None;
				SquirrelsMouse.SetResizeCursor(this, ResizeLastDirection);

				if (this.Top != top || this.Left != left)
				{
					Logger.V(TAG, "Main Window moved. Top: " + this.Top.ToString() + ", Left: " + this.Left.ToString());
				}
			}
			
			private void SetEnableReflectorRemoteBroadcast(bool enable)
			{
				ServerWrapper.SetEnableReflectorRemoteBroadcast(enable);
			}
			
			private void SetEnableReflectorStudentBroadcast(bool enable)
			{
				ServerWrapper.SetEnableReflectorStudentBroadcast(enable);
			}
			
			/// <summary>
			/// Records the requested state and updates the full-screen icon every time. The real
			/// switch may be deferred. Entering full screen needs at least one connected device
			/// that is visible. Leaving always applies, because hasShowingDevice stays true when
			/// IsFullScreen is false.
			/// </summary>
			internal void SetFullScreen(bool isFullScreen)
			{
				this.IsFullScreen = isFullScreen;
				if (this.IsFullScreen)
				{
					FullScreenImage.Visibility = Visibility.Visible;
				}
				else
				{
					FullScreenImage.Visibility = Visibility.Hidden;
				}
				
				// Example: a full-screen request with no connected devices only stores the flag.
				// SetDeviceVisibility later calls this again once a device shows.
				if (this.IsFullScreen && HasConnectedDevices == false)
				{
					return;
				}
				
				bool hasShowingDevice = true;
				if (this.IsFullScreen)
				{
					hasShowingDevice = false;
					// With two connected devices that are both hidden, hasShowingDevice stays
					// false. Only IsFullScreen and the icon change.
					foreach (Device deviceInList in ConnectedDevices.Values)
					{
						if (deviceInList.ClientIsVisible)
						{
							hasShowingDevice = true;
						}
					}
				}
				
				if (hasShowingDevice) // We can't set the window to full screen until we have one open
				{
					this.SetFullScreenIsOpen(this.IsFullScreen);
				}
			}
			
			/// <summary>
			/// Entering full screen saves each window's current scaling before forcing stretch.
			/// Reversing those two lines would save stretch as the value to restore. Leaving full
			/// screen closes the backgrounds first and then restores each saved scaling.
			/// </summary>
			private void SetFullScreenIsOpen(bool openFullScreen)
			{
				IsFullScreenOpen = openFullScreen;
				// The taskbar is set directly here, and then again through RefreshTaskbarState
				// below. The second call skips a hide when the taskbar already reports hidden.
				SquirrelsWindowsEnvironment.ShowTaskbar(!openFullScreen);
				if (openFullScreen == true)
				{
					if (DeviceWindow.OpenDeviceWindows != null && DeviceWindow.OpenDeviceWindows.Count > 0)
					{
						foreach (DeviceWindow deviceWindowTemp in DeviceWindow.OpenDeviceWindows.Values)
						{
							deviceWindowTemp.UpdateMinMaxSizes(false);
							// The scale mode enum is stored as an int and cast back to
							// RFWinLayoutScaleMode when full screen is left.
							deviceWindowTemp.Device.PreFullScreenClientScaleMode = (int)deviceWindowTemp.Device.Scaling;
							deviceWindowTemp.SetSelectedDeviceScaling(RFWinLayoutScaleMode.RFWinLayoutScaleModeStretch, false);
						}
					}
					
					FullScreenBackgroundWindow.OpenFullscreenBackgrounds();
					// The menu is hidden only if it is showing, so the backgrounds and device
					// windows are what remain visible.
					if (this.IsVisible == true)
					{
						HideMenu();
					}
				}
				else
				{
					FullScreenBackgroundWindow.CloseFullscreenBackgrounds();
					
					if (DeviceWindow.OpenDeviceWindows != null && DeviceWindow.OpenDeviceWindows.Count > 0)
					{
						foreach (DeviceWindow deviceWindowTemp in DeviceWindow.OpenDeviceWindows.Values)
						{
							deviceWindowTemp.SetSelectedDeviceScaling((RFWinLayoutScaleMode)deviceWindowTemp.Device.PreFullScreenClientScaleMode, false);
						}
					}
				}
				
				RefreshTaskbarState(!openFullScreen);
				// Both calls come after the scaling and background changes, so redisplay and
				// layout use the new mode.
				RedisplayDeviceWindows();
				UpdateDeviceWindowLayout(true);
			}

			private void SetLoggingLevel(LogLevel logLevel)
			{
				// The level is set first, so the confirmation below is written under the new
				// level.
				Logger.SetLoggingLevel(logLevel);
				
				switch(logLevel)
				{
					case LogLevel.D:
						Logger.D(TAG, "[UX] [Settings] Logging level switched to Debug");
						break;
					case LogLevel.V:
						Logger.V(TAG, "[UX] [Settings] Logging level switched to Verbose");
						break;
					// Any level other than D or V is reported as Production.
					default:
						Logger.I(TAG, "[UX] [Settings] Logging level switched to Production");
						break;
				}
			}

			private void SetSelectedDeviceFrame(Device device, DeviceFrame deviceFrame, bool shouldInformServer)
			{
				// The frame is stored on the device even when it has no open window. An open
				// window is updated in addition.
				device.Frame = deviceFrame;
				
				if (DeviceWindow.OpenDeviceWindows.ContainsKey(device.ClientIndex))
				{
					DeviceWindow.OpenDeviceWindows[device.ClientIndex].SetSelectedDeviceFrame(deviceFrame, shouldInformServer);
				}
			}

			private void SetSSPSecurityMode(RFServerWrapperSSPSecurityMode sspSecurityMode)
			{
				Logger.I(TAG, "[UX] [SETTINGS] Setting SSP security mode: " + sspSecurityMode.ToString().Replace("RFServerWrapperSSPSecurityMode", ""));

				ServerWrapper.SetSSPSecurityMode(sspSecurityMode);
			}

			/// <summary>
			/// Creates every DispatcherTimer on the calling thread's dispatcher, so their ticks run
			/// on that thread. Only the display-size check (every 5 s), the command-line check
			/// (every 250 ms) and the optional debug timer start here. The others are created
			/// stopped, for other code to start.
			/// </summary>
			private void SetTimers()
			{
				CheckDisplaySizesTimer = new DispatcherTimer();
				CheckDisplaySizesTimer.Interval = new TimeSpan(0,0,5);
				CheckDisplaySizesTimer.Tick += new EventHandler(CheckDisplaySizesTimer_Tick);
				CheckDisplaySizesTimer.Start();
				
				CheckPassedCommandLineArgsTimer = new DispatcherTimer();
				CheckPassedCommandLineArgsTimer.Interval = new TimeSpan(0,0,0,0,250);
				CheckPassedCommandLineArgsTimer.Tick += new EventHandler(CheckPassedCommandLineArgsTimer_Tick);
				CheckPassedCommandLineArgsTimer.Start();
				
				RefreshRenderersTimer = new DispatcherTimer();
				RefreshRenderersTimer.Interval = new TimeSpan(0, 0, 1);
				RefreshRenderersTimer.Tick += new EventHandler(RefreshRenderersTimer_Tick);
				RestartBroadcastTimer = new DispatcherTimer();
				RestartBroadcastTimer.Interval = new TimeSpan(0, 0, 2);
				RestartBroadcastTimer.Tick += new EventHandler(RestartBroadcastTimer_Tick);
				
				CloseHangTimer = new DispatcherTimer();
				CloseHangTimer.Interval = new TimeSpan(0, 0, 3);
				CloseHangTimer.Tick += new EventHandler(CloseHangTimer_Tick);
				
				// UpdateRenderersTimer exists only with the classic renderer. Otherwise it stays
				// null.
				if (App.UseClassicRenderer)
				{
					UpdateRenderersTimer = new DispatcherTimer();
					UpdateRenderersTimer.Interval = new TimeSpan(0, 0, 1);
					UpdateRenderersTimer.Tick += new EventHandler(UpdateRenderersTimer_Tick);
				}
				
				UpdateDeviceWindowLayoutTimer = new DispatcherTimer();
				UpdateDeviceWindowLayoutTimer.Interval = new TimeSpan(0, 0, 0, 0, 75);
				UpdateDeviceWindowLayoutTimer.Tick += new EventHandler(UpdateDeviceWindowLayoutTimer_Tick);
				
				if (ReflectorConfigSettings.EnableDebugTimer == true)
				{
					Logger.I(TAG, "Enable debug timer");
					// The config value is in seconds, and NaN falls back to 10. For example, 2.5
					// becomes 2500 ms. The int cast drops fractions of a millisecond, so 0.0004
					// gives a 0 ms interval.
					double interval = ReflectorConfigSettings.DebugTimerInterval;
					if (double.IsNaN(interval) == true)
					{
						interval = 10;
					}
					DebugTimer = new DispatcherTimer();
					DebugTimer.Interval = new TimeSpan(0, 0, 0, 0, (int)(interval * 1000));
					DebugTimer.Tick += new EventHandler(DebugTimer_Tick);
					DebugTimer.Start();
				}
			}
			
			internal void SettingsDidChange()
			{
				SettingsDidChange(true);
			}
			
			/// <summary>
			/// With checkForChanges false, every setting is pushed regardless of its flag.
			/// Otherwise only flagged ones are pushed. Each handled flag is cleared, so a second
			/// call with nothing changed sends only the unconditional values near the end. All
			/// server calls sit between BeginTransaction and EndTransaction.
			/// </summary>
			internal void SettingsDidChange(bool checkForChanges)
			{
				ServerWrapper.BeginTransaction();
				
				bool hasAlwaysOnTopChanged = false;
				
				if (checkForChanges == false || ReflectorSettings.AirPlaySecurityModeValueChanged || ReflectorSettings.AirPlayPasswordValueChanged)
				{
					SetAirPlaySecurityMode(ReflectorSettings.AirPlaySecurityMode);
					
					// The password is sent only in the string security mode, and only when it is
					// non-empty. A change of mode alone does not resend the password.
					if (ReflectorSettings.AirPlaySecurityMode == RFServerWrapperAirPlaySecurityMode.RFServerWrapperAirPlaySecurityModeString && !String.IsNullOrEmpty(ReflectorSettings.AirPlayPassword))
					{
						SetAirPlayPassword(ReflectorSettings.AirPlayPassword);
					}
					
					ReflectorSettings.AirPlaySecurityModeValueChanged = false;
					ReflectorSettings.AirPlayPasswordValueChanged = false;
				}
				
				if (checkForChanges == false || ReflectorSettings.AlwaysOnTopValueChanged)
				{
					ServerWrapper.SetAlwaysOnTop(ReflectorSettings.AlwaysOnTop);
					
					ReflectorSettings.AlwaysOnTopValueChanged = false;
					
					hasAlwaysOnTopChanged = true;
				}
				
				if (checkForChanges == false || ReflectorSettings.BroadcastNameValueChanged || ReflectorSettings.UseSystemNameValueChanged)
				{
					SetBroadcastName(ReflectorSettings.BroadcastName, ReflectorSettings.UseSystemName);
					
					ReflectorSettings.BroadcastNameValueChanged = false;
					ReflectorSettings.UseSystemNameValueChanged = false;
				}
				
				if (checkForChanges == false || ReflectorSettings.DefaultResolutionValueChanged)
				{
					SetDefaultResolution(ReflectorSettings.DefaultResolution);
					
					ReflectorSettings.DefaultResolutionValueChanged = false;
				}
				
				if (checkForChanges == false || ReflectorSettings.DisableAirPlayValueChanged)
				{
					SetDisableAirPlay(ReflectorSettings.DisableAirPlay);
					
					ReflectorSettings.DisableAirPlayValueChanged = false;
				}
				
				if (checkForChanges == false || ReflectorSettings.DisableChromecastValueChanged)
				{
					SetDisableChromecast(ReflectorSettings.DisableChromecast);
					
					ReflectorSettings.DisableChromecastValueChanged = false;
				}
				
				if (checkForChanges == false || ReflectorSettings.DisableMiracastValueChanged)
				{
					SetDisableMiracast(ReflectorSettings.DisableMiracast);
					
					ReflectorSettings.DisableMiracastValueChanged = false;
				}

				if (checkForChanges == false || ReflectorSettings.DisableSspValueChanged)
				{
					SetDisableSSP(ReflectorSettings.DisableSsp);

					ReflectorSettings.DisableSspValueChanged = false;
				}

				if (checkForChanges == false || ReflectorSettings.DisplayFullscreenValueChanged)
				{
					ServerWrapper.SetDefaultIsFullscreen(ReflectorSettings.DisplayFullscreen);
					
					ReflectorSettings.DisplayFullscreenValueChanged = false;
					
					// SetFullScreen is called only when the actual state differs, which avoids
					// redoing the taskbar and window changes.
					if (IsFullScreen != ReflectorSettings.DisplayFullscreen)
					{
						SetFullScreen(ReflectorSettings.DisplayFullscreen);
					}
				}
				
				if (checkForChanges == false || ReflectorSettings.AllowReflectorRemoteDiscoveryValueChanged)
				{
					SetEnableReflectorRemoteBroadcast(ReflectorSettings.AllowReflectorRemoteDiscovery);
					
					ReflectorSettings.AllowReflectorRemoteDiscoveryValueChanged = false;
				}
				
				if (checkForChanges == false || ReflectorSettings.AllowReflectorStudentDiscoveryValueChanged)
				{
					SetEnableReflectorStudentBroadcast(ReflectorSettings.AllowReflectorStudentDiscovery);
					
					ReflectorSettings.AllowReflectorStudentDiscoveryValueChanged = false;
				}
				
				if (checkForChanges == false || ReflectorSettings.LoggingLevelValueChanged)
				{
					SetLoggingLevel(ReflectorSettings.LoggingLevel);
					
					ReflectorSettings.LoggingLevelValueChanged = false;
				}
				
				if (checkForChanges == false || ReflectorSettings.OnConnectionValueChanged)
				{
					SetDeviceStartupVisibilityMode(ReflectorSettings.OnConnection);
					
					ReflectorSettings.OnConnectionValueChanged = false;
				}
				
				if (checkForChanges == false || ReflectorSettings.SSPSecurityModeValueChanged)
				{
					SetSSPSecurityMode(ReflectorSettings.SSPSecurityMode);

					ReflectorSettings.SSPSecurityModeValueChanged = false;
				}

				if (checkForChanges == false || ReflectorSettings.CustomBaseAudioPortValueChanged)
				{
					SetCustomBaseAudioPort(ReflectorSettings.CustomBaseAudioPort);

					ReflectorSettings.CustomBaseAudioPortValueChanged = false;
				}

				if (checkForChanges == false || ReflectorSettings.ShowClientNameValueChanged)
				{
					ServerWrapper.SetShowClientName((int)ReflectorSettings.ShowClientName);
					
					ReflectorSettings.ShowClientNameValueChanged = false;
					
					// Reuses the always-on-top flag so that open device windows also pick up the
					// new client-name option in the loop below.
					hasAlwaysOnTopChanged = true;
				}
				
				// In system-name mode the stored name is replaced by the machine name. Settings
				// are saved only when the stored name differed, which avoids a write on every
				// call.
				if (ReflectorSettings.UseSystemName)
				{
					bool hasChanged = false;
					
					if (ReflectorSettings.BroadcastName != Environment.MachineName)
					{
						hasChanged = true;
					}
					
					ReflectorSettings.BroadcastName = Environment.MachineName;
					
					if (hasChanged)
					{
						ReflectorSettings.SaveSettings();
					}
				}
				HeaderText.Text = ReflectorSettings.BroadcastName;

				if (hasAlwaysOnTopChanged == true && DeviceWindow.OpenDeviceWindows != null && DeviceWindow.OpenDeviceWindows.Count > 0)
				{
					foreach (DeviceWindow deviceWindowTemp in DeviceWindow.OpenDeviceWindows.Values)
					{
						deviceWindowTemp.Topmost = GetAlwaysOnTop();
						deviceWindowTemp.UpdateShowClientNameOption(ReflectorSettings.ShowClientName);
					}
				}
				
				// These four values are sent on every call, whether or not anything changed.
				ServerWrapper.SetDefaultScaling(ReflectorSettings.DefaultScale);
				ServerWrapper.SetShowFrame(ReflectorSettings.ShowFrame);
				ServerWrapper.SetUseDesktopForFullscreenBackground(ReflectorSettings.UseDesktopBackground);
				ServerWrapper.SetLaunchAtLogin(ReflectorRegistrySettings.LaunchAtLogin);

				// Backgrounds are refreshed only while in full screen, because only then are they
				// open.
				if (IsFullScreen == true)
				{
					FullScreenBackgroundWindow.RefreshFullscreenBackgrounds();
				}
				
				ServerWrapper.EndTransaction();
			}
			
			internal void SetVoiceOverVolume(double volume)
			{
				ServerWrapper.SetVoiceOverVolume(volume);
			}
			#endregion
			
			#region Switching tabs
			private void ShowAboutWindow()
			{
				Logger.I(TAG, "About window opened");

				// Created lazily and reused. The Closed handler is subscribed once, at creation.
				if (AboutWindowInstance == null)
				{
					AboutWindowInstance = new AboutWindow();
					AboutWindowInstance.Closed += AboutWindowInstance_Closed;
				}

				// Owner is this window if it is visible, otherwise ParentWindow if that is
				// visible. If neither is visible, Owner keeps whatever value it already had.
				if (this.IsVisible == true)
				{
					AboutWindowInstance.Owner = this;
				}
				else if (ParentWindow != null && ParentWindow.IsVisible == true)
				{
					AboutWindowInstance.Owner = ParentWindow;
				}
				AboutWindowInstance.Show();
				AboutWindowInstance.Activate();
			}
			#endregion
			
			#region Showing special button context menus
			private void ShowFrame(Device device, bool showFrame, bool sendUpdateToServer)
			{
				// Only devices with an open window are affected. Others are silently skipped.
				if (DeviceWindow.OpenDeviceWindows.ContainsKey(device.ClientIndex))
				{
					DeviceWindow.OpenDeviceWindows[device.ClientIndex].ExecuteShowFrameCommand(showFrame, sendUpdateToServer);
				}
			}
			#endregion
			
			#region Showing other windows
			private void ShowMicrophoneButtonContextMenu()
			{
				// The menu is cleared on MicrophoneButton but attached to
				// MicrophoneSelectionButton. It is rebuilt on every call and opened from code
				// rather than by a right-click.
				if (MicrophoneButton.ContextMenu != null)
				{
					MicrophoneButton.ContextMenu = null;
				}
				
				ContextMenu headerAudioContextMenu = GenerateHeaderAudioContextMenu(new RoutedEventHandler(AudioMenuItem_Click), new RoutedPropertyChangedEventHandler<double>(VoiceOverVolumeSlider_ValueChanged));
				
				
				MicrophoneSelectionButton.ContextMenu = headerAudioContextMenu;
				
				MicrophoneSelectionButton.ContextMenu.IsOpen = true;
			}

            public void ShowMouseCursor(bool show)
            {
                // If the dictionary is null, even the main window's cursor is left unchanged.
                if (DeviceWindow.OpenDeviceWindows == null)
				{
					return;
				}
				
                if (show == true)
                {
                    // A null Cursor makes WPF fall back to the default cursor. Cursors.None hides
                    // it.
                    this.Cursor = null;
                }
                else
                {
                    this.Cursor = Cursors.None;
                }

                FullScreenBackgroundWindow.SetShowMouseCursor(show);
				
				foreach (DeviceWindow deviceWindowTemp in DeviceWindow.OpenDeviceWindows.Values)
				{
					deviceWindowTemp.ShowMouseCursor(show);
				}
            }			
			
			/// <summary>
			/// Rebuilt on every call so the check marks match the current IsSelected values. Each
			/// item's Tag carries its device for WebcamMenuItem_Click. With no devices, the menu
			/// opens empty, without even the separator.
			/// </summary>
			private void ShowWebcamButtonContextMenu()
			{
				if (WebcamButton.ContextMenu != null)
				{
					WebcamButton.ContextMenu = null;
				}
				
				ContextMenu webcamContextMenu = new ContextMenu();
				
				// Add devices
				List<RFWinWebcamDevice> webcamDevices = GetWebcamDevices();
				if (webcamDevices != null && webcamDevices.Count > 0)
				{
					webcamContextMenu.Items.Add(new Separator());
					foreach (RFWinWebcamDevice webcamDevice in webcamDevices)
					{
						MenuItem webcamMenuItem = new MenuItem();
						webcamMenuItem.IsCheckable = true;
						webcamMenuItem.IsChecked = webcamDevice.IsSelected;
						webcamMenuItem.Header = webcamDevice.Name;
						webcamMenuItem.Tag = webcamDevice;
						webcamMenuItem.Click += new RoutedEventHandler(WebcamMenuItem_Click);
						
						webcamContextMenu.Items.Add(webcamMenuItem);
					}
				}
				
				WebcamSelectionButton.ContextMenu = webcamContextMenu;
				WebcamSelectionButton.ContextMenu.IsOpen = true;
			}
			#endregion
			
			#region Showing/closing main window
			private void ShowHelp()
			{
				// Process.Start with a URL hands it to the system's default handler.
				System.Diagnostics.Process.Start(App.GetHelpUrl());
			}
			
			internal void ShowMenu()
			{
				ShowMenu(false);
			}
			
			internal void ShowMenu(bool keepMinimized)
			{
				// Nothing is shown while the application is closing.
				if (MainWindow.IsReflectorClosing)
				{
					return;
				}
				
				// AbortShowWindow is one-shot. It cancels exactly one show request and is then
				// reset.
				if (AbortShowWindow == true)
				{
					Logger.I(TAG, "[UX] [MNWND] Aborted showing main window");
					
					AbortShowWindow = false;
					
					return;
				}
				
				Logger.I(TAG, "[UX] [MNWND] Main window opening");
				
				UpdateQuickConnectCode();
				
				this.Visibility = Visibility.Visible;
				
				RefreshConnectedDevicesList();
				
				// If Show or Activate throws, the method returns before Topmost and
				// IsWindowShowing are updated.
				try
				{
					Show();
					if (keepMinimized == true)
					{
						WindowState = WindowState.Minimized;
					}
					else
					{
						Activate();
						WindowState = WindowState.Normal;
					}
				}
				catch (Exception ex)
				{
					Logger.E(TAG, "[UX] [MNWND] Unable to show main window.  Exception: " + ex.Message);
					return;
				}
				
				this.Topmost = GetAlwaysOnTop();
				
				// A minimized show does not count as showing, so IsWindowShowing stays unset.
				if (keepMinimized == false)
				{
					IsWindowShowing = true;
				}
			}
			
			private void ShowOnscreenCodeWindow(string onscreenCode, bool isModerator)
			{
				// Moderator codes go to a different window, and the field below is not touched.
				if (isModerator)
				{
					ShowDittoOnscreenCodeWindow(onscreenCode);
					return;
				}

				// On first use the window is created with a null screen argument. Later calls only
				// replace the code shown in the existing window.
				if (OnscreenCodeWindowInstance == null)
				{
					System.Windows.Forms.Screen screen = null;

					OnscreenCodeWindowInstance = new ReflectorOnscreenCodeWindow(onscreenCode, screen);
					if (this.IsVisible == true)
					{
						OnscreenCodeWindowInstance.Owner = this;
					}
					OnscreenCodeWindowInstance.Closed += OnscreenCodeWindowInstance_Closed;
				}
				else
				{
					OnscreenCodeWindowInstance.SetCode(onscreenCode);
				}
				
				// Topmost is re-applied on every call.
				OnscreenCodeWindowInstance.Topmost = true;
				
				OnscreenCodeWindowInstance.Show();
			}

			private void ShowPreferencesWindow()
			{
				Logger.I(TAG, "[UX] [PREFS] Opening Preferences window.");
				
				if (PreferencesWindowInstance == null)
				{
					PreferencesWindowInstance = new PreferencesWindow();
					PreferencesWindowInstance.Closed += PreferencesWindowInstance_Closed;
				}
				
				// Unlike the about window, there is no ParentWindow fallback, so Owner keeps its
				// previous value when this window is hidden.
				if (this.IsVisible == true)
				{
					PreferencesWindowInstance.Owner = this;
				}
				
				PreferencesWindowInstance.Show();
				PreferencesWindowInstance.Activate();
			}

			private void ShowPromptToApproveWindow(Device device)
			{				
				if (device == null)
				{
					return;
				}
				
				Logger.I(TAG, "[UX] [APRVPRMT] Prompting user to approve device " + device.Name);
				
				// Set before the prompt appears, so the device's window waits for a pixel buffer
				// while approval is pending.
				device.WindowShouldWaitForPixelBuffer = true;
				
				// One prompt window collects every pending device. Later devices are added to it
				// instead of opening new windows.
				if (DevicePromptWindowInstance == null)
				{
					DevicePromptWindowInstance = new DevicePromptWindow(device);
					if (this.IsVisible == true)
					{
						DevicePromptWindowInstance.Owner = this;
					}
					DevicePromptWindowInstance.Closed += DevicePromptWindowInstance_Closed;
				}
				else
				{
					DevicePromptWindowInstance.AddDevice(device);
				}
				
				DevicePromptWindowInstance.Show();
				DevicePromptWindowInstance.Activate();
			}

			internal void ShowQuickConnectWindow()
			{
				// Without a network nothing is shown, and no code or QR image is fetched.
				if (NetworkInterface.GetIsNetworkAvailable() == false)
				{
					return;
				}

				UpdateQuickConnectCode();
				string quickConnectCode = QuickConnectCode;


 				byte[] pixelBuffer = null;
				int bitmapWidth = 0, bitmapHeight = 0;
				// The wrapper fills the buffer and the dimensions by ref.
				ServerWrapper.GetQuickConnectQRPixels(ref pixelBuffer, ref bitmapWidth, ref bitmapHeight);

				WriteableBitmap imageSource = new WriteableBitmap(bitmapWidth, bitmapHeight, 96, 96, PixelFormats.Bgr32, null);
				// Bgr32 uses 4 bytes per pixel, so the stride is 4 * width. A 200 x 200 image
				// needs an 800-byte stride and a buffer of 160000 bytes, and WritePixels throws if
				// the buffer is shorter.
				imageSource.WritePixels(new Int32Rect(0, 0, bitmapWidth, bitmapHeight), pixelBuffer, 4 * bitmapWidth, 0);
				
				if (QuickConnectWindowInstance == null)
				{
					QuickConnectWindowInstance = new QuickConnectWindow();

					if (this.IsVisible == true)
					{
						QuickConnectWindowInstance.Owner = this;
					}
					QuickConnectWindowInstance.Topmost = true;
					QuickConnectWindowInstance.Closed += QuickConnectWindowInstance_Closed;
				}
				// The code and the image are refreshed on every call, even when the window already
				// exists. The server is then told the window is showing.
				QuickConnectWindowInstance.SetQuickConnectCode(quickConnectCode);
				QuickConnectWindowInstance.SetQRCodeImageSource(imageSource);
				QuickConnectWindowInstance.Show();
				ServerWrapper.SetShowQuickConnectWindow(true);
			}
			#endregion

			#region Showing Remote Pairing windows
			private void ShowRemotePairingWindow(string deviceName, int deviceId)
			{
				// A null name shows nothing, and any open pairing window stays as it is.
				if (deviceName == null)
				{
					return;
				}

				// Unlike the other windows, a new instance is created on each call. Any earlier
				// one is closed first, and the Closed handler clears the field so a closed window
				// is never reused.
				CloseRemotePairingWindow();
				
				RemotePairingWindowInstance = new RemotePairingWindow(SquirrelsWPFObjects.SquirrelsConversion.ConvertSpecialChars(deviceName), deviceId);
				RemotePairingWindowInstance.Closed += (sender, e) => { RemotePairingWindowInstance = null; };
				if (this.IsVisible == true)
				{
					RemotePairingWindowInstance.Owner = this;
				}
				RemotePairingWindowInstance.Show();
			}
			#endregion
		}
		#endregion
}
