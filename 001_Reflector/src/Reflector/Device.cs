/*
 * Keeps what the app knows about one sender beside its RFWinClientConnection, and turns the
 * server's device codes into the app's own device types, categories, cast ratios and display
 * names. A Device made with the parameterless constructor has no connection and carries only
 * remembered data. One made from a connection reads most facts live through the Client*
 * properties, each of which falls back to a fixed value when the connection is null. Every
 * settable property raises NotifyPropertyChanged from SquirrelsBaseClass so that bound views
 * refresh. The category of a connected device is found in two steps:
 * GetDeviceTypeWithClientDeviceType maps the server code to a DeviceTypes value, then
 * GetDeviceCategoryByType maps that to a category. The ids used to remember a sender come from
 * GetPossibleIds.
 */
using System.Runtime.CompilerServices;
using RFServerWrapper;
using SquirrelsWPFObjects;

namespace Reflector
{
    /// <summary>
    /// A sender connected to Reflector (or one it remembers from an earlier session): the state the app keeps
    /// about it beside its RFWinClientConnection. The Client* properties read the connection as it is now.
    /// </summary>
    public class Device : SquirrelsBaseClass
    {
        /// <summary>
        /// Log tag passed to Squirrels.Logger; in this class only UpdateName logs with it.
        /// </summary>
        private const string TAG = "RFDevice";

        #region Enums

        /// <summary>
        /// Never stored in this class: DeviceCategory works it out from the connection's type on
        /// each read, and GetDefaultDeviceTypeByCategory maps a category back to one representative
        /// type.
        /// </summary>
        public enum DeviceCategories
        {
            Unknown,
            iPhone,
            iPad,
            Android,
            Desktop,
            Webcam,
            LocalDisplay
        }

        /// <summary>
        /// A new device starts at ConnectingWaitingForDefaultVisibility, the field's initial value;
        /// this class itself never moves it on.
        /// </summary>
        public enum DeviceStates
        {
            ConnectingWaitingForDefaultVisibility,
            FullyConnected,
            Mirroring,
            StreamingVideo
        }

        /// <summary>The kinds of device a frame is drawn for, in the order the frame menus list them.</summary>
        public enum DeviceTypes
        {
            /// <summary>
            /// First member, so it is also the default value; GetDeviceTypeWithClientDeviceType
            /// returns it for any server code it does not list.
            /// </summary>
            Unknown,
            /// <summary>
            /// Returned for the server's None, frameless content and local audio codes, and shown
            /// by GetDeviceTypeName as "None".
            /// </summary>
            DeviceTypeNone,
            iPhone4s,
            iPhone5,
            iPhone5c,
            iPhone5s,
            iPhoneSe,
            iPhone6s,
            iPhone6sPlus,
            iPhone7,
            iPhone7Plus,
            iPhone8,
            iPhone8Plus,
            iPhoneSE_2020,
            iPhoneX,
            iPhoneXS,
            iPhoneXSMax,
            iPhoneXR,
            iPhone11,
            iPhone11Pro,
            iPhone11ProMax,
            iPhone12mini,
            iPhone12,
            iPhone12Pro,
            iPhone12ProMax,
            iPhone13mini,
            iPhone13,
            iPhone13Pro,
            iPhone13ProMax,
            iPhone14,
            iPhone14Plus,
            iPhone14Pro,
            iPhone14ProMax,
            iPhone15,
            iPhone15Plus,
            iPhone15Pro,
            iPhone15ProMax,
            iPhone16,
            iPhone16Plus,
            iPhone16Pro,
            iPhone16ProMax,
            /// <summary>
            /// Position matters: in GetDeviceCategoryByType every member not listed in its switch
            /// counts as DeviceCategories.iPad if it is at or after this one and as
            /// DeviceCategories.iPhone if it is before it. A new phone type therefore goes above
            /// this line and a new tablet type below it.
            /// </summary>
            iPad,
            iPadmini,
            iPadAir,
            iPadPro9_7,
            iPadPro,
            iPadPro10_5,
            iPad10_2,
            iPadPro11_2018,
            iPadPro12_9_2018,
            iPadAir_2020,
            iPad_2021,
            iPadmini_2021,
            /// <summary>
            /// The members from here to PixelC must each be named in GetDeviceCategoryByType's
            /// Android case. Any that is left out falls into that method's default branch and,
            /// because it sits after iPad, is counted as DeviceCategories.iPad.
            /// </summary>
            GalaxyPhone,
            GalaxyS8,
            GalaxyTab,
            NexusPhone,
            Pixel,
            Pixel2,
            Pixel2XL,
            PixelC,
            MacDesktop,
            PCDesktop,
            Webcam,
            LocalDisplay
        }

        /// <summary>
        /// A device starts at NotYetPrompted (the field's initial value) until the prompt result is
        /// set.
        /// </summary>
        public enum PromptResults
        {
            NotYetPrompted,
            ApprovedAndShown,
            ApprovedAndHidden,
            Disconnected
        }

        #endregion

        #region Fields

