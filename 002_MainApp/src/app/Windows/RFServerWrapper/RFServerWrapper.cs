using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace RFServerWrapper
{

	public class RFServerWrapper
	{
		public unsafe _RFD3DRenderManager* classicRenderManager;

		public unsafe _RFWindowsCameraCapture* cameraCaptureMethod;

		public readonly Dictionary<int, string> clientFrameDicitonary = new Dictionary<int, string>();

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
			_SQString* key2 = Module1.exd(key);
			Module1.RFServerClearValueInKVStore(this.server, key2, useSecure);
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
			bool flag = clientConnection.ForcedOrientation != RFServerWrapperDeviceOrientation.device_orientation_unknown;
			if (flag)
			{
				int orientation = clientConnection.Orientation;
				if (orientation != 1)
				{
					if (orientation != 2)
					{
						if (orientation != 3)
						{
							if (orientation == 4)
							{
								Debug.WriteLine("\tcurrent orientation: top");
								switch (clientConnection.ForcedOrientation)
								{
								case RFServerWrapperDeviceOrientation.device_orientation_left:
									result = 270;
									break;
								case RFServerWrapperDeviceOrientation.device_orientation_right:
									result = 90;
									break;
								case RFServerWrapperDeviceOrientation.device_orientation_bottom:
									result = 180;
									break;
								}
							}
						}
						else
						{
							Debug.WriteLine("\tcurrent orientation: bottom");
							switch (clientConnection.ForcedOrientation)
							{
							case RFServerWrapperDeviceOrientation.device_orientation_left:
								result = 90;
								break;
							case RFServerWrapperDeviceOrientation.device_orientation_right:
								result = 270;
								break;
							case RFServerWrapperDeviceOrientation.device_orientation_top:
								result = 180;
								break;
							}
						}
					}
					else
					{
						Debug.WriteLine("\tcurrent orientation: right");
						switch (clientConnection.ForcedOrientation)
						{
						case RFServerWrapperDeviceOrientation.device_orientation_left:
							result = 180;
							break;
						case RFServerWrapperDeviceOrientation.device_orientation_top:
							result = 270;
							break;
						case RFServerWrapperDeviceOrientation.device_orientation_bottom:
							result = 90;
							break;
						}
					}
				}
				else
				{
					Debug.WriteLine("\tcurrent orientation: left");
					switch (clientConnection.ForcedOrientation)
					{
					case RFServerWrapperDeviceOrientation.device_orientation_right:
						result = 180;
						break;
					case RFServerWrapperDeviceOrientation.device_orientation_top:
						result = 90;
						break;
					case RFServerWrapperDeviceOrientation.device_orientation_bottom:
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
			_SQString* key2 = Module1.exd(key);
			string result = Module1.exb(Module1.RFServerGetValueFromKVStoreAsString(this.server, key2, useSecure));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe void IgnoreAd(string imageURL)
		{
			Module1.SQInAppAdControllerIgnoreAd(this.adController, Module1.exd(imageURL));
			GC.KeepAlive(this);
		}
		public unsafe void NativeStartAgain()
		{
			Zaltefen.Logger.I("MANAGED", "[WRAPPER] Native start again");
			bool flag = this.server != null;
			if (flag)
			{
				Module1.RFServerStartAgain(this.server);
			}
			GC.KeepAlive(this);
		}
		public unsafe void NativeStop()
		{
			Zaltefen.Logger.I("MANAGED", "[WRAPPER] Native stop");
			bool flag = this.server != null && Module1.RFServerIsRunning(this.server);
			if (flag)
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
			Zaltefen.Logger.I("MANAGED", "[WRAPPER] Native trip");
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
			Zaltefen.Logger.I("MANAGED", "Restart broadcast");
			this.SetBroadcastName(this.broadcastName);
		}
		public unsafe string RFServerWrapperGetMacAddress()
		{
			string result = Module1.exb(Module1.GetMacAddress((SQMacAddressFormat)1));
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
			_SQString* code = Module1.SQStringWithCString((System.SByte*)(void*)intPtr, 0u);
			Module1.RFServerSetClientDeviceFrame(this.server, clientIndex, code);
			RFWinClientConnection clientWithIndex = this.GetClientWithIndex(clientIndex);
			bool flag = clientWithIndex != null;
			if (flag)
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
			System.SByte* code = Module1.exc(name);
			bool flag = this.usingSystemName;
			Module1.RFServerSetUsingSystemName(this.server, flag);
			Module1.RFServerSetName(this.server, Module1.SQStringWithCString(code, 0u));
			GC.KeepAlive(this);
		}
		public unsafe void SetCameraCaptureDevice(RFWinWebcamDevice device)
		{
			IntPtr intPtr = Marshal.StringToHGlobalAnsi(device.Id);
			System.SByte* ptr = (System.SByte*)(void*)intPtr;
			IntPtr intPtr2 = Marshal.StringToHGlobalAnsi(device.Name);
			System.SByte* ptr2 = (System.SByte*)(void*)intPtr2;
			Module1.RFWindowsCameraCaptureSetDevice(this.cameraCaptureMethod, ptr, ptr2);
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
				Module1.fjr(this.renderManager, false);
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
			_SQString* key2 = Module1.exd(key);
			_SQString* value2 = Module1.exd(value);
			Module1.RFServerStoreValueInKVStore(this.server, key2, value2, useSecure, deferPersist);
			GC.KeepAlive(this);
		}
		public unsafe void SetVideoPlaybackMode(RFServerWrapperVideoPlaybackMode mode)
		{
			Module1.RFServerSetVideoPlaybackMode(this.server, (_RFServerVideoPlaybackMode)mode);
			GC.KeepAlive(this);
		}
		public bool GetHasHEVCVideoExtension()
		{
			bool flag = !this.checkedCodecs;
			if (flag)
			{
				this.hasHEVCExtension = Module1.SQWMCodecInfoHasHEVCExtension();
				this.checkedCodecs = true;
			}
			GC.KeepAlive(this);
			return this.hasHEVCExtension;
		}
		public static unsafe bool IsMediaFileHEVC(string file)
		{
			bool flag = file == null;
			bool result;
			if (flag)
			{
				result = false;
			}
			else
			{
				_SQString* ptr = Module1.exd(file);
				bool flag2 = Module1.SQFFmpegMediaFileIsHEVC(ptr);
				Module1.SQObjectRelease(ptr);
				result = flag2;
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
			bool flag = !this.clientFrameDicitonary.ContainsKey(clientIndex);
			if (flag)
			{
				this.clientFrameDicitonary.Add(clientIndex, frame);
			}
			else
			{
				this.clientFrameDicitonary.Remove(clientIndex);
				this.clientFrameDicitonary.Add(clientIndex, frame);
			}
		}
		public unsafe void RendererDestroy(int clientIndex)
		{
			bool flag = this.useClassicRenderer;
			if (flag)
			{
				Module1.RFD3DRenderManagerDestroyMirroringRenderer(this.classicRenderManager, clientIndex);
				Module1.RFD3DRenderManagerDestroyVideoRenderer(this.classicRenderManager, clientIndex);
			}
			else
			{
				Module1.fjp(this.renderManager, clientIndex);
			}
			GC.KeepAlive(this);
		}
		public unsafe void RendererDumpDirectX()
		{
			bool flag = !this.useClassicRenderer;
			if (flag)
			{
				Module1.fjq(this.renderManager);
			}
			GC.KeepAlive(this);
		}
		public unsafe void RendererLock(RFWinClientConnection clientConnection)
		{
			bool flag = this.useClassicRenderer;
			if (flag)
			{
				Module1.RFD3DRenderManagerLockRenderer(this.classicRenderManager, clientConnection.Index);
			}
			GC.KeepAlive(this);
		}
		public unsafe void RendererMirroringForceRebuild(int clientIndex)
		{
			bool flag = this.useClassicRenderer;
			if (flag)
			{
				Module1.RFD3DRenderManagerUpdateRenderer(this.classicRenderManager, clientIndex);
			}
			else
			{
				Module1.fjt(this.renderManager, clientIndex);
			}
			GC.KeepAlive(this);
		}
		public unsafe bool RendererMirroringGetBackBufferDirty(RFWinClientConnection clientConnection)
		{
			bool flag = this.useClassicRenderer;
			bool result;
			if (flag)
			{
				bool flag2 = Module1.RFD3DRenderManagerGetMirroringBackBufferDirty(this.classicRenderManager, clientConnection.Index) == 1;
				GC.KeepAlive(this);
				result = flag2;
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
			bool flag = !this.useClassicRenderer;
			bool result;
			if (flag)
			{
				bool flag2 = Module1.fjz(this.renderManager, clientIndex) >= 0;
				GC.KeepAlive(this);
				result = flag2;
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
			bool flag = this.useClassicRenderer;
			if (flag)
			{
				Module1.RFD3DRenderManagerRequestMirroringRender(this.classicRenderManager, clientConnection.Index);
			}
			GC.KeepAlive(this);
		}
		public unsafe bool RendererMirroringSetWindowSize(int clientIndex, int width, int height)
		{
			bool flag = !this.useClassicRenderer;
			bool result;
			if (flag)
			{
				bool flag2 = Module1.fjy(this.renderManager, clientIndex, (uint)width, (uint)height) >= 0;
				GC.KeepAlive(this);
				result = flag2;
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
			bool flag = this.useClassicRenderer;
			if (flag)
			{
				Module1.RFD3DRenderManagerUnlockRenderer(this.classicRenderManager, clientConnection.Index);
			}
			GC.KeepAlive(this);
		}
		public unsafe void RendererUpdate(int clientIndex)
		{
			bool flag = this.useClassicRenderer;
			if (flag)
			{
				Module1.RFD3DRenderManagerUpdateRenderer(this.classicRenderManager, clientIndex);
			}
			GC.KeepAlive(this);
		}
		public unsafe void RendererVideoForceRebuild(int clientIndex)
		{
			bool flag = this.useClassicRenderer;
			if (flag)
			{
				Module1.RFD3DRenderManagerUpdateRenderer(this.classicRenderManager, clientIndex);
			}
			else
			{
				Module1.fkb(this.renderManager, clientIndex);
			}
			GC.KeepAlive(this);
		}
		public unsafe bool RendererVideoGetBackBufferDirty(RFWinClientConnection clientConnection)
		{
			bool flag = this.useClassicRenderer;
			bool result;
			if (flag)
			{
				bool flag2 = Module1.RFD3DRenderManagerGetVideoBackBufferDirty(this.classicRenderManager, clientConnection.Index) == 1;
				GC.KeepAlive(this);
				result = flag2;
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
			bool flag = !this.useClassicRenderer;
			bool result;
			if (flag)
			{
				bool flag2 = Module1.fkg(this.renderManager, clientIndex) >= 0;
				GC.KeepAlive(this);
				result = flag2;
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
			bool flag = this.useClassicRenderer;
			if (flag)
			{
				Module1.RFD3DRenderManagerRequestVideoRender(this.classicRenderManager, clientConnection.Index);
			}
			GC.KeepAlive(this);
		}
		public unsafe bool RendererVideoSetDimensions(int clientIndex, int width, int height, int xInset, int yInset, int rotation)
		{
			bool flag = this.useClassicRenderer;
			if (flag)
			{
				Module1.RFD3DRenderManagerCreateVideoRenderer(this.classicRenderManager, width, height, rotation, clientIndex);
			}
			else
			{
				bool flag2 = Module1.fke(this.renderManager, clientIndex, (uint)width, (uint)height, (uint)xInset, (uint)yInset, (uint)rotation) < 0;
				if (flag2)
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
			bool flag = !this.useClassicRenderer;
			bool result;
			if (flag)
			{
				bool flag2 = Module1.fkf(this.renderManager, clientIndex, (uint)width, (uint)height) >= 0;
				GC.KeepAlive(this);
				result = flag2;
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
			string result = Module1.exb(Module1.DTReceiverAPIGetBrandingBackgroundColor(this.dittoAPI));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetDittoBrandingBackgroundImageType()
		{
			string result = Module1.exb(Module1.DTReceiverAPIGetBrandingBackgroundImageType(this.dittoAPI));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetDittoBrandingBackgroundImageUrl()
		{
			string result = Module1.exb(Module1.DTReceiverAPIGetBrandingBackgroundImageUrl(this.dittoAPI));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetDittoBrandingCustomDomainUrl()
		{
			string result = Module1.exb(Module1.DTReceiverAPIGetBrandingCustomDomainUrl(this.dittoAPI));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetDittoBrandingLogoImageType()
		{
			string result = Module1.exb(Module1.DTReceiverAPIGetBrandingLogoImageType(this.dittoAPI));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetDittoBrandingLogoImageUrl()
		{
			string result = Module1.exb(Module1.DTReceiverAPIGetBrandingLogoImageUrl(this.dittoAPI));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetDittoBrandingTextColor()
		{
			string result = Module1.exb(Module1.DTReceiverAPIGetBrandingTextColor(this.dittoAPI));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetDittoHelpDeskEmail()
		{
			string result = Module1.exb(Module1.DTReceiverAPIGetHelpDeskEmail(this.dittoAPI));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetDittoHelpDeskPhone()
		{
			string result = Module1.exb(Module1.DTReceiverAPIGetHelpDeskPhone(this.dittoAPI));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetDittoHelpDeskURL()
		{
			string result = Module1.exb(Module1.DTReceiverAPIGetHelpDeskURL(this.dittoAPI));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetDittoHelpText()
		{
			string result = Module1.exb(Module1.DTReceiverAPIGetHelpText(this.dittoAPI));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetDittoLastErrorMessage()
		{
			string result = Module1.exb(Module1.DTReceiverAPIGetLastErrorMessage(this.dittoAPI));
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
			string result = Module1.exb(Module1.DTReceiverAPIGetOrganizationName(this.dittoAPI));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetDittoPairingCode()
		{
			string result = Module1.exb(Module1.DTReceiverAPIGetPairingCode(this.dittoAPI));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetDittoRoomCode()
		{
			string result = Module1.exb(Module1.DTReceiverAPIGetRoomCode(this.dittoAPI));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetDittoRoomName()
		{
			string result = Module1.exb(Module1.DTReceiverAPIGetRoomName(this.dittoAPI));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe string GetDittoReceiverName()
		{
			string result = Module1.exb(Module1.DTReceiverAPIGetReceiverDisplayName(this.dittoAPI));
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
			bool result = Module1.DTReceiverAPIPairWithPreGeneratedCode(this.dittoAPI, Module1.exd(code), Module1.exd(token));
			GC.KeepAlive(this);
			return result;
		}
		public unsafe bool PairWithOrganizationDeploymentCode(string orgId, string deploymentCode, string room, string deviceName)
		{
			bool result = Module1.DTReceiverAPIPairWithPreConfiguredSettings(this.dittoAPI, Module1.exd(orgId), Module1.exd(deploymentCode), 0L, Module1.exd(room), Module1.exd(deviceName));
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
            bool result = Module1.DTReceiverAPIReportAlertDisplayStatus(this.dittoAPI, Module1.exd(alertId), didAlertGetDisplayed, Module1.exd(intendedShowTimeInGMTEpoch), (DTAlertDisplayScreenState)screenState, Module1.exd(notes));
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
                    bool flag2 = client != null;
                    if (flag2)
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

	}
}
