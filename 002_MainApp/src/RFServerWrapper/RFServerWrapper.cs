/*
 * Wraps a native screen-mirroring receiver server for managed callers. Setup chooses the data
 * folder, the renderer kind and the endpoint flag. RegisterInstance then pins the wrapper in a
 * GCHandle and creates the native server and its companion objects, several of which get that
 * handle as their context. NativeRun starts broadcasting, and NativeDestroy releases everything in
 * dependency order. Most other methods forward one call to one of the stored native pointers and
 * then call GC.KeepAlive, so the wrapper stays reachable until the call returns. Per-client state
 * lives in the clients list, looked up by Index, and the class also holds managed helpers for
 * window tiling, orientation compensation, BMP screenshots and a QR bitmap.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace RFServerWrapper
{

	/// <summary>
	/// The pointer fields are null until RegisterInstance runs and are null again after
	/// NativeDestroy. Methods that forward a pointer expect to be called between those two calls.
	/// </summary>
	public class RFServerWrapper
	{
		/// <summary>
		/// Set only when useClassicRenderer is true at RegisterInstance; otherwise renderManager is
		/// created instead. Every renderer method branches on the same flag to pick the pointer it
		/// uses.
		/// </summary>
		public unsafe _RFD3DRenderManager* classicRenderManager;

		public unsafe _RFWindowsCameraCapture* cameraCapture;

		/// <summary>
		/// Maps a client index to the last frame string recorded for it; AddFrameToFrameDictionary
		/// keeps exactly one entry per index by replacing an older one.
		/// </summary>
		public readonly Dictionary<int, string> clientFrameDictionary = new Dictionary<int, string>();

		/// <summary>
		/// Managed mirror of connected clients. It is searched linearly by
		/// RFWinClientConnection.Index rather than by list position, and NativeDestroy clears it.
		/// </summary>
		public List<RFWinClientConnection> clients = null;

		/// <summary>
		/// Holds the last name given to NativeRun or SetBroadcastName, which RestartBroadcast sends
		/// again.
		/// </summary>
		public string broadcastName;

		/// <summary>
		/// Holds the last password given to NativeRun or SetAirPlayPassword.
		/// </summary>
		public string broadcastPassword;

		public unsafe _RFWindowsMicrophoneCapture* microphoneRecorder;

		public unsafe RFDX11RenderManager* renderManager;

		public unsafe _RFServer* server;

		public bool IsClosing = false;

		public string sspPinCode;

		public bool DisplayCaptureEnabled;

		public bool enableDecodedFrameLogging;

		public bool enableStatsTrackingLogging;

		public bool useClassicRenderer;

		public bool useQAEndpoint;

		/// <summary>
		/// Sent to the native server by SetBroadcastName just before the name itself, so changing
		/// it takes effect on the next name update.
		/// </summary>
		public bool usingSystemName;

		public unsafe _DTReceiverAPI* dittoAPI;

		public string overridePIN;

		/// <summary>
		/// Created from the server in RegisterInstance and destroyed in NativeDestroy; the ad
		/// methods forward to it.
		/// </summary>
		private unsafe _SQInAppAdController *adController;

		private bool prd;

		/// <summary>
		/// Together with hasHEVCExtension, caches the codec query so that GetHasHEVCVideoExtension
		/// asks native code only once per wrapper.
		/// </summary>
		private bool checkedCodecs = false;

		private bool hasHEVCExtension = false;

		/// <summary>
		/// Pins this wrapper. Its IntPtr is the context pointer passed to the native create calls,
		/// and IsAllocated acts as the registered flag for RegisterInstance.
		/// </summary>
		private GCHandle voidContextHandle;

		/// <summary>
		/// Stored by SetNativeCallback and returned unchanged by GetNativeCallback; the wrapper
		/// itself never calls it.
		/// </summary>
		private IRFServerWrapperCallback callback;

		private unsafe _DTRemoteManager* dtRemoteManager;

		/// <summary>
		/// Set by Setup. It is the native server's data root and the anchor from which
		/// RF3DataFolder finds the older data folder.
		/// </summary>
		private string dataFolder;

		public RFServerWrapper()
		{
			this.clients = new List<RFWinClientConnection>();
		}
		/// <summary>
		/// Must run before RegisterInstance, which reads both dataFolder and useClassicRenderer.
		/// </summary>
		public void Setup(bool useRoamingFolder, bool useClassicRenderer, bool enableStatsLogging, bool useQAEndpoints)
		{
			this.useClassicRenderer = useClassicRenderer;
			this.enableStatsTrackingLogging = enableStatsLogging;
			this.useQAEndpoint = useQAEndpoints;
			// The endpoint choice goes to the native layer at once, before any server object
			// exists.
			NativeMethods.APRFSetUseQAEndpoints(useQAEndpoints);
			// Builds a fixed two-level subfolder under either the roaming or the local application
			// data folder. The logger is pointed at the same place.
			this.dataFolder = Path.Combine(Environment.GetFolderPath(useRoamingFolder ? Environment.SpecialFolder.ApplicationData : Environment.SpecialFolder.LocalApplicationData), "Squirrels", "Reflector 4");
			Squirrels.CLRLogger.SetLogFolder(this.dataFolder);
		}
		public unsafe void RegisterInstance()
		{
			Squirrels.Logger.I("MANAGED", "[WRAPPER] Register instance");
			// A second call while the handle is allocated does nothing, so one handle never gets a
			// second set of native objects.
			if (this.voidContextHandle.IsAllocated)
			{
				return;
			}
			// The handle keeps this object alive and gives native code a stable pointer back to
			// it. It stays allocated until NativeDestroy frees it.
			this.voidContextHandle = GCHandle.Alloc(this);
			void* context = (void*)GCHandle.ToIntPtr(this.voidContextHandle);
			// The server is created first because the camera, microphone, receiver API, ad
			// controller and remote manager below are all created from it.
			this.server = NativeMethods.RFServerCreate(NativeMethods.SQStringFromString(this.dataFolder), context);
			// Exactly one render manager kind is created here, chosen by the flag Setup stored.
			// The other pointer stays null for the wrapper's lifetime.
			if (this.useClassicRenderer)
			{
				this.classicRenderManager = NativeMethods.RFD3DRenderManagerCreate(context);
			}
			else
			{
				this.renderManager = NativeMethods.RFDX11RenderManagerCreate(context);
			}
			this.cameraCapture = NativeMethods.RFWindowsCameraCaptureCreate(this.server);
			this.microphoneRecorder = NativeMethods.RFWindowsMicrophoneCaptureCreate(this.server);
			this.dittoAPI = NativeMethods.DTReceiverAPICreate(this.server, context);
			this.adController = NativeMethods.SQInAppAdControllerCreate(this.server, context);
			this.dtRemoteManager = NativeMethods.DTRemoteManagerCreate(this.server, context);
			// GC.KeepAlive keeps the wrapper reachable up to this point, so the object pinned
			// behind the native context cannot be collected while the native call runs. The same
			// pattern ends most methods below.
			GC.KeepAlive(this);
		}
		public unsafe void NativeRun(string broadcastName, string airPlayPassword, RFServerWrapperOptimizeMode optimizeMode)
		{
			Squirrels.Logger.I("MANAGED", "[WRAPPER] Native run");
			this.broadcastName = broadcastName;
			this.broadcastPassword = airPlayPassword;
			// Both strings are wrapped as native strings, and the optimize mode enum is passed as
			// its int value.
			NativeMethods.RFServerRun(this.server, NativeMethods.SQStringFromString(broadcastName), NativeMethods.SQStringFromString(airPlayPassword), (int)optimizeMode);
			GC.KeepAlive(this);
		}
		public unsafe void NativeDestroy()
		{
			Squirrels.Logger.I("MANAGED", "[WRAPPER] Native destroy");
			// With no server there is nothing to tear down, so a repeated destroy returns here.
			// This also skips freeing the handle a second time.
			if (this.server == null)
			{
				return;
			}
			// Dependents go before RFServerDestroy because each was created from the server. The
			// microphone's local connection is disabled before the microphone itself is destroyed.
			NativeMethods.RFWindowsCameraCaptureDestroy(this.cameraCapture);
			NativeMethods.RFLocalConnectionSetEnabled(NativeMethods.RFWindowsMicrophoneCaptureGetLocalConnection(this.microphoneRecorder), false);
			NativeMethods.RFWindowsMicrophoneCaptureDestroy(this.microphoneRecorder);
			NativeMethods.DTReceiverAPIDestroy(this.dittoAPI);
			NativeMethods.SQInAppAdControllerDestroy(this.adController);
			NativeMethods.DTRemoteManagerDestroy(this.dtRemoteManager);
			NativeMethods.RFServerDestroy(this.server);
			// Nulling the pointers lets the null checks in NativeStop, NativeStartAgain,
			// GetQuickConnectCode and similar methods see the destroyed state.
			this.cameraCapture = null;
			this.microphoneRecorder = null;
			this.dittoAPI = null;
			this.adController = null;
			this.dtRemoteManager = null;
			this.server = null;
			// The render manager is destroyed after the server, through a shared entry point that
			// receives whichever pointer the flag selects.
			NativeMethods.RFRenderManagerDestroy(this.useClassicRenderer ? (void*)this.classicRenderManager : this.renderManager);
			this.classicRenderManager = null;
			this.renderManager = null;
			this.clients.Clear();
			// Freeing the handle clears IsAllocated, so RegisterInstance can run again and create
			// a fresh set of native objects.
			this.voidContextHandle.Free();
			GC.KeepAlive(this);
		}
		public unsafe bool ValidateLicenseKey(string key)
		{
			// The key is wrapped in a native string only for the duration of the call and released
			// right after.
			_SQString* key2 = NativeMethods.SQStringFromString(key);
			bool result = NativeMethods.APRFValidateLicenseKey(key2);
			NativeMethods.SQObjectRelease(key2);
			GC.KeepAlive(this);
			return result;
		}
        public unsafe void BeginTransaction()
        {
            NativeMethods.RFServerBeginTransaction(this.server);
            GC.KeepAlive(this);
        }
		public unsafe void BringToFront()
		{
			NativeMethods.RFServerBringToFront(this.server);
			GC.KeepAlive(this);
		}
		public unsafe void CheckForAds()
		{
			NativeMethods.SQInAppAdControllerCheckAds(this.adController);
			GC.KeepAlive(this);
		}
		public unsafe void ClearIgnoredAds()
		{
			NativeMethods.SQInAppAdControllerClearIgnoredAds(this.adController);
			GC.KeepAlive(this);
		}
		public unsafe void ClearValueInKVStore(string key, bool useSecure)
		{
			// The key string is released after the clear; useSecure selects which store the native
			// side clears.
			_SQString* key2 = NativeMethods.SQStringFromString(key);
			NativeMethods.RFServerClearValueInKVStore(this.server, key2, useSecure);
			NativeMethods.SQObjectRelease(key2);
			GC.KeepAlive(this);
		}
		public unsafe bool DoesClientHaveMirroringConnection(int clientIndex)
		{
			bool result = NativeMethods.RFServerDoesClientHaveMirroringConnection(this.server, clientIndex);
			GC.KeepAlive(this);
			return result;
		}
		public unsafe void EndTransaction()
		{
			NativeMethods.RFServerEndTransaction(this.server);
			GC.KeepAlive(this);
		}
		public unsafe int GetActiveConnections()
		{
			int result = NativeMethods.RFServerGetActiveConnections(this.server);
			GC.KeepAlive(this);
			return result;
		}
		public unsafe bool GetClientEmphasized(int clientIndex)
		{
			// The native call returns an int, and only 1 counts as emphasized; any other value
			// reads as false.
			bool result = NativeMethods.RFServerIsClientEmphasized(this.server, clientIndex) == 1;
			GC.KeepAlive(this);
			return result;
		}
		/// <summary>
		/// Returns the first client whose Index matches. It returns null when the list is null or
		/// no client has that index.
		/// </summary>
		public RFWinClientConnection GetClientWithIndex(int clientIndex)
		{
			RFWinClientConnection result = null;
			if (this.clients != null)
			{
				for (int i = 0; i < this.clients.Count; i++)
				{
					RFWinClientConnection rFWinClientConnection = this.clients[i];
					if (rFWinClientConnection.Index == clientIndex)
					{
						result = rFWinClientConnection;
						break;
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Returns 0, 90, 180 or 270 degrees between the client's reported Orientation and its
		/// stored ForcedOrientation. It reads the stored value, so callers set ForcedOrientation
		/// first, as SetClientForcedOrientation does.
		/// </summary>
		public int GetCompensationWithClientAndForcedOrientation(RFWinClientConnection clientConnection, RFServerWrapperDeviceOrientation forcedOrientation)
		{
			Debug.WriteLine("GetCompensationWithClientAndForcedOrientation");
			int result = 0;
			// An Unknown forced orientation means no override and the result stays 0. The result
			// is also 0 when the current orientation is not one of the four handled values or
			// equals the forced one.
			if (clientConnection.ForcedOrientation != (int)RFServerWrapperDeviceOrientation.RFServerWrapperDeviceOrientationUnknown)
			{
				int orientation = clientConnection.Orientation;
				if (orientation != (int)RFServerWrapperDeviceOrientation.RFServerWrapperDeviceOrientationLandscapeLeft)
				{
					if (orientation != (int)RFServerWrapperDeviceOrientation.RFServerWrapperDeviceOrientationLandscapeRight)
					{
						if (orientation != (int)RFServerWrapperDeviceOrientation.RFServerWrapperDeviceOrientationPortraitBottom)
						{
							// From portrait top: forced landscape left gives 270, landscape right
							// gives 90 and portrait bottom gives 180.
							if (orientation == (int)RFServerWrapperDeviceOrientation.RFServerWrapperDeviceOrientationPortraitTop)
							{
								Debug.WriteLine("\tcurrent orientation: top");
								switch ((RFServerWrapperDeviceOrientation)clientConnection.ForcedOrientation)
								{
								case RFServerWrapperDeviceOrientation.RFServerWrapperDeviceOrientationLandscapeLeft:
									result = 270;
									break;
								case RFServerWrapperDeviceOrientation.RFServerWrapperDeviceOrientationLandscapeRight:
									result = 90;
									break;
								case RFServerWrapperDeviceOrientation.RFServerWrapperDeviceOrientationPortraitBottom:
									result = 180;
									break;
								}
							}
						}
						else
						{
							// From portrait bottom the landscape values are mirrored. For example,
							// forced landscape left gives 90, where portrait top would give 270.
							Debug.WriteLine("\tcurrent orientation: bottom");
							switch ((RFServerWrapperDeviceOrientation)clientConnection.ForcedOrientation)
							{
							case RFServerWrapperDeviceOrientation.RFServerWrapperDeviceOrientationLandscapeLeft:
								result = 90;
								break;
							case RFServerWrapperDeviceOrientation.RFServerWrapperDeviceOrientationLandscapeRight:
								result = 270;
								break;
							case RFServerWrapperDeviceOrientation.RFServerWrapperDeviceOrientationPortraitTop:
								result = 180;
								break;
							}
						}
					}
					else
					{
						// From landscape right: landscape left is a half turn, 180, while portrait
						// top gives 270 and portrait bottom gives 90.
						Debug.WriteLine("\tcurrent orientation: right");
						switch ((RFServerWrapperDeviceOrientation)clientConnection.ForcedOrientation)
						{
						case RFServerWrapperDeviceOrientation.RFServerWrapperDeviceOrientationLandscapeLeft:
							result = 180;
							break;
						case RFServerWrapperDeviceOrientation.RFServerWrapperDeviceOrientationPortraitTop:
							result = 270;
							break;
						case RFServerWrapperDeviceOrientation.RFServerWrapperDeviceOrientationPortraitBottom:
							result = 90;
							break;
						}
					}
				}
				else
				{
					// From landscape left: landscape right gives 180, portrait top gives 90 and
					// portrait bottom gives 270, the reverse of the landscape right case.
					Debug.WriteLine("\tcurrent orientation: left");
					switch ((RFServerWrapperDeviceOrientation)clientConnection.ForcedOrientation)
					{
					case RFServerWrapperDeviceOrientation.RFServerWrapperDeviceOrientationLandscapeRight:
						result = 180;
						break;
					case RFServerWrapperDeviceOrientation.RFServerWrapperDeviceOrientationPortraitTop:
						result = 90;
						break;
					case RFServerWrapperDeviceOrientation.RFServerWrapperDeviceOrientationPortraitBottom:
						result = 270;
						break;
					}
				}
			}
			return result;
		}
		public unsafe RFServerWrapperDeviceOrientation GetDefaultDeviceOrientation(int clientIndex)
		{
			// The native int is cast straight to the wrapper's orientation enum.
			RFServerWrapperDeviceOrientation result = (RFServerWrapperDeviceOrientation)NativeMethods.RFServerGetClientDefaultOrientation(this.server, clientIndex);
			GC.KeepAlive(this);
			return result;
		}
		public unsafe List<RFWinClientConnection> GetDevices()
		{
			List<RFWinClientConnection> result = new List<RFWinClientConnection>();
			NativeMethods.RFServerGetDevices(this.server);
			GC.KeepAlive(this);
			return result;
		}
		public unsafe bool GetIsActive()
		{
			bool result = NativeMethods.RFServerIsActive(this.server);
			GC.KeepAlive(this);
			return result;
		}
		public unsafe bool GetIsMiracastSupported()
		{
			bool result = NativeMethods.RFServerIsMiracastSupported(this.server);
			GC.KeepAlive(this);
			return result;
		}
		public unsafe bool GetIsRunning()
		{
			bool result = NativeMethods.RFServerIsRunning(this.server);
			GC.KeepAlive(this);
			return result;
		}
		public unsafe bool GetIsPlayingVideo()
		{
			bool result = NativeMethods.RFServerIsPlayingVideo(this.server);
			GC.KeepAlive(this);
			return result;
		}
		public unsafe bool GetIsPlayingVideoForClient(int clientIndex)
		{
			bool result = NativeMethods.RFServerIsPlayingVideoForClient(this.server, clientIndex);
			GC.KeepAlive(this);
			return result;
		}
		public unsafe int GetMaxConnections()
		{
			int result = NativeMethods.RFServerGetMaxConnections(this.server);
			GC.KeepAlive(this);
			return result;
		}
		public IRFServerWrapperCallback GetNativeCallback()
		{
			return this.callback;
		}
		public unsafe RFServerWrapperOptimizeMode GetOptimizeMode()
		{
			RFServerWrapperOptimizeMode result = (RFServerWrapperOptimizeMode)NativeMethods.RFServerGetOptimizeMode(this.server);
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetQuickConnectCode()
		{
			// Returns an empty string, without any native call, before the server exists or after
			// it is destroyed.
			if (this.server == null)
			{
				return "";
			}
			// The broadcast IP's C string is encoded by the native helper into a newly allocated C
			// string. That string is copied into a managed string and then released with free.
			System.SByte* v = NativeMethods.APRFBase30EncodeIP(NativeMethods.SQStringCString(NativeMethods.RFServerGetBroadcastIP(this.server)));
			string result = new string(v);
			NativeMethods.free(v);
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetValueFromSQKVStore(string key, bool useSecure)
		{
			_SQString* key2 = NativeMethods.SQStringFromString(key);
			// The key is released after the lookup, and the returned native string is converted by
			// StringFromSQString.
			string result = NativeMethods.StringFromSQString(NativeMethods.RFServerGetValueFromKVStoreAsString(this.server, key2, useSecure));
			NativeMethods.SQObjectRelease(key2);
			GC.KeepAlive(this);
			return result;
		}
		public unsafe void IgnoreAd(string imageURL)
		{
			NativeMethods.SQInAppAdControllerIgnoreAd(this.adController, NativeMethods.SQStringFromString(imageURL));
			GC.KeepAlive(this);
		}
		public unsafe void NativeStartAgain()
		{
			Squirrels.Logger.I("MANAGED", "[WRAPPER] Native start again");
			// Does nothing when no server exists.
			if (this.server != null)
			{
				NativeMethods.RFServerStartAgain(this.server);
			}
			GC.KeepAlive(this);
		}
		public unsafe void NativeStop()
		{
			Squirrels.Logger.I("MANAGED", "[WRAPPER] Native stop");
			// Stops only a server that reports it is running. On a stopped or destroyed server the
			// call does nothing.
			if (this.server != null && NativeMethods.RFServerIsRunning(this.server))
			{
				NativeMethods.RFServerStop(this.server);
			}
			GC.KeepAlive(this);
		}
		public unsafe void NativeSetPrd(bool prd, ulong value)
		{
			// The flag is sent as a byte, 1 or 0, together with the value.
			NativeMethods.RFServerSetPRD(this.server, (byte)(prd ? 1 : 0), value);
			GC.KeepAlive(this);
		}
		public unsafe void NativeTrip()
		{
			Squirrels.Logger.I("MANAGED", "[WRAPPER] Native trip");
			NativeMethods.RFServerTrip(this.server);
			GC.KeepAlive(this);
		}
		public unsafe void PauseVideo()
		{
			NativeMethods.RFServerPauseVideo(this.server);
			GC.KeepAlive(this);
		}
		public unsafe void PauseVideoForClient(int clientIndex)
		{
			NativeMethods.RFServerPauseVideoForClient(this.server, clientIndex);
			GC.KeepAlive(this);
		}
		public unsafe void PlayVideo()
		{
			NativeMethods.RFServerPlayVideo(this.server);
			GC.KeepAlive(this);
		}
		public unsafe void PlayVideoForClient(int clientIndex)
		{
			NativeMethods.RFServerPlayVideoForClient(this.server, clientIndex);
			GC.KeepAlive(this);
		}
		public unsafe void RemoveAllConnections()
		{
			NativeMethods.RFServerRemoveAllConnections(this.server);
			GC.KeepAlive(this);
		}
		public unsafe void RemoveAllConnectionsForClient(int clientIndex)
		{
			NativeMethods.RFServerRemoveAllConnectionsForClient(this.server, clientIndex);
			GC.KeepAlive(this);
		}
		public void RestartBroadcast()
		{
			Squirrels.Logger.I("MANAGED", "Restart broadcast");
			// Sending the stored name again through SetBroadcastName also sends the current
			// usingSystemName flag.
			this.SetBroadcastName(this.broadcastName);
		}
		public unsafe string RFServerWrapperGetMacAddress()
		{
			// Requests the MAC address in the colon-separated format. No server pointer is
			// involved.
			string result = NativeMethods.StringFromSQString(NativeMethods.GetMacAddress(SQMacAddressFormat.SQMacAddressFormatColons));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe void SeekVideo(double time)
		{
			NativeMethods.RFServerSeekVideo(this.server, time);
			GC.KeepAlive(this);
		}
		public unsafe void SeekVideoForClient(double time, int clientIndex)
		{
			NativeMethods.RFServerSeekVideoForClient(this.server, time, clientIndex);
			GC.KeepAlive(this);
		}
		public unsafe void SendClientFrameSelected(string clientFrame, int clientIndex)
		{
			// The frame string is copied to unmanaged ANSI memory, wrapped, sent, and then both
			// copies are freed in reverse order. After that, the managed client, if present,
			// records the same string.
			IntPtr intPtr = Marshal.StringToHGlobalAnsi(clientFrame);
			_SQString* frame = NativeMethods.SQStringWithCString((System.SByte*)(void*)intPtr, 0u);
			NativeMethods.RFServerSetClientDeviceFrame(this.server, clientIndex, frame);
			NativeMethods.SQObjectRelease(frame);
			Marshal.FreeHGlobal(intPtr);
			RFWinClientConnection clientWithIndex = this.GetClientWithIndex(clientIndex);
			if (clientWithIndex != null)
			{
				clientWithIndex.DeviceFrameString = clientFrame;
			}
			GC.KeepAlive(this);
		}
		public unsafe void SendRemotePairCode(string remoteCode, int remoteId)
		{
			IntPtr intPtr = Marshal.StringToHGlobalAnsi(remoteCode);
			// Same copy, wrap, send and free sequence as SendClientFrameSelected, with the code
			// addressed by remote id instead of client index.
			_SQString* code = NativeMethods.SQStringWithCString((System.SByte*)(void*)intPtr, 0u);
			NativeMethods.RFServerSendRemotePairCode(this.server, remoteId, code);
			NativeMethods.SQObjectRelease(code);
			Marshal.FreeHGlobal(intPtr);
			GC.KeepAlive(this);
		}
		public unsafe void SendToBack()
		{
			NativeMethods.RFServerSendToBack(this.server);
			GC.KeepAlive(this);
		}
		public unsafe void SetAirPlayPassword(string password)
		{
			// The managed copy is updated before the native call is made.
			this.broadcastPassword = password;
			IntPtr intPtr = Marshal.StringToHGlobalAnsi(password);
			System.SByte* ptr = (System.SByte*)(void*)intPtr;
			NativeMethods.RFServerSetAirPlayPassword(this.server, NativeMethods.SQStringWithCString(ptr, 0u));
			GC.KeepAlive(this);
		}
		public unsafe void SetBaseAudioPort(int port)
		{
			NativeMethods.RFServerSetBaseAudioPort(this.server, port);
			GC.KeepAlive(this);
		}
		public unsafe void SetBroadcastName(string name)
		{
			this.broadcastName = name;
			// The name is converted to a C string, and the usingSystemName flag is sent to the
			// server before the name.
			System.SByte* code = NativeMethods.CStringFromString(name);
			NativeMethods.RFServerSetUsingSystemName(this.server, this.usingSystemName);
			NativeMethods.RFServerSetName(this.server, NativeMethods.SQStringWithCString(code, 0u));
			GC.KeepAlive(this);
		}
		public unsafe void SetCameraCaptureDevice(RFWinWebcamDevice device)
		{
			// A null device passes null pointers for both id and name. FreeHGlobal does nothing
			// for IntPtr.Zero, so the two frees below hold for both cases.
			IntPtr intPtr = device == null ? IntPtr.Zero : Marshal.StringToHGlobalAnsi(device.Id);
			System.SByte* ptr = (System.SByte*)(void*)intPtr;
			IntPtr intPtr2 = device == null ? IntPtr.Zero : Marshal.StringToHGlobalAnsi(device.Name);
			System.SByte* ptr2 = (System.SByte*)(void*)intPtr2;
			NativeMethods.RFWindowsCameraCaptureSetDevice(this.cameraCapture, ptr, ptr2);
			Marshal.FreeHGlobal(intPtr);
			Marshal.FreeHGlobal(intPtr2);
			GC.KeepAlive(this);
		}
		public unsafe void SetClientVisibility(int clientIndex, bool isVisible)
		{
			// The int and byte conversions end in the same bool value as isVisible.
			int v = isVisible ? 1 : 0;
			NativeMethods.RFServerSetClientVisibility(this.server, clientIndex, (byte)v != 0);
			GC.KeepAlive(this);
		}
		public unsafe void SetClientEmphasized(int clientIndex, bool emphasize)
		{
			int v = emphasize ? 1 : 0;
			// Emphasis is sent as int 1 or 0, which matches GetClientEmphasized treating only 1 as
			// true.
			NativeMethods.RFServerSetClientEmphasized(this.server, clientIndex, v);
			GC.KeepAlive(this);
		}
		public bool SetClientCurrentlyStreaming(int clientIndex, int currentlyStreaming)
		{
			// Returns true only when a known client's value actually changes. For example, setting
			// 2 on a client already at 2 returns false, and an unknown index also returns false
			// with nothing written.
			RFWinClientConnection clientWithIndex = this.GetClientWithIndex(clientIndex);
			bool flag = clientWithIndex == null;
			bool result;
			if (flag)
			{
				result = false;
			}
			else
			{
				bool flag2 = clientWithIndex.CurrentlyStreaming == currentlyStreaming;
				if (flag2)
				{
					result = false;
				}
				else
				{
					clientWithIndex.CurrentlyStreaming = currentlyStreaming;
					result = true;
				}
			}
			return result;
		}
		public bool SetClientHasMirroringPixelBuffer(int clientIndex, bool hasMirroringPixelBuffer)
		{
			// Same change-detecting rule as SetClientCurrentlyStreaming, applied to the mirroring
			// pixel-buffer flag.
			RFWinClientConnection clientWithIndex = this.GetClientWithIndex(clientIndex);
			bool flag = clientWithIndex == null;
			bool result;
			if (flag)
			{
				result = false;
			}
			else
			{
				bool flag2 = clientWithIndex.MirroringHasPixelBuffer == hasMirroringPixelBuffer;
				if (flag2)
				{
					result = false;
				}
				else
				{
					clientWithIndex.MirroringHasPixelBuffer = hasMirroringPixelBuffer;
					result = true;
				}
			}
			return result;
		}
		public bool SetClientHasVideoPixelBuffer(int clientIndex, bool hasVideoPixelBuffer)
		{
			// Same change-detecting rule, applied to the video pixel-buffer flag.
			RFWinClientConnection clientWithIndex = this.GetClientWithIndex(clientIndex);
			bool flag = clientWithIndex == null;
			bool result;
			if (flag)
			{
				result = false;
			}
			else
			{
				bool flag2 = clientWithIndex.VideoHasPixelBuffer == hasVideoPixelBuffer;
				if (flag2)
				{
					result = false;
				}
				else
				{
					clientWithIndex.VideoHasPixelBuffer = hasVideoPixelBuffer;
					result = true;
				}
			}
			return result;
		}
		public unsafe void SetDeviceStartupVisibility(int clientIndex, RFServerWrapperDeviceStartupVisibility visibility)
		{
			// The native setting is applied first, so the visibility read back below already
			// reflects it.
			NativeMethods.RFServerSetClientStartupVisibility(this.server, clientIndex, (_RFDeviceStartupVisibility)visibility);
			RFWinClientConnection clientWithIndex = this.GetClientWithIndex(clientIndex);
			if (clientWithIndex != null)
			{
				clientWithIndex.ClientDeviceStartupVisibility = (int)visibility;
				// IsVisible comes from the native server, where 1 means visible, rather than being
				// derived from the requested mode.
				clientWithIndex.IsVisible = NativeMethods.RFServerIsClientVisible(this.server, clientIndex) == 1;
			}
			GC.KeepAlive(this);
		}
		public void SetEnableDecodedFrameLogging(bool enable)
		{
			Debug.WriteLine("SetEnableDecodedFrameLogging");
			this.enableDecodedFrameLogging = enable;
		}
		public void SetIsClosing()
		{
			this.IsClosing = true;
		}
		public unsafe void SetMaxClients(int maxClients)
		{
			NativeMethods.RFServerSetMaxClients(this.server, maxClients);
			GC.KeepAlive(this);
		}
		public void SetNativeCallback(IRFServerWrapperCallback callback)
		{
			this.callback = callback;
		}
		public unsafe void SetPRD()
		{
			// Marks prd, then turns the watermark off on whichever render manager was created.
			this.prd = true;
			bool flag = this.useClassicRenderer;
			if (flag)
			{
				NativeMethods.RFD3DRenderManagerSetShowWatermark(this.classicRenderManager, false);
			}
			else
			{
				NativeMethods.RFDX11RenderManagerSetShowWatermark(this.renderManager, false);
			}
			GC.KeepAlive(this);
		}
		public unsafe void SetRoundRobin(bool enable)
		{
			NativeMethods.RFServerSetRoundRobin(this.server, enable);
			GC.KeepAlive(this);
		}
		public unsafe void SetUseExternalVideoPlayer(bool enable)
		{
			NativeMethods.RFServerSetUseExternalVideoPlayer(this.server, enable);
			GC.KeepAlive(this);
		}
		public unsafe void SetValueInKVStore(string key, string value, bool useSecure, bool deferPersist)
		{
			_SQString* key2 = NativeMethods.SQStringFromString(key);
			_SQString* value2 = NativeMethods.SQStringFromString(value);
			NativeMethods.RFServerStoreValueInKVStore(this.server, key2, value2, useSecure, deferPersist);
			NativeMethods.SQObjectRelease(key2);
			NativeMethods.SQObjectRelease(value2);
			GC.KeepAlive(this);
		}
		public unsafe void SetVideoPlaybackMode(RFServerWrapperVideoPlaybackMode mode)
		{
			NativeMethods.RFServerSetVideoPlaybackMode(this.server, (_RFServerVideoPlaybackMode)mode);
			GC.KeepAlive(this);
		}
		public bool GetHasHEVCVideoExtension()
		{
			// The first call queries the native codec info and caches the answer. Later calls
			// return the cached value, including a cached false.
			if (!this.checkedCodecs)
			{
				this.hasHEVCExtension = NativeMethods.SQWMCodecInfoHasHEVCExtension();
				this.checkedCodecs = true;
			}
			GC.KeepAlive(this);
			return this.hasHEVCExtension;
		}
		public static unsafe bool IsMediaFileHEVC(string file)
		{
			bool result;
			// This method is static and needs no server. A null path returns false without any
			// native call.
			if (file == null)
			{
				result = false;
			}
			else
			{
				_SQString* ptr = NativeMethods.SQStringFromString(file);
				bool isHEVC = NativeMethods.SQFFmpegMediaFileIsHEVC(ptr);
				NativeMethods.SQObjectRelease(ptr);
				result = isHEVC;
			}
			return result;
		}
		public unsafe uint validDeviceTypesForClient(int clientIndex)
		{
			// The native device-types value is cast to uint unchanged.
			uint result = (uint)NativeMethods.RFServerGetValidDeviceTypes(this.server, clientIndex);
			GC.KeepAlive(this);
			return result;
		}
		public void AddFrameToFrameDictionary(int clientIndex, string frame)
		{
			// Replaces any existing entry for the index. For example, adding frame A and then
			// frame B for client 3 leaves only B.
			if (!this.clientFrameDictionary.ContainsKey(clientIndex))
			{
				this.clientFrameDictionary.Add(clientIndex, frame);
			}
			else
			{
				this.clientFrameDictionary.Remove(clientIndex);
				this.clientFrameDictionary.Add(clientIndex, frame);
			}
		}
		public unsafe void RendererDestroy(int clientIndex)
		{
			// The classic renderer keeps separate mirroring and video renderers, and both are
			// destroyed. DX11 has a single per-client destroy call.
			if (this.useClassicRenderer)
			{
				NativeMethods.RFD3DRenderManagerDestroyMirroringRenderer(this.classicRenderManager, clientIndex);
				NativeMethods.RFD3DRenderManagerDestroyVideoRenderer(this.classicRenderManager, clientIndex);
			}
			else
			{
				NativeMethods.RFDX11RenderManagerDestroy(this.renderManager, clientIndex);
			}
			GC.KeepAlive(this);
		}
		public unsafe void RendererDumpDirectX()
		{
			// Only the DX11 renderer offers this dump; under the classic renderer the call does
			// nothing.
			if (!this.useClassicRenderer)
			{
				NativeMethods.RFDX11RenderManagerDumpDirectX(this.renderManager);
			}
			GC.KeepAlive(this);
		}
		public unsafe void RendererLock(RFWinClientConnection clientConnection)
		{
			// Locking and unlocking apply only to the classic renderer; under DX11 both calls do
			// nothing.
			if (this.useClassicRenderer)
			{
				NativeMethods.RFD3DRenderManagerLockRenderer(this.classicRenderManager, clientConnection.Index);
			}
			GC.KeepAlive(this);
		}
		public unsafe void RendererMirroringForceRebuild(int clientIndex)
		{
			// The classic renderer has no separate rebuild, so it updates the renderer instead.
			if (this.useClassicRenderer)
			{
				NativeMethods.RFD3DRenderManagerUpdateRenderer(this.classicRenderManager, clientIndex);
			}
			else
			{
				NativeMethods.RFDX11RenderManagerMirroringForceRebuild(this.renderManager, clientIndex);
			}
			GC.KeepAlive(this);
		}
		public unsafe bool RendererMirroringGetBackBufferDirty(RFWinClientConnection clientConnection)
		{
			bool result;
			// Only the classic renderer tracks a dirty back buffer, where the native value 1 means
			// dirty. Under DX11 this always returns false.
			if (this.useClassicRenderer)
			{
				bool isDirty = NativeMethods.RFD3DRenderManagerGetMirroringBackBufferDirty(this.classicRenderManager, clientConnection.Index) == 1;
				GC.KeepAlive(this);
				result = isDirty;
			}
			else
			{
				GC.KeepAlive(this);
				result = false;
			}
			return result;
		}
		public unsafe bool RendererMirroringRender(int clientIndex)
		{
			bool result;
			// DX11 only: a non-negative native status counts as rendered. The classic renderer
			// always returns false here.
			if (!this.useClassicRenderer)
			{
				bool rendered = NativeMethods.RFDX11RenderManagerMirroringRender(this.renderManager, clientIndex) >= 0;
				GC.KeepAlive(this);
				result = rendered;
			}
			else
			{
				GC.KeepAlive(this);
				result = false;
			}
			return result;
		}
		public unsafe void RendererMirroringRequestRender(RFWinClientConnection clientConnection)
		{
			// Classic only: queues a mirroring render for the client. Under DX11 the call does
			// nothing.
			if (this.useClassicRenderer)
			{
				NativeMethods.RFD3DRenderManagerRequestMirroringRender(this.classicRenderManager, clientConnection.Index);
			}
			GC.KeepAlive(this);
		}
		public unsafe bool RendererMirroringSetWindowSize(int clientIndex, int width, int height)
		{
			bool result;
			// DX11 only, with width and height cast to uint. A non-negative native status counts
			// as success, and the classic renderer always returns false.
			if (!this.useClassicRenderer)
			{
				bool resized = NativeMethods.RFDX11RenderManagerMirroringSetWindowSize(this.renderManager, clientIndex, (uint)width, (uint)height) >= 0;
				GC.KeepAlive(this);
				result = resized;
			}
			else
			{
				GC.KeepAlive(this);
				result = false;
			}
			return result;
		}
		public unsafe void RendererUnlock(RFWinClientConnection clientConnection)
		{
			if (this.useClassicRenderer)
			{
				NativeMethods.RFD3DRenderManagerUnlockRenderer(this.classicRenderManager, clientConnection.Index);
			}
			GC.KeepAlive(this);
		}
		public unsafe void RendererUpdate(int clientIndex)
		{
			// Classic only; under DX11 the call does nothing.
			if (this.useClassicRenderer)
			{
				NativeMethods.RFD3DRenderManagerUpdateRenderer(this.classicRenderManager, clientIndex);
			}
			GC.KeepAlive(this);
		}
		public unsafe void RendererVideoForceRebuild(int clientIndex)
		{
			// Like the mirroring rebuild, the classic renderer falls back to a renderer update.
			if (this.useClassicRenderer)
			{
				NativeMethods.RFD3DRenderManagerUpdateRenderer(this.classicRenderManager, clientIndex);
			}
			else
			{
				NativeMethods.RFDX11RenderManagerVideoForceRebuild(this.renderManager, clientIndex);
			}
			GC.KeepAlive(this);
		}
		public unsafe bool RendererVideoGetBackBufferDirty(RFWinClientConnection clientConnection)
		{
			bool result;
			// Only the classic renderer reports a dirty video back buffer; under DX11 this is
			// always false.
			if (this.useClassicRenderer)
			{
				bool isDirty = NativeMethods.RFD3DRenderManagerGetVideoBackBufferDirty(this.classicRenderManager, clientConnection.Index) == 1;
				GC.KeepAlive(this);
				result = isDirty;
			}
			else
			{
				GC.KeepAlive(this);
				result = false;
			}
			return result;
		}
		public unsafe bool RendererVideoRender(int clientIndex)
		{
			bool result;
			// DX11 only; the classic renderer always returns false.
			if (!this.useClassicRenderer)
			{
				bool rendered = NativeMethods.RFDX11RenderManagerVideoRender(this.renderManager, clientIndex) >= 0;
				GC.KeepAlive(this);
				result = rendered;
			}
			else
			{
				GC.KeepAlive(this);
				result = false;
			}
			return result;
		}
		public unsafe void RendererVideoRequestRender(RFWinClientConnection clientConnection)
		{
			// Classic only: queues a video render for the client.
			if (this.useClassicRenderer)
			{
				NativeMethods.RFD3DRenderManagerRequestVideoRender(this.classicRenderManager, clientConnection.Index);
			}
			GC.KeepAlive(this);
		}
		public unsafe bool RendererVideoSetDimensions(int clientIndex, int width, int height, int xInset, int yInset, int rotation)
		{
			// The classic renderer creates a new video renderer from width, height and rotation,
			// ignores the insets and always reports success. DX11 updates dimensions and insets
			// and fails only on a negative native status.
			if (this.useClassicRenderer)
			{
				NativeMethods.RFD3DRenderManagerCreateVideoRenderer(this.classicRenderManager, width, height, rotation, clientIndex);
			}
			else
			{
				if (NativeMethods.RFDX11RenderManagerVideoSetDimensions(this.renderManager, clientIndex, (uint)width, (uint)height, (uint)xInset, (uint)yInset, (uint)rotation) < 0)
				{
					GC.KeepAlive(this);
					return false;
				}
			}
			GC.KeepAlive(this);
			return true;
		}
		public unsafe bool RendererVideoSetWindowSize(int clientIndex, int width, int height)
		{
			bool result;
			// DX11 only; a non-negative native status counts as resized.
			if (!this.useClassicRenderer)
			{
				bool resized = NativeMethods.RFDX11RenderManagerVideoSetWindowSize(this.renderManager, clientIndex, (uint)width, (uint)height) >= 0;
				GC.KeepAlive(this);
				result = resized;
			}
			else
			{
				GC.KeepAlive(this);
				result = false;
			}
			return result;
		}
		public unsafe bool ClearDittoPairing()
		{
			// Returns the receiver API's native result for clearing the pairing.
			bool result = NativeMethods.DTReceiverAPIClearPairing(this.dittoAPI);
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetDittoBrandingBackgroundColor()
		{
			// This and the following branding and help getters each convert one native string from
			// the receiver API with StringFromSQString.
			string result = NativeMethods.StringFromSQString(NativeMethods.DTReceiverAPIGetBrandingBackgroundColor(this.dittoAPI));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetDittoBrandingBackgroundImageType()
		{
			string result = NativeMethods.StringFromSQString(NativeMethods.DTReceiverAPIGetBrandingBackgroundImageType(this.dittoAPI));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetDittoBrandingBackgroundImageUrl()
		{
			string result = NativeMethods.StringFromSQString(NativeMethods.DTReceiverAPIGetBrandingBackgroundImageUrl(this.dittoAPI));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetDittoBrandingCustomDomainUrl()
		{
			string result = NativeMethods.StringFromSQString(NativeMethods.DTReceiverAPIGetBrandingCustomDomainUrl(this.dittoAPI));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetDittoBrandingLogoImageType()
		{
			string result = NativeMethods.StringFromSQString(NativeMethods.DTReceiverAPIGetBrandingLogoImageType(this.dittoAPI));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetDittoBrandingLogoImageUrl()
		{
			string result = NativeMethods.StringFromSQString(NativeMethods.DTReceiverAPIGetBrandingLogoImageUrl(this.dittoAPI));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetDittoBrandingTextColor()
		{
			string result = NativeMethods.StringFromSQString(NativeMethods.DTReceiverAPIGetBrandingTextColor(this.dittoAPI));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetDittoHelpDeskEmail()
		{
			string result = NativeMethods.StringFromSQString(NativeMethods.DTReceiverAPIGetHelpDeskEmail(this.dittoAPI));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetDittoHelpDeskPhone()
		{
			string result = NativeMethods.StringFromSQString(NativeMethods.DTReceiverAPIGetHelpDeskPhone(this.dittoAPI));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetDittoHelpDeskURL()
		{
			string result = NativeMethods.StringFromSQString(NativeMethods.DTReceiverAPIGetHelpDeskURL(this.dittoAPI));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetDittoHelpText()
		{
			string result = NativeMethods.StringFromSQString(NativeMethods.DTReceiverAPIGetHelpText(this.dittoAPI));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetDittoLastErrorMessage()
		{
			string result = NativeMethods.StringFromSQString(NativeMethods.DTReceiverAPIGetLastErrorMessage(this.dittoAPI));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe bool GetDittoMirroringEnabled()
		{
			bool result = NativeMethods.DTReceiverAPIGetMirroringEnabled(this.dittoAPI);
			GC.KeepAlive(this);
			return result;
		}
		public unsafe WinDTReceiverLowProfileMode GetDittoLowProfileMode()
		{
			// Native int values are cast directly to the wrapper's enums here and in the next
			// getter.
			WinDTReceiverLowProfileMode result = (WinDTReceiverLowProfileMode)NativeMethods.DTReceiverAPIGetLowProfileMode(this.dittoAPI);
			GC.KeepAlive(this);
			return result;
		}
		public unsafe WinDTReceiverOnscreenCodePosition GetDittoOnscreenCodePosition()
		{
			WinDTReceiverOnscreenCodePosition result = (WinDTReceiverOnscreenCodePosition)NativeMethods.DTReceiverAPIGetOnscreenCodePosition(this.dittoAPI);
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetDittoOrganizationName()
		{
			string result = NativeMethods.StringFromSQString(NativeMethods.DTReceiverAPIGetOrganizationName(this.dittoAPI));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetDittoPairingCode()
		{
			string result = NativeMethods.StringFromSQString(NativeMethods.DTReceiverAPIGetPairingCode(this.dittoAPI));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetDittoRoomCode()
		{
			string result = NativeMethods.StringFromSQString(NativeMethods.DTReceiverAPIGetRoomCode(this.dittoAPI));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetDittoRoomName()
		{
			string result = NativeMethods.StringFromSQString(NativeMethods.DTReceiverAPIGetRoomName(this.dittoAPI));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetDittoReceiverName()
		{
			string result = NativeMethods.StringFromSQString(NativeMethods.DTReceiverAPIGetReceiverDisplayName(this.dittoAPI));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe int GetDittoSettingsGeneralScreenDimPercent()
		{
			int result = NativeMethods.DTReceiverAPIGetSettingsGeneralScreenDimPercent(this.dittoAPI);
			GC.KeepAlive(this);
			return result;
		}
		public unsafe void EnableFullDittoAPILogging()
		{
			NativeMethods.DTReceiverAPIEnableFullAPILogging(this.dittoAPI);
			GC.KeepAlive(this);
		}
		public unsafe bool PairWithCodeAndToken(string code, string token)
		{
			// The code and token are wrapped as native strings for the pairing request. The bool
			// is the receiver API's result.
			bool result = NativeMethods.DTReceiverAPIPairWithPreGeneratedCode(this.dittoAPI, NativeMethods.SQStringFromString(code), NativeMethods.SQStringFromString(token));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe bool PairWithOrganizationDeploymentCode(string orgId, string deploymentCode, string room, string deviceName)
		{
			// Four strings are wrapped for the request, and the third native argument is fixed at
			// 0.
			bool result = NativeMethods.DTReceiverAPIPairWithPreConfiguredSettings(this.dittoAPI, NativeMethods.SQStringFromString(orgId), NativeMethods.SQStringFromString(deploymentCode), 0L, NativeMethods.SQStringFromString(room), NativeMethods.SQStringFromString(deviceName));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe bool RequestDittoGeneratePairingCode()
		{
			bool result = NativeMethods.DTReceiverAPIGeneratePairingCode(this.dittoAPI);
			GC.KeepAlive(this);
			return result;
		}
		public unsafe bool RequestDittoStatus()
        {
            bool result = NativeMethods.DTReceiverAPICheckStatus(this.dittoAPI);
            GC.KeepAlive(this);
            return result;
        }
		public unsafe bool ReportAlertDisplayStatus(string alertId, bool didAlertGetDisplayed, string intendedShowTimeInGMTEpoch, WinDTAlertDisplayScreenState screenState, string notes)
        {
            // The display time stays a string, and the screen state enum is cast to the native
            // DTAlertDisplayScreenState.
            bool result = NativeMethods.DTReceiverAPIReportAlertDisplayStatus(this.dittoAPI, NativeMethods.SQStringFromString(alertId), didAlertGetDisplayed, NativeMethods.SQStringFromString(intendedShowTimeInGMTEpoch), (DTAlertDisplayScreenState)screenState, NativeMethods.SQStringFromString(notes));
            GC.KeepAlive(this);
            return result;
        }
		public unsafe void ShutdownDittoCore()
        {
            NativeMethods.DTReceiverAPIShutdown(this.dittoAPI);
            GC.KeepAlive(this);
        }
		public void ClearPairedModerators()
        {
            // Clears known remotes through a static native call that takes no manager pointer.
            NativeMethods.DTRemoteManagerClearKnownRemotes();
            GC.KeepAlive(this);
        }
		public unsafe _DTRemoteManager* GetDittoRemoteManager()
        {
            // Returns the raw pointer, which is null before RegisterInstance and after
            // NativeDestroy.
            return this.dtRemoteManager;
        }
        public unsafe void UpdateDTRemote()
        {
            // Builds a native array of capability dictionaries, one for each managed client that
            // the server still resolves by index, and hands it to the remote manager.
            _SQArray* remoteServerList = NativeMethods.SQArrayWithCapacity(5u);

            if (this.clients != null)
            {
                for (int i = 0; i < this.clients.Count; i++)
                {
                    RFWinClientConnection rFWinClientConnection = this.clients[i];
                    // A client the native server no longer knows comes back null and is skipped.
                    _RFClient* client = NativeMethods.RFServerGetClientByIndex(this.server, rFWinClientConnection.Index);
                    if (client != null)
                    {
                        _SQDictionary* remoteServerClientCapabilities = NativeMethods.RFClientCreateDictionary(client);
                        NativeMethods.SQArrayAddObject(remoteServerList, remoteServerClientCapabilities);
                        // The local references to each dictionary and client are released after
                        // the add, and the array is released after the update.
                        NativeMethods.SQObjectRelease(remoteServerClientCapabilities);
                        NativeMethods.RFClientRelease(client);
                    }
                }
            }

            // With no clients, or none resolved, an empty array is still sent.
            NativeMethods.DTRemoteManagerUpdateDeviceList(dtRemoteManager, remoteServerList);
            NativeMethods.SQObjectRelease(remoteServerList);
            GC.KeepAlive(this);

        }

		public unsafe void SetAirPlaySecurityMode(RFServerWrapperAirPlaySecurityMode mode)
		{
			// This and the next two setters pass the mode enum as its int value.
			NativeMethods.RFServerSetAirPlaySecurityMode(this.server, (int)mode);
			GC.KeepAlive(this);
		}
		public unsafe void SetSSPSecurityMode(RFServerWrapperSSPSecurityMode mode)
		{
			NativeMethods.RFServerSetSSPSecurityMode(this.server, (int)mode);
			GC.KeepAlive(this);
		}
		public unsafe void SetOptimizeMode(RFServerWrapperOptimizeMode mode)
		{
			NativeMethods.RFServerSetOptimizeMode(this.server, (int)mode);
			GC.KeepAlive(this);
		}
		public unsafe void SetDeviceStartupVisibilityMode(RFServerWrapperDeviceStartupVisibility visibility)
		{
			// Sets the server-wide startup visibility mode, unlike SetDeviceStartupVisibility,
			// which targets one client.
			NativeMethods.RFServerSetDeviceStartupVisibilityMode(this.server, (_RFDeviceStartupVisibility)visibility);
			GC.KeepAlive(this);
		}
		public unsafe void SetDisableAirPlay(bool disable)
		{
			// Each protocol switch is the same native call with a different connection type.
			NativeMethods.RFServerSetProtocolDisabled(this.server, RFWinClientConnectionType.AirPlayMirroring, disable);
			GC.KeepAlive(this);
		}
		public unsafe void SetDisableChromecast(bool disable)
		{
			NativeMethods.RFServerSetProtocolDisabled(this.server, RFWinClientConnectionType.CastMirroring, disable);
			GC.KeepAlive(this);
		}
		public unsafe void SetDisableMiracast(bool disable)
		{
			NativeMethods.RFServerSetProtocolDisabled(this.server, RFWinClientConnectionType.MircastSink, disable);
			GC.KeepAlive(this);
		}
		public unsafe void SetDisableSSP(bool disable)
		{
			NativeMethods.RFServerSetProtocolDisabled(this.server, RFWinClientConnectionType.SquirrelsStreamingProtocol, disable);
			GC.KeepAlive(this);
		}
		public unsafe void SetEnableReflectorRemoteBroadcast(bool enable)
		{
			// The first flag picks the broadcast kind: true for the remote broadcast, false for
			// the student broadcast in the next method.
			NativeMethods.RFServerSetEnableRemoteBroadcast(this.server, true, enable);
			GC.KeepAlive(this);
		}
		public unsafe void SetEnableReflectorStudentBroadcast(bool enable)
		{
			NativeMethods.RFServerSetEnableRemoteBroadcast(this.server, false, enable);
			GC.KeepAlive(this);
		}
		public unsafe void SetAlwaysOnTop(bool alwaysOnTop)
		{
			// Display preferences travel as ints. Booleans become 1 or 0, while show-client-name
			// and scaling pass their value directly.
			NativeMethods.RFServerSetDisplayPreference(this.server, _RFDisplayPreference.RFDisplayPreferenceAlwaysOnTop, alwaysOnTop ? 1 : 0);
			GC.KeepAlive(this);
		}
		public unsafe void SetDefaultIsFullscreen(bool isFullscreen)
		{
			NativeMethods.RFServerSetDisplayPreference(this.server, _RFDisplayPreference.RFDisplayPreferenceDefaultIsFullscreen, isFullscreen ? 1 : 0);
			GC.KeepAlive(this);
		}
		public unsafe void SetShowClientName(int showClientName)
		{
			NativeMethods.RFServerSetDisplayPreference(this.server, _RFDisplayPreference.RFDisplayPreferenceShowClientName, showClientName);
			GC.KeepAlive(this);
		}
		public unsafe void SetDefaultScaling(RFWinLayoutScaleMode scaleMode)
		{
			NativeMethods.RFServerSetDisplayPreference(this.server, _RFDisplayPreference.RFDisplayPreferenceDefaultScaling, (int)scaleMode);
			GC.KeepAlive(this);
		}
		public unsafe void SetShowFrame(bool showFrame)
		{
			NativeMethods.RFServerSetDisplayPreference(this.server, _RFDisplayPreference.RFDisplayPreferenceShowFrame, showFrame ? 1 : 0);
			GC.KeepAlive(this);
		}
		public unsafe void SetUseDesktopForFullscreenBackground(bool useDesktop)
		{
			NativeMethods.RFServerSetDisplayPreference(this.server, _RFDisplayPreference.RFDisplayPreferenceUseDesktopForFullscreenBackground, useDesktop ? 1 : 0);
			GC.KeepAlive(this);
		}
		public unsafe void SetLaunchAtLogin(bool launchAtLogin)
		{
			NativeMethods.RFServerSetDisplayPreference(this.server, _RFDisplayPreference.RFDisplayPreferenceLaunchAtLogin, launchAtLogin ? 1 : 0);
			GC.KeepAlive(this);
		}
		public unsafe void SetVoiceOverVolume(double volume)
		{
			// Adjusts the microphone capture volume without touching the server.
			NativeMethods.RFWindowsMicrophoneCaptureSetVolume(this.microphoneRecorder, volume);
			GC.KeepAlive(this);
		}
		public unsafe List<RFWinNetworkInterface> GetNetworkInterfaces()
		{
			List<RFWinNetworkInterface> result = new List<RFWinNetworkInterface>();
			// Each native entry is an object array holding the id, name, included flag and
			// priority flag at positions 0 to 3.
			foreach (object[] networkInterface in NativeMethods.RFServerGetNetworkInterfaces(this.server))
			{
				result.Add(new RFWinNetworkInterface { Id = (string)networkInterface[0], Name = (string)networkInterface[1], IsIncluded = (bool)networkInterface[2], IsPriority = (bool)networkInterface[3] });
			}
			GC.KeepAlive(this);
			return result;
		}
		public unsafe void SetNetworkInterfaces(List<RFWinNetworkInterface> includedInterfaces, List<RFWinNetworkInterface> prioritizedInterfaces)
		{
			// Only the ids are sent, and a null list stays null through the ?. operator.
			NativeMethods.RFServerSetNetworkInterfaces(this.server, includedInterfaces?.ConvertAll(i => i.Id), prioritizedInterfaces?.ConvertAll(i => i.Id));
			GC.KeepAlive(this);
		}
		public List<RFWinAudioInputDevice> GetAudioInputDevices()
		{
			List<RFWinAudioInputDevice> result = new List<RFWinAudioInputDevice>();
			foreach (KeyValuePair<string, string> device in NativeMethods.RFWinAudioInputControllerGetDevices())
			{
				// Bus is left empty and LastUpdated is stamped with the local time of the call. No
				// server pointer is needed.
				result.Add(new RFWinAudioInputDevice { Id = device.Key, Name = device.Value, Bus = "", LastUpdated = DateTime.Now });
			}
			return result;
		}
		public unsafe List<RFWinWebcamDevice> GetWebcamDevices()
		{
			List<RFWinWebcamDevice> result = new List<RFWinWebcamDevice>();
			foreach (KeyValuePair<string, string> device in NativeMethods.RFWindowsCameraCaptureGetDevices(this.cameraCapture))
			{
				// Same mapping as the audio devices, but the list comes from the camera capture
				// object.
				result.Add(new RFWinWebcamDevice { Id = device.Key, Name = device.Value, Bus = "", LastUpdated = DateTime.Now });
			}
			GC.KeepAlive(this);
			return result;
		}
		public unsafe void ToggleCameraRecording(bool isOn)
		{
			// Enabling the camera's local connection turns recording on or off.
			NativeMethods.RFLocalConnectionSetEnabled(NativeMethods.RFWindowsCameraCaptureGetLocalConnection(this.cameraCapture), isOn);
			GC.KeepAlive(this);
		}
		public unsafe void SetRecordingProperties(int recordingMode, int recordingQuality, int width, int height, float framesPerSecond, int recordingResolution, int mode, int quality)
		{
			NativeMethods.RFServerSetRecordingProperties(this.server, mode, quality, width, height, framesPerSecond, recordingResolution);
			GC.KeepAlive(this);
		}
		public unsafe void SetRecordingBackgroundColor(byte red, byte green, byte blue)
		{
			NativeMethods.RFServerSetRecordingBackgroundColor(this.server, red, green, blue);
			GC.KeepAlive(this);
		}
		public unsafe void StartRecordingClient(int clientIndex, bool notBestForAppStore)
		{
			NativeMethods.RFServerStartRecordingClient(this.server, clientIndex, notBestForAppStore);
			GC.KeepAlive(this);
		}
		public unsafe void StopRecordingClient(int clientIndex)
		{
			NativeMethods.RFServerStopRecordingClient(this.server, clientIndex);
			GC.KeepAlive(this);
		}
		public unsafe void StartRecordingVoiceOver(string audioDeviceId)
		{
			// Selects the device first, then enables the microphone's local connection;
			// StopRecordingVoiceOver disables the same connection.
			NativeMethods.RFWindowsMicrophoneCaptureSetDevice(this.microphoneRecorder, NativeMethods.SQStringFromString(audioDeviceId));
			NativeMethods.RFLocalConnectionSetEnabled(NativeMethods.RFWindowsMicrophoneCaptureGetLocalConnection(this.microphoneRecorder), true);
			GC.KeepAlive(this);
		}
		public unsafe void StopRecordingVoiceOver()
		{
			NativeMethods.RFLocalConnectionSetEnabled(NativeMethods.RFWindowsMicrophoneCaptureGetLocalConnection(this.microphoneRecorder), false);
			GC.KeepAlive(this);
		}
		public unsafe byte[] TakeScreenshot(int clientIndex)
		{
			RFWinClientConnection connection = this.GetClientWithIndex(clientIndex);
			// The client's CurrentlyStreaming value picks the video or the mirroring frame. An
			// unknown client gets the mirroring frame.
			bool isVideo = connection != null && connection.CurrentlyStreaming == RFWinClientStreaming.RFWinClientStreamingVideo;
			_SQPixelBuffer* frame = NativeMethods.RFRenderManagerCopyLastFrame(this.useClassicRenderer ? (void*)this.classicRenderManager : this.renderManager, clientIndex, isVideo);
			// No frame available yields null rather than an empty bitmap.
			if (frame == null)
			{
				GC.KeepAlive(this);
				return null;
			}
			int width = (int)NativeMethods.SQPixelBufferGetWidth(frame);
			int height = (int)NativeMethods.SQPixelBufferGetHeight(frame);
			// For example, a 1280 by 720 frame needs 54 header bytes plus 1280*720*4 = 3686400
			// pixel bytes, 3686454 bytes in all.
			byte[] bitmap = new byte[54 + width * height * 4];
			using (BinaryWriter writer = new BinaryWriter(new MemoryStream(bitmap)))
			{
				// Writes the 14-byte BMP file header (signature, file size, reserved, pixel offset
				// 54) and the first fields of the 40-byte info header. The remaining 16 header
				// bytes stay zero from array creation.
				writer.Write((byte)'B');
				writer.Write((byte)'M');
				writer.Write(bitmap.Length);
				writer.Write(0);
				writer.Write(54);
				writer.Write(40);
				writer.Write(width);
				// A negative height marks the rows as top-down, so the first row in the buffer is
				// the top of the image.
				writer.Write(-height);
				writer.Write((short)1);
				writer.Write((short)32);
				// Compression 0 means uncompressed data at the 32 bits per pixel written above.
				writer.Write(0);
				writer.Write(width * height * 4);
			}
			// The pixel bytes from plane 0 are copied right after the header, and then the native
			// frame is released.
			Marshal.Copy((IntPtr)NativeMethods.SQPixelBufferGetPlane(frame, 0u), bitmap, 54, width * height * 4);
			NativeMethods.SQObjectRelease(frame);
			GC.KeepAlive(this);
			return bitmap;
		}
		public void ComputeLayouts(List<RFWinLayoutDevice> windows, List<RFWinLayoutScreen> screens, bool forceArrange)
		{
			// Without windows or screens there is nothing to place.
			if (windows == null || screens == null || screens.Count == 0)
			{
				return;
			}
			foreach (RFWinLayoutScreen screen in screens)
			{
				// Windows with no screen count as being on the first screen. A window whose screen
				// is not in the list is never placed.
				List<RFWinLayoutDevice> onScreen = windows.FindAll(w => (w.screen ?? screens[0]) == screen);
				// An empty screen is skipped, and an existing valid arrangement is kept unless
				// forceArrange is set.
				if (onScreen.Count == 0 || (forceArrange == false && IsLayoutArranged(onScreen, screen.rect)))
				{
					continue;
				}
				TileLayout(onScreen, screen.rect);
			}
		}
		private static double LayoutAspect(RFWinLayoutDevice window)
		{
			// Prefers the desiredRect aspect, falls back to the currentRect aspect, and uses 1
			// when neither has a positive size.
			if (window.desiredRect.width > 0 && window.desiredRect.height > 0)
			{
				return window.desiredRect.width / window.desiredRect.height;
			}
			return window.currentRect.width > 0 && window.currentRect.height > 0 ? window.currentRect.width / window.currentRect.height : 1;
		}
		private static bool IsLayoutArranged(List<RFWinLayoutDevice> windows, RFWinLayoutRect area)
		{
			// A layout counts as arranged when every window has a positive size, lies fully inside
			// the area, keeps its aspect within 1 percent and overlaps no earlier window.
			for (int i = 0; i < windows.Count; i++)
			{
				RFWinLayoutRect rect = windows[i].currentRect;
				// For example, a target aspect of 1.778 accepts current ratios from about 1.760 to
				// 1.796.
				if (!(rect.width > 0 && rect.height > 0) || rect.x < area.x || rect.y < area.y || rect.x + rect.width > area.x + area.width || rect.y + rect.height > area.y + area.height || Math.Abs(rect.width / rect.height - LayoutAspect(windows[i])) > 0.01 * LayoutAspect(windows[i]))
				{
					return false;
				}
				for (int j = 0; j < i; j++)
				{
					RFWinLayoutRect other = windows[j].currentRect;
					// Strict comparisons mean that windows sharing only an edge do not count as
					// overlapping.
					if (rect.x < other.x + other.width && other.x < rect.x + rect.width && rect.y < other.y + other.height && other.y < rect.y + rect.height)
					{
						return false;
					}
				}
			}
			return true;
		}
		private static List<List<RFWinLayoutDevice>> LayoutRows(List<RFWinLayoutDevice> windows, int rowCount)
		{
			// Splits the windows, in order, into chunks of ceil(count / rowCount). For example, 5
			// windows with rowCount 2 give rows of 3 and 2, while rowCount 4 gives 2, 2 and 1,
			// only three rows.
			int perRow = (int)Math.Ceiling((double)windows.Count / rowCount);
			List<List<RFWinLayoutDevice>> rows = new List<List<RFWinLayoutDevice>>();
			for (int i = 0; i < windows.Count; i += perRow)
			{
				rows.Add(windows.GetRange(i, Math.Min(perRow, windows.Count - i)));
			}
			return rows;
		}
		private static double LayoutUnit(List<List<RFWinLayoutDevice>> rows, RFWinLayoutRect area)
		{
			// The width units are the widest row's sum of aspect times factor, and the height
			// units are the sum of each row's largest factor. Factors below 1 count as 1.
			double widthUnits = 0, heightUnits = 0;
			foreach (List<RFWinLayoutDevice> row in rows)
			{
				double rowUnits = 0;
				int rowFactor = 1;
				foreach (RFWinLayoutDevice window in row)
				{
					rowUnits += LayoutAspect(window) * Math.Max(window.emphasizeFactor, 1);
					rowFactor = Math.Max(rowFactor, window.emphasizeFactor);
				}
				widthUnits = Math.Max(widthUnits, rowUnits);
				heightUnits += rowFactor;
			}
			// For example, a 1920 by 1080 area with two 16:9 windows in one row gives
			// min(1920/3.556, 1080/1) = 540. In two rows it gives min(1920/1.778, 1080/2) = 540 as
			// well.
			return Math.Min(area.width / widthUnits, area.height / heightUnits);
		}
		/// <summary>
		/// Tiles the windows of a screen in rows, each keeping its aspect ratio, an emphasized one its factor
		/// larger, in the rows that give the largest windows; actual and half size never grow past the content.
		/// </summary>
		private static void TileLayout(List<RFWinLayoutDevice> windows, RFWinLayoutRect area)
		{
			// Tries every row count from 1 up to the window count and keeps the first one with the
			// largest unit. A tie stays with fewer rows, so one row wins in the 540 example.
			List<List<RFWinLayoutDevice>> bestRows = null;
			double unit = 0;
			for (int rowCount = 1; rowCount <= windows.Count; rowCount++)
			{
				List<List<RFWinLayoutDevice>> rows = LayoutRows(windows, rowCount);
				double rowUnit = LayoutUnit(rows, area);
				if (rowUnit > unit)
				{
					unit = rowUnit;
					bestRows = rows;
				}
			}
			// bestRows stays null when no row count gives a positive unit, as with a zero-sized
			// area, and then every bestRect is left untouched.
			if (bestRows == null)
			{
				return;
			}
			// The rows' summed heights let the whole block be centered vertically in the area.
			double totalHeight = 0;
			foreach (List<RFWinLayoutDevice> row in bestRows)
			{
				totalHeight += unit * row.Max(w => Math.Max(w.emphasizeFactor, 1));
			}
			double y = area.y + (area.height - totalHeight) / 2;
			foreach (List<RFWinLayoutDevice> row in bestRows)
			{
				double rowHeight = unit * row.Max(w => Math.Max(w.emphasizeFactor, 1));
				// Each row is centered horizontally using the sum of its cell widths.
				double x = area.x + (area.width - row.Sum(w => LayoutAspect(w) * unit * Math.Max(w.emphasizeFactor, 1))) / 2;
				foreach (RFWinLayoutDevice window in row)
				{
					// A cell is unit times the window's factor tall and keeps the window's aspect.
					// A shorter cell sits vertically centered within its row.
					double cellHeight = unit * Math.Max(window.emphasizeFactor, 1);
					double cellWidth = LayoutAspect(window) * cellHeight;
					double scale = window.scaleMode == RFWinLayoutScaleMode.RFWinLayoutScaleModeHalf ? 0.5 : 1.0;
					double width = cellWidth, height = cellHeight;
					// Outside stretch mode, a window whose desired height times scale and fixed
					// scale (at least 1) is below the cell height is shrunk to that height. For
					// example, desired 720 in half mode gives 360, so in a 540 cell the window is
					// 360 tall and centered.
					if (window.scaleMode != RFWinLayoutScaleMode.RFWinLayoutScaleModeStretch && window.desiredRect.height > 0 && window.desiredRect.height * scale * Math.Max(window.fixedScale, 1) < cellHeight)
					{
						height = window.desiredRect.height * scale * Math.Max(window.fixedScale, 1);
						width = LayoutAspect(window) * height;
					}
					window.bestRect.x = x + (cellWidth - width) / 2;
					window.bestRect.y = y + (rowHeight - height) / 2;
					window.bestRect.width = width;
					window.bestRect.height = height;
					// x advances by the full cell width, so a shrunk window leaves padding instead
					// of pulling its neighbours closer.
					x += cellWidth;
				}
				y += rowHeight;
			}
		}
		public void GetQuickConnectQRPixels(ref byte[] pixelBuffer, ref int bitmapWidth, ref int bitmapHeight)
		{
			// Each QR module becomes an 8 by 8 block of pixels.
			const int pixelsPerModule = 8;
			// The code text comes from GetQuickConnectCode and is encoded with medium error
			// correction.
			using (QRCoder.QRCodeGenerator generator = new QRCoder.QRCodeGenerator())
			using (QRCoder.QRCodeData code = generator.CreateQrCode(this.GetQuickConnectCode(), QRCoder.QRCodeGenerator.ECCLevel.M))
			{
				int modules = code.ModuleMatrix.Count;
				bitmapWidth = modules * pixelsPerModule;
				bitmapHeight = modules * pixelsPerModule;
				// For example, a 29-module matrix gives 232 by 232 pixels and 232*232*4 = 215296
				// bytes.
				pixelBuffer = new byte[bitmapWidth * bitmapHeight * 4];
				for (int y = 0; y < bitmapHeight; y++)
				{
					for (int x = 0; x < bitmapWidth; x++)
					{
						// Dark modules become 0 and light ones 255 in the three color bytes. Alpha
						// is always 255.
						byte value = code.ModuleMatrix[y / pixelsPerModule][x / pixelsPerModule] ? (byte)0 : (byte)255;
						int offset = (y * bitmapWidth + x) * 4;
						pixelBuffer[offset] = value;
						pixelBuffer[offset + 1] = value;
						pixelBuffer[offset + 2] = value;
						pixelBuffer[offset + 3] = 255;
					}
				}
			}
		}
		public unsafe void UpdateRemoteDisplayQuickConnectCode(string quickConnectCode)
		{
			NativeMethods.RFServerSetRemoteDisplayQuickConnectCode(this.server, NativeMethods.SQStringFromString(quickConnectCode));
			GC.KeepAlive(this);
		}
		public unsafe void SetShowQuickConnectWindow(bool isShown)
		{
			NativeMethods.RFServerSetShowQuickConnectWindow(this.server, isShown);
			GC.KeepAlive(this);
		}
		public unsafe bool IsDirectorConnected()
		{
			// A missing server reads as not connected without any native call.
			bool result = this.server != null && NativeMethods.RFServerIsDirectorConnected(this.server);
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetConnectedDirectorName()
		{
			string result = NativeMethods.StringFromSQString(NativeMethods.RFServerGetConnectedDirectorName(this.server));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe int NumberOfStudentsConnected()
		{
			// A missing server reports 0 students without any native call.
			int result = this.server == null ? 0 : NativeMethods.RFServerNumberOfStudentsConnected(this.server);
			GC.KeepAlive(this);
			return result;
		}
		public unsafe void DenyRemotePairing(int remoteId)
		{
			NativeMethods.RFServerDenyRemotePairing(this.server, remoteId);
			GC.KeepAlive(this);
		}
		public unsafe void RendererMirroringGetBackBuffer(int clientIndex, ref IntPtr backBuffer)
		{
			// The bool selects mirroring (false) or video (true), and the two trailing pointer
			// arguments are passed as null.
			backBuffer = NativeMethods.RFRenderManagerGetBackBuffer(this.useClassicRenderer ? (void*)this.classicRenderManager : this.renderManager, clientIndex, false, null, null);
			GC.KeepAlive(this);
		}
		public unsafe void RendererVideoGetBackBuffer(int clientIndex, ref IntPtr backBuffer)
		{
			backBuffer = NativeMethods.RFRenderManagerGetBackBuffer(this.useClassicRenderer ? (void*)this.classicRenderManager : this.renderManager, clientIndex, true, null, null);
			GC.KeepAlive(this);
		}
		public unsafe bool RendererMirroringSetAdapterPoint(int clientIndex, int x, int y)
		{
			// A non-negative native status counts as success; the video variant below differs only
			// in the true flag.
			bool result = NativeMethods.RFRenderManagerSetAdapterPoint(this.useClassicRenderer ? (void*)this.classicRenderManager : this.renderManager, clientIndex, false, x, y) >= 0;
			GC.KeepAlive(this);
			return result;
		}
		public unsafe bool RendererVideoSetAdapterPoint(int clientIndex, int x, int y)
		{
			bool result = NativeMethods.RFRenderManagerSetAdapterPoint(this.useClassicRenderer ? (void*)this.classicRenderManager : this.renderManager, clientIndex, true, x, y) >= 0;
			GC.KeepAlive(this);
			return result;
		}
		public unsafe void SetClientForcedOrientation(RFWinClientConnection clientConnection, RFServerWrapperDeviceOrientation forcedOrientation, RFServerWrapperCurrentlyStreaming currentlyStreaming)
		{
			// A null client is ignored and nothing is sent.
			if (clientConnection == null)
			{
				return;
			}
			// The old rotation is kept to tell whether the new one turns the picture by a quarter
			// turn.
			int previousRotation = clientConnection.ForcedRotation;
			clientConnection.ForcedOrientation = (int)forcedOrientation;
			// ForcedOrientation is stored before the compensation is computed, because the
			// computation reads it from the client.
			clientConnection.ForcedRotation = this.GetCompensationWithClientAndForcedOrientation(clientConnection, forcedOrientation);
			// Width and height swap when the change is an odd multiple of 90. For example, 0 to 90
			// gives -90 % 180 = -90 and swaps, while 90 to 270 gives -180 % 180 = 0 and does not.
			if ((previousRotation - clientConnection.ForcedRotation) % 180 != 0)
			{
				int width = clientConnection.Width;
				clientConnection.Width = clientConnection.Height;
				clientConnection.Height = width;
			}
			NativeMethods.RFServerSetClientForcedOrientation(this.server, clientConnection.Index, (int)forcedOrientation);
			bool isVideo = currentlyStreaming == RFServerWrapperCurrentlyStreaming.RFServerWrapperCurrentlyStreamingVideo;
			// The renderer receives the client's own Rotation plus the forced compensation.
			NativeMethods.RFRenderManagerSetRotation(this.useClassicRenderer ? (void*)this.classicRenderManager : this.renderManager, clientConnection.Index, isVideo, clientConnection.Rotation + clientConnection.ForcedRotation);
			GC.KeepAlive(this);
		}
		public unsafe bool CanMigrateFromRF3()
		{
			// Without a server the answer is false and no native call is made.
			bool result = this.server != null && NativeMethods.RFServerCanMigrateFromFolder(this.server, NativeMethods.SQStringFromString(this.RF3DataFolder()));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe void MigrateFromRF3()
		{
			Squirrels.Logger.I("MANAGED", "[WRAPPER] Importing settings of an older Reflector");
			// Asks the server to import settings from the older data folder that RF3DataFolder
			// names.
			NativeMethods.RFServerMigrateFromFolder(this.server, NativeMethods.SQStringFromString(this.RF3DataFolder()));
			GC.KeepAlive(this);
		}
		private string RF3DataFolder()
		{
			// Names a sibling folder of dataFolder under the same parent, so it depends on Setup
			// having set dataFolder.
			return Path.Combine(Path.GetDirectoryName(this.dataFolder), "Reflector 3");
		}
		public unsafe List<Dictionary<string, int>> GetPreCacheStatus()
		{
			List<Dictionary<string, int>> result = new List<Dictionary<string, int>>();
			// Each id that parses as an int becomes a dictionary with id and cached set to 1, and
			// other ids are dropped. For example, "12" and "x" yield one entry, with id 12.
			foreach (string id in NativeMethods.DTReceiverAPIGetPreCacheStatus(this.dittoAPI))
			{
				int signageId;
				if (int.TryParse(id, out signageId))
				{
					result.Add(new Dictionary<string, int> { { "id", signageId }, { "cached", 1 } });
				}
			}
			GC.KeepAlive(this);
			return result;
		}
	}
}
