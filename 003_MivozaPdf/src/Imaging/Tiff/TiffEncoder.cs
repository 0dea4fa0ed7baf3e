/*
 * Writes an image as a single-strip TIFF: an optional file header, one directory of 12-byte tag
 * entries, the X and Y resolution rationals, an optional color map, and then the pixel data copied
 * from the input stream. EncodeFrame computes every offset ahead of time from the entry count and
 * the palette size. When the data is compressed, it patches the strip byte count and the
 * next-directory link after the copy. Several frames chain when the caller passes the first flag
 * only on the first call and the last flag only on the final call.
 */
using System.ComponentModel;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Pcl;
namespace Mivoza.Pdf.Imaging.Tiff
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class TiffEncoder : ImageEncoder
	{
		private const short ByteOrderLittleEndian = 18761;

		private const short TiffMagic = 42;

		private const int FrameTypeLast = 1;

		private const int FrameTypeFirst = 2;

		private const short TagImageWidth = 256;

		private const short TagImageLength = 257;

		private const short TagBitsPerSample = 258;

		private const short TagCompression = 259;

		private const short TagPhotometricInterpretation = 262;

		private const short TagFillOrder = 266;

		private const short TagStripOffsets = 273;

		private const short TagSamplesPerPixel = 277;

		private const short TagRowsPerStrip = 278;

		private const short TagStripByteCounts = 279;

		private const short TagXResolution = 282;

		private const short TagYResolution = 283;

		private const short TagT4Options = 292;

		private const short TagT6Options = 293;

		private const short TagResolutionUnit = 296;

		private const short TagColorMap = 320;

		private const short TagExtraSamples = 338;

		private const short TypeShort = 3;

		private const short TypeLong = 4;

		private const short TypeRational = 5;

		private const int CompressionNone = 1;

		private const int CompressionCcittGroup4 = 4;

		private const int CompressionDeflate = 32946;

		private const int ResolutionUnitInch = 2;

		private const short PhotometricMinIsWhite = 0;

		private const short PhotometricMinIsBlack = 1;

		private const short PhotometricRgb = 2;

		private const short PhotometricPalette = 3;

		private const short PhotometricSeparated = 5;

		/// <summary>
		/// Written as the numerator of the XResolution rational, with a denominator of 1, in the
		/// block that follows the directory.
		/// </summary>
		private int dpiX;

		private int dpiY;

		/// <summary>
		/// Read as RGB triplets. Each byte becomes one 16-bit ColorMap value, so the map takes
		/// palette.Length * 2 bytes.
		/// </summary>
		private byte[] palette;

		/// <summary>
		/// Adds an ExtraSamples entry to the directory and, for RGB only, a fourth sample per
		/// pixel.
		/// </summary>
		private bool includeAlphaChannel;

		/// <summary>
		/// Decides the compression tag and the samples per pixel; values other than 0, 1, 2, 3 and
		/// 5 fall through to one sample.
		/// </summary>
		private short photometricInterpretation;

		[EditorBrowsable(EditorBrowsableState.Never)]
		public TiffEncoder(int width, int height, PdfStream input) : base(width, height, input)
		{
			dpiX = 96;
			dpiY = 96;
			photometricInterpretation = PhotometricMinIsWhite;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public int DpiX
		{
			get
			{
				return dpiX;
			}
			set
			{
				dpiX = value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public int DpiY
		{
			get
			{
				return dpiY;
			}
			set
			{
				dpiY = value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public byte[] Palette
		{
			get
			{
				return palette;
			}
			set
			{
				palette = value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public bool IncludeAlphaChannel
		{
			get
			{
				return includeAlphaChannel;
			}
			set
			{
				includeAlphaChannel = value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public short PhotometricInterpretation
		{
			get
			{
				return photometricInterpretation;
			}
			set
			{
				photometricInterpretation = value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void Encode(Stream outputStream)
		{
			// A lone image is both the first and the last frame, so it gets the header and a zero
			// next-directory link.
			EncodeFrame(outputStream, FrameTypeLast | FrameTypeFirst, true);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void EncodeFrame(Stream outputStream, int frameType, bool compressData)
		{
			BinaryWriter binaryWriter = new BinaryWriter(outputStream);
			// The header ends with offset 8, so the first directory comes right after it. Later
			// frames skip the header and begin wherever the stream stands.
			if ((frameType & FrameTypeFirst) == FrameTypeFirst)
			{
				binaryWriter.Write(ByteOrderLittleEndian);
				binaryWriter.Write(TiffMagic);
				binaryWriter.Write(8);
			}
			long ifdStart = outputStream.Position;
			// Fifteen entries are always written, plus ColorMap when a palette is set and
			// ExtraSamples when alpha is on.
			short entryCount = (short)((palette != null) ? 16 : 15);
			if (includeAlphaChannel)
			{
				entryCount++;
			}
			binaryWriter.Write(entryCount);
			WriteTag(binaryWriter, TagImageWidth, TypeLong, width);
			WriteTag(binaryWriter, TagImageLength, TypeLong, height);
			WriteTag(binaryWriter, TagBitsPerSample, TypeShort, bitsPerComponent);
			if (photometricInterpretation == PhotometricMinIsWhite || photometricInterpretation == PhotometricMinIsBlack)
			{
				// One-bit gray images are tagged as Group 4 whatever compressData says.
				if (bitsPerComponent == 1)
				{
					WriteTag(binaryWriter, TagCompression, TypeShort, CompressionCcittGroup4);
				}
				else
				{
					WriteTag(binaryWriter, TagCompression, TypeShort, compressData ? CompressionDeflate : CompressionNone);
				}
			}
			else
			{
				WriteTag(binaryWriter, TagCompression, TypeShort, compressData ? CompressionDeflate : CompressionNone);
			}
			WriteTag(binaryWriter, TagPhotometricInterpretation, TypeShort, photometricInterpretation);
			WriteTag(binaryWriter, TagFillOrder, TypeShort, 1);
			int paletteSize = (palette != null) ? (palette.Length * 2) : 0;
			// Worked example: a first frame with 15 entries and no palette gives 8 + 2 + 180 + 4 +
			// 8 + 8 = 210. The rationals then sit at 194 and 202, and the data starts at 210. With
			// a palette, the color map takes offset 210 and the data moves past it.
			long dataOffset = ifdStart + 2L + (long)entryCount * 12L + 4L + 8L + 8L + paletteSize;
			WriteTag(binaryWriter, TagStripOffsets, TypeLong, (int)dataOffset);
			int samplesPerPixel = 1;
			if (photometricInterpretation == PhotometricMinIsWhite || photometricInterpretation == PhotometricMinIsBlack || photometricInterpretation == PhotometricPalette)
			{
				samplesPerPixel = 1;
			}
			else if (photometricInterpretation == PhotometricRgb)
			{
				samplesPerPixel = 3;
				if (includeAlphaChannel)
				{
					samplesPerPixel++;
				}
			}
			else if (photometricInterpretation == PhotometricSeparated)
			{
				samplesPerPixel = 4;
			}
			WriteTag(binaryWriter, TagSamplesPerPixel, TypeShort, samplesPerPixel);
			if (includeAlphaChannel)
			{
				WriteTag(binaryWriter, TagExtraSamples, TypeShort, 1);
			}
			WriteTag(binaryWriter, TagRowsPerStrip, TypeLong, height);
			// Flushing first makes the base stream position exact, so the StripByteCounts entry
			// can be rewritten in place later.
			binaryWriter.Flush();
			long byteCountsPosition = binaryWriter.BaseStream.Position;
			// input.Length is provisional. The compressed path overwrites this entry with the
			// number of bytes actually copied.
			WriteTag(binaryWriter, TagStripByteCounts, TypeLong, (int)input.Length);
			WriteTag(binaryWriter, TagXResolution, TypeRational, (int)dataOffset - paletteSize - 16);
			WriteTag(binaryWriter, TagYResolution, TypeRational, (int)dataOffset - paletteSize - 8);
			WriteTag(binaryWriter, TagT4Options, TypeLong, 0);
			WriteTag(binaryWriter, TagT6Options, TypeLong, 0);
			WriteTag(binaryWriter, TagResolutionUnit, TypeShort, ResolutionUnitInch);
			if (palette != null)
			{
				WriteTag(binaryWriter, TagColorMap, TypeShort, (int)dataOffset - paletteSize, palette.Length);
			}
			binaryWriter.Flush();
			long nextIfdPosition = 0L;
			if ((frameType & FrameTypeLast) == FrameTypeLast)
			{
				// Zero ends the directory chain. Otherwise the link points just past this frame's
				// data, where the next call writes its directory.
				binaryWriter.Write(0);
			}
			else
			{
				nextIfdPosition = binaryWriter.BaseStream.Position;
				binaryWriter.Write((int)dataOffset + (int)input.Length);
			}
			// Each resolution is stored as dpi over 1, filling the two 8-byte slots that the
			// rational entries point to.
			binaryWriter.Write(dpiX);
			binaryWriter.Write(1);
			binaryWriter.Write(dpiY);
			binaryWriter.Write(1);
			binaryWriter.Flush();
			if (palette != null)
			{
				byte[] colorMap = new byte[paletteSize];
				int colorCount = palette.Length / 3;
				for (int i = 0; i < colorCount; i++)
				{
					// Each color byte is written twice, so 0xFF becomes 0xFFFF. All reds come
					// first, then all greens, then all blues, as ColorMap requires.
					colorMap[2 * i] = palette[3 * i];
					colorMap[2 * i + 1] = palette[3 * i];
					colorMap[2 * (i + colorCount)] = palette[3 * i + 1];
					colorMap[2 * (i + colorCount) + 1] = palette[3 * i + 1];
					colorMap[2 * (i + 2 * colorCount)] = palette[3 * i + 2];
					colorMap[2 * (i + 2 * colorCount) + 1] = palette[3 * i + 2];
				}
				outputStream.Write(colorMap, 0, paletteSize);
			}
			if (compressData)
			{
				long dataEnd = outputStream.Position;
				// The length returned here is taken as the real strip size and is used to patch
				// the two values written earlier.
				long copiedLength = SymbolInvoker.CopyMenuItem(input, outputStream);
				binaryWriter.Flush();
				dataEnd += copiedLength;
				binaryWriter.Seek((int)byteCountsPosition, SeekOrigin.Begin);
				WriteTag(binaryWriter, TagStripByteCounts, TypeLong, (int)copiedLength);
				if (nextIfdPosition > 0)
				{
					binaryWriter.Seek((int)nextIfdPosition, SeekOrigin.Begin);
					binaryWriter.Write((int)dataOffset + (int)copiedLength);
				}
				// Returning to the end of the data leaves the stream where the next frame's
				// directory must start.
				outputStream.Seek(dataEnd, SeekOrigin.Begin);
			}
			else
			{
				input.WriteTo(outputStream);
			}
		}

		/// <summary>
		/// For SHORT values a count of 1 still writes four bytes. The little-endian writer puts the
		/// value in the low two bytes of the entry's value field.
		/// </summary>
		private void WriteTag(BinaryWriter writer, short tag, short type, int value)
		{
			WriteTag(writer, tag, type, value, 1);
		}

		/// <summary>
		/// Each entry is 12 bytes: tag, type, count and the value or offset, matching the 12 used
		/// in the offset arithmetic.
		/// </summary>
		private void WriteTag(BinaryWriter writer, short tag, short type, int value, int count)
		{
			writer.Write(tag);
			writer.Write(type);
			writer.Write(count);
			writer.Write(value);
		}
	}
}