        /// <summary>
        /// Null for a device built only from remembered data. Every Client* getter, Id,
        /// DeviceCategory and UpdateName check for this before they touch the connection.
        /// </summary>
        private RFWinClientConnection _Client;
        /// <summary>
        /// Id returns this only while there is no connection; with a connection, Id is worked out
        /// again on each read and this value is ignored.
        /// </summary>
        private string _Id;
        /// <summary>
        /// Null until a connection gives a name. The Name getter then falls back to RememberedName.
        /// </summary>
        private string _Name;
        private DeviceFrame _Frame;
        private bool _IsDeviceEmphasized;
        /// <summary>
        /// The connection constructor replaces this initial true with ReflectorSettings.ShowFrame.
        /// </summary>
        private bool _IsFrameShown = true;
        private bool _IsRecording;
        private DeviceStates _DeviceState = DeviceStates.ConnectingWaitingForDefaultVisibility;
        private PromptResults _PromptResult = PromptResults.NotYetPrompted;
        /// <summary>
        /// The connection constructor replaces this initial stretch mode with
        /// ReflectorSettings.DefaultScale.
        /// </summary>
        private RFWinLayoutScaleMode _Scaling = RFWinLayoutScaleMode.RFWinLayoutScaleModeStretch;
        private string _AudioAlbum;
        private string _AudioArtist;
        private string _AudioTrackName;
        // Image sources are kept as object so that this class loads where WPF is absent (only the properties name the type)
        private object _AlbumArtworkImageSource;
        private object _PreviewImageSource;
        private double _VideoPosition;
        private RFServerWrapperAirPlayHTTPVideoClientState _VideoState = RFServerWrapperAirPlayHTTPVideoClientState.RFServerWrapperAirPlayHTTPVideoClientStateInitial;

        #endregion

        #region Constructors

        /// <summary>A device known only from the remembered-device data.</summary>
        public Device()
        {
            // NaN stands for "no remembered window position". ToString prints it as NaN when the
            // REMEMBERED details are asked for.
            RememberedDeviceWindowLeft = double.NaN;
            RememberedDeviceWindowTop = double.NaN;
        }

        /// <summary>A device for a sender that has just connected; scaling and frame follow the current defaults.</summary>
        public Device(RFWinClientConnection clientConnection) : this()
        {
            // A null connection is accepted. The name then stays null, so Name falls back to
            // RememberedName, but scaling and frame visibility are still taken from the settings
            // below.
            _Client = clientConnection;
            if (clientConnection != null)
            {
                _Name = clientConnection.Name;
                _IsDeviceEmphasized = clientConnection.IsEmphasized;
            }
            // These values come from the settings at the moment the sender connects, not from
            // anything remembered about the device. Remembered values must be written afterwards
            // through Scaling and IsFrameShown.
            _Scaling = ReflectorSettings.DefaultScale;
            _IsFrameShown = ReflectorSettings.ShowFrame;
        }

        #endregion

        #region Properties - connection

        public RFWinClientConnection Client
        {
            get { return _Client; }
            // Raises ClientIndex and ClientIsVisible along with Client because both read through
            // the new connection. The other Client* properties get no notification here, so
            // bindings to them keep their old values until something else raises them.
            set
            {
                _Client = value;
                NotifyPropertyChanged("Client");
                NotifyPropertyChanged("ClientIndex");
                NotifyPropertyChanged("ClientIsVisible");
            }
        }

        public RFWinClientDeviceType ClientConnectionDeviceType
        {
            // Falls back to RFWinClientDeviceUnknown. GetPossibleIds treats that value, like 0, as
            // "no type" and builds no type-and-name id.
            get { return _Client == null ? RFWinClientDeviceType.RFWinClientDeviceUnknown : _Client.DeviceType; }
        }

        public double ClientCurrentHeight
        {
            get { return _Client == null ? 0 : _Client.Height; }
        }

        public double ClientCurrentWidth
        {
            get { return _Client == null ? 0 : _Client.Width; }
        }

        public RFServerWrapperCurrentlyStreaming ClientCurrentlyStreaming
        {
            // The connection's value is cast straight to the wrapper enum. Without a connection it
            // reports that nothing is streaming, which makes
            // ClientIsVisibleAndIsNotStreamingAudioOnly depend on visibility alone.
            get { return _Client == null ? RFServerWrapperCurrentlyStreaming.RFServerWrapperCurrentlyStreamingNothing : (RFServerWrapperCurrentlyStreaming)_Client.CurrentlyStreaming; }
        }

        public string ClientDeviceFrameString
        {
            get { return _Client == null ? null : _Client.DeviceFrameString; }
        }

        public RFServerWrapperDeviceOrientation ClientForcedOrientation
        {
            get { return _Client == null ? RFServerWrapperDeviceOrientation.RFServerWrapperDeviceOrientationUnknown : (RFServerWrapperDeviceOrientation)_Client.ForcedOrientation; }
        }

        public bool ClientHasMirroringPixelBuffer
        {
            get { return _Client != null && _Client.MirroringHasPixelBuffer; }
        }

        public bool ClientHasVideoPixelBuffer
        {
            get { return _Client != null && _Client.VideoHasPixelBuffer; }
        }

        /// <summary>
        /// -1 marks a device without a connection; ToString prints this number as it is.
        /// </summary>
        public int ClientIndex
        {
            get { return _Client == null ? -1 : _Client.Index; }
        }

