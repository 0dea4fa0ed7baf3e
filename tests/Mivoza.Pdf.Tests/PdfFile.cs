/*
 * Reads written PDF bytes as Latin-1 text so that each character index equals a byte offset. It
 * checks the header and the final end marker, follows startxref to one cross-reference section,
 * and locates each in-use object from its 20-byte entry. Each object's text is stored under its
 * number. Find and StreamData then work only on those stored bodies.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Mivoza.Pdf.Tests
{
    /// <summary>
    /// A minimal reader of a written PDF for the tests: header, cross-reference table, objects,
    /// trailer and end marker.
    /// </summary>
    internal class PdfFile
    {
        internal readonly string Text;
        /// <summary>
        /// Holds each in-use object's text, from "N 0 obj" up to but not including "endobj". Free
        /// entries get no key.
        /// </summary>
        internal readonly Dictionary<int, string> Objects = new Dictionary<int, string>();

        internal PdfFile(byte[] data)
        {
            // Latin-1 maps every byte to one char, so the offsets in the xref table index this
            // string directly.
            Text = Encoding.Latin1.GetString(data);
            Assert.StartsWith("%PDF-1.", Text);
            Assert.EndsWith("%%EOF\r\n", Text);

            // The trailing \s*$ anchors the match at the end, so it takes the startxref that sits
            // just before the final %%EOF.
            Match startxref = Regex.Match(Text, @"startxref\s+(\d+)\s+%%EOF\s*$");
            Assert.True(startxref.Success, "startxref");
            int xref = int.Parse(startxref.Groups[1].Value, CultureInfo.InvariantCulture);
            // The stored offset must land exactly on the xref keyword, not merely near it.
            Assert.Equal("xref", Text.Substring(xref, 4));

            // Only the first subsection header is read. For example, "xref\r\n0 6\r\n" gives first
            // 0 and count 6.
            Match section = Regex.Match(Text.Substring(xref), @"^xref\s+(\d+) (\d+)\r?\n");
            Assert.True(section.Success, "xref section");
            int first = int.Parse(section.Groups[1].Value);
            int count = int.Parse(section.Groups[2].Value);
            // Entries begin right after the header line and are exactly 20 bytes each, so entry i
            // sits at that position plus 20 × i.
            int pos = xref + section.Length;
            for (int i = 0; i < count; i++, pos += 20)
            {
                string entry = Text.Substring(pos, 20);
                // Column 17 is the type letter. Entries that are not 'n', such as the free object
                // 0, are skipped but still advance pos.
                if (entry[17] != 'n')
                {
                    continue;
                }

                // The object number is the first number plus the index: first 0 and i 3 give
                // object 3.
                int number = first + i;
                int offset = int.Parse(entry.Substring(0, 10), CultureInfo.InvariantCulture);
                // The entry's generation field is not read; the object must start with generation
                // 0.
                Assert.StartsWith(number + " 0 obj", Text.Substring(offset));
                int end = Text.IndexOf("endobj", offset, StringComparison.Ordinal);
                Objects[number] = Text.Substring(offset, end - offset);
            }

            // After the loop, pos points just past the last entry, so the trailer must follow the
            // table directly.
            Assert.StartsWith("trailer", Text.Substring(pos));
        }

        /// <summary>
        /// The objects whose dictionary holds the given text.
        /// </summary>
        internal List<string> Find(string text)
        {
            // Matches text anywhere in the body, stream data included, using ordinal comparison,
            // in the dictionary's enumeration order.
            List<string> result = new List<string>();
            foreach (string body in Objects.Values)
            {
                if (body.Contains(text))
                {
                    result.Add(body);
                }
            }
            return result;
        }

        /// <summary>
        /// The data of a stream object.
        /// </summary>
        internal static string StreamData(string body)
        {
            // Starts after the first "stream" in the body and then skips every CR and LF that
            // follows it.
            int start = body.IndexOf("stream", StringComparison.Ordinal) + "stream".Length;
            while (body[start] == '\r' || body[start] == '\n')
            {
                start++;
            }
            int end = body.LastIndexOf("endstream", StringComparison.Ordinal);
            // The end-of-line marker before endstream is not part of the data.
            if (body[end - 1] == '\n')
            {
                // A CRLF before endstream drops 2 characters and a lone LF drops 1; a lone CR
                // stays in the data.
                end -= body[end - 2] == '\r' ? 2 : 1;
            }
            return body.Substring(start, end - start);
        }
    }
}
