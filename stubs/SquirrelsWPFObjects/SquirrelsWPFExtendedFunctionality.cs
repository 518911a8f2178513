// Stand-in for the maker's SquirrelsWPFObjects library (not served by any registry): SquirrelsWPFExtendedFunctionality,
// lenient parsing of stored values, text measuring and Thickness scaling.
using System;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Media;

namespace SquirrelsWPFObjects
{
    public static class SquirrelsWPFExtendedFunctionality
    {
        /// <summary>Parses "true"/"false" (any case) or an integer (non-zero is true).</summary>
        public static bool TryParseBool(string value, out bool result)
        {
            result = false;
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            value = value.Trim();
            if (bool.TryParse(value, out result))
            {
                return true;
            }

            int number;
            if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
            {
                result = number != 0;
                return true;
            }

            result = false;
            return false;
        }

        /// <summary>As TryParseBool; result is defaultValue when the value cannot be parsed.</summary>
        public static bool TryParseBool(string value, bool defaultValue, out bool result)
        {
            if (TryParseBool(value, out result))
            {
                return true;
            }
            result = defaultValue;
            return false;
        }

        /// <summary>Parses an integer; result is defaultValue when the value cannot be parsed.</summary>
        public static bool TryParseInt(string value, int defaultValue, out int result)
        {
            if (!string.IsNullOrWhiteSpace(value)
                && (int.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.CurrentCulture, out result)
                    || int.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result)))
            {
                return true;
            }
            result = defaultValue;
            return false;
        }

        /// <summary>Parses a number written in the current culture or the invariant one.</summary>
        public static bool TryParseDouble(string value, out double result)
        {
            result = double.NaN;
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            value = value.Trim();
            if (double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out result)
                || double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result))
            {
                return true;
            }

            result = double.NaN;
            return false;
        }

        /// <summary>Parses a date written by SquirrelsConversion.ConvertDateTimeToString (round-trip form), or by
        /// DateTime.ToString in the current or the invariant culture. result is null when it cannot be parsed.</summary>
        public static bool TryParseDateTime(string value, out DateTime? result)
        {
            result = null;
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            value = value.Trim();
            DateTime parsed;
            if (DateTime.TryParseExact(value, "o", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out parsed)
                || DateTime.TryParse(value, CultureInfo.CurrentCulture, DateTimeStyles.None, out parsed)
                || DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed))
            {
                result = parsed;
                return true;
            }
            return false;
        }

        /// <summary>Spreads text out by putting the given number of spaces between its characters ("AB12" becomes "A B 1 2").</summary>
        public static string ExpandText(string text, int spacesBetweenCharacters)
        {
            if (string.IsNullOrEmpty(text) || spacesBetweenCharacters <= 0)
            {
                return text;
            }

            string spacing = new string(' ', spacesBetweenCharacters);
            StringBuilder builder = new StringBuilder(text.Length * (spacesBetweenCharacters + 1));
            for (int index = 0; index < text.Length; index++)
            {
                if (index > 0)
                {
                    builder.Append(spacing);
                }
                builder.Append(text[index]);
            }
            return builder.ToString();
        }

        /// <summary>True when the text, set on one line in the given font, is wider than availableWidth.
        /// lines is the number of lines the text needs when wrapped to that width (0 when nothing can be measured).</summary>
        public static bool GetIsTextTrimmed(FontFamily fontFamily, FontStyle fontStyle, FontWeight fontWeight, FontStretch fontStretch, string text, FlowDirection flowDirection, double fontSize, double availableWidth, out int lines)
        {
            lines = 0;
            if (string.IsNullOrEmpty(text) || fontFamily == null || double.IsNaN(availableWidth) || availableWidth <= 0 || double.IsNaN(fontSize) || fontSize <= 0)
            {
                return false;
            }

            Typeface typeface = new Typeface(fontFamily, fontStyle, fontWeight, fontStretch);
            FormattedText singleLine = new FormattedText(text, CultureInfo.CurrentCulture, flowDirection, typeface, fontSize, Brushes.Black, 1.0);

            FormattedText wrapped = new FormattedText(text, CultureInfo.CurrentCulture, flowDirection, typeface, fontSize, Brushes.Black, 1.0);
            wrapped.MaxTextWidth = availableWidth;
            double lineHeight = singleLine.Height;
            lines = lineHeight > 0 ? (int)Math.Round(wrapped.Height / lineHeight) : 1;
            if (lines < 1)
            {
                lines = 1;
            }

            return singleLine.WidthIncludingTrailingWhitespace > availableWidth;
        }

        /// <summary>Each side of the thickness multiplied by scaleFactor.</summary>
        public static Thickness ScaleThickness(Thickness thickness, double scaleFactor)
        {
            return new Thickness(thickness.Left * scaleFactor, thickness.Top * scaleFactor, thickness.Right * scaleFactor, thickness.Bottom * scaleFactor);
        }
    }
}
