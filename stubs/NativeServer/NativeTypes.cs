// Stand-in for the native Reflector server library (the C++ receiver, renderer, capture devices,
// KV store, ads, Ditto cloud API and remote manager that RFServerWrapper was written against).
// The real library is not available; this file declares its opaque types and enums so that the
// wrapper compiles, and gives every opaque object a managed body behind its pointer.
using System;
using System.Runtime.InteropServices;

#region Opaque native objects

// Every native object is a block of unmanaged memory laid out as NativeObjectHeader: the first slot is
// free for the object's own first field (a capture object keeps its local connection there, which the
// wrapper reads), the second holds a GCHandle to the managed object that does the work.
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct NativeObjectHeader
{
    internal void* first;

    internal IntPtr handle;
}

public struct _RFServer { }
public struct _RFClient { }
public struct _SQString { }
public struct _SQArray { }
public struct _SQDictionary { }
public struct _SQPixelBuffer { }
public struct _SQPixelBufferTransform { }
public struct _SQHTTPRequestManager { }
public struct _RFD3DRenderManager { }
public struct _RFD3D9Renderer { }
public struct RFDX11RenderManager { }
public struct _RFWindowsCameraCapture { }
public struct _RFWindowsMicrophoneCapture { }
public struct _RFLocalCameraConnection { }
public struct _RFLocalAudioConnection { }
public struct _RFWinAudioInputController { }
public struct _DTReceiverAPI { }
public struct _SQInAppAdController { }
public struct _DTRemoteManager { }
public struct HWND__ { }
public struct DirectX11Renderer { }
public struct DirectX11RendererWrapper { }
public struct RFWinAudioInputNotificationClient { }
public struct RFCameraCaptureSourceReader { }
public struct IMMNotificationClient { }
public struct IMFSourceReaderCallback { }
public struct IMFMediaEvent { }
public struct IUnknown { }
public struct _GUID { }
public struct _tagpropertykey { }

internal struct ak { internal struct __clr_placement_new_t { } }
internal struct am { internal struct __clr_placement_new_t { } }
internal struct m { internal struct __clr_placement_new_t { } }
internal struct q { internal struct __clr_placement_new_t { } }
internal struct z { internal struct __clr_placement_new_t { } }

namespace std
{
    internal struct dx { }
    internal struct et { }
    internal struct mt { }
}

namespace google.protobuf
{
    internal struct UnknownFieldSet { }
}

namespace google.protobuf.@internal
{
    internal struct RepeatedPtrFieldBase { internal struct Rep { } }
    internal struct ms { internal struct Container { } }
}

namespace Gdiplus
{
    internal struct GpGraphics { }
    internal struct GpPath { }
    internal struct Graphics { }
    internal struct GraphicsPath { }
}

#endregion Opaque native objects

#region Native enums

internal enum _SQObjectType
{
    OT_STRING = 1,
    OT_ARRAY = 2,
    OT_DICTIONARY = 3,
    OT_PIXELBUFFER = 4,
    OT_OBJECT = 5,
}

internal enum _RFDeviceStartupVisibility
{
    RFDeviceStartupVisibilityConnectAndShow = 0,
    RFDeviceStartupVisibilityConnectAndHide = 1,
    RFDeviceStartupVisibilityPrompt = 2,
}

internal enum _RFDisplayPreference
{
    RFDisplayPreferenceAlwaysOnTop = 0,
    RFDisplayPreferenceDefaultIsFullscreen = 1,
    RFDisplayPreferenceShowClientName = 2,
    RFDisplayPreferenceDefaultScaling = 3,
    RFDisplayPreferenceShowFrame = 4,
    RFDisplayPreferenceUseDesktopForFullscreenBackground = 5,
    RFDisplayPreferenceLaunchAtLogin = 6,
}

internal enum _RFServerVideoPlaybackMode { }

internal enum _AirplayAudioMode
{
    AirplayAudioModeALAC = 0,
    AirplayAudioModeAAC = 1,
}

internal enum SQMacAddressFormat
{
    SQMacAddressFormatPlain = 0,
    SQMacAddressFormatColons = 1,
}

internal enum SQPixelBufferType
{
    kSQPixelBufferType_Unknown = 0,
    kSQPixelBufferType_32BGRA = 1,
    kSQPixelBufferType_32ARGB = 2,
    kSQPixelBufferType_32RGBA = 3,
    kSQPixelBufferType_24RGB = 4,
    kSQPixelBufferType_yuvs = 5,
    kSQPixelBufferType_NV12 = 6,
    kSQPixelBufferType_NV21 = 7,
    kSQPixelBufferType_I420 = 8,
    kSQPixelBufferType_YV12 = 9,
}

internal enum AVPixelFormat
{
    AV_PIX_FMT_NONE = -1,
    AV_PIX_FMT_YUV420P = 0,
    AV_PIX_FMT_YUYV422 = 1,
    AV_PIX_FMT_RGB24 = 2,
    AV_PIX_FMT_NV12 = 23,
    AV_PIX_FMT_NV21 = 24,
    AV_PIX_FMT_ARGB = 25,
    AV_PIX_FMT_RGBA = 26,
    AV_PIX_FMT_BGRA = 28,
}

internal enum DXGI_FORMAT
{
    DXGI_FORMAT_UNKNOWN = 0,
    DXGI_FORMAT_R8G8B8A8_UNORM = 28,
    DXGI_FORMAT_R8G8B8A8_UNORM_SRGB = 29,
    DXGI_FORMAT_B8G8R8A8_UNORM = 87,
    DXGI_FORMAT_B8G8R8X8_UNORM = 88,
    DXGI_FORMAT_B8G8R8A8_UNORM_SRGB = 91,
}

internal enum _D3DFORMAT
{
    D3DFMT_UNKNOWN = 0,
    D3DFMT_A8R8G8B8 = 21,
    D3DFMT_X8R8G8B8 = 22,
    D3DFMT_A8B8G8R8 = 32,
}

internal enum __MIDL___MIDL_itf_mmdeviceapi_0000_0000_0001 { }
internal enum __MIDL___MIDL_itf_mmdeviceapi_0000_0000_0002 { }

// The DT* enums are the Ditto core's own; the wrapper casts each 1:1 to its WinDT* counterpart.
internal enum DTAlertStatus { }
internal enum DTAlertMessageType { }
internal enum DTAlertCategory { }
internal enum DTAlertUrgency { }
internal enum DTAlertSeverity { }
internal enum DTAlertDisplayScreenState { }
internal enum DTReceiverLowProfileMode { }
internal enum DTReceiverOnscreenCodePosition { }
internal enum DTReceiverSignageConnectionInfoPosition { }
internal enum DTReceiverStatus { }
internal enum DTSignageContentType { }

#endregion Native enums
