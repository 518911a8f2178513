/*
 * Bridges a native screen-mirroring server, a license validator, a pixel-buffer library, GDI+ and
 * a DirectX 11 renderer into managed code. Most native callbacks arrive with a context pointer
 * that is a GCHandle to a managed SQLicenseValidation or RFServerWrapper. The handlers turn that
 * pointer back into the object and keep the wrapper's client list and per-client flags current:
 * audio, video and mirroring setup, and CurrentlyStreaming. They also hand pixel buffers to either
 * the classic D3D render manager or the DX11 one, and report changes through the wrapper's native
 * callback. The remaining members are small pointer helpers: swaps, identity forwards, placement
 * new and reads of a tagged first word. Defining DEBUG here keeps this file's Debug.WriteLine
 * traces compiled in for every build configuration.
 */
#define DEBUG
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Squirrels;
using RFServerWrapper;
using extensions.core_api.cast_channel;
using google.protobuf.@internal;
using Gdiplus;
using std;

internal partial class NativeMethods {
  /// <summary>
  /// Exchanges the two pointers stored at _Left and _Right through a temporary, so the pointed-to
  /// objects themselves stay where they are. The uint and auth overloads below use the same three
  /// steps.
  /// </summary>
  internal static unsafe void Swap(std.mt** _Left, std.mt** _Right) {
    std.mt* num = *_Left;
    *_Left = *_Right;
    *_Right = num;
  }

  internal static unsafe void Swap(uint* _Left, uint* _Right) {
    uint num = *_Left;
    *_Left = *_Right;
    *_Right = num;
  }

  internal static unsafe void Swap(AuthChallenge** _Left, AuthChallenge** _Right) {
    AuthChallenge* num = *_Left;
    *_Left = *_Right;
    *_Right = num;
  }

  internal static unsafe void Swap(AuthResponse** _Left, AuthResponse** _Right) {
    AuthResponse* num = *_Left;
    *_Left = *_Right;
    *_Right = num;
  }

  internal static unsafe void Swap(AuthError** _Left, AuthError** _Right) {
    AuthError* num = *_Left;
    *_Left = *_Right;
    *_Right = num;
  }

  /// <summary>
  /// Reads the first machine word of c and clears its lowest bit, so that bit is kept apart from
  /// the address. For example, a stored 0x7F001001 yields 0x7F001000. GetArena below reads the same
  /// word with the same mask, so the two differ only in the type they cast to.
  /// </summary>
  internal static unsafe google.protobuf.@internal.ms.Container* GetContainer(google.protobuf.@internal.ms* c) {
    return (google.protobuf.@internal.ms.Container*)(*(long*)c & -2L);
  }

  /// <summary>
  /// Returns its argument unchanged. The Forward, Move and AddressOf helpers in this file do the
  /// same, passing a pointer through with its type intact.
  /// </summary>
  internal static unsafe std.dx* ForwardItem(std.dx* _Val) {
    return _Val;
  }

  internal static unsafe google.protobuf.Arena* GetArena(google.protobuf.@internal.ms* c) {
    return (google.protobuf.Arena*)(*(long*)c & -2L);
  }

  internal static unsafe void SwapNodes(std.et* _Left, std.et* _Right) {
  }

  /// <summary>
  /// Zeroes the first word, which is the word GetContainer and GetArena read, so both return null
  /// for c afterwards. It then returns c.
  /// </summary>
  internal static unsafe google.protobuf.@internal.ms.Container* ClearContainer(google.protobuf.@internal.ms.Container* c) {
    *(long*)c = 0L;
    return c;
  }

  internal static unsafe int* ForwardInt(int* _Arg) {
    return _Arg;
  }

  internal static unsafe uint* ForwardUInt(uint* _Arg) {
    return _Arg;
  }

  internal static unsafe bool* ForwardBool(bool* _Arg) {
    return _Arg;
  }

  internal static unsafe bool* MoveBool(bool* _Arg) {
    return _Arg;
  }

  internal static unsafe uint* MoveUInt(uint* _Arg) {
    return _Arg;
  }

  internal static unsafe std.dx** ForwardItemPointer(std.dx** _Arg) {
    return _Arg;
  }

  /// <summary>
  /// Works in two steps: ArenaAllocate reserves raw memory on arena c, then ArenaConstructItem
  /// builds the item in place in that memory. The flag is passed only to the allocation step.
  /// </summary>
  internal static unsafe std.dx* CreateOnArena(google.protobuf.Arena* c, [MarshalAs(UnmanagedType.U1)] bool skip_explicit_ownership) {
    return ArenaConstructItem((std.dx*)ArenaAllocate(c, skip_explicit_ownership));
  }

  internal static unsafe google.protobuf.@internal.RepeatedPtrFieldBase.Rep** ForwardRepPointer(google.protobuf.@internal.RepeatedPtrFieldBase.Rep** _Arg) {
    return _Arg;
  }

  internal static unsafe std.mt** ForwardNodePointer(std.mt** _Arg) {
    return _Arg;
  }

  internal static unsafe uint* AddressOfUInt(uint* _Arg) {
    return _Arg;
  }

  internal static unsafe AuthChallenge** ForwardAuthChallenge(AuthChallenge** _Arg) {
    return _Arg;
  }

  internal static unsafe AuthResponse** ForwardAuthResponse(AuthResponse** _Arg) {
    return _Arg;
  }

  internal static unsafe AuthError** ForwardAuthError(AuthError** _Arg) {
    return _Arg;
  }

  /// <summary>
  /// Reinterprets an untyped element pointer as an item pointer, so the caller must pass memory
  /// that actually holds one.
  /// </summary>
  internal static unsafe std.dx* ElementToItem(void* element) {
    return (std.dx*)element;
  }

