/*
 * Defines the types that connect the managed application to a native streaming server.
 * IRFServerWrapperCallback is the interface through which the server reports events to the
 * application. Numeric enums carry values as plain integers between the two sides, and small data
 * classes describe layout, capture devices and network interfaces. Events flow into the
 * interface's implementer, except for the two registry methods, which also return values to the
 * caller. The remaining namespaces hold a license-validation callback, a log level scale, a remote
 * device record, and fixed-size opaque native structs that managed code can hold but not read.
 */
namespace RFServerWrapper {
    
    /// <summary>
    /// Whoever implements this receives every server event through it. Per-client events name the
    /// client either by an int clientIndex or by an RFWinClientConnection object, depending on the
    /// method. Only RFServerWrapperGetRegistry and RFServerWrapperSetRegistry return values; every
    /// other method is void, so the server gets no answer from them.
    /// </summary>
    public interface IRFServerWrapperCallback {
        
        /// <summary>
        /// Artwork arrives as a raw byte array. The interface fixes no image format, so any
        /// decoding is up to the implementer.
        /// </summary>
        void RFServerWrapperAudioHasAlbumArtwork(int clientIndex, byte[] bytes);
        
        void RFServerWrapperAudioHasSongInfo(int clientIndex, string artist, string album, string trackName);
        
        /// <summary>
        /// The streaming state comes as an int rather than as RFServerWrapperCurrentlyStreaming, so
        /// compare it with the RFWinClientStreaming constants or cast it; for example, 2 is
        /// RFServerWrapperCurrentlyStreamingMirroring.
        /// </summary>
        void RFServerWrapperClientDidChangeStreamingState(int clientIndex, int currentlyStreaming);
        
        /// <summary>
        /// Connect hands over the full connection object, but the matching disconnect callback
        /// carries only the client index. Anything needed at disconnect time must be kept from this
        /// call or looked up by that index.
        /// </summary>
        void RFServerWrapperClientDidConnect(RFWinClientConnection clientConnection);
        
        void RFServerWrapperClientDidDisconnect(int clientIndex);
        
        void RFServerWrapperClientNameChanged(int clientIndex);
        
        void RFServerWrapperDidStart();
        
        /// <summary>
        /// Fullscreen is switched off and on by this pair of argument-free calls, so the
        /// implementer tracks the current state itself.
        /// </summary>
        void RFServerWrapperDisableFullscreen();
        
        void RFServerWrapperDisplayAd(string imageURL, int imageWidth, int imageHeight, string actionURL, string title);
        
        void RFServerWrapperEnableFullscreen();

        /// <summary>
        /// MarshalAs U1 makes the bool cross the native boundary as one byte instead of the default
        /// four-byte Win32 BOOL. Every bool parameter in this interface carries the same attribute,
        /// and dropping it would change the size the native side expects.
        /// </summary>
        void RFServerWrapperHasMirroringPixelBuffer(int clientIndex, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool hasMirroringPixelBuffer);
        
        void RFServerWrapperHasThumbnailPreview(int clientIndex, byte[] imageData);
        
        void RFServerWrapperHasVideoPixelBuffer(int clientIndex, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool hasVideoPixelBuffer);
        
        void RFServerWrapperHideOnScreenCode();
        
        void RFServerWrapperHideQuickConnect();

        /// <summary>
        /// Mirroring and video frame changes pass the connection object, not a rectangle, so any
        /// frame data has to come from that object.
        /// </summary>
        void RFServerWrapperMirroringDidSetClientFrame(RFWinClientConnection clientConnection);

        /// <summary>
        /// The code text and the moderator flag arrive together. Hiding goes through
        /// RFServerWrapperHideOnScreenCode, which takes no arguments.
        /// </summary>
        void RFServerWrapperShowOnScreenCode(string onScreenCode, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool isModerator);
        
        void RFServerWrapperShowQuickConnect();
        
        void RFServerWrapperUpdatedNetworkList();

        void RFServerWrapperVideoDidSetClientFrame(RFWinClientConnection clientConnection);

        void RFServerWrapperVideoDidStop(int clientIndex);
        
        void RFServerWrapperVideoDidChangeState(int clientIndex, int state);

        void RFServerWrapperVideoDidSeek(int clientIndex, double position);

        /// <summary>
        /// One call reports duration, position, and separate loaded amounts for audio and video.
        /// The interface gives no units for these doubles.
        /// </summary>
        void RFServerWrapperVideoProgress(int clientIndex, double duration, double position, double audioLoaded, double videoLoaded);

        void RFServerWrapperRefreshMirroringBackBuffer(int clientIndex);

        void RFServerWrapperRefreshVideoBackBuffer(int clientIndex);

        void RFServerWrapperRendererHasRendered(int clientIndex);
        
        /// <summary>
        /// The server asks the host to read a registry location given as a root name and a path
        /// string. The result is a string-to-string dictionary, so every value has to be returned
        /// as text.
        /// </summary>
        System.Collections.Generic.Dictionary<string, string> RFServerWrapperGetRegistry(string rootKey, string keyPath);
        
        /// <summary>
        /// Writing goes the other way: the value comes as raw bytes, and valueType names its kind
        /// as a string. The int result goes back to the server, and this interface does not fix its
        /// meaning.
        /// </summary>
        int RFServerWrapperSetRegistry(string rootKey, string keyPath, string valueType, string valueName, byte[] value);

