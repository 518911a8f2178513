/*
 * Static callbacks that native server, renderer, receiver-API, remote-manager and capture code
 * call back into, plus a few small numeric and pointer helpers. Most callbacks turn their opaque
 * context pointer back into a GCHandle, take its Target as the RFServerWrapper, and pass their
 * arguments to the handler returned by GetNativeCallback. Native strings are converted with
 * StringFromSQString, and native enums are cast by number to their Win counterparts. Most
 * receiver-API callbacks drop the event while the wrapper reports IsClosing, whereas server and
 * remote-manager callbacks forward without that check. Some callbacks first change wrapper state,
 * such as the client list, startup visibility or renderer dimensions, and only then notify the
 * handler. Several video, server lifecycle and audio or capture notification methods only log or
 * return 0.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using RFServerWrapper;

internal unsafe partial class NativeMethods
{
    /// <summary>
    /// OnVideoPlaybackSetRate
    /// </summary>
    /// <param name="server"></param>
    /// <param name="rate"></param>
    /// <param name="clientIndex"></param>
    /// <param name="context"></param>
    internal unsafe static void OnVideoPlaybackSetRate(_RFServer* server, double rate, int clientIndex, void* context)
    {
        // Only a debug trace is written; the rate, client index, server and context arguments are
        // not read.
        Debug.WriteLine("RFServerVideoPlaybackSetRate");
    }

    /// <summary>
    /// OnVideoPlaybackSetVolume
    /// </summary>
    /// <param name="server"></param>
    /// <param name="volume"></param>
    /// <param name="clientIndex"></param>
    /// <param name="context"></param>
    internal unsafe static void OnVideoPlaybackSetVolume(_RFServer* server, double volume, int clientIndex, void* context)
    {
        // Same as the rate callback: a trace line and nothing else, so the requested volume is not
        // stored anywhere.
        Debug.WriteLine("RFServerVideoPlaybackSetVolume");
    }

    /// <summary>
    /// GetVideoPlaybackVolume
    /// </summary>
    /// <param name="server"></param>
    /// <param name="clientIndex"></param>
    /// <param name="context"></param>
    internal unsafe static double GetVideoPlaybackVolume(_RFServer* server, int clientIndex, void* context)
    {
        Debug.WriteLine("RFServerVideoPlaybackVolume");
        // Always answers 0 to the native caller, whatever client index is asked about; no stored
        // volume is consulted.
        return 0;
    }

    /// <summary>
    /// OnVideoPlaybackWantsToPlay
    /// </summary>
    /// <param name="server"></param>
    /// <param name="url"></param>
    /// <param name="initialPosition"></param>
    /// <param name="clientIndex"></param>
    /// <param name="context"></param>
    internal unsafe static void OnVideoPlaybackWantsToPlay(_RFServer* server, _SQString* url, double initialPosition, int clientIndex, void* context)
    {
        // Only traces; the URL is not converted to a managed string, and the initial position is
        // not passed on.
        Debug.WriteLine("RFServerVideoPlaybackWantsToPlay");
    }

    /// <summary>
    /// OnVideoPlaybackWantsToStop
    /// </summary>
    /// <param name="server"></param>
    /// <param name="clientIndex"></param>
    /// <param name="context"></param>
    internal unsafe static void OnVideoPlaybackWantsToStop(_RFServer* server, int clientIndex, void* context)
    {
        // Trace only; the client index that wants to stop is not used.
        Debug.WriteLine("RFServerVideoPlaybackWantsToStop");
    }

    /// <summary>
    /// OnVideoProgress
    /// </summary>
    /// <param name="server"></param>
    /// <param name="duration"></param>
    /// <param name="position"></param>
    /// <param name="audioLoaded"></param>
    /// <param name="videoLoaded"></param>
    /// <param name="clientIndex"></param>
    /// <param name="context"></param>
    internal unsafe static void OnVideoProgress(_RFServer* server, double duration, double position, double audioLoaded, double videoLoaded, int clientIndex, void* context)
    {
        // The native side hands back the context it was registered with, and here that pointer
        // must be the IntPtr form of a GCHandle that is still allocated when the callback runs.
        IntPtr intPtrContext = (System.IntPtr)context;
        // The explicit conversion works like GCHandle.FromIntPtr; it neither frees nor changes the
        // handle, so the same context stays usable for later callbacks.
        System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle)intPtrContext;

        // Target is cast straight to RFServerWrapper, so the handle must have been created for a
        // wrapper instance; any other target type throws InvalidCastException before the handler
        // is reached.
        RFServerWrapper.RFServerWrapper wrapper = (RFServerWrapper.RFServerWrapper)gch.Target;

        // The client index moves to the first argument of the handler call; duration, position and
        // the two loaded amounts are passed through unchanged, in their native order, without any
        // scaling.
        wrapper.GetNativeCallback().RFServerWrapperVideoProgress(clientIndex, duration, position, audioLoaded, videoLoaded);
    }
    /// <summary>
    /// OnServerWillStart
    /// </summary>
    /// <param name="server"></param>
    /// <param name="context"></param>
    internal unsafe static void OnServerWillStart(_RFServer* server, void* context)
    {
        // Lifecycle notice that only writes a trace; neither the server pointer nor the context is
        // unwrapped.
        Debug.WriteLine("RFServerWillStart");
    }
    /// <summary>
    /// OnServerWillStop
    /// </summary>
    /// <param name="server"></param>
    /// <param name="context"></param>
    internal unsafe static void OnServerWillStop(_RFServer* server, void* context)
    {
        // Like the start notice, a trace line only; nothing in the wrapper is told that the server
        // is stopping.
        Debug.WriteLine("RFServerWillStop");
    }

    /// <summary>
    /// OnBackBufferRefresh
    /// </summary>
    /// <param name="renderManager"></param>
    /// <param name="clientIndex"></param>
    /// <param name="isVideoBackBuffer"></param>
    /// <param name="context"></param>
    internal unsafe static void OnBackBufferRefresh(_RFD3DRenderManager* renderManager, int clientIndex, [MarshalAs(UnmanagedType.U1)] bool isVideoBackBuffer, void* context)
    {
        // The trace records both the client index and the buffer kind, which lets the two refresh
        // paths below be told apart in debug output.
        Debug.WriteLine("RFD3DRenderManagerRefreshBackBuffer " + clientIndex + " " + isVideoBackBuffer);

        IntPtr intPtrContext = (System.IntPtr)context;
        System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle)intPtrContext;

        RFServerWrapper.RFServerWrapper wrapper = (RFServerWrapper.RFServerWrapper)gch.Target;
        // The handler is fetched once and then reused by whichever of the two branches runs.
        RFServerWrapper.IRFServerWrapperCallback callback = wrapper.GetNativeCallback();

        // isVideoBackBuffer arrives as a one-byte native bool because of MarshalAs U1; true goes
        // to the video back-buffer handler and false to the mirroring one, so each refresh reaches
        // exactly one of the two.
        if (isVideoBackBuffer == true)
        {
            callback.RFServerWrapperRefreshVideoBackBuffer(clientIndex);
        }
        else
        {
            callback.RFServerWrapperRefreshMirroringBackBuffer(clientIndex);
        }
    }

    /// <summary>
    /// OnRendererHasRendered
    /// </summary>
    /// <param name="renderManager"></param>
    /// <param name="clientIndex"></param>
    /// <param name="context"></param>
    internal unsafe static void OnRendererHasRendered(_RFD3DRenderManager* renderManager, int clientIndex, void* context)
    {
        IntPtr intPtrContext = (System.IntPtr)context;
        System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle)intPtrContext;

        RFServerWrapper.RFServerWrapper wrapper = (RFServerWrapper.RFServerWrapper)gch.Target;

        // Forwards with no trace line and no IsClosing check; only the client index is passed on,
        // and the render manager pointer is not used.
        wrapper.GetNativeCallback().RFServerWrapperRendererHasRendered(clientIndex);
    }
    /// <summary>
    /// OnAlertsEnabledChanged
    /// </summary>
    /// <param name="controller"></param>
    /// <param name="areAlertsEnabled"></param>
    /// <param name="context"></param>
    internal unsafe static void OnAlertsEnabledChanged(_DTReceiverAPI* controller, [MarshalAs(UnmanagedType.U1)] bool areAlertsEnabled, void* context)
    {
        // Trace line for the receiver-API alerts flag; it is written even when the event is
        // dropped below.
        Debug.WriteLine("DTReceiverAPIAlertsEnabledChanged");

        IntPtr intPtrContext = (System.IntPtr)context;
        System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle)intPtrContext;

        // The wrapper is resolved before the IsClosing test, so the GCHandle must still be
        // allocated even while the wrapper is shutting down.
        RFServerWrapper.RFServerWrapper wrapper = (RFServerWrapper.RFServerWrapper)gch.Target;
        
        // While the wrapper reports IsClosing the event is dropped, not queued, so a change that
        // arrives during shutdown never reaches the handler.
        if (wrapper.IsClosing == false)
        {
            RFServerWrapper.IRFServerWrapperCallback callback = wrapper.GetNativeCallback();

            // The flag, marshalled as a one-byte bool, is forwarded as-is.
            callback.RFServerWrapperDittoAlertsEnabledChanged(areAlertsEnabled);
        }
    }

    /// <summary>
    /// OnAlertStarted
    /// </summary>
    internal unsafe static void OnAlertStarted(_DTReceiverAPI* controller, _SQString* id, _SQString* language, _SQString* identifier, DTAlertStatus status, DTAlertMessageType messageType, _SQString* scope, _SQString* note, _SQString* @event, _SQString* title, _SQString* responseType, _SQString* affectedArea, DTAlertCategory category, DTAlertUrgency urgency, DTAlertSeverity severity, _SQString* description, _SQString* instruction, _SQString* updatedAtString, _SQString* expirationTimeString, void* context)
    {
        Debug.WriteLine("DTReceiverAPIAlertStarted");

        IntPtr intPtrContext = (System.IntPtr)context;
        System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle)intPtrContext;

        RFServerWrapper.RFServerWrapper wrapper = (RFServerWrapper.RFServerWrapper)gch.Target;

        // Same shutdown guard as the other receiver-API callbacks: no string conversion happens
        // when the wrapper is closing.
        if (wrapper.IsClosing == false)
        {
            RFServerWrapper.IRFServerWrapperCallback callback = wrapper.GetNativeCallback();

            // Each native string goes through StringFromSQString and each alert enum is cast by
            // number to its Win counterpart, so every DT and Win enum pair must keep the same
            // numeric values. The argument order matches the native callback, minus the controller
            // and context.
            callback.RFServerWrapperDittoAlertStarted(StringFromSQString(id), StringFromSQString(language), StringFromSQString(identifier), (WinDTAlertStatus)status, (WinDTAlertMessageType)messageType, StringFromSQString(scope), StringFromSQString(note), StringFromSQString(@event), StringFromSQString(title), StringFromSQString(responseType), StringFromSQString(affectedArea), (WinDTAlertCategory)category, (WinDTAlertUrgency)urgency, (WinDTAlertSeverity)severity, StringFromSQString(description), StringFromSQString(instruction), StringFromSQString(updatedAtString), StringFromSQString(expirationTimeString));
        }
    }

    /// <summary>
    /// OnAlertStopped
    /// </summary>
    internal unsafe static void OnAlertStopped(_DTReceiverAPI* controller, void* context)
    {
        Debug.WriteLine("DTReceiverAPIAlertStopped");

        IntPtr intPtrContext = (System.IntPtr)context;
        System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle)intPtrContext;

        RFServerWrapper.RFServerWrapper wrapper = (RFServerWrapper.RFServerWrapper)gch.Target;

        if (wrapper.IsClosing == false)
        {
            RFServerWrapper.IRFServerWrapperCallback callback = wrapper.GetNativeCallback();

            // No payload is sent: the handler is only told that the alert stopped, not which one.
            callback.RFServerWrapperDittoAlertStopped();
        }
    }

    /// <summary>
    /// OnApiDeviceIdChanged
    /// </summary>
    /// <param name="controller"></param>
    /// <param name="apiDeviceID"></param>
    /// <param name="context"></param>
    internal unsafe static void OnApiDeviceIdChanged(_DTReceiverAPI* controller, _SQString* apiDeviceID, void* context)
    {
        Debug.WriteLine("DTReceiverAPIAPIDeviceIDChanged");

        IntPtr intPtrContext = (System.IntPtr)context;
        System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle)intPtrContext;

        RFServerWrapper.RFServerWrapper wrapper = (RFServerWrapper.RFServerWrapper)gch.Target;

        if (wrapper.IsClosing == false)
        {
            RFServerWrapper.IRFServerWrapperCallback callback = wrapper.GetNativeCallback();

            // The new device id is converted to a managed string and passed straight through; this
            // method does not store it.
            callback.RFServerWrapperDittoAPIDeviceIDChanged(StringFromSQString(apiDeviceID));
        }
    }

    /// <summary>
    /// OnApiTokenPrivateChanged
    /// </summary>
    /// <param name="controller"></param>
    /// <param name="apiTokenPrivate"></param>
    /// <param name="context"></param>
    internal unsafe static void OnApiTokenPrivateChanged(_DTReceiverAPI* controller, _SQString* apiTokenPrivate, void* context)
    {
        Debug.WriteLine("DTReceiverAPIAPITokenPrivateChanged");

        IntPtr intPtrContext = (System.IntPtr)context;
        System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle)intPtrContext;

        RFServerWrapper.RFServerWrapper wrapper = (RFServerWrapper.RFServerWrapper)gch.Target;

        if (wrapper.IsClosing == false)
        {
            RFServerWrapper.IRFServerWrapperCallback callback = wrapper.GetNativeCallback();

            // The private token string is converted and handed to the handler; nothing here keeps
            // a copy.
            callback.RFServerWrapperDittoAPITokenPrivateChanged(StringFromSQString(apiTokenPrivate));
        }
    }

    /// <summary>
    /// OnApiTokenPublicChanged
    /// </summary>
    /// <param name="controller"></param>
    /// <param name="apiTokenPublic"></param>
    /// <param name="context"></param>
    internal unsafe static void OnApiTokenPublicChanged(_DTReceiverAPI* controller, _SQString* apiTokenPublic, void* context)
    {
        Debug.WriteLine("DTReceiverAPIAPITokenPublicChanged");

        IntPtr intPtrContext = (System.IntPtr)context;
        System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle)intPtrContext;

        RFServerWrapper.RFServerWrapper wrapper = (RFServerWrapper.RFServerWrapper)gch.Target;

        if (wrapper.IsClosing == false)
        {
            RFServerWrapper.IRFServerWrapperCallback callback = wrapper.GetNativeCallback();

            // Same pattern as the private token: converted, forwarded, not stored here.
            callback.RFServerWrapperDittoAPITokenPublicChanged(StringFromSQString(apiTokenPublic));
        }
    }

    /// <summary>
    /// OnMirroringEnabledChanged
    /// </summary>
    /// <param name="controller"></param>
    /// <param name="isMirroringEnabled"></param>
    /// <param name="context"></param>
    internal unsafe static void OnMirroringEnabledChanged(_DTReceiverAPI* controller, [MarshalAs(UnmanagedType.U1)] bool isMirroringEnabled, void* context)
    {
        Debug.WriteLine("DTReceiverAPIMirroringEnabledChanged");

        IntPtr intPtrContext = (System.IntPtr)context;
        System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle)intPtrContext;

        RFServerWrapper.RFServerWrapper wrapper = (RFServerWrapper.RFServerWrapper)gch.Target;

        if (wrapper.IsClosing == false)
        {
            RFServerWrapper.IRFServerWrapperCallback callback = wrapper.GetNativeCallback();

            // The mirroring flag arrives as a one-byte bool and is forwarded unchanged.
            callback.RFServerWrapperDittoMirroringEnabledChanged(isMirroringEnabled);
        }
    }

    /// <summary>
    /// OnOnscreenCodePositionChanged
    /// </summary>
    /// <param name="controller"></param>
    /// <param name="position"></param>
    /// <param name="context"></param>
    internal unsafe static void OnOnscreenCodePositionChanged(_DTReceiverAPI* controller, DTReceiverOnscreenCodePosition position, void* context)
    {
        Debug.WriteLine("DTReceiverAPIOnscreenCodePositionChanged");

        IntPtr intPtrContext = (System.IntPtr)context;
        System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle)intPtrContext;

        RFServerWrapper.RFServerWrapper wrapper = (RFServerWrapper.RFServerWrapper)gch.Target;

        if (wrapper.IsClosing == false)
        {
            RFServerWrapper.IRFServerWrapperCallback callback = wrapper.GetNativeCallback();

            // The position enum is cast by number to WinDTReceiverOnscreenCodePosition, so both
            // enums must list the same values under the same numbers.
            callback.RFServerWrapperDittoOnscreenCodePositionChanged((WinDTReceiverOnscreenCodePosition)position);
        }
    }

    /// <summary>
    /// OnPairingCodeChanged
    /// </summary>
    /// <param name="controller"></param>
    /// <param name="pairingCode"></param>
    /// <param name="context"></param>
    internal unsafe static void OnPairingCodeChanged(_DTReceiverAPI* controller, _SQString* pairingCode, void* context)
    {
        Debug.WriteLine("DTReceiverAPIPairingCodeChanged");

        IntPtr intPtrContext = (System.IntPtr)context;
        System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle)intPtrContext;

        RFServerWrapper.RFServerWrapper wrapper = (RFServerWrapper.RFServerWrapper)gch.Target;

        if (wrapper.IsClosing == false)
        {
            RFServerWrapper.IRFServerWrapperCallback callback = wrapper.GetNativeCallback();

            // The pairing code is converted with StringFromSQString before the handler call; it is
            // not parsed or checked here.
            callback.RFServerWrapperDittoPairingCodeChanged(StringFromSQString(pairingCode));
        }
    }
    /// <summary>
    /// OnLowProfileModeChanged
    /// </summary>
    /// <param name="controller"></param>
    /// <param name="mode"></param>
    /// <param name="context"></param>
    internal unsafe static void OnLowProfileModeChanged(_DTReceiverAPI* controller, DTReceiverLowProfileMode mode, void* context)
    {
        // Unlike most neighbours this callback writes no trace line, but it keeps the same
        // IsClosing guard.
        IntPtr intPtrContext = (System.IntPtr)context;
        System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle)intPtrContext;

        RFServerWrapper.RFServerWrapper wrapper = (RFServerWrapper.RFServerWrapper)gch.Target;

        if (wrapper.IsClosing == false)
        {
            RFServerWrapper.IRFServerWrapperCallback callback = wrapper.GetNativeCallback();

            // The low-profile mode is cast by number to WinDTReceiverLowProfileMode and delivered
            // through the handler method for the mini room code window setting.
            callback.RFServerWrapperDittoSettingsMiniRoomCodeWindowEnabledChanged((WinDTReceiverLowProfileMode)mode);
        }
    }


    /// <summary>
    /// OnShowConnectionInfoChanged
    /// </summary>
    /// <param name="controller"></param>
    /// <param name="showConnectionInfo"></param>
    /// <param name="connectionInfoPosition"></param>
    /// <param name="context"></param>
    internal unsafe static void OnShowConnectionInfoChanged(_DTReceiverAPI* controller, [MarshalAs(UnmanagedType.U1)] bool showConnectionInfo, DTReceiverSignageConnectionInfoPosition connectionInfoPosition, void* context)
    {
        Debug.WriteLine("DTReceiverAPIShowConnectionInfoChanged");

        IntPtr intPtrContext = (System.IntPtr)context;
        System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle)intPtrContext;

        RFServerWrapper.RFServerWrapper wrapper = (RFServerWrapper.RFServerWrapper)gch.Target;

        if (wrapper.IsClosing == false)
        {
            RFServerWrapper.IRFServerWrapperCallback callback = wrapper.GetNativeCallback();

            // The visibility flag and the position travel together in one handler call; the
            // position enum is cast by number to WinDTReceiverConnectionInfoPosition.
            callback.RFServerWrapperDittoShowConnectionInfoChanged(showConnectionInfo, (WinDTReceiverConnectionInfoPosition)connectionInfoPosition);
        }
    }

    /// <summary>
    /// OnSignageDownloadProgress
    /// </summary>
    /// <param name="controller"></param>
    /// <param name="percent"></param>
    /// <param name="context"></param>
    internal unsafe static void OnSignageDownloadProgress(_DTReceiverAPI* controller, float percent, void* context)
    {
        // Unlike most receiver-API callbacks here, this one has no IsClosing check, so progress
        // reaches the handler even while the wrapper is closing.
        IntPtr intPtrContext = (System.IntPtr)context;
        System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle)intPtrContext;

        RFServerWrapper.RFServerWrapper wrapper = (RFServerWrapper.RFServerWrapper)gch.Target;

        RFServerWrapper.IRFServerWrapperCallback callback = wrapper.GetNativeCallback();

        // percent is a float forwarded without scaling or clamping.
        callback.RFServerWrapperDittoSignageDownloadProgress(percent);
    }

    /// <summary>
    /// OnCertificatesUpdated
    /// </summary>
    /// <param name="controller"></param>
    /// <param name="certificate"></param>
    /// <param name="certificateEtag"></param>
    /// <param name="key"></param>
    /// <param name="keyEtag"></param>
    /// <param name="context"></param>
    internal unsafe static void OnCertificatesUpdated(_DTReceiverAPI* controller, _SQString* certificate, _SQString* certificateEtag, _SQString* key, _SQString* keyEtag, void* context)
    {
        // No IsClosing check and no handler call: the update goes straight to the native server.
        IntPtr intPtrContext = (System.IntPtr)context;
        System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle)intPtrContext;

        RFServerWrapper.RFServerWrapper wrapper = (RFServerWrapper.RFServerWrapper)gch.Target;

        // Only the certificate and key are passed to RFServerSetWebSocketCertificates, still as
        // native SQString pointers, without conversion to managed strings.
        RFServerSetWebSocketCertificates(wrapper.server, certificate, key);
    }
    /// <summary>
    /// OnDisplayAd
    /// </summary>
    /// <param name="controller"></param>
    /// <param name="imageURL"></param>
    /// <param name="imageHeight"></param>
    /// <param name="imageWidth"></param>
    /// <param name="actionURL"></param>
    /// <param name="title"></param>
    /// <param name="context"></param>
    internal unsafe static void OnDisplayAd(_SQInAppAdController* controller, _SQString* imageURL, int imageHeight, int imageWidth, _SQString* actionURL, _SQString* title, void* context)
    {
        IntPtr intPtrContext = (System.IntPtr)context;
        System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle)intPtrContext;

        RFServerWrapper.RFServerWrapper wrapper = (RFServerWrapper.RFServerWrapper)gch.Target;

        RFServerWrapper.IRFServerWrapperCallback callback = wrapper.GetNativeCallback();
        // The handler takes width before height, so the two are passed in the reverse of the
        // native parameter order; the image URL, action URL and title are converted to managed
        // strings first.
        callback.RFServerWrapperDisplayAd(StringFromSQString(imageURL), imageWidth, imageHeight, StringFromSQString(actionURL), StringFromSQString(title));
    }

    /// <summary>
    /// OnHideOnScreenCodeFromManager
    /// </summary>
    internal unsafe static void OnHideOnScreenCodeFromManager(_DTRemoteManager* manager, void* context)
    {
        // Remote-manager request to hide the code; it forwards a hide call with no arguments and
        // leaves startup visibility untouched.
        IntPtr intPtrContext = (System.IntPtr)context;
        System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle)intPtrContext;

        RFServerWrapper.RFServerWrapper wrapper = (RFServerWrapper.RFServerWrapper)gch.Target;

        RFServerWrapper.IRFServerWrapperCallback callback = wrapper.GetNativeCallback();

        callback.RFServerWrapperHideOnScreenCode();
    }

    /// <summary>
    /// OnHideCodeAndResetVisibility
    /// </summary>
    /// <param name="context"></param>
    internal unsafe static void OnHideCodeAndResetVisibility(_DTRemoteManager* manager, void* context)
    {
        IntPtr intPtrContext = (System.IntPtr)context;
        System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle)intPtrContext;

        RFServerWrapper.RFServerWrapper wrapper = (RFServerWrapper.RFServerWrapper)gch.Target;

        RFServerWrapper.IRFServerWrapperCallback callback = wrapper.GetNativeCallback();

        // Hiding comes first, then the server-wide startup visibility mode is set to
        // ConnectAndShow; the other two hide callbacks in this file hide without this reset.
        callback.RFServerWrapperHideOnScreenCode();
        RFServerSetDeviceStartupVisibilityMode(wrapper.server, _RFDeviceStartupVisibility.RFDeviceStartupVisibilityConnectAndShow);
    }

    /// <summary>
    /// OnHideOnScreenCode
    /// </summary>
    /// <param name="context"></param>
    internal unsafe static void OnHideOnScreenCode(_DTRemoteManager* manager, void* context)
    {
        IntPtr intPtrContext = (System.IntPtr)context;
        System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle)intPtrContext;

        RFServerWrapper.RFServerWrapper wrapper = (RFServerWrapper.RFServerWrapper)gch.Target;

        RFServerWrapper.IRFServerWrapperCallback callback = wrapper.GetNativeCallback();

        // Same handler call as OnHideOnScreenCodeFromManager, with no state change in the wrapper
        // or server.
        callback.RFServerWrapperHideOnScreenCode();
    }

    /// <summary>
    /// OnShowOnScreenCode
    /// </summary>
    internal unsafe static void OnShowOnScreenCode(_DTRemoteManager* manager, _SQString* pin, void* context)
    {
        IntPtr intPtrContext = (System.IntPtr)context;
        System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle)intPtrContext;

        RFServerWrapper.RFServerWrapper wrapper = (RFServerWrapper.RFServerWrapper)gch.Target;

        RFServerWrapper.IRFServerWrapperCallback callback = wrapper.GetNativeCallback();

        // The string is built straight from the native character pointer returned by
        // SQStringCString rather than through StringFromSQString, so it reads up to the first null
        // terminator.
        String onScreenCode = new string(SQStringCString(pin));

        // The second argument is always true on this path.
        callback.RFServerWrapperShowOnScreenCode(onScreenCode, true);
    }

    /// <summary>
    /// OnRemoveAllConnectionsForClient
    /// </summary>
    /// <param name="manager"></param>
    /// <param name="clientIdx"></param>
    /// <param name="context"></param>
    internal unsafe static void OnRemoveAllConnectionsForClient(_DTRemoteManager* manager, int clientIdx, void* context)
    {
        IntPtr intPtrContext = (System.IntPtr)context;
        System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle)intPtrContext;

        RFServerWrapper.RFServerWrapper wrapper = (RFServerWrapper.RFServerWrapper)gch.Target;

        // Delegates straight to the wrapper without any handler call; the client index is passed
        // unchanged.
        wrapper.RemoveAllConnectionsForClient(clientIdx);
    }

    /// <summary>
    /// OnApproveConnection
    /// </summary>
    /// <param name="manager"></param>
    /// <param name="clientIdx"></param>
    /// <param name="approve"></param>
    /// <param name="context"></param>
    internal unsafe static void OnApproveConnection(_DTRemoteManager* manager, int clientIdx, [MarshalAs(UnmanagedType.U1)] bool approve, void* context)
    {
        IntPtr intPtrContext = (System.IntPtr)context;
        System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle)intPtrContext;

        RFServerWrapper.RFServerWrapper wrapper = (RFServerWrapper.RFServerWrapper)gch.Target;
        RFServerWrapper.IRFServerWrapperCallback callback = wrapper.GetNativeCallback();

        // approve arrives as a one-byte native bool. On approval the client's visibility is set,
        // the remote view refreshed, and then the managed connection record updated and reported;
        // on denial the client is set back to the prompt state and no handler is told.
        if (approve == true)
        {
            wrapper.SetDeviceStartupVisibility(clientIdx, RFServerWrapperDeviceStartupVisibility.RFServerWrapperDeviceStartupVisibilityConnectAndShow); // Approve
            // UpdateDTRemote runs before the connection lookup, so it runs even when the client
            // index has no managed connection.
            wrapper.UpdateDTRemote();

            RFWinClientConnection connection = wrapper.GetClientWithIndex(clientIdx);

            // A missing connection keeps the visibility change already made through the wrapper
            // but skips the managed record update and the handler call.
            if (connection != null)
            {
                // The enum is stored by its int value, matching how the other callbacks in this
                // file write ClientDeviceStartupVisibility.
                connection.ClientDeviceStartupVisibility = (int)RFServerWrapperDeviceStartupVisibility.RFServerWrapperDeviceStartupVisibilityConnectAndShow;
                connection.IsVisible = true;

                callback.RFServerWrapperDittoRemoteUpdateVisibility(connection);
            }
        }
        else
        {
            wrapper.SetDeviceStartupVisibility(clientIdx, RFServerWrapper.RFServerWrapperDeviceStartupVisibility.RFServerWrapperDeviceStartupVisibilityPrompt); // Deny
        }
    }

    /// <summary>
    /// OnApproveDenyModeChanged
    /// </summary>
    /// <param name="manager"></param>
    /// <param name="context"></param>
    internal unsafe static void OnApproveDenyModeChanged(_DTRemoteManager* manager, void* context)
    {
        IntPtr intPtrContext = (System.IntPtr)context;
        System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle)intPtrContext;

        RFServerWrapper.RFServerWrapper wrapper = (RFServerWrapper.RFServerWrapper)gch.Target;

        // The remote manager's flag is read back when the event fires rather than passed in:
        // enabled puts the whole server in Prompt mode, disabled in ConnectAndShow. The mode is
        // server-wide, not per client.
        if (DTRemoteManagerGetEnableApproveDenyConnections(manager) == true)
        {
            RFServerSetDeviceStartupVisibilityMode(wrapper.server, _RFDeviceStartupVisibility.RFDeviceStartupVisibilityPrompt);
        }
        else
        {
            RFServerSetDeviceStartupVisibilityMode(wrapper.server, _RFDeviceStartupVisibility.RFDeviceStartupVisibilityConnectAndShow);
        }
    }

    /// <summary>
    /// The native helper returns an int; any nonzero value counts as equal, and the bool result
    /// goes back to native code as one byte.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal unsafe static bool IsEqualGuid(_GUID* guidOne, _GUID* guidOther)
    {
        return IsEqualGUID(guidOne, guidOther) != 0;
    }

    /// <summary>
    /// Returns 0, the success HRESULT, without reading the flow, role or device id, so
    /// default-device changes are acknowledged and nothing else happens.
    /// </summary>
    internal unsafe static int OnDefaultDeviceChanged(RFWinAudioInputNotificationClient* c, __MIDL___MIDL_itf_mmdeviceapi_0000_0000_0001 flow, __MIDL___MIDL_itf_mmdeviceapi_0000_0000_0002 role, char* pwstrDeviceId)
    {
        return 0;
    }

    /// <summary>
    /// Also returns success without reading the device id or the property key.
    /// </summary>
    internal unsafe static int OnPropertyValueChanged(RFWinAudioInputNotificationClient* c, char* pwstrDeviceId, _tagpropertykey key)
    {
        return 0;
    }

    /// <summary>
    /// Identity conversion: the pointer is returned unchanged, and only its static type differs for
    /// the caller.
    /// </summary>
    internal unsafe static IMMNotificationClient* ToNotificationClient(IMMNotificationClient* c)
    {
        return c;
    }

    /// <summary>
    /// Same identity pattern for IUnknown; no reference count is touched here.
    /// </summary>
    internal unsafe static IUnknown* ToUnknown(IUnknown* c)
    {
        return c;
    }

    /// <summary>
    /// RFWinAudioInputPopulateTheDevices
    /// </summary>
    internal unsafe static void RFWinAudioInputPopulateTheDevices()
    {
        // The controller is created lazily and only once: while _globalAudioDeviceController is
        // non-null, repeated calls do nothing and the existing controller is kept.
        if (_globalAudioDeviceController == null)
        {
            RFWinAudioInputControllerCreate();
        }
    }

    internal static int HRESULT_FROM_WIN32(uint x)
    {
        // Follows the Win32 HRESULT_FROM_WIN32 rule: values that are zero or negative when read as
        // int pass through unchanged, so an already converted HRESULT is not converted twice.
        // Otherwise the low 16 bits are kept, facility 7 is placed from bit 16, and the top bit is
        // set. Example: 5 gives 0x80070005, which is -2147024891 as int.
        return unchecked((int)((int)x <= 0 ? x : ((x & 0x0000FFFF) | (7 /*FACILITY_WIN32*/ << 16) | 0x80000000)));
    }

    internal static uint HI32(UInt64 unPacked)
    {
        // Shifting right by 32 keeps the upper half; for example 0x0000000100000002 gives 1 here.
        return (UInt32)(unPacked >> 32);
    }

    internal static uint LO32(UInt64 unPacked)
    {
        // The cast to UInt32 drops the upper half, so the same example 0x0000000100000002 gives 2.
        return (UInt32)(unPacked);
    }
    /// <summary>
    /// Both pointers must point at writable UInt32 storage; the high half goes to punHigh and the
    /// low half to punLow, the same split as HI32 and LO32.
    /// </summary>
    internal unsafe static void Unpack2UINT32AsUINT64(UInt64 unPacked, UInt32* punHigh, UInt32* punLow)
    {
        *punHigh = (UInt32)(unPacked >> 32);
        *punLow = (UInt32)(unPacked);
    }

    /// <summary>
    /// Returns success without reading the stream index or the media event.
    /// </summary>
    internal unsafe static int OnCaptureEvent(RFCameraCaptureSourceReader* c, uint A_0, IMFMediaEvent* A_1)
    {
        return 0;
    }

    /// <summary>
    /// Flush notice acknowledged with 0; the stream index is not read.
    /// </summary>
    internal unsafe static int OnCaptureFlush(RFCameraCaptureSourceReader* c, uint A_0)
    {
        return 0;
    }

    /// <summary>
    /// Identity conversion to the source-reader callback interface type; the pointer is not
    /// changed.
    /// </summary>
    internal unsafe static IMFSourceReaderCallback* ToSourceReaderCallback(IMFSourceReaderCallback* c)
    {
        return c;
    }

    /// <summary>
    /// RFWindowsCameraCaptureGetLocalConnection
    /// </summary>
    /// <param name="self"></param>
    /// <returns></returns>
    internal unsafe static _RFLocalCameraConnection* RFWindowsCameraCaptureGetLocalConnection(_RFWindowsCameraCapture* self)
    {
        // Reads the first pointer-sized field of the capture object as the local connection
        // pointer, so the connection pointer must stay the first member of the native struct; the
        // microphone counterpart below relies on the same layout.
        return *(_RFLocalCameraConnection**)self;
    }

    internal unsafe static void StartLocalCameraConnection(_RFLocalCameraConnection* self, void* context)
    {
        // self is not used; the context given at registration must be the owning
        // _RFWindowsCameraCapture, which is what gets started.
        RFWindowsCameraCaptureStart((_RFWindowsCameraCapture*)context);
    }

    internal unsafe static void StopLocalCameraConnection(_RFLocalCameraConnection* self, void* context)
    {
        // Mirror of the start callback: the context, not self, names the capture object that is
        // stopped.
        RFWindowsCameraCaptureStop((_RFWindowsCameraCapture*)context);
    }

    /// <summary>
    /// Prepares a pixel buffer to be refilled with a given type, size and plane count. Existing
    /// planes are freed only when one of those four properties differs; when all match, plane
    /// memory is kept and only the setters run. Nothing is allocated here. Example: going from
    /// 1280x720 to 1920x1080 frees each non-null plane, then records 1920x1080.
    /// </summary>
    internal unsafe static void ResetPixelBuffer(_SQPixelBuffer* pixelBuffer, SQPixelBufferType pbType, uint width, uint height, uint numPlanes)
    {
        // We need to ensure pixel buffer matches the required size (free existing buffer if not)
        if (width != SQPixelBufferGetWidth(pixelBuffer) ||
            height != SQPixelBufferGetHeight(pixelBuffer) ||
            numPlanes != SQPixelBufferGetNumberOfPlanes(pixelBuffer) ||
            pbType != SQPixelBufferGetType(pixelBuffer))
        {
            // The loop reads the buffer's current plane count, before SetNumberOfPlanes below
            // changes it, so every old plane is visited whether the new count is smaller or
            // larger.
            for (int i = 0; (ulong)(i) < SQPixelBufferGetNumberOfPlanes(pixelBuffer); ++i)
            {
                void* plane = SQPixelBufferGetPlane(pixelBuffer, (uint)(i));
                // Null slots are skipped, and each freed slot is set back to null so no freed
                // pointer is left in the buffer.
                if (plane != null)
                {
                    free(plane);
                    SQPixelBufferSetPlane(pixelBuffer, null, (uint)(i));
                }
            }
        }

        // Set up the new data
        SQPixelBufferSetType(pixelBuffer, pbType);
        // Preserve-planes is cleared on every call, whether or not any planes were freed above.
        SQPixelBufferSetPreservePlanes(pixelBuffer, false);
        // Plane count, width and height are recorded last, after any old planes are gone.
        SQPixelBufferSetNumberOfPlanes(pixelBuffer, numPlanes);
        SQPixelBufferSetWidth(pixelBuffer, width);
        SQPixelBufferSetHeight(pixelBuffer, height);
    }

    /// <summary>
    /// RFWindowsMicrophoneCaptureDestroy
    /// </summary>
    /// <param name="self"></param>
    internal unsafe static void RFWindowsMicrophoneCaptureDestroy(_RFWindowsMicrophoneCapture* self)
    {
        // A null self is accepted and does nothing; otherwise the struct is released with free, so
        // it must come from the matching C allocator.
        if ((self) != null)
            free((self));
    }

    /// <summary>
    /// RFWindowsMicrophoneCaptureGetLocalConnection
    /// </summary>
    /// <param name="self"></param>
    /// <returns></returns>
    internal unsafe static _RFLocalAudioConnection* RFWindowsMicrophoneCaptureGetLocalConnection(_RFWindowsMicrophoneCapture* self)
    {
        // Same first-field layout rule as the camera version: the audio connection pointer is read
        // from the start of the capture struct.
        return *(_RFLocalAudioConnection**)self;
    }

    /// <summary>
    /// RFWindowsLocalAudioConnectionStart
    /// </summary>
    /// <param name="self"></param>
    /// <param name="context"></param>
    internal unsafe static void RFWindowsLocalAudioConnectionStart(_RFLocalAudioConnection* self, void* context)
    {
        // self is ignored; the context must be the _RFWindowsMicrophoneCapture to start.
        RFWindowsMicrophoneCaptureStart((_RFWindowsMicrophoneCapture*)context);
    }

    /// <summary>
    /// RFWindowsLocalAudioConnectionStop
    /// </summary>
    /// <param name="self"></param>
    /// <param name="context"></param>
    internal unsafe static void RFWindowsLocalAudioConnectionStop(_RFLocalAudioConnection* self, void* context)
    {
        // Stops the microphone capture named by the context, mirroring the start callback.
        RFWindowsMicrophoneCaptureStop((_RFWindowsMicrophoneCapture*)context);
    }

    /// <summary>
    /// Log2f
    /// </summary>
    /// <param name="n"></param>
    /// <returns></returns>
    internal static float Log2f(float n)
    {
        // log(n)/log(2) is log2.
        return (float)((double)logf(n) / (double)logf(2f));
    }

    /// <summary>
    /// MagnitudeSquared
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <returns></returns>
    internal static float MagnitudeSquared(float x, float y)
    {
        // Computed in double and narrowed once to float; for example x = 3 and y = 4 give 25. No
        // square root is taken.
        return (float)((double)y * (double)y + (double)x * (double)x);
    }

    /// <summary>
    /// Amplitude
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <param name="len"></param>
    /// <returns></returns>
    internal static float Amplitude(float x, float y, float len)
    {
        // The squared magnitude is first narrowed to float, then divided by len in double, so it
        // rounds like MagnitudeSquared before the division. Example: x = 3, y = 4, len = 5 gives
        // 25 / 5 = 5. A len of 0 yields infinity or NaN by floating-point rules, not an exception.
        return (float)((double)(float)((double)y * (double)y + (double)x * (double)x) / (double)len);
    }

    /// <summary>
    /// OnMirroringSetClientFrame
    /// </summary>
    /// <param name="server"></param>
    /// <param name="width"></param>
    /// <param name="height"></param>
    /// <param name="rotation"></param>
    /// <param name="name"></param>
    /// <param name="clientIndex"></param>
    /// <param name="context"></param>
    internal unsafe static void OnMirroringSetClientFrame(_RFServer* server, int width, int height, int rotation, _SQString* name, int clientIndex, void* context)
    {
        // The context is unwrapped as in the other callbacks; after that the wrapper's client list
        // and renderer fields are used directly.
        IntPtr intPtrContext = (System.IntPtr)context;
        System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle)intPtrContext;

        RFServerWrapper.RFServerWrapper wrapper = (RFServerWrapper.RFServerWrapper)gch.Target;

        // The first frame report for a client index creates the managed connection; later reports
        // update the existing one.
        RFServerWrapper.RFWinClientConnection connection = wrapper.GetClientWithIndex(clientIndex);
        if (connection == null)
        {
            // A new connection is added to wrapper.clients and the remote view refreshed before
            // any frame fields are set; this branch does not apply the native name.
            connection = new RFServerWrapper.RFWinClientConnection(server, clientIndex);
            wrapper.clients.Add(connection);
            wrapper.UpdateDTRemote();
        }
        else if (StringFromSQString(name) != null)
        {
            // The name is converted twice, once for the null test and once to store; a null result
            // leaves the previous name in place.
            connection.Name = StringFromSQString(name);
        }

        // Rotations of -90, 90 and 270 count as portrait; any other value, including 0, 180 and
        // -270, is treated as landscape.
        bool isPortrait = rotation == -90 || rotation == 90 || rotation == 270;
        connection.InitialWidth = width;
        connection.InitialHeight = height;
        // Width and height are swapped for portrait, while InitialWidth and InitialHeight keep the
        // raw values. Example: 1920 x 1080 at rotation 90 stores Width 1080, Height 1920 and
        // Orientation PortraitBottom.
        connection.Width = isPortrait ? height : width;
        connection.Height = isPortrait ? width : height;
        connection.Rotation = rotation;
        connection.Orientation = (int)(isPortrait ? RFServerWrapperDeviceOrientation.RFServerWrapperDeviceOrientationPortraitBottom : RFServerWrapperDeviceOrientation.RFServerWrapperDeviceOrientationLandscapeLeft);
        // IsMirroringSetup is set on every frame report, whether or not the connection is new.
        connection.IsMirroringSetup = true;
        // With no forced orientation the render manager receives the raw width, height and
        // rotation, using classicRenderManager or renderManager according to useClassicRenderer.
        if (connection.ForcedOrientation == (int)RFServerWrapperDeviceOrientation.RFServerWrapperDeviceOrientationUnknown)
        {
            RFRenderManagerSetDimensions(wrapper.useClassicRenderer ? (void*)wrapper.classicRenderManager : wrapper.renderManager, clientIndex, false, width, height, rotation);
        }
        else
        {
            // In this branch RFRenderManagerSetDimensions is not called; the stored forced
            // orientation, cast back from its int, is applied with the mirroring stream kind.
            wrapper.SetClientForcedOrientation(connection, (RFServerWrapperDeviceOrientation)connection.ForcedOrientation, RFServerWrapperCurrentlyStreaming.RFServerWrapperCurrentlyStreamingMirroring);
        }
        // The handler is told only after all connection fields and renderer dimensions are set, so
        // it sees the final frame state.
        wrapper.GetNativeCallback().RFServerWrapperMirroringDidSetClientFrame(connection);

        // The && short-circuits: when video is already set up for this client,
        // SetClientCurrentlyStreaming is not called and the streaming state stays as it is. The
        // state-change handler runs only when that call returns true.
        if (connection.IsVideoSetup == false && wrapper.SetClientCurrentlyStreaming(clientIndex, RFServerWrapper.RFWinClientStreaming.RFWinClientStreamingMirroring))
        {
            wrapper.GetNativeCallback().RFServerWrapperClientDidChangeStreamingState(clientIndex, RFServerWrapper.RFWinClientStreaming.RFWinClientStreamingMirroring);
        }
    }

    /// <summary>
    /// OnClientNameChanged
    /// </summary>
    /// <param name="server"></param>
    /// <param name="clientIndex"></param>
    /// <param name="context"></param>
    internal unsafe static void OnClientNameChanged(_RFServer* server, int clientIndex, void* context)
    {
        IntPtr intPtrContext = (System.IntPtr)context;
        System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle)intPtrContext;

        RFServerWrapper.RFServerWrapper wrapper = (RFServerWrapper.RFServerWrapper)gch.Target;

        RFServerWrapper.RFWinClientConnection connection = wrapper.GetClientWithIndex(clientIndex);
        // The name is refreshed only for a client index the wrapper knows.
        if (connection != null)
        {
            connection.UpdateClientName();
        }

        // The handler is notified for every index, known or not, so it may receive an index with
        // no managed connection.
        wrapper.GetNativeCallback().RFServerWrapperClientNameChanged(clientIndex);
    }

    /// <summary>
    /// OnClientWantsVisibilityPermission
    /// </summary>
    /// <param name="server"></param>
    /// <param name="clientIndex"></param>
    /// <param name="context"></param>
    internal unsafe static void OnClientWantsVisibilityPermission(_RFServer* server, int clientIndex, void* context)
    {
        IntPtr intPtrContext = (System.IntPtr)context;
        System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle)intPtrContext;

        RFServerWrapper.RFServerWrapper wrapper = (RFServerWrapper.RFServerWrapper)gch.Target;

        RFServerWrapper.RFWinClientConnection connection = wrapper.GetClientWithIndex(clientIndex);
        // For an unknown client index nothing happens: the startup visibility is not read and no
        // handler is called.
        if (connection != null)
        {
            // The visibility is fetched from the native server for this client and stored before
            // the handler runs, so the handler can read it from the connection.
            connection.ClientDeviceStartupVisibility = (int)RFServerGetClientStartupVisibility(server, clientIndex);
            wrapper.GetNativeCallback().RFServerWrapperClientWantsVisibilityPermission(connection);
        }
    }

    /// <summary>
    /// OnAudioHasAlbumArtwork
    /// </summary>
    /// <param name="server"></param>
    /// <param name="clientIndex"></param>
    /// <param name="bytes"></param>
    /// <param name="length"></param>
    /// <param name="context"></param>
    internal unsafe static void OnAudioHasAlbumArtwork(_RFServer* server, int clientIndex, byte* bytes, ulong length, void* context)
    {
        IntPtr intPtrContext = (System.IntPtr)context;
        System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle)intPtrContext;

        RFServerWrapper.RFServerWrapper wrapper = (RFServerWrapper.RFServerWrapper)gch.Target;

        // The native bytes are copied into a new managed array of length bytes before the handler
        // runs, so the handler receives its own array rather than the native pointer; a length of
        // 0 gives an empty array.
        byte[] artwork = new byte[length];
        Marshal.Copy((IntPtr)bytes, artwork, 0, (int)length);
        wrapper.GetNativeCallback().RFServerWrapperAudioHasAlbumArtwork(clientIndex, artwork);
    }

    /// <summary>
    /// OnHasThumbnailPreview
    /// </summary>
    /// <param name="server"></param>
    /// <param name="clientIndex"></param>
    /// <param name="bytes"></param>
    /// <param name="length"></param>
    /// <param name="context"></param>
    internal unsafe static void OnHasThumbnailPreview(_RFServer* server, int clientIndex, byte* bytes, ulong length, void* context)
    {
        IntPtr intPtrContext = (System.IntPtr)context;
        System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle)intPtrContext;

        RFServerWrapper.RFServerWrapper wrapper = (RFServerWrapper.RFServerWrapper)gch.Target;

        // Same copy-then-forward pattern as the album artwork callback, for the thumbnail image
        // bytes.
        byte[] imageData = new byte[length];
        Marshal.Copy((IntPtr)bytes, imageData, 0, (int)length);
        wrapper.GetNativeCallback().RFServerWrapperHasThumbnailPreview(clientIndex, imageData);
    }

    /// <summary>
    /// OnHasVoiceRating
    /// </summary>
    /// <param name="server"></param>
    /// <param name="voiceRating"></param>
    /// <param name="context"></param>
    internal unsafe static void OnHasVoiceRating(_RFServer* server, int voiceRating, void* context)
    {
        IntPtr intPtrContext = (System.IntPtr)context;
        System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle)intPtrContext;

        RFServerWrapper.RFServerWrapper wrapper = (RFServerWrapper.RFServerWrapper)gch.Target;

        // The rating carries no client index and is forwarded as a plain int.
        wrapper.GetNativeCallback().RFServerWrapperHasVoiceRating(voiceRating);
    }

    /// <summary>
    /// OnShowQuickConnect
    /// </summary>
    /// <param name="server"></param>
    /// <param name="show"></param>
    /// <param name="context"></param>
    internal unsafe static void OnShowQuickConnect(_RFServer* server, [MarshalAs(UnmanagedType.U1)] bool show, void* context)
    {
        IntPtr intPtrContext = (System.IntPtr)context;
        System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle)intPtrContext;

        RFServerWrapper.RFServerWrapper wrapper = (RFServerWrapper.RFServerWrapper)gch.Target;

        // The one-byte bool chooses between two handler methods instead of being passed through.
        if (show == true)
        {
            wrapper.GetNativeCallback().RFServerWrapperShowQuickConnect();
        }
        else
        {
            wrapper.GetNativeCallback().RFServerWrapperHideQuickConnect();
        }
    }

    /// <summary>
    /// OnFullscreen
    /// </summary>
    /// <param name="server"></param>
    /// <param name="enable"></param>
    /// <param name="context"></param>
    internal unsafe static void OnFullscreen(_RFServer* server, [MarshalAs(UnmanagedType.U1)] bool enable, void* context)
    {
        IntPtr intPtrContext = (System.IntPtr)context;
        System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle)intPtrContext;

        RFServerWrapper.RFServerWrapper wrapper = (RFServerWrapper.RFServerWrapper)gch.Target;

        // Same split as the quick-connect callback: true enables and false disables fullscreen
        // through separate handler methods.
        if (enable == true)
        {
            wrapper.GetNativeCallback().RFServerWrapperEnableFullscreen();
        }
        else
        {
            wrapper.GetNativeCallback().RFServerWrapperDisableFullscreen();
        }
    }

    /// <summary>
    /// OnRecorderChangedState
    /// </summary>
    /// <param name="server"></param>
    /// <param name="previousState"></param>
    /// <param name="nextState"></param>
    /// <param name="context"></param>
    internal unsafe static void OnRecorderChangedState(_RFServer* server, int previousState, int nextState, void* context)
    {
        IntPtr intPtrContext = (System.IntPtr)context;
        System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle)intPtrContext;

        RFServerWrapper.RFServerWrapper wrapper = (RFServerWrapper.RFServerWrapper)gch.Target;

        // Both states arrive as ints and are cast by number to RFServerWrapperRecorderState; the
        // cast does not check that a number is a defined member.
        wrapper.GetNativeCallback().RFServerWrapperRecorderChangedState((RFServerWrapperRecorderState)previousState, (RFServerWrapperRecorderState)nextState);
    }

    /// <summary>
    /// OnRecorderProgress
    /// </summary>
    /// <param name="server"></param>
    /// <param name="writtenPackets"></param>
    /// <param name="totalPackets"></param>
    /// <param name="context"></param>
    internal unsafe static void OnRecorderProgress(_RFServer* server, ulong writtenPackets, ulong totalPackets, void* context)
    {
        IntPtr intPtrContext = (System.IntPtr)context;
        System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle)intPtrContext;

        RFServerWrapper.RFServerWrapper wrapper = (RFServerWrapper.RFServerWrapper)gch.Target;

        // Both counts are passed as-is; no percentage is computed here, so nothing divides by
        // totalPackets.
        wrapper.GetNativeCallback().RFServerWrapperRecorderProgress(writtenPackets, totalPackets);
    }

    /// <summary>
    /// OnRecorderHasFile
    /// </summary>
    /// <param name="server"></param>
    /// <param name="path"></param>
    /// <param name="extension"></param>
    /// <param name="context"></param>
    internal unsafe static void OnRecorderHasFile(_RFServer* server, _SQString* path, _SQString* extension, void* context)
    {
        IntPtr intPtrContext = (System.IntPtr)context;
        System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle)intPtrContext;

        RFServerWrapper.RFServerWrapper wrapper = (RFServerWrapper.RFServerWrapper)gch.Target;

        // Path and extension are converted separately and delivered together in one call.
        wrapper.GetNativeCallback().RFServerWrapperRecorderHasFile(StringFromSQString(path), StringFromSQString(extension));
    }

    /// <summary>
    /// OnRemoteAuthorization
    /// </summary>
    /// <param name="server"></param>
    /// <param name="remoteName"></param>
    /// <param name="remoteId"></param>
    /// <param name="context"></param>
    internal unsafe static void OnRemoteAuthorization(_RFServer* server, _SQString* remoteName, int remoteId, void* context)
    {
        IntPtr intPtrContext = (System.IntPtr)context;
        System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle)intPtrContext;

        RFServerWrapper.RFServerWrapper wrapper = (RFServerWrapper.RFServerWrapper)gch.Target;

        // The remote's name is converted; the numeric id is forwarded unchanged.
        wrapper.GetNativeCallback().RFServerWrapperRemoteAuthorization(StringFromSQString(remoteName), remoteId);
    }

    /// <summary>
    /// OnRemoteDidConnect
    /// </summary>
    /// <param name="server"></param>
    /// <param name="remoteName"></param>
    /// <param name="remoteId"></param>
    /// <param name="context"></param>
    internal unsafe static void OnRemoteDidConnect(_RFServer* server, _SQString* remoteName, int remoteId, void* context)
    {
        IntPtr intPtrContext = (System.IntPtr)context;
        System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle)intPtrContext;

        RFServerWrapper.RFServerWrapper wrapper = (RFServerWrapper.RFServerWrapper)gch.Target;

        // Same arguments as the authorization callback, sent to the connect handler.
        wrapper.GetNativeCallback().RFServerWrapperRemoteDidConnect(StringFromSQString(remoteName), remoteId);
    }

    /// <summary>
    /// OnRemoteDidDisconnect
    /// </summary>
    /// <param name="server"></param>
    /// <param name="remoteId"></param>
    /// <param name="context"></param>
    internal unsafe static void OnRemoteDidDisconnect(_RFServer* server, int remoteId, void* context)
    {
        IntPtr intPtrContext = (System.IntPtr)context;
        System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle)intPtrContext;

        RFServerWrapper.RFServerWrapper wrapper = (RFServerWrapper.RFServerWrapper)gch.Target;

        // Only the numeric id is sent on disconnect, with no name.
        wrapper.GetNativeCallback().RFServerWrapperRemoteDidDisconnect(remoteId);
    }

    /// <summary>
    /// OnRemoteUpdatedClient
    /// </summary>
    /// <param name="server"></param>
    /// <param name="clientIndex"></param>
    /// <param name="update"></param>
    /// <param name="context"></param>
    internal unsafe static void OnRemoteUpdatedClient(_RFServer* server, int clientIndex, _RFRemoteUpdate update, void* context)
    {
        IntPtr intPtrContext = (System.IntPtr)context;
        System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle)intPtrContext;

        RFServerWrapper.RFServerWrapper wrapper = (RFServerWrapper.RFServerWrapper)gch.Target;

        RFServerWrapper.IRFServerWrapperCallback callback = wrapper.GetNativeCallback();
        RFServerWrapper.RFWinClientConnection connection = wrapper.GetClientWithIndex(clientIndex);
        // Updates for a client index with no managed connection return early, skipping the remote
        // refresh and the layout callback as well.
        if (connection == null)
        {
            return;
        }

        // The connection takes in the new state first, so each specific handler below reads
        // already updated values.
        connection.UpdateFromRemote(update);
        // Exactly one specific handler runs per listed update kind; an update value not listed
        // here gets no specific handler but still reaches the refresh and layout call below.
        switch (update)
        {
            case _RFRemoteUpdate.RFRemoteUpdateVisibility:
                callback.RFServerWrapperRemoteUpdateVisibility(connection);
                break;
            case _RFRemoteUpdate.RFRemoteUpdateEmphasize:
                callback.RFServerWrapperRemoteUpdateEmphasize(connection);
                break;
            case _RFRemoteUpdate.RFRemoteUpdateFrame:
                callback.RFServerWrapperRemoteUpdateFrame(connection);
                break;
            case _RFRemoteUpdate.RFRemoteUpdateOrientation:
                callback.RFServerWrapperRemoteUpdateOrientation(connection);
                break;
            case _RFRemoteUpdate.RFRemoteUpdateScale:
                callback.RFServerWrapperRemoteUpdateScale(connection);
                break;
            case _RFRemoteUpdate.RFRemoteUpdateRecording:
                callback.RFServerWrapperRemoteUpdateRecording(connection);
                break;
            case _RFRemoteUpdate.RFRemoteUpdateStartupVisibility:
                callback.RFServerWrapperRemoteUpdateStartupVisibility(connection);
                break;
            case _RFRemoteUpdate.RFRemoteUpdateClientName:
                callback.RFServerWrapperRemoteUpdateClientName(connection);
                break;
        }

        // Each update for a known client, whatever its kind, ends with a remote view refresh and
        // then a general layout update, in that order.
        wrapper.UpdateDTRemote();
        callback.RFServerWrapperRemoteLayoutUpdate();
    }

    /// <summary>
    /// OnStatusChanged
    /// </summary>
    /// <param name="controller"></param>
    /// <param name="status"></param>
    /// <param name="context"></param>
    internal unsafe static void OnStatusChanged(_DTReceiverAPI* controller, DTReceiverStatus status, void* context)
    {
        IntPtr intPtrContext = (System.IntPtr)context;
        System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle)intPtrContext;

        RFServerWrapper.RFServerWrapper wrapper = (RFServerWrapper.RFServerWrapper)gch.Target;

        if (wrapper.IsClosing == false)
        {
            RFServerWrapper.IRFServerWrapperCallback callback = wrapper.GetNativeCallback();

            // The status enum is cast by number to WinDTReceiverStatus, so both enums must keep
            // matching values.
            callback.RFServerWrapperDittoStatusChanged((WinDTReceiverStatus)status);
        }
    }

    /// <summary>
    /// OnRoomCodeChanged
    /// </summary>
    /// <param name="controller"></param>
    /// <param name="roomCode"></param>
    /// <param name="context"></param>
    internal unsafe static void OnRoomCodeChanged(_DTReceiverAPI* controller, _SQString* roomCode, void* context)
    {
        IntPtr intPtrContext = (System.IntPtr)context;
        System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle)intPtrContext;

        RFServerWrapper.RFServerWrapper wrapper = (RFServerWrapper.RFServerWrapper)gch.Target;

        if (wrapper.IsClosing == false)
        {
            RFServerWrapper.IRFServerWrapperCallback callback = wrapper.GetNativeCallback();

            // The room code is converted to a managed string and forwarded unchanged, only while
            // not closing.
            callback.RFServerWrapperDittoRoomCodeChanged(StringFromSQString(roomCode));
        }
    }

    /// <summary>
    /// OnRoomNameChanged
    /// </summary>
    /// <param name="controller"></param>
    /// <param name="roomName"></param>
    /// <param name="context"></param>
    internal unsafe static void OnRoomNameChanged(_DTReceiverAPI* controller, _SQString* roomName, void* context)
    {
        IntPtr intPtrContext = (System.IntPtr)context;
        System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle)intPtrContext;

        RFServerWrapper.RFServerWrapper wrapper = (RFServerWrapper.RFServerWrapper)gch.Target;

        if (wrapper.IsClosing == false)
        {
            RFServerWrapper.IRFServerWrapperCallback callback = wrapper.GetNativeCallback();

            // Room name change, converted and forwarded in the same way.
            callback.RFServerWrapperDittoRoomNameChanged(StringFromSQString(roomName));
        }
    }

    /// <summary>
    /// OnOrganizationNameChanged
    /// </summary>
    /// <param name="controller"></param>
    /// <param name="organizationName"></param>
    /// <param name="context"></param>
    internal unsafe static void OnOrganizationNameChanged(_DTReceiverAPI* controller, _SQString* organizationName, void* context)
    {
        IntPtr intPtrContext = (System.IntPtr)context;
        System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle)intPtrContext;

        RFServerWrapper.RFServerWrapper wrapper = (RFServerWrapper.RFServerWrapper)gch.Target;

        if (wrapper.IsClosing == false)
        {
            RFServerWrapper.IRFServerWrapperCallback callback = wrapper.GetNativeCallback();

            // The organization name follows the same convert-and-forward path.
            callback.RFServerWrapperDittoOrganizationNameChanged(StringFromSQString(organizationName));
        }
    }

    /// <summary>
    /// OnReceiverNameChanged
    /// </summary>
    /// <param name="controller"></param>
    /// <param name="receiverName"></param>
    /// <param name="context"></param>
    internal unsafe static void OnReceiverNameChanged(_DTReceiverAPI* controller, _SQString* receiverName, void* context)
    {
        IntPtr intPtrContext = (System.IntPtr)context;
        System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle)intPtrContext;

        RFServerWrapper.RFServerWrapper wrapper = (RFServerWrapper.RFServerWrapper)gch.Target;

        if (wrapper.IsClosing == false)
        {
            RFServerWrapper.IRFServerWrapperCallback callback = wrapper.GetNativeCallback();

            // The receiver name is forwarded the same way; nothing here compares it with a
            // previous value.
            callback.RFServerWrapperDittoReceiverNameChanged(StringFromSQString(receiverName));
        }
    }

    /// <summary>
    /// OnBrandingChanged
    /// </summary>
    /// <param name="controller"></param>
    /// <param name="branding"></param>
    /// <param name="context"></param>
    internal unsafe static void OnBrandingChanged(_DTReceiverAPI* controller, _SQDictionary* branding, void* context)
    {
        IntPtr intPtrContext = (System.IntPtr)context;
        System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle)intPtrContext;

        RFServerWrapper.RFServerWrapper wrapper = (RFServerWrapper.RFServerWrapper)gch.Target;

        if (wrapper.IsClosing == false)
        {
            RFServerWrapper.IRFServerWrapperCallback callback = wrapper.GetNativeCallback();

            // Each branding entry is optional and reported separately, in a fixed order, only when
            // its key is present; absent keys produce no handler call.
            if (SQDictionaryHasKey(branding, "BackgroundColor"))
            {
                callback.RFServerWrapperDittoBrandingBackgroundColorChanged(SQDictionaryGetString(branding, "BackgroundColor"));
            }

            if (SQDictionaryHasKey(branding, "BackgroundImageUrl"))
            {
                // Only the URL key is tested; the image data and image type are read in the same
                // call and reach the handler together with the URL.
                callback.RFServerWrapperDittoBrandingBackgroundImageChanged(SQDictionaryGetString(branding, "BackgroundImageUrl"), SQDictionaryGetData(branding, "BackgroundImage"), SQDictionaryGetString(branding, "BackgroundImageType"));
            }

            if (SQDictionaryHasKey(branding, "CustomURL"))
            {
                callback.RFServerWrapperDittoBrandingCustomURLChanged(SQDictionaryGetString(branding, "CustomURL"));
            }

            if (SQDictionaryHasKey(branding, "LogoImageUrl"))
            {
                // Same three-part pattern as the background image: URL, raw data and type, with
                // only the URL key tested.
                callback.RFServerWrapperDittoBrandingLogoImageChanged(SQDictionaryGetString(branding, "LogoImageUrl"), SQDictionaryGetData(branding, "LogoImage"), SQDictionaryGetString(branding, "LogoImageType"));
            }

            if (SQDictionaryHasKey(branding, "TextColor"))
            {
                callback.RFServerWrapperDittoTextColorChanged(SQDictionaryGetString(branding, "TextColor"));
            }
        }
    }

    /// <summary>
    /// OnSettingsChanged
    /// </summary>
    /// <param name="controller"></param>
    /// <param name="settings"></param>
    /// <param name="context"></param>
    internal unsafe static void OnSettingsChanged(_DTReceiverAPI* controller, _SQDictionary* settings, void* context)
    {
        IntPtr intPtrContext = (System.IntPtr)context;
        System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle)intPtrContext;

        RFServerWrapper.RFServerWrapper wrapper = (RFServerWrapper.RFServerWrapper)gch.Target;

        if (wrapper.IsClosing == false)
        {
            RFServerWrapper.IRFServerWrapperCallback callback = wrapper.GetNativeCallback();

            // Begin and end bracket all the per-key calls made for this one dictionary.
            callback.RFServerWrapperDittoSettingsChangedBeginTransaction();

            if (SQDictionaryHasKey(settings, "GeneralBroadcastUseSystemName"))
            {
                // Values arrive as strings; bool.Parse accepts True or False in any letter case
                // and throws FormatException otherwise, which leaves the method before the end
                // call is made.
                callback.RFServerWrapperDittoSettingsGeneralBroadcastUseSystemNameChanged(bool.Parse(SQDictionaryGetString(settings, "GeneralBroadcastUseSystemName")));
            }

            if (SQDictionaryHasKey(settings, "GeneralBroadcastName"))
            {
                callback.RFServerWrapperDittoSettingsGeneralBroadcastNameChanged(SQDictionaryGetString(settings, "GeneralBroadcastName"));
            }

            if (SQDictionaryHasKey(settings, "GeneralScreenDimPercent"))
            {
                // int.Parse throws on anything that is not a whole number, so a value such as 50.5
                // fails and stops the remaining keys.
                callback.RFServerWrapperDittoSettingsGeneralScreenDimPercentChanged(int.Parse(SQDictionaryGetString(settings, "GeneralScreenDimPercent")));
            }

            if (SQDictionaryHasKey(settings, "GeneralShowClientName"))
            {
                callback.RFServerWrapperDittoSettingsGeneralShowClientNameChanged(SQDictionaryGetString(settings, "GeneralShowClientName"));
            }

            if (SQDictionaryHasKey(settings, "GeneralAlwaysOnTop"))
            {
                callback.RFServerWrapperDittoSettingsGeneralAlwaysOnTopChanged(bool.Parse(SQDictionaryGetString(settings, "GeneralAlwaysOnTop")));
            }

            if (SQDictionaryHasKey(settings, "GeneralDisableScreensaver"))
            {
                callback.RFServerWrapperDittoSettingsGeneralDisableScreensaverChanged(bool.Parse(SQDictionaryGetString(settings, "GeneralDisableScreensaver")));
            }

            if (SQDictionaryHasKey(settings, "ConnectionAirPlayResolution"))
            {
                // Enum settings are parsed as int and then cast by number; the cast does not check
                // that the value is defined, so an unknown number reaches the handler unchanged.
                callback.RFServerWrapperDittoSettingsConnectionAirPlayResolutionChanged((RFServerWrapperOptimizeMode)int.Parse(SQDictionaryGetString(settings, "ConnectionAirPlayResolution")));
            }

            if (SQDictionaryHasKey(settings, "ConnectionDefaultScale"))
            {
                callback.RFServerWrapperDittoSettingsConnectionDefaultScaleChanged((RFWinLayoutScaleMode)int.Parse(SQDictionaryGetString(settings, "ConnectionDefaultScale")));
            }

            if (SQDictionaryHasKey(settings, "ConnectionAirPlaySecurity"))
            {
                callback.RFServerWrapperDittoSettingsConnectionAirPlaySecurityChanged((RFServerWrapperAirPlaySecurityMode)int.Parse(SQDictionaryGetString(settings, "ConnectionAirPlaySecurity")));
            }

            if (SQDictionaryHasKey(settings, "ConnectionAirPlayPassword"))
            {
                // The password string is passed through as read from the dictionary, with no
                // parsing.
                callback.RFServerWrapperDittoSettingsConnectionAirPlayPasswordChanged(SQDictionaryGetString(settings, "ConnectionAirPlayPassword"));
            }

            if (SQDictionaryHasKey(settings, "ConnectionSSPSecurityMode"))
            {
                callback.RFServerWrapperDittoSettingsConnectionSSPSecurityModeChanged((RFServerWrapperSSPSecurityMode)int.Parse(SQDictionaryGetString(settings, "ConnectionSSPSecurityMode")));
            }

            if (SQDictionaryHasKey(settings, "ConnectionShowFrame"))
            {
                callback.RFServerWrapperDittoSettingsConnectionShowFrameChanged(bool.Parse(SQDictionaryGetString(settings, "ConnectionShowFrame")));
            }

            if (SQDictionaryHasKey(settings, "ConnectionDisplayFullscreen"))
            {
                callback.RFServerWrapperDittoSettingsConnectionDisplayFullscreenChanged(bool.Parse(SQDictionaryGetString(settings, "ConnectionDisplayFullscreen")));
            }

            if (SQDictionaryHasKey(settings, "ConnectionFullscreenBackground"))
            {
                // The background setting stays a string; it is not parsed here.
                callback.RFServerWrapperDittoSettingsConnectionFullscreenBackgroundChanged(SQDictionaryGetString(settings, "ConnectionFullscreenBackground"));
            }

            if (SQDictionaryHasKey(settings, "AdvancedLoggingLevel"))
            {
                // The logging level is forwarded as a string rather than parsed into a number or
                // enum.
                callback.RFServerWrapperDittoSettingsAdvancedLoggingLevelChanged(SQDictionaryGetString(settings, "AdvancedLoggingLevel"));
            }

            if (SQDictionaryHasKey(settings, "AdvancedAirPlayEnabled"))
            {
                callback.RFServerWrapperDittoSettingsAdvancedAirPlayEnabledChanged(bool.Parse(SQDictionaryGetString(settings, "AdvancedAirPlayEnabled")));
            }

            if (SQDictionaryHasKey(settings, "AdvancedCastEnabled"))
            {
                callback.RFServerWrapperDittoSettingsAdvancedCastEnabledChanged(bool.Parse(SQDictionaryGetString(settings, "AdvancedCastEnabled")));
            }

            if (SQDictionaryHasKey(settings, "AdvancedMiracastEnabled"))
            {
                callback.RFServerWrapperDittoSettingsAdvancedMiracastEnabledChanged(bool.Parse(SQDictionaryGetString(settings, "AdvancedMiracastEnabled")));
            }

            if (SQDictionaryHasKey(settings, "AdvancedSSPEnabled"))
            {
                callback.RFServerWrapperDittoSettingsAdvancedSSPEnabledChanged(bool.Parse(SQDictionaryGetString(settings, "AdvancedSSPEnabled")));
            }

            if (SQDictionaryHasKey(settings, "AdvancedLaunchAtLogin"))
            {
                callback.RFServerWrapperDittoSettingsAdvancedLaunchAtLoginChanged(bool.Parse(SQDictionaryGetString(settings, "AdvancedLaunchAtLogin")));
            }

            if (SQDictionaryHasKey(settings, "AdvancedUseClassicRenderer"))
            {
                // The last key checked; like the other boolean keys it is parsed with bool.Parse.
                callback.RFServerWrapperDittoSettingsAdvancedUseClassicRendererChanged(bool.Parse(SQDictionaryGetString(settings, "AdvancedUseClassicRenderer")));
            }

            // Reached only after every present key has been handled without an exception; keys
            // absent from the dictionary produce no call between begin and end.
            callback.RFServerWrapperDittoSettingsChangedEndTransaction();
        }
    }

    /// <summary>
    /// OnSignageChangedWithFile
    /// </summary>
    /// <param name="controller"></param>
    /// <param name="signageEnabled"></param>
    /// <param name="position"></param>
    /// <param name="id"></param>
    /// <param name="path"></param>
    /// <param name="type"></param>
    /// <param name="playSound"></param>
    /// <param name="loopCount"></param>
    /// <param name="playUntilEnd"></param>
    /// <param name="context"></param>
    internal unsafe static void OnSignageChangedWithFile(_DTReceiverAPI* controller, [MarshalAs(UnmanagedType.U1)] bool signageEnabled, DTReceiverSignageConnectionInfoPosition position, _SQString* id, _SQString* path, DTSignageContentType type, [MarshalAs(UnmanagedType.U1)] bool playSound, int loopCount, [MarshalAs(UnmanagedType.U1)] bool playUntilEnd, void* context)
    {
        IntPtr intPtrContext = (System.IntPtr)context;
        System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle)intPtrContext;

        RFServerWrapper.RFServerWrapper wrapper = (RFServerWrapper.RFServerWrapper)gch.Target;

        if (wrapper.IsClosing == false)
        {
            RFServerWrapper.IRFServerWrapperCallback callback = wrapper.GetNativeCallback();

            // The enabled flag, sound flag, loop count and play-until-end flag pass through
            // unchanged; position and content type are cast by number to their Win enums, and id
            // and path are converted to managed strings.
            callback.RFServerWrapperDittoSignageChangedWithFile(signageEnabled, (WinDTReceiverConnectionInfoPosition)position, StringFromSQString(id), StringFromSQString(path), (WinDTSignageContentType)type, playSound, loopCount, playUntilEnd);
        }
    }

    /// <summary>
    /// OnSignagePrecacheFile
    /// </summary>
    /// <param name="controller"></param>
    /// <param name="id"></param>
    /// <param name="path"></param>
    /// <param name="type"></param>
    /// <param name="context"></param>
    internal unsafe static void OnSignagePrecacheFile(_DTReceiverAPI* controller, _SQString* id, _SQString* path, DTSignageContentType type, void* context)
    {
        IntPtr intPtrContext = (System.IntPtr)context;
        System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle)intPtrContext;

        RFServerWrapper.RFServerWrapper wrapper = (RFServerWrapper.RFServerWrapper)gch.Target;

        if (wrapper.IsClosing == false)
        {
            RFServerWrapper.IRFServerWrapperCallback callback = wrapper.GetNativeCallback();

            // Precache request: id and path are converted, the content type is cast to
            // WinDTSignageContentType, and nothing is downloaded here.
            callback.RFServerWrapperDittoSignagePrecacheFile(StringFromSQString(id), StringFromSQString(path), (WinDTSignageContentType)type);
        }
    }

    /// <summary>
    /// OnSignageCacheMiss
    /// </summary>
    /// <param name="controller"></param>
    /// <param name="id"></param>
    /// <param name="context"></param>
    internal unsafe static void OnSignageCacheMiss(_DTReceiverAPI* controller, _SQString* id, void* context)
    {
        IntPtr intPtrContext = (System.IntPtr)context;
        System.Runtime.InteropServices.GCHandle gch = (System.Runtime.InteropServices.GCHandle)intPtrContext;

        RFServerWrapper.RFServerWrapper wrapper = (RFServerWrapper.RFServerWrapper)gch.Target;

        if (wrapper.IsClosing == false)
        {
            RFServerWrapper.IRFServerWrapperCallback callback = wrapper.GetNativeCallback();

            // Only the missing item's id is converted and forwarded, under the same closing guard.
            callback.RFServerWrapperDittoSignageCacheMiss(StringFromSQString(id));
        }
    }
}