  /// <summary>
  /// The object's first word decides the work: when it is zero nothing is released, otherwise
  /// DeleteUnknownFieldSetContents releases the contents. The object's own storage is not freed
  /// here.
  /// </summary>
  internal static unsafe void DeleteUnknownFieldSet(void* @object) {
    if (*(long*)@object != 0L) {
      DeleteUnknownFieldSetContents((google.protobuf.UnknownFieldSet*)@object);
    }
  }

  /// <summary>
  /// Memory from AllocateGdiplusMemory, which comes from GdipAlloc, goes back through this method
  /// or ReleaseGdiplusMemory; both call GdipFree.
  /// </summary>
  internal static unsafe void FreeGdiplusMemory(void* in_pVoid) {
    GdipFree(in_pVoid);
  }

  internal static unsafe void* AllocateGdiplusMemory(ulong in_size) {
    return GdipAlloc(in_size);
  }

  internal static unsafe void ReleaseGdiplusMemory(void* in_pVoid) {
    GdipFree(in_pVoid);
  }

  /// <summary>
  /// The wrapper keeps its native handle in its first word, and this stores nativePath there
  /// without looking at what was stored before. InitGraphics below does the same for a graphics
  /// handle, which DestructGraphics and DeleteGraphics later read back.
  /// </summary>
  internal static unsafe void InitGraphicsPath(GraphicsPath* c, GpPath* nativePath) {
    *(long*)c = (long)nativePath;
  }

  /// <summary>
  /// Deletes the native graphics object whose handle sits in c's first word. The wrapper's own
  /// memory stays allocated.
  /// </summary>
  internal static unsafe void DestructGraphics(Graphics* c) {
    GdipDeleteGraphics(*(long*)c);
  }

  internal static unsafe void InitGraphics(Graphics* c, GpGraphics* graphics) {
    *(long*)c = (long)graphics;
  }

  /// <summary>
  /// NV12 and NV21 are semi-planar (a luma plane plus one interleaved chroma plane) and give 2.
  /// I420 and YV12 are fully planar and give 3. Every other type, including the packed RGB layouts
  /// and yuvs, keeps the initial 1.
  /// </summary>
  internal static int SQPixelBufferNumberOfPlanesForType(SQPixelBufferType type) {
    int result = 1;
    switch (type)
    {
      case SQPixelBufferType.kSQPixelBufferType_NV12:
      case SQPixelBufferType.kSQPixelBufferType_NV21:
        result = 2;
        break;
      case SQPixelBufferType.kSQPixelBufferType_I420:
      case SQPixelBufferType.kSQPixelBufferType_YV12:
        result = 3;
        break;
    }
    return result;
  }

  /// <summary>
  /// Any type without a case keeps the initial AV_PIX_FMT_NONE, so callers need to handle that
  /// value.
  /// </summary>
  internal static AVPixelFormat GetAVPixelFormat(SQPixelBufferType type) {
    AVPixelFormat result = AVPixelFormat.AV_PIX_FMT_NONE;
    switch (type)
    {
      case SQPixelBufferType.kSQPixelBufferType_yuvs:
        result = AVPixelFormat.AV_PIX_FMT_YUYV422;
        break;
      case SQPixelBufferType.kSQPixelBufferType_32ARGB:
        result = AVPixelFormat.AV_PIX_FMT_ARGB;
        break;
      case SQPixelBufferType.kSQPixelBufferType_32BGRA:
        result = AVPixelFormat.AV_PIX_FMT_BGRA;
        break;
      case SQPixelBufferType.kSQPixelBufferType_32RGBA:
        result = AVPixelFormat.AV_PIX_FMT_RGBA;
        break;
      case SQPixelBufferType.kSQPixelBufferType_24RGB:
        result = AVPixelFormat.AV_PIX_FMT_RGB24;
        break;
      case SQPixelBufferType.kSQPixelBufferType_NV12:
        result = AVPixelFormat.AV_PIX_FMT_NV12;
        break;
      case SQPixelBufferType.kSQPixelBufferType_NV21:
        result = AVPixelFormat.AV_PIX_FMT_NV21;
        break;
      case SQPixelBufferType.kSQPixelBufferType_I420:
        result = AVPixelFormat.AV_PIX_FMT_YUV420P;
        break;
    }
    return result;
  }

  /// <summary>
  /// Builds a transform whose output has the input's own width and height at offset 0,0. For
  /// example, a 1280x720 input gives a 1280x720 output. Both this form and the Ex form pass 0 as
  /// the last, pool argument.
  /// </summary>
  internal static unsafe _SQPixelBufferTransform* SQPixelBufferPixelTransformCreate(_SQPixelBuffer* inputBuffer, SQPixelBufferType outputType) {
    int height = (int)SQPixelBufferGetHeight(inputBuffer);
    int width = (int)SQPixelBufferGetWidth(inputBuffer);
    return SQPixelBufferPixelTransformCreateExPool(inputBuffer, outputType, width, height, 0, 0, 0);
  }

  /// <summary>
  /// Works like the call above, except that the caller chooses the output size and offset.
  /// </summary>
  internal static unsafe _SQPixelBufferTransform* SQPixelBufferPixelTransformCreateEx(_SQPixelBuffer* inputBuffer, SQPixelBufferType outputType, int outWidth, int outHeight, int outXOffset, int outYOffset) {
    return SQPixelBufferPixelTransformCreateExPool(inputBuffer, outputType, outWidth, outHeight, outXOffset, outYOffset, 0);
  }

