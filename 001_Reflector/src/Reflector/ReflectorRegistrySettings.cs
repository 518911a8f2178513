/*
 * Reads and writes the app's per-user and machine-wide registry settings through static
 * properties, caching most values after their first read. Each cached property pairs a backing
 * field with a Loaded flag. The getter calls a private Check method, which sets the flag and reads
 * the registry. The matching Store method writes to the current-user root and clears the flag, so
 * the next get reads the registry again. Reads with RegistryRootKeys.ALL can come from either
 * root, and two checks record when the value came from the local-machine root. License data is
 * stored encrypted, and a few values are read fresh on every access.
 */
using SquirrelsWPFObjects;
using System;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Input;

namespace Reflector
{
    /// <summary>
    /// Read and Write are called unqualified and come from the base registry class. Every member
    /// here is static, so the cached values are shared across the whole process.
    /// </summary>
    public class ReflectorRegistrySettings : SquirrelsWindowsRegistry
    {
        #region private static members

        private const string TAG = "RFRegistry";

        /// <summary>
        /// Loaded flags start false, and the Check methods set them true before reading. A missing
        /// or unparseable value therefore still counts as loaded until a Store method clears the
        /// flag.
        /// </summary>
        private static bool DisableAutoUpdatesLoaded = false;
        /// <summary>
        /// Default returned when the registry value is missing, unparseable or false; only a stored
        /// true overrides it.
        /// </summary>
        private static bool _DisableAutoUpdates = false;

        private static bool LaunchAtLoginLoaded = false;
        private static bool _LaunchAtLogin;
        /// <summary>
        /// Set by CheckLaunchAtLogin when the Run entry was found under the local-machine root.
        /// </summary>
        private static bool _LaunchAtLoginSetInLocalMachine;

        private static bool LicenseKeyLoaded = false;
        private static string _LicenseKey;

        private static bool LastKeyCheckTimeLoaded = false;
        /// <summary>
        /// Filled as a side effect of CheckLicenseKey from the time text stored after the key.
        /// </summary>
        private static DateTime? _LastKeyCheckTime;

        private static bool OpenMenuAtStartupLoaded = false;
        /// <summary>
        /// Defaults to true; CheckOpenMenuAtStartup replaces it only with an explicit false from
        /// the registry.
        /// </summary>
        private static bool _OpenMenuAtStartup = true;

        private static bool ShowQuickConnectAtStartupLoaded = false;
        private static bool _ShowQuickConnectAtStartup = false;


        private static bool UseClassicRendererLoaded = false;
        private static bool _UseClassicRenderer = false;
        private static bool _UseClassicRendererSetInLocalMachine;

        private static bool UseRoamingFolderLoaded = false;
        private static bool _UseRoamingFolder = false;

        private static bool WebViewBrowserVersionLoaded = false;
        /// <summary>
        /// Holds OS_DEFAULT until CheckWebViewBrowserVersion loads the stored value.
        /// </summary>
        private static SquirrelsWebBrowserUtility.WebViewBrowserVersions _WebViewBrowserVersion = SquirrelsWebBrowserUtility.WebViewBrowserVersions.OS_DEFAULT;

        #endregion

        #region public static properties

        public static bool BLWasValidated
        {
            get
            {
                // The blv stamp is read only from the current-user root, and it is read on every
                // get with no caching.
                var valueString = Read(RegistryRootKeys.CURRENT_USER, @"Software\Squirrels\Reflector 4", "blv");
                Squirrels.Logger.I(TAG, "[UX] blv value string was [" + valueString + "]");

                // When no stamp is present the getter returns true, the same result as an
                // unparseable or old stamp.
                if (String.IsNullOrEmpty(valueString))
                    return true;

                // The stamp is a Base64-encoded local DateTime string, as written by the setter.
                valueString = SquirrelsEncryption.DecodeFromBase64(valueString);

                DateTime checkTime;
                if (!DateTime.TryParse(valueString, out checkTime))
                    return true;

                // Example: a stamp from Monday 09:00 keeps the getter false until Thursday 09:00,
                // after which it returns true.
                if (DateTime.Now > checkTime.AddDays(3))
                    return true;

                return false;
            }

            set
            {
                // True writes the current local time as a fresh stamp. False writes an empty
                // string, which makes the getter return true.
                if (value)
                    Write(RegistryRootKeys.CURRENT_USER, @"Software\Squirrels\Reflector 4", "blv", SquirrelsEncryption.EncodeToBase64(DateTime.Now.ToString()));
                else
                    Write(RegistryRootKeys.CURRENT_USER, @"Software\Squirrels\Reflector 4", "blv", "");
            }
        }