        void RFServerWrapperDittoAlertsEnabledChanged([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool areAlertsEnabled);
        
        void RFServerWrapperDittoAlertStarted(string id, string language, string identifier, WinDTAlertStatus status, WinDTAlertMessageType messageType, string scope, string note, string @event, string title, string responseType, string affectedArea, WinDTAlertCategory category, WinDTAlertUrgency urgency, WinDTAlertSeverity severity, string description, string instruction, string updatedAtString, string expirationTimeString);
        
        /// <summary>
        /// Stopping carries no alert id, so the arguments alone do not say which started alert
        /// ended.
        /// </summary>
        void RFServerWrapperDittoAlertStopped();
        
        void RFServerWrapperDittoAPIDeviceIDChanged(string apiDeviceID);

        void RFServerWrapperDittoAPITokenPrivateChanged(string apiTokenPrivate);

        void RFServerWrapperDittoAPITokenPublicChanged(string apiTokenPublic);

        void RFServerWrapperDittoBrandingBackgroundColorChanged(string backgroundColor);

        /// <summary>
        /// Each branding image comes with its URL, its bytes and an imageType string, so the bytes
        /// can be used without fetching the URL. The logo callback below has the same shape.
        /// </summary>
        void RFServerWrapperDittoBrandingBackgroundImageChanged(string imageUrl, byte[] backgroundImage, string imageType);

        void RFServerWrapperDittoBrandingCustomURLChanged(string customURL);

        void RFServerWrapperDittoBrandingLogoImageChanged(string imageUrl, byte[] logoImage, string imageType);

        void RFServerWrapperDittoMirroringEnabledChanged([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool isMirroringEnabled);

        void RFServerWrapperDittoOnscreenCodePositionChanged(WinDTReceiverOnscreenCodePosition position);

        void RFServerWrapperDittoOrganizationNameChanged(string organizationName);

        void RFServerWrapperDittoReceiverNameChanged(string receiverName);
        
        void RFServerWrapperDittoPairingCodeChanged(string pairingCode);
        /// <summary>
        /// Status changes use WinDTReceiverStatus, whose values fall into numeric bands described
        /// at its declaration.
        /// </summary>
        void RFServerWrapperDittoStatusChanged(WinDTReceiverStatus status);
        
        void RFServerWrapperDittoRoomCodeChanged(string roomCode);

        void RFServerWrapperDittoRoomNameChanged(string roomName);
        
        void RFServerWrapperDittoTextColorChanged(string textColor);
        
        /// <summary>
        /// The begin and end transaction callbacks take no arguments. The interface itself does not
        /// enforce that they come in pairs, or that setting callbacks fall between them.
        /// </summary>
        void RFServerWrapperDittoSettingsChangedBeginTransaction();
        
        void RFServerWrapperDittoSettingsChangedEndTransaction();

        void RFServerWrapperDittoSettingsGeneralBroadcastUseSystemNameChanged([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool settingsGeneralBroadcastUseSystemName);

        void RFServerWrapperDittoSettingsGeneralBroadcastNameChanged(string settingsGeneralBroadcastName);

        /// <summary>
        /// The dim percentage is a plain int, and the interface sets no range on it.
        /// </summary>
        void RFServerWrapperDittoSettingsGeneralScreenDimPercentChanged(int screenDimPercent);

        /// <summary>
        /// Unlike the neighbouring general settings, which are one-byte bools, the show-client-name
        /// setting arrives as a string.
        /// </summary>
        void RFServerWrapperDittoSettingsGeneralShowClientNameChanged(string settingsGeneralShowClientName);

        void RFServerWrapperDittoSettingsGeneralAlwaysOnTopChanged([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool settingsGeneralAlwaysOnTop);

        void RFServerWrapperDittoSettingsGeneralDisableScreensaverChanged([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool settingsGeneralDisableScreensaver);

        /// <summary>
        /// The resolution setting reuses RFServerWrapperOptimizeMode, where 720p and 1080p share
        /// values with Default and HiRes. A switch over it cannot list both names of a shared
        /// value.
        /// </summary>
        void RFServerWrapperDittoSettingsConnectionAirPlayResolutionChanged(RFServerWrapperOptimizeMode settingsConnectionAirPlayResolution);

        void RFServerWrapperDittoSettingsConnectionDefaultScaleChanged(RFWinLayoutScaleMode settingsConnectionDefaultScale);

        /// <summary>
        /// AirPlay and SSP security use different enums whose numbers for the same mode differ, as
        /// noted at their declarations.
        /// </summary>
        void RFServerWrapperDittoSettingsConnectionAirPlaySecurityChanged(RFServerWrapperAirPlaySecurityMode settingsConnectionAirPlaySecurity);

        /// <summary>
        /// The AirPlay password arrives as a plain string.
        /// </summary>
        void RFServerWrapperDittoSettingsConnectionAirPlayPasswordChanged(string settingsConnectionPassword);

        void RFServerWrapperDittoSettingsConnectionSSPSecurityModeChanged(RFServerWrapperSSPSecurityMode settingsConnectionSSPSecurity);

        void RFServerWrapperDittoSettingsConnectionShowFrameChanged([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool settingsConnectionShowFrame);

        void RFServerWrapperDittoSettingsConnectionDisplayFullscreenChanged([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool settingsConnectionDisplayFullscreen);

        void RFServerWrapperDittoSettingsConnectionFullscreenBackgroundChanged(string settingsConnectionFullscreenBackground);

        void RFServerWrapperDittoSettingsAdvancedLoggingLevelChanged(string settingsAdvancedLoggingLevel);

        void RFServerWrapperDittoSettingsAdvancedAirPlayEnabledChanged([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool settingsAdvancedAirplayEnabled);

        void RFServerWrapperDittoSettingsAdvancedCastEnabledChanged([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool settingsAdvancedCastEnabled);

        void RFServerWrapperDittoSettingsAdvancedMiracastEnabledChanged([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool settingsAdvancedMiracastEnabled);

        void RFServerWrapperDittoSettingsAdvancedSSPEnabledChanged([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool settingsAdvancedSSPEnabled);

        void RFServerWrapperDittoSettingsAdvancedLaunchAtLoginChanged([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool settingsAdvancedLaunchAtLogin);

        void RFServerWrapperDittoSettingsAdvancedUseClassicRendererChanged([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool settingsAdvancedUseClassicRenderer);

        /// <summary>
        /// The mini room-code setting arrives as WinDTReceiverLowProfileMode with three states
        /// (Disabled 0, Enabled 1, Launch 2), not as a bool.
        /// </summary>
        void RFServerWrapperDittoSettingsMiniRoomCodeWindowEnabledChanged(WinDTReceiverLowProfileMode mode);

        void RFServerWrapperDittoShowConnectionInfoChanged([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool showConnectionInfo, WinDTReceiverConnectionInfoPosition connectionInfoPosition);

        /// <summary>
        /// Cache misses and stalls report only the signage content id.
        /// </summary>
        void RFServerWrapperDittoSignageCacheMiss(string id);
        
        void RFServerWrapperDittoSignageCacheStall(string id);
        
        /// <summary>
        /// A signage change bundles the on/off flag, a screen position, the content id, a path, its
        /// content type, and the sound, loop-count and play-until-end options in one call. The
        /// position uses WinDTReceiverConnectionInfoPosition, not
        /// WinDTReceiverOnscreenCodePosition, whose numbering differs.
        /// </summary>
        void RFServerWrapperDittoSignageChangedWithFile([System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool signageEnabled, WinDTReceiverConnectionInfoPosition position, string id, string path, WinDTSignageContentType type, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool playSound, int loopCount, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool playUntilEnd);
        
        /// <summary>
        /// Precaching gives only id, path and content type, without the position or playback
        /// options that RFServerWrapperDittoSignageChangedWithFile carries.
        /// </summary>
        void RFServerWrapperDittoSignagePrecacheFile(string id, string path, WinDTSignageContentType type);
        
        /// <summary>
        /// The download percentage is a float, and the interface does not say whether it runs from
        /// 0 to 1 or from 0 to 100.
        /// </summary>
        void RFServerWrapperDittoSignageDownloadProgress(float percent);

        void RFServerWrapperDittoRemoteUpdateVisibility(RFWinClientConnection clientConnection);

        void RFServerWrapperClientWantsVisibilityPermission(RFWinClientConnection clientConnection);

        void RFServerWrapperHasVoiceRating(int voiceRating);

        /// <summary>
        /// Both ends of the transition are passed, so a handler can react to a specific change
        /// without keeping its own copy of the recorder state. For example, previous 1 (Recording)
        /// and next 2 (Finalizing) is the move into finalizing.
        /// </summary>
        void RFServerWrapperRecorderChangedState(RFServerWrapperRecorderState previousState, RFServerWrapperRecorderState nextState);

        void RFServerWrapperRecorderHasFile(string path, string extension);

        /// <summary>
        /// Packet counts are ulong. A fraction can be computed as writtenPackets /
        /// (double)totalPackets, so 250 and 1000 give 0.25, and a totalPackets of 0 has to be
        /// checked before dividing.
        /// </summary>
        void RFServerWrapperRecorderProgress(ulong writtenPackets, ulong totalPackets);

        /// <summary>
        /// Authorization names the remote by remoteId, while the connect and disconnect callbacks
        /// use remoteIndex; the interface does not state that these are the same number.
        /// </summary>
        void RFServerWrapperRemoteAuthorization(string remoteName, int remoteId);

        void RFServerWrapperRemoteDidConnect(string remoteName, int remoteIndex);

        void RFServerWrapperRemoteDidDisconnect(int remoteIndex);

        /// <summary>
        /// This callback and the remote-update callbacks through
        /// RFServerWrapperRemoteUpdateClientName pass only the connection object. None of them
        /// carries the new visibility, emphasis, frame, orientation, scale, recording, startup
        /// visibility or name as an argument.
        /// </summary>
        void RFServerWrapperRemoteUpdateVisibility(RFWinClientConnection clientConnection);

        void RFServerWrapperRemoteUpdateEmphasize(RFWinClientConnection clientConnection);

        void RFServerWrapperRemoteUpdateFrame(RFWinClientConnection clientConnection);

        void RFServerWrapperRemoteUpdateOrientation(RFWinClientConnection clientConnection);

        void RFServerWrapperRemoteUpdateScale(RFWinClientConnection clientConnection);

        void RFServerWrapperRemoteUpdateRecording(RFWinClientConnection clientConnection);

        void RFServerWrapperRemoteUpdateStartupVisibility(RFWinClientConnection clientConnection);

        void RFServerWrapperRemoteUpdateClientName(RFWinClientConnection clientConnection);

        /// <summary>
        /// The layout update takes no arguments, naming no client and no value.
        /// </summary>
        void RFServerWrapperRemoteLayoutUpdate();
        
    }

    /// <summary>
    /// Normal states run from 1 to 6 and the two errors are negative, so value &lt; 0 catches
    /// either error. Because 0 is not a member, default(RFServerWrapperAirPlayHTTPVideoClientState)
    /// matches no name.
    /// </summary>
    public enum RFServerWrapperAirPlayHTTPVideoClientState {
        
        RFServerWrapperAirPlayHTTPVideoClientStateDone = 1,
        
        RFServerWrapperAirPlayHTTPVideoClientStateInitial = 2,
        
        RFServerWrapperAirPlayHTTPVideoClientStateLoading = 3,
        
        RFServerWrapperAirPlayHTTPVideoClientStatePaused = 4,
        
        RFServerWrapperAirPlayHTTPVideoClientStatePlaying = 5,
        
        RFServerWrapperAirPlayHTTPVideoClientStateSeeking = 6,
        
        RFServerWrapperAirPlayHTTPVideoClientStateErrorUnsupportedMedia = -1,
        
        RFServerWrapperAirPlayHTTPVideoClientStateErrorReadError = -2,
    }

    /// <summary>
    /// AirPlay security has four modes numbered 0 to 3, including a String mode that the SSP enum
    /// lacks.
    /// </summary>
    public enum RFServerWrapperAirPlaySecurityMode {
        
        RFServerWrapperAirPlaySecurityModeNone = 0,
        
        RFServerWrapperAirPlaySecurityModeString = 1,
        
        RFServerWrapperAirPlaySecurityModeOnscreen = 2,
        
        RFServerWrapperAirPlaySecurityModeOnscreenOneTime = 3,
    }

    /// <summary>
    /// Values run from 0 to 3. Casting the int streaming state from callbacks gives one of these,
    /// and 0 is Nothing.
    /// </summary>
    public enum RFServerWrapperCurrentlyStreaming {
        
        RFServerWrapperCurrentlyStreamingNothing = 0,
        
        RFServerWrapperCurrentlyStreamingAudio = 1,
        
        RFServerWrapperCurrentlyStreamingMirroring = 2,
        
        RFServerWrapperCurrentlyStreamingVideo = 3,
    }
    
    /// <summary>
    /// The constants copy the enum values as ints (Audio 1, Mirroring 2, Video 3), so int streaming
    /// states can serve as switch cases without casts. Because they are const, they are baked into
    /// calling assemblies at build time, and changing the enum requires those callers to be
    /// rebuilt. There is no constant for Nothing (0).
    /// </summary>
    public static class RFWinClientStreaming {

        public const int RFWinClientStreamingAudio = (int)RFServerWrapperCurrentlyStreaming.RFServerWrapperCurrentlyStreamingAudio;

        public const int RFWinClientStreamingMirroring = (int)RFServerWrapperCurrentlyStreaming.RFServerWrapperCurrentlyStreamingMirroring;

        public const int RFWinClientStreamingVideo = (int)RFServerWrapperCurrentlyStreaming.RFServerWrapperCurrentlyStreamingVideo;
    }
    
    /// <summary>
    /// Unknown is 0, so an unset orientation reads as Unknown.
    /// </summary>
    public enum RFServerWrapperDeviceOrientation {
        
        RFServerWrapperDeviceOrientationUnknown = 0,
        
        RFServerWrapperDeviceOrientationLandscapeLeft = 1,
        
        RFServerWrapperDeviceOrientationLandscapeRight = 2,
        
        RFServerWrapperDeviceOrientationPortraitBottom = 3,
        
        RFServerWrapperDeviceOrientationPortraitTop = 4,
    }
    
    /// <summary>
    /// ConnectAndShow is 0, so a default value is ConnectAndShow rather than Prompt.
    /// </summary>
    public enum RFServerWrapperDeviceStartupVisibility {
        
        RFServerWrapperDeviceStartupVisibilityConnectAndShow = 0,
        
        RFServerWrapperDeviceStartupVisibilityConnectAndHide = 1,
        
        RFServerWrapperDeviceStartupVisibilityPrompt = 2,
    }
    
    /// <summary>
    /// Two names are aliases: RFServerWrapperOptimize720p equals Default (0) and
    /// RFServerWrapperOptimize1080p equals HiRes (1). Because they share values, a switch cannot
    /// have cases for both names, and Enum.ToString on 0 or 1 may return either name. Members are
    /// not in numeric order: 4k is 11 and Manual is 12, then 13 to 18 follow, so a new member must
    /// avoid every value from 0 to 18.
    /// </summary>
    public enum RFServerWrapperOptimizeMode {
        
        RFServerWrapperOptimizeDefault = 0,
        
        RFServerWrapperOptimizeHiRes = 1,
        
        RFServerWrapperOptimizeiPad2 = 2,
        
        RFServerWrapperOptimizeiPhone4 = 3,
        
        RFServerWrapperOptimizeiPhone5 = 4,
        
        RFServerWrapperOptimizeiPhone6 = 5,
        
        RFServerWrapperOptimizeiPhone6Plus = 6,
        
        RFServerWrapperOptimizeiPhone11Pro = 7,
        
        RFServerWrapperOptimizeiPhone11ProMax = 8,
        
        RFServerWrapperOptimizeiPhoneXr = 9,
        
        RFServerWrapperOptimize4x3 = 10,
        
        RFServerWrapperOptimizeManual = 12,
        
        RFServerWrapperOptimize720p = RFServerWrapperOptimizeDefault,
        
        RFServerWrapperOptimize1080p = RFServerWrapperOptimizeHiRes,
        
        RFServerWrapperOptimize4k = 11,
        
        RFServerWrapperOptimizeiPadAir = 13,
        
        RFServerWrapperOptimizeiPad = 14,
        
        RFServerWrapperOptimizeiPadPro = 15,
        
        RFServerWrapperOptimizeiPhone11 = 16,
        
        RFServerWrapperOptimizeiPhone12Pro = 17,
        
        RFServerWrapperOptimizeiPhone12ProMax = 18,
    }
    
    /// <summary>
    /// States run from 0 to 4 in declaration order, starting at Initial.
    /// </summary>
    public enum RFServerWrapperRecorderState {
        
        RFServerWrapperRecorderStateInitial = 0,
        
        RFServerWrapperRecorderStateRecording = 1,
        
        RFServerWrapperRecorderStateFinalizing = 2,
        
        RFServerWrapperRecorderStateDone = 3,
        
        RFServerWrapperRecorderStateFinished = 4,
    }
    
    /// <summary>
    /// SSP numbers differ from AirPlay's: Onscreen is 1 here but 2 in
    /// RFServerWrapperAirPlaySecurityMode. A direct cast between the two enums therefore lands on
    /// the wrong mode.
    /// </summary>
    public enum RFServerWrapperSSPSecurityMode {
        
        RFServerWrapperSSPSecurityModeNone = 0,
        
        RFServerWrapperSSPSecurityModeOnscreen = 1,
        
        RFServerWrapperSSPSecurityModeOnscreenOneTime = 2,
    }
    
    /// <summary>
    /// Multi is 0, so a default playback mode is Multi.
    /// </summary>
    public enum RFServerWrapperVideoPlaybackMode {
        
        RFServerWrapperVideoPlaybackModeMulti = 0,
        
        RFServerWrapperVideoPlaybackModeSolo = 1,
    }

    /// <summary>
    /// Each non-zero member is a distinct power of two over ulong, so values combine with bitwise
    /// OR; for example, AirPlayAudio | AirPlayVideo is 5. Without a Flags attribute, ToString of
    /// such a combination prints the number instead of names. HasFlag(Unknown) is true for every
    /// value because Unknown is 0.
    /// </summary>
    public enum RFWinClientConnectionType : ulong {
        
        Unknown = 0,
        
        AirPlayAudio = 1,
        
        AirPlayMirroring = 2,
        
        AirPlayVideo = 4,
        
        CastMirroring = 8,
        
        CastMedia = 16,

        LocalAudio = 32,

        LocalCamera = 64,

        LocalDisplay = 128,

        AirPlayServer = 256,
        
        MircastSink = 512,

        SquirrelsStreamingProtocol = 1024,
    }
    
    /// <summary>
    /// Every member is a single bit, and the trailing comments give its bit index; for example,
    /// 524288 is 1 shifted left by 19. Declaration order does not follow bit order, and
    /// RFWinClientDeviceNone is 1, not 0, so a value of 0 matches no member. Among the listed
    /// values, bits 11, 55 to 58 and 63 are free, so a new device type must take one of those to
    /// stay distinct.
    /// </summary>
    public enum RFWinClientDeviceType : ulong {

        RFWinClientDeviceNone = 1,
        
        RFWinClientDeviceiPhone = 2,
        
        RFWinClientDeviceMac = 8,
        
        RFWinClientDeviceiPad = 4,
        
        RFWinClientDevicePC = 32,
        
        RFWinClientDeviceiPhone5 = 16,
        
        RFWinClientDeviceiPhone6s = 524288,      // 19 bits
        
        RFWinClientDeviceiPhone6sPlus = 1048576, // 20 bits
        
        RFWinClientDeviceiPadMini = 64,
        
        RFWinClientDeviceiPadAir = 8388608,      // 23 bits
        
        RFWinClientDeviceiPadPro = 16777216,     // 24 bits
        
        RFWinClientDeviceiPadPro9_7 = 67108864,  // 26 bits
        
        RFWinClientDeviceCastUnknown = 4096,     // 12 bits
        
        RFWinClientDeviceCast4_3 = 8192,         // 13 bits
        
        RFWinClientDeviceCast3_2 = 16384,        // 14 bits
        
        RFWinClientDeviceCast16_9 = 32768,       // 15 bits
        
        RFWinClientDeviceCast16_10 = 65536,      // 16 bits
        
        RFWinClientDeviceCast5_3 = 131072,       // 17 bits
        
        RFWinClientDeviceLocalCamera = 262144,   // 18 bits
        
        RFWinClientDeviceiPhone7 = 134217728,    // 27 bits
        
        RFWinClientDeviceiPhone7Plus = 268435456, // 28 bits
        
        RFWinClientDeviceFramelessContent = 1073741824, // 30 bits
        
        RFWinClientDeviceLocalDisplay = 536870912, // 29 bits
        
        RFWinClientDeviceiPhone8 = 8589934592, // 33 bits
        
        RFWinClientDeviceiPhone8Plus = 17179869184, // 34 bits
        
        RFWinClientDeviceiPhoneX = 34359738368, // 35 bits
        
        RFWinClientDeviceiPhoneXS = 1099511627776, // 40 bits
        
        RFWinClientDeviceCast18_5_9 = 68719476736, // 36 bits
        
        RFWinClientDeviceCast18_9 = 137438953472, // 37 bits
        
        RFWinClientDeviceCast64_45 = 274877906944, // 38 bits
        
        RFWinClientDeviceiPhoneXSMax = 2199023255552, // 41 bits
        
        RFWinClientDeviceiPhoneXR = 549755813888, // 39 bits
        
        RFWinClientDeviceiPhoneSE = 33554432, // 25 bits
        
        RFWinClientDeviceiPad10_2 = 18014398509481984, // 54 bits
        
        RFWinClientDeviceUnknown = 2147483648, // 31 bits
        
        RFWinClientDeviceLocalAudio = 9007199254740992, // 53 bits
        
        RFWinClientDeviceiPhone11 = 17592186044416, // 44 bits
        
        RFWinClientDeviceiPhone11_Pro = 35184372088832, // 45 bits
        
        RFWinClientDeviceiPhone11_Pro_Max = 70368744177664, // 46 bits
        
        RFWinClientDeviceiPhoneSE_2020 = 2251799813685248, // 51 bits
        
        RFWinClientDeviceiPad_2021 = 576460752303423488, // 59 bits
        
        RFWinClientDeviceiPadMini_2021 = 1152921504606846976, // 60 bits
        
        RFWinClientDeviceiPhone12 = 140737488355328, // 47 bits
        
        RFWinClientDeviceiPhone12_Mini = 281474976710656, // 48 bits
        
        RFWinClientDeviceiPhone12_Pro = 562949953421312, // 49 bits
        
        RFWinClientDeviceiPhone12_Pro_Max = 1125899906842624, // 50 bits
        
        RFWinClientDeviceiPhone13 = 4611686018427387904, // 62 bits
        
        RFWinClientDeviceiPhone13Mini = 2305843009213693952, // 61 bits
        
        RFWinClientDeviceiPhone13Pro = 2097152, // 21 bits
        
        RFWinClientDeviceiPhone13ProMax = 4194304, // 22 bits
        
        RFWinClientDeviceiPadAir_2020 = 4503599627370496, // 52 bits
        
        RFWinClientDeviceiPhone14 = 128, // 7 bits
        
        RFWinClientDeviceiPhone14Plus = 256, // 8 bits
        
        RFWinClientDeviceiPhone14Pro = 512, // 9 bits
        
        RFWinClientDeviceiPhone14ProMax = 1024, // 10 bits
        
        RFWinClientDeviceiPadPro10_5 = 4294967296, // 32 bits
        
        RFWinClientDeviceiPadPro11_2018 = 4398046511104, // 42 bits
        
        RFWinClientDeviceiPadPro12_9_2018 = 8796093022208, // 43 bits
    }
    
    /// <summary>
    /// Sequential layout keeps x, y, width and height as four consecutive doubles, 32 bytes in all.
    /// The field order must stay as it is wherever the struct crosses to native code.
    /// </summary>
    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential)]
    public struct RFWinLayoutRect {

        public double x;

        public double y;

        public double width;

        public double height;
    }
    
    /// <summary>
    /// Layout entry for one device, holding current, desired and best rectangles. Context, the
    /// rects and scaleMode are public fields, while emphasizeFactor, fixedScale and screen are
    /// auto-properties, so reflection or binding that reads only properties sees just those three.
    /// Because RFWinLayoutRect is a struct held in fields, device.currentRect.x = 5 changes the
    /// device in place; if the rects became properties, that assignment would stop compiling.
    /// </summary>
    public class RFWinLayoutDevice {

        public int context;

        public RFWinLayoutRect currentRect;

        public RFWinLayoutRect desiredRect;

        public RFWinLayoutRect bestRect;

        public int emphasizeFactor { get; set; }

        public RFWinLayoutScaleMode scaleMode;

        public int fixedScale { get; set; }

        /// <summary>
        /// The screen is a reference, null until assigned, and several devices can point to the
        /// same RFWinLayoutScreen.
        /// </summary>
        public RFWinLayoutScreen screen { get; set; }
    }

    public class RFWinLayoutScreen {

        /// <summary>
        /// Since screen is a shared object, writing screen.rect.width changes the rectangle seen by
        /// every device that refers to that screen.
        /// </summary>
        public RFWinLayoutRect rect;
    }

    /// <summary>
    /// Audio inputs and webcams below have identical members but are separate classes, so one
    /// cannot be passed where the other is expected. LastUpdated stays DateTime.MinValue until set.
    /// </summary>
    public class RFWinAudioInputDevice {

        public string Id { get; set; }

        public string Name { get; set; }

        public string Bus { get; set; }

        public bool IsSelected { get; set; }

        public System.DateTime LastUpdated { get; set; }
    }

    public class RFWinWebcamDevice {

        public string Id { get; set; }

        public string Name { get; set; }

        public string Bus { get; set; }

        public bool IsSelected { get; set; }

        public System.DateTime LastUpdated { get; set; }
    }

    /// <summary>
    /// A network interface with flags for inclusion and priority; the text form below combines its
    /// name and id.
    /// </summary>
    public class RFWinNetworkInterface {

        public string Id { get; set; }

        public string Name { get; set; }

        public bool IsIncluded { get; set; }

        public bool IsPriority { get; set; }

        /// <summary>
        /// For example, Name "Ethernet" and Id "4" give "Ethernet (4)". String concatenation treats
        /// null as empty, so a null Name gives " (4)" instead of throwing.
        /// </summary>
        public override string ToString() {
            return this.Name + " (" + this.Id + ")";
        }
    }
    
    /// <summary>
    /// Stretch is 0, so default(RFWinLayoutScaleMode) is Stretch.
    /// </summary>
    public enum RFWinLayoutScaleMode {
        
        RFWinLayoutScaleModeStretch = 0,
        
        RFWinLayoutScaleModeActual = 1,
        
        RFWinLayoutScaleModeHalf = 2,
    }

    /// <summary>
    /// Unknown is 0 and Other is 12, so a default category reads as Unknown, not Other.
    /// </summary>
    public enum WinDTAlertCategory {
        
        WinDTAlertCategoryUnknown = 0,
        
        WinDTAlertCategoryGeo = 1,
        
        WinDTAlertCategoryMet = 2,
        
        WinDTAlertCategorySafety = 3,
        
        WinDTAlertCategorySecurity = 4,
        
        WinDTAlertCategoryRescue = 5,
        
        WinDTAlertCategoryFire = 6,
        
        WinDTAlertCategoryHealth = 7,
        
        WinDTAlertCategoryEnv = 8,
        
        WinDTAlertCategoryTransport = 9,
        
        WinDTAlertCategoryInfra = 10,
        
        WinDTAlertCategoryCBRNE = 11,
        
        WinDTAlertCategoryOther = 12,
    }

    public enum WinDTAlertDisplayScreenState {
        
        WinDTAlertDisplayScreenStateUnknown = 0,
        
        WinDTAlertDisplayScreenStateOn = 1,
        
        WinDTAlertDisplayScreenStateOff = 2,
    }

    /// <summary>
    /// Unknown is 0, so an unset message type reads as Unknown.
    /// </summary>
    public enum WinDTAlertMessageType {
        
        WinDTAlertMessageTypeUnknown = 0,
        
        WinDTAlertMessageTypeAlert = 1,
        
        WinDTAlertMessageTypeUpdate = 2,
        
        WinDTAlertMessageTypeError = 3,
        
        WinDTAlertMessageTypeCancel = 4,

        WinDTAlertMessageTypeAck = 5,
    }

    /// <summary>
    /// NotSet (0) and Unknown (5) are separate members, and a default value is NotSet. Code that
    /// handles missing severity must therefore check both.
    /// </summary>
    public enum WinDTAlertSeverity {
        
        WinDTAlertSeverityNotSet = 0,
        
        WinDTAlertSeverityExtreme = 1,
        
        WinDTAlertSeveritySevere = 2,
        
        WinDTAlertSeverityModerate = 3,
        
        WinDTAlertSeverityMinor = 4,
        
        WinDTAlertSeverityUnknown = 5,
    }

    /// <summary>
    /// Unknown is 0, so an unset alert status reads as Unknown rather than Actual.
    /// </summary>
    public enum WinDTAlertStatus {
        
        WinDTAlertStatusUnknown = 0,
        
        WinDTAlertStatusActual = 1,
        
        WinDTAlertStatusExercise = 2,
        
        WinDTAlertStatusSystem = 3,
        
        WinDTAlertStatusTest = 4,
        
        WinDTAlertStatusDraft = 5,
    }

    /// <summary>
    /// As with severity, NotSet (0) and Unknown (5) are distinct, and the default is NotSet.
    /// </summary>
    public enum WinDTAlertUrgency {
        
        WinDTAlertUrgencyNotSet = 0,
        
        WinDTAlertUrgencyImmediate = 1,
        
        WinDTAlertUrgencyExpected = 2,
        
        WinDTAlertUrgencyFuture = 3,
        
        WinDTAlertUrgencyPast = 4,
        
        WinDTAlertUrgencyUnknown = 5,
    }

    /// <summary>
    /// This enum numbers the corners 1 to 4 starting at BottomLeft, while
    /// WinDTReceiverOnscreenCodePosition puts Center at 1 and the corners at 2 to 5. Casting one to
    /// the other shifts every position; for example, BottomLeft 1 becomes Center.
    /// </summary>
    public enum WinDTReceiverConnectionInfoPosition {
        
        WinDTReceiverConnectionInfoPositionUnknown = 0,
        
        WinDTReceiverConnectionInfoPositionBottomLeft = 1,
        
        WinDTReceiverConnectionInfoPositionTopLeft = 2,
        
        WinDTReceiverConnectionInfoPositionTopRight = 3,
        
        WinDTReceiverConnectionInfoPositionBottomRight = 4,
    }

    /// <summary>
    /// Disabled is 0, so a default low-profile mode is Disabled.
    /// </summary>
    public enum WinDTReceiverLowProfileMode {
        
        Disabled = 0,
        
        Enabled = 1,
        
        Launch = 2,
    }

    /// <summary>
    /// Center exists only in this position enum, so its value 1 has no counterpart meaning in
    /// WinDTReceiverConnectionInfoPosition.
    /// </summary>
    public enum WinDTReceiverOnscreenCodePosition {
        
        WinDTReceiverOnscreenCodePositionUnknown = 0,
        
        WinDTReceiverOnscreenCodePositionCenter = 1,
        
        WinDTReceiverOnscreenCodePositionBottomLeft = 2,
        
        WinDTReceiverOnscreenCodePositionTopLeft = 3,
        
        WinDTReceiverOnscreenCodePositionTopRight = 4,
        
        WinDTReceiverOnscreenCodePositionBottomRight = 5,
    }
    
    /// <summary>
    /// Values fall into bands: 0 to 2, 10 to 11, 20 to 21, 90 to 99, 110 and 200. Code that tests
    /// ranges instead of members depends on those bands. NoNetworkConnection (94) is declared after
    /// 96, so declaration order is not numeric order.
    /// </summary>
    public enum WinDTReceiverStatus {

        WinDTReceiverStatusNone = 0,

        WinDTReceiverStatusHasCodeNeedsPaired = 1,

        WinDTReceiverStatusPairing = 2,

        WinDTReceiverStatusPairedNotVerified = 10,

        WinDTReceiverStatusPairedNotLinked = 11,
        
        WinDTReceiverStatusPairedAndLinkedNotVerified = 20,
        
        WinDTReceiverStatusPairedAndLinkedToRoom = 21,
        
        WinDTReceiverStatusHasExpiredPairingCode = 90,
        
        WinDTReceiverStatusUnableToAutoPair = 91,
        
        WinDTReceiverStatusReceiverDeleted = 92,
        
        WinDTReceiverStatusBillingExpired = 93,
        
        WinDTReceiverStatusUnableToReachServer = 95,
        
        WinDTReceiverStatusUnableToGeneratePairingCode = 96,
        
        WinDTReceiverStatusNoNetworkConnection = 94,
        
        WinDTReceiverStatusErrorUnknown = 99,
        
        WinDTReceiverStatusGeneratingPairingCode = 110,
        
        WinDTReceiverStatusShowingAlert = 200,
    }
    
    /// <summary>
    /// Unknown is 0, and the four known kinds run from 1 to 4.
    /// </summary>
    public enum WinDTSignageContentType {
        
        WinDTSignageContentTypeUnknown = 0,
        
        WinDTSignageContentTypeWebsite = 1,
        
        WinDTSignageContentTypeImage = 2,
        
        WinDTSignageContentTypeVideo = 3,
        
        WinDTSignageContentTypeGIF = 4,
    }
}

namespace Squirrels {
    
    /// <summary>
    /// Phoning home and validation each report success and failure separately. Only validation
    /// success carries data: the key and a one-byte marshaled bool.
    /// </summary>
    public interface ISQLicenseValidationCallback {
        
        void SQLicensePhoneHomeDidSucceedCallback();
        
        void SQLicensePhoneHomeDidFailCallback();
        
        void SQLicenseValidateDidSucceedCallback(string key, [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)] bool isBlacklisted);
        
        void SQLicenseValidateDidFailCallback();
    }
}
namespace Squirrels {
    
    /// <summary>
    /// Off is -1, below E at 0, and values rise to V at 4, so any numeric ordering of levels places
    /// Off beneath every other level.
    /// </summary>
    public enum LogLevel {

        Off = -1,

        E = 0,

        W = 1,

        I = 2,

        D = 3,

        V = 4,
    }
}

namespace Squirrels {
    
    /// <summary>
    /// Plain record of a remote device. The connection date and time are kept as two separate
    /// strings, and nothing here parses or checks them.
    /// </summary>
    public class RFRemoteDevice {
        
        public int remoteId;
        
        /// -------------------------------------------------------------------
        /// <summary>
        /// Name of the remote device
        /// </summary>
        public string Name;
        
        /// -------------------------------------------------------------------
        /// <summary>
        /// Date the device connected
        /// </summary>
        public string ConnectedDate;
        
        /// -------------------------------------------------------------------
        /// <summary>
        /// Time the device connected
        /// </summary>
        public string ConnectedTime;
    }
} // namespace Squirrels

namespace google.protobuf {


    /// <summary>
    /// Sequential layout with Size=136 makes the runtime reserve 136 bytes even though only one
    /// 8-byte field is declared, so stored or passed values have the full native size.
    /// NativeCppClassAttribute marks it as a native C++ type. With a single private field and no
    /// members, managed code can hold or pass it but cannot read it.
    /// </summary>
    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=136)]
    [System.Runtime.CompilerServices.NativeCppClassAttribute()]
    internal struct Arena {

        /// <summary>
        /// The field covers bytes 0 to 7, and the other 128 of the 136 bytes have no name.
        /// </summary>
        private long _position_0_8;
    }
} // namespace google.protobuf

namespace google.protobuf {
    /// <summary>
    /// Same opaque pattern at 80 bytes, leaving 72 bytes beyond the declared field.
    /// </summary>
    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=80)]
    [System.Runtime.CompilerServices.NativeCppClassAttribute()]
    internal struct ArenaOptions {

        private long _position_0_8;
    }
} // namespace google.protobuf

namespace google.protobuf {


    /// <summary>
    /// Here Size is 8, equal to the one declared long, so the field spans the whole struct.
    /// </summary>
    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=8)]
    [System.Runtime.CompilerServices.NativeCppClassAttribute()]
    internal struct Closure {

        private long _position_0_8;
    }
} // namespace google.protobuf

namespace extensions.core_api.cast_channel {

    /// <summary>
    /// UnsafeValueTypeAttribute tells the runtime that this 40-byte value holds an unsafe buffer,
    /// so locals of the type get buffer-overrun checks. Otherwise it follows the same opaque
    /// pattern.
    /// </summary>
    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=40)]
    [System.Runtime.CompilerServices.UnsafeValueTypeAttribute()]
    [System.Runtime.CompilerServices.NativeCppClassAttribute()]
    internal struct AuthChallenge {

        private long _position_0_8;
    }
} // namespace extensions.core_api.cast_channel

namespace extensions.core_api.cast_channel {

    /// <summary>
    /// Each ...DefaultTypeInternal struct in this namespace has the same Size as the struct it is
    /// named after: 40, 32, 88, 72 and 48 bytes. They remain distinct types.
    /// </summary>
    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=40)]
    [System.Runtime.CompilerServices.UnsafeValueTypeAttribute()]
    [System.Runtime.CompilerServices.NativeCppClassAttribute()]
    internal struct AuthChallengeDefaultTypeInternal {

        private long _position_0_8;
    }
} // namespace extensions.core_api.cast_channel

namespace extensions.core_api.cast_channel {

