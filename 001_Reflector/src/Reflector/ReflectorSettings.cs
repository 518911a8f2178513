/*
 * Keeps the app's saved settings in static fields that start at default values and are filled on
 * first use from the main window's key-value store. Each property getter calls LoadSettings until
 * the base SettingsLoaded flag is set. LoadSettings reads every key, upper-cases the text values
 * and maps them through switch statements. A missing or unmatched value keeps the current field
 * value. It then rebuilds the remembered-device dictionary from the indexed RD keys. SaveSettings
 * writes each property back in the same spellings the loader matches and then calls
 * SaveRememberedDevices. The remembered-device methods key each entry by its client id when one
 * exists and otherwise by its type-and-name id.
 */
using RFServerWrapper;
using Squirrels;
using SquirrelsWPFObjects;
using System;
using System.Collections.Generic;
using System.Windows;
namespace Reflector
{
    /// <summary>
    /// Every member is static. SettingsLoaded comes from the base class and is set to true only at
    /// the very end of a LoadSettings call that gets past the ServerWrapper check.
    /// </summary>
    public class ReflectorSettings : SquirrelsSettings
    {
        // Private

        // Constants
        private const string TAG = @"RFSettings";
        /// <summary>
        /// Upper bound on the index scanned by LoadSettings and ClearRememberedDevices. Both loops
        /// usually stop sooner, at the first index whose _Id key is empty. SaveRememberedDevices
        /// does not check this bound, so only the first 1024 saved entries can be read back.
        /// </summary>
        private const int MAXREMEMBEREDDEVICES = 1024;
        /// <summary>
        /// Prefix of the per-device keys. Index 0 gives RD0_Id, RD0_Name and so on, and index 1
        /// gives RD1_Id.
        /// </summary>
        private const string REMEMBEREDDEVICEKEYBASE = "RD";
        /// <summary>
        /// Store key that marks ResetDisableMiracastOnce as done. Any non-empty value counts, and
        /// the method stores the time it ran.
        /// </summary>
        private const string DisableMiracastWasResetKey = "DisableMiracastWasReset";

        // Variables
        private static RFServerWrapperAirPlaySecurityMode _AirPlaySecurityMode = RFServerWrapperAirPlaySecurityMode.RFServerWrapperAirPlaySecurityModeOnscreen;
        public static bool AirPlaySecurityModeValueChanged = false;
        /// <summary>
        /// Holds the text produced by SquirrelsEncryption.DecryptString during load. SaveSettings
        /// encrypts it again before writing, so the store receives only the encrypted form from
        /// this class.
        /// </summary>
        private static string _AirPlayPassword = null;
        public static bool AirPlayPasswordValueChanged = false;
        private static bool _AllowReflectorRemoteDiscovery = true;
        public static bool AllowReflectorRemoteDiscoveryValueChanged = false;
        private static bool _AllowReflectorStudentDiscovery = true;
        public static bool AllowReflectorStudentDiscoveryValueChanged = false;
        private static bool _AlwaysOnTop = true;
        public static bool AlwaysOnTopValueChanged = false;
        /// <summary>
        /// Environment.MachineName is read once, when the type initializes. LoadSettings replaces
        /// it whenever the store returns non-null, so a stored empty string replaces the machine
        /// name.
        /// </summary>
        private static string _BroadcastName = Environment.MachineName;
        public static bool BroadcastNameValueChanged = false;
        /// <summary>
        /// Starts at 0. LoadSettings takes any integer that TryParseInt accepts, with no port range
        /// check in this class.
        /// </summary>
        private static int _CustomBaseAudioPort = 0;
        public static bool CustomBaseAudioPortValueChanged = false;
        /// <summary>
        /// HiRes is kept only when the DefaultResolution key is empty. A non-empty value that
        /// matches no case becomes 720p, not this default.
        /// </summary>
        private static RFServerWrapperOptimizeMode _DefaultResolution = RFServerWrapperOptimizeMode.RFServerWrapperOptimizeHiRes;
        public static bool DefaultResolutionValueChanged = false;
        private static RFWinLayoutScaleMode _DefaultScale = RFWinLayoutScaleMode.RFWinLayoutScaleModeStretch;
        public static bool DefaultScaleValueChanged = false;
        private static bool _DisableAirPlay = false;
        public static bool DisableAirPlayValueChanged = false;
        private static bool _DisableChromecast = false;
        public static bool DisableChromecastValueChanged = false;
        private static bool _DisableMiracast = false;
        public static bool DisableMiracastValueChanged = false;
        private static bool _DisableSsp = false;
        public static bool DisableSspValueChanged = false;
        private static bool _DisableScreensaver = false;
        public static bool DisableScreensaverValueChanged = false;
        private static bool _DisplayFullscreen = false;
        public static bool DisplayFullscreenValueChanged = false;
        private static bool _DontRemindProjectTo = false;
        public static bool DontRemindProjectToValueChanged = false;
        /// <summary>
        /// Stored and returned as the raw string. The "#000000" default is never parsed or checked
        /// here.
        /// </summary>
        private static string _FullscreenBackground = "#000000";
        public static bool FullscreenBackgroundValueChanged = false;
        /// <summary>
        /// Unlike most settings, this field and the recording and last-device fields that follow
        /// have no ...ValueChanged companion.
        /// </summary>
        private static bool _IncludeControlWindowInAutoLayout = false;
        private static string _LastRecordingInputDevice = null;
        private static string _LastWebcamDevice = null;
        /// <summary>
        /// LoadSettings recognizes only the stored strings D, P and V. P maps to LogLevel.I, and
        /// any other string leaves the field unchanged.
        /// </summary>
        private static LogLevel _LoggingLevel = LogLevel.I;
        public static bool LoggingLevelValueChanged = false;
        /// <summary>
        /// Changed only by the stored strings CONNECTANDHIDE, CONNECTANDSHOW or PROMPT, compared
        /// after upper-casing.
        /// </summary>
        private static RFServerWrapperDeviceStartupVisibility _OnConnection = RFServerWrapperDeviceStartupVisibility.RFServerWrapperDeviceStartupVisibilityConnectAndShow;
        public static bool OnConnectionValueChanged = false;
        private static string _RecordingBackground = "#000000";
        /// <summary>
        /// Quality levels numbered 1 to 5. They are saved by member name with the
        /// RFRecorderOutputVideoQuality prefix removed, so High is stored as HIGH. Renaming a
        /// member changes the saved string, and the case labels in LoadSettings must be changed to
        /// match. The numbers themselves are never written to the store here.
        /// </summary>
        public enum RFRecorderOutputVideoQuality
        {
            RFRecorderOutputVideoQualityVeryLow = 1,
            RFRecorderOutputVideoQualityLow = 2,
            RFRecorderOutputVideoQualityMedium = 3,
            RFRecorderOutputVideoQualityHigh = 4,
            RFRecorderOutputVideoQualityVeryHigh = 5
        }
        /// <summary>
        /// Saved as the member name with RFRecording removed and upper-cased, so
        /// RFRecordingThirtyFramesPerSecond is stored as THIRTYFRAMESPERSECOND. The numbering does
        /// not follow the frame rate: 0 is thirty and 1 is fifteen.
        /// </summary>
        public enum RFRecordingFrameRate
        {
            RFRecordingThirtyFramesPerSecond = 0,
            RFRecordingFifteenFramesPerSecond = 1,
            RFRecordingTwentyFourFramesPerSecond = 2,
            RFRecordingTwentyNinePointNineSevenFramesPerSecond = 3,
            RFRecordingSixtyFramesPerSecond = 4
        }
        /// <summary>
        /// Thirty frames per second is kept until a recognized RecordingFrameRate value is loaded.
        /// </summary>
        private static ReflectorSettings.RFRecordingFrameRate _RecordingFrameRate = ReflectorSettings.RFRecordingFrameRate.RFRecordingThirtyFramesPerSecond;
        /// <summary>
        /// Saved with RFRecordingMode removed and upper-cased, so
        /// RFRecordingModeBestForSingleDevice is stored as BESTFORSINGLEDEVICE, which is the label
        /// LoadSettings matches.
        /// </summary>
        public enum RFRecordingMode
        {
            RFRecordingModeAllConnectedDevices = 0,
            RFRecordingModeBestForAppStore = 1,
            RFRecordingModeBestForSingleDevice = 2
        }
        /// <summary>
        /// The single-device mode stays unless the store holds one of the three recognized mode
        /// strings.
        /// </summary>
        private static ReflectorSettings.RFRecordingMode _RecordingMode = ReflectorSettings.RFRecordingMode.RFRecordingModeBestForSingleDevice;
        /// <summary>
        /// High quality stays unless the store holds VERYLOW, LOW, MEDIUM, HIGH or VERYHIGH in any
        /// letter case.
        /// </summary>
        private static ReflectorSettings.RFRecorderOutputVideoQuality _RecordingQuality = ReflectorSettings.RFRecorderOutputVideoQuality.RFRecorderOutputVideoQualityHigh;
        /// <summary>
        /// Saved with RFRecording removed and upper-cased, so RFRecordingiPhone6Plus is stored as
        /// IPHONE6PLUS and RFRecordingTenEightyP as TENEIGHTYP, which are the case labels
        /// LoadSettings matches.
        /// </summary>
        public enum RFRecordingResolution
        {
            RFRecordingFourK = 0,
            RFRecordingTenEightyP = 1,
            RFRecordingSevenTwentyP = 2,
            RFRecordingFourEightyP = 3,
            RFRecordingAutomatic = 4,
            RFRecordingiPhone4s = 5,
            RFRecordingiPhone5 = 6,
            RFRecordingiPhone6 = 7,
            RFRecordingiPhone6Plus = 8,
            RFRecordingiPhone11 = 9,
            RFRecordingiPhone11Pro = 10,
            RFRecordingiPhone11ProMax = 11,
            RFRecordingiPhone12Pro = 12,
            RFRecordingiPhone12ProMax = 13,
            RFRecordingiPad = 14,
            RFRecordingiPadAir = 15,
            RFRecordingiPadPro = 16
        }
        /// <summary>
        /// Automatic stays unless a recognized RecordingResolution string is loaded.
        /// </summary>
        private static ReflectorSettings.RFRecordingResolution _RecordingResolution = ReflectorSettings.RFRecordingResolution.RFRecordingAutomatic;
        /// <summary>
        /// Stays null until LoadSettings reaches the remembered-device section or
        /// AddRememberedDevice creates it. While it is null, lookups return null and saving writes
        /// nothing. LoadSettings keys entries by their stored Id, and AddRememberedDevice keys them
        /// by clientId or typeAndNameId.
        /// </summary>
        private static Dictionary<string, Device> _RememberedDevices = null;
        /// <summary>
        /// SaveSettings writes the plain member name, such as OnHover. LoadSettings upper-cases the
        /// stored text before matching, so the round trip works.
        /// </summary>
        private static DeviceWindow.ShowClientNameOptions _ShowClientName = DeviceWindow.ShowClientNameOptions.OnHover;
        public static bool ShowClientNameValueChanged = false;
        private static bool _ShowFrame = true;
        public static bool ShowFrameValueChanged = false;
        private static bool _ShowQuickConnectWindowOnStartup = false;
        public static bool ShowQuickConnectWindowOnStartupValueChanged = false;
        /// <summary>
        /// None stays unless a recognized SSPSecurityMode string is loaded.
        /// </summary>
        private static RFServerWrapperSSPSecurityMode _SSPSecurityMode = RFServerWrapperSSPSecurityMode.RFServerWrapperSSPSecurityModeNone;
        public static bool SSPSecurityModeValueChanged = false;
        private static bool _UseDesktopBackground = true;
        public static bool UseDesktopBackgroundValueChanged = false;
        private static bool _UseSpecificNetworkInterfaces = false;
        public static bool UseSpecificNetworkInterfacesValueChanged = false;
        private static bool _UseSystemName = true;
        public static bool UseSystemNameValueChanged = false;
        /// <summary>
        /// Starts at 50. LoadSettings takes any double that TryParseDouble accepts, with no range
        /// check here.
        /// </summary>
        private static double _VoiceOverVolume = 50;
        /// <summary>
        /// Re-entry guard. It is true only while LoadSettings runs, so a nested call returns at
        /// once and the caller sees the fields as they are at that moment. Both the early return
        /// and the normal end reset it to false.
        /// </summary>
        private static bool InProcessOfLoadingSettings = false;

