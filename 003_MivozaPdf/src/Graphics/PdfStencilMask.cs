using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents a stencil mask.
	/// </summary>
	public class PdfStencilMask : PdfImageMask
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PdfStencilMask"/> class.
		/// </summary>
		protected PdfStencilMask()
		{

		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfStencilMask"/> class.
		/// </summary>
		/// <param name="sourceImage">An image to use as a stencil mask.</param>
		public PdfStencilMask(PdfImage sourceImage)
		{
			if(sourceImage == null)
			{
				throw new ArgumentNullException("Source image cannot be null.");
			}

			if(sourceImage.ColorSpace == null)
			{
				throw new ArgumentNullException("Source image colorspace cannot be null.");
			}

			// Exactly one bit per pixel is required, which means 1 bit per component and a single
			// component. For example, 1-bit RGB gives 1 × 3 = 3 and is rejected.
			if(sourceImage.BitsPerComponent * sourceImage.ColorSpace.ColorComponentCount != 1)
			{
				throw new ArgumentOutOfRangeException("image", "Stencil masks can be created only from 1bpp images.");
			}

			// This changes the source image itself: its color space becomes gray, and its own
			// stream is marked as the mask and reused.
			sourceImage.ColorSpace = new PdfGrayColorSpace();
			sourceImage.FormatClient[PdfNames.ImageMask] = new PdfCosBoolean(true);

			maskObject = sourceImage.FormatClient;
		}
		internal override PdfCosObject DisconnectServer()
		{
			return maskObject;
		}

		#region Private Fields

		/// <summary>
		/// Set by the subclass constructors; the protected parameterless constructor leaves it
		/// null.
		/// </summary>
		protected PdfCosStream maskObject;

		#endregion
	}
}
