/*
 * Lets a caller swap or remove the images a page's content draws. For each image Do in a container
 * that has an XObject dictionary, TransformOperator decodes the old image when DecodeOldImage is
 * set and raises ReplaceImage with a PdfReplaceImageEventArgs. It then reads back what the handler
 * set: a new image is stored in the XObject dictionary and drawn under NewImageID, while a request
 * without an image drops the Do and clears the old entry. All other operators pass through
 * unchanged.
 */
using System;
using System.Collections.Generic;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Operators;
using Mivoza.Pdf.Imaging;

namespace Mivoza.Pdf.Transforms
{
	public class PdfReplaceImageEventArgs : EventArgs
	{
		private PdfVisualImage oldImage;
		private PdfCosName oldImageID;
		private bool generateBitmap;
		private PdfImage newImage;
		private PdfCosName newImageID;

		internal PdfReplaceImageEventArgs(PdfVisualImage oldImage, PdfCosName oldImageID)
		{
			this.oldImage = oldImage;
			this.oldImageID = oldImageID;
			// NewImageID starts as the old name, so a handler that sets only NewImage replaces the
			// image under the same name.
			newImageID = oldImageID;
			generateBitmap = false;
		}

		public PdfVisualImage OldImage
		{
			get
			{
				return oldImage;
			}
		}

		public PdfCosName OldImageID
		{
			get
			{
				return oldImageID;
			}
		}

		internal bool GenerateBitmap
		{
			get
			{
				return generateBitmap;
			}

			set
			{
				generateBitmap = value;
			}
		}

		public PdfImage NewImage
		{
			get
			{
				return newImage;
			}

			set
			{
				newImage = value;
				// Setting NewImage, even to null, marks the request. A null image then makes the
				// transform remove the Do and its entry.
				generateBitmap = true;
			}
		}

		public PdfCosName NewImageID
		{
			get
			{
				return newImageID;
			}

			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("NewImageID");
				}
				newImageID = value;
				generateBitmap = true;
			}
		}
	}

	public class PdfReplaceImageTransform : PdfPageTransform
	{
		private bool decodeOldImage;

		public PdfReplaceImageTransform()
		{
			decodeOldImage = false;
		}

		public event EventHandler<PdfReplaceImageEventArgs> ReplaceImage;

		public bool DecodeOldImage
		{
			get
			{
				return decodeOldImage;
			}

			set
			{
				decodeOldImage = value;
			}
		}

		protected override void TransformOperator(PdfContentStreamOperator input,
												  List<PdfContentStreamOperator> output)
		{
			var displayOperation = input as PdfDisplayImageXObjectOperator;
			if (displayOperation != null)
			{
				var resources = Context.ContentStreamContainer[PdfNames.Resources] as PdfCosDictionary;
				if (resources != null)
				{
					var xObjects = resources[PdfNames.XObject] as PdfCosDictionary;
					if (xObjects != null)
					{
						PdfCosStream imageObject;
						if ((imageObject = xObjects[displayOperation.ImageID] as PdfCosStream) == null)
						{
							// A name that does not resolve to a stream drops the Do. The event is
							// still raised with a null OldImage, and a handler that supplies an
							// image restores a Do for it.
							input = null;
						}
						PdfVisualImage image = imageObject != null ? (decodeOldImage ? PdfImageDecoder.Decode(imageObject, true) : null) : null;

						if (ReplaceImage != null)
						{
							var args = new PdfReplaceImageEventArgs(image, displayOperation.ImageID);
							ReplaceImage(this, args);

							if (args.GenerateBitmap)
							{
								if (args.NewImage != null)
								{
									// The replacement is stored under NewImageID. If that name
									// differs from the old one, the old entry stays in the
									// dictionary.
									xObjects[args.NewImageID] = args.NewImage.FormatClient;
									input = new PdfDisplayImageXObjectOperator(args.NewImageID);
								}
								else
								{
									input = null;
									xObjects[displayOperation.ImageID] = null;
								}
							}
						}
					}
				}
			}

			// A null input means the Do was dropped, so nothing is emitted for it.
			if (input != null)
			{
				output.Add(input);
			}
		}
	}
}