    /// <summary>
    /// 32 bytes, of which 24 lie beyond the declared field.
    /// </summary>
    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=32)]
    [System.Runtime.CompilerServices.UnsafeValueTypeAttribute()]
    [System.Runtime.CompilerServices.NativeCppClassAttribute()]
    internal struct AuthError {

        private long _position_0_8;
    }
} // namespace extensions.core_api.cast_channel

namespace extensions.core_api.cast_channel {

    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=32)]
    [System.Runtime.CompilerServices.UnsafeValueTypeAttribute()]
    [System.Runtime.CompilerServices.NativeCppClassAttribute()]
    internal struct AuthErrorDefaultTypeInternal {

        private long _position_0_8;
    }
} // namespace extensions.core_api.cast_channel

namespace extensions.core_api.cast_channel {

    /// <summary>
    /// 88 bytes, of which 80 lie beyond the declared field.
    /// </summary>
    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=88)]
    [System.Runtime.CompilerServices.UnsafeValueTypeAttribute()]
    [System.Runtime.CompilerServices.NativeCppClassAttribute()]
    internal struct AuthResponse {

        private long _position_0_8;
    }
} // namespace extensions.core_api.cast_channel

namespace extensions.core_api.cast_channel {

    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=88)]
    [System.Runtime.CompilerServices.UnsafeValueTypeAttribute()]
    [System.Runtime.CompilerServices.NativeCppClassAttribute()]
    internal struct AuthResponseDefaultTypeInternal {

        private long _position_0_8;
    }
} // namespace extensions.core_api.cast_channel