  /// <summary>
  /// Always deletes the native graphics first, then lets the bits of A_0 decide what happens to c's
  /// memory: bit 1 asks for a free and bit 4 picks delete over GdipFree. For example, 5 frees with
  /// delete, 1 frees with GdipFree and 0 keeps the memory. c is returned in every case, so after a
  /// freeing call it must not be dereferenced.
  /// </summary>
  internal static unsafe void* DeleteGraphics(Graphics* c, uint A_0) {
    GdipDeleteGraphics(*(long*)c);
    if ((A_0 & 1U) != 0U)
    {
      if ((A_0 & 4U) != 0U)
        delete(c);
      else
        GdipFree(c);
    }
    return c;
  }

  /// <summary>
  /// Placement form: it allocates nothing and returns _Where unchanged, so construction runs in
  /// memory the caller already holds. The later overloads differ only in their tag type.
  /// </summary>
  internal static unsafe void* @new(ulong __unnamed000, void* _Where, ak.__clr_placement_new_t __unnamed002) {
    return _Where;
  }

  internal static unsafe void* @new(ulong __unnamed000, void* _Where, am.__clr_placement_new_t __unnamed002) {
    return _Where;
  }

  /// <summary>
  /// A null pointer gives null rather than an empty string. Otherwise the bytes up to the first
  /// zero byte are copied into a new managed string.
  /// </summary>
  internal static unsafe string StringFromCString(sbyte* charArray) {
    string result = null;
    if ((long)charArray != 0L)
      result = new string(charArray);
    return result;
  }

  /// <summary>
  /// Returns null in three cases: a null pointer, a length of zero, or an object whose type is not
  /// OT_STRING. So an empty native string also maps to null. Short-circuit &amp;&amp; makes the
  /// length and type checks run only after the null test passes.
  /// </summary>
  internal static unsafe string StringFromSQString(_SQString* sqString) {
    string result = null;
    if ((long)sqString != 0L && NativeMethods.SQStringGetLength(sqString) > 0UL && NativeMethods.SQObjectGetType(sqString) == _SQObjectType.OT_STRING)
      result = new string(NativeMethods.SQStringCString(sqString));
    return result;
  }

  /// <summary>
  /// The manager is created on the first call and cached in the shared static field; later calls
  /// return that same manager.
  /// </summary>
  internal static unsafe _SQHTTPRequestManager* GetRequestManager() {
    if (_requestManager == null)
      _requestManager = SQHTTPRequestManagerCreate();
    return _requestManager;
  }

  /// <summary>
  /// Only stores the flag in the shared static field; nothing in this method changes a request.
  /// </summary>
  internal static void APRFSetUseQAEndpoints([MarshalAs(UnmanagedType.U1)] bool useQAEndpoints) {
    _useQAEndpoints = useQAEndpoints;
  }

  internal static unsafe void* @new(ulong __unnamed000, void* _Where, q.__clr_placement_new_t __unnamed002) {
    return _Where;
  }

  /// <summary>
  /// callbackContext must be the IntPtr of a GCHandle that still targets an SQLicenseValidation, so
  /// the handle has to stay allocated for as long as native code can call back. The other three
  /// license handlers recover their target the same way.
  /// </summary>
  internal static unsafe void LicensePhoneHomeDidSucceed(void* callbackContext) {
    IntPtr intPtr = new IntPtr(callbackContext);
    SQLicenseValidation target = (SQLicenseValidation)GCHandle.FromIntPtr(intPtr).Target;
    target.GetNativeCallback().SQLicensePhoneHomeDidSucceedCallback();
  }

  internal static unsafe void LicensePhoneHomeDidFail(int errorCode, void* callbackContext) {
    IntPtr intPtr = new IntPtr(callbackContext);
    SQLicenseValidation target = (SQLicenseValidation)GCHandle.FromIntPtr(intPtr).Target;
    target.GetNativeCallback().SQLicensePhoneHomeDidFailCallback();
  }

  /// <summary>
  /// The key is copied into a managed string before the callback. isBlackListed becomes a bool
  /// where any non-zero value means true, so 2 also becomes true.
  /// </summary>
  internal static unsafe void LicenseValidateDidSucceed(_SQString* key, int isBlackListed, void* callbackContext) {
    IntPtr intPtr = new IntPtr(callbackContext);
    SQLicenseValidation target = (SQLicenseValidation)GCHandle.FromIntPtr(intPtr).Target;
    ISQLicenseValidationCallback nativeCallback = target.GetNativeCallback();
    string key1 = new string(NativeMethods.SQStringCString(key));
    bool flag = isBlackListed != 0;
    nativeCallback.SQLicenseValidateDidSucceedCallback(key1, flag);
  }

  internal static unsafe void LicenseValidateDidFail(void* callbackContext) {
    IntPtr intPtr = new IntPtr(callbackContext);
    SQLicenseValidation target = (SQLicenseValidation)GCHandle.FromIntPtr(intPtr).Target;
    target.GetNativeCallback().SQLicenseValidateDidFailCallback();
  }

  /// <summary>
  /// Maps a pixel rectangle to normalized device coordinates: x runs from -1 at the left to 1 at
  /// the right, and y from 1 at the top to -1 at the bottom. For example, totalWidth 1920 and
  /// totalHeight 1080 with a 960x540 rectangle at 480,270 give x1 -0.5, x2 0.5, y1 0.5 and y2 -0.5.
  /// The math runs in double before narrowing to float, and c is not read.
  /// </summary>
  internal static unsafe void ComputeVertexCoordinates(DirectX11Renderer* c, float x, float y, float width, float height, float totalWidth, float totalHeight, float* x1, float* y1, float* x2, float* y2) {
    *x1 = (float)((double)x / (double)totalWidth * 2.0 - 1.0);
    *y1 = (float)(1.0 - (double)y / (double)totalHeight * 2.0);
    *x2 = (float)(((double)x + (double)width) / (double)totalWidth * 2.0 - 1.0);
    *y2 = (float)(1.0 - ((double)y + (double)height) / (double)totalHeight * 2.0);
  }

