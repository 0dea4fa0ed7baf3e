/*
 * Decodes PDF stream data by applying the filters named in a filter array, in order, and also
 * compresses data with Flate. DeleteDrive walks the filter array. It sends each entry either to a
 * decoder in this class (ASCIIHex, ASCII85, RunLength, Flate plus predictors) or to a decoder
 * object for CCITT, JBIG2, DCT, JPX and LZW. Data moves between two PdfBlockStream buffers, so
 * each filter reads the previous one's output. Flate work runs through a ResourceDictionary fed in
 * 4096-byte chunks, and ListAspect then undoes TIFF or PNG row prediction. FormatClient separately
 * rebuilds Adam7-interlaced pixel data, and most decoders rewind their output to position 0 for
 * the next step.
 */
using System;
using System.IO;

using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Pcl
{
    internal class SymbolInvoker
    {
        /// <summary>
        /// Convenience entry: decodes every filter including DCT and JPX (timerCount true), uses
        /// the Flate path that reads the whole input (uriLength false), and discards the two values
        /// the JPX decoder returns by reference.
        /// </summary>
        internal static PdfBlockStream DeleteDrive(Stream currentUserData, PdfCosArray nameID, PdfCosArray keywordsCount)
        {
            PdfBlockStream destination = new PdfBlockStream();
            int cancelInstance = 0;
            int childLock = 0;
            DeleteDrive(currentUserData, nameID, keywordsCount, true, false, ref destination, ref cancelInstance, ref childLock);
            return destination;
        }
        
        /// <summary>
        /// currentUserData is the encoded input, nameID the filter names, and keywordsCount the
        /// decode-parameter entries matched by index. timerCount says whether DCT and JPX are
        /// really decoded. uriLength says whether Flate stops at the end of its compressed data,
        /// and it is also handed to the DCT helper. The result goes to dataList. With no filters,
        /// the input itself is returned if it is a PdfBlockStream, and null otherwise.
        /// </summary>
        internal static void DeleteDrive(Stream currentUserData, PdfCosArray nameID, PdfCosArray keywordsCount, bool timerCount, bool uriLength, ref PdfBlockStream dataList, ref int cancelInstance, ref int childLock)
        {
            Stream buffer = currentUserData;
            if (nameID != null && nameID.Length > 0)
            {
                // The first filter reads straight from the input; the swap below replaces the
                // caller's stream with a new buffer before it could ever become a destination, so
                // it is never cleared.
                PdfBlockStream source = currentUserData as PdfBlockStream;
                PdfBlockStream destination = new PdfBlockStream();
                PdfBlockStream currentStream = null;
                // filterApplied records whether the previous entry wrote output. An unrecognised
                // name leaves it false, so the next filter reads the same source again and the
                // unknown entry is skipped. Example: for [/AHx, /Foo, /Fl], hex is decoded into
                // buffer A, /Foo does nothing, and /Fl reads A into a second buffer.
                bool filterApplied = true;
                // Every recognised filter sets this, so after the loop it means at least one
                // filter ran.
                bool isImage = false;
                for (int i = 0; i < nameID.Length; i++)
                {
                    if (i > 0)
                    {
                        if (filterApplied)
                        {
                            // Swap: the last output becomes the next input, and the old input
                            // buffer is emptied and reused as the destination. When the old input
                            // is the caller's stream, a fresh buffer is made instead so the
                            // caller's data is not truncated.
                            if (source == currentUserData)
                            {
                                source = new PdfBlockStream();
                            }
                            currentStream = source;
                            source = destination;
                            destination = currentStream;
                            destination.SetLength(0, false);
                        }
                    }
                    filterApplied = true;
                    switch (nameID[i].ToString())
                    {
                        case "/ASCIIHexDecode":
                        case "/AHx":
                            DisconnectServer(source, destination);
                            isImage = true;
                            break;
                        case "/ASCII85Decode":
                        case "/A85":
                            CheckView(source, destination);
                            isImage = true;
                            break;
                        case "/RunLengthDecode":
                        case "/RL":
                            AddToolbar(source, destination);
                            isImage = true;
                            break;
                        case "/FlateDecode":
                        case "/Fl":
                            if (uriLength)
                            {
                                GenerateBitmap(source, destination);
                            }
                            else
                            {
                                AllocateDrive(source, destination);
                            }
                            // When the Flate entry has a parameter dictionary, the inflated data
                            // is swapped into the source and run through the predictor, so one
                            // entry costs two passes; the same swap rule protects the caller's
                            // stream.
                            PdfCosDictionary parameters = keywordsCount[i] as PdfCosDictionary;
                            if (parameters != null)
                            {
                                if (source == currentUserData)
                                {
                                    source = new PdfBlockStream();
                                }
                                currentStream = source;
                                source = destination;
                                destination = currentStream;
                                destination.SetLength(0, false);
                                ListAspect(source, parameters, destination);
                            }
                            isImage = true;
                            break;
                        case "/CCITTFaxDecode":
                        case "/CCF":
                            // The CCITT decoder gets the entry's parameters, or null when that
                            // entry is not a dictionary.
                            DirectoryInvoker genericDecoder = new DirectoryInvoker(keywordsCount[i] as PdfCosDictionary);
                            genericDecoder.OrderDisk(source, destination);
                            isImage = true;
                            break;
                        case "/JBIG2Decode":
                        case "/JBIG2":
                            try
                            {
                                Activity jb2Decoder = new Activity(keywordsCount[i] as PdfCosDictionary);
                                jb2Decoder.AddToolbar(source, destination);
                            }
                            catch
                            {
                                // A failed JBIG2 decode leaves an empty destination rather than
                                // partial output.
                                destination.SetLength(0, false);
                            }
                            isImage = true;
                            break;
                        case "/DCTDecode":
                        case "/DCT":
                            // JPEG data is decoded only when timerCount is set; uriLength becomes
                            // the helper's DetachAspect flag.
                            if (timerCount)
                            {
                                EmulatorHelper filterHandler = new EmulatorHelper(keywordsCount[i] as PdfCosDictionary);
                                filterHandler.DetachAspect = uriLength;
                                filterHandler.AllocateDrive(source, destination, false, true);
                            }
                            else
                            {
                                // Without decoding, the destination is pointed at the source, so
                                // the still-encoded bytes become this step's result.
                                destination = source;
                            }
                            isImage = true;
                            break;
                        case "/JPXDecode":
                        case "/JPX":
                            if (timerCount)
                            {
                                try
                                {
                                    GroupScope jpxDecoder = new GroupScope();
                                    // cancelInstance and childLock are updated by the JPX decoder
                                    // and reach the caller through the ref parameters.
                                    jpxDecoder.DetachAspect(source, destination, ref cancelInstance, ref childLock);
                                }
                                catch (Exception)
                                {
                                    destination.SetLength(0, false);
                                }
                            }
                            else
                            {
                                destination = source;
                            }
                            isImage = true;
                            break;
                        case "/LZWDecode":
                        case "/LZW":
                            WindowManager lzwDecoder = new WindowManager(keywordsCount[i] as PdfCosDictionary);
                            // FormatClient is called before decoding. An exception from
                            // NavigateQueue is swallowed, so whatever was written before the
                            // failure stays as the output.
                            lzwDecoder.FormatClient();
                            try
                            {
                                lzwDecoder.NavigateQueue(source, destination);
                            }
                            catch { }
                            isImage = true;
                            break;
                        default:
                            filterApplied = false;
                            break;
                    }
                }
                // When no filter was recognised, no swap happened and the untouched input is the
                // result; otherwise the last destination is.
                if (source == currentUserData && !isImage)
                {
                    buffer = source;
                }
                else
                {
                    buffer = destination;
                }
            }
            else
            {
                buffer = currentUserData as PdfBlockStream;
            }
            if (buffer != null && nameID != null && nameID.Length > 0)
            {
                // Rewinding only when filters exist leaves a passed-through input at the caller's
                // position.
                buffer.Position = 0;
            }
            // The cast yields null when the chosen stream is not a PdfBlockStream.
            dataList = buffer as PdfBlockStream;
        }
        
        /// <summary>
        /// RunLength decode. Each length byte L means: 0–127 copies the next L+1 bytes literally,
        /// 129–255 repeats the next byte 257−L times, and 128 ends the data. The 128-byte buffer
        /// fits the longest literal run. Example: 2,'a','b','c',254,'x',128 gives "abcxxx".
        /// </summary>
        internal static void AddToolbar(Stream currentUserData, PdfBlockStream nameID)
        {
            //decompress
            byte[] temp = new byte[128];
            int length = 0;
            int readLength = 0;
            while (true)
            {
                length = currentUserData.ReadByte();
                // The end-of-data marker and the end of input both stop decoding.
                if (length == 128 || length == -1)
                    break;
                if (length < 128)
                {
                    readLength = currentUserData.Read(temp, 0, length + 1);
                    nameID.Write(temp, 0, readLength);
                    // A short literal read means the input ran out; the partial run is kept and
                    // decoding stops.
                    if (readLength == (length + 1))
                        continue;
                    else
                        break;
                }
                else
                {
                    readLength = currentUserData.ReadByte();
                    // A repeat code with no following byte ends decoding with nothing written for
                    // that run.
                    if (readLength == -1)
                        break;
                    for (int i = 0; i < 257 - length; i++)
                    {
                        nameID.WriteByte((byte)readLength);
                    }
                }
            }
            nameID.Position = 0;
        }
        
        /// <summary>
        /// ASCIIHex decode. Characters accepted by ResourceTree.AddToolbar are digits, and their
        /// values from ResourceTree.DisconnectServer pair up as the high then low nibble of each
        /// output byte. Any other character is skipped when AspectContext.DisconnectServer accepts
        /// it; otherwise it ends decoding.
        /// </summary>
        internal static void DisconnectServer(Stream currentUserData, PdfBlockStream nameID)
        {
            int firstDigit = 0;
            int secondDigit = 0;
            int value;
            // True while a high nibble is waiting for its partner digit.
            bool firstAppeared = false;
            while (true)
            {
                value = currentUserData.ReadByte();
                if (value < 0)
                    break;
                if (ResourceTree.AddToolbar(value))
                {
                    if (!firstAppeared)
                    {
                        firstDigit = ResourceTree.DisconnectServer(value);
                        firstAppeared = true;
                    }
                    else
                    {
                        secondDigit = ResourceTree.DisconnectServer(value);
                        // Example: digits of value 4 and 1 give (4 << 4) | 1 = 0x41.
                        secondDigit = (firstDigit << 4) | secondDigit;
                        nameID.WriteByte((byte)secondDigit);
                        firstAppeared = false;
                    }
                }
                else if (value == 62) //end of stream
                {
                    // A lone digit before '>' is padded with a zero low nibble, so a digit of
                    // value 7 gives 0x70.
                    if (firstAppeared)
                    {
                        secondDigit = firstDigit << 4;
                        nameID.WriteByte((byte)secondDigit);
                    }
                    break;
                }
                else
                {
                    if (!AspectContext.DisconnectServer(value))//skip this character
                        break;
                }
            }
            nameID.Position = 0;
        }
        
        /// <summary>
        /// ASCII85 decode. Characters '!' to 'u' are base-85 digits worth their code minus 33.
        /// Every five digits make one 32-bit value, written as four big-endian bytes, and 'z' at a
        /// group start stands for four zero bytes. '~' ends the data. Other characters are skipped
        /// when AspectContext.DisconnectServer accepts them; otherwise decoding stops.
        /// </summary>
        internal static void CheckView(Stream currentUserData, PdfBlockStream nameID)
        {

            int count = 0;
            int tempValue = 0;

            while (true)
            {
                int value = currentUserData.ReadByte();
                if (value < 0)
                    break;
                // Example: "!!!!#" accumulates 0,0,0,0,2 and writes 00 00 00 02.
                if (value >= '!' && value <= 'u')
                {
                    if (count == 4)
                    {
                        tempValue = tempValue * 85 + (value - '!');
                        nameID.WriteByte((byte)((tempValue >> 24) & 0xff));
                        nameID.WriteByte((byte)((tempValue >> 16) & 0xff));
                        nameID.WriteByte((byte)((tempValue >> 8) & 0xff));
                        nameID.WriteByte((byte)(tempValue & 0xff));
                        tempValue = 0;
                        count = 0;
                    }
                    else
                    {
                        tempValue = tempValue * 85 + (value - '!');
                        count++;
                    }
                }
                else if (value == 'z' && count == 0)
                {
                    // 'z' counts only between groups; inside a group it falls to the skip check
                    // like any other character.
                    nameID.WriteByte(0);
                    nameID.WriteByte(0);
                    nameID.WriteByte(0);
                    nameID.WriteByte(0);
                }
                else if (value == '~') // end of stream
                {
                    // The byte after '~' is read and discarded without being checked.
                    value = currentUserData.ReadByte(); // skip '>'
                    // A partial final group gives one byte fewer than its digit count: two digits
                    // give one byte, three give two, four give three, and a single digit gives
                    // none. The value is scaled by 85 to the power of the missing digits (614125 =
                    // 85^3, 7225 = 85^2). All-ones is added to the bytes that are dropped, so a
                    // carry can round the kept bytes up.
                    switch (count)
                    {
                        case 0:
                            break;
                        case 1:
                            break;
                        case 2:
                            tempValue = tempValue * 614125 + 16777215;
                            nameID.WriteByte((byte)((tempValue >> 24) & 0xff));
                            break;
                        case 3:
                            tempValue = tempValue * 7225 + 65535;
                            nameID.WriteByte((byte)((tempValue >> 24) & 0xff));
                            nameID.WriteByte((byte)((tempValue >> 16) & 0xff));

                            break;
                        case 4:
                            tempValue = tempValue * 85 + 255;
                            nameID.WriteByte((byte)((tempValue >> 24) & 0xff));
                            nameID.WriteByte((byte)((tempValue >> 16) & 0xff));
                            nameID.WriteByte((byte)((tempValue >> 8) & 0xff));
                            break;
                        default:
                            break;
                    }
                    break;
                }
                else //skip this character
                {
                    if (!AspectContext.DisconnectServer(value))
                        break;
                }
            }
            nameID.Position = 0;
        }
        
        /// <summary>
        /// Shared Flate worker. It feeds the whole input in 4096-byte chunks to a
        /// ResourceDictionary that writes into nameID in the mode given by keywordsCount. SplitMenu
        /// and IncreaseDeployment then finish the write. Any exception is swallowed, so corrupt
        /// input yields whatever was written so far. Returns the bytes added: output starting at
        /// 100 and ending at 350 gives 250. The output is left at position 0.
        /// </summary>
        private static long DetachAspect(Stream currentUserData, Stream nameID, WindowSet keywordsCount)
        {
            // The start position is kept so only bytes added by this call are counted, even when
            // nameID already holds data.
            long position = nameID.Position;
            int length = 4096;
            byte[] buffer = new byte[length];
            ResourceDictionary predictor = new ResourceDictionary(nameID, keywordsCount, MemoryType.parentCategory);
            int readLength;
            try
            {
                readLength = currentUserData.Read(buffer, 0, length);
                while (readLength > 0)
                {
                    predictor.NavigateQueue(buffer, 0, readLength);
                    readLength = currentUserData.Read(buffer, 0, length);
                }
                predictor.SplitMenu();
                predictor.IncreaseDeployment();
            }
            catch { }
            long result = nameID.Position;
            nameID.Position = 0;

            return (result - position);
        }

        /// <summary>
        /// Flate decode that stops inside the input. When NavigateQueue returns a positive value,
        /// the input is moved back by that many bytes and reading stops. Example: a 4096-byte chunk
        /// with a return of 96 moves the input back 96. This needs a seekable input, and unlike
        /// DetachAspect it does not catch exceptions.
        /// </summary>
        private static void GenerateBitmap(Stream currentUserData, PdfBlockStream nameID)
        {
            int length = 4096;
            int readLength = 0;
            byte[] buffer = new byte[length];
            ResourceDictionary predictor = new ResourceDictionary(nameID, WindowSet.nameID, MemoryType.parentCategory);
            int remaining = currentUserData.Read(buffer, 0, length);
            while (remaining > 0)
            {
                readLength = predictor.NavigateQueue(buffer, 0, remaining);
                if (readLength > 0)
                {
                    currentUserData.Position = currentUserData.Position - readLength;
                    break;
                }
                remaining = currentUserData.Read(buffer, 0, length);
            }
            predictor.SplitMenu();
            predictor.IncreaseDeployment();
            nameID.Position = 0;

        }

        /// <summary>
        /// Decompresses FlateDecode stream.
        /// </summary>
        /// <param name="currentUserData">Stream which should be decompressed.</param>
        /// <returns>Decompressed stream.</returns>
        internal static PdfBlockStream AllocateDrive(Stream currentUserData)
        {
            PdfBlockStream decompressedStream = new PdfBlockStream();
            // Reads from the input's current position without rewinding it, unlike CopyMenuItem.
            DetachAspect(currentUserData, decompressedStream, WindowSet.nameID);

            return decompressedStream;
        }

        /// <summary>
        /// Decompresses FlateDecode stream.
        /// </summary>
        /// <param name="currentUserData">Stream which should be decompressed.</param>
        /// <param name="nameID">Destination to write decompressed data.</param>
        internal static void AllocateDrive(Stream currentUserData, PdfBlockStream nameID)
        {
            // Appends after whatever nameID already holds, then leaves nameID at position 0.
            DetachAspect(currentUserData, nameID, WindowSet.nameID);
        }

        /// <summary>
        /// Compresses FlateDecode stream.
        /// </summary>
        /// <param name="currentUserData">Stream which should be compressed.</param>
        /// <returns>Compressed stream.</returns>
        internal static PdfBlockStream CopyMenuItem(Stream currentUserData)
        {
            // The input is rewound first, so the whole stream is compressed whatever its position;
            // it must therefore be seekable.
            currentUserData.Position = 0;
            PdfBlockStream compressedStream = new PdfBlockStream();
            DetachAspect(currentUserData, compressedStream, WindowSet.currentUserData);
            return compressedStream;
        }
        /// <summary>
        /// Compresses FlateDecode stream.
        /// </summary>
        /// <param name="currentUserData">Stream which should be compressed.</param>
        /// <param name="nameID">Destination to write compressed data.</param>
        /// <returns>Data that were written to destination.</returns>
        internal static long CopyMenuItem(Stream currentUserData, Stream nameID)
        {
            currentUserData.Position = 0;
            // Returns only the number of compressed bytes added to nameID, not nameID's total
            // length.
            return DetachAspect(currentUserData, nameID, WindowSet.currentUserData);
        }

        internal static void ListAspect(Stream currentUserData, PdfCosDictionary nameID, PdfBlockStream keywordsCount)
        {
            int predictor = nameID.RegisterMemory("/Predictor", 0);
            int bpc = nameID.RegisterMemory("/BitsPerComponent", 8);
            int colors = nameID.RegisterMemory("/Colors", 1);
            int columns = nameID.RegisterMemory("/Columns", 1);
            // validRow rejects zero or negative values and any size whose bit count would overflow
            // int before rounding up to bytes.
            bool validRow = bpc > 0 && colors > 0 && columns > 0
                && (long)bpc * colors <= int.MaxValue
                && (long)bpc * colors * columns <= int.MaxValue - 7;
            // Row and pixel widths round up to whole bytes. 8 bits × 3 colours × 100 columns gives
            // byteWidth 300 and pixelBytes 3. 1 bit × 1 colour × 10 columns gives byteWidth 2 and
            // pixelBytes 1.
            int byteWidth = validRow ? (bpc * colors * columns + 7) / 8 : 0;
            int pixelBytes = validRow ? (bpc * colors + 7) / 8 : 0;

            switch (predictor)
            {
                // Predictor 0 copies the input through with WriteTo; the cast means this path
                // expects a PdfBlockStream input.
                case 0: //none
                    (currentUserData as PdfBlockStream).WriteTo(keywordsCount);
                    break;
                // Predictor 1 copies from the input's current position to its end in 64 KB chunks.
                case 1:
                    {
                        byte[] buffer = new byte[65536];
                        int remaining;
                        while ((remaining = currentUserData.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            keywordsCount.Write(buffer, 0, remaining);
                        }
                        break;
                    }
                case 2: //TIFF
                    if (validRow)
                    {
                        QuoteIcon(currentUserData, byteWidth, columns, colors, bpc, keywordsCount);
                    }
                    break;
                // Predictors 10 to 15 share one path because every PNG row carries its own filter
                // tag, which OpenStream reads.
                case 10: //none
                case 11: //sub
                case 12: //up
                case 13: //avarage
                case 14: //peath
                case 15: //optimum
                    if (validRow)
                    {
                        OpenStream(currentUserData, byteWidth, pixelBytes, keywordsCount);
                    }
                    break;
                // Any other predictor writes nothing, and neither do 2 or 10–15 when validRow is
                // false.
                default:
                    break;
            }
            keywordsCount.Position = 0;
        }

        /// <summary>
        /// TIFF predictor 2. nameID is bytes per row, keywordsCount the columns, timerCount the
        /// colours and uriLength the bits per component. Each sample is added to the previous
        /// decoded sample of the same colour in the row, modulo 2^bits, and repacked at the same
        /// bit position. Example at 8 bits and one colour: 10, 5, 250 decodes to 10, 15, 9 (265 mod
        /// 256). Depths other than 1, 2, 4, 8 and 16 give all-zero rows.
        /// </summary>
        private static void QuoteIcon(Stream currentUserData, int nameID, int keywordsCount, int timerCount, int uriLength, PdfBlockStream dataList)
        {
            byte[] prevLineBytes = new byte[nameID];
            byte[] curLineBytes = new byte[nameID];
            int readLength = 0;
            // Holds the last decoded value for each colour, with at least 16 slots.
            int[] prevSample = new int[Math.Max(16, timerCount)];
            int k;

            for (k = 0; k < timerCount; k++)
            {
                prevSample[k] = 0;
            }
            while (true)
            {
                // prevLineBytes receives the current encoded row; a short read, such as a partial
                // last row, ends decoding without writing it.
                readLength = currentUserData.Read(prevLineBytes, 0, prevLineBytes.Length);
                if (readLength < prevLineBytes.Length)
                    return;
                // Cleared because depths below 8 bits OR each sample into place.
                Array.Clear(curLineBytes, 0, curLineBytes.Length);
                for (int i = 0; i < keywordsCount; i++)
                {
                    for (k = 0; k < timerCount; k++)
                    {
                        int curPixel = 0;
                        int curValuePos = i * timerCount + k;
                        switch (uriLength)
                        {
                            case 1:
                                curPixel = (prevLineBytes[curValuePos >> 3] >> (7 - (curValuePos & 7))) & 0x01;
                                break;
                            case 2:
                                curPixel = (prevLineBytes[curValuePos >> 2] >> (3 - (curValuePos & 3)) * 2) & 0x03;
                                break;
                            case 4:
                                curPixel = (prevLineBytes[curValuePos >> 1] >> (1 - (curValuePos & 1)) * 4) & 0x0f;
                                break;
                            case 8:
                                curPixel = prevLineBytes[curValuePos];
                                break;
                            case 16:
                                curPixel = (prevLineBytes[2 * curValuePos] << 8) | prevLineBytes[2 * curValuePos + 1];
                                break;
                            default:
                                break;
                        }
                        int r = curPixel + prevSample[k];
                        int rValue = r % (1 << uriLength);
                        switch (uriLength)
                        {
                            case 1:
                                curLineBytes[curValuePos >> 3] = (byte)(curLineBytes[curValuePos >> 3] | (rValue << 7 - (curValuePos & 7)));
                                break;
                            case 2:
                                curLineBytes[curValuePos >> 2] = (byte)(curLineBytes[curValuePos >> 2] | (rValue << ((3 - (curValuePos & 3)) * 2)));
                                break;
                            case 4:
                                curLineBytes[curValuePos >> 1] = (byte)(curLineBytes[curValuePos >> 1] | (rValue << ((1 - (curValuePos & 1)) * 4)));
                                break;
                            case 8:
                                curLineBytes[curValuePos] = (byte)rValue;
                                break;
                            case 16:
                                curLineBytes[2 * curValuePos] = (byte)(rValue >> 8);
                                curLineBytes[2 * curValuePos + 1] = (byte)rValue;
                                break;
                            default:
                                break;
                        }
                        prevSample[k] = rValue;
                    }
                }
                dataList.Write(curLineBytes, 0, curLineBytes.Length);
                // The running values restart at zero for each row, so the first pixel of a row is
                // taken as stored.
                Array.Clear(prevSample, 0, prevSample.Length);
            }
        }

        /// <summary>
        /// PNG predictors. nameID is the row width in bytes and keywordsCount the bytes per pixel.
        /// Each row is a filter-tag byte followed by nameID bytes. prevRow receives the encoded
        /// row, backPrevRow keeps the previous decoded row (zeros before the first), and curRow
        /// gets the decoded row. The byte casts make every sum wrap modulo 256.
        /// </summary>
        private static void OpenStream(Stream currentUserData, int nameID, int keywordsCount, PdfBlockStream timerCount)
        {
            byte[] backPrevRow = new byte[nameID];
            byte[] prevRow = new byte[nameID];
            byte[] curRow = new byte[nameID];
            // The input is rewound, so decoding starts from its first byte wherever the Flate step
            // left it.
            currentUserData.Position = 0;

            int filterType = 0;
            bool eof = true;
            while (eof)
            {
                filterType = currentUserData.ReadByte();
                if (filterType < 0)
                    break;
                int readLength = currentUserData.Read(prevRow, 0, nameID);
                switch (filterType)
                {
                    case 0://None
                        Buffer.BlockCopy(prevRow, 0, curRow, 0, nameID);
                        Buffer.BlockCopy(curRow, 0, backPrevRow, 0, nameID);
                        break;
                    case 1://Sub
                        // Sub: the first pixel has no left neighbour and is copied. With 3 bytes
                        // per pixel, encoded 1,2,3,4,5,6 decodes to 1,2,3,5,7,9.
                        for (int i = 0; i < keywordsCount; i++)
                            curRow[i] = prevRow[i];
                        for (int i = keywordsCount; i < nameID; i++)
                            curRow[i] = (byte)(prevRow[i] + curRow[i - keywordsCount]);
                        Array.Copy(curRow, backPrevRow, nameID);
                        break;
                    case 2://Up
                        // Up adds the decoded byte above; encoded 5 over 250 gives 255.
                        for (int i = 0; i < nameID; i++)
                            curRow[i] = (byte)(prevRow[i] + backPrevRow[i]);
                        Array.Copy(curRow, backPrevRow, nameID);
                        break;
                    case 3://Average
                        // Average treats the missing left neighbour as 0 for the first pixel and
                        // halves with integer division: left 7 and above 4 add 5.
                        for (int i = 0; i < keywordsCount; i++)
                            curRow[i] = (byte)(prevRow[i] + (backPrevRow[i] / 2));
                        for (int i = keywordsCount; i < nameID; i++)
                            curRow[i] = (byte)(prevRow[i] + ((curRow[i - keywordsCount] + backPrevRow[i]) / 2));
                        Array.Copy(curRow, backPrevRow, nameID);
                        break;
                    case 4://Paeth
                        // With zero left and upper-left, the first pixel's Paeth prediction
                        // reduces to the byte above.
                        for (int i = 0; i < keywordsCount; i++)
                            curRow[i] = (byte)(prevRow[i] + NavigateQueue(0, backPrevRow[i], 0));
                        for (int i = keywordsCount; i < nameID; i++)
                            curRow[i] = (byte)(prevRow[i] + NavigateQueue(curRow[i - keywordsCount], backPrevRow[i], backPrevRow[i - keywordsCount]));
                        Array.Copy(curRow, backPrevRow, nameID);
                        break;
                    default:
                        // Any other tag ends decoding once this row has been written.
                        eof = false;
                        break;
                }
                timerCount.Write(curRow, 0, nameID);
                // A short read still writes the row at full width, then decoding stops.
                if (readLength < nameID)
                    eof = false;
            }
        }

        /// <summary>
        /// Interlace Method 1 decomposition.
        /// </summary>
        internal static PdfBlockStream FormatClient(Stream currentUserData, int nameID, int keywordsCount, int timerCount, PdfBlockStream uriLength)
        {
            // nameID is the image width in pixels, keywordsCount the height, timerCount the bytes
            // per pixel and uriLength the output. First each of the seven passes is unfiltered row
            // by row into decodedStream. Then every pass pixel is copied to its place in the full
            // image.
            int[] width = new int[7];
            int[] height = new int[7];
            PdfBlockStream decodedStream = new PdfBlockStream();

            // Each pass's width and height count the columns and rows it samples. For a 10 × 10
            // image, pass 0 has width (10−1)/8+1 = 2 (columns 0 and 8) and height 2. Pass 1 has
            // width (10−5)/8+1 = 1 (column 4). Pass 6 covers all 10 columns on 5 rows.
            width[0] = (nameID - 1) / 8 + 1;
            height[0] = (keywordsCount - 1) / 8 + 1;
            width[1] = (nameID - 5) / 8 + 1;
            height[1] = (keywordsCount - 1) / 8 + 1;
            width[2] = (nameID - 1) / 4 + 1;
            height[2] = (keywordsCount - 5) / 8 + 1;
            width[3] = (nameID - 3) / 4 + 1;
            height[3] = (keywordsCount - 1) / 4 + 1;
            width[4] = (nameID - 1) / 2 + 1;
            height[4] = (keywordsCount - 3) / 4 + 1;
            width[5] = (nameID - 2) / 2 + 1;
            height[5] = (keywordsCount - 1) / 2 + 1;
            width[6] = nameID;
            height[6] = (keywordsCount - 2) / 2 + 1;

            for (int i = 0; i < 7; i++)
            {
                // Each pass gets fresh zeroed buffers, so its first row's Up, Average and Paeth
                // see a zero row above. Here prevLine receives the decoded row and curLine keeps
                // the previous one, the reverse of OpenStream's naming.
                int length = width[i] * timerCount;
                byte[] unfilteredLine = new byte[length];
                byte[] prevLine = new byte[length];
                byte[] curLine = new byte[length];

                int rowIndex = 0, filterType = 0;
                while (rowIndex < height[i])
                {
                    // Each row is a filter-tag byte followed by the pass row's bytes; the decoded
                    // row is appended even when the tag is unknown.
                    filterType = currentUserData.ReadByte();
                    currentUserData.Read(unfilteredLine, 0, length);
                    rowIndex++;
                    switch (filterType)
                    {
                        case 0://None
                            Buffer.BlockCopy(unfilteredLine, 0, prevLine, 0, length);
                            Buffer.BlockCopy(prevLine, 0, curLine, 0, length);
                            break;
                        case 1://Sub
                            for (int x = 0; x < timerCount; x++)
                                prevLine[x] = unfilteredLine[x];
                            for (int x = timerCount; x < length; x++)
                                prevLine[x] = (byte)(unfilteredLine[x] + prevLine[x - timerCount]);
                            Array.Copy(prevLine, curLine, length);
                            break;
                        case 2://Up
                            for (int x = 0; x < length; x++)
                                prevLine[x] = (byte)(unfilteredLine[x] + curLine[x]);
                            Array.Copy(prevLine, curLine, length);
                            break;
                        case 3://Average
                            for (int x = 0; x < timerCount; x++)
                                prevLine[x] = (byte)(unfilteredLine[x] + (curLine[x] / 2));
                            for (int x = timerCount; x < length; x++)
                                prevLine[x] = (byte)(unfilteredLine[x] + ((prevLine[x - timerCount] + curLine[x]) / 2));
                            Array.Copy(prevLine, curLine, length);
                            break;
                        case 4://Paeth
                            for (int x = 0; x < timerCount; x++)
                                prevLine[x] = (byte)(unfilteredLine[x] + NavigateQueue(0, curLine[x], 0));
                            for (int x = timerCount; x < length; x++)
                                prevLine[x] = (byte)(unfilteredLine[x] + NavigateQueue(prevLine[x - timerCount], curLine[x], curLine[x - timerCount]));
                            Array.Copy(prevLine, curLine, length);
                            break;
                        default:
                            break;
                    }

                    decodedStream.Write(prevLine, 0, length);
                }
            }
            decodedStream.Position = 0;

            // The output is sized to the full image first so pixels can be written by position in
            // pass order.
            uriLength.SetLength(nameID * keywordsCount * timerCount);
            byte[] content = new byte[timerCount];
            int x0 = 0;
            int y0 = 0;

            // Each pass pixel (x, y) maps to image coordinates by that pass's step and offset.
            // Example: pass 3 pixel (1, 2) lands at x0 = 4·1+2 = 6 and y0 = 4·2 = 8, which is byte
            // offset (8·width + 6)·bytes per pixel.
            for (int pass = 0; pass < 7; pass++)
            {
                for (int y = 0; y < height[pass]; y++)
                {
                    for (int x = 0; x < width[pass]; x++)
                    {
                        decodedStream.Read(content, 0, content.Length);
                        switch (pass)
                        {
                            case 0:
                                x0 = 8 * x;
                                y0 = 8 * y;
                                break;
                            case 1:
                                x0 = 8 * x + 4;
                                y0 = 8 * y;
                                break;
                            case 2:
                                x0 = 4 * x;
                                y0 = 8 * y + 4;
                                break;
                            case 3:
                                x0 = 4 * x + 2;
                                y0 = 4 * y;
                                break;
                            case 4:
                                x0 = 2 * x;
                                y0 = 4 * y + 2;
                                break;
                            case 5:
                                x0 = 2 * x + 1;
                                y0 = 2 * y;
                                break;
                            case 6:
                                x0 = x;
                                y0 = 2 * y + 1;
                                break;
                        }
                        uriLength.Position = (y0 * nameID + x0) * timerCount;

                        uriLength.Write(content, 0, content.Length);
                    }
                }
            }
            // The output is returned positioned just after the last pixel written, not rewound.
            return uriLength;
        }

        /// <summary>
        /// Paeth predictor with a = left (currentUserData), b = above (nameID) and c = upper-left
        /// (keywordsCount). The distances from a + b − c to a, b and c reduce to |b − c|, |a − c|
        /// and |a + b − 2c|. Ties favour a, then b. Example: a 10, b 20, c 15 gives distances 5, 5
        /// and 0, so 15 is returned.
        /// </summary>
        private static int NavigateQueue(int currentUserData, int nameID, int keywordsCount)
        {
            int diffAbove = nameID - keywordsCount;
            int diffLeft = currentUserData - keywordsCount;
            int diffSum = diffAbove + diffLeft;
            int pa = diffAbove < 0 ? -diffAbove : diffAbove;
            int pb = diffLeft < 0 ? -diffLeft : diffLeft;
            int pc = diffSum < 0 ? -diffSum : diffSum;

            if (pa > pb || pa > pc)
            {
                if (pb > pc)
                {
                    return keywordsCount;
                }
                return nameID;
            }
            return (currentUserData);
        }
    }
}
