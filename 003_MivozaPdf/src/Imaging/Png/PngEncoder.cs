using System.ComponentModel;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Imaging.Png
{
	/// <summary>
	/// Writes a single-IDAT PNG from raw PdfStream samples: signature, IHDR, optional PLTE, IDAT,
	/// then IEND, in that order.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public class PngEncoder : ImageEncoder
	{
		/// <summary>
		/// Header signature of PNG files.
		/// </summary>
		static byte[] header = { 137, 80, 78, 71, 13, 10, 26, 10 };

		/// <summary>
		/// User supplied palette color table.
		/// </summary>
		byte[] colorTable;

		/// <summary>
		/// Image color space type.
		/// </summary>
		PdfColorSpaceType colorSpaceType;

		/// <summary>
		/// Initializes new instance.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public PngEncoder(int width, int height, PdfStream input)
			: base(width, height, input)
		{
			// Bit depth starts at 8. BuildHeader and WriteImageData both read it from this base
			// field.
			this.bitsPerComponent = 8;
		}

		/// <summary>
		/// Gets or sets color table.
		/// </summary>
		internal byte[] ColorTable
		{
			get { return this.colorTable; }
			set { this.colorTable = value; }
		}

		/// <summary>
		/// Gets or sets color space type.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public PdfColorSpaceType ColorSpaceType
		{
			get { return this.colorSpaceType; }
			set { this.colorSpaceType = value; }
		}


		/// <summary>
		/// Encodes the image as PNG to the specified stream.
		/// </summary>
		/// <param name="outputStream">Output stream destination.</param>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override void Encode(Stream outputStream)
		{
			// 0x89 =  .PNG
			// 0x0D 0x0A = Carriage return, Line Feed (aka CR/LF or the Windows style), 	
			// 0x1A = Ctrl-Z, the DOS End Of File 
			// 0x0A = Line Feed.
			outputStream.Write(header, 0, header.Length);

			// IHDR chunk must be first
			var colors = 1;
			// BuildHeader also reports samples per pixel, which sets the row length used by
			// WriteImageData.
			byte[] ihdrData = this.BuildHeader(out colors);
			this.WriteChunk(outputStream, "IHDR", ihdrData);

			// PLTE chunk
			if (this.colorTable != null)
				this.WriteChunk(outputStream, "PLTE", this.colorTable);

			// IDAT chunk
			this.WriteImageData(outputStream, colors);

			// IEND chunk
			this.WriteChunk(outputStream, "IEND", null);	
		}

		/// <summary>
		/// Chunk layout is a 4-byte big-endian length, a 4-byte type, the data, then a CRC over
		/// type and data only, with the length excluded. A null value gives a zero-length chunk
		/// such as IEND.
		/// </summary>
		private void WriteChunk(Stream outputStream, string type, byte[] value)
		{
			int length = value != null ? value.Length : 0;

			// length
			outputStream.WriteByte((byte)((length >> 24) & 0xFF));
			outputStream.WriteByte((byte)((length >> 16) & 0xFF));
			outputStream.WriteByte((byte)((length >> 8) & 0xFF));
			outputStream.WriteByte((byte)((length) & 0xFF));

			// type
			byte[] typeBytes = Mivoza.Pdf.Pcl.ReferenceService.BatchBuildView.QuoteIcon(type);

			outputStream.Write(typeBytes, 0, typeBytes.Length);

			// data
			if (value != null)
				outputStream.Write(value, 0, value.Length);

			// crc
			SymbolOptions crc32 = new SymbolOptions();

			crc32.OpenStream(typeBytes, 0, typeBytes.Length);
			if (value != null)
				crc32.OpenStream(value, 0, value.Length);

			// The CRC is written most significant byte first, like the length.
			int crc = crc32.CopyMenuItem;

			outputStream.WriteByte((byte)((crc >> 24) & 0xFF));
			outputStream.WriteByte((byte)((crc >> 16) & 0xFF));
			outputStream.WriteByte((byte)((crc >> 8) & 0xFF));
			outputStream.WriteByte((byte)((crc) & 0xFF));
		}

		/// <summary>
		/// All rows are buffered because the IDAT length must be written before the data and is
		/// only known after the stream is built.
		/// </summary>
		private void WriteImageData(Stream outputStream, int colors)
		{
			// the image data
			byte[] buffer = new byte[1024 * 64];

			// IDAT chunk contains the image data
			PdfBlockStream memory = new PdfBlockStream();

			// get row length (number of bytes)
			int rowLength = (this.width * colors * this.bitsPerComponent + 7) / 8;	

			// for each image scanline
			byte[] row = new byte[rowLength];

			// Each row is rowLength bytes, rounded up to whole bytes. Width 10 RGB at 8 bits gives
			// 30; width 10 gray at 1 bit gives 2. With one filter byte per row, memory holds
			// height * (rowLength + 1) bytes at this point.
			for (int line = 0; line < this.height; line++)
			{
				// write filter type 0, PDF images store the filter separately so all image data can be stored in one chunk
				memory.WriteByte(0);

				// write scan line to buffer
				this.input.Read(row, 0, row.Length);
				memory.Write(row, 0, row.Length);
			}

			// From here memory holds the stream written as IDAT data and covered by the CRC. Its
			// Length is the chunk length.
			memory = SymbolInvoker.CopyMenuItem(memory);

			// write chunk length
			long imageLength = memory.Length;

			outputStream.WriteByte((byte)((imageLength >> 24) & 0xFF));
			outputStream.WriteByte((byte)((imageLength >> 16) & 0xFF));
			outputStream.WriteByte((byte)((imageLength >> 8) & 0xFF));
			outputStream.WriteByte((byte)((imageLength) & 0xFF));

			// write chunk type
			byte[] type = new byte[] { 73, 68, 65, 84 };
			outputStream.Write(type, 0, type.Length);

			// write chunk data			
			memory.WriteTo(outputStream);

			// prepare CRC for DEFLATE stream with chunk type (IDAT)
			SymbolOptions crc32 = new SymbolOptions();

			// The CRC covers the type and then the data, matching WriteChunk. The length bytes are
			// excluded.
			crc32.OpenStream(type, 0, type.Length);

			// write rest of data
			memory.Position = 0;
			// The data is read again in 64 KB pieces to feed the CRC.
			int bytesWritten = memory.Read(buffer, 0, buffer.Length);

			while (bytesWritten > 0)
			{
				// update CRC
				crc32.OpenStream(buffer, 0, bytesWritten);

                bytesWritten = memory.Read(buffer, 0, buffer.Length);
            }

            int crc = crc32.CopyMenuItem;

            outputStream.WriteByte((byte)((crc >> 24) & 0xFF));
            outputStream.WriteByte((byte)((crc >> 16) & 0xFF));
            outputStream.WriteByte((byte)((crc >> 8) & 0xFF));
            outputStream.WriteByte((byte)((crc) & 0xFF));
        }

		/// <summary>
		/// Colour type is chosen in this order. A palette wins. Next come gray, input of one byte
		/// per pixel, or 1-bit depth. Then four bytes per pixel gives RGBA, and anything else is
		/// RGB. For example, 10x10 pixels with 400 bytes gives type 6.
		/// </summary>
		private byte[] BuildHeader(out int colors)
		{
			// colour type
			colors = 1;

			byte color = 0;

			if (this.colorTable != null)
			{
				// with PLTE chunk 
				// PNG colour type 3 with PLTE chunk	
				color = 3;
				colors = 1;
			}
			else if (this.colorSpaceType == PdfColorSpaceType.Gray || this.input.Length == this.width * this.height || this.bitsPerComponent == 1)
			{
				// PNG colour type 0  
				// gray scale or indexed (with PLTE chunk)
				color = 0;
				colors = 1;
			}
			else if (this.input.Length == this.width * this.height * 4)
			{
				// PNG colour type 6
				// true color with alpha
				color = 6;
				colors = 4;
			}
			else
			{
				color = 2;
				colors = 3;
			}

			// build IHDR chunk
			byte[] array = new byte[13];

			// image dimensions
			array[0] = (byte)((this.width >> 24) & 0xFF);
			// Width and height fill bytes 0-7, big-endian. Bytes 8-12 are depth, colour type,
			// compression, filter and interlace, 13 bytes in all.
			array[1] = (byte)((this.width >> 16) & 0xFF);
			array[2] = (byte)((this.width >> 8) & 0xFF);
			array[3] = (byte)((this.width) & 0xFF);

			array[4] = (byte)((this.height >> 24) & 0xFF);
			array[5] = (byte)((this.height >> 16) & 0xFF);
			array[6] = (byte)((this.height >> 8) & 0xFF);
			array[7] = (byte)((this.height) & 0xFF);

			// bit depth
			array[8] = (byte)this.bitsPerComponent;

			// colour type
			array[9] = color;

			// compression method - deflate & inflate
			array[10] = 0;

			// filter method - adaptive
			array[11] = 0;

			// interlace method
			array[12] = 0;

			return array;
		}
	}
}