        public static bool DisableAutoUpdates
        {
            get
            {
                if (!DisableAutoUpdatesLoaded)
                    _DisableAutoUpdates = CheckDisableAutoUpdates();

                return _DisableAutoUpdates;
            }
        }

        // Ditto mass deployment: the values an administrator leaves in the registry, read like GetMassDeploymentLicenseKey

        public static string DittoDeploymentCode
        {
            // Read on every access with no caching, so registry edits are visible immediately.
            get { return Read(RegistryRootKeys.ALL, @"Software\Squirrels\Reflector 4", "DittoDeploymentCode"); }
        }

        public static string DittoDeviceName
        {
            get { return Read(RegistryRootKeys.ALL, @"Software\Squirrels\Reflector 4", "DittoDeviceName"); }
        }

        public static string DittoOrganizationId
        {
            get { return Read(RegistryRootKeys.ALL, @"Software\Squirrels\Reflector 4", "DittoOrganizationId"); }
        }

        public static string DittoPairingCode
        {
            get { return Read(RegistryRootKeys.ALL, @"Software\Squirrels\Reflector 4", "DittoPairingCode"); }
        }

        public static string DittoPairingToken
        {
            get { return Read(RegistryRootKeys.ALL, @"Software\Squirrels\Reflector 4", "DittoPairingToken"); }
        }

        public static string DittoRoom
        {
            get { return Read(RegistryRootKeys.ALL, @"Software\Squirrels\Reflector 4", "DittoRoom"); }
        }

        public static bool LaunchAtLogin
        {
            get
            {
                if (!LaunchAtLoginLoaded)
                    _LaunchAtLogin = CheckLaunchAtLogin();

                return _LaunchAtLogin;
            }
            set
            {
                // The cache is updated first, then StoreLaunchAtLogin writes the Run entry and
                // clears the Loaded flag. The next get re-reads the registry and can differ from
                // the assigned value, e.g. false when ReflectorConfigSettings disables launch at
                // login.
                _LaunchAtLogin = value;
                StoreLaunchAtLogin(_LaunchAtLogin);
            }
        }

        public static bool LaunchAtLoginSetInLocalMachine
        {
            get
            {
                // CheckLaunchAtLogin fills both fields, and assigning its result keeps
                // _LaunchAtLogin in step.
                if (!LaunchAtLoginLoaded)
                    _LaunchAtLogin = CheckLaunchAtLogin(); // It gets loaded in this method

                return _LaunchAtLoginSetInLocalMachine;
            }
        }

        public static string LicenseKey
        {
            get
            {
                if (!LicenseKeyLoaded)
                    _LicenseKey = CheckLicenseKey();

                return _LicenseKey;
            }
            set
            {
                // Null or empty values are ignored, leaving both the cache and the registry
                // unchanged.
                if (!String.IsNullOrEmpty(value))
                {
                    _LicenseKey = value;
                    StoreLicenseKey(_LicenseKey);
                }
            }
        }

        public static DateTime? LastKeyCheckTime
        {
            get
            {
                // The return value is discarded here. The call only fills _LastKeyCheckTime and
                // sets both Loaded flags.
                if (!LastKeyCheckTimeLoaded)
                    CheckLicenseKey(); // ll also load _LastKeyCheckTime

                return _LastKeyCheckTime;
            }
            set
            {
                // this is loaded in CheckLicenseKey() and stored inside StoreLicenseKey()
                _LastKeyCheckTime = value;
            }
        }

        public static bool OpenMenuAtStartup
        {
            get
            {
                if (!OpenMenuAtStartupLoaded)
                    _OpenMenuAtStartup = CheckOpenMenuAtStartup();

                return _OpenMenuAtStartup;
            }
        }

        public static bool ShowQuickConnectAtStartup
        {
            get
            {
                if (!ShowQuickConnectAtStartupLoaded)
                    _ShowQuickConnectAtStartup = CheckShowQuickConnectAtStartup();

                return _ShowQuickConnectAtStartup;
            }
        }

        public static bool PhonedHome
        {
            get
            {
                // Read fresh on each get from the current-user root. A value that fails
                // TryParseBool, or parses as false, gives false.
                var value = Read(RegistryRootKeys.CURRENT_USER, @"Software\Squirrels\Reflector 4", "ph");
                bool result = false;

                if (!SquirrelsWPFExtendedFunctionality.TryParseBool(value, out result))
                    return false;

                if (!result)
                    return false;

                return result;
            }
            set
            {
                // Stored as bool.ToString(), so the value is "True" or "False".
                Write(RegistryRootKeys.CURRENT_USER, @"Software\Squirrels\Reflector 4", "ph", value.ToString());
            }
        }

