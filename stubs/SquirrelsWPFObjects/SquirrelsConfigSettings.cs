// Stand-in for the maker's SquirrelsWPFObjects library (not served by any registry): SquirrelsConfigSettings, the
// base of ReflectorConfigSettings; typed reads of app.config appSettings (ConfigurationManager.AppSettings).
using System.Collections.Specialized;

namespace SquirrelsWPFObjects
{
    public class SquirrelsConfigSettings
    {
        /// <summary>The setting as a bool, or defaultValue when it is missing or not a bool.</summary>
        public static bool GetConfigValueAsBool(NameValueCollection appSettings, string key, bool defaultValue)
        {
            bool result;
            if (SquirrelsWPFExtendedFunctionality.TryParseBool(GetConfigValueAsString(appSettings, key), out result))
            {
                return result;
            }
            return defaultValue;
        }

        /// <summary>The setting as a double, or NaN when it is missing or not a number.</summary>
        public static double GetConfigValueAsDouble(NameValueCollection appSettings, string key)
        {
            double result;
            if (SquirrelsWPFExtendedFunctionality.TryParseDouble(GetConfigValueAsString(appSettings, key), out result))
            {
                return result;
            }
            return double.NaN;
        }

        /// <summary>The setting as written, or null when it is missing.</summary>
        public static string GetConfigValueAsString(NameValueCollection appSettings, string key)
        {
            if (appSettings == null || string.IsNullOrEmpty(key))
            {
                return null;
            }
            return appSettings.Get(key);
        }
    }
}