        // Properties
        public static RFServerWrapperAirPlaySecurityMode AirPlaySecurityMode
        {
            // Each getter follows this pattern: it runs LoadSettings while SettingsLoaded is
            // false. If ServerWrapper is still null, the load leaves the flag false, so every
            // access retries and returns defaults until then. Setters only write the field, so a
            // value set before the first successful load is overwritten when a later getter
            // triggers the load.
            get { if (!SquirrelsSettings.SettingsLoaded) { LoadSettings(); } return _AirPlaySecurityMode; }
            set { _AirPlaySecurityMode = value; }
        }
        public static string AirPlayPassword
        {
            // Returns the decrypted password. Its null state depends on what DecryptString returns
            // when nothing was stored.
            get { if (!SquirrelsSettings.SettingsLoaded) { LoadSettings(); } return _AirPlayPassword; }
            set { _AirPlayPassword = value; }
        }
        public static bool AllowReflectorRemoteDiscovery
        {
            // A stored value that TryParseBool cannot read leaves the default true.
            get { if (!SquirrelsSettings.SettingsLoaded) { LoadSettings(); } return _AllowReflectorRemoteDiscovery; }
            set { _AllowReflectorRemoteDiscovery = value; }
        }
        public static bool AllowReflectorStudentDiscovery
        {
            get { if (!SquirrelsSettings.SettingsLoaded) { LoadSettings(); } return _AllowReflectorStudentDiscovery; }
            set { _AllowReflectorStudentDiscovery = value; }
        }
        public static bool AlwaysOnTop
        {
            get { if (!SquirrelsSettings.SettingsLoaded) { LoadSettings(); } return _AlwaysOnTop; }
            set { _AlwaysOnTop = value; }
        }
        public static string BroadcastName
        {
            // Can return an empty string if the store holds one, because the loader falls back to
            // the machine name only for null.
            get { if (!SquirrelsSettings.SettingsLoaded) { LoadSettings(); } return _BroadcastName; }
            set { _BroadcastName = value; }
        }
        public static int CustomBaseAudioPort
        {
            // Returns 0 unless a parsable CustomBaseAudioPort value was stored.
            get { if (!SquirrelsSettings.SettingsLoaded) { LoadSettings(); } return _CustomBaseAudioPort; }
            set { _CustomBaseAudioPort = value; }
        }
        public static RFServerWrapperOptimizeMode DefaultResolution
        {
            // Returns HiRes for a stored HIRES or 1080P, and 720p for DEFAULT or any unmatched
            // non-empty string.
            get { if (!SquirrelsSettings.SettingsLoaded) { LoadSettings(); } return _DefaultResolution; }
            set { _DefaultResolution = value; }
        }
        public static RFWinLayoutScaleMode DefaultScale
        {
            // Long and short stored spellings, such as STRETCHTOFIT and STRETCH, both give the
            // same scale mode.
            get { if (!SquirrelsSettings.SettingsLoaded) { LoadSettings(); } return _DefaultScale; }
            set { _DefaultScale = value; }
        }
        public static bool DisableAirPlay
        {
            get { if (!SquirrelsSettings.SettingsLoaded) { LoadSettings(); } return _DisableAirPlay; }
            set { _DisableAirPlay = value; }
        }
        public static bool DisableChromecast
        {
            get { if (!SquirrelsSettings.SettingsLoaded) { LoadSettings(); } return _DisableChromecast; }
            set { _DisableChromecast = value; }
        }
        public static bool DisableMiracast
        {
            // The value can reflect the one-time reset in ResetDisableMiracastOnce rather than the
            // stored value.
            get { if (!SquirrelsSettings.SettingsLoaded) { LoadSettings(); } return _DisableMiracast; }
            set { _DisableMiracast = value; }
        }
        public static bool DisableSsp
        {
            get { if (!SquirrelsSettings.SettingsLoaded) { LoadSettings(); } return _DisableSsp; }
            set { _DisableSsp = value; }
        }
        public static bool DisableScreensaver
        {
            get { if (!SquirrelsSettings.SettingsLoaded) { LoadSettings(); } return _DisableScreensaver; }
            set { _DisableScreensaver = value; }
        }
        public static bool DisplayFullscreen
        {
            get { if (!SquirrelsSettings.SettingsLoaded) { LoadSettings(); } return _DisplayFullscreen; }
            set { _DisplayFullscreen = value; }
        }
        public static bool DontRemindProjectTo
        {
            get { if (!SquirrelsSettings.SettingsLoaded) { LoadSettings(); } return _DontRemindProjectTo; }
            set { _DontRemindProjectTo = value; }
        }
        public static string FullscreenBackground
        {
            // Returns the stored background string unchanged. Only a null store value keeps the
            // "#000000" default.
            get { if (!SquirrelsSettings.SettingsLoaded) { LoadSettings(); } return _FullscreenBackground; }
            set { _FullscreenBackground = value; }
        }
        public static bool IncludeControlWindowInAutoLayout
        {
            get { if (!SquirrelsSettings.SettingsLoaded) { LoadSettings(); } return _IncludeControlWindowInAutoLayout; }
            set { _IncludeControlWindowInAutoLayout = value; }
        }
        public static string LastRecordingInputDevice
        {
            get { if (!SquirrelsSettings.SettingsLoaded) { LoadSettings(); } return _LastRecordingInputDevice; }
            set { _LastRecordingInputDevice = value; }
        }
        public static string LastWebcamDevice
        {
            get { if (!SquirrelsSettings.SettingsLoaded) { LoadSettings(); } return _LastWebcamDevice; }
            set { _LastWebcamDevice = value; }
        }
        public static LogLevel LoggingLevel
        {
            get { if (!SquirrelsSettings.SettingsLoaded) { LoadSettings(); } return _LoggingLevel; }
            set { _LoggingLevel = value; }
        }
        public static RFServerWrapperDeviceStartupVisibility OnConnection
        {
            // Returns ConnectAndShow unless the store names one of the other recognized visibility
            // modes.
            get { if (!SquirrelsSettings.SettingsLoaded) { LoadSettings(); } return _OnConnection; }
            set { _OnConnection = value; }
        }
        public static string RecordingBackground
        {
            get { if (!SquirrelsSettings.SettingsLoaded) { LoadSettings(); } return _RecordingBackground; }
            set { _RecordingBackground = value; }
        }
        public static ReflectorSettings.RFRecordingFrameRate RecordingFrameRate
        {
            get { if (!SquirrelsSettings.SettingsLoaded) { LoadSettings(); } return _RecordingFrameRate; }
            set { _RecordingFrameRate = value; }
        }
        public static ReflectorSettings.RFRecordingMode RecordingMode
        {
            get { if (!SquirrelsSettings.SettingsLoaded) { LoadSettings(); } return _RecordingMode; }
            set { _RecordingMode = value; }
        }
        public static ReflectorSettings.RFRecorderOutputVideoQuality RecordingQuality
        {
            get { if (!SquirrelsSettings.SettingsLoaded) { LoadSettings(); } return _RecordingQuality; }
            set { _RecordingQuality = value; }
        }
        public static ReflectorSettings.RFRecordingResolution RecordingResolution
        {
            // Returns Automatic unless one of the recognized resolution strings was stored.
            get { if (!SquirrelsSettings.SettingsLoaded) { LoadSettings(); } return _RecordingResolution; }
            set { _RecordingResolution = value; }
        }
        public static DeviceWindow.ShowClientNameOptions ShowClientName
        {
            get { if (!SquirrelsSettings.SettingsLoaded) { LoadSettings(); } return _ShowClientName; }
            set { _ShowClientName = value; }
        }
        public static bool ShowFrame
        {
            get { if (!SquirrelsSettings.SettingsLoaded) { LoadSettings(); } return _ShowFrame; }
            set { _ShowFrame = value; }
        }
        public static bool ShowQuickConnectWindowOnStartup
        {
            get { if (!SquirrelsSettings.SettingsLoaded) { LoadSettings(); } return _ShowQuickConnectWindowOnStartup; }
            set { _ShowQuickConnectWindowOnStartup = value; }
        }
        public static RFServerWrapperSSPSecurityMode SSPSecurityMode
        {
            // Several stored strings can give the same mode, because the loader maps more than one
            // label to None.
            get { if (!SquirrelsSettings.SettingsLoaded) { LoadSettings(); } return _SSPSecurityMode; }
            set { _SSPSecurityMode = value; }
        }
        public static bool UseDesktopBackground
        {
            get { if (!SquirrelsSettings.SettingsLoaded) { LoadSettings(); } return _UseDesktopBackground; }
            set { _UseDesktopBackground = value; }
        }
        public static bool UseSpecificNetworkInterfaces
        {
            // Read and written with a first flag of true, unlike most other settings, which use
            // false.
            get { if (!SquirrelsSettings.SettingsLoaded) { LoadSettings(); } return _UseSpecificNetworkInterfaces; }
            set { _UseSpecificNetworkInterfaces = value; }
        }
        public static bool UseSystemName
        {
            get { if (!SquirrelsSettings.SettingsLoaded) { LoadSettings(); } return _UseSystemName; }
            set { _UseSystemName = value; }
        }
        public static double VoiceOverVolume
        {
            // Any stored double is returned as is. No range check is applied here.
            get { if (!SquirrelsSettings.SettingsLoaded) { LoadSettings(); } return _VoiceOverVolume; }
            set { _VoiceOverVolume = value; }
        }