        public static bool UseClassicRenderer
        {
            get
            {
                if (!UseClassicRendererLoaded)
                    _UseClassicRenderer = CheckUseClassicRenderer();

                return _UseClassicRenderer;
            }
            set
            {
                // The cache is updated, then StoreUseClassicRenderer writes the value and clears
                // the Loaded flag, so the next get re-reads the registry.
                _UseClassicRenderer = value;
                StoreUseClassicRenderer(_UseClassicRenderer);
            }
        }

        public static bool UseClassicRendererSetInLocalMachine
        {
            get
            {
                // CheckUseClassicRenderer fills both the value and the local-machine flag.
                if (!UseClassicRendererLoaded)
                    _UseClassicRenderer = CheckUseClassicRenderer(); // it gets loaded in that method

                return _UseClassicRendererSetInLocalMachine;
            }
        }

        public static bool UseRoamingFolder
        {
            get
            {
                if (!UseRoamingFolderLoaded)
                    _UseRoamingFolder = CheckUseRoamingFolder();
                
                return _UseRoamingFolder;
            }
        }

        public static SquirrelsWebBrowserUtility.WebViewBrowserVersions WebViewBrowserVersion
        {
            get
            {
                if (!WebViewBrowserVersionLoaded)
                    _WebViewBrowserVersion = CheckWebViewBrowserVersion();

                return _WebViewBrowserVersion;
            }
        }

        /// <summary>
        /// A separate nested enum. The WebViewBrowserVersion property and its Check and Store
        /// methods use the type from SquirrelsWebBrowserUtility.
        /// </summary>
        public enum WebViewBrowserVersions : uint
        {
            UNKNOWN = 0,
            OS_DEFAULT = 1,
            IE9 = 9000,
            IE10 = 10000,
            IE11 = 11001
        }

        #endregion

        #region load

        private static bool CheckDisableAutoUpdates()
        {
            // The flag is set before reading, so a missing value is not re-read on every get.
            DisableAutoUpdatesLoaded = true;

            var value = Read(RegistryRootKeys.ALL, @"Software\Squirrels\Reflector 4", "DisableAutoUpdates");
            bool result = false;

            // Missing, unparseable or false values all fall back to the field's current value,
            // which starts false.
            if (!SquirrelsWPFExtendedFunctionality.TryParseBool(value, out result))
                return _DisableAutoUpdates;

            if (!result)
                return _DisableAutoUpdates;

            return result;
        }

