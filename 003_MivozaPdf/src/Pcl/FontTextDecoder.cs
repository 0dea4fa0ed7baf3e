/*
 * Turns the bytes of a text string into glyphs, using an encoding chosen once at construction from
 * a font dictionary. ResolveEncoding picks a built-in named encoding, a matching entry of the
 * given collection, or a base encoding patched by a Differences array. If a ToUnicode stream is
 * present and the Encoding name is not WinAnsiEncoding, it wraps the result in a SymbolFactory and
 * fills it with ParseToUnicodeMap. DisconnectServer then splits the bytes into one- or two-byte
 * codes according to the type of the chosen encoding, and asks it for each code's characters.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Mivoza.Pdf;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Encodings;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Pcl
{
    // Mivoza.Pdf.Pcl.FontTextDecoder
    internal class FontTextDecoder
    {

        /// <summary>
        /// The Load and Parse helpers write straight into this field rather than returning values,
        /// so they depend on ResolveEncoding's order of calls.
        /// </summary>
        private PdfEncoding myencoding;

        internal FontTextDecoder(PdfCosDictionary fontDictionary, PdfEncodingCollection encodings)
        {
            myencoding = ResolveEncoding(fontDictionary, encodings);
        }

        internal PdfEncoding AddToolbar { get { return myencoding; } }

        /// <summary>
        /// Produces one PdfTextGlyph per character code. Each glyph stores the code in DetachAspect
        /// and its characters in Text. GenerateBitmap stays 1, except that it is set to 2 when the
        /// code was built from two bytes.
        /// </summary>
        internal List<PdfTextGlyph> DisconnectServer(byte[] bytes)
        {
            List<PdfTextGlyph> bytewords = new List<PdfTextGlyph>();

            // A BuilderFactory encoding treats each byte as its own code.
            if (myencoding is BuilderFactory)
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    PdfTextGlyph textglyph = new PdfTextGlyph();
                    textglyph.DetachAspect = bytes[i];
                    textglyph.Text = new string(myencoding.ListAspect((int)bytes[i]));
                    bytewords.Add(textglyph);
                }
            }
            else if (myencoding is DeviceInfo)
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    PdfTextGlyph textglyph = new PdfTextGlyph();

                    // For DeviceInfo, a byte below 128 is a single code. A byte of 128 or more
                    // starts a two-byte code, unless it is the last byte, in which case it stands
                    // alone.
                    if ((bytes[i] < 128) || ((i + 1) >= bytes.Length))
                    {
                        textglyph.DetachAspect = bytes[i];
                        textglyph.Text = new string(myencoding.ListAspect((int)bytes[i]));
                    }
                    else
                    {
                        // Example: bytes 0x81 0x40 give 0x81 * 256 + 0x40 = 33088, and i then
                        // skips the second byte.
                        textglyph.DetachAspect = (int)bytes[i] * 256 + bytes[i + 1];
                        textglyph.GenerateBitmap = 2;
                        textglyph.Text = new string(myencoding.ListAspect(textglyph.DetachAspect));
                        i++;
                    }

                    bytewords.Add(textglyph);
                }
            }
            else if (myencoding is SymbolFactory)
            {
                SymbolFactory uniencoding = myencoding as SymbolFactory;

                for (int i = 0; i < bytes.Length; i++)
                {
                    PdfTextGlyph textglyph = new PdfTextGlyph();

                    // For SymbolFactory, the lone byte becomes the code only when ResolveReference
                    // accepts it. Otherwise the code stays 0 unless the two-byte test below
                    // succeeds.
                    if (uniencoding.ResolveReference(bytes[i]))
                    {
                        textglyph.DetachAspect = (int)bytes[i];
                    }

                    // A two-byte code made with the next byte replaces the single-byte one when
                    // DeployFile accepts it, and then the next byte is consumed.
                    if ((i + 1) < bytes.Length)
                    {
                        int code = (int)bytes[i] * 256 + bytes[i + 1];

                        if (uniencoding.DeployFile(code))
                        {
                            i++;
                            textglyph.DetachAspect = code;
                            textglyph.GenerateBitmap = 2;
                        }
                    }

                    // ListAspect may return null here, which leaves the glyph's Text null.
                    char[] glyphchars = myencoding.ListAspect(textglyph.DetachAspect);

                    if (glyphchars != null)
                    {
                        textglyph.Text = new string(glyphchars);
                    }

                    bytewords.Add(textglyph);
                }
            }
            else if ((myencoding is CommandCollection) || (myencoding is ConnectionEventArgs))
            {
                // CommandCollection and ConnectionEventArgs read the bytes as pairs, with the high
                // byte first. The loop runs bytes.Length / 2 times, so an odd trailing byte is
                // dropped. Example: 5 bytes give 2 glyphs.
                for (int i = 0; i < (bytes.Length / 2); i++)
                {
                    PdfTextGlyph textglyph = new PdfTextGlyph();
                    textglyph.GenerateBitmap = 2;
                    textglyph.DetachAspect = (int)bytes[2 * i] * 256 + (int)bytes[2 * i + 1];
                    textglyph.Text = new string(myencoding.ListAspect(textglyph.DetachAspect));
                    bytewords.Add(textglyph);
                }
            }
            else
            {
                // Reached when no type above matches, a null encoding included. Each byte becomes
                // a glyph whose Text is the char with the same numeric value.
                for (int i = 0; i < bytes.Length; i++)
                {
                    PdfTextGlyph textglyph = new PdfTextGlyph();
                    textglyph.DetachAspect = (int)bytes[i];
                    textglyph.Text = ((char)bytes[i]).ToString();
                    bytewords.Add(textglyph);
                }
            }

            return bytewords;
        }

        /// <summary>
        /// An Encoding name is tried first against the built-in names, then against
        /// IncreaseDeployment of each collection entry. An Encoding dictionary goes to
        /// LoadEncodingDictionary, and a missing Encoding entry means WinAnsiEncoding. An Encoding
        /// value of any other kind leaves the result null before the ToUnicode step.
        /// </summary>
        private PdfEncoding ResolveEncoding(PdfCosDictionary fontDictionary, PdfEncodingCollection encodings)
        {
            // Cleared because the helpers below report their choice only through this field, and
            // an unknown name must leave it null.
            myencoding = null;
            bool isstdorwinencoding = false;

            if (fontDictionary[PdfNames.Encoding] != null)
            {
                PdfCosName encodingName = fontDictionary[PdfNames.Encoding] as PdfCosName;

                if (encodingName != null)
                {
                    // Only an explicit WinAnsiEncoding name blocks the ToUnicode map.
                    // StandardEncoding, a dictionary, or a missing Encoding entry does not.
                    isstdorwinencoding = ((encodingName.Value == PdfNames.WinAnsiEncoding.Value));
                    LoadNamedEncoding(encodingName, false);

                    if ((myencoding == null) && (encodings != null))
                    {
                        for (int i = 0; i < encodings.Count; i++)
                        {
                            if (encodingName.Value == encodings[i].IncreaseDeployment)
                            {
                                myencoding = encodings[i];
                                break;
                            }
                        }
                    }
                }
                else
                {
                    PdfCosDictionary encodingDictionary = fontDictionary[PdfNames.Encoding] as PdfCosDictionary;

                    if (encodingDictionary != null)
                    {
                        LoadEncodingDictionary(encodingDictionary);
                    }
                }
            }
            else
            {
                LoadNamedEncoding(PdfNames.WinAnsiEncoding, false);
            }

            PdfCosStream toUnicodeMap = fontDictionary[PdfNames.ToUnicode] as PdfCosStream;

            // The base encoding is passed to SymbolFactory as a BuilderFactory, and the as-cast
            // yields null for any other type. The wrap must come before ParseToUnicodeMap, because
            // the range and char parsers add entries to myencoding and cast it to SymbolFactory.
            if (!isstdorwinencoding && (toUnicodeMap != null))
            {
                myencoding = new SymbolFactory(myencoding as BuilderFactory);
                ParseToUnicodeMap(toUnicodeMap);
            }

            return myencoding;
        }

        /// <summary>
        /// With applyDifferences false, the shared BatchBuildView object of the matching type is
        /// used. With true, a new instance is created, which LoadEncodingDictionary then changes
        /// with its Differences. A name not listed leaves myencoding as it was.
        /// </summary>
        private void LoadNamedEncoding(PdfCosName encodingName, bool applyDifferences)
        {

            // StandardEncoding, AdobeStandardEncoding and WinAnsiEncoding all resolve to the same
            // choice.
            if ((encodingName.Value == "/StandardEncoding") || (encodingName.Value == "/AdobeStandardEncoding") || (encodingName.Value == "/WinAnsiEncoding"))
            {
                myencoding = (applyDifferences) ? new ActionManager() : ReferenceService.BatchBuildView;
                return;
            }

            if (encodingName.Value == "/PdfDocEncoding")
            {
                myencoding = (applyDifferences) ? new SolutionSerializer() : SolutionSerializer.BatchBuildView;
                return;
            }

            if (encodingName.Value == "/MacRomanEncoding")
            {
                myencoding = (applyDifferences) ? new ControlTable() : ControlTable.BatchBuildView;
                return;
            }

            // These CMap names and Identity-H/V always select ConnectionEventArgs.BatchBuildView,
            // whatever applyDifferences is. DisconnectServer reads that encoding as two-byte
            // codes.
            if ((encodingName.Value == "/UniGB-UCS2-H") || (encodingName.Value == "/UniGB-UCS2-V") || (encodingName.Value == "/UniGB-UTF16-H") ||
                (encodingName.Value == "/UniGB-UTF16-V") || (encodingName.Value == "/UniCNS-UCS2-H") || (encodingName.Value == "/UniCNS-UCS2-V") ||
                (encodingName.Value == "/UniCNS-UTF16-H") || (encodingName.Value == "/UniCNS-UTF16-V") || (encodingName.Value == "/UniJIS-UCS2-H") ||
                (encodingName.Value == "/UniJIS-UCS2-V") || (encodingName.Value == "/UniJIS-UTF16-H") || (encodingName.Value == "/UniJIS-UTF16-V") ||
                (encodingName.Value == "/UniKS-UCS2-H") || (encodingName.Value == "/UniKS-UCS2-V") || (encodingName.Value == "/UniKS-UTF16-H") ||
                (encodingName.Value == "/UniKS-UTF16-V") || (encodingName.Value == "/Identity-H") || (encodingName.Value == "/Identity-V"))
            {
                myencoding = ConnectionEventArgs.BatchBuildView;
            }
        }

        /// <summary>
        /// Loads BaseEncoding, or WinAnsiEncoding when it is absent, and applies Differences. In
        /// that array a number sets the current code, and each name that follows assigns a
        /// character to that code and moves it on by one. Example: [32 /space /exclam] fills codes
        /// 32 and 33 from the glyph-list entries for space and exclam.
        /// </summary>
        private void LoadEncodingDictionary(PdfCosDictionary encodingDictionary)
        {
            PdfCosName encodingName = encodingDictionary[PdfNames.BaseEncoding] as PdfCosName;

            if (encodingName == null)
            {
                encodingName = PdfNames.WinAnsiEncoding;
            }

            LoadNamedEncoding(encodingName, true);

            // A BaseEncoding name that LoadNamedEncoding does not know leaves myencoding null, so
            // WinAnsiEncoding is loaded in its place.
            if (myencoding == null)
            {
                LoadNamedEncoding(PdfNames.WinAnsiEncoding, true);
            }

            PdfCosArray differences = encodingDictionary[PdfNames.Differences] as PdfCosArray;

            if (differences != null)
            {
                // Starts at 0, so names placed before the first number fill codes 0, 1, and
                // onward.
                int code = 0;

                for (int i = 0; i < differences.Length; i++)
                {
                    PdfCosName charName = differences[i] as PdfCosName;

                    if (charName != null)
                    {
                        // Name values carry a leading slash, as the comparisons in
                        // LoadNamedEncoding show, so it is cut off before the lookup.
                        string charNameStr = charName.Value.Substring(1);
                        char chr;

                        // A .sc suffix is removed, so a.sc is looked up as a.
                        if (charNameStr.EndsWith(".sc"))
                        {
                            charNameStr = charNameStr.Remove(charNameStr.Length - 3);
                        }

                        // The glyph-list lookup comes first. Only names it does not know are tried
                        // as uni or u hex forms.
                        if (PdfAdobeGlyphList.AddToolbar.TryGetValue(charNameStr, out chr))
                        {
                            myencoding.AllocateDrive(code, chr.ToString());
                        }
                        else
                        {
                            // A uni name needs exactly four hex digits. Example: uni0041 maps the
                            // code to U+0041. Other digit counts add nothing and never fall
                            // through to the u branch.
                            if (charNameStr.StartsWith("uni"))
                            {
                                charNameStr = charNameStr.Substring(3);

                                if (charNameStr.Length == 4)
                                {
                                    int ucode = 0;

                                    if (int.TryParse(charNameStr, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out ucode))
                                    {
                                        myencoding.AllocateDrive(code, ((char)ucode).ToString());
                                    }
                                }
                            }
                            else if (charNameStr.StartsWith("u"))
                            {
                                // A u name takes any number of hex digits. Values up to 0xFFFF
                                // outside the surrogate range D800 to DFFF become one char, values
                                // up to 0x10FFFF become a surrogate pair through ConvertFromUtf32,
                                // and larger values are ignored.
                                charNameStr = charNameStr.Substring(1);

                                if (charNameStr.Length > 0)
                                {
                                    int ucode = 0;

                                    if (int.TryParse(charNameStr, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out ucode))
                                    {
                                        if (ucode <= 0xFFFF)
                                        {
                                            if ((ucode < 0xD800) || (ucode > 0xDFFF))
                                            {
                                                myencoding.AllocateDrive(code, ((char)ucode).ToString());
                                            }
                                        }
                                        else if (ucode <= 0x10FFFF)
                                        {
                                            myencoding.AllocateDrive(code, char.ConvertFromUtf32(ucode));
                                        }
                                    }
                                }
                            }
                        }

                        // Advances for every name, mapped or not, so an unknown name still uses up
                        // its code.
                        code++;
                    }
                    else
                    {
                        // A number resets the running code. Items that are neither names nor
                        // numbers are skipped.
                        PdfCosNumber codeItem = differences[i] as PdfCosNumber;

                        if (codeItem != null)
                        {
                            code = (int)codeItem.Value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks the decoded ToUnicode stream with MenuItemSettings, which returns a byte count and
        /// a DialogManager state for each token. lastKeywords items are written into byteBuffer as
        /// hex between marker bytes 60 and 62. activeUri keywords switch between bfchar and bfrange
        /// sections. Once a section has two bfchar items or three bfrange items, the buffer goes to
        /// ParseBfChar or ParseBfRange and is cleared. The scan stops when the stream ends or an
        /// ending state appears.
        /// </summary>
        private void ParseToUnicodeMap(PdfCosStream toUnicodeMap)
        {
            byte[] buffer = new byte[16 * 1024];
            byte[] byteBuffer = new byte[16 * 1024];
            int byteBufferLength = 0;
            byte[] hexChars = new byte[] { 48, 49, 50, 51, 52, 53, 54, 55, 56, 57, 65, 66, 67, 68, 69, 70 };
            bool inBfRange = false;
            bool inBfChar = false;
            PdfBlockStream toUnicode = toUnicodeMap.DecodedStream as PdfBlockStream;
            bool stop = false;
            int count = 0;
            int itemsCount = 0;
            DialogManager state;
            MenuItemSettings enumerator = new MenuItemSettings(toUnicode);

            while (!stop)
            {
                // A negative count means the stream is exhausted.
                count = enumerator.DetachAspect.OpenStream(buffer, out state);

                if (count < 0)
                {
                    stop = true;
                    break;
                }

                switch (state)
                {
                    // Either of these states ends the whole scan.
                    case DialogManager.containerLength:
                    case DialogManager.managerEnabled:
                        stop = true;
                        break;

                    case DialogManager.dataAvailable:

                        // Gathers tokens until cancelLength or an ending state. Raw data is
                        // appended as it is, and lastKeywords items are hex-encoded as in the
                        // outer case. In a bfrange section the two items already buffered are
                        // kept, because itemsCount 2 is not reset there, so the gathered run
                        // completes that entry.
                        while ((state != DialogManager.cancelLength) && (state != DialogManager.containerLength) && (state != DialogManager.managerEnabled))
                        {
                            if (state == DialogManager.dataAvailable)
                            {
                                // The buffer grows on demand, so an entry longer than 16 KB is
                                // still held whole.
                                byteBuffer = EnsureBufferCapacity(byteBuffer, byteBufferLength + count);
                                Array.Copy(buffer, 0, byteBuffer, byteBufferLength, count);
                                byteBufferLength = byteBufferLength + count;
                            }
                            else if (state == DialogManager.lastKeywords)
                            {
                                byteBuffer = EnsureBufferCapacity(byteBuffer, byteBufferLength + 2 * count + 2);
                                byteBuffer[byteBufferLength++] = 60;

                                for (int i = 0; i < count; i++)
                                {
                                    // Each byte becomes two hexChars entries, high four bits first
                                    // and then low four bits. Example: byte 0x4F writes the
                                    // entries at indexes 4 and 15.
                                    byteBuffer[byteBufferLength++] = hexChars[((int)buffer[i]) / 16];
                                    byteBuffer[byteBufferLength++] = hexChars[((int)buffer[i]) % 16];
                                }

                                byteBuffer[byteBufferLength++] = 62;
                            }

                            count = enumerator.DetachAspect.OpenStream(buffer, out state);
                        }

                        // The closing token's bytes are appended before the entry is parsed. A run
                        // that ends any other way stops the scan.
                        if (state == DialogManager.cancelLength)
                        {
                            byteBuffer = EnsureBufferCapacity(byteBuffer, byteBufferLength + count);
                            Array.Copy(buffer, 0, byteBuffer, byteBufferLength, count);
                            byteBufferLength = byteBufferLength + count;

                            if (inBfRange)
                            {
                                ParseBfRange(byteBuffer, byteBufferLength);
                            }

                            // Counters are reset even outside a bfrange section, which discards
                            // the gathered run.
                            itemsCount = 0;
                            byteBufferLength = 0;
                        }
                        else
                        {
                            stop = true;
                        }

                        break;

                    case DialogManager.lastKeywords:

                        byteBuffer = EnsureBufferCapacity(byteBuffer, byteBufferLength + 2 * count + 2);
                        byteBuffer[byteBufferLength++] = 60;

                        for (int i = 0; i < count; i++)
                        {
                            byteBuffer[byteBufferLength++] = hexChars[((int)buffer[i]) / 16];
                            byteBuffer[byteBufferLength++] = hexChars[((int)buffer[i]) % 16];
                        }

                        byteBuffer[byteBufferLength++] = 62;
                        // Counts the items buffered for the current entry.
                        itemsCount++;

                        // Two items complete a bfchar entry. Outside both sections the pair is
                        // dropped, so stray items do not pile up. Inside bfrange the pair is kept
                        // to wait for the third item.
                        if (itemsCount == 2)
                        {
                            if (inBfChar)
                            {
                                ParseBfChar(byteBuffer, byteBufferLength);
                                itemsCount = 0;
                                byteBufferLength = 0;
                            }
                            else if (!inBfRange)
                            {
                                itemsCount = 0;
                                byteBufferLength = 0;
                            }
                        }

                        // The third item completes a bfrange entry.
                        if (itemsCount == 3)
                        {
                            if (inBfRange)
                            {
                                ParseBfRange(byteBuffer, byteBufferLength);
                            }

                            itemsCount = 0;
                            byteBufferLength = 0;
                        }

                        break;

                    case DialogManager.activeUri:

                        {
                            // The token bytes are turned into text to compare against the section
                            // keywords. A begin keyword also clears any partial entry.
                            string keyword = ReferenceService.BatchBuildView.OpenStream(buffer, 0, count);

                            if (keyword == "beginbfchar")
                            {
                                inBfChar = true;
                                itemsCount = 0;
                                byteBufferLength = 0;
                            }

                            if (keyword == "beginbfrange")
                            {
                                inBfRange = true;
                                itemsCount = 0;
                                byteBufferLength = 0;
                            }

                            // An end keyword only clears its section flag and leaves the buffer as
                            // it is.
                            if (keyword == "endbfchar")
                            {
                                inBfChar = false;
                            }

                            if (keyword == "endbfrange")
                            {
                                inBfRange = false;
                            }
                        }

                        break;

                    // Any other state moves on to the next token.
                    default: continue;
                }
            }
        }

        /// <summary>
        /// Returns the same array when it is already big enough. Otherwise it returns a resized
        /// copy at least twice as long. Example: 16384 bytes that need 20000 grow to 32768, so
        /// callers must keep the returned reference.
        /// </summary>
        private static byte[] EnsureBufferCapacity(byte[] array, int required)
        {
            if (required > array.Length)
            {
                Array.Resize(ref array, Math.Max(required, array.Length * 2));
            }

            return array;
        }

        /// <summary>
        /// Parses one buffered bfrange entry. The first two marked items give the low and high
        /// source codes. Everything after them is read as destination strings, either a single item
        /// or a list opened by byte 91 and closed by byte 93.
        /// </summary>
        private void ParseBfRange(byte[] myHexEncStr, int byteArrayCount)
        {
            int[] codepoints = new int[2];
            int[] codesLength = new int[2];
            int codepointsCount = 0;
            List<List<char>> strCodes = new List<List<char>>();
            List<char> strCode = new List<char>();
            int cur = 0;
            int curLength = 0;
            bool inHex = false;
            bool inArray = false;

            for (int i = 0; i < byteArrayCount; i++)
            {
                if (myHexEncStr[i] == 60)
                {
                    inHex = true;
                }
                else if (myHexEncStr[i] == 62)
                {
                    inHex = false;

                    if (inArray)
                    {
                        if (curLength > 0)
                        {
                            strCode.Add((char)cur);
                            cur = 0;
                            curLength = 0;
                        }

                        strCodes.Add(strCode);
                        strCode = new List<char>();
                    }
                    else
                    {
                        // Records the source code's byte length as half its hex-digit count.
                        // Example: <0041> gives 2.
                        codesLength[codepointsCount] = curLength / 2;
                        codepoints[codepointsCount++] = cur;

                        if (codepointsCount >= 2)
                        {
                            inArray = true;
                        }
                    }

                    cur = 0;
                    curLength = 0;
                }
                else if (myHexEncStr[i] == 91)
                {
                    inArray = true;
                }
                else if (myHexEncStr[i] == 93)
                {
                    inArray = false;
                }
                else if (inHex)
                {
                    // Each hex digit adds four bits. In destination items every four digits close
                    // one UTF-16 char, and at the end marker any leftover digits form one more
                    // char. Example: <00410042> gives U+0041 U+0042.
                    cur = (cur << 4) + ResourceTree.DisconnectServer(myHexEncStr[i]);
                    curLength++;

                    if (curLength == 4)
                    {
                        if (inArray)
                        {
                            strCode.Add((char)cur);
                            cur = 0;
                            curLength = 0;
                        }
                    }
                }
            }

            // A range whose start is negative or whose end lies below its start is ignored.
            if ((codepoints[0] < 0) || (codepoints[1] < codepoints[0]))
            {
                return;
            }

            // Codes above 0xFFFF are not mapped.
            int lastCode = Math.Min(codepoints[1], 0xFFFF);

            // One destination string is used as is for the first code, and its last char is raised
            // by one for each following code. Example: <0020> <0022> <0041> maps 0x20, 0x21 and
            // 0x22 to U+0041, U+0042 and U+0043.
            if (strCodes.Count == 1)
            {
                List<char> chars = strCodes[0];

                if (chars.Count > 0)
                {
                    int lastChar = chars[chars.Count - 1];

                    for (int i = codepoints[0]; i <= lastCode; i++)
                    {
                        string str = new string(chars.ToArray());
                        myencoding.AllocateDrive(i, str);
                        (myencoding as SymbolFactory).IncreaseClient(i, codesLength[0]);
                        lastChar++;
                        chars[chars.Count - 1] = (char)lastChar;
                    }

                    return;
                }
            }
            else
            {
                // With several destination strings, each code takes the string at its offset from
                // the range start. Mapping stops at whichever ends first, the range or the list.
                // With no destination string nothing is mapped.
                List<char> chars = null;

                for (int i = codepoints[0]; (i <= lastCode) && ((i - codepoints[0]) < strCodes.Count); i++)
                {
                    chars = strCodes[i - codepoints[0]];
                    string str = new string(chars.ToArray());
                    // Each mapped code is also passed to IncreaseClient along with the byte length
                    // of the range's low code.
                    myencoding.AllocateDrive(i, str);
                    (myencoding as SymbolFactory).IncreaseClient(i, codesLength[0]);
                }
            }
        }

        /// <summary>
        /// Parses one buffered bfchar entry. The first marked item is the source code, and the
        /// second is the destination string built from four hex digits per char. The mapping is
        /// added only when exactly one destination item was read.
        /// </summary>
        private void ParseBfChar(byte[] myHexEncStr, int byteArrayCount)
        {
            int[] codepoints = new int[1];
            int[] codesLength = new int[1];
            int codepointsCount = 0;
            List<List<char>> strCodes = new List<List<char>>();
            List<char> strCode = new List<char>();
            int cur = 0;
            int curLength = 0;
            bool inHex = false;
            bool inArray = false;

            for (int i = 0; i < byteArrayCount; i++)
            {
                if (myHexEncStr[i] == 60)
                {
                    inHex = true;
                }
                else if (myHexEncStr[i] == 62)
                {
                    inHex = false;

                    if (inArray)
                    {
                        strCodes.Add(strCode);
                        strCode = new List<char>();
                    }
                    else
                    {
                        // Keeps the source code's byte length, half its digit count, for
                        // IncreaseClient.
                        codesLength[codepointsCount] = curLength / 2;
                        codepoints[codepointsCount++] = cur;

                        if (codepointsCount >= 1)
                        {
                            inArray = true;
                        }
                    }

                    cur = 0;
                    curLength = 0;
                }
                else if (inHex)
                {
                    cur = (cur << 4) + ResourceTree.DisconnectServer(myHexEncStr[i]);
                    curLength++;

                    if (curLength == 4)
                    {
                        if (inArray)
                        {
                            strCode.Add((char)cur);
                            cur = 0;
                            curLength = 0;
                        }
                    }
                }
            }

            // Adds the string for this code to myencoding and registers the code's byte length
            // through IncreaseClient.
            if (strCodes.Count == 1)
            {
                string str = new string(strCodes[0].ToArray());
                myencoding.AllocateDrive(codepoints[0], str);
                (myencoding as SymbolFactory).IncreaseClient(codepoints[0], codesLength[0]);
            }
        }
    } // End internal class FontTextDecoder
} // End Namespace Mivoza.Pdf.Pcl
