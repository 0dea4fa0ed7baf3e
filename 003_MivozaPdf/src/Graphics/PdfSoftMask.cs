using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents a soft mask.
	/// </summary>
	public class PdfSoftMask : PdfStencilMask
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PdfSoftMask"/> class.
		/// </summary>
		/// <param name="sourceImage">An image to use as a soft mask.</param>
		public PdfSoftMask(PdfImage sourceImage)
		{
			if(sourceImage == null)
			{
				throw new ArgumentNullException("Source image cannot be null.");
			}

			if(sourceImage.ColorSpace == null)
			{
				throw new ArgumentNullException("Source image colorspace cannot be null.");
			}

			// Requires 8 bits and a single component. The ImageMask flag is not set here, because
			// this object goes under the image's soft mask entry instead.
			if(sourceImage.BitsPerComponent != 8 || sourceImage.ColorSpace.ColorComponentCount != 1)
			{
				throw new ArgumentOutOfRangeException("sourceImage", "Soft masks can be created only from 8bpp images.");
			}

			sourceImage.ColorSpace = new PdfGrayColorSpace();
			maskObject = sourceImage.FormatClient;
		}
	}
}