namespace extensions.core_api.cast_channel {

    /// <summary>
    /// 72 bytes, of which 64 lie beyond the declared field.
    /// </summary>
    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=72)]
    [System.Runtime.CompilerServices.UnsafeValueTypeAttribute()]
    [System.Runtime.CompilerServices.NativeCppClassAttribute()]
    internal struct CastMessage {

        private long _position_0_8;
    }
} // namespace extensions.core_api.cast_channel

namespace extensions.core_api.cast_channel {

    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=72)]
    [System.Runtime.CompilerServices.UnsafeValueTypeAttribute()]
    [System.Runtime.CompilerServices.NativeCppClassAttribute()]
    internal struct CastMessageDefaultTypeInternal {

        private long _position_0_8;
    }
} // namespace extensions.core_api.cast_channel

namespace extensions.core_api.cast_channel {

    /// <summary>
    /// 48 bytes, of which 40 lie beyond the declared field.
    /// </summary>
    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=48)]
    [System.Runtime.CompilerServices.UnsafeValueTypeAttribute()]
    [System.Runtime.CompilerServices.NativeCppClassAttribute()]
    internal struct DeviceAuthMessage {

        private long _position_0_8;
    }
} // namespace extensions.core_api.cast_channel

namespace extensions.core_api.cast_channel {

    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=48)]
    [System.Runtime.CompilerServices.UnsafeValueTypeAttribute()]
    [System.Runtime.CompilerServices.NativeCppClassAttribute()]
    internal struct DeviceAuthMessageDefaultTypeInternal {

        private long _position_0_8;
    }
} // namespace extensions.core_api.cast_channel