  /// <summary>
  /// DXGI names list channels in the opposite order to D3D9 names, so R8G8B8A8 pairs with A8B8G8R8.
  /// The sRGB variants map to the same non-sRGB D3D format, so that distinction is dropped. Every
  /// other format gives D3DFMT_UNKNOWN.
  /// </summary>
  internal static unsafe _D3DFORMAT ToD3DFormat(DirectX11RendererWrapper* c, DXGI_FORMAT format) {
    switch (format)
    {
      case DXGI_FORMAT.DXGI_FORMAT_R8G8B8A8_UNORM:
        return _D3DFORMAT.D3DFMT_A8B8G8R8;
      case DXGI_FORMAT.DXGI_FORMAT_R8G8B8A8_UNORM_SRGB:
        return _D3DFORMAT.D3DFMT_A8B8G8R8;
      case DXGI_FORMAT.DXGI_FORMAT_B8G8R8A8_UNORM:
        return _D3DFORMAT.D3DFMT_A8R8G8B8;
      case DXGI_FORMAT.DXGI_FORMAT_B8G8R8X8_UNORM:
        return _D3DFORMAT.D3DFMT_X8R8G8B8;
      case DXGI_FORMAT.DXGI_FORMAT_B8G8R8A8_UNORM_SRGB:
        return _D3DFORMAT.D3DFMT_A8R8G8B8;
      default:
        return _D3DFORMAT.D3DFMT_UNKNOWN;
    }
  }

  /// <summary>
  /// Allocates 160 raw bytes and constructs the wrapper in them; if the allocation returned null,
  /// *wrapper is set to null. The flag is set only after construction returns, so if construction
  /// throws, the finally block frees the raw memory before the exception propagates. The return
  /// value is 0 in every outcome, so callers must test *wrapper instead.
  /// </summary>
  internal static unsafe int CreateRendererWrapper(DirectX11RendererWrapper** wrapper) {
    DirectX11RendererWrapper* directX11RendererWrapper = (DirectX11RendererWrapper*)NativeMethods.@new(160UL);
    bool flag = false;
    DirectX11RendererWrapper* result;
    try
    {
      if (directX11RendererWrapper != null)
        result = DirectX11RendererWrapperConstruct(directX11RendererWrapper);
      else
        result = null;
      flag = true;
    }
    finally
    {
      if (!flag)
        NativeMethods.delete(directX11RendererWrapper);
    }
    *wrapper = result;
    return 0;
  }

  internal static unsafe void DestroyRendererWrapper(DirectX11RendererWrapper* c) {
    DirectX11RendererWrapperDelete(c);
  }

  /// <summary>
  /// Forwards to the full reinit, fixing its last argument to true.
  /// </summary>
  internal static unsafe void ReinitRendererWrapper(DirectX11RendererWrapper* c, uint width, uint height, uint xInset, uint yInset, uint rotation) {
    DirectX11RendererWrapperReinit(c, width, height, xInset, yInset, rotation, true);
  }

  internal static unsafe void* @new(ulong __unnamed000, void* _Where, m.__clr_placement_new_t __unnamed002) {
    return _Where;
  }

  internal static unsafe void* @new(ulong __unnamed000, void* _Where, z.__clr_placement_new_t __unnamed002) {
    return _Where;
  }

  internal static unsafe void OnAudioData(_RFServer* server, byte* bytes, uint length, ulong time, int clientIndex, void* context) {
  }

  /// <summary>
  /// A client index seen for the first time is registered: it is added to the list and
  /// UpdateDTRemote is called, a step several handlers below repeat. Audio becomes the current
  /// stream only when neither mirroring nor video is set up. The state-change callback fires only
  /// when CurrentlyStreaming actually changes, so a repeated setup does not notify twice.
  /// </summary>
  internal static unsafe void OnAudioSetupClient(_RFServer* server, _AirplayAudioMode mode, int sampleRate, int numberOfChannels, int framesPerPacket, int minLatency, int clientIndex, void* context) {
    Logger.D("MANAGED", "Audio client setup");
    IntPtr intPtr = new IntPtr(context);
    RFServerWrapper.RFServerWrapper target = (RFServerWrapper.RFServerWrapper)GCHandle.FromIntPtr(intPtr).Target;
    target.GetNativeCallback();
    RFServerWrapper.RFWinClientConnection clientWithIndex = target.GetClientWithIndex(clientIndex);
    if (clientWithIndex == null)
    {
      clientWithIndex = new RFServerWrapper.RFWinClientConnection(server, clientIndex);
      target.clients.Add(clientWithIndex);
      target.UpdateDTRemote();
    }
    clientWithIndex.IsAudioSetup = true;
    if (clientWithIndex.IsMirroringSetup || clientWithIndex.IsVideoSetup)
      return;
    RFServerWrapper.RFWinClientConnection clientConnection = target.GetClientWithIndex(clientIndex);
    if (clientConnection == null || clientConnection.CurrentlyStreaming == RFServerWrapper.RFWinClientStreaming.RFWinClientStreamingAudio)
      return;
    clientConnection.CurrentlyStreaming = RFServerWrapper.RFWinClientStreaming.RFWinClientStreamingAudio;
    target.GetNativeCallback().RFServerWrapperClientDidChangeStreamingState(clientIndex, RFServerWrapper.RFWinClientStreaming.RFWinClientStreamingAudio);
  }

