/*
 * Groups the font, pen and brush used to draw a string. The default has no font and no pen, with a
 * black RGB brush. The full constructor stores the given references as they are, including nulls.
 */
namespace Mivoza.Pdf.Graphics
{
	public class PdfStringAppearanceOptions
	{
		#region Fields
		private PdfFont font;
		private PdfPen pen;
		private PdfBrush brush;
		#endregion // Fields

		#region Constructors
		public PdfStringAppearanceOptions()
		{
			font = null;
			pen = null;
			// PdfRgbColor(0, 0, 0) gives black, so text is filled even when no brush is supplied.
			brush = new PdfBrush(new PdfRgbColor(0, 0, 0));
		}


		public PdfStringAppearanceOptions(PdfFont font, PdfPen pen, PdfBrush brush)
		{
			this.font = font;
			this.pen = pen;
			this.brush = brush;
		}
		#endregion // Constructors

		#region Properties
		public PdfFont Font
		{
			get { return font; }
			set { font = value; }
		}


		public PdfPen Pen
		{
			get { return pen; }
			set { pen = value; }
		}


		public PdfBrush Brush
		{
			get { return brush; }
			set { brush = value; }
		}
		#endregion // Properties
	}
}