namespace Squirrels.Native {


    /// <summary>
    /// Unlike the cast_channel structs, this one is public and so visible outside its assembly. It
    /// is still opaque, at 136 bytes.
    /// </summary>
    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=136)]
    [System.Runtime.CompilerServices.UnsafeValueTypeAttribute()]
    [System.Runtime.CompilerServices.NativeCppClassAttribute()]
    public struct APApplication {

        private long _position_0_8;
    }
} // namespace Squirrels.Native

namespace Squirrels.Native {


    /// <summary>
    /// A public opaque struct of 64 bytes.
    /// </summary>
    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=64)]
    [System.Runtime.CompilerServices.UnsafeValueTypeAttribute()]
    [System.Runtime.CompilerServices.NativeCppClassAttribute()]
    public struct APDisplay {

        private long _position_0_8;
    }
} // namespace Squirrels.Native

namespace Squirrels.Native {


    /// <summary>
    /// 16 bytes with one int declared, which leaves room for four 4-byte values, only the first of
    /// them named.
    /// </summary>
    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
    [System.Runtime.CompilerServices.NativeCppClassAttribute()]
    public struct APRect {

        private int _position_0_4; // 4 bytes at position 0x0
    }
} // namespace Squirrels.Native
namespace Squirrels.Capture {

