/*
 * Decodes CCITT fax-coded bit streams into packed rows of pixel bits. CcittCodes holds the code
 * tables and, on first use, turns them into two lookup dictionaries keyed by code length and code
 * bits. DirectoryInvoker reads its settings from a filter parameter dictionary and pulls bits one
 * at a time from a stream. It decodes each line either as alternating white and black runs or
 * against the change positions of the previous line, and writes one byte-padded row per line.
 * TreeNodeStack.ReduceDirectory drives one decoder over the strips of a TIFF image, calling
 * OrderPackage before each strip and appending all rows to a single stream.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Pcl
{
    /// <summary>
    /// The code tables of CCITT T.4 / T.6 (group 3 and group 4 fax): the run-length codes of white
    /// and black runs and the codes of the two-dimensional modes.
    /// </summary>
    internal static class CcittCodes
    {
        /// <summary>
        /// Entry i is the code of a white run of exactly i pixels, for i from 0 to 63; Runs reads
        /// the first 64 entries.
        /// </summary>
        internal static readonly string[] WhiteTerminating =
        {
            "00110101", "000111", "0111", "1000", "1011", "1100", "1110", "1111", "10011", "10100", "00111", "01000",
            "001000", "000011", "110100", "110101", "101010", "101011", "0100111", "0001100", "0001000", "0010111",
            "0000011", "0000100", "0101000", "0101011", "0010011", "0100100", "0011000", "00000010", "00000011",
            "00011010", "00011011", "00010010", "00010011", "00010100", "00010101", "00010110", "00010111", "00101000",
            "00101001", "00101010", "00101011", "00101100", "00101101", "00000100", "00000101", "00001010", "00001011",
            "01010010", "01010011", "01010100", "01010101", "00100100", "00100101", "01011000", "01011001", "01011010",
            "01011011", "01001010", "01001011", "00110010", "00110011", "00110100",
        };

        /// <summary>
        /// Entry i is the code of a black run of exactly i pixels, for i from 0 to 63, read the
        /// same way as the white table.
        /// </summary>
        internal static readonly string[] BlackTerminating =
        {
            "0000110111", "010", "11", "10", "011", "0011", "0010", "00011", "000101", "000100", "0000100", "0000101",
            "0000111", "00000100", "00000111", "000011000", "0000010111", "0000011000", "0000001000", "00001100111",
            "00001101000", "00001101100", "00000110111", "00000101000", "00000010111", "00000011000", "000011001010",
            "000011001011", "000011001100", "000011001101", "000001101000", "000001101001", "000001101010",
            "000001101011", "000011010010", "000011010011", "000011010100", "000011010101", "000011010110",
            "000011010111", "000001101100", "000001101101", "000011011010", "000011011011", "000001010100",
            "000001010101", "000001010110", "000001010111", "000001100100", "000001100101", "000001010010",
            "000001010011", "000000100100", "000000110111", "000000111000", "000000100111", "000000101000",
            "000001011000", "000001011001", "000000101011", "000000101100", "000001011010", "000001100110",
            "000001100111",
        };

        /// <summary>Make-up codes of white runs 64, 128 ... 1728.</summary>
        internal static readonly string[] WhiteMakeup =
        {
            "11011", "10010", "010111", "0110111", "00110110", "00110111", "01100100", "01100101", "01101000",
            "01100111", "011001100", "011001101", "011010010", "011010011", "011010100", "011010101", "011010110",
            "011010111", "011011000", "011011001", "011011010", "011011011", "010011000", "010011001", "010011010",
            "011000", "010011011",
        };

        /// <summary>Make-up codes of black runs 64, 128 ... 1728.</summary>
        internal static readonly string[] BlackMakeup =
        {
            "0000001111", "000011001000", "000011001001", "000001011011", "000000110011", "000000110100",
            "000000110101", "0000001101100", "0000001101101", "0000001001010", "0000001001011", "0000001001100",
            "0000001001101", "0000001110010", "0000001110011", "0000001110100", "0000001110101", "0000001110110",
            "0000001110111", "0000001010010", "0000001010011", "0000001010100", "0000001010101", "0000001011010",
            "0000001011011", "0000001100100", "0000001100101",
        };

        /// <summary>Make-up codes of runs 1792, 1856 ... 2560 of both colours.</summary>
        internal static readonly string[] ExtendedMakeup =
        {
            "00000001000", "00000001100", "00000001101", "000000010010", "000000010011", "000000010100",
            "000000010101", "000000010110", "000000010111", "000000011100", "000000011101", "000000011110",
            "000000011111",
        };

        /// <summary>
        /// Both dictionaries are built on the first Runs call and then shared by every decoder
        /// instance.
        /// </summary>
        private static Dictionary<int, int> whiteRuns;
        private static Dictionary<int, int> blackRuns;

        /// <summary>
        /// The run of a code, keyed by (code length &lt;&lt; 16 | code bits).
        /// </summary>
        internal static Dictionary<int, int> Runs(bool black)
        {
            // whiteRuns is assigned last below, so once it is non-null, blackRuns is already set
            // too.
            if (whiteRuns == null)
            {
                Dictionary<int, int> white = new Dictionary<int, int>();
                Dictionary<int, int> blackTable = new Dictionary<int, int>();
                // Terminating codes map to their own index, so a lookup returns a run below 64.
                for (int i = 0; i < 64; i++)
                {
                    white[Key(WhiteTerminating[i])] = i;
                    blackTable[Key(BlackTerminating[i])] = i;
                }
                // Make-up entry i stands for 64 * (i + 1) pixels: i = 0 gives 64 and i = 26 gives
                // 1728.
                for (int i = 0; i < 27; i++)
                {
                    white[Key(WhiteMakeup[i])] = 64 * (i + 1);
                    blackTable[Key(BlackMakeup[i])] = 64 * (i + 1);
                }
                // The extended codes are shared by both colours, so the same keys go into both
                // dictionaries: i = 0 gives 1792 and i = 12 gives 2560.
                for (int i = 0; i < ExtendedMakeup.Length; i++)
                {
                    white[Key(ExtendedMakeup[i])] = 1792 + 64 * i;
                    blackTable[Key(ExtendedMakeup[i])] = 1792 + 64 * i;
                }
                blackRuns = blackTable;
                whiteRuns = white;
            }
            return black ? blackRuns : whiteRuns;
        }

        /// <summary>
        /// The length in the upper bits keeps codes with leading zeros apart. "011" gives (3
        /// &lt;&lt; 16) | 3 = 196611, while "0011" gives (4 &lt;&lt; 16) | 3 = 262147. ReadRun
        /// builds the same key bit by bit.
        /// </summary>
        internal static int Key(string code)
        {
            return (code.Length << 16) | Convert.ToInt32(code, 2);
        }
    }

    /// <summary>
    /// CCITT fax decoder (the CCITTFaxDecode filter): K &lt; 0 pure two-dimensional (group 4),
    /// K = 0 one-dimensional and K &gt; 0 mixed (group 3). Black pixels are written as 0 bits, or as
    /// 1 bits with BlackIs1.
    /// </summary>
    internal class DirectoryInvoker
    {
        /// <summary>
        /// Below 0, every line is two-dimensional. At 0, every line is one-dimensional. Above 0, a
        /// tag bit after each end-of-line code picks the coding.
        /// </summary>
        private int k;
        private int columns;
        /// <summary>
        /// A value of 0 or less means no row limit: decoding stops only when the input ends or a
        /// line yields no code.
        /// </summary>
        private int rows;
        private bool blackIs1;
        private bool byteAlign;

        /// <summary>
        /// Change positions of the previously decoded line, followed by two entries equal to
        /// columns. Only the first referenceCount entries are searched for b1 and b2.
        /// </summary>
        private int[] reference;
        private int referenceCount;
        /// <summary>
        /// Compared against rows in OrderDisk; OrderPackage sets it back to 0, so the limit counts
        /// per image.
        /// </summary>
        private int rowsDone;

        private Stream input;
        /// <summary>
        /// bitBuffer holds the last byte read, and bitCount is how many of its bits are still
        /// unread, taken from the most significant end.
        /// </summary>
        private int bitBuffer;
        private int bitCount;
        /// <summary>
        /// Set once the stream returns no more bytes; it ends the row loop in OrderDisk.
        /// </summary>
        private bool end;

        internal DirectoryInvoker(PdfCosDictionary parameters)
        {
            // Without a dictionary, K is 0, Columns 1728 and Rows 0; the same values are passed to
            // RegisterMemory as its second argument.
            this.k = parameters != null ? parameters.RegisterMemory("/K", 0) : 0;
            this.columns = parameters != null ? parameters.RegisterMemory("/Columns", 1728) : 1728;
            this.rows = parameters != null ? parameters.RegisterMemory("/Rows", 0) : 0;
            PdfCosBoolean blackIs1 = parameters != null ? parameters["/BlackIs1"] as PdfCosBoolean : null;
            PdfCosBoolean byteAlign = parameters != null ? parameters["/EncodedByteAlign"] as PdfCosBoolean : null;
            // A missing entry, or one that is not a PdfCosBoolean, counts as false.
            this.blackIs1 = blackIs1 != null && blackIs1.Value;
            this.byteAlign = byteAlign != null && byteAlign.Value;
            // Makes the first line decode against an all-white reference line.
            OrderPackage();
        }

        /// <summary>
        /// Starts a new image (a new TIFF strip): the reference line is all white again.
        /// </summary>
        internal void OrderPackage()
        {
            // With referenceCount at 0 the b1 search finds no entry, so b1 and b2 both fall back
            // to columns, which is the reference for an all-white line.
            this.reference = new int[] { this.columns, this.columns };
            this.referenceCount = 0;
            this.rowsDone = 0;
        }

        /// <summary>
        /// Decodes the coded rows of source into destination, one byte-aligned row of bits per line.
        /// </summary>
        internal void OrderDisk(Stream source, PdfBlockStream destination)
        {
            // Setting bitCount to 0 drops any bits left in the buffer from a previous source, so
            // the first ReadBit or PeekBit fetches a new byte.
            this.input = source;
            this.bitCount = 0;
            this.end = false;
            // Each row is padded to whole bytes: 1728 columns give 216 bytes, and 10 columns give
            // 2.
            byte[] row = new byte[(this.columns + 7) / 8];
            int[] changes = new int[this.columns + 2];
            // Stops at the end of input, or once rows lines are written when rows is positive.
            while (!this.end && (this.rows <= 0 || this.rowsDone < this.rows))
            {
                bool twoDimensional = this.k < 0;
                if (this.k >= 0)
                {
                    // Lines of group 3 may start with an end-of-line code and, when K > 0, a tag
                    // bit telling how the line is coded.
                    bool eol = SkipEndOfLine();
                    if (this.end)
                    {
                        break;
                    }
                    // When K > 0 and no end-of-line code precedes the line, the line stays
                    // one-dimensional; a 0 tag bit selects two-dimensional.
                    if (this.k > 0 && eol)
                    {
                        twoDimensional = ReadBit() == 0;
                    }
                }
                else if (this.byteAlign)
                {
                    // Drops the unread rest of a partly used byte: with 3 bits left, 3 % 8 = 3
                    // leaves bitCount at 0. A full byte (8 bits left) is kept.
                    this.bitCount -= this.bitCount % 8;
                }

                int count = twoDimensional ? DecodeTwoDimensional(changes) : DecodeOneDimensional(changes);
                // -1 means not even one code was decoded on this line. A line that breaks off part
                // way returns its partial count and is still written.
                if (count < 0)
                {
                    break;
                }

                WriteRow(changes, count, row);
                destination.Write(row, 0, row.Length);
                this.rowsDone++;

                // The line just decoded becomes the reference for the next two-dimensional line.
                this.reference = new int[count + 2];
                Array.Copy(changes, this.reference, count);
                this.reference[count] = this.columns;
                this.reference[count + 1] = this.columns;
                this.referenceCount = count;

                // For K >= 0 the alignment happens after each row; for K < 0 it happens before
                // each row.
                if (this.k >= 0 && this.byteAlign)
                {
                    this.bitCount -= this.bitCount % 8;
                }
            }
        }

        private int DecodeOneDimensional(int[] changes)
        {
            int count = 0;
            int position = 0;
            bool black = false;
            // Runs alternate starting with white. For example, white 3, black 2, white 3 in 8
            // columns gives changes 3, 5, 8.
            while (position < this.columns)
            {
                int run = ReadRun(black);
                if (run < 0)
                {
                    // When no code can be read before anything on the line was decoded, the result
                    // is -1; otherwise the partial line is kept.
                    return count == 0 && position == 0 ? -1 : count;
                }
                // Clamping keeps every change position within 0..columns even if a run would
                // overshoot.
                position = Math.Min(position + run, this.columns);
                changes[count++] = position;
                black = !black;
            }
            return count;
        }

        private int DecodeTwoDimensional(int[] changes)
        {
            int count = 0;
            // a0 starts at -1, an imaginary position before the first pixel, so a change at column
            // 0 on the reference line can be found as b1.
            int a0 = -1;
            bool black = false;
            while (a0 < this.columns)
            {
                // b1: the first change on the reference line right of a0 to the colour opposite
                // a0's; b2: the change after it.
                int i = 0;
                // Even reference entries are changes to black and odd ones are changes to white.
                // While coding white, odd entries are skipped; while coding black, even entries
                // are skipped.
                while (i < this.referenceCount && (this.reference[i] <= a0 || (i % 2 == 0) == black))
                {
                    i++;
                }
                int b1 = i < this.referenceCount ? this.reference[i] : this.columns;
                int b2 = i + 1 < this.referenceCount ? this.reference[i + 1] : this.columns;

                int mode = ReadMode();
                if (mode == int.MinValue)
                {
                    return count == 0 && a0 < 0 ? -1 : count;
                }
                // Pass mode moves a0 to b2 without recording a change or switching colour.
                if (mode == 100)
                {
                    // Pass mode.
                    a0 = b2;
                }
                else if (mode == 200)
                {
                    // Horizontal mode: two runs coded one-dimensionally.
                    int start = Math.Max(a0, 0);
                    // The first run has the current colour and the second has the opposite colour,
                    // so the colour is the same again after both runs. A line start at a0 = -1 is
                    // counted from column 0.
                    int run1 = ReadRun(black);
                    int run2 = ReadRun(!black);
                    if (run1 < 0 || run2 < 0)
                    {
                        return -1;
                    }
                    int a1 = Math.Min(start + run1, this.columns);
                    int a2 = Math.Min(a1 + run2, this.columns);
                    changes[count++] = a1;
                    changes[count++] = a2;
                    a0 = a2;
                }
                else
                {
                    // Vertical mode: a1 = b1 + delta.
                    int a1 = Math.Max(0, Math.Min(b1 + mode, this.columns));
                    // Vertical mode, for example with b1 = 10 and mode -2, gives a1 = 8, clamped
                    // to 0..columns; the colour then flips.
                    changes[count++] = a1;
                    a0 = a1;
                    black = !black;
                }
            }
            return count;
        }

        private static void FillBits(byte[] row, int from, int to)
        {
            for (int x = from; x < to; x++)
            {
                // Bits are packed most significant first: pixel 10 lands in byte 1 under mask 0x80
                // >> 2 = 0x20.
                row[x >> 3] |= (byte)(0x80 >> (x & 7));
            }
        }

        private void WriteRow(int[] changes, int count, byte[] row)
        {
            // The row buffer is reused for every line, so old bits must be cleared before only the
            // 1 bits are set.
            Array.Clear(row, 0, row.Length);
            int position = 0;
            bool black = false;
            for (int i = 0; i <= count; i++)
            {
                // The extra pass with i == count carries the last colour on to the right edge.
                int next = i < count ? Math.Min(changes[i], this.columns) : this.columns;
                // 1 bits are white unless BlackIs1.
                if (black == this.blackIs1 && next > position)
                {
                    FillBits(row, position, next);
                }
                // Taking the maximum means a change position smaller than the current one adds no
                // pixels.
                position = Math.Max(position, next);
                black = !black;
            }
        }

        /// <summary>
        /// The mode code: 100 pass, 200 horizontal, -3..3 vertical; int.MinValue at the end of
        /// the data or at an end-of-line code.
        /// </summary>
        private int ReadMode()
        {
            // Prefix codes: 1 is vertical 0; 011 and 010 are +1 and -1; 001 is horizontal; 0001 is
            // pass; 00001x and 000001x are ±2 and ±3. A bit of -1 at the end of input never equals
            // 1, so it falls through to the end.
            if (ReadBit() == 1) return 0;
            if (ReadBit() == 1) return ReadBit() == 1 ? 1 : -1;
            if (ReadBit() == 1) return 200;
            if (ReadBit() == 1) return 100;
            if (ReadBit() == 1) return ReadBit() == 1 ? 2 : -2;
            if (ReadBit() == 1) return ReadBit() == 1 ? 3 : -3;
            // Reached after six 0 bits and a seventh bit that is 0 or missing.
            return int.MinValue;
        }

        /// <summary>
        /// A run length: make-up codes followed by a terminating code; -1 when no code matches.
        /// </summary>
        private int ReadRun(bool black)
        {
            Dictionary<int, int> runs = CcittCodes.Runs(black);
            int total = 0;
            while (true)
            {
                int code = 0;
                int length = 0;
                int run = -1;
                // No code in the tables is longer than 13 bits, so a longer bit run counts as no
                // match.
                while (length < 13)
                {
                    int bit = ReadBit();
                    if (bit < 0)
                    {
                        return -1;
                    }
                    code = (code << 1) | bit;
                    length++;
                    if (runs.TryGetValue((length << 16) | code, out run))
                    {
                        break;
                    }
                    // TryGetValue sets run to 0 on a miss. Resetting it keeps a code that never
                    // matches from being read as a terminating run of 0.
                    run = -1;
                }
                if (run < 0)
                {
                    return -1;
                }
                total += run;
                // Make-up runs of 64 or more add to total until a terminating code ends the run:
                // make-up 192 plus terminating 8 returns 200.
                if (run < 64)
                {
                    return total;
                }
            }
        }

        /// <summary>
        /// Skips fill bits and an end-of-line code (eleven 0 bits and a 1) if the next bits are one.
        /// </summary>
        private bool SkipEndOfLine()
        {
            int zeros = 0;
            // PeekBit returns -1 at the end of input, which also ends this loop.
            while (PeekBit() == 0)
            {
                ReadBit();
                zeros++;
            }
            if (this.end)
            {
                return false;
            }
            // Eleven or more zeros followed by a 1 form an end-of-line code; the 1 is consumed
            // here.
            if (zeros >= 11)
            {
                ReadBit();
                return true;
            }
            // Not an end-of-line code: the zeros belong to the first code of the line.
            this.pushBack = zeros;
            return false;
        }

        /// <summary>
        /// Number of 0 bits that ReadBit returns before it reads from the buffer again.
        /// </summary>
        private int pushBack;

        /// <summary>
        /// Returns the next buffered bit without consuming it, or -1 when the input is exhausted.
        /// </summary>
        private int PeekBit()
        {
            if (this.bitCount == 0 && !Fill())
            {
                return -1;
            }
            return (this.bitBuffer >> (this.bitCount - 1)) & 1;
        }

        private int ReadBit()
        {
            // Zeros pushed back by SkipEndOfLine are returned first, in their original order.
            if (this.pushBack > 0)
            {
                this.pushBack--;
                return 0;
            }
            if (this.bitCount == 0 && !Fill())
            {
                return -1;
            }
            // Bits are read most significant first: the byte 0xA0 yields 1, 0, 1, 0, then four 0
            // bits.
            this.bitCount--;
            return (this.bitBuffer >> this.bitCount) & 1;
        }

        private bool Fill()
        {
            // Reads one byte at a time, so bitCount never exceeds 8.
            int b = this.input.ReadByte();
            if (b < 0)
            {
                this.end = true;
                return false;
            }
            this.bitBuffer = b;
            this.bitCount = 8;
            return true;
        }
    }
}

namespace Mivoza.Pdf.Pcl
{
    internal partial class TreeNodeStack
    {
        /// <summary>
        /// Decodes the group 4 strips of a TIFF image into rows of bits, 1 for the black runs
        /// (the TIFF order: 0 white); a fill order of 2 has the bits of each byte reversed.
        /// </summary>
        internal PdfBlockStream ReduceDirectory()
        {
            // Sets up pure two-dimensional coding with the 1 bits marking black pixels.
            PdfCosDictionary parameters = new PdfCosDictionary();
            parameters[PdfNames.K] = new PdfCosNumber(-1);
            parameters[PdfNames.Columns] = new PdfCosNumber(managerEnabled);
            parameters[PdfNames.BlackIs1] = new PdfCosBoolean(true);
            // A row limit is set only when cancelCount is positive. Because OrderPackage resets
            // rowsDone, the limit applies to each strip separately.
            if (cancelCount > 0)
            {
                parameters[PdfNames.Rows] = new PdfCosNumber(cancelCount);
            }

            DirectoryInvoker decoder = new DirectoryInvoker(parameters);
            PdfBlockStream result = new PdfBlockStream();
            foreach (byte[] strip in rootWrapper)
            {
                byte[] data = strip;
                // A value of 2 reverses the bit order of each byte, for example 0x01 to 0x80 and
                // 0x03 to 0xC0.
                if (dataAvailable == 2)
                {
                    data = new byte[strip.Length];
                    for (int i = 0; i < strip.Length; i++)
                    {
                        int b = strip[i];
                        int reversed = 0;
                        for (int bit = 0; bit < 8; bit++)
                        {
                            reversed = (reversed << 1) | ((b >> bit) & 1);
                        }
                        data[i] = (byte)reversed;
                    }
                }
                // Each strip starts against an all-white reference line with its row count reset,
                // and its rows are appended to the shared result.
                decoder.OrderPackage();
                decoder.OrderDisk(new MemoryStream(data), result);
            }
            // Rewinds the stream so the caller reads the rows from the start.
            result.Position = 0;
            return result;
        }
    }
}
