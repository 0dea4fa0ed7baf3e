/*
 * Holds a text rendering mode, which the property setter clamps to 0 through 7, and passes it to
 * ControlSerializer.GenerateBitmap before the base RegisterConnection.
 */
using Mivoza.Pdf.Pcl;
using System.IO;


namespace Mivoza.Pdf.Graphics.Operators
{
	public class PdfSetTextRenderingOperator : PdfContentStreamOperator
	{
		private int mTextRendering;

		public PdfSetTextRenderingOperator() : base(PdfContentStreamOperatorType.SetTextRendering)
		{

		}

		public PdfSetTextRenderingOperator(int textRendering) : base (PdfContentStreamOperatorType.SetTextRendering)
		{
			// This writes the field directly and so skips the clamp: new
			// PdfSetTextRenderingOperator(12) keeps 12.
			mTextRendering = textRendering;
		}

		public int TextRendering
		{
			get { return mTextRendering; }
			// Out-of-range values are pinned to the nearest end: -3 becomes 0, 9 becomes 7, and 4
			// stays 4.
			set { mTextRendering = value < 0 ? 0 : value > 7 ? 7 : value; }
		}


        internal override void RegisterConnection(Stream stream)
        {
            ControlSerializer.GenerateBitmap(stream, mTextRendering);
            base.RegisterConnection (stream);
        }
	}
}