    /// <summary>
    /// At 552 bytes this is the largest struct here, with 544 bytes beyond its declared field. It
    /// carries UnsafeValueTypeAttribute, unlike WindowsCapture.
    /// </summary>
    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=552)]
    [System.Runtime.CompilerServices.UnsafeValueTypeAttribute()]
    [System.Runtime.CompilerServices.NativeCppClassAttribute()]
    internal struct DesktopDuplicationCapture {

        private long _position_0_8;
    }
} // namespace Squirrels.Capture

namespace Squirrels.Capture {

    /// <summary>
    /// A 72-byte opaque struct without buffer-overrun marking.
    /// </summary>
    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=72)]
    [System.Runtime.CompilerServices.NativeCppClassAttribute()]
    internal struct WindowsCapture {

        private long _position_0_8;
    }
} // namespace Squirrels.Capture
namespace Windows.Foundation.Numerics {


    /// <summary>
    /// 8 bytes is two floats, of which only the first is declared.
    /// </summary>
    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=8)]
    [System.Runtime.CompilerServices.NativeCppClassAttribute()]
    internal struct float2 {

        private float _position_0_4; // 4 bytes at position 0x0
    }
} // namespace Windows.Foundation.Numerics

namespace Windows.Foundation.Numerics {


    /// <summary>
    /// 12 bytes is three floats.
    /// </summary>
    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=12)]
    [System.Runtime.CompilerServices.NativeCppClassAttribute()]
    internal struct float3 {

        private float _position_0_4; // 4 bytes at position 0x0
    }
} // namespace Windows.Foundation.Numerics

