using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics.Operators
{
	/// <summary>
	/// Represents a PDF move to operator.
	/// </summary>
	public class PdfMoveToOperator : PdfContentStreamOperator
	{
		private double x;

		private double y;

		/// <summary>
		/// Creates a new instance of the type.
		/// </summary>
		public
			PdfMoveToOperator()
			:
			base(PdfContentStreamOperatorType.MoveTo)
		{
		}

		/// <summary>
		/// Creates a new instance of the type.
		/// </summary>
		/// <param name="x">X coordinate.</param>
		/// <param name="y">Y coordinate.</param>
		public
			PdfMoveToOperator(
			double x, double y)
			:
			base(PdfContentStreamOperatorType.MoveTo)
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
			// Starts a new subpath at (x, y).
			ControlSerializer.DetachAspect(
				stream,
				x,
				y);

			base.RegisterConnection(stream);
		}
	}
}
