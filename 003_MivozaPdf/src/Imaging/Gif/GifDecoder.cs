/*
 * Parses a GIF stream into a list of per-image descriptors. Decode has to read the signature, the
 * logical screen descriptor and the optional global color table in that order, because each
 * follows the previous one directly, before it loops over block introducers. Each image separator
 * yields a GifImageDescriptor seeded with the global table, the color resolution and any pending
 * transparent index. Graphic control extensions set that index, other known extensions are
 * skipped, and a trailer or end of stream stops the loop.
 */
using System.Collections.Generic;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Imaging.Png;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Imaging.Gif
{
	public class GifDecoder
	{

		byte[] globalColorTable;
		QueueManager m_Reader;

		int logicalScreenWidth;
		int logicalScreenHeight;

		byte colorResolution;
		byte[] buffer;

		private List<GifImageDescriptor> m_Descriptors;

		public GifDecoder()
		{
			this.buffer = new byte[1024];
			m_Descriptors = new List<GifImageDescriptor>();
		}

		internal List<GifImageDescriptor> Descriptors
		{
			get { return m_Descriptors; }
		}

        /// <summary>
        /// Decodes the GIF stream into image descriptors.
        /// </summary>
        public void Decode(Stream input)
		{
			m_Reader = new QueueManager(input);

			ReadSignature(input);
			ReadLogicalScreenDescriptor(m_Reader);

			int read;
			if (this.globalColorTable != null)
			{
				read = input.Read(this.globalColorTable, 0, this.globalColorTable.Length);
				if (read != this.globalColorTable.Length)
					throw new GifDecodeException("Invalid Global Color Table.");
			}

			// A value of -1 means no transparency. It is reset after each image, so a graphic
			// control extension affects only the image that follows it.
			int transparentColorIndex = -1;
			bool flag = true;
			while (flag)
			{
				int num = input.ReadByte();
				switch (num)
				{
					case 0x2C: // image separator
						GifImageDescriptor imageDescriptor = new GifImageDescriptor(this.colorResolution, transparentColorIndex, this.globalColorTable);
						bool descriptor = imageDescriptor.ReadDescriptor(input);
						if (descriptor)
						{
							this.m_Descriptors.Add(imageDescriptor);
						}
						else
						{
							// A descriptor that cannot be read fully stops decoding, and images
							// already added stay in the list.
							flag = false;
						}
						transparentColorIndex = -1;
						break;
					case 0x21: // extension introducer
						num = input.ReadByte();
						switch (num)
						{
							case 0xFE: // comment extension
								SkipSubBlocks(input);
								break;
							case 0xFF: // application extension
								SkipSubBlocks(input);
								break;
							case 0xF9: // graphic control extension
								input.ReadByte(); // block size
								byte packedFields = (byte)input.ReadByte();
								input.ReadByte(); // delay time low
								input.ReadByte(); // delay time high
								transparentColorIndex = input.ReadByte();

								// The index byte is always consumed but is discarded unless the
								// low bit of the packed fields is set.
								bool transparentColorFlag = (packedFields & 0x1) == 0x1;
								if (!transparentColorFlag)
									transparentColorIndex = -1;

								input.ReadByte(); // terminator
								break;
							case 0x01: // plain text extension
								transparentColorIndex = -1;
								SkipSubBlocks(input);
								break;
						}
						break;
					case 0x3B: // trailer
						flag = false;
						break;
					case -1: // end of stream
						flag = false;
						break;
					default:
						break;
				}
			}
		}

		/// <summary>
		/// Reads and validates the header signature.
		/// </summary>
		private void ReadSignature(Stream input)
		{
			input.Read(this.buffer, 0, 6);
			bool flag = this.buffer[0] == 71 && this.buffer[1] == 73 && this.buffer[2] == 70 && this.buffer[3] == 56 && (this.buffer[4] == 55 || (this.buffer[4] == 57 && this.buffer[5] == 97));
			if (!flag)
			{
				throw new GifDecodeException("Invalid GIF signature.");
			}
		}

		private static void SkipSubBlocks(Stream input)
		{
			int size;
			// Each sub-block is a length byte followed by that many bytes. A zero length ends the
			// chain, and -1 from ReadByte also fails the > 0 test.
			while ((size = input.ReadByte()) > 0)
			{
				for (int i = 0; i < size; i++)
				{
					if (input.ReadByte() < 0)
						return;
				}
			}
		}

		private void ReadLogicalScreenDescriptor(QueueManager reader)
		{
			this.logicalScreenWidth = reader.DetachAspect();
			this.logicalScreenHeight = reader.DetachAspect();

			byte packedFields = (byte)reader.DisconnectServer();
			bool globalColorTableFlag = (packedFields & 0x80) == 0x80;
			// The low three bits give 2^(n+1) entries of three bytes each, so 0x07 gives 256
			// entries (768 bytes) and 0x00 gives 2 entries (6 bytes).
			int globalColorTableSize = 1 << ((packedFields & 0x07) + 1);
			if (globalColorTableFlag)
				this.globalColorTable = new byte[3 * globalColorTableSize];
			// This takes bits 4 to 6 and adds one, so the value ranges from 1 to 8.
			this.colorResolution = (byte)(((packedFields >> 4) & 0x07) + 1);

			reader.DisconnectServer(); // background color index

			reader.DisconnectServer(); // pixel aspect ratio
		}
	}
}
