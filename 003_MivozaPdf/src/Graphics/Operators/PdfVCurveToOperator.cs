/*
 * Holds the four coordinates X2, Y2, X3, Y3 of a curve operator that has no X1, Y1 pair.
 * RegisterConnection passes them in that order to ControlSerializer.DetachAspect, then calls the
 * base RegisterConnection.
 */
using Mivoza.Pdf.Pcl;
using System.IO;


namespace Mivoza.Pdf.Graphics.Operators
{
	public class PdfVCurveToOperator : PdfContentStreamOperator
	{
		public PdfVCurveToOperator() : base(PdfContentStreamOperatorType.VCurveTo)
		{

		}

		public PdfVCurveToOperator(double x2, double y2, double x3, double y3) : base (PdfContentStreamOperatorType.VCurveTo)
		{
			X2 = x2;
			Y2 = y2;
			X3 = x3;
			Y3 = y3;
		}

		public double X2
		{
			get;
			set;
		}

		public double Y2
		{
			get;
			set;
		}

		public double X3
		{
			get;
			set;
		}

		public double Y3
		{
			get;
			set;
		}


        internal override void RegisterConnection(Stream stream)
        {
            ControlSerializer.DetachAspect(stream, X2, Y2, X3, Y3);
            base.RegisterConnection (stream);
        }
	}
}