        /// <summary>Whether the sender is shown; setting it records a visibility change made on this side.</summary>
        public bool ClientIsVisible
        {
            get { return _Client != null && _Client.IsVisible; }
            // Without a connection the value is dropped and no notification is raised. With one,
            // the combined audio-only property is notified as well, because it reads this value.
            set
            {
                if (_Client != null)
                {
                    _Client.IsVisible = value;
                    NotifyPropertyChanged("ClientIsVisible");
                    NotifyPropertyChanged("ClientIsVisibleAndIsNotStreamingAudioOnly");
                }
            }
        }

        public bool ClientIsVisibleAndIsNotStreamingAudioOnly
        {
            // False whenever there is no connection, because ClientIsVisible is false then. No
            // notification for it is raised when the streaming kind changes, only when visibility
            // is set here.
            get { return ClientIsVisible && ClientCurrentlyStreaming != RFServerWrapperCurrentlyStreaming.RFServerWrapperCurrentlyStreamingAudio; }
        }

        public RFServerWrapperDeviceOrientation ClientOrientation
        {
            get { return _Client == null ? RFServerWrapperDeviceOrientation.RFServerWrapperDeviceOrientationUnknown : (RFServerWrapperDeviceOrientation)_Client.Orientation; }
        }

        public int ClientScaleMode
        {
            get { return _Client == null ? 0 : _Client.ScaleMode; }
        }

        #endregion

        #region Properties - device

        public DeviceCategories DeviceCategory
        {
            // Takes two mappings. For example, RFWinClientDeviceCast18_5_9 gives
            // DeviceTypes.GalaxyS8, which gives Android; a server code missing from the first
            // switch gives DeviceTypes.Unknown and so the Unknown category.
            get { return _Client == null ? DeviceCategories.Unknown : GetDeviceCategoryByType(GetDeviceTypeWithClientDeviceType(_Client.DeviceType)); }
        }

        public DeviceStates DeviceState
        {
            get { return _DeviceState; }
            set
            {
                _DeviceState = value;
                NotifyPropertyChanged("DeviceState");
            }
        }

        public DeviceFrame Frame
        {
            get { return _Frame; }
            set
            {
                _Frame = value;
                NotifyPropertyChanged("Frame");
            }
        }

        /// <summary>The id the device is remembered under: its client id, else its type and name id.</summary>
        public string Id
        {
            // A connected device is identified by its client id when it has one, else by its
            // type-and-name id. For example, a Mac named " Studio " with no usable client id gets
            // "MAC:Studio". If neither id exists the result is null.
            get
            {
                if (_Client == null)
                {
                    return _Id;
                }
                string clientId;
                string typeAndNameId;
                GetPossibleIds(out clientId, out typeAndNameId);
                return clientId ?? typeAndNameId;
            }
            set { _Id = value; }
        }

        /// <summary>A device with no connection on the server behind it.</summary>
        public bool IsDebugDevice
        {
            // Also true for every device made from remembered data with the parameterless
            // constructor, since only the connection decides it.
            get { return _Client == null; }
        }

        public bool IsDeviceEmphasized
        {
            get { return _IsDeviceEmphasized; }
            set
            {
                _IsDeviceEmphasized = value;
                NotifyPropertyChanged("IsDeviceEmphasized");
            }
        }

        public bool IsFrameShown
        {
            get { return _IsFrameShown; }
            set
            {
                _IsFrameShown = value;
                NotifyPropertyChanged("IsFrameShown");
            }
        }

        public bool IsRecording
        {
            get { return _IsRecording; }
            set
            {
                _IsRecording = value;
                NotifyPropertyChanged("IsRecording");
            }
        }

        public bool IsWebcam
        {
            // Goes through DeviceCategory, so it is false for a device without a connection even
            // if its frame is a webcam frame.
            get { return DeviceCategory == DeviceCategories.Webcam; }
        }

        /// <summary>The sender's name; for a remembered device, the name it was remembered with.</summary>
        public string Name
        {
            // A name set from the connection wins; a null connection name falls back to the
            // remembered one.
            get { return _Name ?? RememberedName; }
            // Private so that only UpdateName can change it after construction. The setter raises
            // the Name notification that the constructor's direct field write skips.
            private set
            {
                _Name = value;
                NotifyPropertyChanged("Name");
            }
        }

        public int PreFullScreenClientScaleMode { get; set; }

        public RFWinLayoutScaleMode Scaling
        {
            get { return _Scaling; }
            set
            {
                _Scaling = value;
                NotifyPropertyChanged("Scaling");
            }
        }

        /// <summary>Set when the sender switches to or from frameless content: true hides the frame, false brings it back.</summary>
        public bool? SwitchForFrameLessContent { get; set; }

        public bool WindowShouldWaitForPixelBuffer { get; set; }

        #endregion

        #region Properties - prompt and remembered data

        public bool IsPromptResultRemembered { get; set; }

        public PromptResults PromptResult
        {
            get { return _PromptResult; }
            set
            {
                _PromptResult = value;
                NotifyPropertyChanged("PromptResult");
            }
        }

        public bool RememberedDataRecovered { get; set; }

        public double RememberedDeviceWindowLeft { get; set; }

