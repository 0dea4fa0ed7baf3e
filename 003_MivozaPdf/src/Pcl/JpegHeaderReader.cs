/*
 * Reads the markers of a JPEG stream to get the frame size, the component count, any Adobe APP14
 * marker and the EXIF orientation, then decodes the pixels with LibJpeg.NET. DeployGroup scans
 * from the stream's current position and always puts that position back, so the decoder can read
 * the same stream from the same start of image afterwards. ClonePciture stores the CMYK and
 * row-limit options that DeleteEmulator and Decode read, so it has to be called before them for
 * those options to apply. DeleteEmulator runs DeployGroup itself to learn the component count
 * before it picks the output colour space.
 */
using System;
using System.IO;

using BitMiracle.LibJpeg.Classic;

using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Exceptions;

namespace Mivoza.Pdf.Pcl
{
    /// <summary>
    /// JPEG header reader: frame size and component count (SOF marker), the Adobe APP14 marker
    /// (its CMYK data is stored inverted) and the EXIF orientation (APP1).
    /// </summary>
    internal class JpegHeaderReader
    {
        /// <summary>
        /// The caller's stream; DeployGroup restores its position, and Decode hands it to LibJpeg
        /// as it stands.
        /// </summary>
        private Stream stream;
        private int width;
        private int height;
        private int components;
        private bool adobe;
        /// <summary>
        /// Starts at 1 so a file without an EXIF orientation tag, or with a value outside 1 to 8,
        /// reports the upright orientation.
        /// </summary>
        private int orientation = 1;

        /// <summary>
        /// The decode options are set by ClonePciture; decodeHeight stays 0 until then, which
        /// Decode treats as every row of the frame.
        /// </summary>
        private bool decodeCmyk;
        private int decodeHeight;

        internal JpegHeaderReader(Stream stream)
        {
            this.stream = stream;
        }

        /// <summary>Number of colour components.</summary>
        internal int UpdateSymbol
        {
            get { return components; }
        }

        /// <summary>Image width in pixels.</summary>
        internal int DisposeBuilder
        {
            get { return width; }
        }

        /// <summary>Image height in pixels.</summary>
        internal int RebuildToolbar
        {
            get { return height; }
        }

        /// <summary>EXIF orientation, 1 to 8 (1 when the file has none).</summary>
        internal int ShowActivator
        {
            get { return orientation; }
        }

        /// <summary>True when the file has an Adobe APP14 marker.</summary>
        internal bool ToggleForm
        {
            get { return adobe; }
        }

