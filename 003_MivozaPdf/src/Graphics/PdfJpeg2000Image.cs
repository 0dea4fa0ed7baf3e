using System;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Pcl;
namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents a JPEG2000 image.
	/// </summary>
	public class PdfJpeg2000Image : PdfImage
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PdfJpeg2000Image"/> class.
		/// </summary>
		/// <param name="stream">Stream containing jpeg data.</param>
		public PdfJpeg2000Image(Stream stream)
		{
			Initialize(stream);
		}
		private void Initialize(Stream stream)
		{
			byte[] buffer = new byte[65536];
			FormatClient.InternalStream = new PdfBlockStream();
			int bytesRead = 0;

			bytesRead = stream.Read(buffer, 0, buffer.Length);
			while(bytesRead > 0)
			{
				FormatClient.InternalStream.Write(buffer, 0, bytesRead);
				bytesRead = stream.Read(buffer, 0, buffer.Length);
			}
			FormatClient.InternalStream.Position = 0;
			// A stream whose header cannot be read is refused with the exception of the header
			// reader, as PdfJpegImage refuses data that is no JPEG.
			GroupScope jpgHelper = new GroupScope();
			
			int width = 0;
			int height = 0;
			int inChannels = 3;
			jpgHelper.CheckView(FormatClient.InternalStream, out width, out height, out inChannels);
			// The position is reset because header parsing moves the stream; the data must be
			// written from the start.
			FormatClient.InternalStream.Position = 0;

			FormatClient[PdfNames.Filter] = PdfNames.JPXDecode;
			FormatClient[PdfNames.Width] =new PdfCosNumber(width);
			FormatClient[PdfNames.Height] = new PdfCosNumber(height);
			FormatClient[PdfNames.BitsPerComponent] =new PdfCosNumber(8);
			// For any other channel count, no ColorSpace entry is written.
			switch (inChannels)
			{
				case 1:
					FormatClient[PdfNames.ColorSpace] = PdfNames.DeviceGray;
					break;
				case 3:
					FormatClient[PdfNames.ColorSpace] = PdfNames.DeviceRGB;
					break;
				case 4:
					FormatClient[PdfNames.ColorSpace] = PdfNames.DeviceCMYK;
					break;
			}
		}

		/// <summary>
		/// Gets or sets JPEG2000 image width.
		/// </summary>
		public override int Width
		{
			get
			{
				return (int)FormatClient.RegisterMemory("/Width", 0);
			}

			set
			{
				if(value <= 0)
				{
					throw new ArgumentOutOfRangeException("Width", "Width cannot be less than or equal to zero.");
				}

				FormatClient[PdfNames.Width] = new PdfCosNumber(value);
			}
		}

		/// <summary>
		/// Gets or sets JPEG2000 image height.
		/// </summary>
		public override int Height
		{
			get
			{
				return (int)FormatClient.RegisterMemory("/Height", 0);
			}

			set
			{
				if(value <= 0)
				{
					throw new ArgumentOutOfRangeException("Height", "Height cannot be less than or equal to zero.");
				}

				FormatClient[PdfNames.Height] = new PdfCosNumber(value);
			}
		}
	}
}