        public double RememberedDeviceWindowTop { get; set; }

        public string RememberedName { get; set; }

        public bool UnableToAddToRememberedDevicesPreviously { get; set; }

        #endregion

        #region Properties - media

        public System.Windows.Media.ImageSource AlbumArtworkImageSource
        {
            // The field is typed as object, so the cast with "as" turns the stored value back into
            // an ImageSource. A null stored value reads as null.
            get { return _AlbumArtworkImageSource as System.Windows.Media.ImageSource; }
            set
            {
                _AlbumArtworkImageSource = value;
                NotifyPropertyChanged("AlbumArtworkImageSource");
            }
        }

        public string AudioAlbum
        {
            get { return _AudioAlbum; }
            set
            {
                _AudioAlbum = value;
                NotifyPropertyChanged("AudioAlbum");
            }
        }

        public string AudioArtist
        {
            get { return _AudioArtist; }
            set
            {
                _AudioArtist = value;
                NotifyPropertyChanged("AudioArtist");
            }
        }

        public string AudioTrackName
        {
            get { return _AudioTrackName; }
            set
            {
                _AudioTrackName = value;
                NotifyPropertyChanged("AudioTrackName");
            }
        }

        public System.Windows.Media.ImageSource PreviewImageSource
        {
            get { return _PreviewImageSource as System.Windows.Media.ImageSource; }
            set
            {
                _PreviewImageSource = value;
                NotifyPropertyChanged("PreviewImageSource");
            }
        }

        public double VideoPosition
        {
            get { return _VideoPosition; }
            set
            {
                _VideoPosition = value;
                NotifyPropertyChanged("VideoPosition");
            }
        }

        public RFServerWrapperAirPlayHTTPVideoClientState VideoState
        {
            get { return _VideoState; }
            set
            {
                _VideoState = value;
                NotifyPropertyChanged("VideoState");
            }
        }

        #endregion

        #region Instance Methods

        /// <summary>
        /// The ids a sender is known by: its client id (the hardware id or MAC address the server reports) and the
        /// id made of its type and name, which the sender announces on the network. Null where one is not known.
        /// </summary>
        public void GetPossibleIds(out string clientId, out string typeAndNameId)
        {
            // Both outputs are cleared first so that every early return leaves them null rather
            // than unset.
            clientId = null;
            typeAndNameId = null;
            if (_Client == null)
            {
                return;
            }

            // The id is trimmed before it is checked, so an all-blank id counts as missing. An id
            // equal to App.UNKNOWNDEVICEID is also treated as missing, and clientId stays null.
            string id = _Client.Id == null ? null : _Client.Id.Trim();
            if (!string.IsNullOrEmpty(id) && id != App.UNKNOWNDEVICEID)
            {
                clientId = id;
            }

            RFWinClientDeviceType clientDeviceType = _Client.DeviceType;
            // Needs a non-blank name and a type that is neither RFWinClientDeviceUnknown nor 0.
            // The enum name loses its RFWinClientDevice prefix and is upper-cased, while the name
            // is only trimmed. For example, RFWinClientDevicePC with name " Office " gives
            // "PC:Office".
            if (!string.IsNullOrWhiteSpace(_Client.Name) && clientDeviceType != RFWinClientDeviceType.RFWinClientDeviceUnknown && clientDeviceType != 0)
            {
                typeAndNameId = clientDeviceType.ToString().Replace("RFWinClientDevice", "").ToUpperInvariant() + ":" + _Client.Name.Trim();
            }
        }

        /// <summary>
        /// The ids used to recognise a sender again in this session: the hardware (cell) id, the network id and the
        /// MAC address. The connection reports one client id, a MAC address or a hardware id, and no address of its
        /// own, so the network slot holds the type and name id the sender announces.
        /// </summary>
        public void GetPossibleIds(out string cell, out string ip, out string mac)
        {
            string clientId;
            // The type-and-name id goes straight into the ip output. Only the client id is sorted
            // further below.
            GetPossibleIds(out clientId, out ip);
            cell = null;
            mac = null;
            if (clientId == null)
            {
                return;
            }
            // A MAC-shaped id is normalised to colons and upper case, for example
            // "0a-1b-2c-3d-4e-5f" becomes "0A:1B:2C:3D:4E:5F". Any other client id goes to cell
            // unchanged. With no connection, all three outputs are null.
            if (IsMacAddress(clientId))
            {
                mac = clientId.Replace('-', ':').ToUpperInvariant();
            }
            else
            {
                cell = clientId;
            }
        }

        public override string ToString()
        {
            return ToString(null);
        }

