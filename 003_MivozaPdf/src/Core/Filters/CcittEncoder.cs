using System;

using Mivoza.Pdf.Core;

namespace Mivoza.Pdf.Core.Filters
{
    /// <summary>
    /// CCITT group 4 (T.6) encoder of a 1-bit image, rows padded to whole bytes. 1 bits are coded
    /// as black runs, so the image decodes with BlackIs1 true to the same bits.
    /// </summary>
    internal class CcittEncoder
    {
        private int width;
        private int height;
        private PdfStream data;

        private PdfBlockStream output;
        private int bitBuffer;
        private int bitCount;

        internal CcittEncoder(int width, int height, PdfStream data)
        {
            this.width = width;
            this.height = height;
            this.data = data;
        }

        internal PdfStream Encode()
        {
            this.output = new PdfBlockStream();
            int rowBytes = (this.width + 7) / 8;
            byte[] row = new byte[rowBytes];
            int[] reference = new int[] { this.width, this.width };
            int referenceCount = 0;
            int[] changes = new int[this.width + 2];
            this.data.Position = 0;
            for (int y = 0; y < this.height; y++)
            {
                Array.Clear(row, 0, rowBytes);
                int read = 0;
                while (read < rowBytes)
                {
                    int n = this.data.Read(row, read, rowBytes - read);
                    if (n <= 0)
                    {
                        break;
                    }
                    read += n;
                }

                // The changing elements of the row: positions where the colour changes, starting
                // from white.
                int count = 0;
                bool black = false;
                for (int x = 0; x < this.width; x++)
                {
                    bool pixel = (row[x >> 3] & (0x80 >> (x & 7))) != 0;
                    if (pixel != black)
                    {
                        changes[count++] = x;
                        black = pixel;
                    }
                }

                EncodeRow(changes, count, reference, referenceCount);

                reference = new int[count + 2];
                Array.Copy(changes, reference, count);
                reference[count] = this.width;
                reference[count + 1] = this.width;
                referenceCount = count;
            }

            // End of facsimile block: two end-of-line codes.
            WriteBits("000000000001");
            WriteBits("000000000001");
            if (this.bitCount > 0)
            {
                this.output.WriteByte((byte)(this.bitBuffer << (8 - this.bitCount)));
            }
            this.output.Position = 0;
            return this.output;
        }

        private void EncodeRow(int[] changes, int count, int[] reference, int referenceCount)
        {
            int a0 = -1;
            bool black = false;
            int next = 0;
            while (a0 < this.width)
            {
                int a1 = next < count ? changes[next] : this.width;
                int a2 = next + 1 < count ? changes[next + 1] : this.width;
                int i = 0;
                while (i < referenceCount && (reference[i] <= a0 || (i % 2 == 0) == black))
                {
                    i++;
                }
                int b1 = i < referenceCount ? reference[i] : this.width;
                int b2 = i + 1 < referenceCount ? reference[i + 1] : this.width;

                if (b2 < a1)
                {
                    WriteBits("0001");
                    a0 = b2;
                }
                else if (Math.Abs(a1 - b1) <= 3)
                {
                    string[] vertical = { "0000010", "000010", "010", "1", "011", "000011", "0000011" };
                    WriteBits(vertical[a1 - b1 + 3]);
                    a0 = a1;
                    black = !black;
                    next++;
                }
                else
                {
                    WriteBits("001");
                    WriteRun(a1 - Math.Max(a0, 0), black);
                    WriteRun(a2 - a1, !black);
                    a0 = a2;
                    next += 2;
                }
            }
        }

        private void WriteRun(int run, bool black)
        {
            while (run >= 2560)
            {
                WriteBits(Pcl.CcittCodes.ExtendedMakeup[12]);
                run -= 2560;
            }
            if (run >= 1792)
            {
                int index = (run - 1792) / 64;
                WriteBits(Pcl.CcittCodes.ExtendedMakeup[index]);
                run -= 1792 + 64 * index;
            }
            else if (run >= 64)
            {
                int index = run / 64 - 1;
                WriteBits(black ? Pcl.CcittCodes.BlackMakeup[index] : Pcl.CcittCodes.WhiteMakeup[index]);
                run -= 64 * (index + 1);
            }
            WriteBits(black ? Pcl.CcittCodes.BlackTerminating[run] : Pcl.CcittCodes.WhiteTerminating[run]);
        }

        private void WriteBits(string code)
        {
            foreach (char c in code)
            {
                this.bitBuffer = (this.bitBuffer << 1) | (c - '0');
                this.bitCount++;
                if (this.bitCount == 8)
                {
                    this.output.WriteByte((byte)this.bitBuffer);
                    this.bitBuffer = 0;
                    this.bitCount = 0;
                }
            }
        }
    }
}
