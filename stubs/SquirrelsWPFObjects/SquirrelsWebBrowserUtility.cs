// Stand-in for the maker's SquirrelsWPFObjects library (not served by any registry): SquirrelsWebBrowserUtility, the
// Internet Explorer version the WPF WebBrowser control emulates for this program (the per-user
// FEATURE_BROWSER_EMULATION registry value named after the executable).
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace SquirrelsWPFObjects
{
    public static class SquirrelsWebBrowserUtility
    {
        private const string BrowserEmulationKeyPath = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";

        /// <summary>Emulation modes; the numbers are the registry values Internet Explorer defines.</summary>
        public enum WebViewBrowserVersions : uint
        {
            UNKNOWN = 0,
            OS_DEFAULT = 1,
            IE9 = 9000,
            IE10 = 10000,
            IE11 = 11001
        }

        /// <summary>The mode set for the executable name (e.g. "Reflector 4.exe"); OS_DEFAULT when none is set,
        /// UNKNOWN for a value not listed above.</summary>
        public static WebViewBrowserVersions CheckWebViewBrowserVersion(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return WebViewBrowserVersions.UNKNOWN;
            }

            Dictionary<string, object> values = SquirrelsWindowsRegistry.GetAllValues(RegistryRootKeys.CURRENT_USER, BrowserEmulationKeyPath);
            object value;
            if (values == null || !values.TryGetValue(name, out value) || !(value is int))
            {
                return WebViewBrowserVersions.OS_DEFAULT;
            }

            uint mode = unchecked((uint)(int)value);
            if (Enum.IsDefined(typeof(WebViewBrowserVersions), mode))
            {
                return (WebViewBrowserVersions)mode;
            }
            return WebViewBrowserVersions.UNKNOWN;
        }

        /// <summary>Sets the mode for the executable name; OS_DEFAULT (or UNKNOWN) removes the setting.</summary>
        public static void StoreWebViewBrowserVersion(string name, WebViewBrowserVersions browserVersion)
        {
            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            if (browserVersion == WebViewBrowserVersions.OS_DEFAULT || browserVersion == WebViewBrowserVersions.UNKNOWN)
            {
                try
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(BrowserEmulationKeyPath, true))
                    {
                        key?.DeleteValue(name, false);
                    }
                }
                catch (Exception ex) when (ex is System.Security.SecurityException || ex is UnauthorizedAccessException || ex is System.IO.IOException)
                {
                    SquirrelsCommonLogger.WriteLine("[REG] Unable to clear browser emulation for " + name + ": " + ex.Message, SquirrelsCommonLogger.SquirrelsCommonLoggingLevel.Warning);
                }
                return;
            }

            SquirrelsWindowsRegistry.Write(RegistryRootKeys.CURRENT_USER, BrowserEmulationKeyPath, name, unchecked((int)(uint)browserVersion), RegistryValueKind.DWord);
        }
    }
}