        /// <summary>
        /// The device for the log. details names what to add beside name, index, id and type:
        /// PROMPT (the prompt result), FRAME (the frame) or REMEMBERED (everything remembered about it).
        /// </summary>
        public string ToString(string details)
        {
            // A null details value acts like an empty one. Matching is by case-insensitive
            // substring, so "frame,prompt" turns on both sections, and REMEMBERED turns on every
            // section.
            string upperDetails = details == null ? "" : details.ToUpperInvariant();
            bool remembered = upperDetails.Contains("REMEMBERED");
            // Read once because Id works out the ids again on each read when there is a
            // connection.
            string id = Id;

            // Empty or null name and id print as "[null]". The type is the connection's type with
            // its prefix removed, and it is RFWinClientDeviceUnknown's short form when there is no
            // connection.
            string text = "Name: " + (string.IsNullOrEmpty(Name) ? "[null]" : Name)
                + ", Index: " + ClientIndex.ToString()
                + ", Id: " + (string.IsNullOrEmpty(id) ? "[null]" : id)
                + ", Type: " + ClientConnectionDeviceType.ToString().Replace("RFWinClientDevice", "");
            if (remembered || upperDetails.Contains("PROMPT"))
            {
                text += ", PromptResult: " + PromptResult.ToString() + (IsPromptResultRemembered ? " (remembered)" : "");
            }
            if (remembered || upperDetails.Contains("FRAME"))
            {
                // The null check must come first: GetFrameDescription is the only place that
                // touches the frame's members, and it is called only when a frame exists.
                text += ", Frame: " + (_Frame == null ? "[null]" : GetFrameDescription());
            }
            if (remembered)
            {
                // Both window coordinates print as NaN for a device that never had a remembered
                // position.
                text += ", Scaling: " + Scaling.ToString().Replace("RFWinLayoutScaleMode", "")
                    + ", WindowPosition: " + RememberedDeviceWindowLeft.ToString() + ", " + RememberedDeviceWindowTop.ToString();
            }
            return text;
        }

        /// <summary>Takes the sender's name again after it changed.</summary>
        public void UpdateName()
        {
            // A device without a connection keeps whatever Name already gives, usually the
            // remembered name.
            if (_Client == null)
            {
                return;
            }
            Squirrels.Logger.V(TAG, "[UX] Device " + ClientIndex.ToString() + " name updated to " + (_Client.Name ?? "[null]"));
            // Goes through the private setter so that bindings are notified. If the connection's
            // name is null, Name goes back to RememberedName.
            Name = _Client.Name;
        }

        // Kept apart so that a device without a frame never loads the frame class (which needs WPF).
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetFrameDescription()
        {
            return _Frame.DeviceType.ToString() + " " + _Frame.FrameColor.ToString() + " " + _Frame.CastRatio.ToString();
        }

        private static bool IsMacAddress(string id)
        {
            // Splits on both ':' and '-', so mixed separators also pass. There must be exactly six
            // parts, each two hex digits. "00:1A:2B:3C:4D:5E" passes, while "001A2B3C4D5E" gives a
            // single part and fails.
            string[] parts = id.Split(':', '-');
            if (parts.Length != 6)
            {
                return false;
            }
            foreach (string part in parts)
            {
                int value;
                if (part.Length != 2 || !int.TryParse(part, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out value))
                {
                    return false;
                }
            }
            return true;
        }

        #endregion

        #region Static Methods

        public static CastDeviceRatio GetCastDeviceRatioByClientDeviceType(RFWinClientDeviceType rfWinClientDeviceType)
        {
            // The result's values are the ratio bits themselves, for example
            // RFWinClientDeviceCast4_3 gives FourThree, which is the same value. Non-cast codes,
            // and the 18.5:9, 18:9 and 64:45 codes, return Default, the any-ratio value.
            switch (rfWinClientDeviceType)
            {
                case RFWinClientDeviceType.RFWinClientDeviceCast4_3:
                    return CastDeviceRatio.FourThree;
                case RFWinClientDeviceType.RFWinClientDeviceCast3_2:
                    return CastDeviceRatio.ThreeTwo;
                case RFWinClientDeviceType.RFWinClientDeviceCastUnknown: // shown like the most common ratio
                case RFWinClientDeviceType.RFWinClientDeviceCast16_9:
                    return CastDeviceRatio.SixteenNine;
                case RFWinClientDeviceType.RFWinClientDeviceCast16_10:
                    return CastDeviceRatio.SixteenTen;
                case RFWinClientDeviceType.RFWinClientDeviceCast5_3:
                    return CastDeviceRatio.FiveThree;
                default:
                    return CastDeviceRatio.Default;
            }
        }

        /// <summary>The ratio as the frame names show it ("16:9"); empty for a frame made for any ratio.</summary>
        public static string GetCastRatioString(CastDeviceRatio castDeviceRatio)
        {
            // The cases use the alias names, and each shares a value with its R member. Default,
            // None, R4096 and the other aliases of R4096 all fall to the empty string. For
            // example, RFWinClientDeviceCastUnknown goes through
            // GetCastDeviceRatioByClientDeviceType to SixteenNine and is shown as "16:9".
            switch (castDeviceRatio)
            {
                case CastDeviceRatio.FourThree:
                    return "4:3";
                case CastDeviceRatio.ThreeTwo:
                    return "3:2";
                case CastDeviceRatio.SixteenNine:
                    return "16:9";
                case CastDeviceRatio.SixteenTen:
                    return "16:10";
                case CastDeviceRatio.FiveThree:
                    return "5:3";
                default:
                    return "";
            }
        }

