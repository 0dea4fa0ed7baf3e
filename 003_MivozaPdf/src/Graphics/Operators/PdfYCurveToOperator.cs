using Mivoza.Pdf.Pcl;
using System.IO;


namespace Mivoza.Pdf.Graphics.Operators
{
	/// <summary>
	/// Holds the four coordinates X1, Y1, X3, Y3 of a curve operator that has no X2, Y2 pair.
	/// RegisterConnection passes them in that order to ControlSerializer.DetachAspect, then calls
	/// the base RegisterConnection.
	/// </summary>
	public class PdfYCurveToOperator : PdfContentStreamOperator
	{
		public PdfYCurveToOperator() : base(PdfContentStreamOperatorType.YCurveTo)
		{

		}

		public PdfYCurveToOperator(double x1, double y1, double x3, double y3) : base(PdfContentStreamOperatorType.YCurveTo)
		{
			X1 = x1;
			Y1 = y1;
			X3 = x3;
			Y3 = y3;
		}

		public double X1
		{
			get;
			set;
		}

		public double Y1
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
            ControlSerializer.DetachAspect(stream, X1, Y1, X3, Y3);
            base.RegisterConnection (stream);
        }
	}
}
