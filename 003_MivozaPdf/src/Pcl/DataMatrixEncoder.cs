/*
 * Provides drawing helpers and Data Matrix codeword tools. BarcodeDrawing forwards lines, filled
 * rectangles and captioned text to a PdfGraphics that must first be set through Canvas. Three
 * encoders override the virtual Encode of DataMatrixEncoder, and each turns a byte array into
 * codewords. The ASCII encoder uses single bytes, digit pairs and an extended prefix. The numeric
 * encoder uses digit pairs only. The Base256 encoder writes a marker, a length and randomized
 * bytes. DataMatrixPlacement maps numbered codeword bits onto a rows by columns grid, and
 * DataMatrixSymbolSize holds one symbol's dimensions and codeword counts, deriving the data area
 * from its region counts.
 */
using System;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Pcl
{
    /// <summary>
    /// Thin drawing adapter: each call creates its own pen or brush and forwards it to the
    /// PdfGraphics held in canvas, so Canvas must be assigned before any draw method runs.
    /// </summary>
    internal class BarcodeDrawing
    {
        private PdfGraphics canvas;

        internal BarcodeDrawing()
        {
        }

        internal PdfGraphics Canvas
        {
            get { return this.canvas; }
            set { this.canvas = value; }
        }

        /// <summary>
        /// Strokes a line with a pen of fixed width 0.3 in the given color.
        /// </summary>
        internal void DrawLine(double x1, double y1, double x2, double y2, PdfColor color)
        {
            PdfPen pen = new PdfPen(color, 0.3f);
            this.canvas.DrawLine(pen, x1, y1, x2, y2);
        }

        internal void FillRectangle(double x, double y, double width, double height, PdfColor color)
        {
            // A zero-width rectangle is skipped without touching the canvas; negative widths still
            // reach DrawRectangle.
            if (width == 0)
            {
                return;
            }

            PdfBrush brush = new PdfBrush(color);
            // A null pen means the rectangle is filled only, not outlined.
            this.canvas.DrawRectangle(null, brush, x, y, width, height, 0);
        }

        /// <summary>
        /// Overload that centers the text horizontally and delegates to the full version.
        /// </summary>
        internal void DrawText(string text, PdfFont font, double x, double y, double width, double height, double backgroundWidth, PdfStringVerticalAlign verticalAlign, PdfColor foreColor, PdfColor backColor)
        {
            DrawText(text, font, x, y, width, height, backgroundWidth, PdfStringHorizontalAlign.Center, verticalAlign, foreColor, backColor);
        }

        /// <summary>
        /// Places text in the box x, y, width, height. For Top or Bottom alignment only, it also
        /// paints a background strip backgroundWidth wide and one font size tall, centered on the
        /// box; for example, x 10, width 100 and backgroundWidth 60 give a strip from 30 to 90.
        /// Other vertical alignments draw no strip and leave format.Y unassigned.
        /// </summary>
        internal void DrawText(string text, PdfFont font, double x, double y, double width, double height, double backgroundWidth, PdfStringHorizontalAlign horizontalAlign, PdfStringVerticalAlign verticalAlign, PdfColor foreColor, PdfColor backColor)
        {
            PdfBrush foreBrush = new PdfBrush(foreColor);
            // backBrush stays null when backColor is null, and that null is still passed to
            // DrawRectangle below.
            PdfBrush backBrush = null;
            if (backColor != null)
            {
                backBrush = new PdfBrush(backColor);
            }

            double size = font.Size;

            PdfStringAppearanceOptions options = new PdfStringAppearanceOptions(font, null, foreBrush);
            PdfStringLayoutOptions format = new PdfStringLayoutOptions();
            format.HorizontalAlign = horizontalAlign;
            format.VerticalAlign = verticalAlign;

            // format.X is the anchor the horizontal alignment refers to: the box middle for
            // Center, its right edge for Right, and its left edge otherwise.
            switch (horizontalAlign)
            {
                case PdfStringHorizontalAlign.Center:
                    format.X = x + (width / 2);
                    break;

                case PdfStringHorizontalAlign.Right:
                    format.X = x + width;
                    break;

                default:
                    format.X = x;
                    break;
            }

            if (verticalAlign == PdfStringVerticalAlign.Top)
            {
                // Top anchors the text at the box top, with the strip covering y to y plus the
                // font size.
                this.canvas.DrawRectangle(null, backBrush, x + (width / 2) - backgroundWidth /
                    2, y, backgroundWidth, size, 0);
                format.Y = y;
            }

            if (verticalAlign == PdfStringVerticalAlign.Bottom)
            {
                // Bottom puts the strip on the last font-size band of the box and anchors the text
                // a tenth of the font size above the bottom: with y 0, height 50 and size 10, the
                // strip spans 40 to 50 and Y is 49.
                this.canvas.DrawRectangle(null, backBrush, x + (width / 2) - (backgroundWidth /
                    2), y + height - size, backgroundWidth, size, 0);
                format.Y = y + height - (size * 0.1);
            }

            this.canvas.DrawString(text, options, format);
        }
    }

    /// <summary>
    /// Base type for codeword encoders; its own Encode returns null, and each subclass overrides it
    /// to turn input bytes into codewords.
    /// </summary>
    internal class DataMatrixEncoder
    {
        public DataMatrixEncoder()
        {
        }

        internal virtual byte[] Encode(byte[] data)
        {
            return null;
        }
    }

    internal class DataMatrixAsciiEncoder : DataMatrixEncoder
    {
        internal DataMatrixAsciiEncoder()
        {
        }

        /// <summary>
        /// Walks the input once. Two adjacent ASCII digits become one codeword, 130 plus their
        /// value. Other bytes below 127 become value plus 1, and bytes from 127 up become 235
        /// followed by value minus 127. For example, "42A" gives 172, 66, and byte 200 gives 235,
        /// 73. Null input returns null, and empty input returns an empty array.
        /// </summary>
        internal override byte[] Encode(byte[] data)
        {
            if (data == null)
            {
                return null;
            }

            System.IO.MemoryStream memory = new System.IO.MemoryStream();
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] < 127)
                {
                    bool encoded = false;
                    // The second digit must exist, so a lone final digit falls through to the
                    // value-plus-1 form.
                    if (data[i] >= 48 && data[i] <= 57 && i + 1 < data.Length && data[i + 1] >= 48 && data[i + 1] <= 57)
                    {
                        byte byteCode = (byte)(130 + ((data[i] - 48) * 10) + (data[i + 1] - 48));
                        memory.WriteByte(byteCode);
                        // Skips the second digit of the pair, which the loop would otherwise
                        // encode again.
                        i++;
                        encoded = true;
                    }
                    if (encoded == false)
                    {
                        memory.WriteByte((byte)(data[i] + 1));
                    }
                }
                else
                {
                    memory.WriteByte(235);
                    memory.WriteByte((byte)(data[i] - 128 + 1));
                }
            }

            return memory.ToArray();
        }
    }

    internal class DataMatrixBase256Encoder : DataMatrixEncoder
    {
        internal DataMatrixBase256Encoder()
        {
        }

        /// <summary>
        /// Adds the offset 149 times (position plus 1) mod 255, plus 1, and wraps any sum past 255.
        /// At position 1 the offset is 44, so 5 becomes 49 and 250 becomes 294 - 256 = 38.
        /// </summary>
        private byte Randomize255(int value, int position)
        {
            int adjustValue = 149 * (position + 1) % 255 + 1;
            int new_char = value + adjustValue;

            if (new_char <= 255)
            {
                return ((byte)new_char);
            }

            return ((byte)(new_char - 256));
        }

        /// <summary>
        /// Builds 231, then the length, then the raw bytes, and randomizes every byte after the 231
        /// by its array index. Lengths up to 249 use one byte. Longer ones use (length / 250) + 249
        /// and length % 250, so 300 bytes give 250, 50 before randomizing.
        /// </summary>
        internal override byte[] Encode(byte[] source)
        {
            if (source == null)
            {
                return null;
            }

            int lengthBytes = 1;

            if (source.Length > 249)
            {
                lengthBytes += 1;
            }

            byte[] data = new byte[1 + lengthBytes + source.Length];

            data[0] = 231;

            if (source.Length <= 249)
            {
                data[1] = ((byte)source.Length);
            }
            else
            {
                data[1] = ((byte)((source.Length / 250) + 249));
                data[2] = ((byte)(source.Length % 250));
            }

            // The data starts right after the length bytes, at index 2 or 3.
            Array.Copy(source, 0, data, 1 + lengthBytes, source.Length);

            for (int i = 1; i < data.Length; i++)
            {
                data[i] = this.Randomize255(data[i], i);
            }

            return data;
        }
    }

    /// <summary>
    /// Fills a rows by columns grid, row-major, with 10 times the codeword number plus the bit
    /// number (1 to 8); because codewords start at 1, a placed module is at least 11, and 0 means
    /// still empty.
    /// </summary>
    internal class DataMatrixPlacement
    {
        int rows;
        int columns;
        int[] modules;

        internal DataMatrixPlacement()
        {
        }

        /// <summary>
        /// A coordinate that falls off the top or left wraps to the opposite edge, shifting the
        /// other coordinate by an amount that depends on the grid size; with 10 rows, row -1
        /// becomes 9 and the column moves by 4 - 6 = -2.
        /// </summary>
        private void PlaceModule(int row, int column, int codeword, int bit)
        {
            if (row < 0)
            {
                row += this.rows;
                column = column + 4 - (this.rows + 4) % 8;
            }

            if (column < 0)
            {
                column += this.columns;
                row = row + 4 - (this.columns + 4) % 8;
            }

            this.modules[(row * this.columns) + column] = 10 * codeword + bit;
        }

        /// <summary>
        /// Places the eight bits of one codeword in a block whose lower right module is row,
        /// column: bit 8 goes there and bit 1 two rows up and two columns left; negative positions
        /// wrap through PlaceModule.
        /// </summary>
        private void PlaceUtah(int row, int column, int codeword)
        {
            this.PlaceModule(row - 2, column - 2, codeword, 1);
            this.PlaceModule(row - 2, column - 1, codeword, 2);
            this.PlaceModule(row - 1, column - 2, codeword, 3);
            this.PlaceModule(row - 1, column - 1, codeword, 4);
            this.PlaceModule(row - 1, column, codeword, 5);
            this.PlaceModule(row, column - 2, codeword, 6);
            this.PlaceModule(row, column - 1, codeword, 7);
            this.PlaceModule(row, column, codeword, 8);
        }

        /// <summary>
        /// PlaceCorner1 to PlaceCorner4 each place one codeword split between the bottom-left and
        /// top-right corners, for the grid shapes selected in Place.
        /// </summary>
        private void PlaceCorner1(int codeword)
        {
            this.PlaceModule(this.rows - 1, 0, codeword, 1);
            this.PlaceModule(this.rows - 1, 1, codeword, 2);
            this.PlaceModule(this.rows - 1, 2, codeword, 3);
            this.PlaceModule(0, this.columns - 2, codeword, 4);
            this.PlaceModule(0, this.columns - 1, codeword, 5);
            this.PlaceModule(1, this.columns - 1, codeword, 6);
            this.PlaceModule(2, this.columns - 1, codeword, 7);
            this.PlaceModule(3, this.columns - 1, codeword, 8);
        }

        private void PlaceCorner2(int codeword)
        {
            this.PlaceModule(this.rows - 3, 0, codeword, 1);
            this.PlaceModule(this.rows - 2, 0, codeword, 2);
            this.PlaceModule(this.rows - 1, 0, codeword, 3);
            this.PlaceModule(0, this.columns - 4, codeword, 4);
            this.PlaceModule(0, this.columns - 3, codeword, 5);
            this.PlaceModule(0, this.columns - 2, codeword, 6);
            this.PlaceModule(0, this.columns - 1, codeword, 7);
            this.PlaceModule(1, this.columns - 1, codeword, 8);
        }

        private void PlaceCorner3(int codeword)
        {
            this.PlaceModule(this.rows - 3, 0, codeword, 1);
            this.PlaceModule(this.rows - 2, 0, codeword, 2);
            this.PlaceModule(this.rows - 1, 0, codeword, 3);
            this.PlaceModule(0, this.columns - 2, codeword, 4);
            this.PlaceModule(0, this.columns - 1, codeword, 5);
            this.PlaceModule(1, this.columns - 1, codeword, 6);
            this.PlaceModule(2, this.columns - 1, codeword, 7);
            this.PlaceModule(3, this.columns - 1, codeword, 8);
        }

        private void PlaceCorner4(int codeword)
        {
            this.PlaceModule(this.rows - 1, 0, codeword, 1);
            this.PlaceModule(this.rows - 1, this.columns - 1, codeword, 2);
            this.PlaceModule(0, this.columns - 3, codeword, 3);
            this.PlaceModule(0, this.columns - 2, codeword, 4);
            this.PlaceModule(0, this.columns - 1, codeword, 5);
            this.PlaceModule(1, this.columns - 3, codeword, 6);
            this.PlaceModule(1, this.columns - 2, codeword, 7);
            this.PlaceModule(1, this.columns - 1, codeword, 8);
        }

        /// <summary>
        /// Resets the grid, then walks diagonals. Each pass first checks the corner cases, then
        /// moves up-right, placing a codeword at each empty in-range anchor. It steps one row down
        /// and three columns right, moves down-left the same way, then steps three rows down and
        /// one column right. step numbers the codewords from 1 in placement order, and the walk
        /// ends once both row and column run past the grid.
        /// </summary>
        internal int[] Place(int rows, int columns)
        {
            this.rows = rows;
            this.columns = columns;
            this.modules = new int[rows * columns];

            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < columns; j++)
                {
                    this.modules[(i * columns) + j] = 0;
                }
            }

            int step = 1;

            // xlast is the row and ylast the column of the current anchor; the walk starts at row
            // 4, column 0.
            int xlast = 4;
            int ylast = 0;

            do
            {
                if (xlast == rows && ylast == 0)
                {
                    this.PlaceCorner1(step++);
                }

                // Corner2 applies when columns is not a multiple of 4 and Corner3 when columns % 8
                // is 4, so at most one of them fires for a grid.
                if (xlast == rows - 2 && ylast == 0 && columns % 4 != 0)
                {
                    this.PlaceCorner2(step++);
                }

                if (xlast == rows - 2 && ylast == 0 && columns % 8 == 4)
                {
                    this.PlaceCorner3(step++);
                }

                // Corner4 needs the anchor already four rows below the grid, which only happens
                // after earlier passes have moved it there.
                if (xlast == rows + 4 && ylast == 2 && columns % 8 == 0)
                {
                    this.PlaceCorner4(step++);
                }

                do
                {
                    // The empty check skips anchors already filled by a corner or by a wrapped
                    // placement.
                    if (xlast < rows && ylast >= 0 && this.modules[xlast * columns + ylast] == 0)
                    {
                        this.PlaceUtah(xlast, ylast, step++);
                    }

                    xlast -= 2;
                    ylast += 2;

                } while (xlast >= 0 && ylast < columns);

                xlast++;
                ylast += 3;

                do
                {
                    if (xlast >= 0 && ylast < columns && this.modules[xlast * columns + ylast] == 0)
                    {
                        this.PlaceUtah(xlast, ylast, step++);
                    }

                    xlast += 2;
                    ylast -= 2;

                } while (xlast < rows && ylast >= 0);

                xlast += 3;
                ylast++;
            } while (xlast < rows || ylast < columns);

            // If the bottom-right module is still empty, it and the module at row rows-2, column
            // columns-2 get 1, a value no codeword bit can have.
            if (this.modules[rows * columns - 1] == 0)
            {
                this.modules[rows * columns - 1] = 1;
                this.modules[rows * columns - columns - 2] = 1;
            }

            return this.modules;
        }
    }

    internal class DataMatrixNumericEncoder : DataMatrixEncoder
    {
        internal DataMatrixNumericEncoder()
        {
        }

        /// <summary>
        /// Packs digits in pairs as 130 plus the pair value. An odd count gets a leading '0', so
        /// "123" becomes "0123" and gives 131, 153. Any non-digit throws PdfBarcodeException, and
        /// the reported position counts within the padded array.
        /// </summary>
        internal override byte[] Encode(byte[] data)
        {
            if (data == null)
            {
                return null;
            }

            // Even-length input is read directly, without copying.
            byte[] dataMatrixData = data;

            if ((dataMatrixData.Length % 2) == 1)
            {
                dataMatrixData = new byte[data.Length + 1];
                dataMatrixData[0] = 48;
                Array.Copy(data, 0, dataMatrixData, 1, data.Length);
            }

            byte[] encode = new byte[dataMatrixData.Length / 2];

            for (int i = 0; i < encode.Length; i++)
            {
                if (dataMatrixData[2 * i] < 48 || dataMatrixData[2 * i] > 57)
                {
                    throw new PdfBarcodeException("Data can not be encoded using DataMatrix Numeric encoding because it contains an invalid character in position " + (2 * i));
                }
                if (dataMatrixData[(2 * i) + 1] < 48 || dataMatrixData[(2 * i) + 1] > 57)
                {
                    throw new PdfBarcodeException("Data can not be encoded using DataMatrix Numeric encoding because it contains an invalid character in position " + ((2 * i) + 1));
                }

                encode[i] = ((byte)((((dataMatrixData[2 * i] - 48) * 10) + (dataMatrixData[(2 * i) + 1] - 48)) + 130));
            }

            return encode;
        }
    }

    /// <summary>
    /// Holds one symbol's size and codeword counts; nothing is validated, and a region count of 0
    /// makes the derived properties divide by zero.
    /// </summary>
    internal class DataMatrixSymbolSize
    {
        int symbolRows;
        int symbolColumns;
        int horizontalRegions;
        int verticalRegions;
        int dataCodewords;
        int errorCodewords;
        int blockCount;
        int blockErrorCodewords;

        internal DataMatrixSymbolSize(int symbolRows, int symbolColumns, int horizontalRegions, int verticalRegions, int dataCodewords, int errorCodewords, int blockCount, int blockErrorCodewords)
        {
            this.symbolRows = symbolRows;
            this.symbolColumns = symbolColumns;
            this.horizontalRegions = horizontalRegions;
            this.verticalRegions = verticalRegions;
            this.dataCodewords = dataCodewords;
            this.errorCodewords = errorCodewords;
            this.blockCount = blockCount;
            this.blockErrorCodewords = blockErrorCodewords;
        }

        internal int SymbolRows
        {
            get { return this.symbolRows; }
        }

        internal int SymbolColumns
        {
            get { return this.symbolColumns; }
        }

        /// <summary>
        /// Each region loses two modules in each direction, so 32 rows with 2 vertical regions give
        /// (32 - 4) / 2 = 14 rows per region and 28 DataRows.
        /// </summary>
        internal int RegionRows
        {
            get { return (this.symbolRows - 2 * this.verticalRegions) / this.verticalRegions; }
        }

        internal int RegionColumns
        {
            // Same derivation across the width, using horizontalRegions.
            get { return (this.symbolColumns - 2 * this.horizontalRegions) / this.horizontalRegions; }
        }

        internal int HorizontalRegions
        {
            get { return this.horizontalRegions; }
        }

        internal int VerticalRegions
        {
            get { return this.verticalRegions; }
        }

        internal int DataRows
        {
            get { return this.RegionRows * this.verticalRegions; }
        }

        internal int DataColumns
        {
            get { return this.RegionColumns * this.horizontalRegions; }
        }

        internal int DataCodewords
        {
            get { return this.dataCodewords; }
        }

        internal int ErrorCodewords
        {
            get { return this.errorCodewords; }
        }

        internal int BlockCount
        {
            get { return this.blockCount; }
        }

        internal int BlockErrorCodewords
        {
            get { return this.blockErrorCodewords; }
        }
    }
}
