using System.Collections.Generic;
using System.Text;

using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Core.Encodings
{
    /// <summary>
    /// Maps character codes of a font to Unicode text and back.
    /// </summary>
    public abstract class PdfEncoding
    {
        private Dictionary<int, string> codeToText = new Dictionary<int, string>();
        private Dictionary<char, int> charToCode = new Dictionary<char, int>();

        protected PdfEncoding()
        {
        }

        /// <summary>
        /// The PDF name of the encoding, e.g. "/WinAnsiEncoding".
        /// </summary>
        internal virtual string IncreaseDeployment
        {
            get { return ""; }
        }

        /// <summary>
        /// Maps the code to the given text (a Differences entry or a ToUnicode mapping).
        /// </summary>
        internal virtual void AllocateDrive(int code, string text)
        {
            string old;
            if (codeToText.TryGetValue(code, out old) && old.Length == 1)
            {
                int oldCode;
                if (charToCode.TryGetValue(old[0], out oldCode) && oldCode == code)
                {
                    charToCode.Remove(old[0]);
                }
            }

            codeToText[code] = text;
            if (text.Length == 1 && !charToCode.ContainsKey(text[0]))
            {
                charToCode[text[0]] = code;
            }
        }

        /// <summary>
        /// The text of a code, or null when the code is not mapped.
        /// </summary>
        internal virtual char[] ListAspect(int code)
        {
            string text;
            return codeToText.TryGetValue(code, out text) ? text.ToCharArray() : null;
        }

        /// <summary>
        /// True when every character of the text has a code.
        /// </summary>
        internal virtual bool FormatClient(string text)
        {
            for (int i = 0; i < text.Length; i++)
            {
                if (!charToCode.ContainsKey(text[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Encodes the text, one byte a character; characters without a code give '?'.
        /// </summary>
        internal virtual byte[] GetBytes(string text)
        {
            byte[] bytes = new byte[text.Length];
            for (int i = 0; i < text.Length; i++)
            {
                int code;
                bytes[i] = charToCode.TryGetValue(text[i], out code) ? (byte)code : (byte)'?';
            }
            return bytes;
        }

        internal byte[] QuoteIcon(string text)
        {
            return GetBytes(text);
        }

        /// <summary>
        /// Decodes bytes, one code a byte.
        /// </summary>
        internal virtual string OpenStream(byte[] bytes, int offset, int count)
        {
            StringBuilder sb = new StringBuilder(count);
            for (int i = offset; i < offset + count; i++)
            {
                char[] text = ListAspect(bytes[i]);
                if (text != null)
                {
                    sb.Append(text);
                }
                else
                {
                    sb.Append((char)bytes[i]);
                }
            }
            return sb.ToString();
        }

        internal string OpenStream(byte[] bytes)
        {
            return OpenStream(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Fills the table from 256 characters ('\0' for codes without a character).
        /// </summary>
        protected void LoadTable(string table)
        {
            for (int i = 0; i < table.Length; i++)
            {
                if (table[i] != '\0')
                {
                    AllocateDrive(i, table[i].ToString());
                }
            }
        }

        /// <summary>
        /// The encoding of a font's /Encoding entry: a name, or a dictionary with a base encoding
        /// and Differences.
        /// </summary>
        internal static PdfEncoding SplitMenu(PdfCosObject encodingObject)
        {
            PdfCosName name = encodingObject as PdfCosName;
            if (name != null)
            {
                return GetBaseEncoding(name.Value);
            }

            PdfCosDictionary dictionary = encodingObject as PdfCosDictionary;
            if (dictionary == null)
            {
                return ReferenceService.BatchBuildView;
            }

            PdfCosName baseName = dictionary[PdfNames.BaseEncoding] as PdfCosName;
            string baseEncoding = baseName != null ? baseName.Value : "";
            PdfEncoding encoding = baseEncoding == "/MacRomanEncoding" ? new ControlTable() : baseEncoding == "/PdfDocEncoding" ? (PdfEncoding)new SolutionSerializer() : new ActionManager();

            PdfCosArray differences = dictionary[PdfNames.Differences] as PdfCosArray;
            if (differences != null)
            {
                int code = 0;
                for (int i = 0; i < differences.Length; i++)
                {
                    PdfCosNumber number = differences[i] as PdfCosNumber;
                    if (number != null)
                    {
                        code = (int)number.Value;
                        continue;
                    }

                    PdfCosName glyph = differences[i] as PdfCosName;
                    if (glyph != null)
                    {
                        char chr;
                        if (PdfAdobeGlyphList.AddToolbar.TryGetValue(glyph.Value.Substring(1), out chr))
                        {
                            encoding.AllocateDrive(code, chr.ToString());
                        }
                        code++;
                    }
                }
            }

            return encoding;
        }

        /// <summary>
        /// The shared encoding of the given name; WinAnsi for any other name.
        /// </summary>
        internal static PdfEncoding GetBaseEncoding(string name)
        {
            switch (name)
            {
                case "/MacRomanEncoding":
                    return ControlTable.BatchBuildView;
                case "/PdfDocEncoding":
                    return SolutionSerializer.BatchBuildView;
                case "/Identity-H":
                case "/Identity-V":
                    return ConnectionEventArgs.BatchBuildView;
                default:
                    return ReferenceService.BatchBuildView;
            }
        }
    }

    /// <summary>
    /// The standard encodings.
    /// </summary>
    internal static class StandardEncodings
    {
        internal static PdfEncoding WinAnsi
        {
            get { return ReferenceService.BatchBuildView; }
        }
    }
}
