/*
 * Holds format readers for images and PDF parsing: a little-endian binary reader, a TIFF directory
 * walker, JPEG 2000 and JBIG2 decoders that pass the whole stream to PdfPig filter packages, and a
 * PDF tokenizer. The TIFF walker picks the little-endian QueueManager or the VectorOptions reader
 * from the byte-order mark and reads every IFD entry through it into DriveInfo objects. The JPEG
 * 2000 and JBIG2 classes copy the source from position 0 into a byte array, decode it, write the
 * samples to the destination and rewind it. ResourceTree reads a PdfStream with Peek and ReadByte,
 * and stops regular tokens and names before the byte that ends them.
 */
using System.Collections.Generic;
using System.IO;

using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Exceptions;

namespace Mivoza.Pdf.Pcl
{
    /// <summary>
    /// Little-endian reader (GIF, Windows font files).
    /// </summary>
    internal class QueueManager : PackageType
    {
        /// <summary>
        /// The stream goes to the base class; the reads below take bytes from its currentUserData
        /// field.
        /// </summary>
        internal QueueManager(Stream stream)
            : base(stream)
        {
        }

        /// <summary>
        /// Reinterprets the unsigned 16-bit value as signed, so the bytes FE FF give -2.
        /// </summary>
        internal override short CheckView()
        {
            return (short)DetachAspect();
        }

        /// <summary>
        /// Low byte first: the bytes 2A 00 give 42, the TIFF signature that DisconnectServer
        /// checks.
        /// </summary>
        internal override ushort DetachAspect()
        {
            int lo = currentUserData.ReadByte();
            int hi = currentUserData.ReadByte();
            return (ushort)((lo & 0xFF) | ((hi & 0xFF) << 8));
        }

        /// <summary>
        /// Reinterprets the unsigned 32-bit value, so FF FF FF FF gives -1.
        /// </summary>
        internal override int GenerateBitmap()
        {
            return (int)AllocateDrive();
        }

        /// <summary>
        /// Two 16-bit halves with the low half first: the bytes 08 00 00 00 give 8, and 00 00 01 00
        /// give 65536.
        /// </summary>
        internal override uint AllocateDrive()
        {
            uint lo = DetachAspect();
            uint hi = DetachAspect();
            return lo | (hi << 16);
        }
    }

    /// <summary>
    /// The images (IFDs) of a TIFF file: reads the header and each image file directory into a
    /// DriveInfo, which reads the strips, colour map and bit depths and builds the image.
    /// </summary>
    internal class ActivityScope
    {
        /// <summary>
        /// Images are stored in the order the IFD chain visits them. An image's index in this list
        /// is the imageIndex that DisconnectServer compares against.
        /// </summary>
        private List<DriveInfo> images = new List<DriveInfo>();

        internal ActivityScope()
        {
        }

        internal List<DriveInfo> AddToolbar
        {
            get { return images; }
        }

        internal void DisconnectServer(Stream stream)
        {
            // With keepStream false, the condition before ExitAssembly holds for each image, so
            // every image reads its strips.
            DisconnectServer(stream, -1, true, false);
        }