  /// <summary>
  /// Clears only the audio flag, registering the client first if needed. It neither changes
  /// CurrentlyStreaming nor notifies anyone.
  /// </summary>
  internal static unsafe void OnAudioTeardownClient(_RFServer* server, int clientIndex, void* context) {
    Debug.WriteLine("RFServerAudioTeardownClient");
    IntPtr intPtr = new IntPtr(context);
    RFServerWrapper.RFServerWrapper target = (RFServerWrapper.RFServerWrapper)GCHandle.FromIntPtr(intPtr).Target;
    target.GetNativeCallback();
    RFServerWrapper.RFWinClientConnection clientWithIndex = target.GetClientWithIndex(clientIndex);
    if (clientWithIndex == null)
    {
      clientWithIndex = new RFServerWrapper.RFWinClientConnection(server, clientIndex);
      target.clients.Add(clientWithIndex);
      target.UpdateDTRemote();
    }
    clientWithIndex.IsAudioSetup = false;
  }

  /// <summary>
  /// Copies artist, album and track name into managed strings, then forwards them with the client
  /// index.
  /// </summary>
  internal static unsafe void OnAudioHasSongInfo(_RFServer* server, int clientIndex, _SQString* artist, _SQString* album, _SQString* trackName, void* context) {
    Debug.WriteLine("RFServerAudioHasSongInfo");
    IntPtr intPtr = new IntPtr(context);
    RFServerWrapper.RFServerWrapper target = (RFServerWrapper.RFServerWrapper)GCHandle.FromIntPtr(intPtr).Target;
    RFServerWrapper.IRFServerWrapperCallback nativeCallback = target.GetNativeCallback();
    string artist1 = new string(NativeMethods.SQStringCString(artist));
    string album1 = new string(NativeMethods.SQStringCString(album));
    string trackName1 = new string(NativeMethods.SQStringCString(trackName));
    nativeCallback.RFServerWrapperAudioHasSongInfo(clientIndex, artist1, album1, trackName1);
  }

  /// <summary>
  /// A client whose DeviceType is local audio is still registered but produces no connect
  /// notification. Any other client is reported with its connection object.
  /// </summary>
  internal static unsafe void OnClientDidConnect(_RFServer* server, int clientIndex, void* context) {
    Debug.WriteLine("RFServerClientDidConnect");
    IntPtr intPtr = new IntPtr(context);
    RFServerWrapper.RFServerWrapper target = (RFServerWrapper.RFServerWrapper)GCHandle.FromIntPtr(intPtr).Target;
    RFServerWrapper.IRFServerWrapperCallback nativeCallback = target.GetNativeCallback();
    RFServerWrapper.RFWinClientConnection clientWithIndex = target.GetClientWithIndex(clientIndex);
    if (clientWithIndex == null)
    {
      clientWithIndex = new RFServerWrapper.RFWinClientConnection(server, clientIndex);
      target.clients.Add(clientWithIndex);
      target.UpdateDTRemote();
    }
    if (clientWithIndex.DeviceType == RFServerWrapper.RFWinClientDeviceType.RFWinClientDeviceLocalAudio)
      return;
    nativeCallback.RFServerWrapperClientDidConnect(clientWithIndex);
  }

  /// <summary>
  /// A known client is removed and UpdateDTRemote is called. The disconnect callback fires even
  /// when the index was never registered, so listeners can receive indices they never saw connect.
  /// </summary>
  internal static unsafe void OnClientDidDisconnect(_RFServer* server, int clientIndex, void* context) {
    Debug.WriteLine("RFServerClientDidDisconnect");
    IntPtr intPtr = new IntPtr(context);
    RFServerWrapper.RFServerWrapper target = (RFServerWrapper.RFServerWrapper)GCHandle.FromIntPtr(intPtr).Target;
    RFServerWrapper.IRFServerWrapperCallback nativeCallback = target.GetNativeCallback();
    RFServerWrapper.RFWinClientConnection clientWithIndex = target.GetClientWithIndex(clientIndex);
    if (clientWithIndex != null)
    {
      _ = clientWithIndex.Id;
      target.clients.Remove(clientWithIndex);
      target.UpdateDTRemote();
    }
    nativeCallback.RFServerWrapperClientDidDisconnect(clientIndex);
  }

  /// <summary>
  /// Only logs, then notifies the wrapper's callback that the server started.
  /// </summary>
  internal static unsafe void OnServerDidStart(_RFServer* server, void* context) {
    Logger.I("MANAGED", "Server started");
    IntPtr intPtr = new IntPtr(context);
    RFServerWrapper.RFServerWrapper target = (RFServerWrapper.RFServerWrapper)GCHandle.FromIntPtr(intPtr).Target;
    target.GetNativeCallback().RFServerWrapperDidStart();
  }

  internal static unsafe void OnServerDidStop(_RFServer* server, void* context) {
    Logger.I("MANAGED", "Server stopped");
    IntPtr intPtr = new IntPtr(context);
    RFServerWrapper.RFServerWrapper target = (RFServerWrapper.RFServerWrapper)GCHandle.FromIntPtr(intPtr).Target;
  }

  /// <summary>
  /// The native code is wrapped into an SQString and read back into a managed string before it is
  /// shown. The IP address list is not used.
  /// </summary>
  internal static unsafe void OnShowOnscreenCode(_RFServer* server, sbyte** ipAddress, ulong ipAddressCount, sbyte* onscreenCode, void* context) {
    Debug.WriteLine("RFServerShowOnscreenCode");
    string onScreenCode = new string(NativeMethods.SQStringCString(NativeMethods.SQStringWithCString(onscreenCode, 0U)));
    IntPtr intPtr = new IntPtr(context);
    RFServerWrapper.RFServerWrapper target = (RFServerWrapper.RFServerWrapper)GCHandle.FromIntPtr(intPtr).Target;
    target.GetNativeCallback().RFServerWrapperShowOnScreenCode(onScreenCode, false);
  }

