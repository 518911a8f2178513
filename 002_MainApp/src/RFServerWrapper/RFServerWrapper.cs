using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace RFServerWrapper
{

	public class RFServerWrapper
	{
		public unsafe _RFD3DRenderManager* classicRenderManager;

		public unsafe _RFWindowsCameraCapture* cameraCapture;

		public readonly Dictionary<int, string> clientFrameDictionary = new Dictionary<int, string>();

		public List<RFWinClientConnection> clients = null;

		public string broadcastName;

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

		public bool usingSystemName;

		public unsafe _DTReceiverAPI* dittoAPI;

		public string overridePIN;

		private unsafe _SQInAppAdController *adController;

		private bool prd;

		private bool checkedCodecs = false;

		private bool hasHEVCExtension = false;

		private GCHandle voidContextHandle;

		private IRFServerWrapperCallback callback;

		private unsafe _DTRemoteManager* dtRemoteManager;

		private string dataFolder;

		public RFServerWrapper()
		{
			this.clients = new List<RFWinClientConnection>();
		}
		public void Setup(bool useRoamingFolder, bool useClassicRenderer, bool enableStatsLogging, bool useQAEndpoints)
		{
			this.useClassicRenderer = useClassicRenderer;
			this.enableStatsTrackingLogging = enableStatsLogging;
			this.useQAEndpoint = useQAEndpoints;
			Module1.APRFSetUseQAEndpoints(useQAEndpoints);
			this.dataFolder = Path.Combine(Environment.GetFolderPath(useRoamingFolder ? Environment.SpecialFolder.ApplicationData : Environment.SpecialFolder.LocalApplicationData), "Squirrels", "Reflector 4");
			Squirrels.CLRLogger.SetLogFolder(this.dataFolder);
		}
		public unsafe void RegisterInstance()
		{
			Squirrels.Logger.I("MANAGED", "[WRAPPER] Register instance");
			if (this.voidContextHandle.IsAllocated)
			{
				return;
			}
			this.voidContextHandle = GCHandle.Alloc(this);
			void* context = (void*)GCHandle.ToIntPtr(this.voidContextHandle);
			this.server = Module1.RFServerCreate(Module1.SQStringFromString(this.dataFolder), context);
			if (this.useClassicRenderer)
			{
				this.classicRenderManager = Module1.RFD3DRenderManagerCreate(context);
			}
			else
			{
				this.renderManager = Module1.RFDX11RenderManagerCreate(context);
			}
			this.cameraCapture = Module1.RFWindowsCameraCaptureCreate(this.server);
			this.microphoneRecorder = Module1.RFWindowsMicrophoneCaptureCreate(this.server);
			this.dittoAPI = Module1.DTReceiverAPICreate(this.server, context);
			this.adController = Module1.SQInAppAdControllerCreate(this.server, context);
			this.dtRemoteManager = Module1.DTRemoteManagerCreate(this.server, context);
			GC.KeepAlive(this);
		}
		public unsafe void NativeRun(string broadcastName, string airPlayPassword, RFServerWrapperOptimizeMode optimizeMode)
		{
			Squirrels.Logger.I("MANAGED", "[WRAPPER] Native run");
			this.broadcastName = broadcastName;
			this.broadcastPassword = airPlayPassword;
			Module1.RFServerRun(this.server, Module1.SQStringFromString(broadcastName), Module1.SQStringFromString(airPlayPassword), (int)optimizeMode);
			GC.KeepAlive(this);
		}
		public unsafe void NativeDestroy()
		{
			Squirrels.Logger.I("MANAGED", "[WRAPPER] Native destroy");
			if (this.server == null)
			{
				return;
			}
			Module1.RFWindowsCameraCaptureDestroy(this.cameraCapture);
			Module1.RFLocalConnectionSetEnabled(Module1.RFWindowsMicrophoneCaptureGetLocalConnection(this.microphoneRecorder), false);
			Module1.RFWindowsMicrophoneCaptureDestroy(this.microphoneRecorder);
			Module1.DTReceiverAPIDestroy(this.dittoAPI);
			Module1.SQInAppAdControllerDestroy(this.adController);
			Module1.DTRemoteManagerDestroy(this.dtRemoteManager);
			Module1.RFServerDestroy(this.server);
			this.cameraCapture = null;
			this.microphoneRecorder = null;
			this.dittoAPI = null;
			this.adController = null;
			this.dtRemoteManager = null;
			this.server = null;
			Module1.RFRenderManagerDestroy(this.useClassicRenderer ? (void*)this.classicRenderManager : this.renderManager);
			this.classicRenderManager = null;
			this.renderManager = null;
			this.clients.Clear();
			this.voidContextHandle.Free();
			GC.KeepAlive(this);
		}
		public unsafe bool ValidateLicenseKey(string key)
		{
			_SQString* key2 = Module1.SQStringFromString(key);
			bool result = Module1.APRFValidateLicenseKey(key2);
			Module1.SQObjectRelease(key2);
			GC.KeepAlive(this);
			return result;
		}
        public unsafe void BeginTransaction()
        {
            Module1.RFServerBeginTransaction(this.server);
            GC.KeepAlive(this);
        }
		public unsafe void BringToFront()
		{
			Module1.RFServerBringToFront(this.server);
			GC.KeepAlive(this);
		}
		public unsafe void CheckForAds()
		{
			Module1.SQInAppAdControllerCheckAds(this.adController);
			GC.KeepAlive(this);
		}
		public unsafe void ClearIgnoredAds()
		{
			Module1.SQInAppAdControllerClearIgnoredAds(this.adController);
			GC.KeepAlive(this);
		}
		public unsafe void ClearValueInKVStore(string key, bool useSecure)
		{
			_SQString* key2 = Module1.SQStringFromString(key);
			Module1.RFServerClearValueInKVStore(this.server, key2, useSecure);
			Module1.SQObjectRelease(key2);
			GC.KeepAlive(this);
		}
		public unsafe bool DoesClientHaveMirroringConnection(int clientIndex)
		{
			bool result = Module1.RFServerDoesClientHaveMirroringConnection(this.server, clientIndex);
			GC.KeepAlive(this);
			return result;
		}
		public unsafe void EndTransaction()
		{
			Module1.RFServerEndTransaction(this.server);
			GC.KeepAlive(this);
		}
		public unsafe int GetActiveConnections()
		{
			int result = Module1.RFServerGetActiveConnections(this.server);
			GC.KeepAlive(this);
			return result;
		}
		public unsafe bool GetClientEmphasized(int clientIndex)
		{
			bool result = Module1.RFServerIsClientEmphasized(this.server, clientIndex) == 1;
			GC.KeepAlive(this);
			return result;
		}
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
		public int GetCompensationWithClientAndForcedOrientation(RFWinClientConnection clientConnection, RFServerWrapperDeviceOrientation forcedOrientation)
		{
			Debug.WriteLine("GetCompensationWithClientAndForcedOrientation");
			int result = 0;
			if (clientConnection.ForcedOrientation != (int)RFServerWrapperDeviceOrientation.RFServerWrapperDeviceOrientationUnknown)
			{
				int orientation = clientConnection.Orientation;
				if (orientation != (int)RFServerWrapperDeviceOrientation.RFServerWrapperDeviceOrientationLandscapeLeft)
				{
					if (orientation != (int)RFServerWrapperDeviceOrientation.RFServerWrapperDeviceOrientationLandscapeRight)
					{
						if (orientation != (int)RFServerWrapperDeviceOrientation.RFServerWrapperDeviceOrientationPortraitBottom)
						{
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
			RFServerWrapperDeviceOrientation result = (RFServerWrapperDeviceOrientation)Module1.RFServerGetClientDefaultOrientation(this.server, clientIndex);
			GC.KeepAlive(this);
			return result;
		}
		public unsafe List<RFWinClientConnection> GetDevices()
		{
			List<RFWinClientConnection> result = new List<RFWinClientConnection>();
			Module1.RFServerGetDevices(this.server);
			GC.KeepAlive(this);
			return result;
		}
		public unsafe bool GetIsActive()
		{
			bool result = Module1.RFServerIsActive(this.server);
			GC.KeepAlive(this);
			return result;
		}
		public unsafe bool GetIsMiracastSupported()
		{
			bool result = Module1.RFServerIsMiracastSupported(this.server);
			GC.KeepAlive(this);
			return result;
		}
		public unsafe bool GetIsRunning()
		{
			bool result = Module1.RFServerIsRunning(this.server);
			GC.KeepAlive(this);
			return result;
		}
		public unsafe bool GetIsPlayingVideo()
		{
			bool result = Module1.RFServerIsPlayingVideo(this.server);
			GC.KeepAlive(this);
			return result;
		}
		public unsafe bool GetIsPlayingVideoForClient(int clientIndex)
		{
			bool result = Module1.RFServerIsPlayingVideoForClient(this.server, clientIndex);
			GC.KeepAlive(this);
			return result;
		}
		public unsafe int GetMaxConnections()
		{
			int result = Module1.RFServerGetMaxConnections(this.server);
			GC.KeepAlive(this);
			return result;
		}
		public IRFServerWrapperCallback GetNativeCallback()
		{
			return this.callback;
		}
		public unsafe RFServerWrapperOptimizeMode GetOptimizeMode()
		{
			RFServerWrapperOptimizeMode result = (RFServerWrapperOptimizeMode)Module1.RFServerGetOptimizeMode(this.server);
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetQuickConnectCode()
		{
			if (this.server == null)
			{
				return "";
			}
			System.SByte* v = Module1.APRFBase30EncodeIP(Module1.SQStringCString(Module1.RFServerGetBroadcastIP(this.server)));
			string result = new string(v);
			Module1.free(v);
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetValueFromSQKVStore(string key, bool useSecure)
		{
			_SQString* key2 = Module1.SQStringFromString(key);
			string result = Module1.StringFromSQString(Module1.RFServerGetValueFromKVStoreAsString(this.server, key2, useSecure));
			Module1.SQObjectRelease(key2);
			GC.KeepAlive(this);
			return result;
		}
		public unsafe void IgnoreAd(string imageURL)
		{
			Module1.SQInAppAdControllerIgnoreAd(this.adController, Module1.SQStringFromString(imageURL));
			GC.KeepAlive(this);
		}
		public unsafe void NativeStartAgain()
		{
			Squirrels.Logger.I("MANAGED", "[WRAPPER] Native start again");
			if (this.server != null)
			{
				Module1.RFServerStartAgain(this.server);
			}
			GC.KeepAlive(this);
		}
		public unsafe void NativeStop()
		{
			Squirrels.Logger.I("MANAGED", "[WRAPPER] Native stop");
			if (this.server != null && Module1.RFServerIsRunning(this.server))
			{
				Module1.RFServerStop(this.server);
			}
			GC.KeepAlive(this);
		}
		public unsafe void NativeSetPrd(bool prd, ulong value)
		{
			Module1.RFServerSetPRD(this.server, (byte)(prd ? 1 : 0), value);
			GC.KeepAlive(this);
		}
		public unsafe void NativeTrip()
		{
			Squirrels.Logger.I("MANAGED", "[WRAPPER] Native trip");
			Module1.RFServerTrip(this.server);
			GC.KeepAlive(this);
		}
		public unsafe void PauseVideo()
		{
			Module1.RFServerPauseVideo(this.server);
			GC.KeepAlive(this);
		}
		public unsafe void PauseVideoForClient(int clientIndex)
		{
			Module1.RFServerPauseVideoForClient(this.server, clientIndex);
			GC.KeepAlive(this);
		}
		public unsafe void PlayVideo()
		{
			Module1.RFServerPlayVideo(this.server);
			GC.KeepAlive(this);
		}
		public unsafe void PlayVideoForClient(int clientIndex)
		{
			Module1.RFServerPlayVideoForClient(this.server, clientIndex);
			GC.KeepAlive(this);
		}
		public unsafe void RemoveAllConnections()
		{
			Module1.RFServerRemoveAllConnections(this.server);
			GC.KeepAlive(this);
		}
		public unsafe void RemoveAllConnectionsForClient(int clientIndex)
		{
			Module1.RFServerRemoveAllConnectionsForClient(this.server, clientIndex);
			GC.KeepAlive(this);
		}
		public void RestartBroadcast()
		{
			Squirrels.Logger.I("MANAGED", "Restart broadcast");
			this.SetBroadcastName(this.broadcastName);
		}
		public unsafe string RFServerWrapperGetMacAddress()
		{
			string result = Module1.StringFromSQString(Module1.GetMacAddress(SQMacAddressFormat.SQMacAddressFormatColons));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe void SeekVideo(double time)
		{
			Module1.RFServerSeekVideo(this.server, time);
			GC.KeepAlive(this);
		}
		public unsafe void SeekVideoForClient(double time, int clientIndex)
		{
			Module1.RFServerSeekVideoForClient(this.server, time, clientIndex);
			GC.KeepAlive(this);
		}
		public unsafe void SendClientFrameSelected(string clientFrame, int clientIndex)
		{
			IntPtr intPtr = Marshal.StringToHGlobalAnsi(clientFrame);
			_SQString* frame = Module1.SQStringWithCString((System.SByte*)(void*)intPtr, 0u);
			Module1.RFServerSetClientDeviceFrame(this.server, clientIndex, frame);
			Module1.SQObjectRelease(frame);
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
			_SQString* code = Module1.SQStringWithCString((System.SByte*)(void*)intPtr, 0u);
			Module1.RFServerSendRemotePairCode(this.server, remoteId, code);
			Module1.SQObjectRelease(code);
			Marshal.FreeHGlobal(intPtr);
			GC.KeepAlive(this);
		}
		public unsafe void SendToBack()
		{
			Module1.RFServerSendToBack(this.server);
			GC.KeepAlive(this);
		}
		public unsafe void SetAirPlayPassword(string password)
		{
			this.broadcastPassword = password;
			IntPtr intPtr = Marshal.StringToHGlobalAnsi(password);
			System.SByte* ptr = (System.SByte*)(void*)intPtr;
			Module1.RFServerSetAirPlayPassword(this.server, Module1.SQStringWithCString(ptr, 0u));
			GC.KeepAlive(this);
		}
		public unsafe void SetBaseAudioPort(int port)
		{
			Module1.RFServerSetBaseAudioPort(this.server, port);
			GC.KeepAlive(this);
		}
		public unsafe void SetBroadcastName(string name)
		{
			this.broadcastName = name;
			System.SByte* code = Module1.CStringFromString(name);
			Module1.RFServerSetUsingSystemName(this.server, this.usingSystemName);
			Module1.RFServerSetName(this.server, Module1.SQStringWithCString(code, 0u));
			GC.KeepAlive(this);
		}
		public unsafe void SetCameraCaptureDevice(RFWinWebcamDevice device)
		{
			IntPtr intPtr = device == null ? IntPtr.Zero : Marshal.StringToHGlobalAnsi(device.Id);
			System.SByte* ptr = (System.SByte*)(void*)intPtr;
			IntPtr intPtr2 = device == null ? IntPtr.Zero : Marshal.StringToHGlobalAnsi(device.Name);
			System.SByte* ptr2 = (System.SByte*)(void*)intPtr2;
			Module1.RFWindowsCameraCaptureSetDevice(this.cameraCapture, ptr, ptr2);
			Marshal.FreeHGlobal(intPtr);
			Marshal.FreeHGlobal(intPtr2);
			GC.KeepAlive(this);
		}
		public unsafe void SetClientVisibility(int clientIndex, bool isVisible)
		{
			int v = isVisible ? 1 : 0;
			Module1.RFServerSetClientVisibility(this.server, clientIndex, (byte)v != 0);
			GC.KeepAlive(this);
		}
		public unsafe void SetClientEmphasized(int clientIndex, bool emphasize)
		{
			int v = emphasize ? 1 : 0;
			Module1.RFServerSetClientEmphasized(this.server, clientIndex, v);
			GC.KeepAlive(this);
		}
		public bool SetClientCurrentlyStreaming(int clientIndex, int currentlyStreaming)
		{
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
			Module1.RFServerSetClientStartupVisibility(this.server, clientIndex, (_RFDeviceStartupVisibility)visibility);
			RFWinClientConnection clientWithIndex = this.GetClientWithIndex(clientIndex);
			if (clientWithIndex != null)
			{
				clientWithIndex.ClientDeviceStartupVisibility = (int)visibility;
				clientWithIndex.IsVisible = Module1.RFServerIsClientVisible(this.server, clientIndex) == 1;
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
			Module1.RFServerSetMaxClients(this.server, maxClients);
			GC.KeepAlive(this);
		}
		public void SetNativeCallback(IRFServerWrapperCallback callback)
		{
			this.callback = callback;
		}
		public unsafe void SetPRD()
		{
			this.prd = true;
			bool flag = this.useClassicRenderer;
			if (flag)
			{
				Module1.RFD3DRenderManagerSetShowWatermark(this.classicRenderManager, false);
			}
			else
			{
				Module1.RFDX11RenderManagerSetShowWatermark(this.renderManager, false);
			}
			GC.KeepAlive(this);
		}
		public unsafe void SetRoundRobin(bool enable)
		{
			Module1.RFServerSetRoundRobin(this.server, enable);
			GC.KeepAlive(this);
		}
		public unsafe void SetUseExternalVideoPlayer(bool enable)
		{
			Module1.RFServerSetUseExternalVideoPlayer(this.server, enable);
			GC.KeepAlive(this);
		}
		public unsafe void SetValueInKVStore(string key, string value, bool useSecure, bool deferPersist)
		{
			_SQString* key2 = Module1.SQStringFromString(key);
			_SQString* value2 = Module1.SQStringFromString(value);
			Module1.RFServerStoreValueInKVStore(this.server, key2, value2, useSecure, deferPersist);
			Module1.SQObjectRelease(key2);
			Module1.SQObjectRelease(value2);
			GC.KeepAlive(this);
		}
		public unsafe void SetVideoPlaybackMode(RFServerWrapperVideoPlaybackMode mode)
		{
			Module1.RFServerSetVideoPlaybackMode(this.server, (_RFServerVideoPlaybackMode)mode);
			GC.KeepAlive(this);
		}
		public bool GetHasHEVCVideoExtension()
		{
			if (!this.checkedCodecs)
			{
				this.hasHEVCExtension = Module1.SQWMCodecInfoHasHEVCExtension();
				this.checkedCodecs = true;
			}
			GC.KeepAlive(this);
			return this.hasHEVCExtension;
		}
		public static unsafe bool IsMediaFileHEVC(string file)
		{
			bool result;
			if (file == null)
			{
				result = false;
			}
			else
			{
				_SQString* ptr = Module1.SQStringFromString(file);
				bool isHEVC = Module1.SQFFmpegMediaFileIsHEVC(ptr);
				Module1.SQObjectRelease(ptr);
				result = isHEVC;
			}
			return result;
		}
		public unsafe uint validDeviceTypesForClient(int clientIndex)
		{
			uint result = (uint)Module1.RFServerGetValidDeviceTypes(this.server, clientIndex);
			GC.KeepAlive(this);
			return result;
		}
		public void AddFrameToFrameDictionary(int clientIndex, string frame)
		{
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
			if (this.useClassicRenderer)
			{
				Module1.RFD3DRenderManagerDestroyMirroringRenderer(this.classicRenderManager, clientIndex);
				Module1.RFD3DRenderManagerDestroyVideoRenderer(this.classicRenderManager, clientIndex);
			}
			else
			{
				Module1.RFDX11RenderManagerDestroy(this.renderManager, clientIndex);
			}
			GC.KeepAlive(this);
		}
		public unsafe void RendererDumpDirectX()
		{
			if (!this.useClassicRenderer)
			{
				Module1.RFDX11RenderManagerDumpDirectX(this.renderManager);
			}
			GC.KeepAlive(this);
		}
		public unsafe void RendererLock(RFWinClientConnection clientConnection)
		{
			if (this.useClassicRenderer)
			{
				Module1.RFD3DRenderManagerLockRenderer(this.classicRenderManager, clientConnection.Index);
			}
			GC.KeepAlive(this);
		}
		public unsafe void RendererMirroringForceRebuild(int clientIndex)
		{
			if (this.useClassicRenderer)
			{
				Module1.RFD3DRenderManagerUpdateRenderer(this.classicRenderManager, clientIndex);
			}
			else
			{
				Module1.RFDX11RenderManagerMirroringForceRebuild(this.renderManager, clientIndex);
			}
			GC.KeepAlive(this);
		}
		public unsafe bool RendererMirroringGetBackBufferDirty(RFWinClientConnection clientConnection)
		{
			bool result;
			if (this.useClassicRenderer)
			{
				bool isDirty = Module1.RFD3DRenderManagerGetMirroringBackBufferDirty(this.classicRenderManager, clientConnection.Index) == 1;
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
			if (!this.useClassicRenderer)
			{
				bool rendered = Module1.RFDX11RenderManagerMirroringRender(this.renderManager, clientIndex) >= 0;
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
			if (this.useClassicRenderer)
			{
				Module1.RFD3DRenderManagerRequestMirroringRender(this.classicRenderManager, clientConnection.Index);
			}
			GC.KeepAlive(this);
		}
		public unsafe bool RendererMirroringSetWindowSize(int clientIndex, int width, int height)
		{
			bool result;
			if (!this.useClassicRenderer)
			{
				bool resized = Module1.RFDX11RenderManagerMirroringSetWindowSize(this.renderManager, clientIndex, (uint)width, (uint)height) >= 0;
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
				Module1.RFD3DRenderManagerUnlockRenderer(this.classicRenderManager, clientConnection.Index);
			}
			GC.KeepAlive(this);
		}
		public unsafe void RendererUpdate(int clientIndex)
		{
			if (this.useClassicRenderer)
			{
				Module1.RFD3DRenderManagerUpdateRenderer(this.classicRenderManager, clientIndex);
			}
			GC.KeepAlive(this);
		}
		public unsafe void RendererVideoForceRebuild(int clientIndex)
		{
			if (this.useClassicRenderer)
			{
				Module1.RFD3DRenderManagerUpdateRenderer(this.classicRenderManager, clientIndex);
			}
			else
			{
				Module1.RFDX11RenderManagerVideoForceRebuild(this.renderManager, clientIndex);
			}
			GC.KeepAlive(this);
		}
		public unsafe bool RendererVideoGetBackBufferDirty(RFWinClientConnection clientConnection)
		{
			bool result;
			if (this.useClassicRenderer)
			{
				bool isDirty = Module1.RFD3DRenderManagerGetVideoBackBufferDirty(this.classicRenderManager, clientConnection.Index) == 1;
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
			if (!this.useClassicRenderer)
			{
				bool rendered = Module1.RFDX11RenderManagerVideoRender(this.renderManager, clientIndex) >= 0;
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
			if (this.useClassicRenderer)
			{
				Module1.RFD3DRenderManagerRequestVideoRender(this.classicRenderManager, clientConnection.Index);
			}
			GC.KeepAlive(this);
		}
		public unsafe bool RendererVideoSetDimensions(int clientIndex, int width, int height, int xInset, int yInset, int rotation)
		{
			if (this.useClassicRenderer)
			{
				Module1.RFD3DRenderManagerCreateVideoRenderer(this.classicRenderManager, width, height, rotation, clientIndex);
			}
			else
			{
				if (Module1.RFDX11RenderManagerVideoSetDimensions(this.renderManager, clientIndex, (uint)width, (uint)height, (uint)xInset, (uint)yInset, (uint)rotation) < 0)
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
			if (!this.useClassicRenderer)
			{
				bool resized = Module1.RFDX11RenderManagerVideoSetWindowSize(this.renderManager, clientIndex, (uint)width, (uint)height) >= 0;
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
			bool result = Module1.DTReceiverAPIClearPairing(this.dittoAPI);
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetDittoBrandingBackgroundColor()
		{
			string result = Module1.StringFromSQString(Module1.DTReceiverAPIGetBrandingBackgroundColor(this.dittoAPI));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetDittoBrandingBackgroundImageType()
		{
			string result = Module1.StringFromSQString(Module1.DTReceiverAPIGetBrandingBackgroundImageType(this.dittoAPI));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetDittoBrandingBackgroundImageUrl()
		{
			string result = Module1.StringFromSQString(Module1.DTReceiverAPIGetBrandingBackgroundImageUrl(this.dittoAPI));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetDittoBrandingCustomDomainUrl()
		{
			string result = Module1.StringFromSQString(Module1.DTReceiverAPIGetBrandingCustomDomainUrl(this.dittoAPI));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetDittoBrandingLogoImageType()
		{
			string result = Module1.StringFromSQString(Module1.DTReceiverAPIGetBrandingLogoImageType(this.dittoAPI));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetDittoBrandingLogoImageUrl()
		{
			string result = Module1.StringFromSQString(Module1.DTReceiverAPIGetBrandingLogoImageUrl(this.dittoAPI));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetDittoBrandingTextColor()
		{
			string result = Module1.StringFromSQString(Module1.DTReceiverAPIGetBrandingTextColor(this.dittoAPI));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetDittoHelpDeskEmail()
		{
			string result = Module1.StringFromSQString(Module1.DTReceiverAPIGetHelpDeskEmail(this.dittoAPI));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetDittoHelpDeskPhone()
		{
			string result = Module1.StringFromSQString(Module1.DTReceiverAPIGetHelpDeskPhone(this.dittoAPI));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetDittoHelpDeskURL()
		{
			string result = Module1.StringFromSQString(Module1.DTReceiverAPIGetHelpDeskURL(this.dittoAPI));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetDittoHelpText()
		{
			string result = Module1.StringFromSQString(Module1.DTReceiverAPIGetHelpText(this.dittoAPI));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetDittoLastErrorMessage()
		{
			string result = Module1.StringFromSQString(Module1.DTReceiverAPIGetLastErrorMessage(this.dittoAPI));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe bool GetDittoMirroringEnabled()
		{
			bool result = Module1.DTReceiverAPIGetMirroringEnabled(this.dittoAPI);
			GC.KeepAlive(this);
			return result;
		}
		public unsafe WinDTReceiverLowProfileMode GetDittoLowProfileMode()
		{
			WinDTReceiverLowProfileMode result = (WinDTReceiverLowProfileMode)Module1.DTReceiverAPIGetLowProfileMode(this.dittoAPI);
			GC.KeepAlive(this);
			return result;
		}
		public unsafe WinDTReceiverOnscreenCodePosition GetDittoOnscreenCodePosition()
		{
			WinDTReceiverOnscreenCodePosition result = (WinDTReceiverOnscreenCodePosition)Module1.DTReceiverAPIGetOnscreenCodePosition(this.dittoAPI);
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetDittoOrganizationName()
		{
			string result = Module1.StringFromSQString(Module1.DTReceiverAPIGetOrganizationName(this.dittoAPI));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetDittoPairingCode()
		{
			string result = Module1.StringFromSQString(Module1.DTReceiverAPIGetPairingCode(this.dittoAPI));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetDittoRoomCode()
		{
			string result = Module1.StringFromSQString(Module1.DTReceiverAPIGetRoomCode(this.dittoAPI));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetDittoRoomName()
		{
			string result = Module1.StringFromSQString(Module1.DTReceiverAPIGetRoomName(this.dittoAPI));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetDittoReceiverName()
		{
			string result = Module1.StringFromSQString(Module1.DTReceiverAPIGetReceiverDisplayName(this.dittoAPI));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe int GetDittoSettingsGeneralScreenDimPercent()
		{
			int result = Module1.DTReceiverAPIGetSettingsGeneralScreenDimPercent(this.dittoAPI);
			GC.KeepAlive(this);
			return result;
		}
		public unsafe void EnableFullDittoAPILogging()
		{
			Module1.DTReceiverAPIEnableFullAPILogging(this.dittoAPI);
			GC.KeepAlive(this);
		}
		public unsafe bool PairWithCodeAndToken(string code, string token)
		{
			bool result = Module1.DTReceiverAPIPairWithPreGeneratedCode(this.dittoAPI, Module1.SQStringFromString(code), Module1.SQStringFromString(token));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe bool PairWithOrganizationDeploymentCode(string orgId, string deploymentCode, string room, string deviceName)
		{
			bool result = Module1.DTReceiverAPIPairWithPreConfiguredSettings(this.dittoAPI, Module1.SQStringFromString(orgId), Module1.SQStringFromString(deploymentCode), 0L, Module1.SQStringFromString(room), Module1.SQStringFromString(deviceName));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe bool RequestDittoGeneratePairingCode()
		{
			bool result = Module1.DTReceiverAPIGeneratePairingCode(this.dittoAPI);
			GC.KeepAlive(this);
			return result;
		}
		public unsafe bool RequestDittoStatus()
        {
            bool result = Module1.DTReceiverAPICheckStatus(this.dittoAPI);
            GC.KeepAlive(this);
            return result;
        }
		public unsafe bool ReportAlertDisplayStatus(string alertId, bool didAlertGetDisplayed, string intendedShowTimeInGMTEpoch, WinDTAlertDisplayScreenState screenState, string notes)
        {
            bool result = Module1.DTReceiverAPIReportAlertDisplayStatus(this.dittoAPI, Module1.SQStringFromString(alertId), didAlertGetDisplayed, Module1.SQStringFromString(intendedShowTimeInGMTEpoch), (DTAlertDisplayScreenState)screenState, Module1.SQStringFromString(notes));
            GC.KeepAlive(this);
            return result;
        }
		public unsafe void ShutdownDittoCore()
        {
            Module1.DTReceiverAPIShutdown(this.dittoAPI);
            GC.KeepAlive(this);
        }
		public void ClearPairedModerators()
        {
            Module1.DTRemoteManagerClearKnownRemotes();
            GC.KeepAlive(this);
        }
		public unsafe _DTRemoteManager* GetDittoRemoteManager()
        {
            return this.dtRemoteManager;
        }
        public unsafe void UpdateDTRemote()
        {
            _SQArray* remoteServerList = Module1.SQArrayWithCapacity(5u);

            if (this.clients != null)
            {
                for (int i = 0; i < this.clients.Count; i++)
                {
                    RFWinClientConnection rFWinClientConnection = this.clients[i];
                    _RFClient* client = Module1.RFServerGetClientByIndex(this.server, rFWinClientConnection.Index);
                    if (client != null)
                    {
                        _SQDictionary* remoteServerClientCapabilities = Module1.RFClientCreateDictionary(client);
                        Module1.SQArrayAddObject(remoteServerList, remoteServerClientCapabilities);
                        Module1.SQObjectRelease(remoteServerClientCapabilities);
                        Module1.RFClientRelease(client);
                    }
                }
            }

            Module1.DTRemoteManagerUpdateDeviceList(dtRemoteManager, remoteServerList);
            Module1.SQObjectRelease(remoteServerList);
            GC.KeepAlive(this);

        }

		public unsafe void SetAirPlaySecurityMode(RFServerWrapperAirPlaySecurityMode mode)
		{
			Module1.RFServerSetAirPlaySecurityMode(this.server, (int)mode);
			GC.KeepAlive(this);
		}
		public unsafe void SetSSPSecurityMode(RFServerWrapperSSPSecurityMode mode)
		{
			Module1.RFServerSetSSPSecurityMode(this.server, (int)mode);
			GC.KeepAlive(this);
		}
		public unsafe void SetOptimizeMode(RFServerWrapperOptimizeMode mode)
		{
			Module1.RFServerSetOptimizeMode(this.server, (int)mode);
			GC.KeepAlive(this);
		}
		public unsafe void SetDeviceStartupVisibilityMode(RFServerWrapperDeviceStartupVisibility visibility)
		{
			Module1.RFServerSetDeviceStartupVisibilityMode(this.server, (_RFDeviceStartupVisibility)visibility);
			GC.KeepAlive(this);
		}
		public unsafe void SetDisableAirPlay(bool disable)
		{
			Module1.RFServerSetProtocolDisabled(this.server, RFWinClientConnectionType.AirPlayMirroring, disable);
			GC.KeepAlive(this);
		}
		public unsafe void SetDisableChromecast(bool disable)
		{
			Module1.RFServerSetProtocolDisabled(this.server, RFWinClientConnectionType.CastMirroring, disable);
			GC.KeepAlive(this);
		}
		public unsafe void SetDisableMiracast(bool disable)
		{
			Module1.RFServerSetProtocolDisabled(this.server, RFWinClientConnectionType.MircastSink, disable);
			GC.KeepAlive(this);
		}
		public unsafe void SetDisableSSP(bool disable)
		{
			Module1.RFServerSetProtocolDisabled(this.server, RFWinClientConnectionType.SquirrelsStreamingProtocol, disable);
			GC.KeepAlive(this);
		}
		public unsafe void SetEnableReflectorRemoteBroadcast(bool enable)
		{
			Module1.RFServerSetEnableRemoteBroadcast(this.server, true, enable);
			GC.KeepAlive(this);
		}
		public unsafe void SetEnableReflectorStudentBroadcast(bool enable)
		{
			Module1.RFServerSetEnableRemoteBroadcast(this.server, false, enable);
			GC.KeepAlive(this);
		}
		public unsafe void SetAlwaysOnTop(bool alwaysOnTop)
		{
			Module1.RFServerSetDisplayPreference(this.server, _RFDisplayPreference.RFDisplayPreferenceAlwaysOnTop, alwaysOnTop ? 1 : 0);
			GC.KeepAlive(this);
		}
		public unsafe void SetDefaultIsFullscreen(bool isFullscreen)
		{
			Module1.RFServerSetDisplayPreference(this.server, _RFDisplayPreference.RFDisplayPreferenceDefaultIsFullscreen, isFullscreen ? 1 : 0);
			GC.KeepAlive(this);
		}
		public unsafe void SetShowClientName(int showClientName)
		{
			Module1.RFServerSetDisplayPreference(this.server, _RFDisplayPreference.RFDisplayPreferenceShowClientName, showClientName);
			GC.KeepAlive(this);
		}
		public unsafe void SetDefaultScaling(RFWinLayoutScaleMode scaleMode)
		{
			Module1.RFServerSetDisplayPreference(this.server, _RFDisplayPreference.RFDisplayPreferenceDefaultScaling, (int)scaleMode);
			GC.KeepAlive(this);
		}
		public unsafe void SetShowFrame(bool showFrame)
		{
			Module1.RFServerSetDisplayPreference(this.server, _RFDisplayPreference.RFDisplayPreferenceShowFrame, showFrame ? 1 : 0);
			GC.KeepAlive(this);
		}
		public unsafe void SetUseDesktopForFullscreenBackground(bool useDesktop)
		{
			Module1.RFServerSetDisplayPreference(this.server, _RFDisplayPreference.RFDisplayPreferenceUseDesktopForFullscreenBackground, useDesktop ? 1 : 0);
			GC.KeepAlive(this);
		}
		public unsafe void SetLaunchAtLogin(bool launchAtLogin)
		{
			Module1.RFServerSetDisplayPreference(this.server, _RFDisplayPreference.RFDisplayPreferenceLaunchAtLogin, launchAtLogin ? 1 : 0);
			GC.KeepAlive(this);
		}
		public unsafe void SetVoiceOverVolume(double volume)
		{
			Module1.RFWindowsMicrophoneCaptureSetVolume(this.microphoneRecorder, volume);
			GC.KeepAlive(this);
		}
		public unsafe List<RFWinNetworkInterface> GetNetworkInterfaces()
		{
			List<RFWinNetworkInterface> result = new List<RFWinNetworkInterface>();
			foreach (object[] networkInterface in Module1.RFServerGetNetworkInterfaces(this.server))
			{
				result.Add(new RFWinNetworkInterface { Id = (string)networkInterface[0], Name = (string)networkInterface[1], IsIncluded = (bool)networkInterface[2], IsPriority = (bool)networkInterface[3] });
			}
			GC.KeepAlive(this);
			return result;
		}
		public unsafe void SetNetworkInterfaces(List<RFWinNetworkInterface> includedInterfaces, List<RFWinNetworkInterface> prioritizedInterfaces)
		{
			Module1.RFServerSetNetworkInterfaces(this.server, includedInterfaces?.ConvertAll(i => i.Id), prioritizedInterfaces?.ConvertAll(i => i.Id));
			GC.KeepAlive(this);
		}
		public List<RFWinAudioInputDevice> GetAudioInputDevices()
		{
			List<RFWinAudioInputDevice> result = new List<RFWinAudioInputDevice>();
			foreach (KeyValuePair<string, string> device in Module1.RFWinAudioInputControllerGetDevices())
			{
				result.Add(new RFWinAudioInputDevice { Id = device.Key, Name = device.Value, Bus = "", LastUpdated = DateTime.Now });
			}
			return result;
		}
		public unsafe List<RFWinWebcamDevice> GetWebcamDevices()
		{
			List<RFWinWebcamDevice> result = new List<RFWinWebcamDevice>();
			foreach (KeyValuePair<string, string> device in Module1.RFWindowsCameraCaptureGetDevices(this.cameraCapture))
			{
				result.Add(new RFWinWebcamDevice { Id = device.Key, Name = device.Value, Bus = "", LastUpdated = DateTime.Now });
			}
			GC.KeepAlive(this);
			return result;
		}
		public unsafe void ToggleCameraRecording(bool isOn)
		{
			Module1.RFLocalConnectionSetEnabled(Module1.RFWindowsCameraCaptureGetLocalConnection(this.cameraCapture), isOn);
			GC.KeepAlive(this);
		}
		public unsafe void SetRecordingProperties(int recordingMode, int recordingQuality, int width, int height, float framesPerSecond, int recordingResolution, int mode, int quality)
		{
			Module1.RFServerSetRecordingProperties(this.server, mode, quality, width, height, framesPerSecond, recordingResolution);
			GC.KeepAlive(this);
		}
		public unsafe void SetRecordingBackgroundColor(byte red, byte green, byte blue)
		{
			Module1.RFServerSetRecordingBackgroundColor(this.server, red, green, blue);
			GC.KeepAlive(this);
		}
		public unsafe void StartRecordingClient(int clientIndex, bool notBestForAppStore)
		{
			Module1.RFServerStartRecordingClient(this.server, clientIndex, notBestForAppStore);
			GC.KeepAlive(this);
		}
		public unsafe void StopRecordingClient(int clientIndex)
		{
			Module1.RFServerStopRecordingClient(this.server, clientIndex);
			GC.KeepAlive(this);
		}
		public unsafe void StartRecordingVoiceOver(string audioDeviceId)
		{
			Module1.RFWindowsMicrophoneCaptureSetDevice(this.microphoneRecorder, Module1.SQStringFromString(audioDeviceId));
			Module1.RFLocalConnectionSetEnabled(Module1.RFWindowsMicrophoneCaptureGetLocalConnection(this.microphoneRecorder), true);
			GC.KeepAlive(this);
		}
		public unsafe void StopRecordingVoiceOver()
		{
			Module1.RFLocalConnectionSetEnabled(Module1.RFWindowsMicrophoneCaptureGetLocalConnection(this.microphoneRecorder), false);
			GC.KeepAlive(this);
		}
		public unsafe byte[] TakeScreenshot(int clientIndex)
		{
			RFWinClientConnection connection = this.GetClientWithIndex(clientIndex);
			bool isVideo = connection != null && connection.CurrentlyStreaming == RFWinClientStreaming.RFWinClientStreamingVideo;
			_SQPixelBuffer* frame = Module1.RFRenderManagerCopyLastFrame(this.useClassicRenderer ? (void*)this.classicRenderManager : this.renderManager, clientIndex, isVideo);
			if (frame == null)
			{
				GC.KeepAlive(this);
				return null;
			}
			int width = (int)Module1.SQPixelBufferGetWidth(frame);
			int height = (int)Module1.SQPixelBufferGetHeight(frame);
			byte[] bitmap = new byte[54 + width * height * 4];
			using (BinaryWriter writer = new BinaryWriter(new MemoryStream(bitmap)))
			{
				writer.Write((byte)'B');
				writer.Write((byte)'M');
				writer.Write(bitmap.Length);
				writer.Write(0);
				writer.Write(54);
				writer.Write(40);
				writer.Write(width);
				writer.Write(-height);
				writer.Write((short)1);
				writer.Write((short)32);
				writer.Write(0);
				writer.Write(width * height * 4);
			}
			Marshal.Copy((IntPtr)Module1.SQPixelBufferGetPlane(frame, 0u), bitmap, 54, width * height * 4);
			Module1.SQObjectRelease(frame);
			GC.KeepAlive(this);
			return bitmap;
		}
		public void ComputeLayouts(List<RFWinLayoutDevice> windows, List<RFWinLayoutScreen> screens, bool forceArrange)
		{
			if (windows == null || screens == null || screens.Count == 0)
			{
				return;
			}
			foreach (RFWinLayoutScreen screen in screens)
			{
				List<RFWinLayoutDevice> onScreen = windows.FindAll(w => (w.screen ?? screens[0]) == screen);
				if (onScreen.Count == 0 || (forceArrange == false && IsLayoutArranged(onScreen, screen.rect)))
				{
					continue;
				}
				TileLayout(onScreen, screen.rect);
			}
		}
		private static double LayoutAspect(RFWinLayoutDevice window)
		{
			if (window.desiredRect.width > 0 && window.desiredRect.height > 0)
			{
				return window.desiredRect.width / window.desiredRect.height;
			}
			return window.currentRect.width > 0 && window.currentRect.height > 0 ? window.currentRect.width / window.currentRect.height : 1;
		}
		private static bool IsLayoutArranged(List<RFWinLayoutDevice> windows, RFWinLayoutRect area)
		{
			for (int i = 0; i < windows.Count; i++)
			{
				RFWinLayoutRect rect = windows[i].currentRect;
				if (!(rect.width > 0 && rect.height > 0) || rect.x < area.x || rect.y < area.y || rect.x + rect.width > area.x + area.width || rect.y + rect.height > area.y + area.height || Math.Abs(rect.width / rect.height - LayoutAspect(windows[i])) > 0.01 * LayoutAspect(windows[i]))
				{
					return false;
				}
				for (int j = 0; j < i; j++)
				{
					RFWinLayoutRect other = windows[j].currentRect;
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
			return Math.Min(area.width / widthUnits, area.height / heightUnits);
		}
		/// <summary>
		/// Tiles the windows of a screen in rows, each keeping its aspect ratio, an emphasized one its factor
		/// larger, in the rows that give the largest windows; actual and half size never grow past the content.
		/// </summary>
		private static void TileLayout(List<RFWinLayoutDevice> windows, RFWinLayoutRect area)
		{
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
			if (bestRows == null)
			{
				return;
			}
			double totalHeight = 0;
			foreach (List<RFWinLayoutDevice> row in bestRows)
			{
				totalHeight += unit * row.Max(w => Math.Max(w.emphasizeFactor, 1));
			}
			double y = area.y + (area.height - totalHeight) / 2;
			foreach (List<RFWinLayoutDevice> row in bestRows)
			{
				double rowHeight = unit * row.Max(w => Math.Max(w.emphasizeFactor, 1));
				double x = area.x + (area.width - row.Sum(w => LayoutAspect(w) * unit * Math.Max(w.emphasizeFactor, 1))) / 2;
				foreach (RFWinLayoutDevice window in row)
				{
					double cellHeight = unit * Math.Max(window.emphasizeFactor, 1);
					double cellWidth = LayoutAspect(window) * cellHeight;
					double scale = window.scaleMode == RFWinLayoutScaleMode.RFWinLayoutScaleModeHalf ? 0.5 : 1.0;
					double width = cellWidth, height = cellHeight;
					if (window.scaleMode != RFWinLayoutScaleMode.RFWinLayoutScaleModeStretch && window.desiredRect.height > 0 && window.desiredRect.height * scale * Math.Max(window.fixedScale, 1) < cellHeight)
					{
						height = window.desiredRect.height * scale * Math.Max(window.fixedScale, 1);
						width = LayoutAspect(window) * height;
					}
					window.bestRect.x = x + (cellWidth - width) / 2;
					window.bestRect.y = y + (rowHeight - height) / 2;
					window.bestRect.width = width;
					window.bestRect.height = height;
					x += cellWidth;
				}
				y += rowHeight;
			}
		}
		public void GetQuickConnectQRPixels(ref byte[] pixelBuffer, ref int bitmapWidth, ref int bitmapHeight)
		{
			const int pixelsPerModule = 8;
			using (QRCoder.QRCodeGenerator generator = new QRCoder.QRCodeGenerator())
			using (QRCoder.QRCodeData code = generator.CreateQrCode(this.GetQuickConnectCode(), QRCoder.QRCodeGenerator.ECCLevel.M))
			{
				int modules = code.ModuleMatrix.Count;
				bitmapWidth = modules * pixelsPerModule;
				bitmapHeight = modules * pixelsPerModule;
				pixelBuffer = new byte[bitmapWidth * bitmapHeight * 4];
				for (int y = 0; y < bitmapHeight; y++)
				{
					for (int x = 0; x < bitmapWidth; x++)
					{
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
			Module1.RFServerSetRemoteDisplayQuickConnectCode(this.server, Module1.SQStringFromString(quickConnectCode));
			GC.KeepAlive(this);
		}
		public unsafe void SetShowQuickConnectWindow(bool isShown)
		{
			Module1.RFServerSetShowQuickConnectWindow(this.server, isShown);
			GC.KeepAlive(this);
		}
		public unsafe bool IsDirectorConnected()
		{
			bool result = this.server != null && Module1.RFServerIsDirectorConnected(this.server);
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetConnectedDirectorName()
		{
			string result = Module1.StringFromSQString(Module1.RFServerGetConnectedDirectorName(this.server));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe int NumberOfStudentsConnected()
		{
			int result = this.server == null ? 0 : Module1.RFServerNumberOfStudentsConnected(this.server);
			GC.KeepAlive(this);
			return result;
		}
		public unsafe void DenyRemotePairing(int remoteId)
		{
			Module1.RFServerDenyRemotePairing(this.server, remoteId);
			GC.KeepAlive(this);
		}
		public unsafe void RendererMirroringGetBackBuffer(int clientIndex, ref IntPtr backBuffer)
		{
			backBuffer = Module1.RFRenderManagerGetBackBuffer(this.useClassicRenderer ? (void*)this.classicRenderManager : this.renderManager, clientIndex, false, null, null);
			GC.KeepAlive(this);
		}
		public unsafe void RendererVideoGetBackBuffer(int clientIndex, ref IntPtr backBuffer)
		{
			backBuffer = Module1.RFRenderManagerGetBackBuffer(this.useClassicRenderer ? (void*)this.classicRenderManager : this.renderManager, clientIndex, true, null, null);
			GC.KeepAlive(this);
		}
		public unsafe bool RendererMirroringSetAdapterPoint(int clientIndex, int x, int y)
		{
			bool result = Module1.RFRenderManagerSetAdapterPoint(this.useClassicRenderer ? (void*)this.classicRenderManager : this.renderManager, clientIndex, false, x, y) >= 0;
			GC.KeepAlive(this);
			return result;
		}
		public unsafe bool RendererVideoSetAdapterPoint(int clientIndex, int x, int y)
		{
			bool result = Module1.RFRenderManagerSetAdapterPoint(this.useClassicRenderer ? (void*)this.classicRenderManager : this.renderManager, clientIndex, true, x, y) >= 0;
			GC.KeepAlive(this);
			return result;
		}
		public unsafe void SetClientForcedOrientation(RFWinClientConnection clientConnection, RFServerWrapperDeviceOrientation forcedOrientation, RFServerWrapperCurrentlyStreaming currentlyStreaming)
		{
			if (clientConnection == null)
			{
				return;
			}
			int previousRotation = clientConnection.ForcedRotation;
			clientConnection.ForcedOrientation = (int)forcedOrientation;
			clientConnection.ForcedRotation = this.GetCompensationWithClientAndForcedOrientation(clientConnection, forcedOrientation);
			if ((previousRotation - clientConnection.ForcedRotation) % 180 != 0)
			{
				int width = clientConnection.Width;
				clientConnection.Width = clientConnection.Height;
				clientConnection.Height = width;
			}
			Module1.RFServerSetClientForcedOrientation(this.server, clientConnection.Index, (int)forcedOrientation);
			bool isVideo = currentlyStreaming == RFServerWrapperCurrentlyStreaming.RFServerWrapperCurrentlyStreamingVideo;
			Module1.RFRenderManagerSetRotation(this.useClassicRenderer ? (void*)this.classicRenderManager : this.renderManager, clientConnection.Index, isVideo, clientConnection.Rotation + clientConnection.ForcedRotation);
			GC.KeepAlive(this);
		}
		public unsafe bool CanMigrateFromRF3()
		{
			bool result = this.server != null && Module1.RFServerCanMigrateFromFolder(this.server, Module1.SQStringFromString(this.RF3DataFolder()));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe void MigrateFromRF3()
		{
			Squirrels.Logger.I("MANAGED", "[WRAPPER] Importing settings of an older Reflector");
			Module1.RFServerMigrateFromFolder(this.server, Module1.SQStringFromString(this.RF3DataFolder()));
			GC.KeepAlive(this);
		}
		private string RF3DataFolder()
		{
			return Path.Combine(Path.GetDirectoryName(this.dataFolder), "Reflector 3");
		}
		public unsafe List<Dictionary<string, int>> GetPreCacheStatus()
		{
			List<Dictionary<string, int>> result = new List<Dictionary<string, int>>();
			foreach (string id in Module1.DTReceiverAPIGetPreCacheStatus(this.dittoAPI))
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