        /// <summary>
        /// Lists every image of the file. The strips are read for the image at imageIndex (every
        /// image when it is negative) when readData is true, and always when keepStream is false;
        /// with keepStream true the images read their data from the stream when the document is
        /// saved.
        /// </summary>
        internal void DisconnectServer(Stream stream, int imageIndex, bool readData, bool keepStream)
        {
            // The TIFF header always sits at offset 0, whatever the caller's position. "II"
            // selects the little-endian reader and "MM" selects VectorOptions.
            stream.Seek(0, SeekOrigin.Begin);
            int b0 = stream.ReadByte();
            int b1 = stream.ReadByte();
            PackageType reader;
            if (b0 == 'I' && b1 == 'I')
            {
                reader = new QueueManager(stream);
            }
            else if (b0 == 'M' && b1 == 'M')
            {
                reader = new VectorOptions(stream);
            }
            else
            {
                throw new Mivoza.Pdf.Imaging.Tiff.TiffDecodeException("Invalid TIFF image, unknown byte order.");
            }

            // The byte order is followed by the 16-bit value 42, read with the byte order just
            // chosen.
            if (reader.DetachAspect() != 42)
            {
                throw new Mivoza.Pdf.Imaging.Tiff.TiffDecodeException("Invalid TIFF image, unknown TIFF signature.");
            }

            // The offset of the first IFD, counted from the start of the file.
            uint offset = reader.AllocateDrive();
            HashSet<uint> visited = new HashSet<uint>();
            // An offset of 0 or one past the end of the stream ends the chain. The visited set
            // also ends it when an IFD points back to one already read, so a looping file cannot
            // spin forever.
            while (offset != 0 && offset < stream.Length && visited.Add(offset))
            {
                stream.Seek(offset, SeekOrigin.Begin);
                // Each entry is 12 bytes: a 2-byte tag, a 2-byte type, a 4-byte count, and a
                // 4-byte value or offset.
                int count = reader.DetachAspect();
                DriveInfo image = new DriveInfo(reader, keepStream);
                for (int i = 0; i < count; i++)
                {
                    DeploymentScope entry = new DeploymentScope();
                    entry.GenerateBitmap = (ReferenceToken)reader.DetachAspect();
                    entry.AllocateDrive = (AspectHelper)reader.DetachAspect();
                    entry.QuoteIcon = (int)reader.AllocateDrive();
                    // This is the start of the 4-byte value field. The seek after the entry jumps
                    // 4 bytes past it, however much was read or wherever a RATIONAL seek moved the
                    // stream.
                    long valuePosition = stream.Position;
                    // A SHORT that fits the 4-byte field is read as it stands; LONGs and offsets
                    // as 32-bit values.
                    if (entry.AllocateDrive == AspectHelper.nameID && entry.QuoteIcon <= 2)
                    {
                        entry.CopyMenuItem = reader.DetachAspect();
                    }
                    else if (entry.AllocateDrive == (AspectHelper)1 || entry.AllocateDrive == (AspectHelper)7)
                    {
                        // For types 1 and 7 with a count of up to 4, only the first byte of the
                        // field is taken; a larger count takes the field as a 32-bit offset.
                        entry.CopyMenuItem = entry.QuoteIcon <= 4 ? (uint)stream.ReadByte() : reader.AllocateDrive();
                    }
                    else
                    {
                        entry.CopyMenuItem = reader.AllocateDrive();
                    }
                    if (entry.AllocateDrive == AspectHelper.timerCount)
                    {
                        // RATIONAL: numerator and denominator at the offset.
                        stream.Seek(entry.CopyMenuItem, SeekOrigin.Begin);
                        uint numerator = reader.AllocateDrive();
                        uint denominator = reader.AllocateDrive();
                        // A zero denominator yields 0 rather than the infinity or NaN that double
                        // division would give.
                        entry.ListAspect = denominator == 0 ? 0 : (double)numerator / denominator;
                    }
                    else
                    {
                        entry.ListAspect = entry.CopyMenuItem;
                    }
                    // An entry keyed by a tag that an earlier entry in this IFD already used
                    // replaces it.
                    image.SplitMenu[entry.GenerateBitmap] = entry;
                    stream.Seek(valuePosition + 4, SeekOrigin.Begin);
                }
                // The 4-byte offset of the next IFD follows the last entry; 0 ends the chain.
                uint next = reader.AllocateDrive();

                image.ChangeToolbox();
                image.RebuildContext();
                image.ResolveAssembly();
                // images.Count is the index this image gets when added below, so imageIndex 1
                // matches the second IFD. With keepStream true and readData false, no strips are
                // read here.
                if (!keepStream || (readData && (imageIndex < 0 || imageIndex == this.images.Count)))
                {
                    image.ExitAssembly();
                }
                this.images.Add(image);
                offset = next;
            }

            // A file whose chain yields no image is rejected rather than returning an empty list.
            if (this.images.Count == 0)
            {
                throw new Mivoza.Pdf.Imaging.Tiff.TiffDecodeException("Invalid TIFF image, no image found.");
            }
        }
    }