        private static bool CheckLaunchAtLogin()
        {
            LaunchAtLoginLoaded = true;
            var entryAssembly = Assembly.GetExecutingAssembly();
            string keyName = null;  // key for startup options

            // The Run entry name depends on the clock. From the cutoff onward a fixed uppercase
            // name is used; before it, the executing assembly's name is used. StoreLaunchAtLogin
            // picks the name the same way, so both methods agree.
            if (DateTime.Now >= new DateTime(2020, 2, 1))
            {
                keyName = "Reflector4".ToUpper();
            }
            else // doing this temporarily as years passed get the old key deleted
            {
                keyName = entryAssembly.GetName().Name;
            }

            RegistryRootKeys rootKey = RegistryRootKeys.NONE;
            // Searches all roots, and the out parameter reports which root supplied the value.
            var value = Read(RegistryRootKeys.ALL, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", keyName, out rootKey);

            if (rootKey == RegistryRootKeys.LOCAL_MACHINE)
                _LaunchAtLoginSetInLocalMachine = true;

            if (String.IsNullOrEmpty(value))
                return false;

            // The entry counts as enabled only if it holds this assembly's path, compared
            // case-insensitively. An entry pointing anywhere else returns false.
            if (value.ToUpper() == entryAssembly.Location.ToUpper())
                return true;

            return false;
        }

        /// <summary>
        /// returns the stored license key if it was valid last check
        /// </summary>
        /// <returns></returns>
        private static string CheckLicenseKey()
        {
            // Both flags are set up front, so even the early null returns below mark the key and
            // the time as loaded.
            LicenseKeyLoaded = true;
            LastKeyCheckTimeLoaded = true;

            var value = Read(RegistryRootKeys.ALL, @"Software\Squirrels\Reflector 4", "KH");
            if (String.IsNullOrEmpty(value))
                return null;

            // The decrypted value has the form key|time, as written by StoreLicenseKey. For
            // example, "ABC|<time>" splits into kh[0]="ABC" and kh[1] as the time text.
            value = SquirrelsEncryption.DecryptString(value);

            string[] kh = value.Split('|');
            try
            {
                _LastKeyCheckTime = null;
                // A value with no separator makes kh[1] throw IndexOutOfRangeException. The catch
                // turns that into a null key, the same as an unparseable time.
                if (!SquirrelsWPFExtendedFunctionality.TryParseDateTime(kh[1], out _LastKeyCheckTime) || !_LastKeyCheckTime.HasValue)
                {
                    Squirrels.Logger.V(TAG, "[UX] [License] Bad license data stored. (Failed previous check)");
                    return null; // this was flagged as invalid last check
                }
            }
            catch (Exception ex)
            {
                Squirrels.Logger.V(TAG, "[UX] [License] Bad license data stored. Exception: " + ex.Message);
                return null;
            }

            return kh[0];
        }

        private static bool CheckOpenMenuAtStartup()
        {
            OpenMenuAtStartupLoaded = true;

            var value = Read(RegistryRootKeys.ALL, @"Software\Squirrels\Reflector 4", "OpenMenuAtStartup");
            bool result = false;

            // Only an explicit false is returned as is. Missing, unparseable or true values all
            // yield the field's default, true.
            if (!SquirrelsWPFExtendedFunctionality.TryParseBool(value, out result) || result)
                return _OpenMenuAtStartup;

            return result;
        }

        private static bool CheckShowQuickConnectAtStartup()
        {
            ShowQuickConnectAtStartupLoaded = true;

            var value = Read(RegistryRootKeys.ALL, @"Software\Squirrels\Reflector 4", "AutoDisplayQuickConnect");
            bool result = false;

            // Only an explicit true changes the result; anything else returns the field's default,
            // false.
            if (!SquirrelsWPFExtendedFunctionality.TryParseBool(value, out result) || !result)
                return _ShowQuickConnectAtStartup;

            return result;
        }

        private static bool CheckUseClassicRenderer()
        {
            UseClassicRendererLoaded = true;

            RegistryRootKeys rootKey = RegistryRootKeys.NONE;
            var value = Read(RegistryRootKeys.ALL, @"Software\Squirrels\Reflector 4", "UseClassicRenderer", out rootKey);
            bool result = false;

            // The local-machine flag follows the root alone, so it is set even when the value
            // there parses as false.
            if (rootKey == RegistryRootKeys.LOCAL_MACHINE)
                _UseClassicRendererSetInLocalMachine = true;

            if (!SquirrelsWPFExtendedFunctionality.TryParseBool(value, out result) || !result)
                return _UseClassicRenderer;

            return result;
        }

        private static bool CheckUseRoamingFolder()
        {
            UseRoamingFolderLoaded = true;

            var value = Read(RegistryRootKeys.ALL, @"Software\Squirrels\Reflector 4", "UseRoamingFolder");
            bool result = false;

            if (!SquirrelsWPFExtendedFunctionality.TryParseBool(value, out result) || !result)
                return _UseRoamingFolder;

            return result;
        }

        private static SquirrelsWebBrowserUtility.WebViewBrowserVersions CheckWebViewBrowserVersion()
        {
            WebViewBrowserVersionLoaded = true;

            // The lookup is keyed by the executable module's file name, and
            // StoreWebViewBrowserVersion uses the same key.
            return SquirrelsWebBrowserUtility.CheckWebViewBrowserVersion(Assembly.GetExecutingAssembly().ManifestModule.Name);
        }

        #endregion

        #region force loads

        static internal void ForceExpireLicense()
        {
            // Clears the cached key and empties the current-user KH value. The LicenseKey setter
            // cannot do this, because it ignores empty strings.
            _LicenseKey = null;
            Write(RegistryRootKeys.CURRENT_USER, @"Software\Squirrels\Reflector 4", "KH", "");
            // These property writes store an empty blv stamp and "False" for ph.
            BLWasValidated = false;
            PhonedHome = false;

            // installedHash receives a Base64 local-time stamp set ten days after now.
            Write(RegistryRootKeys.CURRENT_USER, @"Software\Squirrels\Reflector 4", "installedHash", SquirrelsEncryption.EncodeToBase64(DateTime.Now.AddDays(10).ToString()));

            SquirrelsProgramData.StoreKey("");
        }

        static internal string GetMassDeploymentLicenseKey()
        {
            Squirrels.Logger.D(TAG, "[UX] [License] Check if key was provided via registry entry");
            // Uncached, so it is read from the registry on each call.
            return Read(RegistryRootKeys.ALL, @"Software\Squirrels\Reflector 4", "Key");
        }

        static internal void LogSettings()
        {
            // Each property read triggers its lazy load, so logging also fills the caches.
            // LaunchAtLogin is read before its SetInLocalMachine companion, which then comes from
            // the same load.
            Squirrels.Logger.V(TAG, "[UX] [SETTINGS] [REG] DisableAutoUpdates                    " + DisableAutoUpdates.ToString());
            Squirrels.Logger.V(TAG, "[UX] [SETTINGS] [REG] LaunchAtLogin                         " + LaunchAtLogin.ToString());
            Squirrels.Logger.V(TAG, "[UX] [SETTINGS] [REG] LaunchAtLoginSetInLocalMachine        " + LaunchAtLoginSetInLocalMachine.ToString());
            Squirrels.Logger.V(TAG, "[UX] [SETTINGS] [REG] OpenMenuAtStartup                     " + OpenMenuAtStartup.ToString());
            Squirrels.Logger.V(TAG, "[UX] [SETTINGS] [REG] ShowQuickConnectAtStartup             " + ShowQuickConnectAtStartup.ToString());
            Squirrels.Logger.V(TAG, "[UX] [SETTINGS] [REG] UseClassicRenderer                    " + UseClassicRenderer.ToString());
            Squirrels.Logger.V(TAG, "[UX] [SETTINGS] [REG] UseClassicRendererSetInLocalMachine   " + UseClassicRendererSetInLocalMachine.ToString());
            Squirrels.Logger.V(TAG, "[UX] [SETTINGS] [REG] UseRoamingFolder                      " + UseRoamingFolder.ToString());
            Squirrels.Logger.V(TAG, "[UX] [SETTINGS] [REG] WebViewBrowserVersion                 " + WebViewBrowserVersion.ToString());
        }

        #endregion

        #region store

        private static void StoreLaunchAtLogin(bool launchAtLogin)
        {
            var entryAssembly = Assembly.GetExecutingAssembly();
            string keyName = null;

            if (DateTime.Now >= new DateTime(2020, 2, 1))
            {
                keyName = "Reflector4".ToUpper();
            }
            else // doing this such that we can remove the old key names
            {
                keyName = entryAssembly.GetName().Name;
            }

            string location = string.Empty;
            // An empty location is written when launch at login is off or disabled by
            // ReflectorConfigSettings. CheckLaunchAtLogin treats an empty value as false.
            if (launchAtLogin && !ReflectorConfigSettings.DisableLaunchAtLogin)
            {
                location = entryAssembly.Location;
            }
            // Always writes under the current-user root, whichever root CheckLaunchAtLogin found
            // the entry in.
            Write(RegistryRootKeys.CURRENT_USER, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", keyName, location);

            // Clearing the flag makes the next get re-read the Run entry instead of returning the
            // value just assigned.
            LaunchAtLoginLoaded = false;
        }

        internal static void StoreWebViewBrowserVersion(SquirrelsWebBrowserUtility.WebViewBrowserVersions browserVersion)
        {
            SquirrelsWebBrowserUtility.StoreWebViewBrowserVersion(System.Reflection.Assembly.GetExecutingAssembly().ManifestModule.Name, browserVersion);

            // Clearing the flag makes the next get fetch the stored version again through
            // CheckWebViewBrowserVersion.
            WebViewBrowserVersionLoaded = false;
        }

        private static void StoreLicenseKey(string license)
        {
            // Stores the key and the current UTC time, joined by '|' and encrypted as one value,
            // in the format CheckLicenseKey splits. The time comes from the clock here, not from
            // LastKeyCheckTime.
            Write(RegistryRootKeys.CURRENT_USER, @"Software\Squirrels\Reflector 4", "KH", SquirrelsEncryption.EncryptString(license + "|" + SquirrelsConversion.ConvertDateTimeToString(DateTime.UtcNow)));

            // Clearing the flag makes the next LicenseKey get decrypt and re-check the stored
            // value.
            LicenseKeyLoaded = false;
        }

        private static void StoreUseClassicRenderer(bool useClassicRenderer)
        {
            // Writes only the current-user value as "True" or "False", then clears the Loaded flag
            // so the next get re-reads all roots.
            Write(RegistryRootKeys.CURRENT_USER, @"Software\Squirrels\Reflector 4", "UseClassicRenderer", useClassicRenderer.ToString());

            UseClassicRendererLoaded = false;
        }

        #endregion
    }
}
