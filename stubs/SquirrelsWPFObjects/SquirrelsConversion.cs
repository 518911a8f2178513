// Stand-in for the maker's SquirrelsWPFObjects library (not served by any registry): SquirrelsConversion, conversions
// between bytes, images, dates, display strings and screen units.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SquirrelsWPFObjects
{
    public static class SquirrelsConversion
    {
        /// <summary>Decodes image bytes (PNG, JPEG, ...) into a frozen BitmapFrame; null when there are none or they are not an image.</summary>
        public static ImageSource ConvertByteArrayToImageSource(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
            {
                return null;
            }

            try
            {
                using (MemoryStream stream = new MemoryStream(bytes))
                {
                    BitmapFrame frame = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                    if (frame.CanFreeze)
                    {
                        frame.Freeze();
                    }
                    return frame;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>The date in round-trip form ("o"), which SquirrelsWPFExtendedFunctionality.TryParseDateTime reads back exactly.</summary>
        public static string ConvertDateTimeToString(DateTime dateTime)
        {
            return dateTime.ToString("o", CultureInfo.InvariantCulture);
        }

        /// <summary>Turns character escapes in names and metadata into the characters they stand for: HTML/XML
        /// entities ("&amp;amp;", "&amp;#233;") and DNS-SD decimal escapes ("\032" for a space).</summary>
        public static string ConvertSpecialChars(string text)
        {
            return ConvertSpecialChars(text, false);
        }

        /// <summary>As ConvertSpecialChars(text); when removeControlChars is true, control characters (such as the
        /// NUL terminators of native strings) are dropped and the result is trimmed.</summary>
        public static string ConvertSpecialChars(string text, bool removeControlChars)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            StringBuilder builder = new StringBuilder(text.Length);
            for (int index = 0; index < text.Length; index++)
            {
                char c = text[index];
                if (c == '\\' && index + 3 < text.Length && char.IsDigit(text[index + 1]) && char.IsDigit(text[index + 2]) && char.IsDigit(text[index + 3]))
                {
                    int code = int.Parse(text.Substring(index + 1, 3), CultureInfo.InvariantCulture);
                    if (code <= 255)
                    {
                        builder.Append((char)code);
                        index += 3;
                        continue;
                    }
                }
                builder.Append(c);
            }

            string result = WebUtility.HtmlDecode(builder.ToString());

            if (removeControlChars)
            {
                StringBuilder cleaned = new StringBuilder(result.Length);
                foreach (char c in result)
                {
                    if (!char.IsControl(c))
                    {
                        cleaned.Append(c);
                    }
                }
                result = cleaned.ToString().Trim();
            }

            return result;
        }

        /// <summary>A rectangle in screen pixels (e.g. Screen.WorkingArea) converted to WPF units using the DPI of the
        /// window's presentation source; null when the window has none yet.</summary>
        public static System.Drawing.Rectangle? ConvertWinFormsScreenRectangleToWpfUnitsRectangle(System.Drawing.Rectangle rectangle, Window window)
        {
            if (window == null)
            {
                return null;
            }

            PresentationSource source = PresentationSource.FromVisual(window);
            if (source == null || source.CompositionTarget == null)
            {
                return null;
            }

            Matrix fromDevice = source.CompositionTarget.TransformFromDevice;
            Point topLeft = fromDevice.Transform(new Point(rectangle.Left, rectangle.Top));
            Point bottomRight = fromDevice.Transform(new Point(rectangle.Right, rectangle.Bottom));
            return new System.Drawing.Rectangle(
                (int)Math.Round(topLeft.X),
                (int)Math.Round(topLeft.Y),
                (int)Math.Round(bottomRight.X - topLeft.X),
                (int)Math.Round(bottomRight.Y - topLeft.Y));
        }
    }
}