    /// <summary>
    /// JPEG 2000 (JPX) reader: the size and channels of the header (JP2 ihdr box or codestream
    /// SIZ marker) and the decoding of the samples (OpenJPEG of the PdfPig.Filters.Jpx.OpenJpeg
    /// package).
    /// </summary>
    internal class GroupScope
    {
        internal GroupScope()
        {
        }

        /// <summary>
        /// Reads the image size and channel count.
        /// </summary>
        internal void CheckView(PdfStream stream, out int width, out int height, out int channels)
        {
            // Holds the whole stream, read from position 0.
            byte[] data = ReadAll(stream);
            // Finds the first FF 51 pair (the SIZ marker) anywhere in the data; it is used only
            // when the JP2 check below fails.
            int siz = Find(data, 0xFF, 0x51);
            // Bytes 4 and 5 of a JP2 file begin the type of its first box, the signature box "jP
            // ".
            if (data.Length > 12 && data[4] == 'j' && data[5] == 'P')
            {
                // JP2 file: the ihdr box holds height, width and the number of components.
                int ihdr = FindBox(data, "ihdr");
                if (ihdr < 0)
                {
                    throw new PdfInvalidDataException("The JPEG 2000 file has no image header.");
                }
                // FindBox returns the start of the ihdr contents: a 4-byte height, then a 4-byte
                // width, then a 2-byte component count, all big-endian.
                height = (int)BigEndian(data, ihdr, 4);
                width = (int)BigEndian(data, ihdr + 4, 4);
                channels = (int)BigEndian(data, ihdr + 8, 2);
            }
            else if (siz >= 0 && siz + 40 <= data.Length)
            {
                // Codestream: SIZ holds the grid size, its offset and the number of components.
                width = (int)(BigEndian(data, siz + 6, 4) - BigEndian(data, siz + 14, 4));
                height = (int)(BigEndian(data, siz + 10, 4) - BigEndian(data, siz + 18, 4));
                channels = (int)BigEndian(data, siz + 38, 2);
            }
            else
            {
                throw new PdfInvalidDataException("The stream does not hold JPEG 2000 data.");
            }
        }

        /// <summary>
        /// Decodes the samples of the image (8 bits a component) into the destination and gives
        /// the size of the image.
        /// </summary>
        internal void DetachAspect(PdfBlockStream source, PdfBlockStream destination, ref int width, ref int height)
        {
            int channels;
            source.Position = 0;
            // CheckView rewinds and reads the source itself, and ReadAll below rewinds again, so
            // the decoder gets the whole stream. The channel count is not used here.
            CheckView(source, out width, out height, out channels);
            byte[] data = ReadAll(source);
            UglyToad.PdfPig.Tokens.DictionaryToken dictionary = new UglyToad.PdfPig.Tokens.DictionaryToken(
                new Dictionary<UglyToad.PdfPig.Tokens.NameToken, UglyToad.PdfPig.Tokens.IToken>());
            // The filter receives an empty stream dictionary, so only the JPEG 2000 data itself
            // drives the decode.
            System.Memory<byte> samples = new UglyToad.PdfPig.Filters.Jpx.OpenJpeg.OpenJpegJpxDecodeFilter().Decode(data, dictionary, null, 0);
            byte[] result = samples.ToArray();
            destination.Write(result, 0, result.Length);
            // Rewound so the caller reads the decoded samples from the start.
            destination.Position = 0;
        }

