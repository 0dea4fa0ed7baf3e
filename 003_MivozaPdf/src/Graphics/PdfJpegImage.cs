/*
 * Wraps JPEG data as a PDF image stream. The compressed bytes are stored unchanged under the
 * DCTDecode filter. A header reader supplies the decode ranges, orientation, pixel size and
 * component count written into the image dictionary.
 */
using System;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Pcl;
namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents a JPEG image.
	/// </summary>
	public class PdfJpegImage : PdfImage
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PdfJpegImage"/> class.
		/// </summary>
		/// <param name="stream">Stream containing jpeg data.</param>
		public PdfJpegImage(Stream stream)
		{
			Initialize(stream);
		}

		private void Initialize(Stream stream)
		{
			// Replaces the stream made by the base constructor, so Subtype has to be set again on
			// the new one.
			FormatClient = new PdfCosStream();
			FormatClient[PdfNames.Subtype] = PdfNames.Image;

			// A PdfBlockStream is used directly as the image data, without copying.
			PdfBlockStream blockStream = stream as PdfBlockStream;
			if(blockStream != null)
			{
				FormatClient.InternalStream = blockStream;
			}
			else
			{
				// Any other stream is copied, from its current position, in 64 KiB chunks until
				// Read returns 0.
				byte[] buffer = new byte[65536];
				FormatClient.InternalStream = new PdfBlockStream();
				int bytesRead = stream.Read(buffer, 0, buffer.Length);
				while(bytesRead > 0)
				{
					FormatClient.InternalStream.Write(buffer, 0, bytesRead);
					bytesRead = stream.Read(buffer, 0, buffer.Length);
				}

				// Rewinds the copy so the header reader starts at the first byte.
				FormatClient.InternalStream.Position = 0;
			}

			FormatClient[PdfNames.Filter] = PdfNames.DCTDecode;

			JpegHeaderReader jpgHelper = new JpegHeaderReader(FormatClient.InternalStream);
			jpgHelper.DeployGroup();
			int num = 0, num2 = 1;
			// When ToggleForm is set on a 4-component image, each pair becomes [1 0] instead of [0
			// 1]. For example, it gives Decode [1 0 1 0 1 0 1 0].
			if(jpgHelper.ToggleForm && jpgHelper.UpdateSymbol == 4)
			{
				num = 1;
				num2 = 0;
			}

			PdfCosArray decodeArray = new PdfCosArray();
			for (int i = 0; i < jpgHelper.UpdateSymbol; i++)
			{
				decodeArray.Add(new PdfCosNumber(num));
				decodeArray.Add(new PdfCosNumber(num2));
			}
			FormatClient[PdfNames.Decode] = decodeArray;
			// LogicalWidth and LogicalHeight swap Width and Height for any orientation other than
			// the four corner values.
			Orientation = (PdfImageOrientation)jpgHelper.ShowActivator;
			// These setters throw if the header reports a size of zero or less.
			Width = jpgHelper.DisposeBuilder;
			Height = jpgHelper.RebuildToolbar;
			FormatClient[PdfNames.BitsPerComponent] = new PdfCosNumber(8);
			// Any other component count leaves ColorSpace unset.
			switch (jpgHelper.UpdateSymbol)
			{
				case 1:
					ColorSpace = new PdfGrayColorSpace();
					break;
				case 3:
					ColorSpace = new PdfRgbColorSpace();
					break;
				case 4:
					ColorSpace = new PdfCmykColorSpace();
					break;
			}
		}

		/// <summary>
		/// Gets or sets JPEG image width.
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
		/// Gets or sets JPEG image height.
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
