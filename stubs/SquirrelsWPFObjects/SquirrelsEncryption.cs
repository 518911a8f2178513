// Stand-in for the maker's SquirrelsWPFObjects library (not served by any registry): SquirrelsEncryption, the
// base64 encoding ReflectorRegistrySettings and ReflectorSettings apply to stored values. It only obscures the
// values; it is not encryption.
using System;
using System.Text;

namespace SquirrelsWPFObjects
{
    public static class SquirrelsEncryption
    {
        /// <summary>UTF-8 text to base64; null stays null.</summary>
        public static string EncodeToBase64(string value)
        {
            if (value == null)
            {
                return null;
            }
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
        }

        /// <summary>Base64 back to text; null stays null, text that is not base64 gives an empty string.</summary>
        public static string DecodeFromBase64(string value)
        {
            if (value == null)
            {
                return null;
            }

            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(value));
            }
            catch (FormatException)
            {
                return string.Empty;
            }
        }

        /// <summary>Obscures a value for storage (base64).</summary>
        public static string EncryptString(string value)
        {
            return EncodeToBase64(value);
        }

        /// <summary>Reverses EncryptString; null stays null, an unreadable value gives an empty string.</summary>
        public static string DecryptString(string value)
        {
            return DecodeFromBase64(value);
        }
    }
}