        /// <summary>
        /// Reads the markers up to the start of scan; the stream position is kept.
        /// </summary>
        internal void DeployGroup()
        {
            // The position is restored in the finally block, so a failed or finished scan leaves
            // the stream where the decoder expects its start of image.
            long start = stream.Position;
            try
            {
                // The first two bytes must be the SOI marker FF D8; anything else is rejected
                // before any segment is read.
                if (stream.ReadByte() != 0xFF || stream.ReadByte() != 0xD8)
                {
                    throw new PdfUnsupportedDataException("The stream does not hold JPEG data.");
                }

                while (true)
                {
                    int b = stream.ReadByte();
                    // Skips any bytes up to the next 0xFF, so stray data between segments is
                    // passed over.
                    while (b != 0xFF && b != -1)
                    {
                        b = stream.ReadByte();
                    }
                    int marker = stream.ReadByte();
                    // Repeated 0xFF bytes are fill before a marker code; for example, FF FF FF C0
                    // is read as the marker C0.
                    while (marker == 0xFF)
                    {
                        marker = stream.ReadByte();
                    }
                    // Scanning stops at the end of the data, at EOI (D9), or at SOS (DA), because
                    // entropy-coded data follows SOS.
                    if (b == -1 || marker == -1 || marker == 0xD9 || marker == 0xDA)
                    {
                        break;
                    }
                    // TEM (01) and RST0 to RST7 (D0 to D7) stand alone and have no length field,
                    // so no segment is read for them.
                    if (marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7))
                    {
                        continue;
                    }

                    // The length field counts its own two bytes. At the end of the data ReadUInt16
                    // gives 0, so length becomes -2 and the loop ends.
                    int length = ReadUInt16() - 2;
                    if (length < 0)
                    {
                        break;
                    }
                    byte[] segment = new byte[length];
                    int read = 0;
                    // A short read stops the loop and leaves the rest of the segment as zeros.
                    while (read < length)
                    {
                        int n = stream.Read(segment, read, length - read);
                        if (n <= 0)
                        {
                            break;
                        }
                        read += n;
                    }

                    // SOF markers are C0 to CF except DHT (C4), JPG (C8) and DAC (CC). The segment
                    // starts with precision, then a 2-byte height, a 2-byte width and the
                    // component count; for example, 08 01 E0 02 80 03 gives 480 by 640 with 3
                    // components.
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        if (length >= 6)
                        {
                            height = (segment[1] << 8) | segment[2];
                            width = (segment[3] << 8) | segment[4];
                            components = segment[5];
                        }
                    }
                    else if (marker == 0xEE)
                    {
                        // Only an APP14 segment that begins with the ASCII bytes "Adobe" sets the
                        // flag.
                        if (length >= 5 && segment[0] == 'A' && segment[1] == 'd' && segment[2] == 'o' && segment[3] == 'b' && segment[4] == 'e')
                        {
                            adobe = true;
                        }
                    }
                    else if (marker == 0xE1)
                    {
                        ReadExif(segment);
                    }
                }
            }
            finally
            {
                stream.Position = start;
            }
        }

        private int ReadUInt16()
        {
            int hi = stream.ReadByte();
            int lo = stream.ReadByte();
            // Big-endian; either byte missing gives 0.
            return hi < 0 || lo < 0 ? 0 : (hi << 8) | lo;
        }

        private void ReadExif(byte[] data)
        {
            // The APP1 data must begin with "Exif" and two more bytes, with the TIFF header at
            // offset 6. The 14-byte minimum covers those 6 bytes plus the 8-byte TIFF header.
            if (data.Length < 14 || data[0] != 'E' || data[1] != 'x' || data[2] != 'i' || data[3] != 'f')
            {
                return;
            }

            const int tiff = 6;
            // "II" marks little-endian TIFF data; any other byte is read as big-endian.
            bool little = data[tiff] == 'I';
            // The first IFD offset counts from the TIFF header, not from the start of the segment.
            int ifd = (int)Read(data, tiff + 4, 4, little);
            int pos = tiff + ifd;
            if (pos + 2 > data.Length)
            {
                return;
            }
            int count = (int)Read(data, pos, 2, little);
            pos += 2;
            // Each IFD entry is 12 bytes; the loop stops at the entry count or at the first entry
            // that would run past the segment.
            for (int i = 0; i < count && pos + 12 <= data.Length; i++, pos += 12)
            {
                // Tag 0x0112 is the orientation; its SHORT value sits in the first two bytes of
                // the entry's value field, at entry offset 8.
                if (Read(data, pos, 2, little) == 0x0112)
                {
                    int value = (int)Read(data, pos + 8, 2, little);
                    if (value >= 1 && value <= 8)
                    {
                        orientation = value;
                    }
                    return;
                }
            }
        }

        private static long Read(byte[] data, int pos, int size, bool little)
        {
            long value = 0;
            for (int i = 0; i < size; i++)
            {
                // For little-endian data, bytes 12 01 with size 2 give 0x0112; for big-endian
                // data, bytes 01 12 give the same value.
                value |= (long)data[pos + i] << (8 * (little ? i : size - 1 - i));
            }
            return value;
        }

        /// <summary>
        /// Sets the options of a decode: CMYK output and the expected height (-1 for the frame's).
        /// </summary>
        internal void ClonePciture(bool cmyk, int height)
        {
            this.decodeCmyk = cmyk;
            this.decodeHeight = height;
        }

        /// <summary>
        /// Decodes the JPEG data into pixels (BitMiracle.LibJpeg.NET): one byte a component, gray,
        /// RGB or CMYK as the frame has 1, 3 or 4 components (4 also when CMYK output was asked
        /// for); invert gives 255 minus each value.
        /// </summary>
        internal void DeleteEmulator(PdfStream output, bool invert)
        {
            // Fills the component count from the header; the stream position comes back unchanged,
            // so Decode starts at SOI.
            DeployGroup();
            // With 1 component the output is gray; with 4 it is CMYK. Any other count than 1 or 3
            // gives CMYK when ClonePciture asked for it, and RGB in every other case.
            J_COLOR_SPACE colorSpace = components == 1 ? J_COLOR_SPACE.JCS_GRAYSCALE
                : components == 4 || (decodeCmyk && components != 3) ? J_COLOR_SPACE.JCS_CMYK : J_COLOR_SPACE.JCS_RGB;
            Decode(output, colorSpace, invert, false);
        }

        /// <summary>
        /// Decodes the JPEG data into the output: the samples of the colour space, or with argb
        /// four bytes a pixel, alpha (255), red, green, blue.
        /// </summary>
        internal void Decode(Stream output, J_COLOR_SPACE colorSpace, bool invert, bool argb)
        {
            jpeg_decompress_struct decompressor = new jpeg_decompress_struct();
            decompressor.jpeg_stdio_src(stream);
            decompressor.jpeg_read_header(true);
            decompressor.Out_color_space = colorSpace;
            decompressor.jpeg_start_decompress();

            int count = decompressor.Output_components;
            int stride = decompressor.Output_width * count;
            byte[][] row = jpeg_common_struct.AllocJpegSamples(stride, 1);
            byte[] pixels = new byte[decompressor.Output_width * 4];
            // A positive decodeHeight caps the rows: 100 against a 480-row frame decodes 100 rows.
            // Zero or -1 decodes the whole frame.
            int rows = decodeHeight > 0 ? Math.Min(decodeHeight, decompressor.Output_height) : decompressor.Output_height;
            while (decompressor.Output_scanline < rows)
            {
                decompressor.jpeg_read_scanlines(row, 1);
                byte[] line = row[0];
                // Inversion is done before the ARGB packing, so ARGB output carries inverted
                // colours while alpha stays 255.
                if (invert)
                {
                    for (int i = 0; i < stride; i++)
                    {
                        line[i] = (byte)(255 - line[i]);
                    }
                }

                if (!argb)
                {
                    output.Write(line, 0, stride);
                    continue;
                }

                for (int x = 0; x < decompressor.Output_width; x++)
                {
                    pixels[4 * x] = 255;
                    // One-component data repeats its single sample for red, green and blue;
                    // otherwise the first three samples of each pixel are used.
                    pixels[4 * x + 1] = line[x * count];
                    pixels[4 * x + 2] = line[x * count + (count > 1 ? 1 : 0)];
                    pixels[4 * x + 3] = line[x * count + (count > 1 ? 2 : 0)];
                }
                output.Write(pixels, 0, pixels.Length);
            }

            // jpeg_finish_decompress runs only when every row has been read; a capped decode
            // leaves the decompressor unfinished.
            if (decompressor.Output_scanline == decompressor.Output_height)
            {
                decompressor.jpeg_finish_decompress();
            }
        }
    }
}
