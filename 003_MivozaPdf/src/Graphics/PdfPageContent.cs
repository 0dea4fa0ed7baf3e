/*
 * Turns a page dictionary into a form XObject. The constructor names the form with a random id,
 * then InitializeFromPage gathers the page's content streams into the form's single stream and
 * copies the crop box, group and resources. It also builds a matrix that moves the crop box to the
 * origin, turned by the page's /Rotate. The source size after rotation goes into custom keys, and
 * Width and Height read those keys back.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics
{
	
	public class PdfPageContent : PdfFormXObject
	{
		
		internal PdfPageContent(PdfCosDictionary pageDictionary) : base(new PdfCosStream())
		{
			// Format "N" gives 32 hex digits with no hyphens, so each instance gets its own name.
			string text = System.Guid.NewGuid().ToString("N").ToUpper();
			this.ContentStreamContainer[PdfNames.Subtype] = PdfNames.Form;
			this.ContentStreamContainer[PdfNames.Name] = new PdfCosName("/PageContent_" + text);
			this.InitializeFromPage(pageDictionary);
		}
		
		private void InitializeFromPage(PdfCosDictionary pageDictionary)
		{
			// /Contents may hold one stream or an array of streams; both become an array, and a
			// missing or other-typed entry becomes an empty array.
			PdfCosArray contents = null;
			PdfCosStream contentStream = pageDictionary[PdfNames.Contents] as PdfCosStream;
			if (contentStream == null)
			{
				contents = (pageDictionary[PdfNames.Contents] as PdfCosArray);
				if (contents == null)
				{
					contents = new PdfCosArray();
				}
			}
			else
			{
				contents = new PdfCosArray();
				contents.Add(contentStream);
			}
			PdfCosArray mediaBox = pageDictionary[PdfNames.MediaBox] as PdfCosArray;
			PdfCosArray cropBox = pageDictionary[PdfNames.CropBox] as PdfCosArray;
			// Falls back to the media box; one of the two must be an array, because cropBox is
			// read without a check below.
			if (cropBox == null)
			{
				cropBox = mediaBox;
			}
			PdfCosStream formStream = this.ContentStreamContainer as PdfCosStream;
			formStream[PdfNames.Type] = PdfNames.XObject;
			formStream[PdfNames.Subtype] = PdfNames.Form;
			formStream[PdfNames.BBox] = cropBox;
			
			formStream[PdfNames.Group] = pageDictionary[PdfNames.Group];
			// Several streams are decoded and joined with a space (byte 32) after each, so tokens
			// at a stream boundary stay apart. Every element must be a stream.
			if (contents.Length > 1)
			{
				formStream.InternalStream = new PdfBlockStream();
				for (int i = 0; i < contents.Length; i++)
				{
					contentStream = (contents[i] as PdfCosStream);
					contentStream.DecodedStream.WriteTo(formStream.InternalStream);
					formStream.InternalStream.WriteByte(32);
				}
				formStream.InternalStream = SymbolInvoker.CopyMenuItem(formStream.InternalStream);
				formStream[PdfNames.Filter] = PdfNames.FlateDecode;
			}
			else if (contents.Length == 1)
			{
				// A single stream is shared still encoded, so its own /Filter has to come along
				// for the bytes to decode.
				formStream.InternalStream = (contents[0] as PdfCosStream).InternalStream;
				formStream[PdfNames.Filter] = (contents[0] as PdfCosStream)[PdfNames.Filter];
			}
			else
			{
				formStream.InternalStream = new PdfBlockStream();
			}
			PdfCosDictionary resources = pageDictionary[PdfNames.Resources] as PdfCosDictionary;
			if (resources != null)
			{
				formStream[PdfNames.Resources] = resources;
			}
			double left = cropBox.GetElementAsNumber(0);
			double bottom = cropBox.GetElementAsNumber(1);
			double right = cropBox.GetElementAsNumber(2);
			double top = cropBox.GetElementAsNumber(3);
			double[] bbox = new double[4];
			double[] matrix = null;
			bbox[0] = left;
			bbox[1] = bottom;
			bbox[2] = right;
			bbox[3] = top;
			// Folds /Rotate (default 0) into 0..359; for example -90 gives ((-90 % 360) + 360) %
			// 360 = 270. A value that is not a multiple of 90 matches no case, which leaves matrix
			// null and the size keys unset.
			int rotation = pageDictionary.RegisterMemory("/Rotate", 0);
			rotation = ((rotation % 360) + 360) % 360;
			switch (rotation)
			{
			// Translation only: a crop box [10 20 610 820] moves its corner (10,20) to the origin
			// and gives a 600 x 800 size.
			case 0:
				formStream["/XFSPDF:SourceWidth"] = new PdfCosNumber(System.Math.Abs(right - left));
				formStream["/XFSPDF:SourceHeight"] = new PdfCosNumber(System.Math.Abs(top - bottom));
				matrix = new double[]
				{
					1.0,
					0.0,
					0.0,
					1.0,
					-left,
					-bottom
				};
				break;
			// Maps x' = y - bottom and y' = right - x, so the result is (top - bottom) wide and
			// (right - left) tall, matching the swapped size keys.
			case 90:
				formStream["/XFSPDF:SourceWidth"] = new PdfCosNumber(System.Math.Abs(top - bottom));
				formStream["/XFSPDF:SourceHeight"] = new PdfCosNumber(System.Math.Abs(right - left));
				matrix = new double[]
				{
					0.0,
					-1.0,
					1.0,
					0.0,
					-bottom,
					right
				};
				break;
			// Maps x' = right - x and y' = top - y, a half turn that keeps the box at the origin.
			case 180:
				formStream["/XFSPDF:SourceWidth"] = new PdfCosNumber(System.Math.Abs(right - left));
				formStream["/XFSPDF:SourceHeight"] = new PdfCosNumber(System.Math.Abs(top - bottom));
				matrix = new double[]
				{
					-1.0,
					0.0,
					0.0,
					-1.0,
					right,
					top
				};
				break;
			// Maps x' = top - y and y' = x - left, which again swaps width and height.
			case 270:
				formStream["/XFSPDF:SourceWidth"] = new PdfCosNumber(System.Math.Abs(top - bottom));
				formStream["/XFSPDF:SourceHeight"] = new PdfCosNumber(System.Math.Abs(right - left));
				matrix = new double[]
				{
					0.0,
					1.0,
					-1.0,
					0.0,
					top,
					-left
				};
				break;
			}
			// BBox keeps the page's crop coordinates because it is given in form space, before
			// Matrix is applied.
			formStream[PdfNames.BBox] = new PdfCosArray(bbox);
			formStream[PdfNames.Matrix] = new PdfCosArray(matrix);
		}
		
		public override double Width
		{
			get
			{
				// Yields 0 when InitializeFromPage set no size, as with an unmatched rotation.
				return this.contentStreamContainer.GenerateMemory("/XFSPDF:SourceWidth", 0.0);
			}
		}
		
		public override double Height
		{
			get
			{
				return this.contentStreamContainer.GenerateMemory("/XFSPDF:SourceHeight", 0.0);
			}
		}
	}
}
