#region Using Directives

using RFServerWrapper;
using Squirrels;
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

		/// <summary>
		/// Every callback that receives an RFWinClientConnection returns early when DeviceType
		/// equals this value.
		/// </summary>
		private const UInt32 DeviceTypeDirector = 0x20000000; // device type reported by a connected director
		#endregion Variables
		
		#region Callback Implementations

		#region Audio Callbacks
		public void RFServerWrapperAudioHasSongInfo(Int32 clientIndex, string artist, string album, string trackName)
		{
			// This is queued at DataBind priority and runs later on the UI thread. The device can
			// disconnect in between, so the connected check has to sit inside the lambda, not
			// before BeginInvoke.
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

				// The integer is cast straight to the enum without a range check. An undefined
				// value simply matches no state below.
				RFServerWrapperCurrentlyStreaming streamingState = (RFServerWrapperCurrentlyStreaming)currentlyStreaming;

				Device device = ConnectedDevices[clientIndex]; // get the device with the client index

				// Same ID retry as on connect. The streaming state is still applied whether or not
				// it succeeds.
				if (string.IsNullOrEmpty(device.Id))
				{
					Logger.I(TAG, "Device doesn't have ID. Attempt to retrieve");
					device.Client.UpdateClientId();
				}

				if (streamingState == RFServerWrapperCurrentlyStreaming.RFServerWrapperCurrentlyStreamingNothing)
				{
					RefreshConnectedDevicesList(); // since the device is disconnecting, force refresh the connected list to update the bottom notification bar
				}

				// This is called for every state, including Nothing.
				DeviceWindow.SetStreamingState(clientIndex, streamingState); // set the streaming state of device window
			}));
		}
		public void RFServerWrapperClientDidConnect(RFWinClientConnection clientConnection)
		{
			// The director's own connection is filtered out on the calling thread, before anything
			// is queued, so it never gets an ID lookup, a sleep-state change or a device entry.
			if ((UInt32)clientConnection.DeviceType == DeviceTypeDirector)
				return;
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				
				// A missing ID is fetched once more on the UI thread. If that also fails, the
				// device is still passed on without an ID and only a log line records it.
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

				// Sleep state is managed here only when the screensaver setting is off. Connect
				// passes true and disconnect passes false.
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
			// Checked before touching Application.Current, so no UI work is queued once closing
			// has begun.
			if (IsReflectorClosing)
			{
				return; // don't try to update the UX if the app is closing
			}
			// check if the app is still running
			if (Application.Current != null)
			{
				// Invoke, not BeginInvoke: the disconnect callback waits until the device windows
				// are closed and the list is refreshed. The Application.Current check covers
				// shutdown, when there is no dispatcher left to marshal onto.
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
			// This only prompts in prompt mode. In the other modes the request is ignored here.
			if (ReflectorSettings.OnConnection != RFServerWrapperDeviceStartupVisibilityPrompt)
			{
				// the director doesn't need to prompt so return
				// the director should have shown the device
				return;
			}

			// Background priority runs after the DataBind work already queued, such as the connect
			// handling for the same client.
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
				// This is not dispatched; it runs on the thread that raised the callback.
				TrialWindowInstance.ShowErrorMessage(null); // clear the error message on the trial window
			}
		}
		public void RFServerWrapperLicenseForWrongOS()
		{
			Application.Current.Dispatcher.Invoke(new Action(() => {
				// The message goes to the trial window when that window is open, and to a modal
				// message box otherwise. The box has the main window as owner only while the main
				// window is visible.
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
		public void SQLicensePhoneHomeDidSucceedCallback()
		{
			Logger.I(TAG, "[UX] [License] Licence registered with the licence server");
			// The flag is set only on success. A failure leaves it unset, so registration is tried
			// again later.
			ReflectorRegistrySettings.PhonedHome = true;
		}
		public void SQLicensePhoneHomeDidFailCallback()
		{
			Logger.I(TAG, "[UX] [License] Licence server could not register the licence; it will be tried again next time");
		}
		public void SQLicenseValidateDidSucceedCallback(string key, bool isBlacklisted)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				// A blacklisted key expires the stored license. The app then falls back to the
				// trial window if the trial is still running, and closes otherwise.
				if (isBlacklisted)
				{
					Logger.I(TAG, "[UX] [License] Licence key is blacklisted.  Expiring licence");
					ReflectorRegistrySettings.ForceExpireLicense(); // the key is no longer valid
					CreateMainContextMenu(); // offer to register again
					if (!ReflectorLicense.IsTrialExpired)
					{
						ShowTrialWindow(false);
					}
					else
					{
						CloseReflector();
					}
					return;
				}

				Logger.I(TAG, "[UX] [License] Licence key validated");
				// Set only after a successful check of a key that is not blacklisted.
				ReflectorRegistrySettings.BLWasValidated = true;
			}));
		}
		public void SQLicenseValidateDidFailCallback()
		{
			Logger.I(TAG, "[UX] [License] Licence server could not validate the licence; it will be tried again next time");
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
			// With the newer renderer this callback does nothing; back buffers are refreshed only
			// for the classic renderer.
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
					// Only an audio-only client is promoted to mirroring. Any other streaming
					// state is left as it is.
					if (device.Client.CurrentlyStreaming == RFWinClientStreaming.RFWinClientStreamingAudio)
					{
						device.Client.CurrentlyStreaming = RFWinClientStreaming.RFWinClientStreamingMirroring; // set the device as mirroring
					}

					CreateOrUpdateDeviceWindow(device); // create or update the device window connected to this video stream
				}
				else if (ConnectedDevicesWaitingOnPrompt.ContainsKey(clientConnection.Index))
				{
					// set the current streaming state of the device so the queue can continue to the next prompting device
					Device deviceWaitingOnPrompt = ConnectedDevicesWaitingOnPrompt[clientConnection.Index];
					if (deviceWaitingOnPrompt.Client.CurrentlyStreaming == RFWinClientStreaming.RFWinClientStreamingAudio)
					{
						deviceWaitingOnPrompt.Client.CurrentlyStreaming = RFWinClientStreaming.RFWinClientStreamingMirroring; // set the device as mirroring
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
				if (DittoOnscreenCodeWindowInstance != null)
				{
					DittoOnscreenCodeWindowInstance.Close(); // close the moderator's code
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
			// Enum names lose their common prefix in the log. For example,
			// RFServerWrapperRecorderStateRecording is logged as "Recording".
			string stateChange = "Recorder changed state: " + previousState.ToString().Replace("RFServerWrapperRecorderState", "") + " --> " + nextState.ToString().Replace("RFServerWrapperRecorderState", "");
			Logger.I(TAG, "[UX] [RCRD] " + stateChange);

			#region Check If Recording Is About To Start
			// Dispatcher.Invoke passes an exception thrown inside the delegate back to this
			// thread, so the catch covers the Recording branch. The Initial branch uses
			// BeginInvoke, so its failures surface on the UI thread and never reach this catch.
			try
			{
				if (nextState == RFServerWrapperRecorderState.RFServerWrapperRecorderStateRecording)
				{
					// Invoke blocks the server thread until the progress window exists and is
					// shown, so the file and progress callbacks that follow the Recording state
					// find RecordingProgressWindowInstance set.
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
							// Subscribed only when the window is first created, so the handler is
							// attached once per instance.
							RecordingProgressWindowInstance.Closed += RecordingProgressWindowInstance_Closed; // get notified when the window closes
						}

						// show the recording progress window
						RecordingProgressWindowInstance.Show();
						RecordingProgressWindowInstance.Activate();
						// Topmost is set after Show and Activate, so the progress window stays
						// above the device windows.
						RecordingProgressWindowInstance.Topmost = true;
					}));
				}
				else if (nextState == RFServerWrapperRecorderState.RFServerWrapperRecorderStateInitial)
				{
					Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
						if (RecordingProgressWindowInstance != null)
						{
							// ForceClose is used instead of Close when the recorder returns to its
							// initial state.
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
					// If the progress window was closed before the file arrived, the recording is
					// not saved.
					Logger.V(TAG, "UNABLE TO SAVE: Recording progress window has been closed.");
				}
			}));
		}
		/// <summary>
		/// Fills the ref outputs with the skin image for the recorder. When smallSkin is set, it
		/// returns the icon as PNG-encoded bytes and size is the encoded length. Otherwise it
		/// returns raw frame pixels with size = stride * height. An unknown theme string returns
		/// null and zeros.
		/// </summary>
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
				size	= newData.Length;
				// Width and Height of an ImageSource are device-independent units, not pixels, and
				// the cast truncates any fraction. For example, 57.6 becomes 57.
				width	= (Int32)imageSource.Width;
				height	= (Int32)imageSource.Height;
			}
			else
			{
				// Get the frame image data
				ImageSource imageSource = deviceFrame.FrameImageSource;
				// The frame is decoded again from its URI instead of from imageSource, so
				// PixelWidth, PixelHeight and Format describe the actual file pixels.
				BitmapFrame bitmapFrame = BitmapFrame.Create(deviceFrame.GetFrameImageSourceUri());
				// Stride is the byte length of one row. For example, a 300 px wide 32 bpp frame
				// gives 300 * (32 / 8) = 1200 bytes, and at 600 px high the buffer is 1200 * 600 =
				// 720000 bytes. The integer division drops any part of a byte per pixel.
				int stride = bitmapFrame.PixelWidth * (bitmapFrame.Format.BitsPerPixel / 8);
				int bufferSize = stride * bitmapFrame.PixelHeight;
				byte[] bytes = new byte[bufferSize];

				// copy the pixels and swap the red and blue channels
				bitmapFrame.CopyPixels(bytes, stride, 0);
				// The loop steps 4 bytes at a time, so it expects a 32-bit pixel format. Bytes 0
				// and 2 of each pixel trade places, so BGRA order becomes RGBA. Alpha and green
				// stay where they are.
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
				// The progress model is written on the UI thread so bindings read it there.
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
				// A remote id of -1 closes the pairing window instead of opening it.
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

				// ToggleDeviceIsEmphasized flips the current state, so it is called only when the
				// UX state and the remote's state differ. Calling it when they match would invert
				// a state that is already correct.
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
					// A device that streams nothing has no frame to show, so the remote's frame
					// change is ignored for it.
					if (device.ClientCurrentlyStreaming == RFServerWrapperCurrentlyStreaming.RFServerWrapperCurrentlyStreamingNothing)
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
					bool isForcingOrientation = (device.ClientForcedOrientation != RFServerWrapperDeviceOrientation.RFServerWrapperDeviceOrientationUnknown);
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
				Device device = null;
				ConnectedDevicesWaitingOnPrompt.TryGetValue(clientConnection.Index, out device);
				if (device == null)
				{
					return; // no device waiting on a prompt
				}

				// Only in prompt mode and only while the prompt window is open. Any startup
				// visibility other than show or hide leaves the prompt waiting for a person to
				// answer.
				if (ReflectorSettings.OnConnection == RFServerWrapperDeviceStartupVisibilityPrompt && DevicePromptWindowInstance != null)
				{
					switch ((RFServerWrapperDeviceStartupVisibility)clientConnection.ClientDeviceStartupVisibility)
					{
						case RFServerWrapperDeviceStartupVisibilityConnectAndShow:
							DevicePromptWindowInstance.SetPromptChoice(device, PromptResults.ApprovedAndShown);
							break;
						case RFServerWrapperDeviceStartupVisibilityConnectAndHide:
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
			// This is called only for its effect inside the server wrapper; the result is
			// discarded.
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
				// The first frame rendered after a forced orientation ends the wait. Frames after
				// that find the flag already cleared.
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
		public void RFServerWrapperVideoProgress(Int32 clientIndex, double duration, double position, double audioLoaded, double videoLoaded)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {

				Device device = null;
				// One check covers a missing dictionary, a missing key and a null entry.
				if (!HasConnectedDevices || !ConnectedDevices.TryGetValue(clientIndex, out device) || device == null)
				{
					return; // this device isn't connected
				}

				// update the connected device with the progress
				device.VideoPosition = position;

				DeviceWindow deviceWindow = null;
				// The device's position is updated even without a window. The window also receives
				// the duration, so it can show progress.
				if (DeviceWindow.OpenDeviceWindows != null && DeviceWindow.OpenDeviceWindows.TryGetValue(clientIndex, out deviceWindow) && deviceWindow != null)
				{
					deviceWindow.SetVideoPosition(device.VideoPosition, duration); // show the position of the video
				}
			}));
		}
		#endregion Video Callbacks

		#region Ad Callbacks
		public void RFServerWrapperDisplayAd(string imageURL, int imageWidth, int imageHeight, string actionURL, string title)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				// Only one ad shows at a time, and none once closing has begun. A new ad that
				// arrives while one is open is dropped, not queued.
				if (IsReflectorClosing || AdWindowInstance != null)
				{
					return; // one ad at a time
				}

				Logger.I(TAG, "[UX] [ADS] [MNWND] Showing ad " + imageURL);
				// The constructor takes height before width, which is the reverse of the order in
				// the callback arguments.
				AdWindowInstance = new AdWindow(imageURL, imageHeight, imageWidth, actionURL, title);
				AdWindowInstance.Closed += AdWindowInstance_Closed;
				AdWindowInstance.Show();
			}));
		}
		#endregion Ad Callbacks

		#region Ditto Callbacks
		public void RFServerWrapperDittoAlertsEnabledChanged(bool areAlertsEnabled)
		{
			// Send, as the alert callbacks: they run in the order the server raised them
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(() => {
				Logger.I(TAG, "[UX] [DT] [ALERTS] Alerts enabled: " + areAlertsEnabled);
				AreAlertsEnabled = areAlertsEnabled;
				// When alerts are turned off, alerts already on screen are closed too, not only
				// future ones.
				if (!areAlertsEnabled)
				{
					DittoAlertWindow.CloseAlertWindows();
				}
			}));
		}
		public void RFServerWrapperDittoAlertStarted(string id, string language, string identifier, WinDTAlertStatus status, WinDTAlertMessageType messageType, string scope, string note, string @event, string title, string responseType, string affectedArea, WinDTAlertCategory category, WinDTAlertUrgency urgency, WinDTAlertSeverity severity, string description, string instruction, string updatedAtString, string expirationTimeString)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(() => {
				// This is Unix time in whole seconds as a string; the long cast drops the
				// fraction. It is taken before the enabled check, so a refused alert also reports
				// when it would have shown.
				string intendedShowTime = ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString();
				if (!AreAlertsEnabled)
				{
					Logger.I(TAG, "[UX] [DT] [ALERTS] Alert " + id + " not shown: alerts are disabled");
					// The server is told about the refusal as well, with an unknown screen state
					// and the reason text.
					ServerWrapper.ReportAlertDisplayStatus(id, false, intendedShowTime, WinDTAlertDisplayScreenState.WinDTAlertDisplayScreenStateUnknown, "Alerts are disabled on this receiver");
					return;
				}

				Logger.I(TAG, "[UX] [DT] [ALERTS] Showing alert " + id);
				bool isShowing = DittoAlertWindow.ShowAlertWindows(id, language, identifier, status, messageType, scope, note, @event, title, responseType, affectedArea, category, urgency, severity, description, instruction, updatedAtString, expirationTimeString);
				// IsAlertShowing follows the result of the latest start, so a failed show resets
				// it to false.
				IsAlertShowing = isShowing;
				ServerWrapper.ReportAlertDisplayStatus(id, isShowing, intendedShowTime, isShowing ? WinDTAlertDisplayScreenState.WinDTAlertDisplayScreenStateOn : WinDTAlertDisplayScreenState.WinDTAlertDisplayScreenStateUnknown, null);
			}));
		}
		public void RFServerWrapperDittoAlertStopped()
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(() => {
				Logger.I(TAG, "[UX] [DT] [ALERTS] Alert stopped");
				DittoAlertWindow.CloseAlertWindows();
			}));
		}
		public void RFServerWrapperDittoAPIDeviceIDChanged(string apiDeviceID)
		{
			// These three values go to the key-value store without dispatching to the UI thread.
			SetValueInKVStore("DittoAPIDeviceID", apiDeviceID, true, false);
		}
		public void RFServerWrapperDittoAPITokenPrivateChanged(string apiTokenPrivate)
		{
			SetValueInKVStore("DittoAPITokenPrivate", apiTokenPrivate, true, false);
		}
		public void RFServerWrapperDittoAPITokenPublicChanged(string apiTokenPublic)
		{
			SetValueInKVStore("DittoAPITokenPublic", apiTokenPublic, true, false);
		}
		public void RFServerWrapperDittoBrandingBackgroundColorChanged(string backgroundColor)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				DittoMainWindowInstance?.SetBackgroundColor(ParseDittoColor(backgroundColor, Colors.Black));
			}));
		}
		public void RFServerWrapperDittoBrandingBackgroundImageChanged(string imageUrl, byte[] backgroundImage, string imageType)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				// A null image clears the cached background, and the window is cleared with it.
				DittoBackgroundImage = backgroundImage == null ? null : SquirrelsConversion.ConvertByteArrayToImageSource(backgroundImage);
				DittoMainWindowInstance?.SetFullscreenBackgroundImage(DittoBackgroundImage);
			}));
		}
		public void RFServerWrapperDittoBrandingCustomURLChanged(string customURL)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				DittoCustomURL = customURL;
				DittoMainWindowInstance?.SetCustomURL(customURL);
				RefreshDittoMirroringConnectionInfo();
			}));
		}
		public void RFServerWrapperDittoBrandingLogoImageChanged(string imageUrl, byte[] logoImage, string imageType)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				// The same image is used for both the normal logo and the signage logo.
				DittoLogoImage = logoImage == null ? null : SquirrelsConversion.ConvertByteArrayToImageSource(logoImage);
				DittoMainWindowInstance?.SetLogoImage(DittoLogoImage);
				DittoMainWindowInstance?.SetSignageLogoImage(DittoLogoImage);
			}));
		}
		public void RFServerWrapperDittoMirroringEnabledChanged(bool isMirroringEnabled)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				DittoMainWindowInstance?.SetMirroringEnabled(isMirroringEnabled);
			}));
		}
		public void RFServerWrapperDittoOnscreenCodePositionChanged(WinDTReceiverOnscreenCodePosition position)
		{
			// This only stores the position. It is read when the onscreen code window is next
			// built, and nothing on screen is changed now.
			DittoOnscreenCodePosition = position;
		}
		public void RFServerWrapperDittoOrganizationNameChanged(string organizationName)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				DittoMainWindowInstance?.SetOrganizationName(organizationName);
			}));
		}
		public void RFServerWrapperDittoReceiverNameChanged(string receiverName)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				DittoMainWindowInstance?.SetReceiverName(receiverName);
			}));
		}
		public void RFServerWrapperDittoPairingCodeChanged(string pairingCode)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				Logger.I(TAG, "[UX] [DT] [PAIR] Pairing code changed");
				DittoPairingWindowInstance?.SetPairingCodeAndToken(pairingCode, null);
			}));
		}
		public void RFServerWrapperDittoStatusChanged(WinDTReceiverStatus status)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				Logger.I(TAG, "[UX] [DT] Receiver status: " + status.ToString().Replace("WinDTReceiverStatus", ""));
				switch (status)
				{
					// A status that is not listed below changes nothing on screen.
					case WinDTReceiverStatus.WinDTReceiverStatusNone:
						// a receiver that was never paired shows nothing, unless it was deployed with pairing information
						if (DittoMainWindowInstance != null)
						{
							// AllowToClose is set before Close because the main window checks it
							// when asked to close.
							DittoMainWindowInstance.AllowToClose = true;
							DittoMainWindowInstance.Close();
						}
						// nothing of the old room stays on screen
						DittoMiniRoomCodeWindowInstance?.Close();
						DittoMirroringConnectionInfoWindow.CloseDittoMirroringConnectionInfoWindows();
						DittoAlertWindow.CloseAlertWindows();
						if (DittoPairingWindowInstance != null)
						{
							DittoPairingWindowInstance.GeneratePairingCode();
						}
						else if (CheckIfHasPreGeneratedPairingInfo())
						{
							ShowDittoPairingWindow().AttemptToAutoPair();
						}
						break;
					case WinDTReceiverStatus.WinDTReceiverStatusPairing:
					case WinDTReceiverStatus.WinDTReceiverStatusGeneratingPairingCode:
						ShowDittoPairingWindow().SetWindowState(DittoPairingWindow.DittoPairingWindowState.Loading);
						break;
					case WinDTReceiverStatus.WinDTReceiverStatusHasCodeNeedsPaired:
						ShowDittoPairingWindow().SetPairingCodeAndToken(ServerWrapper.GetDittoPairingCode(), null);
						// The code is read back from the server wrapper here, because this status
						// callback does not carry it.
						break;
					case WinDTReceiverStatus.WinDTReceiverStatusPairedNotVerified:
					case WinDTReceiverStatus.WinDTReceiverStatusPairedNotLinked:
					case WinDTReceiverStatus.WinDTReceiverStatusPairedAndLinkedNotVerified:
						DittoPairingWindow pairingWindow = ShowDittoPairingWindow();
						pairingWindow.SetWindowState(DittoPairingWindow.DittoPairingWindowState.Loading);
						pairingWindow.ShowPairedButNotLinkedMessage(true);
						break;
					case WinDTReceiverStatus.WinDTReceiverStatusPairedAndLinkedToRoom:
						if (DittoPairingWindowInstance != null)
						{
							// The success view appears only in a pairing window that is already
							// open. The main window opens either way.
							DittoPairingWindowInstance.ShowSuccess(ServerWrapper.GetDittoRoomName());
						}
						ShowDittoMainWindow();
						DittoMainWindowInstance?.SetSignageIsOffline(false);
						break;
					case WinDTReceiverStatus.WinDTReceiverStatusHasExpiredPairingCode:
						ShowDittoPairingWindow().ShowError("Pairing Code Expired", "Generate a new pairing code to pair this receiver.", false, false, true, false);
						break;
					case WinDTReceiverStatus.WinDTReceiverStatusUnableToAutoPair:
						ShowDittoPairingWindow().ShowError("Failed To Link To Room", ServerWrapper.GetDittoLastErrorMessage(), true, false, false, true);
						break;
					case WinDTReceiverStatus.WinDTReceiverStatusReceiverDeleted:
						DittoPairingWindow deletedPairingWindow = ShowDittoPairingWindow();
						// LastAction is set before ShowError so the error view can treat the
						// removal as following an auto-pair.
						deletedPairingWindow.LastAction = DittoPairingWindow.DittoPairingWindowLastAction.DeletedAfterAutoPairing;
						deletedPairingWindow.ShowError("Receiver Removed", "This receiver was removed from your Ditto account.", true, false, false, false);
						break;
					case WinDTReceiverStatus.WinDTReceiverStatusBillingExpired:
						ShowDittoPairingWindow().ShowError("Subscription Expired", "Renew your Ditto subscription in the account portal.", true, true, false, false);
						break;
					case WinDTReceiverStatus.WinDTReceiverStatusUnableToGeneratePairingCode:
						ShowDittoPairingWindow().ShowError("Failure to generate pairing code.");
						break;
					case WinDTReceiverStatus.WinDTReceiverStatusNoNetworkConnection:
					case WinDTReceiverStatus.WinDTReceiverStatusUnableToReachServer:
						DittoMainWindowInstance?.SetSignageIsOffline(true);
						// Both offline statuses mark signage offline, but only a pairing window
						// that is already open shows the message. No window is opened for them.
						DittoPairingWindowInstance?.ShowError(status == WinDTReceiverStatus.WinDTReceiverStatusNoNetworkConnection ? "No Network Connection" : "Unable To Reach Ditto");
						break;
					case WinDTReceiverStatus.WinDTReceiverStatusErrorUnknown:
						// If there is no stored error text, "Unknown Error" is shown instead.
						DittoPairingWindowInstance?.ShowError(ServerWrapper.GetDittoLastErrorMessage() ?? "Unknown Error");
						break;
				}
			}));
		}
		public void RFServerWrapperDittoRoomCodeChanged(string roomCode)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				DittoMainWindowInstance?.SetRoomCode(roomCode);
				if (DittoMiniRoomCodeWindowInstance != null)
				{
					DittoMiniRoomCodeWindowInstance.RoomCode = roomCode;
				}
				RefreshDittoMirroringConnectionInfo();
			}));
		}
		public void RFServerWrapperDittoRoomNameChanged(string roomName)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				DittoMainWindowInstance?.SetRoomName(roomName);
				DittoPairingWindowInstance?.SetRoomName(roomName);
			}));
		}
		public void RFServerWrapperDittoTextColorChanged(string textColor)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				DittoMainWindowInstance?.SetTextColor(ParseDittoColor(textColor, Colors.White));
			}));
		}
		/// <summary>
		/// Opens a batch. Setting callbacks that arrive after this only store their values and
		/// raise their ValueChanged flags, and the end callback applies them all at once. Both ends
		/// go through the same DataBind queue, so they stay in order with the setting callbacks
		/// between them.
		/// </summary>
		public void RFServerWrapperDittoSettingsChangedBeginTransaction()
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				IsInDittoSettingsTransaction = true;
			}));
		}
		/// <summary>
		/// Closes the batch. The flag is cleared before SettingsDidChange(true) runs, so any
		/// DittoSettingChanged call made during the apply goes straight through instead of being
		/// held.
		/// </summary>
		public void RFServerWrapperDittoSettingsChangedEndTransaction()
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				Logger.I(TAG, "[UX] [DT] [SETTINGS] Applying settings from Ditto");
				IsInDittoSettingsTransaction = false;
				SettingsDidChange(true);
				ReflectorSettings.SaveSettings();
			}));
		}
		public void RFServerWrapperDittoSettingsGeneralBroadcastUseSystemNameChanged(bool settingsGeneralBroadcastUseSystemName)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				ReflectorSettings.UseSystemName = settingsGeneralBroadcastUseSystemName;
				ReflectorSettings.UseSystemNameValueChanged = true;
				DittoSettingChanged();
			}));
		}
		public void RFServerWrapperDittoSettingsGeneralBroadcastNameChanged(string settingsGeneralBroadcastName)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				ReflectorSettings.BroadcastName = settingsGeneralBroadcastName;
				ReflectorSettings.BroadcastNameValueChanged = true;
				DittoSettingChanged();
			}));
		}
		public void RFServerWrapperDittoSettingsGeneralScreenDimPercentChanged(int screenDimPercent)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				DittoMainWindowInstance?.SetScreenDimPercent(screenDimPercent);
			}));
		}
		public void RFServerWrapperDittoSettingsGeneralShowClientNameChanged(string settingsGeneralShowClientName)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				DeviceWindow.ShowClientNameOptions showClientName;
				// Matching ignores case. A value that does not parse is dropped without raising
				// the changed flag, so the current setting stays.
				if (Enum.TryParse(settingsGeneralShowClientName, true, out showClientName))
				{
					ReflectorSettings.ShowClientName = showClientName;
					ReflectorSettings.ShowClientNameValueChanged = true;
					DittoSettingChanged();
				}
			}));
		}
		public void RFServerWrapperDittoSettingsGeneralAlwaysOnTopChanged(bool settingsGeneralAlwaysOnTop)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				ReflectorSettings.AlwaysOnTop = settingsGeneralAlwaysOnTop;
				ReflectorSettings.AlwaysOnTopValueChanged = true;
				DittoSettingChanged();
			}));
		}
		public void RFServerWrapperDittoSettingsGeneralDisableScreensaverChanged(bool settingsGeneralDisableScreensaver)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				ReflectorSettings.DisableScreensaver = settingsGeneralDisableScreensaver;
				ReflectorSettings.DisableScreensaverValueChanged = true;
				DittoSettingChanged();
			}));
		}
		public void RFServerWrapperDittoSettingsConnectionAirPlayResolutionChanged(RFServerWrapperOptimizeMode settingsConnectionAirPlayResolution)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				ReflectorSettings.DefaultResolution = settingsConnectionAirPlayResolution;
				ReflectorSettings.DefaultResolutionValueChanged = true;
				DittoSettingChanged();
			}));
		}
		public void RFServerWrapperDittoSettingsConnectionDefaultScaleChanged(RFWinLayoutScaleMode settingsConnectionDefaultScale)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				ReflectorSettings.DefaultScale = settingsConnectionDefaultScale;
				ReflectorSettings.DefaultScaleValueChanged = true;
				DittoSettingChanged();
			}));
		}
		public void RFServerWrapperDittoSettingsConnectionAirPlaySecurityChanged(RFServerWrapperAirPlaySecurityMode settingsConnectionAirPlaySecurity)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				ReflectorSettings.AirPlaySecurityMode = settingsConnectionAirPlaySecurity;
				ReflectorSettings.AirPlaySecurityModeValueChanged = true;
				DittoSettingChanged();
			}));
		}
		public void RFServerWrapperDittoSettingsConnectionAirPlayPasswordChanged(string settingsConnectionPassword)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				ReflectorSettings.AirPlayPassword = settingsConnectionPassword;
				ReflectorSettings.AirPlayPasswordValueChanged = true;
				DittoSettingChanged();
			}));
		}
		public void RFServerWrapperDittoSettingsConnectionSSPSecurityModeChanged(RFServerWrapperSSPSecurityMode settingsConnectionSSPSecurity)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				ReflectorSettings.SSPSecurityMode = settingsConnectionSSPSecurity;
				ReflectorSettings.SSPSecurityModeValueChanged = true;
				DittoSettingChanged();
			}));
		}
		public void RFServerWrapperDittoSettingsConnectionShowFrameChanged(bool settingsConnectionShowFrame)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				ReflectorSettings.ShowFrame = settingsConnectionShowFrame;
				ReflectorSettings.ShowFrameValueChanged = true;
				DittoSettingChanged();
			}));
		}
		public void RFServerWrapperDittoSettingsConnectionDisplayFullscreenChanged(bool settingsConnectionDisplayFullscreen)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				ReflectorSettings.DisplayFullscreen = settingsConnectionDisplayFullscreen;
				ReflectorSettings.DisplayFullscreenValueChanged = true;
				// Fullscreen is applied to the Ditto window at once, not only when the batch is
				// applied.
				DittoMainWindowInstance?.SetWindowFullscreenMode(settingsConnectionDisplayFullscreen);
				DittoSettingChanged();
			}));
		}
		public void RFServerWrapperDittoSettingsConnectionFullscreenBackgroundChanged(string settingsConnectionFullscreenBackground)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				ReflectorSettings.FullscreenBackground = settingsConnectionFullscreenBackground;
				ReflectorSettings.FullscreenBackgroundValueChanged = true;
				// The backgrounds are refreshed right away as well, before the batch applies.
				FullScreenBackgroundWindow.RefreshFullscreenBackgrounds();
				DittoSettingChanged();
			}));
		}
		public void RFServerWrapperDittoSettingsAdvancedLoggingLevelChanged(string settingsAdvancedLoggingLevel)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				LogLevel loggingLevel;
				// Like the client name option, an unknown level name leaves the logging level as
				// it was.
				if (Enum.TryParse(settingsAdvancedLoggingLevel, true, out loggingLevel))
				{
					ReflectorSettings.LoggingLevel = loggingLevel;
					ReflectorSettings.LoggingLevelValueChanged = true;
					DittoSettingChanged();
				}
			}));
		}
		public void RFServerWrapperDittoSettingsAdvancedAirPlayEnabledChanged(bool settingsAdvancedAirplayEnabled)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				// Cloud settings arrive as "enabled", but the stored settings are "disable" flags,
				// so the value is inverted. The Ditto window gets the value as it arrived.
				ReflectorSettings.DisableAirPlay = !settingsAdvancedAirplayEnabled;
				ReflectorSettings.DisableAirPlayValueChanged = true;
				DittoMainWindowInstance?.SetAirPlayEnabled(settingsAdvancedAirplayEnabled);
				DittoSettingChanged();
			}));
		}
		public void RFServerWrapperDittoSettingsAdvancedCastEnabledChanged(bool settingsAdvancedCastEnabled)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				ReflectorSettings.DisableChromecast = !settingsAdvancedCastEnabled;
				ReflectorSettings.DisableChromecastValueChanged = true;
				DittoMainWindowInstance?.SetGoogleCastEnabled(settingsAdvancedCastEnabled);
				DittoSettingChanged();
			}));
		}
		public void RFServerWrapperDittoSettingsAdvancedMiracastEnabledChanged(bool settingsAdvancedMiracastEnabled)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				ReflectorSettings.DisableMiracast = !settingsAdvancedMiracastEnabled;
				ReflectorSettings.DisableMiracastValueChanged = true;
				DittoSettingChanged();
			}));
		}
		public void RFServerWrapperDittoSettingsAdvancedSSPEnabledChanged(bool settingsAdvancedSSPEnabled)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				ReflectorSettings.DisableSsp = !settingsAdvancedSSPEnabled;
				ReflectorSettings.DisableSspValueChanged = true;
				DittoSettingChanged();
			}));
		}
		public void RFServerWrapperDittoSettingsAdvancedLaunchAtLoginChanged(bool settingsAdvancedLaunchAtLogin)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				ReflectorRegistrySettings.LaunchAtLogin = settingsAdvancedLaunchAtLogin;
				DittoSettingChanged();
			}));
		}
		/// <summary>
		/// This only writes the registry. It is not dispatched and does not touch the running
		/// renderer.
		/// </summary>
		public void RFServerWrapperDittoSettingsAdvancedUseClassicRendererChanged(bool settingsAdvancedUseClassicRenderer)
		{
			// takes effect the next time Reflector starts
			ReflectorRegistrySettings.UseClassicRenderer = settingsAdvancedUseClassicRenderer;
		}
		public void RFServerWrapperDittoSettingsMiniRoomCodeWindowEnabledChanged(WinDTReceiverLowProfileMode mode)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				Logger.I(TAG, "[UX] [DT] Low profile mode: " + mode);
				if (mode == WinDTReceiverLowProfileMode.Disabled)
				{
					DittoMiniRoomCodeWindowInstance?.Close();
					return;
				}

				if (DittoMiniRoomCodeWindowInstance == null)
				{
					DittoMiniRoomCodeWindowInstance = new DittoMiniRoomCodeWindow();
					// The field is cleared on close, so the Disabled branch's Close and a later
					// enable leave no stale instance.
					DittoMiniRoomCodeWindowInstance.Closed += (sender, e) => { DittoMiniRoomCodeWindowInstance = null; };
				}
				// The room code is read fresh on every enable, because the window may have missed
				// code changes while it was closed.
				DittoMiniRoomCodeWindowInstance.RoomCode = ServerWrapper.GetDittoRoomCode();
				DittoMiniRoomCodeWindowInstance.Show();
			}));
		}
		public void RFServerWrapperDittoShowConnectionInfoChanged(bool showConnectionInfo, WinDTReceiverConnectionInfoPosition connectionInfoPosition)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				DittoShowConnectionInfo = showConnectionInfo;
				DittoConnectionInfoPosition = connectionInfoPosition;
				DittoMainWindowInstance?.RefreshShowConnectionInfo();
				RefreshDittoMirroringConnectionInfo();
			}));
		}
		public void RFServerWrapperDittoSignageCacheMiss(string id)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				Logger.W(TAG, "[UX] [DT] [SIGNAGE] Signage " + id + " is not in the cache");
				DittoMainWindowInstance?.SetSignageIsOffline(true);
			}));
		}
		public void RFServerWrapperDittoSignageCacheStall(string id)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				Logger.W(TAG, "[UX] [DT] [SIGNAGE] Signage " + id + " stalled while caching");
				DittoMainWindowInstance?.SetSignageIsOffline(true);
			}));
		}
		public void RFServerWrapperDittoSignageChangedWithFile(bool signageEnabled, WinDTReceiverConnectionInfoPosition position, string id, string path, WinDTSignageContentType type, bool playSound, int loopCount, bool playUntilEnd)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				// A null id is logged as "[null]". The signage settings are stored even when the
				// main window is closed, and the window picks them up when it opens.
				Logger.I(TAG, "[UX] [DT] [SIGNAGE] Signage changed: " + (id ?? "[null]") + " enabled: " + signageEnabled);
				DittoSignageEnabled = signageEnabled;
				DittoConnectionInfoPosition = position;
				DittoSignageId = id;
				DittoSignagePath = path;
				DittoSignageType = type;
				DittoSignagePlaySound = playSound;
				DittoSignageLoopCount = loopCount;
				DittoSignagePlayUntilEnd = playUntilEnd;
				if (DittoMainWindowInstance != null)
				{
					// A new signage file clears the offline mark set by a cache miss or stall
					// before the refresh starts.
					DittoMainWindowInstance.SetSignageIsOffline(false);
					DittoMainWindowInstance.RefreshSignageAsync();
				}
			}));
		}
		public void RFServerWrapperDittoSignagePrecacheFile(string id, string path, WinDTSignageContentType type)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				DittoMainWindowInstance?.PrecacheSignage(id, path, type);
			}));
		}
		public void RFServerWrapperDittoSignageDownloadProgress(float percent)
		{
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				DittoMainWindowInstance?.SetSignageIsDownloading(true, percent);
			}));
		}
		public void RFServerWrapperDittoRemoteUpdateVisibility(RFWinClientConnection clientConnection)
		{
			if ((UInt32)clientConnection.DeviceType == DeviceTypeDirector)
				return;
			Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() => {
				Logger.I(TAG, "[UX] [DT] Remote updated device visibility");

				// a device still waiting on the approval prompt is approved and shown
				Device waitingDevice = null;
				// A device still waiting on the prompt is resolved through the prompt and then the
				// method returns. This keeps it from also being added through
				// UpdateDeviceWithClientInfo before it is approved.
				if (ConnectedDevicesWaitingOnPrompt.TryGetValue(clientConnection.Index, out waitingDevice) && DevicePromptWindowInstance != null)
				{
					// There is no rejection here. A remote visibility change on a waiting device
					// always approves it, either shown or hidden.
					DevicePromptWindowInstance.SetPromptChoice(waitingDevice, clientConnection.IsVisible ? PromptResults.ApprovedAndShown : PromptResults.ApprovedAndHidden);
					return;
				}

				// get the device with the client index
				// or create a new device and update the properties if it doesn't exist
				Device device = UpdateDeviceWithClientInfo(clientConnection);

				if (device != null) // check if the device exists
				{
					SetDeviceVisibility(device, device.ClientIsVisible, false); // update the visibility of the device in the UX
				}
			}));
		}
		#endregion Ditto Callbacks
		#endregion Callback Implementations

		#region Constructors
		#endregion Constructors

		#region Destructors
		#endregion Destructors

		#region Methods
		/// <summary>
		/// ColorConverter accepts named colors and hex forms such as "#FF0000" or "#80FF0000". Any
		/// exception during conversion returns defaultColor, so a bad color string from the cloud
		/// never interrupts the callback.
		/// </summary>
		private static Color ParseDittoColor(string color, Color defaultColor)
		{
			try
			{
				return (Color)ColorConverter.ConvertFromString(color);
			}
			catch (Exception)
			{
				return defaultColor;
			}
		}

		/// <summary>
		/// EndTransaction only queues the apply-and-save with BeginInvoke, so outside a transaction
		/// each single setting is applied and saved after the current dispatcher item finishes, not
		/// inside it. While a transaction is open this does nothing, and the values wait for the
		/// end callback.
		/// </summary>
		private void DittoSettingChanged()
		{
			// cloud-pushed settings are applied together at the end of their transaction
			if (!IsInDittoSettingsTransaction)
			{
				RFServerWrapperDittoSettingsChangedEndTransaction();
			}
		}

		private void ShowDittoMainWindow()
		{
			if (DittoMainWindowInstance == null)
			{
				Logger.I(TAG, "[UX] [DT] Opening Ditto receiver window");
				DittoMainWindowInstance = new DittoMainWindow();
				DittoMainWindowInstance.Closed += (sender, e) => { DittoMainWindowInstance = null; };
				DittoMainWindowInstance.SetRoomCode(ServerWrapper.GetDittoRoomCode());
				DittoMainWindowInstance.SetRoomName(ServerWrapper.GetDittoRoomName());
				DittoMainWindowInstance.SetOrganizationName(ServerWrapper.GetDittoOrganizationName());
				DittoMainWindowInstance.SetReceiverName(ServerWrapper.GetDittoReceiverName());
				DittoMainWindowInstance.SetMirroringEnabled(ServerWrapper.GetDittoMirroringEnabled());
				int screenDimPercent = ServerWrapper.GetDittoSettingsGeneralScreenDimPercent();
				// A negative value leaves the window's own dim as it is.
				if (screenDimPercent >= 0)
				{
					DittoMainWindowInstance.SetScreenDimPercent(screenDimPercent); // the room's own dim, else the lobby's
				}
				DittoMainWindowInstance.SetAirPlayEnabled(!ReflectorSettings.DisableAirPlay);
				DittoMainWindowInstance.SetGoogleCastEnabled(!ReflectorSettings.DisableChromecast);
				// Empty branding values are skipped, so the window keeps its default colors.
				if (!string.IsNullOrEmpty(ServerWrapper.GetDittoBrandingBackgroundColor()))
				{
					DittoMainWindowInstance.SetBackgroundColor(ParseDittoColor(ServerWrapper.GetDittoBrandingBackgroundColor(), Colors.Black));
				}
				if (!string.IsNullOrEmpty(ServerWrapper.GetDittoBrandingTextColor()))
				{
					DittoMainWindowInstance.SetTextColor(ParseDittoColor(ServerWrapper.GetDittoBrandingTextColor(), Colors.White));
				}
				DittoCustomURL = ServerWrapper.GetDittoBrandingCustomDomainUrl();
				if (!string.IsNullOrEmpty(DittoCustomURL))
				{
					DittoMainWindowInstance.SetCustomURL(DittoCustomURL);
				}
				DittoOnscreenCodePosition = ServerWrapper.GetDittoOnscreenCodePosition();
				DittoMainWindowInstance.HasHEVCVideoExtension = ServerWrapper.GetHasHEVCVideoExtension();
				// Images that arrived before the window existed are cached in these fields and
				// applied when the window opens.
				if (DittoBackgroundImage != null)
				{
					DittoMainWindowInstance.SetFullscreenBackgroundImage(DittoBackgroundImage);
				}
				if (DittoLogoImage != null)
				{
					DittoMainWindowInstance.SetLogoImage(DittoLogoImage);
					DittoMainWindowInstance.SetSignageLogoImage(DittoLogoImage);
				}
			}

			// These run on every call, including when the window already exists, so a second call
			// brings the window forward and reloads signage.
			DittoMainWindowInstance.Show();
			DittoMainWindowInstance.Activate();
			DittoMainWindowInstance.RefreshSignageAsync();
		}

		private void ShowDittoOnscreenCodeWindow(string onscreenCode)
		{
			if (DittoOnscreenCodeWindowInstance == null)
			{
				// The code window opens on the main Ditto window's screen when there is one, and
				// on the primary screen otherwise.
				System.Windows.Forms.Screen screen = (DittoMainWindowInstance != null ? DittoMainWindowInstance.CurrentScreen : null) ?? System.Windows.Forms.Screen.PrimaryScreen;
				DittoOnscreenCodeWindowInstance = new DittoOnscreenCodeWindow(onscreenCode, screen);
				DittoOnscreenCodeWindowInstance.Closed += (sender, e) => { DittoOnscreenCodeWindowInstance = null; };
			}
			else
			{
				DittoOnscreenCodeWindowInstance.SetCode(onscreenCode);
			}

			// The moderator flag is always set here, whatever code is shown.
			DittoOnscreenCodeWindowInstance.SetIsModerator(true);
			DittoOnscreenCodeWindowInstance.Topmost = true;
			DittoOnscreenCodeWindowInstance.Show();
		}

		/// <summary>
		/// Creates the pairing window on first use, then always shows, activates and returns the
		/// single instance, so callers can chain calls on the result.
		/// </summary>
		private DittoPairingWindow ShowDittoPairingWindow()
		{
			if (DittoPairingWindowInstance == null)
			{
				Logger.I(TAG, "[UX] [DT] Opening Ditto pairing window");
				DittoPairingWindowInstance = new DittoPairingWindow();
				// Clearing the field on Closed means the next call builds a fresh window instead
				// of reusing a closed one.
				DittoPairingWindowInstance.Closed += (sender, e) => { DittoPairingWindowInstance = null; };
			}

			DittoPairingWindowInstance.Show();
			DittoPairingWindowInstance.Activate();
			return DittoPairingWindowInstance;
		}

		/// <summary>
		/// A device connected or left: the lobby's signage and dimmer and the connection info follow.
		/// </summary>
		private void DittoDevicesChanged()
		{
			if (DittoMainWindowInstance == null)
			{
				return;
			}

			DittoMainWindowInstance.RefreshSignageAsync();
			DittoMainWindowInstance.UpdateDimmerTimer();
			RefreshDittoMirroringConnectionInfo();
		}

		private void RefreshDittoMirroringConnectionInfo()
		{
			// Connection info is shown only when all three conditions hold. Losing any one of them
			// closes the info windows.
			if (DittoShowConnectionInfo && HasConnectedDevices && DittoMainWindowInstance != null)
			{
				DittoMirroringConnectionInfoWindow.ShowDittoMirroringConnectionInfoWindows(DittoCustomURL, DittoMainWindowInstance.RoomCode, DittoConnectionInfoPosition);
			}
			else
			{
				DittoMirroringConnectionInfoWindow.CloseDittoMirroringConnectionInfoWindows();
			}
		}
		#endregion Methods

		#region Handlers
		#endregion Handlers
	}
}