        public static DeviceTypes GetDefaultDeviceTypeByCategory(DeviceCategories deviceCategory)
        {
            // Gives one representative type for each category, for use when only a category is
            // known. The Unknown category, or any other value, gives DeviceTypes.Unknown.
            switch (deviceCategory)
            {
                case DeviceCategories.iPhone:
                    return DeviceTypes.iPhone14;
                case DeviceCategories.iPad:
                    return DeviceTypes.iPadAir_2020;
                case DeviceCategories.Android:
                    return DeviceTypes.GalaxyS8;
                case DeviceCategories.Desktop:
                    return DeviceTypes.PCDesktop;
                case DeviceCategories.Webcam:
                    return DeviceTypes.Webcam;
                case DeviceCategories.LocalDisplay:
                    return DeviceTypes.LocalDisplay;
                default:
                    return DeviceTypes.Unknown;
            }
        }

        public static DeviceCategories GetDeviceCategoryByType(DeviceTypes deviceType)
        {
            // The Android, desktop, webcam and local-display types are listed by name. Everything
            // else is decided by its position in DeviceTypes, so the order of that enum is part of
            // this method's logic.
            switch (deviceType)
            {
                case DeviceTypes.Unknown:
                case DeviceTypes.DeviceTypeNone:
                    return DeviceCategories.Unknown;
                case DeviceTypes.GalaxyPhone:
                case DeviceTypes.GalaxyS8:
                case DeviceTypes.GalaxyTab:
                case DeviceTypes.NexusPhone:
                case DeviceTypes.Pixel:
                case DeviceTypes.Pixel2:
                case DeviceTypes.Pixel2XL:
                case DeviceTypes.PixelC:
                    return DeviceCategories.Android;
                case DeviceTypes.MacDesktop:
                case DeviceTypes.PCDesktop:
                    return DeviceCategories.Desktop;
                case DeviceTypes.Webcam:
                    return DeviceCategories.Webcam;
                case DeviceTypes.LocalDisplay:
                    return DeviceCategories.LocalDisplay;
                default:
                    // the iPads follow the iPhones in DeviceTypes
                    return deviceType >= DeviceTypes.iPad ? DeviceCategories.iPad : DeviceCategories.iPhone;
            }
        }

        /// <summary>
        /// The name of a device type. friendlyName false gives the form the remotes exchange (and
        /// DeviceFrame.GetDeviceFrameFromString reads); it differs only for the iPads named by their year.
        /// </summary>
        public static string GetDeviceTypeName(DeviceTypes deviceType, bool friendlyName = true)
        {
            // The default branch covers DeviceTypes.Unknown as well as any value outside the enum,
            // and both give "Unknown".
            switch (deviceType)
            {
                case DeviceTypes.DeviceTypeNone: return "None";
                case DeviceTypes.iPhone4s: return "iPhone 4s";
                case DeviceTypes.iPhone5: return "iPhone 5";
                case DeviceTypes.iPhone5c: return "iPhone 5c";
                case DeviceTypes.iPhone5s: return "iPhone 5s";
                case DeviceTypes.iPhoneSe: return "iPhone SE";
                case DeviceTypes.iPhone6s: return "iPhone 6s";
                case DeviceTypes.iPhone6sPlus: return "iPhone 6s Plus";
                case DeviceTypes.iPhone7: return "iPhone 7";
                case DeviceTypes.iPhone7Plus: return "iPhone 7 Plus";
                case DeviceTypes.iPhone8: return "iPhone 8";
                case DeviceTypes.iPhone8Plus: return "iPhone 8 Plus";
                case DeviceTypes.iPhoneSE_2020: return "iPhone SE (2020)";
                case DeviceTypes.iPhoneX: return "iPhone X";
                case DeviceTypes.iPhoneXS: return "iPhone XS";
                case DeviceTypes.iPhoneXSMax: return "iPhone XS Max";
                case DeviceTypes.iPhoneXR: return "iPhone XR";
                case DeviceTypes.iPhone11: return "iPhone 11";
                case DeviceTypes.iPhone11Pro: return "iPhone 11 Pro";
                case DeviceTypes.iPhone11ProMax: return "iPhone 11 Pro Max";
                case DeviceTypes.iPhone12mini: return "iPhone 12 mini";
                case DeviceTypes.iPhone12: return "iPhone 12";
                case DeviceTypes.iPhone12Pro: return "iPhone 12 Pro";
                case DeviceTypes.iPhone12ProMax: return "iPhone 12 Pro Max";
                case DeviceTypes.iPhone13mini: return "iPhone 13 mini";
                case DeviceTypes.iPhone13: return "iPhone 13";
                case DeviceTypes.iPhone13Pro: return "iPhone 13 Pro";
                case DeviceTypes.iPhone13ProMax: return "iPhone 13 Pro Max";
                case DeviceTypes.iPhone14: return "iPhone 14";
                case DeviceTypes.iPhone14Plus: return "iPhone 14 Plus";
                case DeviceTypes.iPhone14Pro: return "iPhone 14 Pro";
                case DeviceTypes.iPhone14ProMax: return "iPhone 14 Pro Max";
                case DeviceTypes.iPhone15: return "iPhone 15";
                case DeviceTypes.iPhone15Plus: return "iPhone 15 Plus";
                case DeviceTypes.iPhone15Pro: return "iPhone 15 Pro";
                case DeviceTypes.iPhone15ProMax: return "iPhone 15 Pro Max";
                case DeviceTypes.iPhone16: return "iPhone 16";
                case DeviceTypes.iPhone16Plus: return "iPhone 16 Plus";
                case DeviceTypes.iPhone16Pro: return "iPhone 16 Pro";
                case DeviceTypes.iPhone16ProMax: return "iPhone 16 Pro Max";
                case DeviceTypes.iPad: return "iPad";
                case DeviceTypes.iPadmini: return "iPad mini";
                case DeviceTypes.iPadAir: return "iPad Air";
                case DeviceTypes.iPadPro9_7: return "iPad Pro 9.7";
                case DeviceTypes.iPadPro: return "iPad Pro";
                case DeviceTypes.iPadPro10_5: return "iPad Pro 10.5";
                case DeviceTypes.iPad10_2: return "iPad 10.2";
                case DeviceTypes.iPadPro11_2018: return friendlyName ? "iPad Pro 11 (2018)" : "iPad Pro 11";
                case DeviceTypes.iPadPro12_9_2018: return friendlyName ? "iPad Pro 12.9 (2018)" : "iPad Pro 12.9";
                case DeviceTypes.iPadAir_2020: return friendlyName ? "iPad Air (2020)" : "iPad Air 4th Gen";
                case DeviceTypes.iPad_2021: return friendlyName ? "iPad (2021)" : "iPad 2021";
                case DeviceTypes.iPadmini_2021: return friendlyName ? "iPad mini (2021)" : "iPad mini 2021";
                case DeviceTypes.GalaxyPhone: return "Galaxy Phone";
                case DeviceTypes.GalaxyS8: return "Galaxy S8";
                case DeviceTypes.GalaxyTab: return "Galaxy Tab";
                case DeviceTypes.NexusPhone: return "Nexus Phone";
                case DeviceTypes.Pixel: return "Pixel";
                case DeviceTypes.Pixel2: return "Pixel 2";
                case DeviceTypes.Pixel2XL: return "Pixel 2XL";
                case DeviceTypes.PixelC: return "Pixel C";
                case DeviceTypes.MacDesktop: return "Mac";
                case DeviceTypes.PCDesktop: return "PC";
                case DeviceTypes.Webcam: return "Webcam";
                case DeviceTypes.LocalDisplay: return "Local Display";
                default: return "Unknown";
            }
        }

