using System.Collections.Generic;
using System.Globalization;

namespace Mivoza.Pdf.Pcl
{
    /// <summary>
    /// Fills the SASLprep (RFC 4013 / RFC 3454) tables that WindowHelper reads when it prepares an
    /// AES-256 password. Single characters or inclusive [first, last] ranges of the BMP.
    /// </summary>
    internal partial class IconScope
    {
        static IconScope()
        {
            // B.1: mapped to nothing.
            nameID = Expand(new char[][] { new[] { '\u00AD' }, new[] { '\u034F' }, new[] { '\u1806' }, new[] { '\u180B', '\u180D' },
                new[] { '\u200B', '\u200D' }, new[] { '\u2060' }, new[] { '\uFE00', '\uFE0F' }, new[] { '\uFEFF' } });

            // C.1.2: non-ASCII space characters (mapped to a space).
            childLock = Expand(new char[][] { new[] { '\u00A0' }, new[] { '\u1680' }, new[] { '\u2000', '\u200B' }, new[] { '\u202F' },
                new[] { '\u205F' }, new[] { '\u3000' } });

            // C.2.1 and C.2.2: control characters.
            parentCategory = new char[][] { new[] { '\u0000', '\u001F' }, new[] { '\u007F', '\u009F' }, new[] { '\u06DD' }, new[] { '\u070F' },
                new[] { '\u180E' }, new[] { '\u200C', '\u200D' }, new[] { '\u2028', '\u2029' }, new[] { '\u2060', '\u2063' },
                new[] { '\u206A', '\u206F' }, new[] { '\uFEFF' }, new[] { '\uFFF9', '\uFFFC' } };

            // C.3: private use.
            outputHeader = new char[][] { new[] { '\uE000', '\uF8FF' } };

            // C.4: non-character code points.
            containerLength = new char[][] { new[] { '\uFDD0', '\uFDEF' }, new[] { '\uFFFE', '\uFFFF' } };

            // C.5: surrogate code points. In a .NET string surrogates are the UTF-16 form of the
            // characters beyond the BMP, so none is refused here.
            previousHandler = new char[0][];

            // C.6: inappropriate for plain text.
            urlSet = new char[][] { new[] { '\uFFF9', '\uFFFD' } };

            // C.7: inappropriate for canonical representation.
            activeUri = new char[][] { new[] { '\u2FF0', '\u2FFB' } };

            // C.8: change display properties or deprecated.
            managerEnabled = new char[][] { new[] { '\u0340', '\u0341' }, new[] { '\u200E', '\u200F' }, new[] { '\u202A', '\u202E' },
                new[] { '\u206A', '\u206F' } };

            // C.9: tagging characters, all beyond the BMP.
            variableMap = new char[0][];

            // D.1: characters with bidirectional property R or AL.
            cancelCount = new char[][] { new[] { '\u05BE' }, new[] { '\u05C0' }, new[] { '\u05C3' }, new[] { '\u05D0', '\u05EA' },
                new[] { '\u05F0', '\u05F4' }, new[] { '\u061B' }, new[] { '\u061F' }, new[] { '\u0621', '\u063A' }, new[] { '\u0640', '\u064A' },
                new[] { '\u066D', '\u066F' }, new[] { '\u0671', '\u06D5' }, new[] { '\u06DD' }, new[] { '\u06E5', '\u06E6' },
                new[] { '\u06FA', '\u06FE' }, new[] { '\u0700', '\u070D' }, new[] { '\u0710' }, new[] { '\u0712', '\u072C' },
                new[] { '\u0780', '\u07A5' }, new[] { '\u07B1' }, new[] { '\u200F' }, new[] { '\uFB1D' }, new[] { '\uFB1F', '\uFB28' },
                new[] { '\uFB2A', '\uFB36' }, new[] { '\uFB38', '\uFB3C' }, new[] { '\uFB3E' }, new[] { '\uFB40', '\uFB41' },
                new[] { '\uFB43', '\uFB44' }, new[] { '\uFB46', '\uFBB1' }, new[] { '\uFBD3', '\uFD3D' }, new[] { '\uFD50', '\uFD8F' },
                new[] { '\uFD92', '\uFDC7' }, new[] { '\uFDF0', '\uFDFC' }, new[] { '\uFE70', '\uFE74' }, new[] { '\uFE76', '\uFEFC' } };

            // A.1 (unassigned code points) and D.2 (bidirectional property L) come from the
            // character database of the framework.
            currentUserData = Ranges(c => c < '\uD800' || c > '\uDFFF' ? CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.OtherNotAssigned : false);
            rootWrapper = Ranges(c =>
            {
                UnicodeCategory category = CharUnicodeInfo.GetUnicodeCategory(c);
                bool letter = category == UnicodeCategory.UppercaseLetter || category == UnicodeCategory.LowercaseLetter
                    || category == UnicodeCategory.TitlecaseLetter || category == UnicodeCategory.ModifierLetter
                    || category == UnicodeCategory.OtherLetter || category == UnicodeCategory.SpacingCombiningMark;
                return letter && !InRanges(c, cancelCount);
            });
        }

        private static char[] Expand(char[][] ranges)
        {
            List<char> result = new List<char>();
            foreach (char[] range in ranges)
            {
                for (int c = range[0]; c <= range[range.Length - 1]; c++)
                {
                    result.Add((char)c);
                }
            }
            return result.ToArray();
        }

        private static bool InRanges(char c, char[][] ranges)
        {
            foreach (char[] range in ranges)
            {
                if (c >= range[0] && c <= range[range.Length - 1])
                {
                    return true;
                }
            }
            return false;
        }

        private static char[][] Ranges(System.Func<char, bool> test)
        {
            List<char[]> result = new List<char[]>();
            int start = -1;
            for (int c = 0; c <= 0x10000; c++)
            {
                bool inside = c < 0x10000 && test((char)c);
                if (inside && start < 0)
                {
                    start = c;
                }
                else if (!inside && start >= 0)
                {
                    result.Add(new[] { (char)start, (char)(c - 1) });
                    start = -1;
                }
            }
            return result.ToArray();
        }
    }
}
