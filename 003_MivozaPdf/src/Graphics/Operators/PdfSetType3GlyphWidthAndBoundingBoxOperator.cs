/*
 * Holds the six numbers of a Type 3 glyph width-and-bounding-box operator: the width values WX and
 * WY and the bounding-box values LLX, LLY, URX and URY. They stay 0 unless the constructor or the
 * properties set them. RegisterConnection passes all six to ControlSerializer.DetachAspect before
 * the base call.
 */
using Mivoza.Pdf.Pcl;
using System.IO;


namespace Mivoza.Pdf.Graphics.Operators
{
	public class PdfSetType3GlyphWidthAndBoundingBoxOperator : PdfContentStreamOperator
	{
		public PdfSetType3GlyphWidthAndBoundingBoxOperator() : base(PdfContentStreamOperatorType.SetType3GlyphWidthAndBoundingBox)
		{
		}

		public PdfSetType3GlyphWidthAndBoundingBoxOperator(double wx, double wy, double llx, double lly, double urx, double ury) : base(PdfContentStreamOperatorType.SetType3GlyphWidthAndBoundingBox)
		{
			WX = wx;
			WY = wy;
			LLX = llx;
			LLY = lly;
			URX = urx;
			URY = ury;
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
				
		public double LLX
		{
			get;
            set;
		}
				
		public double LLY
		{
			get;
			set;
		}

		public double URX
		{
			get;
			set;
		}

		public double URY
		{
			get;
			set;
		}


        internal override void RegisterConnection(Stream stream)
        {
            // The argument order WX, WY, LLX, LLY, URX, URY fixes each value's operand position,
            // so reordering changes its meaning.
            ControlSerializer.DetachAspect(stream, WX, WY, LLX, LLY, URX, URY);
            base.RegisterConnection (stream);
        }
	}
}
