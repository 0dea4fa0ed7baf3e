using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics.Operators
{
	/// <summary>
	/// Represents a PDF CCurveTo operator.
	/// </summary>
	public class PdfCCurveToOperator : PdfContentStreamOperator
	{
		private double x1;

		private double y1;

		private double x2;

		private double y2;

		private double x3;

		private double y3;

		/// <summary>
		/// Creates a new instance of the type.
		/// </summary>
		public
			PdfCCurveToOperator()
			:
			base(PdfContentStreamOperatorType.CCurveTo)
		{
		}

		/// <summary>
		/// Creates a new instance of the type.
		/// </summary>
		/// <param name="x1">X1 value.</param>
		/// <param name="y1">Y1 value.</param>
		/// <param name="x2">X2 value.</param>
		/// <param name="y2">Y2 value.</param>
		/// <param name="x3">X3 value.</param>
		/// <param name="y3">Y3 value.</param>
		public
			PdfCCurveToOperator(
			double x1, double y1,
			double x2, double y2,
			double x3, double y3)
			:
			base(PdfContentStreamOperatorType.CCurveTo)
		{
			this.x1 = x1;

			this.y1 = y1;

			this.x2 = x2;

			this.y2 = y2;

			this.x3 = x3;

			this.y3 = y3;
		}

		/// <summary>
		/// Gets or sets the X1 value.
		/// </summary>
		public
			double X1
		{
			get { return x1; }
			set { x1 = value; }
		}

		/// <summary>
		/// Gets or sets the Y1 value.
		/// </summary>
		public
			double Y1
		{
			get { return y1; }
			set { y1 = value; }
		}

		/// <summary>
		/// Geta or sets the X2 value.
		/// </summary>
		public
			double X2
		{
			get { return x2; }
			set { x2 = value; }
		}

		/// <summary>
		/// Gets or sets the Y2 value.
		/// </summary>
		public
			double Y2
		{
			get { return y2; }
			set { y2 = value; }
		}

		/// <summary>
		/// Gets or sets the X3 value.
		/// </summary>
		public
			double X3
		{
			get { return x3; }
			set { x3 = value; }
		}

		/// <summary>
		/// Gets or sets the Y3 value.
		/// </summary>
		public
			double Y3
		{
			get { return y3; }
			set { y3 = value; }
		}

		/// <summary>
		/// Six operands in the order x1 y1 x2 y2 x3 y3: two control points, then the end point of
		/// the curve.
		/// </summary>
		internal
			override
			void RegisterConnection(
			System.IO.Stream stream)
		{
			ControlSerializer.DetachAspect(
				stream,
				x1,
				y1,
				x2,
				y2,
				x3,
				y3
				);

			base.RegisterConnection(stream);
		}
	}
}
