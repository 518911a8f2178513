/*
 * Static helpers on the main window that forward UI actions to the shared ServerWrapper and keep
 * window state, ReflectorSettings and device lists in step with it. The renderer calls are thin
 * pass-throughs, and several of them do nothing unless App.UseClassicRenderer is set. Audio and
 * webcam source selection updates the IsSelected flags, toggles voiceover or the webcam, and saves
 * the chosen Id or "[NULL]" to settings. Recording, screenshots and prompt results go through the
 * wrapper first and then refresh the main window or device windows. Audio input devices are
 * re-synced from the wrapper by stamping each device seen in a pass.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

using SquirrelsWPFControls;
using SquirrelsWPFObjects;


using RFServerWrapper;

using Squirrels;

using System.Windows.Forms;

namespace Reflector
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window, IRFServerWrapperCallback, ISQLicenseValidationCallback
	{
		/// <summary>
		/// Passes the size straight to the wrapper's mirroring renderer and returns its success
		/// flag unchanged.
		/// </summary>
		internal static bool RendererMirroringSetSize(int clientIndex, int width, int height)
		{
			return ServerWrapper.RendererMirroringSetWindowSize(clientIndex, width, height);
		}

		/// <summary>
		/// Only the classic renderer has a lock to release, so with any other renderer this call
		/// does nothing.
		/// </summary>
		internal static void RendererUnlock(RFServerWrapper.RFWinClientConnection client)
		{
			if (App.UseClassicRenderer == false)
			{
				return;
			}

			ServerWrapper.RendererUnlock(client);
		}

		internal static void RendererVideoForceRebuild(int clientIndex)
		{
			ServerWrapper.RendererVideoForceRebuild(clientIndex);
		}

		/// <summary>
		/// The wrapper fills the pointer by ref; if it leaves it untouched, the caller gets
		/// IntPtr.Zero.
		/// </summary>
		internal static IntPtr RendererVideoGetBackBuffer(int clientIndex)
		{
			IntPtr bufferPtr = IntPtr.Zero;
			ServerWrapper.RendererVideoGetBackBuffer(clientIndex, ref bufferPtr);

			return bufferPtr;
		}

		/// <summary>
		/// Reports false when the classic renderer is off, so callers never see a dirty back buffer
		/// in that mode.
		/// </summary>
		internal static bool RendererVideoGetBackBufferDirty(RFWinClientConnection client)
		{
			if (App.UseClassicRenderer == false)
			{
				return false;
			}

			return ServerWrapper.RendererVideoGetBackBufferDirty(client);
		}

		internal static bool RendererVideoRender(int clientIndex)
		{
			return ServerWrapper.RendererVideoRender(clientIndex);
		}

		/// <summary>
		/// Render requests are forwarded only for the classic renderer and are ignored otherwise.
		/// </summary>
		internal static void RendererVideoRequestRender(RFWinClientConnection client)
		{
			if (App.UseClassicRenderer == false)
			{
				return;
			}

			ServerWrapper.RendererVideoRequestRender(client);
		}

		internal static bool RendererVideoSetAdapterPoint(int clientIndex, int xPoint, int yPoint)
		{
			return ServerWrapper.RendererVideoSetAdapterPoint(clientIndex, xPoint, yPoint);
		}

		internal static bool RendererVideoSetSize(int clientIndex, int width, int height)
		{
			return ServerWrapper.RendererVideoSetWindowSize(clientIndex, width, height);
		}

		/// <summary>
		/// Builds the include and priority lists by matching each known interface's Id against the
		/// given keys. Output order follows NetworkInterfaces.Values, not the key lists. Example:
		/// interfaces A, B, C with includeKeys [C, A] and priorityKeys [C] yield included [A, C]
		/// and prioritized [C].
		/// </summary>
		internal static void SaveNetworkInterfaces(List<string> includeKeys, List<string> priorityKeys)
		{
			Logger.I(TAG, "[UX] Saving network interfaces");
			List<RFWinNetworkInterface> includedInterfaces = null;
			List<RFWinNetworkInterface> prioritizedInterfaces = null;
			// When specific interfaces are off or none are known, both lists stay null rather than
			// empty.
			if (ReflectorSettings.UseSpecificNetworkInterfaces && NetworkInterfaces != null && NetworkInterfaces.Count > 0)
			{
				foreach (RFNetworkInterface networkInterface in NetworkInterfaces.Values)
				{
					if (includeKeys != null && includeKeys.Contains<string>(networkInterface.Id))
					{
						if (includedInterfaces == null)
						{
							includedInterfaces = new List<RFWinNetworkInterface>();
						}
						includedInterfaces.Add(networkInterface.NativeInterface);
						Logger.I(TAG, "[UX] [PREFS] Setting enabled interface: " + networkInterface.NativeInterface.ToString());
					}
					if (priorityKeys != null && priorityKeys.Contains<string>(networkInterface.Id))
					{
						if (prioritizedInterfaces == null)
						{
							prioritizedInterfaces = new List<RFWinNetworkInterface>();
						}
						prioritizedInterfaces.Add(networkInterface.NativeInterface);
						Logger.I(TAG, "[UX] [PREFS] Setting priority interface: " + networkInterface.NativeInterface.ToString());
					}
				}
			}
			// Always called, so null lists reach the wrapper whenever nothing matched or the
			// setting is off.
			ServerWrapper.SetNetworkInterfaces(includedInterfaces, prioritizedInterfaces);
		}

		internal static void SeekVideo(Device device, double time)
		{
			MainWindow.MainWindowInstance.SeekVideoForDevice(device, time);
		}

		internal static void SetForcedOrientation(Device device, RFServerWrapperDeviceOrientation forcedOrientation, RFServerWrapperCurrentlyStreaming currentlyStreaming)
		{
			ServerWrapper.SetClientForcedOrientation(device.Client, forcedOrientation, currentlyStreaming);
		}

		/// <summary>
		/// Stores the flag, flips the microphone indicator and its tooltip, starts or stops
		/// voiceover capture, then lets every open device window refresh its recording indicator.
		/// </summary>
		internal static void SetIsVoiceOverOn(bool isVoiceOverOn)
		{
			IsVoiceOverOn = isVoiceOverOn;
			if (isVoiceOverOn)
			{
				// Voice over turned ON
				MainWindowInstance.MicrophoneButtonOnImage.Visibility = Visibility.Visible;
				MainWindowInstance.MicrophoneButtonOnImage.ToolTip = "Disable voiceover";
				// With no audio source selected, this stops voiceover in the wrapper instead of
				// starting it, even though the flag and image say it is on.
				StartRecordingVoiceOver();
			}
			else
			{
				// Voice over turned OFF
				MainWindowInstance.MicrophoneButtonOnImage.Visibility = Visibility.Hidden;
				MainWindowInstance.MicrophoneButtonOnImage.ToolTip = "Enable voiceover";
				StopRecordingVoiceOver();
			}

			if (DeviceWindow.OpenDeviceWindows != null && DeviceWindow.OpenDeviceWindows.Count > 0)
			{
				foreach (DeviceWindow deviceWindow in DeviceWindow.OpenDeviceWindows.Values)
				{
					deviceWindow.RefreshVoiceRecordingState();
				}
			}
		}

		/// <summary>
		/// Mirrors SetIsVoiceOverOn for the webcam, except that no device windows are refreshed.
		/// </summary>
		internal static void SetIsWebcamOn(bool isWebcamOn)
		{
			IsWebcamOn = isWebcamOn;
			if(isWebcamOn)
			{
				MainWindowInstance.WebcamButtonWebcamOnImage.Visibility = Visibility.Visible;
				StartWebcam();
				MainWindowInstance.WebcamButtonWebcamOnImage.ToolTip = "Disable webcam";
			}
			else
			{
				MainWindowInstance.WebcamButtonWebcamOnImage.Visibility = Visibility.Hidden;
				StopWebcam();
				MainWindowInstance.WebcamButtonWebcamOnImage.ToolTip = "Enable webcam";
			}
		}

		/// <summary>
		/// Unlike the webcam setter, this runs in full even when the same source is passed again,
		/// so it re-saves settings every time.
		/// </summary>
		internal static void SetSelectedAudioSource(RFWinAudioInputDevice audioSource)
		{
			Logger.I(TAG, "Audio source selected: " + (audioSource == null ? "null" : audioSource.Name.ToString()));

			SelectedAudioInputDevice = audioSource;
			if (audioSource == null)
			{
				// Clearing the source also turns voiceover off, which hides the indicator and
				// stops capture.
				SetIsVoiceOverOn(false);

				foreach (RFWinAudioInputDevice eachDevice in AudioInputDevices.Values)
				{
					eachDevice.IsSelected = false;
				}
			}
			else
			{
				audioSource.IsSelected = true;

				// Selection is compared by Id, so at most one tracked entry keeps IsSelected; the
				// passed object is set first in case it is not the tracked instance.
				foreach (RFWinAudioInputDevice eachDevice in AudioInputDevices.Values)
				{
					if (eachDevice.Id != audioSource.Id)
					{
						eachDevice.IsSelected = false;
					}
				}

				// Shows the indicator again when voiceover was already on before the source
				// changed.
				if (IsVoiceOverOn)
				{
					MainWindowInstance.MicrophoneButtonOnImage.Visibility = Visibility.Visible;
				}
			}

			if (audioSource == null)
			{
				// "[NULL]" is written as the stored marker for "no device", since a null Id cannot
				// be saved.
				ReflectorSettings.LastRecordingInputDevice = "[NULL]";
			}
			else
			{
				ReflectorSettings.LastRecordingInputDevice = audioSource.Id;
			}
			ReflectorSettings.SaveSettings();
		}

		/// <summary>
		/// Passing the current selection again returns at once, so the wrapper is not reconfigured
		/// and settings are not rewritten.
		/// </summary>
		internal static void SetSelectedWebcamSource(RFWinWebcamDevice webcamSource)
		{
			if(SelectedWebcamDevice == webcamSource)
			{
				return;
			}

			SelectedWebcamDevice = webcamSource;
			// The wrapper is told before the UI is updated, and it receives null as well when the
			// selection is cleared.
			ServerWrapper.SetCameraCaptureDevice(webcamSource);

			if (webcamSource == null)
			{
				SetIsWebcamOn(false);

				foreach (RFWinWebcamDevice eachDevice in WebcamDevices.Values)
				{
					eachDevice.IsSelected = false;
				}
			}
			else
			{
				webcamSource.IsSelected = true;

				foreach (RFWinWebcamDevice eachDevice in WebcamDevices.Values)
				{
					if (eachDevice.Id != webcamSource.Id)
					{
						eachDevice.IsSelected = false;
					}
				}

				if (IsWebcamOn)
				{
					MainWindowInstance.WebcamButtonWebcamOnImage.Visibility = Visibility.Visible;
				}
			}

			if (webcamSource == null)
			{
				ReflectorSettings.LastWebcamDevice = "[NULL]";
			}
			else
			{
				ReflectorSettings.LastWebcamDevice = webcamSource.Id;
			}
			ReflectorSettings.SaveSettings();
		}

		/// <summary>
		/// Writes go nowhere, with no error, when the key is null or empty or when no wrapper
		/// exists yet. A null value is stored as an empty string.
		/// </summary>
		internal static void SetValueInKVStore(string key, string value, bool useSecure = true, bool deferPersist = false)
		{
			if(string.IsNullOrEmpty(key))
			{
				return;
			}

			if(ServerWrapper == null)
			{
				return;
			}

			if(value == null)
			{
				value = "";
			}

			ServerWrapper.SetValueInKVStore(key, value, useSecure, deferPersist);
		}

		/// <summary>
		/// Voiceover capture is started before the client recording when a source is selected and
		/// voiceover is on. The second argument is false only for the BestForAppStore recording
		/// mode.
		/// </summary>
		internal static void StartRecordingClient(int clientIndex)
		{
			if(SelectedAudioInputDevice != null && IsVoiceOverOn)
			{
				ServerWrapper.StartRecordingVoiceOver(SelectedAudioInputDevice.Id);
			}

			ServerWrapper.StartRecordingClient(clientIndex, ReflectorSettings.RecordingMode == ReflectorSettings.RFRecordingMode.RFRecordingModeBestForAppStore ? false : true);
			UpdateRecordingState();
		}

		internal static void StartRecordingVoiceOver()
		{
			if(SelectedAudioInputDevice == null)
			{
				ServerWrapper.StopRecordingVoiceOver();
				return;
			}

			ServerWrapper.StartRecordingVoiceOver(SelectedAudioInputDevice.Id);
		}

		private static void StartWebcam()
		{
			ServerWrapper.ToggleCameraRecording(true);
		}

		/// <summary>
		/// Keeps the stopping window in DeviceWindowThatStoppedRecording before the wrapper call.
		/// Voiceover is shared across windows, so it is stopped only when no other open window's
		/// device is still recording. Example: with windows A and B both recording, stopping A
		/// leaves voiceover running for B.
		/// </summary>
		internal static void StopRecordingClient(int clientIndex, DeviceWindow deviceWindow)
		{
			DeviceWindowThatStoppedRecording = deviceWindow;
			ServerWrapper.StopRecordingClient(clientIndex);

			// Check to see if any other windows record audio (other than the one that stopped recording)
			bool isAnotherWindowRecording = false;
			foreach (DeviceWindow deviceWindowCheck in DeviceWindow.OpenDeviceWindows.Values)
			{
				if (deviceWindowCheck != deviceWindow && deviceWindowCheck.Device != null && deviceWindowCheck.Device.IsRecording == true)
				{
					isAnotherWindowRecording = true;
					break;
				}
			}

			if (isAnotherWindowRecording == false)
			{
				ServerWrapper.StopRecordingVoiceOver();
			}

			UpdateRecordingState();
		}

		internal static void StopRecordingVoiceOver()
		{
			ServerWrapper.StopRecordingVoiceOver();
		}

		private static void StopWebcam()
		{
			ServerWrapper.ToggleCameraRecording(false);
		}

		/// <summary>
		/// A null result from the wrapper ends the method before any dialog opens. Otherwise the
		/// bytes become a BitmapFrame to be encoded as PNG.
		/// </summary>
		internal static void TakeDeviceScreenshot(int clientIndex, DeviceWindow deviceWindow)
		{
			byte[] screenshotBytes = ServerWrapper.TakeScreenshot(clientIndex);
			if(screenshotBytes == null)
			{
				return;
			}

			System.Windows.Media.Imaging.BitmapFrame imageSource = (System.Windows.Media.Imaging.BitmapFrame)SquirrelsConversion.ConvertByteArrayToImageSource(screenshotBytes);

			// Save dialog starts on the desktop with a fixed default name, PNG only, and asks
			// before overwriting.
			System.Windows.Forms.SaveFileDialog fd = new System.Windows.Forms.SaveFileDialog();
			fd.AddExtension = true;
			fd.AutoUpgradeEnabled = true;
			fd.DefaultExt = ".png";
			fd.FileName = "Reflector 4 Screenshot";
			fd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
			fd.OverwritePrompt = true;
			fd.Title = "Save Screenshot";
			fd.Filter = "PNG File (.png)|*.png";

			// Brings the device window forward when it is visible, and otherwise shows the main
			// menu, before the modal dialog opens.
			if (deviceWindow != null && deviceWindow.IsVisible)
			{
				deviceWindow.Show();
				deviceWindow.Activate();
			}
			else
			{
				MainWindowInstance.ShowMenu();
			}

			if (fd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				string filePath = fd.FileName;

				// The existing file is deleted first. If that fails, a message is shown, owned by
				// the device window when it is visible, and nothing is written.
				if (File.Exists(filePath))
				{
					try
					{
						File.Delete(filePath);
					}
					catch (Exception deleteFileException)
					{
						MessageWindow messageWindow = new MessageWindow("Could not overwrite the existing file: " + deleteFileException.Message);
						if (deviceWindow != null && deviceWindow.IsVisible)
						{
							messageWindow.Owner = deviceWindow;
						}
						messageWindow.ShowDialog();
						return;
					}
				}

				try
				{
					// FileMode.Create creates the file or truncates it, and the single frame is
					// encoded to it as PNG.
					using (FileStream stream = new FileStream(filePath, FileMode.Create))
					{
						System.Windows.Media.Imaging.PngBitmapEncoder encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
						encoder.Frames.Add(imageSource);
						encoder.Save(stream);
					}
				}
				catch (Exception e)
				{
					MessageWindow messageWindow = new MessageWindow("Unable to save screenshot: " + e.Message);
					if (deviceWindow != null && deviceWindow.IsVisible)
					{
						messageWindow.Owner = deviceWindow;
					}
					messageWindow.ShowDialog();
				}
			}
		}

		/// <summary>
		/// Re-syncs AudioInputDevices with the wrapper's current list by giving every device seen
		/// in this pass the same timestamp and then removing entries that still carry an older one.
		/// Example: tracked {A, B} and a wrapper list of {B, C} add C, refresh B, and drop A,
		/// clearing the selection first if A was selected.
		/// </summary>
		private static void UpdateAudioInputDevices()
		{
			DateTime lastUpdated = DateTime.Now;
			List<RFWinAudioInputDevice> rfAudioInputDevices = ServerWrapper.GetAudioInputDevices();
			if (rfAudioInputDevices != null && rfAudioInputDevices.Count > 0)
			{
				// Add devices that are not in the list
				foreach (RFWinAudioInputDevice nativeAudioInputDevice in rfAudioInputDevices)
				{
					// New devices start selected only when their Id matches the current selection.
					if (!AudioInputDevices.ContainsKey(nativeAudioInputDevice.Id))
					{
						if (SelectedAudioInputDevice != null && nativeAudioInputDevice.Id == SelectedAudioInputDevice.Id)
						{
							nativeAudioInputDevice.IsSelected = true;
						}
						else
						{
							nativeAudioInputDevice.IsSelected = false;
						}
						nativeAudioInputDevice.LastUpdated = lastUpdated;
						AudioInputDevices.Add(nativeAudioInputDevice.Id, nativeAudioInputDevice);
					}
					else
					{
						// The tracked instance is kept and only its name, bus and stamp change, so
						// its IsSelected and any references to it survive.
						RFWinAudioInputDevice existingAudioInputDevice = AudioInputDevices[nativeAudioInputDevice.Id];
						existingAudioInputDevice.Name = nativeAudioInputDevice.Name;
						existingAudioInputDevice.Bus = nativeAudioInputDevice.Bus;
						existingAudioInputDevice.LastUpdated = lastUpdated;
					}
				}

				// Remove devices that are no longer connected
				List<RFWinAudioInputDevice> audioInputDevicesToRemove = new List<RFWinAudioInputDevice>();
				foreach (RFWinAudioInputDevice trackedAudioInputDevice in AudioInputDevices.Values)
				{
					if (trackedAudioInputDevice.LastUpdated != lastUpdated)
					{
						audioInputDevicesToRemove.Add(trackedAudioInputDevice);
					}
				}

				if (audioInputDevicesToRemove.Count > 0)
				{
					foreach (RFWinAudioInputDevice audioInputDeviceToRemove in audioInputDevicesToRemove)
					{
						if (SelectedAudioInputDevice != null && audioInputDeviceToRemove.Id == SelectedAudioInputDevice.Id)
						{
							// Clears the selection before removing the entry, which also turns
							// voiceover off and saves "[NULL]".
							SetSelectedAudioSource(null);
						}
						AudioInputDevices.Remove(audioInputDeviceToRemove.Id);
					}
				}

				// Update button visibility status
				if (rfAudioInputDevices.Count >= 1)
				{
					MainWindowInstance.MicrophoneSelectionButton.Visibility = Visibility.Visible;
					MainWindowInstance.MicrophoneSelectionButton.IsEnabled = true;
				}
				else
				{
					MainWindowInstance.MicrophoneSelectionButton.Visibility = Visibility.Hidden;
					MainWindowInstance.MicrophoneSelectionButton.IsEnabled = false;
				}

				// A non-empty list re-enables the microphone button that the empty-list branch
				// disables.
				MainWindowInstance.MicrophoneButton.ToolTip = "Enable voiceover";
                MainWindowInstance.MicrophoneButton.IsEnabled = true;
			}
			else
			{
				// No devices at all: the selection is cleared first, so voiceover stops, then
				// tracking is emptied and the microphone controls are disabled.
				Logger.I(TAG, "No audio input devices");
				if (SelectedAudioInputDevice != null)
				{
					SetSelectedAudioSource(null);
				}
				AudioInputDevices.Clear();

				MainWindowInstance.MicrophoneButton.IsEnabled = false;
				MainWindowInstance.MicrophoneSelectionButton.Visibility = Visibility.Hidden;
				MainWindowInstance.MicrophoneSelectionButton.IsEnabled = false;
				MainWindowInstance.MicrophoneSelectionButton.ToolTip = "No microphone detected";
			}
		}

		/// <summary>
		/// Turns a prompt result into a startup visibility and either connects the device or closes
		/// it. Only Disconnected and NotYetPrompted count as not approved. ApprovedAndShown and
		/// ApprovedAndHidden map to connect-and-show and connect-and-hide, and any other result
		/// keeps the Prompt visibility.
		/// </summary>
		internal static void UpdateDeviceFromPromptWindow(Device device)
		{
			bool approved = true;

			if (device.PromptResult == Device.PromptResults.Disconnected ||
				device.PromptResult == Device.PromptResults.NotYetPrompted)
			{
				approved = false;
			}

			RFServerWrapperDeviceStartupVisibility visibility = RFServerWrapperDeviceStartupVisibility.RFServerWrapperDeviceStartupVisibilityPrompt;
			if (device.PromptResult == Device.PromptResults.ApprovedAndShown)
			{
				visibility = RFServerWrapperDeviceStartupVisibility.RFServerWrapperDeviceStartupVisibilityConnectAndShow;
			}
			if (device.PromptResult == Device.PromptResults.ApprovedAndHidden)
			{
				visibility = RFServerWrapperDeviceStartupVisibility.RFServerWrapperDeviceStartupVisibilityConnectAndHide;
			}

			// Startup visibility and the prompted list are updated even for unapproved results,
			// before the device is connected or closed.
			MainWindowInstance.SetDeviceStartupVisibility(device, visibility, true);
			MainWindowInstance.AddPromptedAndApprovedDevice(device);

			// If we ever got a prompt result, then update the device to have that information, too
			if (MainWindowInstance.ConnectedDevicesWaitingOnPrompt.ContainsKey(device.ClientIndex))
			{
				Device deviceWaitingForPrompt = MainWindowInstance.ConnectedDevicesWaitingOnPrompt[device.ClientIndex];
				deviceWaitingForPrompt.PromptResult = device.PromptResult;
				deviceWaitingForPrompt.IsPromptResultRemembered = device.IsPromptResultRemembered;
				device = deviceWaitingForPrompt;

				Logger.I(TAG, "[UX] [APRVPRMT] Removing device " + (string.IsNullOrEmpty(device.Name) ? "[null]" : device.Name) + " from list of waiting on prompt (got prompt result)");

				MainWindowInstance.ConnectedDevicesWaitingOnPrompt.Remove(device.ClientIndex);
			}

			if (approved)
			{
				MainWindowInstance.SetDeviceIsFullyConnected(device);

				MainWindowInstance.CreateOrUpdateDeviceWindow(device);
			}
			else
			{
				// Unapproved devices are disconnected by client index.
				CloseConnection(device.ClientIndex, false, device, null);
			}
		}

		/// <summary>
		/// Works as a debounce: each call stops and restarts the timer, so repeated calls within
		/// its interval lead to one tick. The force flag is only ever set here, never cleared, so a
		/// later false call cannot cancel an earlier true one. The call is ignored until the timer
		/// exists.
		/// </summary>
		internal static void UpdateDeviceWindowLayout(bool forceArrange)
		{
			if (UpdateDeviceWindowLayoutTimer == null)
			{
				return;
			}

			UpdateDeviceWindowLayoutTimer.Stop();
			if (forceArrange)
			{
				UpdateDeviceWindowLayoutForceArrange = true;
			}
			UpdateDeviceWindowLayoutTimer.Start();
		}
	}
}
