#region Using Directives

using RFServerWrapper;
using Zaltefen;
using SquirrelsWPFControls;
using SquirrelsWPFObjects;
using System;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shell;
using System.Windows.Threading;
using static Reflector.Device;
using static RFServerWrapper.RFServerWrapper;
using static RFServerWrapper.RFServerWrapperDeviceStartupVisibility;

#endregion Using Directives

namespace Reflector
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window, IRFServerWrapperCallback, ISQLicenseValidationCallback
	{
		#region Variables

		private const UInt32 DeviceTypeDirector = 0x20000000; // device type reported by a connected director
		#endregion Variables
		
		#region Callback Implementations

		#region Audio Callbacks
		public void RFServerWrapperAudioHasSongInfo(Int32 clientIndex, string artist, string album, string trackName)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {

				if (!HasConnectedDevices || !ConnectedDevices.ContainsKey(clientIndex))
				{
					return; // this device isn't connected
				}
				Device device = ConnectedDevices[clientIndex];  // get the device with the client index

				// update the properties of the connected device
				device.AudioArtist = SquirrelsConversion.ConvertSpecialChars(artist, true);
				device.AudioAlbum = SquirrelsConversion.ConvertSpecialChars(album, true);
				device.AudioTrackName = SquirrelsConversion.ConvertSpecialChars(trackName, true);

				// refresh the connected list
				RefreshConnectedDevicesList();
			}));
		}
		public void RFServerWrapperAudioHasAlbumArtwork(Int32 clientIndex, byte[] bytes)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {

				if (!HasConnectedDevices || !ConnectedDevices.ContainsKey(clientIndex))
				{
					return; // this device isn't connected
				}
				Device device = ConnectedDevices[clientIndex]; // get the device with the client index

				device.AlbumArtworkImageSource = SquirrelsConversion.ConvertByteArrayToImageSource(bytes); // update the connected device with the album artwork

				// refresh the connected list
				RefreshConnectedDevicesList();
			}));
		}
		#endregion Audio Callbacks

		#region Client Callbacks
		public void RFServerWrapperClientDidChangeStreamingState(Int32 clientIndex, Int32 currentlyStreaming)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {

				if (!HasConnectedDevices || !ConnectedDevices.ContainsKey(clientIndex))
				{
					return; // this device isn't connected
				}

				RFServerWrapperCurrentlyStreaming streamingState = (RFServerWrapperCurrentlyStreaming)currentlyStreaming;

				Device device = ConnectedDevices[clientIndex]; // get the device with the client index

				if (string.IsNullOrEmpty(device.Id))
				{
					Logger.I(TAG, "Device doesn't have ID. Attempt to retrieve");
					device.Client.UpdateClientId();
				}

				if (streamingState == RFServerWrapperCurrentlyStreaming.RFServerWrapperCurrentlyNotStreaming)
				{
					RefreshConnectedDevicesList(); // since the device is disconnecting, force refresh the connected list to update the bottom notification bar
				}

				DeviceWindow.SetStreamingState(clientIndex, streamingState); // set the streaming state of device window
			}));
		}
		public void RFServerWrapperClientDidConnect(RFWinClientConnection clientConnection)
		{
			if ((UInt32)clientConnection.DeviceType == DeviceTypeDirector)
				return;
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				
				if (string.IsNullOrEmpty(clientConnection.Id))
				{
					// not having this id is a big problem. Try to retrieve it.
					Logger.I(TAG, "Device doesn't have ID. Attempt to retrieve");
					clientConnection.UpdateClientId();

					// check if id was loaded
					if (string.IsNullOrEmpty(clientConnection.Id))
					{
						Logger.I(TAG, "Device still doesn't have ID");
					}
				}

				if (!ReflectorSettings.DisableScreensaver)
				{
					RefreshSleepState(true); // refresh the sleep state (turn screensaver off)
				}

				// check if the device is allowed to connect to the device list
				AttemptToConnectDevice(clientConnection);
			}));
		}
		public void RFServerWrapperClientDidDisconnect(Int32 index)
		{
			if (IsReflectorClosing)
			{
				return; // don't try to update the UX if the app is closing
			}
			// check if the app is still running
			if (Application.Current != null)
			{
				Application.Current.Dispatcher.Invoke(new Action(() => {
					Logger.I(TAG, "[UX] Client " + index + " did disconnect"); // log the status

					CloseConnection(index, true); // close any open device windows

					if (!ReflectorSettings.DisableScreensaver)
					{
						RefreshSleepState(false); // refresh the sleep state (turn screensaver on)
					}

					RefreshConnectedDevicesList(true); // refresh the connected devices list
				}));
			}
		}
		public void RFServerWrapperClientNameChanged(int clientIndex)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {

				if (!HasConnectedDevices || !ConnectedDevices.ContainsKey(clientIndex))
				{
					return; // this device isn't connected
				}

				// get the device with the client index
				Device device = ConnectedDevices[clientIndex];

				Logger.V(TAG, "[UX] Client " + clientIndex + " name changed");
				device.UpdateName(); // update the device name

				// check if there are any open device windows
				if (DeviceWindow.OpenDeviceWindows == null || DeviceWindow.OpenDeviceWindows.Count < 1 || !DeviceWindow.OpenDeviceWindows.ContainsKey(clientIndex))
				{
					return; // there are no open device windows
				}
				DeviceWindow.OpenDeviceWindows[clientIndex].UpdateDeviceName(null); // update the device name on the open device window
			}));
		}
		public void RFServerWrapperClientWantsVisibilityPermission(RFWinClientConnection clientConnection)
		{
			if (ReflectorSettings.OnConnection != RFServerDevicePromptEnable)
			{
				// the director doesn't need to prompt so return
				// the director should have shown the device
				return;
			}

			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => {
				Logger.I(TAG, "[UX] [APRVPRMT] Client " + clientConnection.Index + " wants visibility permission");
				CheckDeviceStartupVisibility(clientConnection);
			}));
		}
		#endregion Client Callbacks

		#region Director Callbacks
		public void RFServerWrapperDidStart()
		{
			// the director has started the server
			// store the current state of all the network interfaces cards
			// when they change, the director will notify us
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				StoreStateOfBroadcastNetworkInterfaces();
			}));
		}
		public void RFServerWrapperDisableFullscreen()
		{
			Application.Current.Dispatcher.Invoke(new Action(() => {
				SetFullScreen(false);
			}));
		}
		public void RFServerWrapperEnableFullscreen()
		{
			Application.Current.Dispatcher.Invoke(new Action(() => {
				SetFullScreen(true);
			}));
		}
		#endregion Director Callbacks

		#region General Callbacks

		public void RFServerAudioInputDeviceUpdated()
		{
			UpdateAudioInputDevices();
		}
		#endregion General Callbacks

		#region License Callbacks

		public void RFServerWrapperInvalidateTrial()
		{
			Application.Current.Dispatcher.Invoke(new Action(() => {
				ReflectorRegistrySettings.ForceExpireLicense(); // expire the stored license
				ReflectorLicense.ExpireTrial(); // expire the trial

				if (ImportSettingsMessageWindow != null)
				{
					ImportSettingsMessageWindow.Close(); // close the import settings message
				}
			}));
		}
		public void RFServerWarapperLicenseClearErrorMessage()
		{
			if (TrialWindowInstance != null)
			{
				TrialWindowInstance.ShowErrorMessage(null); // clear the error message on the trial window
			}
		}
		public void RFServerWrapperLicenseForWrongOS()
		{
			Application.Current.Dispatcher.Invoke(new Action(() => {
				string message = "The key you entered is for activation on a different operating system.";

				// show the error on the trial window if it is open
				if (TrialWindowInstance != null)
				{
					TrialWindowInstance.ShowErrorMessage(message);
					return;
				}

				MessageWindow messageWindow = new MessageWindow(message);
				if (IsVisible)
				{
					messageWindow.Owner = this; // set the main window as the parent
				}
				messageWindow.ShowDialog();
			}));
		}
		public void RFServerWrapperLicenseForWrongProduct()
		{
			Application.Current.Dispatcher.Invoke(new Action(() => {
				string message = "The key you entered is for a different product.";

				// show the error on the trial window if it is open
				if (TrialWindowInstance != null)
				{
					TrialWindowInstance.ShowErrorMessage(message);
					return;
				}

				MessageWindow messageWindow = new MessageWindow(message);
				if (IsVisible)
				{
					messageWindow.Owner = this; // set the main window as the parent
				}
				messageWindow.ShowDialog();
			}));
		}
		public void RFServerWrapperLicenseForWrongVersion()
		{
			Application.Current.Dispatcher.Invoke(new Action(() => {
				string message = "The key you entered is for a different version.";

				// show the error on the trial window if it is open
				if (TrialWindowInstance != null)
				{
					TrialWindowInstance.ShowErrorMessage(message);
					return;
				}

				MessageWindow messageWindow = new MessageWindow(message);
				if (IsVisible)
				{
					messageWindow.Owner = this; // set the main window as the parent
				}
				messageWindow.ShowDialog();
			}));
		}
		#endregion License Callbacks

		#region Mirroring Callbacks
		public void RFServerWrapperHasMirroringPixelBuffer(Int32 clientIndex, bool hasMirroringPixelBuffer)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				if (!HasConnectedDevices || !ConnectedDevices.ContainsKey(clientIndex))
				{
					return; // this device isn't connected
				}

				Device device = ConnectedDevices[clientIndex];
				if (device != null) // check if the device exists
				{
					CreateOrUpdateDeviceWindow(device); // create or update the device window connected to this video stream
				}
			}));
		}
		public void RFServerWrapperHasThumbnailPreview(Int32 clientIndex, byte[] imageData)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {

				if (!HasConnectedDevices || !ConnectedDevices.ContainsKey(clientIndex))
				{
					return; // this device isn't connected
				}

				Device device = ConnectedDevices[clientIndex]; // get the device with the client index
				device.PreviewImageSource = SquirrelsConversion.ConvertByteArrayToImageSource(imageData); // update the connected device with the thumbnail preview
			}));
		}
		public void RFServerWrapperRefreshMirroringBackBuffer(Int32 clientIndex)
		{
			if (!App.UseClassicRenderer)
			{
				return;
			}
			// get the dispatcher used to update UI on main thread so we don't crash in C# when updating the UI
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => {
				if (DeviceWindow.OpenDeviceWindows == null)
				{
					return; // no device windows
				}
	
				// get the open device window with the client connected
				DeviceWindow deviceWindow = null;
				DeviceWindow.OpenDeviceWindows.TryGetValue(clientIndex, out deviceWindow);
				if (deviceWindow != null)
				{
					deviceWindow.RefreshMirroringBackBuffer(); // refresh the mirroring render target for it
				}
			}));
		}
		public void RFServerWrapperHasVideoPixelBuffer(Int32 clientIndex, bool hasVideoPixelBuffer)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				if (!HasConnectedDevices || !ConnectedDevices.ContainsKey(clientIndex))
				{
					return; // this device isn't connected
				}

				Device device = ConnectedDevices[clientIndex];
				if (device != null) // check if the device exists
				{
					CreateOrUpdateDeviceWindow(device); // create or update the device window connected to this video stream
				}
			}));
		}
		public void RFServerWrapperMirroringDidSetClientFrame(RFWinClientConnection clientConnection)
		{
			if ((UInt32)clientConnection.DeviceType == DeviceTypeDirector)
				return;
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				// get the device with the client index
				// or create a new device and update the properties if it doesn't exist
				Device device = UpdateDeviceWithClientInfo(clientConnection, Device.DeviceStates.Mirroring);

				if (device != null) // check if the device exists
				{
					if (device.Client.CurrentlyStreaming == 1)
					{
						device.Client.CurrentlyStreaming = 2; // set the device as mirroring
					}

					CreateOrUpdateDeviceWindow(device); // create or update the device window connected to this video stream
				}
				else if (ConnectedDevicesWaitingOnPrompt.ContainsKey(clientConnection.Index))
				{
					// set the current streaming state of the device so the queue can continue to the next prompting device
					Device deviceWaitingOnPrompt = ConnectedDevicesWaitingOnPrompt[clientConnection.Index];
					if (deviceWaitingOnPrompt.Client.CurrentlyStreaming == 1)
					{
						deviceWaitingOnPrompt.Client.CurrentlyStreaming = 2; // set the device as mirroring
					}
				}
			}));
		}
		#endregion Mirroring Callbacks

		#region OnScreenCode Callbacks

		public void RFServerWrapperHideOnScreenCode()
		{
			if (IsReflectorClosing)
			{
				return; // don't try to update the UX if the app is closing
			}
			Application.Current.Dispatcher.Invoke(new Action(() => {

				if (OnscreenCodeWindowInstance != null)
				{
					OnscreenCodeWindowInstance.Close(); // close the window
				}
			}));
		}
		public void RFServerWrapperShowOnScreenCode(string onscreenCode, bool isModerator)
		{
			Application.Current.Dispatcher.Invoke(new Action(() => {
				ShowOnscreenCodeWindow(onscreenCode, isModerator);
			}));
		}
		#endregion OnScreenCode Callbacks

		#region QuickConnect Callbacks

		public void RFServerWrapperHideQuickConnect()
		{
			Application.Current.Dispatcher.Invoke(new Action(() => {
				if (QuickConnectWindowInstance != null)
				{
					QuickConnectWindowInstance.Close(); // close the window
				}
			}));
		}
		public void RFServerWrapperShowQuickConnect()
		{
			Application.Current.Dispatcher.Invoke(new Action(() => {
				ShowQuickConnectWindow();
			}));
		}
		public void RFServerWrapperUpdatedNetworkList()
		{
			Application.Current.Dispatcher.Invoke(new Action(() => {
				// the network list was updated
				// update the code on the screen for quick connect
				// this wont happen without the window being open
				UpdateQuickConnectCode();
			}));
		}
		#endregion QuickConnect Callbacks

		#region Recording Callbacks

		public void RFServerWrapperRecorderChangedState(RFServerWrapperRecorderState previousState, RFServerWrapperRecorderState nextState)
		{
			string stateChange = "Recorder changed state: " + previousState.ToString().Replace("RFServerWrapperRecorderState", "") + " --> " + nextState.ToString().Replace("RFServerWrapperRecorderState", "");
			Logger.I(TAG, "[UX] [RCRD] " + stateChange);

			#region Check If Recording Is About To Start
			try
			{
				if (nextState == RFServerWrapperRecorderState.RFServerWrapperRecorderStateRecording)
				{
					Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
						Logger.V(TAG, "[UX] [RCRD] Setting up recording progress window");
						if (RecordingProgressWindowInstance == null)
						{
							RecordingProgressWindowInstance = new RecordingProgressWindow();

							// set the parent window if it is visible right now
							if (IsVisible)
							{
								RecordingProgressWindowInstance.Owner = this; // set the recording progress window parent being the main window
							}
							RecordingProgressWindowInstance.Closed += RecordingProgressWindowInstance_Closed; // get notified when the window closes
						}

						// show the recording progress window
						RecordingProgressWindowInstance.Show();
						RecordingProgressWindowInstance.Activate();
						RecordingProgressWindowInstance.Topmost = true;
					}));
				}
				else if (nextState == RFServerWrapperRecorderState.RFServerWrapperRecorderStateIdle)
				{
					Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
						if (RecordingProgressWindowInstance != null)
						{
							RecordingProgressWindowInstance.ForceClose();
						}
					}));
				}
			}
			catch (Exception e)
			{
				Logger.I(TAG, "[UX] [RCRD] Exception in recording changing state: " + e.Message);
			}
			#endregion Check If Recording Is About To Start
		}
		public void RFServerWrapperRecorderHasAuxiliaryFiles(string[] paths)
		{
			// check if the progress window is currently open (recording was saved)
			if (RecordingProgressWindowInstance != null)
			{
				Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
					RecordingProgressWindowInstance.SaveAuxiliaryFiles(paths); // send all the auxiliary files to the window to process and save
				}));
			}
		}
		public void RFServerWrapperRecorderHasFile(string path, string extension)
		{
			Logger.V(TAG, "Recording file ready to save");

			// check if the progress window is currently open (recording was saved)
			Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				if (RecordingProgressWindowInstance != null)
				{
					RecordingProgressWindowInstance.SaveFile(path, extension); // set the recording path for the window to process and save
				}
				else
				{
					Logger.V(TAG, "UNABLE TO SAVE: Recording progress window has been closed.");
				}
			}));
		}
		public void RFServerWrapperRecorderNeedsSkinTheme(string skinTheme, ref byte[] data, ref int size, ref int width, ref int height, bool smallSkin)
		{
			// Get the device frame
			DeviceFrame deviceFrame = DeviceFrame.GetDeviceFrameFromString(skinTheme);
			if (deviceFrame == null)
			{
				// setup an empty theme
				data	= null;
				size	= 0;
				width	= 0;
				height	= 0;
				return;
			}
			if (smallSkin)
			{
				ImageSource imageSource = deviceFrame.IconSource;
				BitmapSource bitmapSource = imageSource as BitmapSource;
				PngBitmapEncoder png = new PngBitmapEncoder();
				png.Frames.Add(BitmapFrame.Create(bitmapSource));

				byte[] newData = null;
				using (var ms = new MemoryStream())
				{
					png.Save(ms);
					newData = ms.ToArray();
				}
				if (newData == null)
				{
					// setup an empty theme
					data	= null;
					size	= 0;
					width	= 0;
					height	= 0;
					return;
				}

				data	= newData;
				size	= (Int32)newData.Length;
				width	= (Int32)imageSource.Width;
				height	= (Int32)imageSource.Height;
			}
			else
			{
				// Get the frame image data
				ImageSource imageSource = deviceFrame.FrameImageSource;
				BitmapFrame bitmapFrame = BitmapFrame.Create(deviceFrame.GetFrameImageSourceUri());
				int stride = bitmapFrame.PixelWidth * (bitmapFrame.Format.BitsPerPixel / 8);
				int bufferSize = stride * bitmapFrame.PixelHeight;
				byte[] bytes = new byte[bufferSize];

				// copy the pixels and swap the red and blue channels
				bitmapFrame.CopyPixels(bytes, stride, 0);
				for (int i = 0; i < bufferSize; i += 4)
				{
					byte r = bytes[i];
					bytes[i] = bytes[i + 2];
					bytes[i + 2] = r;
				}

				// set the width and height of the frame
				// set the size of the frames image in bytes
				// copy the frame image data into the data stream
				data	= bytes;
				size	= bufferSize;
				width	= bitmapFrame.PixelWidth;
				height	= bitmapFrame.PixelHeight;
			}
		}
		
		public void RFServerWrapperRecorderProgress(ulong writtenPackets, ulong totalPackets)
		{
			if (RecordingProgressWindowInstance != null)
			{
				Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
					RecordingProgressWindowInstance.progressModel.Written	= writtenPackets;
					RecordingProgressWindowInstance.progressModel.Total		= totalPackets;
				}));
			}
		}
		#endregion Recording Callbacks

		#region Remote Callbacks

		public void RFServerWrapperRemoteAuthorization(string remoteName, Int32 remoteId)
		{
			// dispatch on main thread so UI is updated properly
			Application.Current.Dispatcher.Invoke(new Action(() => {
				if (remoteId == -1)
				{
					CloseRemotePairingWindow(); // close the remote pairing window if it is open
				}
				else
				{
					ShowRemotePairingWindow(SquirrelsConversion.ConvertSpecialChars(remoteName, true), remoteId); // show the remote pairing window
				}
			}));
		}
		public void RFServerWrapperRemoteDidConnect(string remoteName, Int32 remoteIndex)
		{
			Application.Current.Dispatcher.Invoke(new Action(() => {

				RefreshPairedRemotes(); // refresh the paired remote list
				RefreshDirectorConnectedIndicator(); // refresh the director remote paired indicator
				RefreshStudentConnectedIndicator(); // refresh the student remote paired indicator
			}));
		}
		public void RFServerWrapperRemoteDidDisconnect(Int32 remoteIndex)
		{
			Application.Current.Dispatcher.Invoke(new Action(() => {
				RefreshPairedRemotes(); // refresh the paired remote list
				RefreshDirectorConnectedIndicator(); // refresh the director remote paired indicator
				RefreshStudentConnectedIndicator(); // refresh the student remote paired indicator
			}));
		}
		public void RFServerWrapperRemoteUpdateVisibility(RFWinClientConnection clientConnection)
		{
			if ((UInt32)clientConnection.DeviceType == DeviceTypeDirector)
				return;
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				if (!ServerWrapper.IsDirectorConnected())
				{
					return; // director isn't connected
				}

				Logger.I(TAG, "Remote updated device visibility");

				// get the device with the client index
				// or create a new device and update the properties if it doesn't exist
				Device device = UpdateDeviceWithClientInfo(clientConnection);

				if (device != null) // check if the device exists
				{
					SetDeviceVisibility(device, device.ClientIsVisible, false); // update the visibility of the device in the UX (director doesn't know about this)
				}
			}));
		}
		public void RFServerWrapperRemoteUpdateEmphasize(RFWinClientConnection clientConnection)
		{
			if ((UInt32)clientConnection.DeviceType == DeviceTypeDirector)
				return;
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {

				if (!ServerWrapper.IsDirectorConnected())
				{
					return; // director isn't connected
				}
				// get the device with the client index
				// or create a new device and update the properties if it doesn't exist
				Device device = UpdateDeviceWithClientInfo(clientConnection);

				if (device != null && device.IsDeviceEmphasized != clientConnection.IsEmphasized) // check if the device exists
				{
					ToggleDeviceIsEmphasized(device.ClientIndex, false); // update the emphasis of the device in the UX
				}
			}));
		}
		public void RFServerWrapperRemoteUpdateFrame(RFWinClientConnection clientConnection)
		{
			if ((UInt32)clientConnection.DeviceType == DeviceTypeDirector)
				return;
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {

				if (!ServerWrapper.IsDirectorConnected())
				{
					return; // director isn't connected
				}
				// get the device with the client index
				// or create a new device and update the properties if it doesn't exist
				Device device = UpdateDeviceWithClientInfo(clientConnection);

				if (device != null) // check if the device exists
				{
					if (device.ClientCurrentlyStreaming == RFServerWrapperCurrentlyStreaming.RFServerWrapperCurrentlyNotStreaming)
					{
						return;
					}
					SetSelectedDeviceFrame(device, DeviceFrame.GetDeviceFrameFromString(device.ClientDeviceFrameString), false); // update the frame of the device
				}
			}));
		}
		public void RFServerWrapperRemoteUpdateOrientation(RFWinClientConnection clientConnection)
		{
			if ((UInt32)clientConnection.DeviceType == DeviceTypeDirector)
				return;
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {

				if (!ServerWrapper.IsDirectorConnected())
				{
					return; // director isn't connected
				}
				// get the device with the client index
				// or create a new device and update the properties if it doesn't exist
				Device device = UpdateDeviceWithClientInfo(clientConnection);

				if (device != null) // check if the device exists
				{
					// check if a device window is open
					if (DeviceWindow.OpenDeviceWindows == null || !DeviceWindow.OpenDeviceWindows.ContainsKey(device.ClientIndex))
					{
						return; // the device doesn't have a window to show
					}

					// we have to check the window to see if it is native forcing
					// if it's native forcing, we can't update it because it will render in portrait
					bool isForcingOrientation = (device.ClientForcedOrientation != RFServerWrapperDeviceOrientation.kRFServerWrapperOrientationNotForced);
					RFServerWrapperDeviceOrientation orientation = device.ClientOrientation;

					// check if we are forcing the orientation
					// if this is true, we will set it to be what we are forcing it as
					if (isForcingOrientation)
					{
						orientation = device.ClientForcedOrientation;
					}

					// update the device window with the new orientation
					DeviceWindow.OpenDeviceWindows[device.ClientIndex].SetOrientation(orientation, isForcingOrientation);
				}
			}));
		}
		public void RFServerWrapperRemoteUpdateScale(RFWinClientConnection clientConnection)
		{
			if ((UInt32)clientConnection.DeviceType == DeviceTypeDirector)
				return;
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {

				if (!ServerWrapper.IsDirectorConnected())
				{
					return; // director isn't connected
				}
				// get the device with the client index
				// or create a new device and update the properties if it doesn't exist
				Device device = UpdateDeviceWithClientInfo(clientConnection);

				if (device != null) // check if the device exists
				{
					// check if a device window is open
					if (DeviceWindow.OpenDeviceWindows == null || !DeviceWindow.OpenDeviceWindows.ContainsKey(device.ClientIndex))
					{
						return; // the device doesn't have a window to show
					}

					// force update the open device window with the new scaling
					DeviceWindow.OpenDeviceWindows[device.ClientIndex].SetSelectedDeviceScaling((RFWinLayoutScaleMode)device.ClientScaleMode, true);
				}
			}));
		}
		public void RFServerWrapperRemoteUpdateRecording(RFWinClientConnection clientConnection)
		{
			if ((UInt32)clientConnection.DeviceType == DeviceTypeDirector)
				return;
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {

				if (!ServerWrapper.IsDirectorConnected())
				{
					return; // director isn't connected
				}
				// get the device with the client index
				// or create a new device and update the properties if it doesn't exist
				Device device = UpdateDeviceWithClientInfo(clientConnection);

				if (device != null) // check if the device exists
				{
					// check if a device window is open
					if (DeviceWindow.OpenDeviceWindows == null || !DeviceWindow.OpenDeviceWindows.ContainsKey(device.ClientIndex))
					{
						return; // the device doesn't have a window to show
					}

					// update the open device window with whether it wants to be recorded
					DeviceWindow.OpenDeviceWindows[device.ClientIndex].SetWantsToBeRecording(clientConnection.WantsToBeRecording);
				}
			}));
		}
		public void RFServerWrapperRemoteUpdateStartupVisibility(RFWinClientConnection clientConnection)
		{
			if ((UInt32)clientConnection.DeviceType == DeviceTypeDirector)
				return;
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				if (!ServerWrapper.IsDirectorConnected())
				{
					return; // director isn't connected
				}

				// the remote changed whether it wants to be visible at startup
				// set preferred visibility by remote
				Device device = new Device();
				ConnectedDevicesWaitingOnPrompt.TryGetValue(clientConnection.Index, out device);
				if (device == null)
				{
					return; // no device waiting on a prompt
				}

				if (ReflectorSettings.OnConnection == RFServerDevicePromptEnable && DevicePromptWindowInstance != null)
				{
					switch ((RFServerWrapperDeviceStartupVisibility)clientConnection.ClientDeviceStartupVisibility)
					{
						case RFServerDevicePromptAlwaysShow:
							DevicePromptWindowInstance.SetPromptChoice(device, PromptResults.ApprovedAndShown);
							break;
						case RFServerDevicePromptAlwaysHide:
							DevicePromptWindowInstance.SetPromptChoice(device, PromptResults.ApprovedAndHidden);
							break;
					}
				}
			}));
		}
		public void RFServerWrapperRemoteUpdateClientName(RFWinClientConnection clientConnection)
		{
			if ((UInt32)clientConnection.DeviceType == DeviceTypeDirector)
				return;
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				if (!ServerWrapper.IsDirectorConnected())
				{
					return; // director isn't connected
				}
				// get the device with the client index
				// or create a new device and update the properties if it doesn't exist
				Device device = UpdateDeviceWithClientInfo(clientConnection);

				if (device != null) // check if the device exists
				{
					// check if a device window is open
					if (DeviceWindow.OpenDeviceWindows == null || !DeviceWindow.OpenDeviceWindows.ContainsKey(device.ClientIndex))
					{
						return; // the device doesn't have a window to show
					}

					// update the open device window with the new name
					DeviceWindow.OpenDeviceWindows[device.ClientIndex].UpdateDeviceName(clientConnection.Name);
				}
			}));
		}
		public void RFServerWrapperRemoteLayoutUpdate()
		{
			ServerWrapper.IsDirectorConnected();
		}
		#endregion Remote Callbacks

		#region Renderer Callbacks
		public void RFServerWrapperRendererHasRendered(Int32 clientIndex)
		{
			if (!App.UseClassicRenderer)
			{
				return;
			}
			// get the dispatcher used to update UI on main thread so we don't crash in C# when updating the UI
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => {
				if (DeviceWindow.OpenDeviceWindows == null)
				{
					return; // no device windows
				}

				// get the open device window with the client connected
				DeviceWindow deviceWindow = null;
				DeviceWindow.OpenDeviceWindows.TryGetValue(clientIndex, out deviceWindow);
				if (deviceWindow != null && deviceWindow.IsWaitingOnNativeForcedOrientation)
				{
					// we are done waiting. We recieved the new frame.
					deviceWindow.IsWaitingOnNativeForcedOrientation = false;
				}
			}));
		}
		#endregion Renderer Callbacks

		#region Video Callbacks
		public void RFServerWrapperRefreshVideoBackBuffer(Int32 clientIndex)
		{
			if (!App.UseClassicRenderer)
			{
				return;
			}
			// get the dispatcher used to update UI on main thread so we don't crash in C# when updating the UI
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => {
				if (DeviceWindow.OpenDeviceWindows == null)
				{
					return; // no device windows
				}

				// get the open device window with the client connected
				DeviceWindow deviceWindow = null;
				DeviceWindow.OpenDeviceWindows.TryGetValue(clientIndex, out deviceWindow);
				if (deviceWindow != null)
				{
					deviceWindow.RefreshVideoBackBuffer(); // refresh the video render target for it
				}
			}));
		}
		public void RFServerWrapperVideoDidSetClientFrame(RFWinClientConnection clientConnection)
		{
			if ((UInt32)clientConnection.DeviceType == DeviceTypeDirector)
				return;
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				// get the device with the client index
				// or create a new device and update the properties if it doesn't exist
				Device device = UpdateDeviceWithClientInfo(clientConnection, Device.DeviceStates.StreamingVideo);

				if (device != null) // check if the device exists
				{
					CreateOrUpdateDeviceWindow(device); // create or update the device window connected to this video stream
				}
			}));
		}
		public void RFServerWrapperVideoDidStop(Int32 index)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() => {

				Logger.I(TAG, "[UX] Video " + index + " did stop"); // log the status
				CloseConnection(index, true); // close any open device windows
			}));
		}
		public void RFServerWrapperVideoDidChangeState(Int32 clientIndex, Int32 state)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {

				if (!HasConnectedDevices || !ConnectedDevices.ContainsKey(clientIndex))
				{
					return; // this device isn't connected
				}
				Device device = null;
				if (ConnectedDevices.TryGetValue(clientIndex, out device))
				{
					if (device != null)
					{
						// update the connected device list with the state change
						device.VideoState = (RFServerWrapperAirPlayHTTPVideoClientState)state;

						// check if there is a device window (full view) open
						if (DeviceWindow.OpenDeviceWindows == null)
						{
							return; // no device windows are currently open
						}
						DeviceWindow deviceWindow = null;
						if (DeviceWindow.OpenDeviceWindows.TryGetValue(clientIndex, out deviceWindow))
						{
							if (deviceWindow != null)
							{
								deviceWindow.SetVideoState(device.VideoState); // make the device play the video
							}
						}
					}
				}
			}));
		}
		public void RFServerWrapperVideoDidSeek(Int32 clientIndex, double position)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {

				if (!HasConnectedDevices || !ConnectedDevices.ContainsKey(clientIndex))
				{
					return; // this device isn't connected
				}
				Device device = null;
				if (ConnectedDevices.TryGetValue(clientIndex, out device))
				{
					if (device != null)
					{
						// check if there is a device window (full view) open
						if (DeviceWindow.OpenDeviceWindows == null)
						{
							return; // no device windows are currently open
						}

						// update the connected device list with the state change
						device.VideoPosition = position;

						DeviceWindow deviceWindow = null;
						DeviceWindow.OpenDeviceWindows.TryGetValue(clientIndex, out deviceWindow);
						if (deviceWindow != null)
						{
							deviceWindow.SetVideoPosition(device.VideoPosition); // seek to the position on the video
						}
					}
				}
			}));
		}
		#endregion Video Callbacks
		#endregion Callback Implementations

		#region Constructors
		#endregion Constructors

		#region Destructors
		#endregion Destructors

		#region Methods
		#endregion Methods

		#region Handlers
		#endregion Handlers
	}
}