namespace Windows.Foundation.Numerics {


    /// <summary>
    /// 24 bytes is six floats.
    /// </summary>
    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=24)]
    [System.Runtime.CompilerServices.NativeCppClassAttribute()]
    internal struct float3x2 {

        private float _position_0_4; // 4 bytes at position 0x0
    }
} // namespace Windows.Foundation.Numerics

namespace Windows.Foundation.Numerics {


    /// <summary>
    /// 16 bytes is four floats.
    /// </summary>
    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
    [System.Runtime.CompilerServices.NativeCppClassAttribute()]
    internal struct float4 {

        private float _position_0_4; // 4 bytes at position 0x0
    }
} // namespace Windows.Foundation.Numerics

namespace Windows.Foundation.Numerics {


    /// <summary>
    /// 64 bytes is sixteen floats.
    /// </summary>
    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=64)]
    [System.Runtime.CompilerServices.NativeCppClassAttribute()]
    internal struct float4x4 {

        private float _position_0_4; // 4 bytes at position 0x0
    }
} // namespace Windows.Foundation.Numerics

namespace Windows.Foundation.Numerics {


    /// <summary>
    /// 16 bytes is four floats, the same size as float4 but a separate type.
    /// </summary>
    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
    [System.Runtime.CompilerServices.NativeCppClassAttribute()]
    internal struct plane {

        private float _position_0_4; // 4 bytes at position 0x0
    }
} // namespace Windows.Foundation.Numerics

namespace Windows.Foundation.Numerics {


    /// <summary>
    /// 16 bytes is four floats; same size as float4 and plane, but the three cannot be used in
    /// place of one another.
    /// </summary>
    [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
    [System.Runtime.CompilerServices.NativeCppClassAttribute()]
    internal struct quaternion {

        private float _position_0_4; // 4 bytes at position 0x0
    }
} // namespace Windows.Foundation.Numerics