  internal static unsafe void OnHideOnscreenCode(_RFServer* server, void* context) {
    Debug.WriteLine("RFServerHideOnscreenCode");
    IntPtr intPtr = new IntPtr(context);
    RFServerWrapper.RFServerWrapper target = (RFServerWrapper.RFServerWrapper)GCHandle.FromIntPtr(intPtr).Target;
    target.GetNativeCallback().RFServerWrapperHideOnScreenCode();
  }

  /// <summary>
  /// The blank-screen request goes to whichever render manager useClassicRenderer selects; only the
  /// classic path takes an explicit true.
  /// </summary>
  internal static unsafe void OnMirroringBlankClient(_RFServer* server, int clientIndex, void* context) {
    Debug.WriteLine("RFServerMirroringBlankClient");
    Logger.V("MANAGED", "Blanking screen");
    IntPtr intPtr = new IntPtr(context);
    RFServerWrapper.RFServerWrapper target = (RFServerWrapper.RFServerWrapper)GCHandle.FromIntPtr(intPtr).Target;
    if (target.useClassicRenderer)
      RFD3DRenderManagerSetMirroringShowBlankScreen(target.classicRenderManager, clientIndex, true);
    else
      RFDX11RenderManagerSetMirroringShowBlankScreen(target.renderManager, clientIndex);
  }

  /// <summary>
  /// Runs in this order: the classic renderer is destroyed, the mirroring flag is cleared, and
  /// audio becomes the current stream if it is still set up, with a notification only on an actual
  /// change. A connection using SquirrelsStreamingProtocol is then treated as fully gone: the
  /// disconnect handler removes it and notifies listeners.
  /// </summary>
  internal static unsafe void OnMirroringDidDisableClient(_RFServer* server, int clientIndex, void* context) {
    Debug.WriteLine("RFServerMirroringDidDisableClient");
    IntPtr intPtr = new IntPtr(context);
    RFServerWrapper.RFServerWrapper target = (RFServerWrapper.RFServerWrapper)GCHandle.FromIntPtr(intPtr).Target;
    if (target.useClassicRenderer)
      RFD3DRenderManagerDestroyMirroringRenderer(target.classicRenderManager, clientIndex);
    RFServerWrapper.RFWinClientConnection clientWithIndex = target.GetClientWithIndex(clientIndex);
    if (clientWithIndex == null)
    {
      clientWithIndex = new RFServerWrapper.RFWinClientConnection(server, clientIndex);
      target.clients.Add(clientWithIndex);
      target.UpdateDTRemote();
    }
    clientWithIndex.IsMirroringSetup = false;
    if (clientWithIndex.IsAudioSetup)
    {
      RFServerWrapper.RFWinClientConnection clientConnection = target.GetClientWithIndex(clientIndex);
      if (clientConnection != null && clientConnection.CurrentlyStreaming != RFServerWrapper.RFWinClientStreaming.RFWinClientStreamingAudio)
      {
        clientConnection.CurrentlyStreaming = RFServerWrapper.RFWinClientStreaming.RFWinClientStreamingAudio;
        target.GetNativeCallback().RFServerWrapperClientDidChangeStreamingState(clientIndex, RFServerWrapper.RFWinClientStreaming.RFWinClientStreamingAudio);
      }
    }
    if (clientWithIndex.connectionType != RFServerWrapper.RFWinClientConnectionType.SquirrelsStreamingProtocol)
      return;
    NativeMethods.OnClientDidDisconnect(server, clientIndex, context);
  }

  /// <summary>
  /// The first decoded frame for a known client sets MirroringHasPixelBuffer and notifies once;
  /// later frames skip that step. Frames for indices not in the client list are dropped before
  /// reaching any renderer.
  /// </summary>
  internal static unsafe void OnMirroringHasPixelBuffer(_RFServer* server, _SQPixelBuffer* pixelBuffer, int clientIndex, void* context) {
    IntPtr intPtr = new IntPtr(context);
    RFServerWrapper.RFServerWrapper target = (RFServerWrapper.RFServerWrapper)GCHandle.FromIntPtr(intPtr).Target;
    if (target.enableDecodedFrameLogging)
      Logger.V("MANAGED", "Has decoded mirroring frame");
    RFServerWrapper.RFWinClientConnection clientWithIndex = target.GetClientWithIndex(clientIndex);
    if (clientWithIndex != null && !clientWithIndex.MirroringHasPixelBuffer)
    {
      clientWithIndex.MirroringHasPixelBuffer = true;
      target.GetNativeCallback().RFServerWrapperHasMirroringPixelBuffer(clientIndex, true);
    }
    if (target.GetClientWithIndex(clientIndex) == null)
      return;
    if (target.useClassicRenderer)
      RFD3DRenderManagerSetMirroringPixelBuffer(target.classicRenderManager, pixelBuffer, clientIndex);
    else
      RFDX11RenderManagerSetMirroringPixelBuffer(target.renderManager, clientIndex, pixelBuffer);
  }

  /// <summary>
  /// Passes the raw state value straight through to the callback without interpreting it.
  /// </summary>
  internal static unsafe void OnVideoDidChangeState(_RFServer* server, int state, int clientIndex, void* context) {
    IntPtr intPtr = new IntPtr(context);
    RFServerWrapper.RFServerWrapper target = (RFServerWrapper.RFServerWrapper)GCHandle.FromIntPtr(intPtr).Target;
    target.GetNativeCallback().RFServerWrapperVideoDidChangeState(clientIndex, state);
  }

