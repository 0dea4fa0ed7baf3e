/*
 * Holds the WX and WY values of a Type 3 glyph width operator, both 0 after the parameterless
 * constructor. RegisterConnection passes them to ControlSerializer.DetachAspect, WX first, before
 * the base RegisterConnection.
 */
using Mivoza.Pdf.Pcl;
using System.IO;


namespace Mivoza.Pdf.Graphics.Operators
{
	public class PdfSetType3GlyphWidthOperator : PdfContentStreamOperator
	{
		public PdfSetType3GlyphWidthOperator() : base(PdfContentStreamOperatorType.SetType3GlyphWidth)
		{

		}

		public PdfSetType3GlyphWidthOperator(double wx, double wy) : base(PdfContentStreamOperatorType.SetType3GlyphWidth)
		{
			WX = wx;
			WY = wy;
		}

		public double WX
		{
			get;
			set;
		}

		public double WY
		{
			get;
			set;
		}


        internal override void RegisterConnection(Stream stream)
        {
            ControlSerializer.DetachAspect(stream, WX, WY);
            base.RegisterConnection (stream);
        }
	}
}
