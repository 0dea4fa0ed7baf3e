using System;
using System.Text;
using System.Globalization;

namespace Mivoza.Pdf.Pcl
{
    /// <summary>
    ///  Implements methods that help handle special characters and byte buffers.
    /// </summary>
    internal class AspectContext
    {
        /// <summary>
        /// Prevents a default instance of the <see cref="AspectContext" /> class from being created.
        /// </summary>
        private AspectContext() { }

        /// <summary>
        /// Finds the first position of the pattern in the data, starting at the specified offset.
        /// </summary>
        internal static int DeleteDrive(byte[] data, int offset, byte[] pattern)
        {
            // Boyer-Moore-Horspool style search; returns the start index of the first match at or
            // after offset, or -1 when none fits before the end of data.
            int position;
            // One entry per byte value; bytes absent from the pattern keep 0, so every slot needs
            // no initialisation and the table holds pattern lengths up to 255 only, since entries
            // are stored as bytes.
            byte[] skipTable = new byte[256];

            // A later occurrence of a byte overwrites an earlier one, so each entry holds the
            // distance from the last occurrence to the pattern end; for "abca" the table gives
            // a=0, b=2, c=1.
            for (position = 0; position < pattern.Length; position++)
                skipTable[pattern[position]] = (byte)(pattern.Length - position - 1);

            position = offset;
            // Stops once fewer than pattern.Length bytes remain, so the inner compare never reads
            // past data.
            while (position <= (data.Length - pattern.Length))
            {
                int index;
                // Compares right to left; index ends at the first mismatching position, or -1 on a
                // full match.
                for (index = pattern.Length - 1; index >= 0 && pattern[index] == data[position + index]; --index);
                if (index < 0) return position;
                // Shift aligns the mismatching data byte with its last occurrence in the pattern;
                // the Max with 1 guarantees forward progress when that formula gives zero or a
                // negative value.
                position += System.Math.Max(skipTable[data[position + index]] - pattern.Length + 1 + index, 1);
            }

            return -1;
        }

        /// <summary>
        /// Compares the specified ranges of two byte arrays.
        /// </summary>
        internal static bool AddToolbar(byte[] data, int offset, byte[] other, int otherOffset, int length)
        {
            // Caller must keep both ranges inside their arrays; a length of zero or less always
            // returns true.
            bool areEqual = true;

            for (int i = 0; i < length; i++)
            {
                if (data[offset + i] != other[otherOffset + i])
                {
                    areEqual = false;
                    break;
                }
            }

            return areEqual;
        }

        /// <summary>
        /// Checks whether the character is a whitespace character.
        /// </summary>
        internal static bool DisconnectServer(int character)
        {
            // Treats NUL, tab, line feed, form feed, carriage return and space as whitespace.
            if (character == 0 || character == 9 || character == 10 || character == 12 || character == 13 || character == 32)
                return true;

            return false;
        }

        /// <summary>
        /// Checks whether the character is a delimiter character.
        /// </summary>
        internal static bool CheckView(int character)
        {
            // Matches the delimiters ( ) < > [ ] { } and /.
            return character == 40
                || character == 41
                || character == 60
                || character == 62
                || character == 91
                || character == 93
                || character == 123
                || character == 125
                || character == 47;
        }

        /// <summary>
        /// Generates the string value, escaping characters using hex escape if needed.
        /// </summary>
        internal static string DetachAspect(string value)
        {
            return DetachAspect(value, false);
        }

        /// <summary>
        /// Generates the string value, escaping characters using hex escape if needed.
        /// </summary>
        internal static string DetachAspect(string value, bool isName)
        {
            // For names the leading '/' is written unescaped and the first input character is
            // skipped, so the value is expected to already start with the name marker.
            StringBuilder result = new StringBuilder(isName ? "/" : "");
            for (int i = isName ? 1 : 0; i < value.Length; i++)
            {
                // Escapes delimiters, whitespace, non-ASCII, '#' and '%' so the result can be read
                // back by the '#' decoding below.
                if (AspectContext.CheckView((int)value[i])
                    || AspectContext.DisconnectServer((int)value[i])
                    || value[i] > 0x7f
                    || value[i] == '#'
                    || value[i] == '%')
                {
                    // The cast to Byte keeps only the low 8 bits, so characters above 0xFF lose
                    // their high byte; 'é' (0xE9) becomes "#E9".
                    result.AppendFormat(CultureInfo.InvariantCulture, "#{0:X2}", (Byte)value[i]);
                }
                else
                {
                    result.Append(value[i]);
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// Generates the string value from escaped value.
        /// </summary>
        internal static string GenerateBitmap(string value)
        {
            if (value == null)
            {
                return "";
            }

            StringBuilder result = new StringBuilder();
            for (int i = 0; i < value.Length; i++)
            {
                // Each '#' must be followed by two hex digits; a shorter tail makes Substring
                // throw and non-hex digits make Parse throw.
                if (value[i] == '#')
                {
                    string hex = value.Substring(i + 1, 2);
                    int c = int.Parse(hex, NumberStyles.HexNumber);
                    result.Append((char)c);
                    // Skips the two hex digits already consumed; the loop increment then moves
                    // past the '#' sequence.
                    i += 2;
                }
                else
                {
                    result.Append(value[i]);
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Fills the array with the specified value.
        /// </summary>
        internal static void AllocateDrive(byte[] data, byte value)
        {
            // Fills the first 32 bytes directly, then doubles the filled prefix with block copies,
            // so large buffers need only a logarithmic number of copies.
            int copylength = 32;

            int copied = 0;
            int toCopy = Math.Min(copylength, data.Length);

            while (copied < toCopy)
            {
                data[copied++] = value;
            }

            toCopy = data.Length;
            while (copied < toCopy)
            {
                // Copies from offset 0 the current chunk length, clamped to the remaining space;
                // the source range is always inside the already filled prefix because copylength
                // never exceeds copied here.
                Buffer.BlockCopy(data, 0, data, copied, Math.Min(copylength, toCopy - copied));
                // Can overshoot data.Length on the last pass, which only ends the loop.
                copied += copylength;
                copylength *= 2;
            }
        }

        /// <summary>
        /// Generates an array of random bytes.
        /// </summary>
        internal static byte[] CopyMenuItem(int length)
        {
            byte[] currentResource = new byte[length];
            // Seed mixes memory use and two clocks; the sum is truncated to int by the cast.
            Random value = new Random((int)(GC.GetTotalMemory(false) + DateTime.Now.Ticks + Environment.TickCount));
            value.NextBytes(currentResource);
            return currentResource;
        }
        
        /// <summary>
        /// String to enum converter.
        /// </summary>
        internal static T ListAspect<T>(string value, T defaultValue)
        {
            // The first character of value is always dropped before matching, so input is expected
            // with a one-character prefix such as a name marker; strings of length 0 or 1 return
            // the default.
            T toBeReturned = defaultValue;
            if (value.Length > 1)
            {
                value = value.Substring(1);
                // IsDefined is case-sensitive, so the case-insensitive Parse only runs for
                // exact-case member names.
                if (Enum.IsDefined(typeof(T), value))
                    toBeReturned = (T)Enum.Parse(typeof(T), value, true);
            }
            return toBeReturned;
        }

    }
}
