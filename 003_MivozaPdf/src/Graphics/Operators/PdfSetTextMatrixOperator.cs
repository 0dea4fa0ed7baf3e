/*
 * Holds the six values of a set-text-matrix operator. They default to 0 and are filled by the
 * six-argument constructor or through the properties. RegisterConnection hands them with the
 * stream to ControlSerializer.DetachAspect, then calls the base implementation.
 */
using Mivoza.Pdf.Pcl;
using System.IO;


namespace Mivoza.Pdf.Graphics.Operators
{
	public class PdfSetTextMatrixOperator : PdfContentStreamOperator
	{
		public PdfSetTextMatrixOperator() : base (PdfContentStreamOperatorType.SetTextMatrix)
		{

		}

		public PdfSetTextMatrixOperator(double m11, double m12, double m21, double m22, double dx, double dy) : base(PdfContentStreamOperatorType.SetTextMatrix)
		{
			M11 = m11;
			M12 = m12;
			M21 = m21;
			M22 = m22;
			DX = dx;
			DY = dy;
		}

		public double M11
		{
			get;
			set;
		}

		public double M12
		{
			get;
			set;
		}

		public double M21
		{
			get;
			set;
		}

		public double M22
		{
			get;
			set;
		}

		public double DX
		{
			get;
            set;
		}

		public double DY
		{
			get;
            set;
		}


        internal override void RegisterConnection(Stream stream)
        {
            // Keep the argument order M11, M12, M21, M22, DX, DY, and keep this call ahead of the
            // base call, because content-stream operands come before their operator.
            ControlSerializer.DetachAspect(stream, M11, M12, M21, M22, DX, DY);
            base.RegisterConnection (stream);
        }
	}
}