        private static byte[] ReadAll(Stream stream)
        {
            MemoryStream result = new MemoryStream();
            // Rewinding first makes the copy hold the whole stream whatever the caller's position
            // was.
            stream.Position = 0;
            stream.CopyTo(result);
            return result.ToArray();
        }

        private static long BigEndian(byte[] data, int offset, int count)
        {
            long value = 0;
            for (int i = 0; i < count; i++)
            {
                // Most significant byte first: 00 00 01 F4 gives 500.
                value = (value << 8) | data[offset + i];
            }
            return value;
        }

        private static int Find(byte[] data, byte first, byte second)
        {
            for (int i = 0; i + 1 < data.Length; i++)
            {
                if (data[i] == first && data[i + 1] == second)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// The offset of the contents of the first box of the type, walking into the jp2h
        /// super box; -1 when there is none.
        /// </summary>
        private static int FindBox(byte[] data, string type)
        {
            int offset = 0;
            while (offset + 8 <= data.Length)
            {
                long length = BigEndian(data, offset, 4);
                string boxType = System.Text.Encoding.ASCII.GetString(data, offset + 4, 4);
                int header = 8;
                // A length of 1 means a 64-bit length follows the type, so the header is 16 bytes.
                if (length == 1 && offset + 16 <= data.Length)
                {
                    length = BigEndian(data, offset + 8, 8);
                    header = 16;
                }
                else if (length == 0)
                {
                    length = data.Length - offset;
                }
                if (boxType == type)
                {
                    return offset + header;
                }
                // jp2h is a super box: only its header is skipped, so the walk continues into its
                // child boxes and reaches ihdr.
                if (boxType == "jp2h")
                {
                    offset += header;
                    continue;
                }
                // A length shorter than its own header would not move the offset forward, so the
                // walk stops there.
                if (length < header)
                {
                    return -1;
                }
                offset += (int)length;
            }
            return -1;
        }
    }

    /// <summary>
    /// JBIG2 decoder (the PDFBox JBIG2 decoder of the PdfPig.Filters.Jbig2.PdfboxJbig2 package):
    /// rows of 1-bit pixels, 0 for black, with the /JBIG2Globals of the parameters.
    /// </summary>
    internal class Activity
    {
        private PdfCosDictionary parameters;

        internal Activity(PdfCosDictionary parameters)
        {
            this.parameters = parameters;
        }

        internal void AddToolbar(PdfBlockStream source, PdfBlockStream destination)
        {
            Dictionary<UglyToad.PdfPig.Tokens.NameToken, UglyToad.PdfPig.Tokens.IToken> decodeParameters =
                new Dictionary<UglyToad.PdfPig.Tokens.NameToken, UglyToad.PdfPig.Tokens.IToken>();
            // With no parameters, or with a /JBIG2Globals entry that is not a stream, no globals
            // are passed.
            PdfCosStream globals = parameters == null ? null : parameters["/JBIG2Globals"] as PdfCosStream;
            if (globals != null)
            {
                MemoryStream globalData = new MemoryStream();
                // The decoded form of the globals stream is what gets copied, read from its start.
                PdfStream decoded = globals.DecodedStream;
                decoded.Position = 0;
                decoded.CopyTo(globalData);
                // The globals go into /DecodeParms as a stream token, because that is where the
                // filter is given them.
                decodeParameters[UglyToad.PdfPig.Tokens.NameToken.Create("JBIG2Globals")] = new UglyToad.PdfPig.Tokens.StreamToken(
                    new UglyToad.PdfPig.Tokens.DictionaryToken(new Dictionary<UglyToad.PdfPig.Tokens.NameToken, UglyToad.PdfPig.Tokens.IToken>()),
                    globalData.ToArray());
            }
            Dictionary<UglyToad.PdfPig.Tokens.NameToken, UglyToad.PdfPig.Tokens.IToken> streamDictionary =
                new Dictionary<UglyToad.PdfPig.Tokens.NameToken, UglyToad.PdfPig.Tokens.IToken>();
            streamDictionary[UglyToad.PdfPig.Tokens.NameToken.Create("DecodeParms")] = new UglyToad.PdfPig.Tokens.DictionaryToken(decodeParameters);

            MemoryStream data = new MemoryStream();
            // The whole source is decoded, from position 0, whatever the caller's position.
            source.Position = 0;
            source.CopyTo(data);
            System.Memory<byte> pixels = new UglyToad.PdfPig.Filters.Jbig2.PdfboxJbig2.PdfboxJbig2DecodeFilter().Decode(
                data.ToArray(), new UglyToad.PdfPig.Tokens.DictionaryToken(streamDictionary), null, 0);
            byte[] result = pixels.ToArray();
            destination.Write(result, 0, result.Length);
            // Rewound so the caller reads the pixel rows from the start.
            destination.Position = 0;
        }
    }

    /// <summary>
    /// The PDF lexer: reads one token at a time into a buffer (names without their slash, strings
    /// decoded) and tells its kind.
    /// </summary>
    internal class ResourceTree
    {
        private PdfStream stream;

        internal ResourceTree(PdfStream stream)
        {
            this.stream = stream;
        }

        /// <summary>
        /// True for the bytes of a hexadecimal digit.
        /// </summary>
        internal static bool AddToolbar(int value)
        {
            return (value >= '0' && value <= '9') || (value >= 'A' && value <= 'F') || (value >= 'a' && value <= 'f');
        }

        /// <summary>
        /// The value of a hexadecimal digit.
        /// </summary>
        internal static int DisconnectServer(int value)
        {
            // A byte that is not a hexadecimal digit gives 0; callers check it with AddToolbar
            // first.
            if (value >= '0' && value <= '9')
            {
                return value - '0';
            }
            if (value >= 'A' && value <= 'F')
            {
                return value - 'A' + 10;
            }
            if (value >= 'a' && value <= 'f')
            {
                return value - 'a' + 10;
            }
            return 0;
        }

        private static bool IsWhiteSpace(int b)
        {
            // PDF white space: NUL, tab, line feed, form feed, carriage return and space.
            return b == 0 || b == 9 || b == 10 || b == 12 || b == 13 || b == 32;
        }

        private static bool IsDelimiter(int b)
        {
            // PDF delimiters; each one ends a regular token or a name without being part of it.
            return b == '(' || b == ')' || b == '<' || b == '>' || b == '[' || b == ']' || b == '{' || b == '}' || b == '/' || b == '%';
        }

        /// <summary>
        /// Skips white space and comments.
        /// </summary>
        internal void DetachAspect()
        {
            // Uses Peek so the first byte of the next token stays in the stream for OpenStream.
            int b = stream.Peek();
            while (IsWhiteSpace(b) || b == '%')
            {
                if (b == '%')
                {
                    // A comment runs to CR or LF. The continue leaves that end-of-line byte to be
                    // read as white space by the outer loop; at the end of the data, -1 ends both
                    // loops.
                    while (b != -1 && b != 10 && b != 13)
                    {
                        stream.ReadByte();
                        b = stream.Peek();
                    }
                    continue;
                }
                stream.ReadByte();
                b = stream.Peek();
            }
        }

        /// <summary>
        /// Reads the next token into the buffer and returns its length: 0 with managerEnabled at
        /// the end of the data, -1 for a token that is malformed or does not fit the buffer.
        /// </summary>
        internal int OpenStream(byte[] buffer, out DialogManager token)
        {
            DetachAspect();
            int b = stream.ReadByte();
            // The default kind, kept for a lone '>' or ')' and for regular tokens that are neither
            // numbers nor known keywords.
            token = DialogManager.activeUri;
            switch (b)
            {
                case -1:
                    token = DialogManager.managerEnabled;
                    return 0;
                case '[':
                    token = DialogManager.dataAvailable;
                    buffer[0] = (byte)b;
                    return 1;
                case ']':
                    token = DialogManager.cancelLength;
                    buffer[0] = (byte)b;
                    return 1;
                case '{':
                    token = DialogManager.activeLock;
                    buffer[0] = (byte)b;
                    return 1;
                case '}':
                    token = DialogManager.messageLength;
                    buffer[0] = (byte)b;
                    return 1;
                case '<':
                    // "<<" opens a dictionary; a single '<' starts a hexadecimal string.
                    if (stream.Peek() == '<')
                    {
                        stream.ReadByte();
                        token = DialogManager.cancelCount;
                        buffer[0] = buffer[1] = (byte)'<';
                        return 2;
                    }
                    token = DialogManager.lastKeywords;
                    return ReadHexString(buffer);
                case '>':
                    if (stream.Peek() == '>')
                    {
                        stream.ReadByte();
                        token = DialogManager.rootWrapper;
                        buffer[0] = buffer[1] = (byte)'>';
                        return 2;
                    }
                    return -1;
                case '(':
                    token = DialogManager.lastKeywords;
                    return ReadLiteralString(buffer);
                case ')':
                    return -1;
                case '/':
                    token = DialogManager.rootCategory;
                    return ReadName(buffer);
            }

            // A regular token: a number or a keyword.
            int length = 0;
            while (true)
            {
                // The buffer size is checked before each byte is stored: a 4-byte buffer and the
                // token "12345" give -1.
                if (length >= buffer.Length)
                {
                    return -1;
                }
                buffer[length++] = (byte)b;
                // The ending byte is only peeked, so "10/Name" gives "10" and leaves '/' for the
                // next call.
                b = stream.Peek();
                if (b == -1 || IsWhiteSpace(b) || IsDelimiter(b))
                {
                    break;
                }
                stream.ReadByte();
            }

            token = Classify(buffer, length);
            return length;
        }

        private static DialogManager Classify(byte[] buffer, int length)
        {
            int i = 0;
            // A sign is allowed only as the first byte.
            if (buffer[0] == '+' || buffer[0] == '-')
            {
                i++;
            }
            bool digits = false;
            bool point = false;
            // A lone sign has nothing after it, so "+" or "-" is not a number and falls through to
            // the keyword match.
            bool number = i < length;
            for (; i < length; i++)
            {
                if (buffer[i] >= '0' && buffer[i] <= '9')
                {
                    digits = true;
                }
                else if (buffer[i] == '.' && !point)
                {
                    point = true;
                }
                else
                {
                    number = false;
                    break;
                }
            }
            if (number && digits)
            {
                // "42" and "-7" give currentUserData, while "3.5", "-.5" and "4." give nameID.
                // "1.2.3" and "." are not numbers.
                return point ? DialogManager.nameID : DialogManager.currentUserData;
            }

            // Keywords match exactly and are case-sensitive, so "True" is not recognised.
            switch (System.Text.Encoding.ASCII.GetString(buffer, 0, length))
            {
                case "true": return DialogManager.timerCount;
                case "false": return DialogManager.uriLength;
                case "null": return DialogManager.parentCategory;
                case "R": return DialogManager.keywordsCount;
                case "obj": return DialogManager.cancelInstance;
                case "endobj": return DialogManager.childLock;
                case "stream": return DialogManager.outputHeader;
                case "endstream": return DialogManager.containerLength;
                case "trailer": return DialogManager.dataList;
                case "xref": return DialogManager.variableMap;
                default: return DialogManager.activeUri;
            }
        }

        private int ReadName(byte[] buffer)
        {
            int length = 0;
            int b = stream.Peek();
            while (b != -1 && !IsWhiteSpace(b) && !IsDelimiter(b))
            {
                stream.ReadByte();
                // '#' followed by a hex digit is an escape: "#20" gives a space. If the second
                // byte is not a hex digit, the low nibble is 0, so "#4" before a delimiter gives
                // 0x40. A '#' with no hex digit after it is kept as it is.
                if (b == '#' && AddToolbar(stream.Peek()))
                {
                    int hi = DisconnectServer(stream.ReadByte());
                    int lo = AddToolbar(stream.Peek()) ? DisconnectServer(stream.ReadByte()) : 0;
                    b = (hi << 4) | lo;
                }
                // The check runs after decoding, so an escape counts as the single byte it
                // produces.
                if (length >= buffer.Length)
                {
                    return -1;
                }
                buffer[length++] = (byte)b;
                b = stream.Peek();
            }
            return length;
        }

        private int ReadHexString(byte[] buffer)
        {
            int length = 0;
            int high = -1;
            int b;
            while ((b = stream.ReadByte()) != '>')
            {
                if (b == -1)
                {
                    return -1;
                }
                // Bytes that are not hex digits, such as white space, are skipped inside the
                // string.
                if (!AddToolbar(b))
                {
                    continue;
                }
                if (high < 0)
                {
                    high = DisconnectServer(b);
                    continue;
                }
                if (length >= buffer.Length)
                {
                    return -1;
                }
                buffer[length++] = (byte)((high << 4) | DisconnectServer(b));
                high = -1;
            }
            // With an odd number of digits, the last digit gets a zero low nibble: "<ABC>" gives
            // AB C0.
            if (high >= 0)
            {
                if (length >= buffer.Length)
                {
                    return -1;
                }
                buffer[length++] = (byte)(high << 4);
            }
            return length;
        }

        private int ReadLiteralString(byte[] buffer)
        {
            int length = 0;
            // Counts unescaped parentheses; balanced inner pairs are stored as part of the string.
            int depth = 1;
            while (true)
            {
                int b = stream.ReadByte();
                if (b == -1)
                {
                    return -1;
                }
                if (b == '(')
                {
                    depth++;
                }
                else if (b == ')')
                {
                    // Only the parenthesis that brings the depth back to zero ends the string, and
                    // it is not stored.
                    if (--depth == 0)
                    {
                        return length;
                    }
                }
                else if (b == '\\')
                {
                    b = stream.ReadByte();
                    switch (b)
                    {
                        case 'n': b = '\n'; break;
                        case 'r': b = '\r'; break;
                        case 't': b = '\t'; break;
                        case 'b': b = '\b'; break;
                        case 'f': b = '\f'; break;
                        // A backslash before an end of line continues the string and stores
                        // nothing; CR LF counts as one end of line.
                        case '\r':
                            if (stream.Peek() == '\n')
                            {
                                stream.ReadByte();
                            }
                            continue;
                        case '\n':
                            continue;
                        case -1:
                            return -1;
                        default:
                            // Up to three octal digits are read: "\101" gives 65. The value is
                            // masked to a byte, so "\777" gives 255.
                            if (b >= '0' && b <= '7')
                            {
                                int value = b - '0';
                                for (int k = 0; k < 2 && stream.Peek() >= '0' && stream.Peek() <= '7'; k++)
                                {
                                    value = value * 8 + stream.ReadByte() - '0';
                                }
                                b = value & 0xFF;
                            }
                            // Any other escaped byte is stored as it is: "\(" stores '(' without
                            // changing the depth, and "\\" stores one backslash.
                            break;
                    }
                }
                else if (b == '\r')
                {
                    // An end of line in a string is read as a line feed.
                    if (stream.Peek() == '\n')
                    {
                        stream.ReadByte();
                    }
                    b = '\n';
                }

                // The buffer is checked before every stored byte; a string longer than the buffer
                // gives -1.
                if (length >= buffer.Length)
                {
                    return -1;
                }
                buffer[length++] = (byte)b;
            }
        }
    }
}
