using System;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Imaging;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics.Operators
{
	/// <summary>
	/// Represents a PDF display image X object operator.
	/// </summary>
	public class PdfDisplayImageXObjectOperator : PdfContentStreamOperator
	{
		private PdfCosStream imageStream;

		private PdfCosName imageID;

		private PdfVisualImage image;

		/// <summary>
		/// Creates a new instance of the type.
		/// </summary>
		public
			PdfDisplayImageXObjectOperator()
			:
			base(PdfContentStreamOperatorType.DisplayXObject)
		{
		}

		/// <summary>
		/// Creates a new instance of the type.
		/// </summary>
		/// <param name="imageID">Image ID.</param>
		public
			PdfDisplayImageXObjectOperator(
			PdfCosName imageID)
			:
			this(imageID, null)
		{
		}

		internal
			PdfDisplayImageXObjectOperator(
			PdfCosName imageID,
			PdfCosStream imageStream)
			:
			base(PdfContentStreamOperatorType.DisplayXObject)
		{
			this.imageID = imageID;

			this.imageStream = imageStream;
		}

		/// <summary>
		/// Gets or sets the image ID.
		/// </summary>
		public
			PdfCosName ImageID
		{
			get { return imageID; }
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("ImageID");
				}

				imageID = value;
			}
		}

		/// <summary>
		/// Gets the current image.
		/// </summary>
		public
			PdfVisualImage Image
		{
			get
			{
				// Decoding happens once and the result is cached. When built only from an ID there
				// is no stream, so Image stays null.
				if (image == null
					&& imageStream != null)
				{
					image = PdfImageDecoder.Decode(imageStream, false);
				}

				return image;
			}
		}

		internal
			override
			void RegisterConnection(
			System.IO.Stream stream)
		{
			// Writes the image name, then the operator. With no ID nothing is written.
			if (imageID != null)
			{
				ControlSerializer.AddToolbar(
					stream,
					imageID.Value);

				stream.WriteByte((byte)' ');

				base.RegisterConnection(stream);
			}
		}
	}
}