        // Functions
        internal static void AddRememberedDevice(Device device)
        {
            // A null device is ignored: nothing is logged, stored or flagged.
            if (device == null)
            {
                return;
            }
            else
            {
                // Creates the dictionary on demand, so devices can be added before LoadSettings
                // runs. A later LoadSettings replaces it with one rebuilt from the store.
                if (_RememberedDevices == null)
                {
                    _RememberedDevices = new Dictionary<string, Device>();
                }

                // Refreshes the client's id and device type before GetPossibleIds, so both ids
                // reflect the current connection.
                if (device.Client != null)
                {
                    device.Client.UpdateClientId();
                    device.Client.UpdateClientDeviceType();
                }

                string clientId = null;
                string typeAndNameId = null;
                // Either out value may come back null or blank. The checks below treat whitespace
                // the same as missing.
                device.GetPossibleIds(out clientId, out typeAndNameId);
                LogRememberedDevicesWriteLine("Attempting to add remembered device " + device.ToString());

                string id = null;
                // The typeAndNameId block runs first, so id ends up as clientId when both exist.
                // Each block removes any old entry under its own key. Example: the device was
                // stored under T1 and now reports clientId C1 and typeAndNameId T1. T1 is removed,
                // C1 has no entry, and the device is added under C1 only.
                if (!string.IsNullOrWhiteSpace(typeAndNameId))
                {
                    id = typeAndNameId;
                    if (_RememberedDevices.ContainsKey(id))
                    {
                        // Remove previous entry with a typeAndNameId key
                        LogRememberedDevicesWriteLine("Removing old remembered device with id " + id);
                        _RememberedDevices.Remove(id);
                    }
                }
                if (!string.IsNullOrWhiteSpace(clientId))
                {
                    id = clientId;
                    if (_RememberedDevices.ContainsKey(id))
                    {
                        // Remove previous entry with a clientId key
                        LogRememberedDevicesWriteLine("Removing old remembered device with id " + id);
                        _RememberedDevices.Remove(id);
                    }
                }

                // The key now in id was removed above if present, so Add cannot hit a duplicate
                // key.
                if (!string.IsNullOrWhiteSpace(id))
                {
                    // The log line says which kind of id was used. The clientId branch wins
                    // whenever clientId is non-blank.
                    if (!string.IsNullOrWhiteSpace(clientId))
                    {
                        LogRememberedDevicesWriteLine("Adding remembered device with clientId " + id);
                    }
                    else
                    {
                        LogRememberedDevicesWriteLine("Adding remembered device with typeAndNameId " + id);
                    }

                    // Clears the marker that an earlier failed attempt set in the else branch
                    // below.
                    device.UnableToAddToRememberedDevicesPreviously = false;
                    _RememberedDevices.Add(id, device);
                    // Writes every entry right away. SaveRememberedDevices stores each device by
                    // its own Id property, not by this dictionary key.
                    SaveRememberedDevices();
                }
                else
                {
                    // Neither id is usable, so the device is not stored. The flag records the
                    // failed attempt for the caller.
                    Logger.E(TAG, "[UX] [SETTINGS] [REMDVCS] Unable to save remembered device because couldn't find appropriate id: " + (device.Name == null ? "[null]" : device.Name) + ". Will attempt again once fully connected.");
                    device.UnableToAddToRememberedDevicesPreviously = true;
                }
                // Dumps the whole dictionary after either outcome, but only when remembered-device
                // logging is enabled in the config settings.
                LogRememberedDevices();
            }
        }
        /// <summary>
        /// Empties the in-memory list and erases the stored per-device keys. SaveRememberedDevices
        /// writes nothing for an empty list, so this method is the path that removes saved entries.
        /// </summary>
        internal static void ClearRememberedDevices()
        {
            // When the dictionary was never created, the method returns without touching the
            // store, so previously saved entries stay.
            if (_RememberedDevices == null)
            {
                return;
            }
            else
            {
                Logger.I(TAG, "[UX] [SETTINGS] [REMDVCS] Clearing remembered devices");

                // Memory is cleared first. The stored keys are erased in the loop below.
                _RememberedDevices.Clear();

                // Walks RD0, RD1 and onward in the same order LoadSettings reads, stopping at the
                // first empty _Id. Keys past that gap are unreachable on load and are left alone.
                for (int rememberedDeviceKeyIndex = 0; rememberedDeviceKeyIndex < MAXREMEMBEREDDEVICES; rememberedDeviceKeyIndex++) // Hard limit to remember 1024 devices
                {
                    string keybase = REMEMBEREDDEVICEKEYBASE + rememberedDeviceKeyIndex.ToString();
                    bool deviceWasRemembered = !String.IsNullOrEmpty(MainWindow.GetKVStoreValue(keybase + "_Id", true));
                    if (!deviceWasRemembered)
                    {
                        break; // Exit loop
                    }

                    // Nulls all ten keys that SaveRememberedDevices may write for an index, so no
                    // frame, scaling or position value survives for a later device saved at the
                    // same index.
                    MainWindow.SetValueInKVStore(keybase + "_Id", null, true, true);
                    MainWindow.SetValueInKVStore(keybase + "_Name", null, true, true);
                    MainWindow.SetValueInKVStore(keybase + "_IsPromptResultRemembered", null, true, true);
                    MainWindow.SetValueInKVStore(keybase + "_PromptResult", null, true, true);
                    MainWindow.SetValueInKVStore(keybase + "_FrameDeviceType", null, true, true);
                    MainWindow.SetValueInKVStore(keybase + "_FrameFrameColor", null, true, true);
                    MainWindow.SetValueInKVStore(keybase + "_FrameCastDeviceRatio", null, true, true);
                    MainWindow.SetValueInKVStore(keybase + "_Scaling", null, true, true);
                    MainWindow.SetValueInKVStore(keybase + "_DeviceWindowLeft", null, true, true);
                    MainWindow.SetValueInKVStore(keybase + "_DeviceWindowTop", null, true, true);
                }
                // Stamps the same RememberedDevicesSaved key that SaveRememberedDevices writes
                // after a save.
                MainWindow.SetValueInKVStore("RememberedDevicesSaved", DateTime.Now.ToString(), true, false);
            }
        }
        /// <summary>
        /// Finds the stored entry for a connected device, trying clientId first and then
        /// typeAndNameId. The out flag tells the caller whether the match came through clientId.
        /// </summary>
        internal static Device GetRememberedDeviceWithCurrentDevice(Device currentDevice, out bool foundWithClientId)
        {
            // Set to false before any early return, so the out value is always assigned.
            foundWithClientId = false;
            // This check also protects GetRememberedDeviceWithDeviceId, which indexes the
            // dictionary without its own null check.
            if (_RememberedDevices == null || _RememberedDevices.Count == 0 || currentDevice == null)
            {
                return null;
            }
            else
            {
                // Runs the same refresh as AddRememberedDevice, so both methods derive ids from
                // the same client state.
                if (currentDevice.Client != null)
                {
                    currentDevice.Client.UpdateClientId();
                    currentDevice.Client.UpdateClientDeviceType();
                }
                LogRememberedDevicesWriteLine("Getting remembered device with current device " + currentDevice.ToString());

                string clientId = null;
                string typeAndNameId = null;
                currentDevice.GetPossibleIds(out clientId, out typeAndNameId);
                LogRememberedDevicesWriteLine("Getting remembered device with ids " + (clientId == null ? "[null]" : clientId) + ", " + (typeAndNameId == null ? "[null]" : typeAndNameId));

                Device rememberedDevice = null;
                // ClientId is checked first, matching the key preference in AddRememberedDevice.
                // Example: a device stored earlier under T1 now reports C1 and T1. C1 misses, T1
                // hits, and the entry is returned with foundWithClientId still false.
                if (!string.IsNullOrWhiteSpace(clientId))
                {
                    rememberedDevice = GetRememberedDeviceWithDeviceId(clientId);
                    if (rememberedDevice != null)
                    {
                        LogRememberedDevicesWriteLine("Found remembered device with clientId: " + clientId);
                        LogRememberedDevicesWriteLine("Remembered device: " + rememberedDevice.ToString("PROMPT, FRAME"));
                        foundWithClientId = true;
                        return rememberedDevice;
                    }
                }
                // Reached when clientId was blank or had no entry.
                if (!string.IsNullOrWhiteSpace(typeAndNameId))
                {
                    rememberedDevice = GetRememberedDeviceWithDeviceId(typeAndNameId);
                    if (rememberedDevice != null)
                    {
                        LogRememberedDevicesWriteLine("Found remembered device with typeAndNameId: " + typeAndNameId);
                        LogRememberedDevicesWriteLine("Remembered device: " + rememberedDevice.ToString("PROMPT, FRAME"));
                        return rememberedDevice;
                    }
                }
                // Reached only when both lookups missed or both ids were blank, so the result here
                // is null.
                return rememberedDevice;
            }
        }
        /// <summary>
        /// Exact-key lookup. A null or empty id returns null, while a whitespace id is looked up as
        /// given. It relies on the dictionary being non-null, which its caller above checks first.
        /// </summary>
        private static Device GetRememberedDeviceWithDeviceId(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            Device retval = null;
            if (_RememberedDevices.ContainsKey(id))
            {
                retval = _RememberedDevices[id];
            }
            return retval;
        }
        /// <summary>
        /// Reads every setting from the store into the backing fields, then rebuilds the
        /// remembered-device dictionary. Each value is upper-cased before matching, so stored case
        /// does not matter. A missing, blank or unmatched value keeps the field's current value,
        /// except for DefaultResolution, which falls back to 720p. SettingsLoaded is set only at
        /// the end, after every key has been read.
        /// </summary>
        internal static void LoadSettings()
        {
            // A nested call made during a load returns immediately, which prevents recursion
            // through the getters.
            if (InProcessOfLoadingSettings)
            {
                return;
            }
            else
            {
                InProcessOfLoadingSettings = true;
                // With no ServerWrapper yet, the method returns without setting SettingsLoaded, so
                // the next property access tries again.
                if (MainWindow.ServerWrapper == null)
                {
                    InProcessOfLoadingSettings = false;
                    return;
                }
                else
                {
                    // Scratch values shared by every key below. t, f and i are reused as out
                    // targets for the parse helpers.
                    string keyval = null;
                    bool t = false;
                    double f = double.NaN;
                    int i = 0;

                    // Falls back to the legacy Security key. When that key holds a value, it is
                    // copied to AirPlaySecurityMode and the old key is cleared, so later loads
                    // find the new key directly.
                    keyval = MainWindow.GetKVStoreValue("AirPlaySecurityMode", false);
                    if (string.IsNullOrEmpty(keyval))
                    {
                        keyval = MainWindow.GetKVStoreValue("Security", false);
                        if (!String.IsNullOrWhiteSpace(keyval))
                        {
                            MainWindow.SetValueInKVStore("AirPlaySecurityMode", keyval, false, false);
                            MainWindow.ClearValueInKVStore("Security", false);
                        }
                    }
                    // Any case works, since "onscreen" becomes ONSCREEN. A string matching no
                    // label leaves the Onscreen default.
                    if (!string.IsNullOrEmpty(keyval))
                    {
                        keyval = keyval.ToUpper();
                        switch (keyval)
                        {
                            case "ONSCREENONETIME":
                                _AirPlaySecurityMode = RFServerWrapperAirPlaySecurityMode.RFServerWrapperAirPlaySecurityModeOnscreenOneTime;
                                break;
                            case "ONSCREEN":
                                _AirPlaySecurityMode = RFServerWrapperAirPlaySecurityMode.RFServerWrapperAirPlaySecurityModeOnscreen;
                                break;
                            case "STRING":
                                _AirPlaySecurityMode = RFServerWrapperAirPlaySecurityMode.RFServerWrapperAirPlaySecurityModeString;
                                break;
                            case "NONE":
                                _AirPlaySecurityMode = RFServerWrapperAirPlaySecurityMode.RFServerWrapperAirPlaySecurityModeNone;
                                break;
                        }
                    }
                    // Read with a first flag of true, the same flag SaveSettings uses to write it.
                    // The legacy Password key is tried when this one is empty.
                    keyval = MainWindow.GetKVStoreValue("AirPlayPassword", true);
                    if (string.IsNullOrEmpty(keyval))
                    {
                        keyval = MainWindow.GetKVStoreValue("Password", true);
                        if (!String.IsNullOrWhiteSpace(keyval))
                        {
                            MainWindow.SetValueInKVStore("AirPlayPassword", null, false, false);
                            MainWindow.ClearValueInKVStore("Password", false);
                        }
                    }
                    // Whatever was found, including nothing, goes through DecryptString, and its
                    // result becomes the property value.
                    _AirPlayPassword = SquirrelsEncryption.DecryptString(keyval);

                    keyval = MainWindow.GetKVStoreValue("AllowReflectorRemoteDiscovery", false);
                    // TryParseBool receives the current field as its default. The field is
                    // assigned only when the call succeeds, so an unparsable value leaves the
                    // default in place. Every boolean below follows the same pattern.
                    if (SquirrelsWPFExtendedFunctionality.TryParseBool(keyval, _AllowReflectorRemoteDiscovery, out t))
                    {
                        _AllowReflectorRemoteDiscovery = t;
                    }

                    keyval = MainWindow.GetKVStoreValue("AllowReflectorStudentDiscovery", false);
                    if (SquirrelsWPFExtendedFunctionality.TryParseBool(keyval, _AllowReflectorStudentDiscovery, out t))
                    {
                        _AllowReflectorStudentDiscovery = t;
                    }

                    keyval = MainWindow.GetKVStoreValue("AlwaysOnTop", false);
                    if (SquirrelsWPFExtendedFunctionality.TryParseBool(keyval, _AlwaysOnTop, out t))
                    {
                        _AlwaysOnTop = t;
                    }

                    // Only null keeps the machine-name default, so an empty stored string is taken
                    // as the broadcast name.
                    keyval = MainWindow.GetKVStoreValue("BroadcastName", false);
                    _BroadcastName = (keyval == null ? _BroadcastName : keyval);

                    keyval = MainWindow.GetKVStoreValue("CustomBaseAudioPort", false);
                    // On a failed parse the port stays at its current value, 0 by default.
                    if (SquirrelsWPFExtendedFunctionality.TryParseInt(keyval, _CustomBaseAudioPort, out i))
                    {
                        _CustomBaseAudioPort = i;
                    }

                    // An empty key keeps the HiRes default. Any non-empty value goes through the
                    // switch, whose default branch assigns 720p.
                    keyval = MainWindow.GetKVStoreValue("DefaultResolution", false);
                    if (string.IsNullOrEmpty(keyval))
                    {
                        // Default already set, don't set again                    
                    }
                    else
                    {
                        keyval = keyval.ToUpper();
                        switch (keyval)
                        {
                            case "HIRES":
                                _DefaultResolution = RFServerWrapperOptimizeMode.RFServerWrapperOptimizeHiRes;
                                break;
                            case "IPAD2":
                                _DefaultResolution = RFServerWrapperOptimizeMode.RFServerWrapperOptimizeiPad2;
                                break;
                            case "IPHONE4":
                                _DefaultResolution = RFServerWrapperOptimizeMode.RFServerWrapperOptimizeiPhone4;
                                break;
                            case "IPHONE5":
                                _DefaultResolution = RFServerWrapperOptimizeMode.RFServerWrapperOptimizeiPhone5;
                                break;
                            case "IPHONE6":
                                _DefaultResolution = RFServerWrapperOptimizeMode.RFServerWrapperOptimizeiPhone6;
                                break;
                            case "IPHONE6PLUS":
                                _DefaultResolution = RFServerWrapperOptimizeMode.RFServerWrapperOptimizeiPhone6Plus;
                                break;
                            case "IPHONE11PRO":
                                _DefaultResolution = RFServerWrapperOptimizeMode.RFServerWrapperOptimizeiPhone11Pro;
                                break;
                            case "IPHONE11PROMAX":
                                _DefaultResolution = RFServerWrapperOptimizeMode.RFServerWrapperOptimizeiPhone11ProMax;
                                break;
                            case "IPHONEXR":
                                _DefaultResolution = RFServerWrapperOptimizeMode.RFServerWrapperOptimizeiPhoneXr;
                                break;
                            case "4X3":
                                _DefaultResolution = RFServerWrapperOptimizeMode.RFServerWrapperOptimize4x3;
                                break;
                            case "MANUAL":
                                _DefaultResolution = RFServerWrapperOptimizeMode.RFServerWrapperOptimizeManual;
                                break;
                            case "720P":
                                _DefaultResolution = RFServerWrapperOptimizeMode.RFServerWrapperOptimize720p;
                                break;
                            // 1080P is an alias for HIRES and gives the same enum value.
                            case "1080P":
                                _DefaultResolution = RFServerWrapperOptimizeMode.RFServerWrapperOptimizeHiRes;
                                break;
                            case "4K":
                                _DefaultResolution = RFServerWrapperOptimizeMode.RFServerWrapperOptimize4k;
                                break;
                            case "IPADAIR":
                                _DefaultResolution = RFServerWrapperOptimizeMode.RFServerWrapperOptimizeiPadAir;
                                break;
                            case "IPAD":
                                _DefaultResolution = RFServerWrapperOptimizeMode.RFServerWrapperOptimizeiPad;
                                break;
                            case "IPADPRO":
                                _DefaultResolution = RFServerWrapperOptimizeMode.RFServerWrapperOptimizeiPadPro;
                                break;
                            case "IPHONE11":
                                _DefaultResolution = RFServerWrapperOptimizeMode.RFServerWrapperOptimizeiPhone11;
                                break;
                            case "IPHONE12PRO":
                                _DefaultResolution = RFServerWrapperOptimizeMode.RFServerWrapperOptimizeiPhone12Pro;
                                break;
                            case "IPHONE12PROMAX":
                                _DefaultResolution = RFServerWrapperOptimizeMode.RFServerWrapperOptimizeiPhone12ProMax;
                                break;
                            // DEFAULT and any unmatched non-empty string, such as IPHONE7, both
                            // become 720p, which differs from the field's HiRes default.
                            case "DEFAULT":
                            default:
                                _DefaultResolution = RFServerWrapperOptimizeMode.RFServerWrapperOptimize720p;
                                break;
                        }
                    }

                    // Accepts both long and short spellings. SaveSettings writes the short form,
                    // such as Stretch, with the RFWinLayoutScaleMode prefix removed.
                    keyval = MainWindow.GetKVStoreValue("DefaultScale", false);
                    if (!string.IsNullOrEmpty(keyval))
                    {
                        keyval = keyval.ToUpper();
                        switch (keyval)
                        {
                            case "STRETCHTOFIT":
                            case "STRETCH":
                                _DefaultScale = RFWinLayoutScaleMode.RFWinLayoutScaleModeStretch;
                                break;
                            case "ACTUALSIZE":
                            case "ACTUAL":
                                _DefaultScale = RFWinLayoutScaleMode.RFWinLayoutScaleModeActual;
                                break;
                            case "HALFSIZE":
                            case "HALF":
                                _DefaultScale = RFWinLayoutScaleMode.RFWinLayoutScaleModeHalf;
                                break;
                        }
                    }

                    keyval = MainWindow.GetKVStoreValue("DisableAirPlay", false);
                    if (SquirrelsWPFExtendedFunctionality.TryParseBool(keyval, _DisableAirPlay, out t))
                    {
                        _DisableAirPlay = t;
                    }

                    keyval = MainWindow.GetKVStoreValue("DisableChromecast", false);
                    if (SquirrelsWPFExtendedFunctionality.TryParseBool(keyval, _DisableChromecast, out t))
                    {
                        _DisableChromecast = t;
                    }

                    // DisableMiracast must be parsed before the reset call below, so that
                    // ResetDisableMiracastOnce sees the stored value and can overwrite it.
                    keyval = MainWindow.GetKVStoreValue("DisableMiracast", false);
                    if (SquirrelsWPFExtendedFunctionality.TryParseBool(keyval, _DisableMiracast, out t))
                    {
                        _DisableMiracast = t;
                    }
                    // Runs once per store. After its marker is written, later loads keep whatever
                    // DisableMiracast value is stored.
                    ResetDisableMiracastOnce();

                    keyval = MainWindow.GetKVStoreValue("DisableSsp", false);
                    if (SquirrelsWPFExtendedFunctionality.TryParseBool(keyval, _DisableSsp, out t))
                    {
                        _DisableSsp = t;
                    }

                    keyval = MainWindow.GetKVStoreValue("DisableScreensaver", false);
                    if (SquirrelsWPFExtendedFunctionality.TryParseBool(keyval, _DisableScreensaver, out t))
                    {
                        _DisableScreensaver = t;
                    }

                    keyval = MainWindow.GetKVStoreValue("DisplayFullscreen", false);
                    if (SquirrelsWPFExtendedFunctionality.TryParseBool(keyval, _DisplayFullscreen, out t))
                    {
                        _DisplayFullscreen = t;
                    }

                    keyval = MainWindow.GetKVStoreValue("DontRemindProjectTo", false);
                    if (SquirrelsWPFExtendedFunctionality.TryParseBool(keyval, _DontRemindProjectTo, out t))
                    {
                        _DontRemindProjectTo = t;
                    }

                    // Only null keeps the "#000000" default, so an empty stored string is used as
                    // given.
                    keyval = MainWindow.GetKVStoreValue("FullscreenBackground", false);
                    _FullscreenBackground = (keyval == null ? _FullscreenBackground : keyval);

                    keyval = MainWindow.GetKVStoreValue("IncludeControlWindowInAutoLayout", false);
                    if (SquirrelsWPFExtendedFunctionality.TryParseBool(keyval, _IncludeControlWindowInAutoLayout, out t))
                    {
                        _IncludeControlWindowInAutoLayout = t;
                    }

                    // The last-device strings are taken as stored. Only null keeps the previous
                    // value.
                    keyval = MainWindow.GetKVStoreValue("LastRecordingInputDevice", false);
                    _LastRecordingInputDevice = (keyval == null ? _LastRecordingInputDevice : keyval);

                    keyval = MainWindow.GetKVStoreValue("LastWebcamDevice", false);
                    _LastWebcamDevice = (keyval == null ? _LastWebcamDevice : keyval);

                    keyval = MainWindow.GetKVStoreValue("LoggingLevel", false);
                    if (!string.IsNullOrEmpty(keyval))
                    {
                        keyval = keyval.ToUpper();
                        switch (keyval)
                        {
                            case "D":
                                _LoggingLevel = LogLevel.D;
                                break;
                            case "P":
                                _LoggingLevel = LogLevel.I;
                                break;
                            case "V":
                                _LoggingLevel = LogLevel.V;
                                break;
                        }
                    }

                    // The three visibility labels match the names SaveSettings writes once
                    // RFServerWrapperDeviceStartupVisibility is removed and the text is
                    // upper-cased.
                    keyval = MainWindow.GetKVStoreValue("OnConnection", false);
                    if (!string.IsNullOrEmpty(keyval))
                    {
                        keyval = keyval.ToUpper();
                        switch (keyval)
                        {
                            case "CONNECTANDHIDE":
                                _OnConnection = RFServerWrapperDeviceStartupVisibility.RFServerWrapperDeviceStartupVisibilityConnectAndHide;
                                break;
                            case "CONNECTANDSHOW":
                                _OnConnection = RFServerWrapperDeviceStartupVisibility.RFServerWrapperDeviceStartupVisibilityConnectAndShow;
                                break;
                            case "PROMPT":
                                _OnConnection = RFServerWrapperDeviceStartupVisibility.RFServerWrapperDeviceStartupVisibilityPrompt;
                                break;
                        }
                    }

                    keyval = MainWindow.GetKVStoreValue("RecordingBackground", false);
                    _RecordingBackground = (keyval == null ? _RecordingBackground : keyval);

                    // IsNullOrWhiteSpace is used here, so a blank value is skipped without
                    // reaching the switch.
                    keyval = MainWindow.GetKVStoreValue("RecordingFrameRate", false);
                    if (!string.IsNullOrWhiteSpace(keyval))
                    {
                        keyval = keyval.ToUpper();
                        switch (keyval)
                        {
                            case "THIRTYFRAMESPERSECOND":
                                _RecordingFrameRate = RFRecordingFrameRate.RFRecordingThirtyFramesPerSecond;
                                break;
                            case "FIFTEENFRAMESPERSECOND":
                                _RecordingFrameRate = RFRecordingFrameRate.RFRecordingFifteenFramesPerSecond;
                                break;
                            case "TWENTYFOURFRAMESPERSECOND":
                                _RecordingFrameRate = RFRecordingFrameRate.RFRecordingTwentyFourFramesPerSecond;
                                break;
                            case "TWENTYNINEPOINTNINESEVENFRAMESPERSECOND":
                                _RecordingFrameRate = RFRecordingFrameRate.RFRecordingTwentyNinePointNineSevenFramesPerSecond;
                                break;
                            case "SIXTYFRAMESPERSECOND":
                                _RecordingFrameRate = RFRecordingFrameRate.RFRecordingSixtyFramesPerSecond;
                                break;
                        }
                    }

                    // The three labels are the enum names with RFRecordingMode removed, which is
                    // the form SaveSettings writes.
                    keyval = MainWindow.GetKVStoreValue("RecordingMode", false);
                    if (!string.IsNullOrWhiteSpace(keyval))
                    {
                        keyval = keyval.ToUpper();
                        switch (keyval)
                        {
                            case "BESTFORSINGLEDEVICE":
                                _RecordingMode = RFRecordingMode.RFRecordingModeBestForSingleDevice;
                                break;
                            case "ALLCONNECTEDDEVICES":
                                _RecordingMode = RFRecordingMode.RFRecordingModeAllConnectedDevices;
                                break;
                            case "BESTFORAPPSTORE":
                                _RecordingMode = RFRecordingMode.RFRecordingModeBestForAppStore;
                                break;

                        }
                    }

                    // The labels are the enum names with RFRecorderOutputVideoQuality removed. An
                    // unmatched value keeps High.
                    keyval = MainWindow.GetKVStoreValue("RecordingQuality", false);
                    if (!string.IsNullOrWhiteSpace(keyval))
                    {
                        keyval = keyval.ToUpper();
                        switch (keyval)
                        {
                            case "VERYLOW":
                                _RecordingQuality = RFRecorderOutputVideoQuality.RFRecorderOutputVideoQualityVeryLow;
                                break;
                            case "LOW":
                                _RecordingQuality = RFRecorderOutputVideoQuality.RFRecorderOutputVideoQualityLow;
                                break;
                            case "MEDIUM":
                                _RecordingQuality = RFRecorderOutputVideoQuality.RFRecorderOutputVideoQualityMedium;
                                break;
                            case "HIGH":
                                _RecordingQuality = RFRecorderOutputVideoQuality.RFRecorderOutputVideoQualityHigh;
                                break;
                            case "VERYHIGH":
                                _RecordingQuality = RFRecorderOutputVideoQuality.RFRecorderOutputVideoQualityVeryHigh;
                                break;

                        }
                    }

                    keyval = MainWindow.GetKVStoreValue("RecordingQuality", false);
                    if (!string.IsNullOrWhiteSpace(keyval))
                    {
                        keyval = keyval.ToUpper();
                        switch (keyval)
                        {
                            case "VERYLOW":
                                _RecordingQuality = RFRecorderOutputVideoQuality.RFRecorderOutputVideoQualityVeryLow;
                                break;
                            case "LOW":
                                _RecordingQuality = RFRecorderOutputVideoQuality.RFRecorderOutputVideoQualityLow;
                                break;
                            case "MEDIUM":
                                _RecordingQuality = RFRecorderOutputVideoQuality.RFRecorderOutputVideoQualityMedium;
                                break;
                            case "HIGH":
                                _RecordingQuality = RFRecorderOutputVideoQuality.RFRecorderOutputVideoQualityHigh;
                                break;
                            case "VERYHIGH":
                                _RecordingQuality = RFRecorderOutputVideoQuality.RFRecorderOutputVideoQualityVeryHigh;
                                break;

                        }
                    }

                    // The labels are the enum names with RFRecording removed and upper-cased.
                    // FOURK matches RFRecordingFourK.
                    keyval = MainWindow.GetKVStoreValue("RecordingResolution", false);
                    if (!string.IsNullOrWhiteSpace(keyval))
                    {
                        keyval = keyval.ToUpper();
                        switch (keyval)
                        {
                            case "TENEIGHTYP":
                                _RecordingResolution = RFRecordingResolution.RFRecordingTenEightyP;
                                break;
                            case "SEVENTWENTYP":
                                _RecordingResolution = RFRecordingResolution.RFRecordingSevenTwentyP;
                                break;
                            case "FOUREIGHTYP":
                                _RecordingResolution = RFRecordingResolution.RFRecordingFourEightyP;
                                break;
                            case "FOURK":
                                _RecordingResolution = RFRecordingResolution.RFRecordingFourK;
                                break;
                            case "AUTOMATIC":
                                _RecordingResolution = RFRecordingResolution.RFRecordingAutomatic;
                                break;
                            case "IPHONE4S":
                                _RecordingResolution = RFRecordingResolution.RFRecordingiPhone4s;
                                break;
                            case "IPHONE5":
                                _RecordingResolution = RFRecordingResolution.RFRecordingiPhone5;
                                break;
                            case "IPHONE6":
                                _RecordingResolution = RFRecordingResolution.RFRecordingiPhone6;
                                break;
                            case "IPHONE6PLUS":
                                _RecordingResolution = RFRecordingResolution.RFRecordingiPhone6Plus;
                                break;
                            case "IPHONE11":
                                _RecordingResolution = RFRecordingResolution.RFRecordingiPhone11;
                                break;
                            case "IPHONE11PRO":
                                _RecordingResolution = RFRecordingResolution.RFRecordingiPhone11Pro;
                                break;
                            case "IPHONE11PROMAX":
                                _RecordingResolution = RFRecordingResolution.RFRecordingiPhone11ProMax;
                                break;
                            case "IPHONE12PRO":
                                _RecordingResolution = RFRecordingResolution.RFRecordingiPhone12Pro;
                                break;
                            case "IPHONE12PROMAX":
                                _RecordingResolution = RFRecordingResolution.RFRecordingiPhone12ProMax;
                                break;
                            case "IPAD":
                                _RecordingResolution = RFRecordingResolution.RFRecordingiPad;
                                break;
                            case "IPADAIR":
                                _RecordingResolution = RFRecordingResolution.RFRecordingiPadAir;
                                break;
                            case "IPADPRO":
                                _RecordingResolution = RFRecordingResolution.RFRecordingiPadPro;
                                break;
                        }
                    }

                    // Builds a fresh dictionary on each load. Entries added in memory by
                    // AddRememberedDevice before this point are dropped unless they were already
                    // saved to the store.
                    _RememberedDevices = new Dictionary<string, Device>();
                    // Reads RD0, RD1 and onward until the first empty _Id or index 1024.
                    // SaveRememberedDevices ends each saved list by clearing the _Id one past its
                    // last device.
                    for (int rememberedDeviceKeyIndex = 0; rememberedDeviceKeyIndex < MAXREMEMBEREDDEVICES; rememberedDeviceKeyIndex++) // Hard limit to remember 1024 devices
                    {
                        string keybase = REMEMBEREDDEVICEKEYBASE + rememberedDeviceKeyIndex.ToString();
                        string deviceId = MainWindow.GetKVStoreValue(keybase + "_Id", true);
                        if (String.IsNullOrEmpty(deviceId))
                        {
                            break; // Exit loop
                        }
                        // The stored Id becomes the dictionary key, and the stored name, written
                        // from device.Name, becomes RememberedName.
                        Device newDevice = new Device();
                        newDevice.Id = deviceId;
                        newDevice.RememberedName = MainWindow.GetKVStoreValue(keybase + "_Name", true);
                        bool isPromptResultRemembered = false;
                        // The prompt flag defaults to false, so a missing or unparsable value
                        // means the prompt result is not read at all.
                        if (SquirrelsWPFExtendedFunctionality.TryParseBool(MainWindow.GetKVStoreValue(keybase + "_IsPromptResultRemembered", true), false, out isPromptResultRemembered))
                        {
                            newDevice.IsPromptResultRemembered = isPromptResultRemembered;
                        }
                        if (newDevice.IsPromptResultRemembered)
                        {
                            var promptResultValue = MainWindow.GetKVStoreValue(keybase + "_PromptResult", true);
                            promptResultValue = string.IsNullOrEmpty(promptResultValue) ? promptResultValue : promptResultValue.ToUpper();
                            // Null or empty values skip ToUpper and fall to the default branch. An
                            // unrecognized result resets the device to NotYetPrompted and clears
                            // the flag, so the device is treated as never prompted.
                            switch (promptResultValue)
                            {
                                case "APPROVEDANDSHOWN":
                                    newDevice.PromptResult = Device.PromptResults.ApprovedAndShown;
                                    break;
                                case "APPROVEDANDHIDDEN":
                                    newDevice.PromptResult = Device.PromptResults.ApprovedAndHidden;
                                    break;
                                case "DISCONNECTED":
                                    newDevice.PromptResult = Device.PromptResults.Disconnected;
                                    break;
                                default:
                                    newDevice.PromptResult = Device.PromptResults.NotYetPrompted;
                                    newDevice.IsPromptResultRemembered = false;
                                    break;
                            }
                        }
                        // All three start as Unknown, and each stays Unknown when its key is
                        // missing or matches no label.
                        var frameDeviceType = Device.DeviceTypes.Unknown;
                        var frameColor = DeviceFrame.FrameColors.Unknown;
                        var castDeviceRatio = RFServerWrapper.CastDeviceRatio.CastDeviceRatioUnknown;
                        var frameDeviceTypeValue = MainWindow.GetKVStoreValue(keybase + "_FrameDeviceType", true);
                        frameDeviceTypeValue = string.IsNullOrEmpty(frameDeviceTypeValue) ? frameDeviceTypeValue : frameDeviceTypeValue.ToUpper();
                        // SaveRememberedDevices writes the upper-cased enum name, so iPhoneSE_2020
                        // is stored as IPHONESE_2020, the label matched here. A new device type
                        // needs a label added here, or it loads as Unknown and gets no frame.
                        switch (frameDeviceTypeValue)
                        {
                            case "IPHONE4S":
                                frameDeviceType = Device.DeviceTypes.iPhone4s;
                                break;
                            case "IPHONE5":
                                frameDeviceType = Device.DeviceTypes.iPhone5;
                                break;
                            case "IPHONE5C":
                                frameDeviceType = Device.DeviceTypes.iPhone5c;
                                break;
                            case "IPHONE5S":
                                frameDeviceType = Device.DeviceTypes.iPhone5s;
                                break;
                            case "IPHONE6S":
                                frameDeviceType = Device.DeviceTypes.iPhone6s;
                                break;
                            case "IPHONE6SPLUS":
                                frameDeviceType = Device.DeviceTypes.iPhone6sPlus;
                                break;
                            case "IPHONE7":
                                frameDeviceType = Device.DeviceTypes.iPhone7;
                                break;
                            case "IPHONE7PLUS":
                                frameDeviceType = Device.DeviceTypes.iPhone7Plus;
                                break;
                            case "IPHONE8":
                                frameDeviceType = Device.DeviceTypes.iPhone8;
                                break;
                            case "IPHONE8PLUS":
                                frameDeviceType = Device.DeviceTypes.iPhone8Plus;
                                break;
                            case "IPHONESE":
                                frameDeviceType = Device.DeviceTypes.iPhoneSe;
                                break;
                            case "IPHONESE_2020":
                                frameDeviceType = Device.DeviceTypes.iPhoneSE_2020;
                                break;
                            case "IPHONEX":
                                frameDeviceType = Device.DeviceTypes.iPhoneX;
                                break;
                            case "IPHONEXR":
                                frameDeviceType = Device.DeviceTypes.iPhoneXR;
                                break;
                            case "IPHONEXS":
                                frameDeviceType = Device.DeviceTypes.iPhoneXS;
                                break;
                            case "IPHONEXSMAX":
                                frameDeviceType = Device.DeviceTypes.iPhoneXSMax;
                                break;
                            case "IPHONE11":
                                frameDeviceType = Device.DeviceTypes.iPhone11;
                                break;
                            case "IPHONE11PRO":
                                frameDeviceType = Device.DeviceTypes.iPhone11Pro;
                                break;
                            case "IPHONE11PROMAX":
                                frameDeviceType = Device.DeviceTypes.iPhone11ProMax;
                                break;
                            case "IPHONE12":
                                frameDeviceType = Device.DeviceTypes.iPhone12;
                                break;
                            case "IPHONE12MINI":
                                frameDeviceType = Device.DeviceTypes.iPhone12mini;
                                break;
                            case "IPHONE12PRO":
                                frameDeviceType = Device.DeviceTypes.iPhone12Pro;
                                break;
                            case "IPHONE12PROMAX":
                                frameDeviceType = Device.DeviceTypes.iPhone12ProMax;
                                break;
                            case "IPHONE13":
                                frameDeviceType = Device.DeviceTypes.iPhone13;
                                break;
                            case "IPHONE13MINI":
                                frameDeviceType = Device.DeviceTypes.iPhone13mini;
                                break;
                            case "IPHONE13PRO":
                                frameDeviceType = Device.DeviceTypes.iPhone13Pro;
                                break;
                            case "IPHONE13PROMAX":
                                frameDeviceType = Device.DeviceTypes.iPhone13ProMax;
                                break;
                            case "IPHONE14":
                                frameDeviceType = Device.DeviceTypes.iPhone14;
                                break;
                            case "IPHONE14PLUS":
                                frameDeviceType = Device.DeviceTypes.iPhone14Plus;
                                break;
                            case "IPHONE14PRO":
                                frameDeviceType = Device.DeviceTypes.iPhone14Pro;
                                break;
                            case "IPHONE14PROMAX":
                                frameDeviceType = Device.DeviceTypes.iPhone14ProMax;
                                break;
                            case "IPHONE15":
                                frameDeviceType = Device.DeviceTypes.iPhone15;
                                break;
                            case "IPHONE15PLUS":
                                frameDeviceType = Device.DeviceTypes.iPhone15Plus;
                                break;
                            case "IPHONE15PRO":
                                frameDeviceType = Device.DeviceTypes.iPhone15Pro;
                                break;
                            case "IPHONE15PROMAX":
                                frameDeviceType = Device.DeviceTypes.iPhone15ProMax;
                                break;
                            case "IPHONE16":
                                frameDeviceType = Device.DeviceTypes.iPhone16;
                                break;
                            case "IPHONE16PLUS":
                                frameDeviceType = Device.DeviceTypes.iPhone16Plus;
                                break;
                            case "IPHONE16PRO":
                                frameDeviceType = Device.DeviceTypes.iPhone16Pro;
                                break;
                            case "IPHONE16PROMAX":
                                frameDeviceType = Device.DeviceTypes.iPhone16ProMax;
                                break;
                            case "IPAD":
                                frameDeviceType = Device.DeviceTypes.iPad;
                                break;
                            case "IPAD10_2":
                                frameDeviceType = Device.DeviceTypes.iPad10_2;
                                break;
                            case "IPAD_2021":
                                frameDeviceType = Device.DeviceTypes.iPad_2021;
                                break;
                            case "IPADAIR":
                                frameDeviceType = Device.DeviceTypes.iPadAir;
                                break;
                            case "IPADAIR_2020":
                                frameDeviceType = Device.DeviceTypes.iPadAir_2020;
                                break;
                            case "IPADMINI":
                                frameDeviceType = Device.DeviceTypes.iPadmini;
                                break;
                            case "IPADMINI_2021":
                                frameDeviceType = Device.DeviceTypes.iPadmini_2021;
                                break;
                            case "IPADPRO":
                                frameDeviceType = Device.DeviceTypes.iPadPro;
                                break;
                            case "IPADPRO9_7":
                                frameDeviceType = Device.DeviceTypes.iPadPro9_7;
                                break;
                            case "IPADPRO10_5":
                                frameDeviceType = Device.DeviceTypes.iPadPro10_5;
                                break;
                            case "IPADPRO11_2018":
                                frameDeviceType = Device.DeviceTypes.iPadPro11_2018;
                                break;
                            case "IPADPRO12_9_2018":
                                frameDeviceType = Device.DeviceTypes.iPadPro12_9_2018;
                                break;
                            case "MACDESKTOP":
                                frameDeviceType = Device.DeviceTypes.MacDesktop;
                                break;
                            case "PCDESKTOP":
                                frameDeviceType = Device.DeviceTypes.PCDesktop;
                                break;
                            case "GALAXYPHONE":
                                frameDeviceType = Device.DeviceTypes.GalaxyPhone;
                                break;
                            case "GALAXYS8":
                                frameDeviceType = Device.DeviceTypes.GalaxyS8;
                                break;
                            case "GALAXYTAB":
                                frameDeviceType = Device.DeviceTypes.GalaxyTab;
                                break;
                            case "NEXUSPHONE":
                                frameDeviceType = Device.DeviceTypes.NexusPhone;
                                break;
                            case "PIXEL":
                                frameDeviceType = Device.DeviceTypes.Pixel;
                                break;
                            case "PIXEL2":
                                frameDeviceType = Device.DeviceTypes.Pixel2;
                                break;
                            case "PIXEL2XL":
                                frameDeviceType = Device.DeviceTypes.Pixel2XL;
                                break;
                            case "PIXELC":
                                frameDeviceType = Device.DeviceTypes.PixelC;
                                break;
                        }

                        var frameColorValue = MainWindow.GetKVStoreValue(keybase + "_FrameFrameColor", true);
                        frameColorValue = string.IsNullOrEmpty(frameColorValue) ? frameColorValue : frameColorValue.ToUpper();
                        // Several colors accept spellings with and without an underscore.
                        // SaveRememberedDevices writes the enum name upper-cased, so Rose_Gold is
                        // stored as ROSE_GOLD.
                        switch (frameColorValue)
                        {
                            case "BLACK":
                                frameColor = DeviceFrame.FrameColors.Black;
                                break;
                            case "BLUE":
                                frameColor = DeviceFrame.FrameColors.Blue;
                                break;
                            case "CORAL":
                                frameColor = DeviceFrame.FrameColors.Coral;
                                break;
                            case "GOLD":
                                frameColor = DeviceFrame.FrameColors.Gold;
                                break;
                            case "GRAPHITE":
                                frameColor = DeviceFrame.FrameColors.Graphite;
                                break;
                            case "GREEN":
                                frameColor = DeviceFrame.FrameColors.Green;
                                break;
                            case "JETBLACK":
                            case "JET_BLACK":
                                frameColor = DeviceFrame.FrameColors.Jet_Black;
                                break;
                            case "MIDNIGHT":
                                frameColor = DeviceFrame.FrameColors.Midnight;
                                break;
                            case "MIDNIGHT_GREEN":
                                frameColor = DeviceFrame.FrameColors.Midnight_Green;
                                break;
                            case "NATURAL":
                                frameColor = DeviceFrame.FrameColors.Natural;
                                break;
                            case "PACIFIC_BLUE":
                                frameColor = DeviceFrame.FrameColors.Pacific_Blue;
                                break;
                            case "PINK":
                                frameColor = DeviceFrame.FrameColors.Pink;
                                break;
                            case "PURPLE":
                                frameColor = DeviceFrame.FrameColors.Purple;
                                break;
                            case "RED":
                                frameColor = DeviceFrame.FrameColors.Red;
                                break;
                            case "ROSEGOLD":
                            case "ROSE_GOLD":
                                frameColor = DeviceFrame.FrameColors.Rose_Gold;
                                break;
                            case "SIERRA_BLUE":
                                frameColor = DeviceFrame.FrameColors.Sierra_Blue;
                                break;
                            case "SILVER":
                                frameColor = DeviceFrame.FrameColors.Silver;
                                break;
                            case "SKY_BLUE":
                                frameColor = DeviceFrame.FrameColors.Sky_Blue;
                                break;
                            case "SPACEGRAY":
                            case "SPACE_GRAY":
                                frameColor = DeviceFrame.FrameColors.Space_Gray;
                                break;
                            case "SPACEBLACK":
                            case "SPACE_BLACK":
                                frameColor = DeviceFrame.FrameColors.Space_Black;
                                break;
                            case "STARLIGHT":
                                frameColor = DeviceFrame.FrameColors.Starlight;
                                break;
                            case "WHITE":
                                frameColor = DeviceFrame.FrameColors.White;
                                break;
                            case "YELLOW":
                                frameColor = DeviceFrame.FrameColors.Yellow;
                                break;
                        }
                        var frameCastDeviceRatioValue = MainWindow.GetKVStoreValue(keybase + "_FrameCastDeviceRatio", true);
                        frameCastDeviceRatioValue = string.IsNullOrEmpty(frameCastDeviceRatioValue) ? frameCastDeviceRatioValue : frameCastDeviceRatioValue.ToUpper();
                        // Values carry the RFCASTDEVICERATIO prefix that SaveRememberedDevices
                        // adds. Anything missing or unmatched is set explicitly to Unknown.
                        switch (frameCastDeviceRatioValue)
                        {
                            case "RFCASTDEVICERATIO18_5_9":
                                castDeviceRatio = RFServerWrapper.CastDeviceRatio.CastDeviceRatio18_5_9;
                                break;
                            case "RFCASTDEVICERATIO18_9":
                                castDeviceRatio = RFServerWrapper.CastDeviceRatio.CastDeviceRatio18_5_9;
                                break;
                            case "RFCASTDEVICERATIO64_45":
                                castDeviceRatio = RFServerWrapper.CastDeviceRatio.CastDeviceRatio18_5_9;
                                break;
                            case "RFCASTDEVICERATIO16_9":
                                castDeviceRatio = RFServerWrapper.CastDeviceRatio.CastDeviceRatio16_9;
                                break;
                            case "RFCASTDEVICERATIO16_10":
                                castDeviceRatio = RFServerWrapper.CastDeviceRatio.CastDeviceRatio16_10;
                                break;
                            case "RFCASTDEVICERATIO5_3":
                                castDeviceRatio = RFServerWrapper.CastDeviceRatio.CastDeviceRatio5_3;
                                break;
                            case "RFCASTDEVICERATIO4_3":
                                castDeviceRatio = RFServerWrapper.CastDeviceRatio.CastDeviceRatio4_3;
                                break;
                            case "RFCASTDEVICERATIO3_2":
                                castDeviceRatio = RFServerWrapper.CastDeviceRatio.CastDeviceRatio3_2;
                                break;
                            default:
                                castDeviceRatio = RFServerWrapper.CastDeviceRatio.CastDeviceRatioUnknown;
                                break;
                        }
                        // A frame is built only for a recognized device type. With no recognized
                        // color, the default frame for that type and ratio is used; otherwise the
                        // exact color is requested.
                        if (frameDeviceType != Device.DeviceTypes.Unknown)
                        {
                            if (frameColor == DeviceFrame.FrameColors.Unknown)
                            {
                                newDevice.Frame = DeviceFrame.GetDefaultDeviceFrame(frameDeviceType, castDeviceRatio);
                            }
                            else
                            {
                                newDevice.Frame = DeviceFrame.GetDeviceFrame(frameDeviceType, frameColor, castDeviceRatio);
                            }
                        }

                        var scalingValue = MainWindow.GetKVStoreValue(keybase + "_Scaling", true);
                        scalingValue = string.IsNullOrEmpty(scalingValue) ? scalingValue : scalingValue.ToUpper();
                        // An unmatched or missing scaling value leaves the Device's own default
                        // scaling untouched.
                        switch (scalingValue)
                        {
                            case "ACTUALSIZE":
                            case "ACTUAL":
                                newDevice.Scaling = RFWinLayoutScaleMode.RFWinLayoutScaleModeActual;
                                break;
                            case "HALFSIZE":
                            case "HALF":
                                newDevice.Scaling = RFWinLayoutScaleMode.RFWinLayoutScaleModeHalf;
                                break;
                            case "STRETCHTOFIT":
                            case "STRETCH":
                                newDevice.Scaling = RFWinLayoutScaleMode.RFWinLayoutScaleModeStretch;
                                break;
                        }

                        // Each coordinate is parsed on its own. SaveRememberedDevices writes both
                        // or neither, so normally both parse or neither does.
                        double left = double.NaN;
                        if (SquirrelsWPFExtendedFunctionality.TryParseDouble(MainWindow.GetKVStoreValue(keybase + "_DeviceWindowLeft", true), out left))
                        {
                            newDevice.RememberedDeviceWindowLeft = left;
                        }
                        double top = double.NaN;
                        if (SquirrelsWPFExtendedFunctionality.TryParseDouble(MainWindow.GetKVStoreValue(keybase + "_DeviceWindowTop", true), out top))
                        {
                            newDevice.RememberedDeviceWindowTop = top;
                        }

                        // If two indices hold the same Id, the later index replaces the earlier
                        // entry instead of making Add throw.
                        if (_RememberedDevices.ContainsKey(deviceId))
                        {
                            _RememberedDevices.Remove(deviceId);
                        }
                        _RememberedDevices.Add(deviceId, newDevice);
                    }

                    // SaveSettings writes names such as OnHover, and upper-casing here makes them
                    // match ONHOVER.
                    keyval = MainWindow.GetKVStoreValue("ShowClientName", false);
                    if (!string.IsNullOrEmpty(keyval))
                    {
                        keyval = keyval.ToUpper();
                        switch (keyval)
                        {
                            case "OFF":
                                _ShowClientName = DeviceWindow.ShowClientNameOptions.Off;
                                break;
                            case "ONHOVER":
                                _ShowClientName = DeviceWindow.ShowClientNameOptions.OnHover;
                                break;
                            case "ALWAYS":
                                _ShowClientName = DeviceWindow.ShowClientNameOptions.Always;
                                break;
                        }
                    }

                    keyval = MainWindow.GetKVStoreValue("ShowFrame", false);
                    if (SquirrelsWPFExtendedFunctionality.TryParseBool(keyval, _ShowFrame, out t))
                    {
                        _ShowFrame = t;
                    }

                    keyval = MainWindow.GetKVStoreValue("ShowQuickConnectWindowOnStartup", false);
                    if (SquirrelsWPFExtendedFunctionality.TryParseBool(keyval, _ShowQuickConnectWindowOnStartup, out t))
                    {
                        _ShowQuickConnectWindowOnStartup = t;
                    }

                    // Matches the upper-cased names that SaveSettings writes after removing
                    // RFServerWrapperSSPSecurityMode. Other strings leave the None default.
                    keyval = MainWindow.GetKVStoreValue("SSPSecurityMode", false);
                    if (!string.IsNullOrEmpty(keyval))
                    {
                        keyval = keyval.ToUpper();
                        switch (keyval)
                        {
                            case "ONSCREENONETIME":
                                _SSPSecurityMode = RFServerWrapperSSPSecurityMode.RFServerWrapperSSPSecurityModeOnscreenOneTime;
                                break;
                            case "ONSCREEN":
                                _SSPSecurityMode = RFServerWrapperSSPSecurityMode.RFServerWrapperSSPSecurityModeOnscreen;
                                break;
                            case "STRING":
                                _SSPSecurityMode = RFServerWrapperSSPSecurityMode.RFServerWrapperSSPSecurityModeNone;
                                break;
                            case "NONE":
                                _SSPSecurityMode = RFServerWrapperSSPSecurityMode.RFServerWrapperSSPSecurityModeNone;
                                break;
                        }
                    }

                    // Null is screened out before parsing. Any other unparsable value still keeps
                    // the true default through TryParseBool.
                    keyval = MainWindow.GetKVStoreValue("UseDesktopBackground", false);
                    if (keyval != null)
                    {
                        if (SquirrelsWPFExtendedFunctionality.TryParseBool(keyval, _UseDesktopBackground, out t))
                        {
                            _UseDesktopBackground = t;
                        }
                    }

                    // Read with a first flag of true, the same flag SaveSettings writes this key
                    // with.
                    keyval = MainWindow.GetKVStoreValue("UseSpecificNetworkInterfaces", true);
                    if (SquirrelsWPFExtendedFunctionality.TryParseBool(keyval, _UseSpecificNetworkInterfaces, out t))
                    {
                        _UseSpecificNetworkInterfaces = t;
                    }

                    keyval = MainWindow.GetKVStoreValue("UseSystemName", false);
                    if (SquirrelsWPFExtendedFunctionality.TryParseBool(keyval, _UseSystemName, out t))
                    {
                        _UseSystemName = t;
                    }

                    keyval = MainWindow.GetKVStoreValue("VoiceOverVolume", false);
                    // TryParseDouble takes no default here. A failed parse leaves the field at 50
                    // or its current value.
                    if (SquirrelsWPFExtendedFunctionality.TryParseDouble(keyval, out f))
                    {
                        _VoiceOverVolume = f;
                    }

                    // The flag is set last, so getters keep triggering loads until every key above
                    // has been read.
                    SquirrelsSettings.SettingsLoaded = true;
                    InProcessOfLoadingSettings = false;
                }
            }
        }
        /// <summary>
        /// Called from LoadSettings right after DisableMiracast is parsed. On the first run against
        /// a store, where the marker is absent, a true value is forced to false and "False" is
        /// written back. The marker is then written whether or not anything changed, so a user who
        /// sets true later keeps it.
        /// </summary>
        private static void ResetDisableMiracastOnce() // PROD-3673 - Resets DisableMiracast once if it is true, which would be the default from the defaults.cfg
        {
            // Returns before the marker check when ServerWrapper is null. The marker stays
            // unwritten, so the reset is attempted on a later load.
            if (MainWindow.ServerWrapper == null)
            {
                return;
            }
            else
            {
                // Has reset happened already?
                if (!string.IsNullOrEmpty(MainWindow.GetKVStoreValue(DisableMiracastWasResetKey, false)))
                {   // Only need to do this once
                    return;
                }
                else
                {   // else, need to reset this one time
                    if (_DisableMiracast == true)
                    {
                        Logger.I(TAG, "[UX] [SETTINGS] One-time reset of DisableMiracast to False");
                        _DisableMiracast = false;
                        // bool.ToString yields "False", which TryParseBool reads on the next load.
                        MainWindow.SetValueInKVStore("DisableMiracast", _DisableMiracast.ToString(), false, false);
                    }

                    // Record the fact that it's been reset
                    MainWindow.SetValueInKVStore(DisableMiracastWasResetKey, DateTime.Now.ToString(), false, false);
                }
            }
        }
        /// <summary>
        /// Logs each setting at verbose level through its property, so the first getter runs
        /// LoadSettings when settings are not yet loaded. The AirPlay password is not logged.
        /// </summary>
        internal static void LogSettings()
        {
            // Enum prefixes are removed for readability. AirPlaySecurityModeOnscreen, for example,
            // is logged as Onscreen.
            Logger.V(TAG, "[UX] [SETTINGS] AirPlaySecurityMode               " + (AirPlaySecurityMode.ToString().Replace("RFServerWrapperAirPlaySecurityMode", "")));
            Logger.V(TAG, "[UX] [SETTINGS] AllowReflectorRemoteDiscovery     " + AllowReflectorRemoteDiscovery);
            Logger.V(TAG, "[UX] [SETTINGS] AllowReflectorStudentDiscovery    " + AllowReflectorStudentDiscovery);
            Logger.V(TAG, "[UX] [SETTINGS] AlwaysOnTop                       " + AlwaysOnTop);
            Logger.V(TAG, "[UX] [SETTINGS] BroadcastName                     " + BroadcastName);
            Logger.V(TAG, "[UX] [SETTINGS] CustomBaseAudioPort               " + CustomBaseAudioPort);
            Logger.V(TAG, "[UX] [SETTINGS] DefaultResolution                 " + (DefaultResolution.ToString().Replace("RFServerWrapper", "")));
            Logger.V(TAG, "[UX] [SETTINGS] DefaultScale                      " + DefaultScale);
            Logger.V(TAG, "[UX] [SETTINGS] DisableAirPlay                    " + DisableAirPlay);
            Logger.V(TAG, "[UX] [SETTINGS] DisableChromecast                 " + DisableChromecast);
            Logger.V(TAG, "[UX] [SETTINGS] DisableMiracast                   " + DisableMiracast);
            Logger.V(TAG, "[UX] [SETTINGS] DisableSsp                        " + DisableSsp);
            Logger.V(TAG, "[UX] [SETTINGS] DisableScreensaver                " + DisableScreensaver);
            Logger.V(TAG, "[UX] [SETTINGS] DisplayFullscreen                 " + DisplayFullscreen);
            Logger.V(TAG, "[UX] [SETTINGS] DontRemindProjectTo               " + DontRemindProjectTo);
            Logger.V(TAG, "[UX] [SETTINGS] FullscreenBackground              " + FullscreenBackground);
            Logger.V(TAG, "[UX] [SETTINGS] IncludeControlWindowInAutoLayout  " + IncludeControlWindowInAutoLayout);
            Logger.V(TAG, "[UX] [SETTINGS] LastRecordingInputDevice          " + LastRecordingInputDevice);
            Logger.V(TAG, "[UX] [SETTINGS] LastWebcamDevice                  " + LastWebcamDevice);
            Logger.V(TAG, "[UX] [SETTINGS] LoggingLevel                      " + LoggingLevel);
            Logger.V(TAG, "[UX] [SETTINGS] OnConnection                      " + (OnConnection.ToString().Replace("RFServerWrapperDeviceStartupVisibility", "")));
            Logger.V(TAG, "[UX] [SETTINGS] RecordingBackground               " + RecordingBackground);
            Logger.V(TAG, "[UX] [SETTINGS] RecordingFrameRate                " + RecordingFrameRate);
            Logger.V(TAG, "[UX] [SETTINGS] RecordingMode                     " + RecordingMode);
            Logger.V(TAG, "[UX] [SETTINGS] RecordingQuality                  " + RecordingQuality);
            Logger.V(TAG, "[UX] [SETTINGS] RecordingResolution               " + RecordingResolution);
            Logger.V(TAG, "[UX] [SETTINGS] ShowClientName                    " + ShowClientName);
            Logger.V(TAG, "[UX] [SETTINGS] ShowFrame                         " + ShowFrame);
            Logger.V(TAG, "[UX] [SETTINGS] ShowQuickConnectWindowOnStartup   " + ShowQuickConnectWindowOnStartup);
            Logger.V(TAG, "[UX] [SETTINGS] SSPSecurityMode                   " + (SSPSecurityMode.ToString().Replace("RFServerWrapperSSPSecurityMode", "")));
            Logger.V(TAG, "[UX] [SETTINGS] UseDesktopBackground              " + UseDesktopBackground);
            Logger.V(TAG, "[UX] [SETTINGS] UseSpecificNetworkInterfaces      " + UseSpecificNetworkInterfaces);
            Logger.V(TAG, "[UX] [SETTINGS] UseSystemName                     " + UseSystemName);
            Logger.V(TAG, "[UX] [SETTINGS] VoiceOverVolume                   " + VoiceOverVolume);
            return;
        }
        /// <summary>
        /// Lists every entry as its key followed by the device formatted with "REMEMBERED". The key
        /// may be a clientId or typeAndNameId that differs from the device's own Id.
        /// </summary>
        internal static void LogRememberedDevices()
        {
            // Return early if logging of remembered devices is turned off
            if (!ReflectorConfigSettings.LogRememberedDevices)
                return;
            
            LogRememberedDevicesWriteLine("Remembered devices:");
            // Logs only the header when the dictionary is null or empty.
            if (_RememberedDevices != null && _RememberedDevices.Count > 0)
            {
                foreach (KeyValuePair<string, Device> keyValuePair in _RememberedDevices)
                {
                    LogRememberedDevicesWriteLine(keyValuePair.Key + " - " + keyValuePair.Value.ToString("REMEMBERED"));
                }
            }
        }
        /// <summary>
        /// Writes one remembered-device line at debug level. The config flag turns it off, and
        /// blank messages are dropped.
        /// </summary>
        internal static void LogRememberedDevicesWriteLine(string message)
        {
            // Return early if logging of remembered devices is turned off
            if (!ReflectorConfigSettings.LogRememberedDevices)
                return;

            if (string.IsNullOrWhiteSpace(message))
            {
                return;
            }
            Logger.D(TAG, "[UX] [SETTINGS] [REMDVCS] " + message);
        }
        /// <summary>
        /// Writes the in-memory list to consecutive RD indices. A null or empty dictionary writes
        /// nothing, not even the end marker, so stored entries remain until ClearRememberedDevices
        /// erases them.
        /// </summary>
        internal static void SaveRememberedDevices()
        {
            if (_RememberedDevices != null && _RememberedDevices.Count > 0)
            {
                if(ReflectorConfigSettings.LogRememberedDevices)
                { 
                    Logger.D(TAG, "[UX] [SETTINGS] [REMDVCS] Saving remembered devices");
                }

                // The index counts only devices actually written, which keeps stored indices
                // contiguous. Example: three devices where the second has an empty Id are written
                // as RD0 and RD1, and RD2_Id is then cleared.
                int rememberedDeviceKeyIndex = 0;
                foreach (Device device in _RememberedDevices.Values)
                {
                    // A skipped device does not use up an index, so there is no gap that would
                    // stop LoadSettings early.
                    if (!String.IsNullOrEmpty(device.Id)) // Just for good measure, if id is null or empty, we aren't going to save this one.
                    {
                        string keybase = REMEMBEREDDEVICEKEYBASE + rememberedDeviceKeyIndex.ToString();
                        MainWindow.SetValueInKVStore(keybase + "_Id", device.Id, true, true);
                        // Writes Name. LoadSettings reads this key back into RememberedName, not
                        // Name.
                        MainWindow.SetValueInKVStore(keybase + "_Name", device.Name, true, true);
                        MainWindow.SetValueInKVStore(keybase + "_IsPromptResultRemembered", device.IsPromptResultRemembered.ToString(), true, true);
                        // PromptResult is written only when remembered. An older _PromptResult
                        // left at this index is ignored on load, because the flag is saved as
                        // False.
                        if (device.IsPromptResultRemembered)
                        {
                            MainWindow.SetValueInKVStore(keybase + "_PromptResult", device.PromptResult.ToString().ToUpper(), true, true);
                        }
                        // When there is no frame, the three frame keys are nulled, so a reused
                        // index does not inherit another device's frame.
                        if (device.Frame != null)
                        {
                            MainWindow.SetValueInKVStore(keybase + "_FrameDeviceType", device.Frame.DeviceType.ToString().ToUpper(), true, true);
                            MainWindow.SetValueInKVStore(keybase + "_FrameFrameColor", device.Frame.FrameColor.ToString().ToUpper(), true, true);
                            // Colons in the ratio string become underscores, the RFCastDeviceRatio
                            // prefix is added and the result is upper-cased. A ratio string of
                            // 16:9 is stored as RFCASTDEVICERATIO16_9, which the load switch
                            // matches.
                            MainWindow.SetValueInKVStore(keybase + "_FrameCastDeviceRatio", ("RFCastDeviceRatio" + Device.GetCastRatioString(device.Frame.CastRatio).Replace(":", "_")).ToUpper(), true, true);
                        }
                        else
                        {
                            MainWindow.SetValueInKVStore(keybase + "_FrameDeviceType", null, true, true);
                            MainWindow.SetValueInKVStore(keybase + "_FrameFrameColor", null, true, true);
                            MainWindow.SetValueInKVStore(keybase + "_FrameCastDeviceRatio", null, true, true);
                        }
                        // The prefix is removed and the rest upper-cased, so
                        // RFWinLayoutScaleModeHalf is stored as HALF.
                        MainWindow.SetValueInKVStore(keybase + "_Scaling", device.Scaling.ToString().Replace("RFWinLayoutScaleMode", "").ToUpper(), true, true);
                        // The position is written only when both coordinates are set. Otherwise
                        // both keys are nulled, so load never restores half a position.
                        if (!Double.IsNaN(device.RememberedDeviceWindowLeft) && !Double.IsNaN(device.RememberedDeviceWindowTop))
                        {
                            MainWindow.SetValueInKVStore(keybase + "_DeviceWindowLeft", device.RememberedDeviceWindowLeft.ToString(), true, true);
                            MainWindow.SetValueInKVStore(keybase + "_DeviceWindowTop", device.RememberedDeviceWindowTop.ToString(), true, true);
                        }
                        else
                        {
                            MainWindow.SetValueInKVStore(keybase + "_DeviceWindowLeft", null, true, true);
                            MainWindow.SetValueInKVStore(keybase + "_DeviceWindowTop", null, true, true);
                        }

                        rememberedDeviceKeyIndex++;
                    }
                }
                // Nulls the _Id one past the last written device so the LoadSettings loop stops
                // there. Example: the store held five devices and three are saved now. RD3_Id is
                // cleared, and RD4 stays in the store but is never read.
                MainWindow.SetValueInKVStore(REMEMBEREDDEVICEKEYBASE + rememberedDeviceKeyIndex.ToString() + "_Id", null, true, true); // The list ends here on reload
                // Timestamps the save under the same key that ClearRememberedDevices stamps.
                MainWindow.SetValueInKVStore("RememberedDevicesSaved", DateTime.Now.ToString(), true, false);
            }
        }
        /// <summary>
        /// Writes every setting back as a string that LoadSettings can match, then saves the
        /// remembered devices. The values are read through the properties, so the first getter runs
        /// LoadSettings if settings are not yet loaded. That load overwrites values set before it.
        /// </summary>
        internal static void SaveSettings()
        {
            // Encrypted before writing, with a first flag of true, the same flag LoadSettings
            // reads it with.
            MainWindow.SetValueInKVStore("AirPlayPassword", SquirrelsEncryption.EncryptString(AirPlayPassword), true, true);
            // The prefix is removed and the rest upper-cased, so
            // RFServerWrapperAirPlaySecurityModeOnscreenOneTime is stored as ONSCREENONETIME.
            MainWindow.SetValueInKVStore("AirPlaySecurityMode", AirPlaySecurityMode.ToString().Replace("RFServerWrapperAirPlaySecurityMode", "").ToUpper(), false, true);
            // Booleans are stored as "True" or "False" via ToString, which the loader parses with
            // TryParseBool.
            MainWindow.SetValueInKVStore("AllowReflectorRemoteDiscovery", AllowReflectorRemoteDiscovery.ToString(), false, true);
            MainWindow.SetValueInKVStore("AllowReflectorStudentDiscovery", AllowReflectorStudentDiscovery.ToString(), false, true);
            MainWindow.SetValueInKVStore("AlwaysOnTop", AlwaysOnTop.ToString(), false, true);
            MainWindow.SetValueInKVStore("BroadcastName", BroadcastName, false, true);
            MainWindow.SetValueInKVStore("CustomBaseAudioPort", CustomBaseAudioPort.ToString(), false, true);
            // RFServerWrapperOptimizeiPhone6Plus becomes iPhone6Plus. The loader upper-cases it to
            // IPHONE6PLUS, and RFServerWrapperOptimize720p becomes 720p, which matches 720P.
            MainWindow.SetValueInKVStore("DefaultResolution", DefaultResolution.ToString().Replace("RFServerWrapperOptimize", ""), false, true);
            MainWindow.SetValueInKVStore("DefaultScale", DefaultScale.ToString().Replace("RFWinLayoutScaleMode", ""), false, true);
            MainWindow.SetValueInKVStore("DisableAirPlay", DisableAirPlay.ToString(), false, true);
            MainWindow.SetValueInKVStore("DisableChromecast", DisableChromecast.ToString(), false, true);
            MainWindow.SetValueInKVStore("DisableMiracast", DisableMiracast.ToString(), false, true);
            MainWindow.SetValueInKVStore("DisableScreensaver", DisableScreensaver.ToString(), false, true);
            MainWindow.SetValueInKVStore("DisableSsp", DisableSsp.ToString(), false, true);
            MainWindow.SetValueInKVStore("DisplayFullscreen", DisplayFullscreen.ToString(), false, true);
            MainWindow.SetValueInKVStore("DontRemindProjectTo", DontRemindProjectTo.ToString(), false, true);
            MainWindow.SetValueInKVStore("FullscreenBackground", FullscreenBackground, false, true);
            MainWindow.SetValueInKVStore("IncludeControlWindowInAutoLayout", IncludeControlWindowInAutoLayout.ToString(), false, true);
            MainWindow.SetValueInKVStore("LastRecordingInputDevice", LastRecordingInputDevice, false, true);
            MainWindow.SetValueInKVStore("LastWebcamDevice", LastWebcamDevice, false, true);
            // The level name is stored upper-cased, for example D or V, which are labels the
            // loader matches.
            MainWindow.SetValueInKVStore("LoggingLevel", LoggingLevel.ToString().ToUpper(), false, true);
            // OnConnection is stored as a plain name such as ConnectAndShow. The loader
            // upper-cases it before matching.
            MainWindow.SetValueInKVStore("OnConnection", OnConnection.ToString().Replace("RFServerWrapperDeviceStartupVisibility", ""), false, true);
            MainWindow.SetValueInKVStore("RecordingBackground", RecordingBackground, false, true);
            // RFRecording is removed before upper-casing, giving for example SIXTYFRAMESPERSECOND.
            MainWindow.SetValueInKVStore("RecordingFrameRate", RecordingFrameRate.ToString().Replace("RFRecording", "").ToUpper(), false, true);
            MainWindow.SetValueInKVStore("RecordingMode", RecordingMode.ToString().Replace("RFRecordingMode", "").ToUpper(), false, true);
            MainWindow.SetValueInKVStore("RecordingQuality", RecordingQuality.ToString().Replace("RFRecorderOutputVideoQuality", "").ToUpper(), false, true);
            MainWindow.SetValueInKVStore("RecordingResolution", RecordingResolution.ToString().Replace("RFRecording", "").ToUpper(), false, true);
            MainWindow.SetValueInKVStore("ShowClientName", ShowClientName.ToString(), false, true);
            MainWindow.SetValueInKVStore("ShowFrame", ShowFrame.ToString(), false, true);
            MainWindow.SetValueInKVStore("ShowQuickConnectWindowOnStartup", ShowQuickConnectWindowOnStartup.ToString(), false, true);
            MainWindow.SetValueInKVStore("SSPSecurityMode", SSPSecurityMode.ToString().Replace("RFServerWrapperSSPSecurityMode", "").ToUpper(), false, true);
            MainWindow.SetValueInKVStore("UseDesktopBackground", UseDesktopBackground.ToString(), false, true);
            // Written with a first flag of true, unlike the neighboring settings, so it matches
            // the flag used to read it.
            MainWindow.SetValueInKVStore("UseSpecificNetworkInterfaces", UseSpecificNetworkInterfaces.ToString(), true, true);
            MainWindow.SetValueInKVStore("UseSystemName", UseSystemName.ToString(), false, true);
            MainWindow.SetValueInKVStore("VoiceOverVolume", VoiceOverVolume.ToString(), false, true);
            // Remembered devices are saved whenever settings are saved. An empty list writes
            // nothing.
            SaveRememberedDevices();
            // The SettingSaved timestamp is written twice, once with each value of the first flag.
            MainWindow.SetValueInKVStore("SettingSaved", DateTime.Now.ToString(), false, false);
            MainWindow.SetValueInKVStore("SettingSaved", DateTime.Now.ToString(), true, false);
            return;
        }
    }
}
