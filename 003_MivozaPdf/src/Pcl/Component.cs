/*
 * Converts between raw PDF bytes and .NET values: a lenient number parser, byte-for-character
 * conversions between bytes and strings, hex output, and PDF and XMP date formatting and parsing.
 * The methods share no state, and each result depends only on its arguments and, for dates, the
 * local time zone. Date parsing reads fixed-width digit fields in order through Part. Part moves
 * the shared position only when a field parses, so once one field is missing, every later field
 * reads from the same spot and takes its default.
 */
using System;
using System.Globalization;
using System.Text;

namespace Mivoza.Pdf.Pcl
{
    /// <summary>
    /// Byte, string and date conversions of the PDF syntax.
    /// </summary>
    internal static class Component
    {
        /// <summary>
        /// Parses a number token (ASCII digits, sign, decimal point) of the given bytes.
        /// </summary>
        internal static double CheckView(byte[] buffer, int offset, int length)
        {
            // Digits, minus signs and a point are taken wherever they appear, and every other byte
            // is skipped. Each minus flips the sign. A scale of 0 means no point has been seen
            // yet. After a point the scale grows tenfold per digit, so "-3.25" gives value 325,
            // scale 100 and result -3.25.
            bool negative = false;
            double value = 0;
            double scale = 0;
            for (int i = offset; i < offset + length; i++)
            {
                byte b = buffer[i];
                if (b == '-')
                {
                    negative = !negative;
                }
                else if (b == '.')
                {
                    scale = 1;
                }
                else if (b >= '0' && b <= '9')
                {
                    value = value * 10 + (b - '0');
                    if (scale > 0)
                    {
                        scale *= 10;
                    }
                }
            }

            if (scale > 0)
            {
                value /= scale;
            }

            return negative ? -value : value;
        }

        /// <summary>
        /// Bytes to text, one character a byte.
        /// </summary>
        internal static string AddToolbar(byte[] buffer, int offset, int length)
        {
            StringBuilder sb = new StringBuilder(length);
            for (int i = offset; i < offset + length; i++)
            {
                // Each byte becomes the character with the same code, 0 to 255, which is what
                // DeleteDrive reverses.
                sb.Append((char)buffer[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Bytes to hexadecimal text.
        /// </summary>
        internal static string DisconnectServer(byte[] buffer)
        {
            StringBuilder sb = new StringBuilder(buffer.Length * 2);
            for (int i = 0; i < buffer.Length; i++)
            {
                // Each byte gives two uppercase hex digits, so 10 becomes "0A" and an empty array
                // gives an empty string.
                sb.Append(buffer[i].ToString("X2", CultureInfo.InvariantCulture));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Text to bytes, the low byte of each character; null for null.
        /// </summary>
        internal static byte[] DeleteDrive(string text)
        {
            if (text == null)
            {
                return null;
            }
            byte[] buffer = new byte[text.Length];
            for (int i = 0; i < text.Length; i++)
            {
                // Only the low 8 bits survive, so a round trip with AddToolbar is exact only for
                // character codes 0 to 255.
                buffer[i] = (byte)text[i];
            }
            return buffer;
        }

        /// <summary>
        /// A date in PDF date format: D:YYYYMMDDHHmmSSOHH'mm'.
        /// </summary>
        internal static string GenerateBitmap(DateTime date)
        {
            // Local and Unspecified kinds both take the local zone's offset at that instant, so
            // daylight saving is included. Only Utc counts as zero offset.
            TimeSpan offset = date.Kind == DateTimeKind.Utc ? TimeSpan.Zero : TimeZoneInfo.Local.GetUtcOffset(date);
            string text = "D:" + date.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            if (offset == TimeSpan.Zero)
            {
                return text + "Z00'00'";
            }

            text += offset < TimeSpan.Zero ? "-" : "+";
            offset = offset.Duration();
            // Duration drops the sign after it has been written, so an offset of -5:30 gives
            // "-05'30'".
            return text + offset.Hours.ToString("00", CultureInfo.InvariantCulture) + "'" + offset.Minutes.ToString("00", CultureInfo.InvariantCulture) + "'";
        }

        /// <summary>
        /// A date in XMP (ISO 8601) format: YYYY-MM-DDThh:mm:ss+hh:mm.
        /// </summary>
        internal static string DetachAspect(DateTime date)
        {
            TimeSpan offset = date.Kind == DateTimeKind.Utc ? TimeSpan.Zero : TimeZoneInfo.Local.GetUtcOffset(date);
            string text = date.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture);
            if (offset == TimeSpan.Zero)
            {
                // The XMP form writes a zero offset as a bare Z and otherwise gives hh:mm, such as
                // "+02:00".
                return text + "Z";
            }

            text += offset < TimeSpan.Zero ? "-" : "+";
            offset = offset.Duration();
            return text + offset.Hours.ToString("00", CultureInfo.InvariantCulture) + ":" + offset.Minutes.ToString("00", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses a PDF date (D:YYYYMMDDHHmmSSOHH'mm', every part after the year optional) to local
        /// time; text that is no date gives DateTime.MinValue.
        /// </summary>
        internal static DateTime AllocateDrive(string text)
        {
            if (text == null)
            {
                return DateTime.MinValue;
            }

            text = text.Trim();
            if (text.StartsWith("D:"))
            {
                text = text.Substring(2);
            }

            int pos = 0;
            // Only the year is required. Later missing fields default to the first month, the
            // first day and midnight.
            int year = Part(text, ref pos, 4, -1);
            if (year < 0)
            {
                return DateTime.MinValue;
            }

            int month = Part(text, ref pos, 2, 1);
            int day = Part(text, ref pos, 2, 1);
            int hour = Part(text, ref pos, 2, 0);
            int minute = Part(text, ref pos, 2, 0);
            int second = Part(text, ref pos, 2, 0);

            try
            {
                // An out-of-range field, such as month 13, makes the constructor throw an
                // ArgumentException subtype, which is caught below.
                DateTime date = new DateTime(year, month, day, hour, minute, second);
                if (pos >= text.Length)
                {
                    // Without a zone designator the time is taken as local.
                    return DateTime.SpecifyKind(date, DateTimeKind.Local);
                }

                // Z is accepted as a sign. Any offset digits after it are applied like those after
                // a plus.
                char sign = text[pos++];
                if (sign != '+' && sign != '-' && sign != 'Z')
                {
                    return DateTime.SpecifyKind(date, DateTimeKind.Local);
                }

                int offsetHours = Part(text, ref pos, 2, 0);
                // The apostrophe between offset hours and minutes is optional.
                if (pos < text.Length && text[pos] == '\'')
                {
                    pos++;
                }
                int offsetMinutes = Part(text, ref pos, 2, 0);
                TimeSpan offset = new TimeSpan(offsetHours, offsetMinutes, 0);
                if (sign == '-')
                {
                    offset = offset.Negate();
                }

                // An offset of +02'00' on 12:00 means 10:00 UTC, which is then shown in the local
                // zone. An offset beyond 14 hours throws and gives MinValue.
                return new DateTimeOffset(date, offset).LocalDateTime;
            }
            catch (ArgumentException)
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Reads exactly length digits at pos, and NumberStyles.None rejects signs and spaces. On a
        /// short or non-digit field it returns missing and leaves pos unchanged.
        /// </summary>
        private static int Part(string text, ref int pos, int length, int missing)
        {
            if (pos + length > text.Length)
            {
                return missing;
            }

            int value;
            if (!int.TryParse(text.Substring(pos, length), NumberStyles.None, CultureInfo.InvariantCulture, out value))
            {
                return missing;
            }

            pos += length;
            return value;
        }
    }
}