  /// <summary>
  /// Video stop is reported only when the client has no mirroring connection. After the classic
  /// renderer is destroyed and the video flag is cleared, the stream falls back to mirroring if it
  /// is set up, otherwise to audio if that is set up, otherwise CurrentlyStreaming is left as it
  /// is. A notification is sent only on an actual change.
  /// </summary>
  internal static unsafe void OnVideoDidDisableClient(_RFServer* server, int clientIndex, void* context) {
    Debug.WriteLine("RFServerVideoDidDisableClient");
    IntPtr intPtr = new IntPtr(context);
    RFServerWrapper.RFServerWrapper target = (RFServerWrapper.RFServerWrapper)GCHandle.FromIntPtr(intPtr).Target;
    RFServerWrapper.IRFServerWrapperCallback nativeCallback = target.GetNativeCallback();
    if (!target.DoesClientHaveMirroringConnection(clientIndex))
      nativeCallback.RFServerWrapperVideoDidStop(clientIndex);
    if (target.useClassicRenderer)
      RFD3DRenderManagerDestroyVideoRenderer(target.classicRenderManager, clientIndex);
    RFServerWrapper.RFWinClientConnection clientWithIndex = target.GetClientWithIndex(clientIndex);
    if (clientWithIndex == null)
    {
      clientWithIndex = new RFServerWrapper.RFWinClientConnection(server, clientIndex);
      target.clients.Add(clientWithIndex);
      target.UpdateDTRemote();
    }
    clientWithIndex.IsVideoSetup = false;
    if (clientWithIndex.IsMirroringSetup)
    {
      RFServerWrapper.RFWinClientConnection clientConnection = target.GetClientWithIndex(clientIndex);
      if (clientConnection == null || clientConnection.CurrentlyStreaming == RFServerWrapper.RFWinClientStreaming.RFWinClientStreamingMirroring)
        return;
      clientConnection.CurrentlyStreaming = RFServerWrapper.RFWinClientStreaming.RFWinClientStreamingMirroring;
      target.GetNativeCallback().RFServerWrapperClientDidChangeStreamingState(clientIndex, RFServerWrapper.RFWinClientStreaming.RFWinClientStreamingMirroring);
    }
    else
    {
      if (!clientWithIndex.IsAudioSetup)
        return;
      RFServerWrapper.RFWinClientConnection clientConnection = target.GetClientWithIndex(clientIndex);
      if (clientConnection == null || clientConnection.CurrentlyStreaming == RFServerWrapper.RFWinClientStreaming.RFWinClientStreamingAudio)
        return;
      clientConnection.CurrentlyStreaming = RFServerWrapper.RFWinClientStreaming.RFWinClientStreamingAudio;
      target.GetNativeCallback().RFServerWrapperClientDidChangeStreamingState(clientIndex, RFServerWrapper.RFWinClientStreaming.RFWinClientStreamingAudio);
    }
  }

  /// <summary>
  /// Forwards the seek position in the unit the native side reports.
  /// </summary>
  internal static unsafe void OnVideoDidSeek(_RFServer* server, double position, int clientIndex, void* context) {
    Debug.WriteLine("RFServerVideoDidSeek");
    IntPtr intPtr = new IntPtr(context);
    RFServerWrapper.RFServerWrapper target = (RFServerWrapper.RFServerWrapper)GCHandle.FromIntPtr(intPtr).Target;
    target.GetNativeCallback().RFServerWrapperVideoDidSeek(clientIndex, position);
  }

