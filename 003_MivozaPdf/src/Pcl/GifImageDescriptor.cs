/*
 * Holds one GIF image and turns it into a PDF image stream. ReadDescriptor parses the position,
 * size, flags, an optional local color table and the LZW raster sub-blocks, and it must succeed
 * before BuildImage is called. BuildImage LZW-decodes the data to one index byte per pixel and
 * de-interlaces it if flagged. It then emits a Flate-compressed image with an Indexed DeviceRGB
 * color space and, when there is a transparent index, a color key Mask.
 */
using System;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Pcl
{
	/// <summary>
	/// Contains image descriptor information.
	/// </summary>
	class GifImageDescriptor
	{
		int left;
		int top;
		int width;
		int height;
		int colorResolution;

		int transparentColorIndex;
		byte[] colorTable;
		bool interlaceFlag;

		int lzwMinCodeSize;
		PdfBlockStream rasterDataReader;

		internal GifImageDescriptor(int colorResolution, int transparentColorIndex, byte[] colorTable)
		{
			this.colorResolution = colorResolution;
			this.transparentColorIndex = transparentColorIndex;
			// This may be the shared global table. A local table assigns a new array to this field
			// instead of writing into the shared one.
			this.colorTable = colorTable;

			this.rasterDataReader = new PdfBlockStream();
		}

		internal int ImageHeight
		{
			get { return height; }
		}

		internal int ImageWidth
		{
			get { return width; }
		}

		internal bool ReadDescriptor(Stream input)
		{
			QueueManager reader = new QueueManager(input);
			left = reader.DetachAspect();
			top = reader.DetachAspect();
			width = reader.DetachAspect();
			height = reader.DetachAspect();
			byte packedFields = (byte)reader.DisconnectServer();
			
			bool hasLocalColorTable = (packedFields & 0x80) == 0x80;
			// The size rule matches the global table: 2^(n+1) entries, so 0x02 gives 8 entries and
			// 24 bytes.
			int colorTableSize = 1 << ((packedFields & 0x07) + 1);

			if (hasLocalColorTable)
				this.colorTable = new byte[3 * colorTableSize];
			interlaceFlag = (packedFields & 0x40) == 0x40;

			int read;
			if (hasLocalColorTable)
			{
				read = input.Read(colorTable, 0, colorTable.Length);
				if (read != colorTable.Length)
					return false;
			}

			this.lzwMinCodeSize = input.ReadByte();
			if (lzwMinCodeSize == -1)
				return false;

			// Raster data arrives as length-prefixed sub-blocks of up to 255 bytes, ending with a
			// zero byte. They are joined into rasterDataReader, and a short read fails the whole
			// descriptor.
			int blockSize = 0;
			int data = input.ReadByte();
			byte[] aByte = new byte[255];
			while (data > 0)
			{
				blockSize = input.Read(aByte, 0, data);
				if (blockSize == data)
				{
					rasterDataReader.Write(aByte, 0, data);
				}
				else
				{
					return false;
				}

				data = input.ReadByte();
			}

			rasterDataReader.Position = 0;

			return true;
		}

		internal PdfCosStream BuildImage(bool hasBackgroundColor)
		{
			PdfCosStream imageWithTransparency = new PdfCosStream();

			imageWithTransparency[PdfNames.Filter] = PdfNames.FlateDecode;
			imageWithTransparency[PdfNames.Subtype] = PdfNames.Image;
			imageWithTransparency[PdfNames.Width] = new PdfCosNumber(this.ImageWidth);
			imageWithTransparency[PdfNames.Height] = new PdfCosNumber(this.ImageHeight);

			imageWithTransparency[PdfNames.BitsPerComponent] = new PdfCosNumber(8);

			imageWithTransparency.InternalStream = SymbolInvoker.CopyMenuItem(this.LzwDecode());

			if (this.transparentColorIndex != -1)
			{
				PdfCosArray colorKeyMask = new PdfCosArray();

				colorKeyMask.Add(new PdfCosNumber(this.transparentColorIndex));
				colorKeyMask.Add(new PdfCosNumber(this.transparentColorIndex));

				imageWithTransparency[PdfNames.Mask] = colorKeyMask;
			}

			PdfCosStream palette = new PdfCosStream();

			palette[PdfNames.Filter] = PdfNames.FlateDecode;

			palette.InternalStream = SymbolInvoker.CopyMenuItem(new MemoryStream(this.colorTable));

			PdfCosArray indexedColorSpace = new PdfCosArray();

			indexedColorSpace.Add(PdfNames.Indexed);
			indexedColorSpace.Add(PdfNames.DeviceRGB);
			indexedColorSpace.Add(new PdfCosNumber((this.colorTable.Length / 3) - 1));

			indexedColorSpace.Add(palette);

			imageWithTransparency[PdfNames.ColorSpace] = indexedColorSpace;

			return imageWithTransparency;
		}

		private PdfStream LzwDecode()
		{
			PdfMemoryStream debugStream = new PdfMemoryStream(this.width * this.height);
			int pixelCount = this.width * this.height;
			int lzwCodeSize = this.lzwMinCodeSize + 1;

			// The clear code is 2^min, the end code follows it, and the first free slot comes
			// next. For example, min 2 gives clear 4, end 5, first free 6 and a 3-bit starting
			// width.
			int blockSize = (1 << this.lzwMinCodeSize);
			int endOfInfo = blockSize + 1;
			int reserved = endOfInfo + 1;
			int lastCode = -1;
			int oldCode = -1;

			int newCodeMask = (1 << lzwCodeSize) - 1;
			int byteAt = 0;
			int bits = 0;
			int stackLength = 0;
			int pixelIndex = 0;
			int firstCodePixel = 0;
			
			int[] prefixTable = new int[1 << 0xC];
			int[] suffixTable = new int[1 << 0xC];
			int[] stack = new int[1 << 0xC | 0x1];
			
			for (int i = 0; i < blockSize; i++)
			{
				prefixTable[i] = 0;
				suffixTable[i] = (byte)i;
			}

			while (pixelIndex < pixelCount)
			{
				if (stackLength == 0)
				{
					// Codes are packed least significant bit first, so each new byte is shifted
					// above the bits already held.
					if (bits < lzwCodeSize)
					{
						byteAt += (this.rasterDataReader.ReadByte() << bits);
						bits += 8;
						continue;
					}

					int newCode = byteAt & newCodeMask;
					byteAt >>= lzwCodeSize;
					bits -= lzwCodeSize;

					// The end code, or a code past the next free slot, stops decoding early and
					// leaves fewer than width*height bytes written.
					if ((newCode > reserved) || (newCode == endOfInfo))
						break;

					if (newCode == blockSize)
					{
						lzwCodeSize = this.lzwMinCodeSize + 1;
						newCodeMask = (1 << lzwCodeSize) - 1;
						reserved = blockSize + 2;
						oldCode = -1;

						continue;
					}

					if (oldCode == -1)
					{
						stack[stackLength++] = suffixTable[newCode];
						oldCode = newCode;
						firstCodePixel = newCode;
						continue;
					}

					lastCode = newCode;

					// A code equal to the next free slot is not in the table yet. Its string is
					// the previous string plus that string's first pixel.
					if (newCode == reserved)
					{
						stack[stackLength++] = (byte)firstCodePixel;
						newCode = oldCode;
					}

					// Walking the prefix chain pushes pixels in reverse order. Popping one pixel
					// per outer iteration restores the correct order.
					while (newCode > blockSize)
					{
						stack[stackLength++] = suffixTable[newCode];
						newCode = prefixTable[newCode];
					}

					firstCodePixel = suffixTable[newCode];

					// At 4096 entries the table stops growing, and codes stay 12 bits wide until
					// the next clear code.
					if (reserved >= (1 << 0xC))
					{
						stack[stackLength++] = suffixTable[newCode];
						oldCode = lastCode;
						continue;
					}

					stack[stackLength++] = suffixTable[newCode];
					prefixTable[reserved] = oldCode;
					suffixTable[reserved] = (byte)firstCodePixel;
					reserved++;

					// The code width grows once the next free code reaches a power of two. For
					// example, it goes from 3 to 4 bits when that code reaches 8.
					if (((reserved & newCodeMask) == 0) && (reserved < (1 << 0xC)))
					{
						lzwCodeSize++;
						newCodeMask = (1 << lzwCodeSize) - 1;
					} 

					oldCode = lastCode;
				}

				stackLength--;
				debugStream.WriteByte((byte)(stack[stackLength]));
				pixelIndex++;
			}

			if (this.interlaceFlag)
			{
				var targetStream = debugStream.Buffer;
				var tempStream = new byte[height * width];

				int[] deltaPass = { 0, 8, 4, 8, 2, 4, 1, 2 };

				int currentRowCount = 0;
				int targetRowCount = 0;

				for (int pass = 0; pass < 4; pass++)
				{
					// Each pair in deltaPass is a start row and a step. The row count is
					// ceil((height - start) / step), so height 10 gives 2, 1, 2 and 5 rows.
					currentRowCount = ((this.height - deltaPass[(2 * pass)]) + deltaPass[(2 * pass) + 1] - 1) / deltaPass[(2 * pass) + 1];
					for (int current = 0; current < currentRowCount; current++)
					{
						Buffer.BlockCopy(targetStream, targetRowCount * this.width, tempStream, (deltaPass[(2 * pass)] + deltaPass[(2 * pass) + 1] * current) * this.width, this.width);
						targetRowCount++;
					}
				}

				Buffer.BlockCopy(tempStream, 0, targetStream, 0, pixelCount);
			}

			debugStream.Position = 0;
			return debugStream;
		}
	}
}