        public static DeviceTypes GetDeviceTypeWithClientDeviceType(RFWinClientDeviceType clientDeviceType)
        {
            // Several codes map to one type. The six ratio-bit cast codes all give GalaxyPhone,
            // and the ratio itself is recovered separately through
            // GetCastDeviceRatioByClientDeviceType. The three cast codes with a fixed device each
            // give that device's own type.
            switch (clientDeviceType)
            {
                case RFWinClientDeviceType.RFWinClientDeviceNone:
                case RFWinClientDeviceType.RFWinClientDeviceFramelessContent:
                case RFWinClientDeviceType.RFWinClientDeviceLocalAudio:
                    return DeviceTypes.DeviceTypeNone;
                case RFWinClientDeviceType.RFWinClientDeviceiPhone: return DeviceTypes.iPhone4s;
                case RFWinClientDeviceType.RFWinClientDeviceiPhone5: return DeviceTypes.iPhone5;
                case RFWinClientDeviceType.RFWinClientDeviceiPhoneSE: return DeviceTypes.iPhoneSe;
                case RFWinClientDeviceType.RFWinClientDeviceiPhone6s: return DeviceTypes.iPhone6s;
                case RFWinClientDeviceType.RFWinClientDeviceiPhone6sPlus: return DeviceTypes.iPhone6sPlus;
                case RFWinClientDeviceType.RFWinClientDeviceiPhone7: return DeviceTypes.iPhone7;
                case RFWinClientDeviceType.RFWinClientDeviceiPhone7Plus: return DeviceTypes.iPhone7Plus;
                case RFWinClientDeviceType.RFWinClientDeviceiPhone8: return DeviceTypes.iPhone8;
                case RFWinClientDeviceType.RFWinClientDeviceiPhone8Plus: return DeviceTypes.iPhone8Plus;
                case RFWinClientDeviceType.RFWinClientDeviceiPhoneSE_2020: return DeviceTypes.iPhoneSE_2020;
                case RFWinClientDeviceType.RFWinClientDeviceiPhoneX: return DeviceTypes.iPhoneX;
                case RFWinClientDeviceType.RFWinClientDeviceiPhoneXS: return DeviceTypes.iPhoneXS;
                case RFWinClientDeviceType.RFWinClientDeviceiPhoneXSMax: return DeviceTypes.iPhoneXSMax;
                case RFWinClientDeviceType.RFWinClientDeviceiPhoneXR: return DeviceTypes.iPhoneXR;
                case RFWinClientDeviceType.RFWinClientDeviceiPhone11: return DeviceTypes.iPhone11;
                case RFWinClientDeviceType.RFWinClientDeviceiPhone11_Pro: return DeviceTypes.iPhone11Pro;
                case RFWinClientDeviceType.RFWinClientDeviceiPhone11_Pro_Max: return DeviceTypes.iPhone11ProMax;
                case RFWinClientDeviceType.RFWinClientDeviceiPhone12_Mini: return DeviceTypes.iPhone12mini;
                case RFWinClientDeviceType.RFWinClientDeviceiPhone12: return DeviceTypes.iPhone12;
                case RFWinClientDeviceType.RFWinClientDeviceiPhone12_Pro: return DeviceTypes.iPhone12Pro;
                case RFWinClientDeviceType.RFWinClientDeviceiPhone12_Pro_Max: return DeviceTypes.iPhone12ProMax;
                case RFWinClientDeviceType.RFWinClientDeviceiPhone13Mini: return DeviceTypes.iPhone13mini;
                case RFWinClientDeviceType.RFWinClientDeviceiPhone13: return DeviceTypes.iPhone13;
                case RFWinClientDeviceType.RFWinClientDeviceiPhone13Pro: return DeviceTypes.iPhone13Pro;
                case RFWinClientDeviceType.RFWinClientDeviceiPhone13ProMax: return DeviceTypes.iPhone13ProMax;
                case RFWinClientDeviceType.RFWinClientDeviceiPhone14: return DeviceTypes.iPhone14;
                case RFWinClientDeviceType.RFWinClientDeviceiPhone14Plus: return DeviceTypes.iPhone14Plus;
                case RFWinClientDeviceType.RFWinClientDeviceiPhone14Pro: return DeviceTypes.iPhone14Pro;
                case RFWinClientDeviceType.RFWinClientDeviceiPhone14ProMax: return DeviceTypes.iPhone14ProMax;
                case RFWinClientDeviceType.RFWinClientDeviceiPad: return DeviceTypes.iPad;
                case RFWinClientDeviceType.RFWinClientDeviceiPadMini: return DeviceTypes.iPadmini;
                case RFWinClientDeviceType.RFWinClientDeviceiPadAir: return DeviceTypes.iPadAir;
                case RFWinClientDeviceType.RFWinClientDeviceiPadPro9_7: return DeviceTypes.iPadPro9_7;
                case RFWinClientDeviceType.RFWinClientDeviceiPadPro: return DeviceTypes.iPadPro;
                case RFWinClientDeviceType.RFWinClientDeviceiPadPro10_5: return DeviceTypes.iPadPro10_5;
                case RFWinClientDeviceType.RFWinClientDeviceiPad10_2: return DeviceTypes.iPad10_2;
                case RFWinClientDeviceType.RFWinClientDeviceiPadPro11_2018: return DeviceTypes.iPadPro11_2018;
                case RFWinClientDeviceType.RFWinClientDeviceiPadPro12_9_2018: return DeviceTypes.iPadPro12_9_2018;
                case RFWinClientDeviceType.RFWinClientDeviceiPadAir_2020: return DeviceTypes.iPadAir_2020;
                case RFWinClientDeviceType.RFWinClientDeviceiPad_2021: return DeviceTypes.iPad_2021;
                case RFWinClientDeviceType.RFWinClientDeviceiPadMini_2021: return DeviceTypes.iPadmini_2021;
                case RFWinClientDeviceType.RFWinClientDeviceCastUnknown:
                case RFWinClientDeviceType.RFWinClientDeviceCast4_3:
                case RFWinClientDeviceType.RFWinClientDeviceCast3_2:
                case RFWinClientDeviceType.RFWinClientDeviceCast16_9:
                case RFWinClientDeviceType.RFWinClientDeviceCast16_10:
                case RFWinClientDeviceType.RFWinClientDeviceCast5_3:
                    return DeviceTypes.GalaxyPhone;
                case RFWinClientDeviceType.RFWinClientDeviceCast18_5_9: return DeviceTypes.GalaxyS8;
                case RFWinClientDeviceType.RFWinClientDeviceCast18_9: return DeviceTypes.Pixel2XL;
                case RFWinClientDeviceType.RFWinClientDeviceCast64_45: return DeviceTypes.PixelC;
                case RFWinClientDeviceType.RFWinClientDeviceMac: return DeviceTypes.MacDesktop;
                case RFWinClientDeviceType.RFWinClientDevicePC: return DeviceTypes.PCDesktop;
                case RFWinClientDeviceType.RFWinClientDeviceLocalCamera: return DeviceTypes.Webcam;
                case RFWinClientDeviceType.RFWinClientDeviceLocalDisplay: return DeviceTypes.LocalDisplay;
                default: return DeviceTypes.Unknown;
            }
        }

        /// <summary>Device types whose frames are made once per cast screen ratio (their names carry the ratio).</summary>
        public static bool IsCastDeviceType(DeviceTypes deviceType)
        {
            // Exactly the five types listed here have frames made per cast ratio. GalaxyPhone, the
            // type every ratio-bit cast code maps to, is one of them. GalaxyS8, Pixel2XL and
            // PixelC are left out because each has only the single frame of its device.
            switch (deviceType)
            {
                case DeviceTypes.GalaxyPhone:
                case DeviceTypes.GalaxyTab:
                case DeviceTypes.NexusPhone:
                case DeviceTypes.Pixel:
                case DeviceTypes.Pixel2:
                    return true;
                default:
                    return false;
            }
        }

        #endregion
    }
}