  /// <summary>
  /// Rotations of 90, -90 and 270 count as portrait and swap width and height. For example, a
  /// 1920x1080 frame at 90 is stored with Width 1080 and Height 1920, while InitialWidth and
  /// InitialHeight keep 1920x1080. Any other value, including 0 and 180, is treated as landscape
  /// with no swap.
  /// </summary>
  internal static unsafe void OnVideoSetClientFrame(_RFServer* server, int width, int height, int rotation, _SQString* name, int clientIndex, void* context) {
    Logger.D("MANAGED", string.Concat("Video set frame - width: ", width, ", height: ", height, ", rotation: ", rotation));
    IntPtr intPtr = new IntPtr(context);
    RFServerWrapper.RFServerWrapper target = (RFServerWrapper.RFServerWrapper)GCHandle.FromIntPtr(intPtr).Target;
    RFServerWrapper.IRFServerWrapperCallback nativeCallback = target.GetNativeCallback();
    int orientedWidth = width;
    int orientedHeight = height;
    RFServerWrapper.RFServerWrapperDeviceOrientation orientation;
    if (rotation == -90 || rotation == 90 || rotation == 270)
    {
      Debug.WriteLine("\tSetting orientation to portrait bottom");
      orientation = RFServerWrapper.RFServerWrapperDeviceOrientation.RFServerWrapperDeviceOrientationPortraitBottom;
      orientedWidth = height;
      orientedHeight = width;
    }
    else
    {
      Debug.WriteLine("\tSetting orientation to landscape left");
      orientation = RFServerWrapper.RFServerWrapperDeviceOrientation.RFServerWrapperDeviceOrientationLandscapeLeft;
    }
    // A newly registered client keeps its default name and device type. Those two values are
    // refreshed only for a client that was already in the list.
    RFServerWrapper.RFWinClientConnection clientWithIndex = target.GetClientWithIndex(clientIndex);
    if (clientWithIndex == null)
    {
      clientWithIndex = new RFServerWrapper.RFWinClientConnection(server, clientIndex);
      target.clients.Add(clientWithIndex);
      target.UpdateDTRemote();
    }
    else
    {
      if (name != null && NativeMethods.SQStringGetLength(name) > 0UL)
      {
        // The capacity in wide chars is twice the native length, capped at 2048, and the buffer
        // holds that many chars at 2 bytes each. For example, length 10 gives 20 chars in 40
        // bytes, while length 5000 caps at 2048 chars in 4096 bytes. The buffer is freed once the
        // managed copy exists.
        int nameCapacity = (int)Math.Min(NativeMethods.SQStringGetLength(name) * 2UL, 2048UL);
        char* chPtr = (char*)NativeMethods.malloc((uint)(nameCapacity * 2));
        NativeMethods.SQStringToWChar(name, chPtr, nameCapacity);
        clientWithIndex.Name = new string(chPtr);
        NativeMethods.free(chPtr);
      }
      clientWithIndex.DeviceType = (RFServerWrapper.RFWinClientDeviceType)NativeMethods.RFServerGetDeviceType(server, clientIndex);
    }
    clientWithIndex.InitialWidth = width;
    clientWithIndex.InitialHeight = height;
    clientWithIndex.Width = orientedWidth;
    clientWithIndex.Height = orientedHeight;
    clientWithIndex.Rotation = rotation;
    clientWithIndex.InitialOrientation = 0;
    clientWithIndex.Orientation = (int)orientation;
    // With no forced orientation, the renderer is sized from the unrotated initial dimensions plus
    // the rotation. Otherwise the forced orientation is applied to the existing renderer instead.
    // On the classic path, the new renderer's window handle is kept in VideoHwnd.
    if (clientWithIndex.ForcedOrientation == (int)RFServerWrapper.RFServerWrapperDeviceOrientation.RFServerWrapperDeviceOrientationUnknown)
    {
      if (target.useClassicRenderer)
      {
        HWND__* hwnd = NativeMethods.RFD3D9RendererGetHwnd(RFD3DRenderManagerCreateVideoRenderer(target.classicRenderManager, clientWithIndex.InitialWidth, clientWithIndex.InitialHeight, clientWithIndex.Rotation, clientWithIndex.Index));
        clientWithIndex.VideoHwnd = hwnd;
      }
      else
        RFDX11RenderManagerVideoSetDimensions(target.renderManager, clientWithIndex.Index, (uint)clientWithIndex.InitialWidth, (uint)clientWithIndex.InitialHeight, 0U, 0U, (uint)clientWithIndex.Rotation);
    }
    else
    {
      Logger.D("MANAGED", "Applying forced orientation to existing renderer");
      target.SetClientForcedOrientation(clientWithIndex, (RFServerWrapper.RFServerWrapperDeviceOrientation)clientWithIndex.ForcedOrientation, RFServerWrapper.RFServerWrapperCurrentlyStreaming.RFServerWrapperCurrentlyStreamingVideo);
    }
    // Listeners are told about the frame before IsVideoSetup is set and before video becomes the
    // current stream. The stream change is announced only when it differs from the previous value.
    nativeCallback.RFServerWrapperVideoDidSetClientFrame(clientWithIndex);
    clientWithIndex.IsVideoSetup = true;
    RFServerWrapper.RFWinClientConnection clientConnection = target.GetClientWithIndex(clientIndex);
    if (clientConnection == null || clientConnection.CurrentlyStreaming == RFServerWrapper.RFWinClientStreaming.RFWinClientStreamingVideo)
      return;
    clientConnection.CurrentlyStreaming = RFServerWrapper.RFWinClientStreaming.RFWinClientStreamingVideo;
    target.GetNativeCallback().RFServerWrapperClientDidChangeStreamingState(clientIndex, RFServerWrapper.RFWinClientStreaming.RFWinClientStreamingVideo);
  }

  /// <summary>
  /// As in the mirroring handler, the first frame for a known client notifies once. Unlike that
  /// handler, the buffer is passed to the renderer even when the index is not registered.
  /// </summary>
  internal static unsafe void OnVideoHasPixelBuffer(_RFServer* server, _SQPixelBuffer* pixelBuffer, int clientIndex, void* context) {
    IntPtr intPtr = new IntPtr(context);
    RFServerWrapper.RFServerWrapper target = (RFServerWrapper.RFServerWrapper)GCHandle.FromIntPtr(intPtr).Target;
    if (target.enableDecodedFrameLogging)
      Logger.V("MANAGED", "Has decoded video frame");
    RFServerWrapper.RFWinClientConnection clientWithIndex = target.GetClientWithIndex(clientIndex);
    if (clientWithIndex != null && !clientWithIndex.VideoHasPixelBuffer)
    {
      clientWithIndex.VideoHasPixelBuffer = true;
      target.GetNativeCallback().RFServerWrapperHasVideoPixelBuffer(clientIndex, true);
    }
    if (target.useClassicRenderer)
      RFD3DRenderManagerSetVideoPixelBuffer(target.classicRenderManager, pixelBuffer, clientIndex);
    else
      RFDX11RenderManagerSetVideoPixelBuffer(target.renderManager, clientIndex, pixelBuffer);
  }

  internal static unsafe void OnVideoHasJPEG(_RFServer* server, byte* data, ulong dataSize, int clientIndex, void* context) {
    Debug.WriteLine("RFServerVideoHasJPEGForClient");
  }

  internal static unsafe double OnVideoPlaybackDuration(_RFServer* server, int clientIndex, void* context) {
    Debug.WriteLine("RFServerVideoPlaybackDuration");
    return 0.0;
  }

  internal static unsafe void OnVideoPlaybackLoaded(_RFServer* server, double* duration, double* position, int clientIndex, void* context) {
    Debug.WriteLine("RFServerVideoPlaybackLoaded");
  }

  internal static unsafe double OnVideoPlaybackPosition(_RFServer* server, int clientIndex, void* context) {
    Debug.WriteLine("RFServerVideoPlaybackPosition");
    return 0.0;
  }

  internal static unsafe double OnVideoPlaybackRate(_RFServer* server, int clientIndex, void* context) {
    Debug.WriteLine("RFServerVideoPlaybackRate");
    return 0.0;
  }

  internal static unsafe void OnVideoPlaybackSetPosition(_RFServer* server, double position, int clientIndex, void* context) {
    Debug.WriteLine("RFServerVideoPlaybackSetPosition");
  }
}
