using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics.Operators
{
	/// <summary>
	/// Represents a PDF line to operator.
	/// </summary>
	public class PdfLineToOperator : PdfContentStreamOperator
	{
		private double x;

		private double y;

		/// <summary>
		/// Creates a new instance of the type.
		/// </summary>
		public
			PdfLineToOperator()
			:
			base(PdfContentStreamOperatorType.LineTo)
		{
		}

		/// <summary>
		/// Creates a new instance of the type.
		/// </summary>
		/// <param name="x">X coordinate.</param>
		/// <param name="y">Y coordinate.</param>
		public
			PdfLineToOperator(
			double x, double y)
			:
			base(PdfContentStreamOperatorType.LineTo)
		{
			this.x = x;

			this.y = y;
		}

		/// <summary>
		/// Gets or sets the X coordinate.
		/// </summary>
		public
			double X
		{
			get { return x; }
			set { x = value; }
		}

		/// <summary>
		/// Gets or sets the Y coordinate.
		/// </summary>
		public
			double Y
		{
			get { return y; }
			set { y = value; }
		}

		internal
			override
			void RegisterConnection(
			System.IO.Stream stream)
		{
			// Writes "x y" followed by the operator, which adds a straight segment from the
			// current point.
			ControlSerializer.DetachAspect(
				stream,
					x,
					y);

			base.RegisterConnection(stream);
		}
	}
}
