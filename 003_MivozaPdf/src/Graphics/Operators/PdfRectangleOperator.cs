using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics.Operators
{
	/// <summary>
	/// Represents a PDF rectangle operator.
	/// </summary>
	public class PdfRectangleOperator : PdfContentStreamOperator
	{
		private double x;

		private double y;

		private double width;

		private double height;

		/// <summary>
		/// Creates a new instance of the type.
		/// </summary>
		public
			PdfRectangleOperator()
			:
			base(PdfContentStreamOperatorType.Rectangle)
		{
		}

		/// <summary>
		/// Creates a new instance of the type.
		/// </summary>
		/// <param name="x">X coordinate.</param>
		/// <param name="y">Y coordinate.</param>
		/// <param name="width">Width.</param>
		/// <param name="height">Height.</param>
		public
			PdfRectangleOperator(
			double x, double y,
			double width, double height)
			:
			base(PdfContentStreamOperatorType.Rectangle)
		{
			this.x = x;

			this.y = y;

			this.width = width;

			this.height = height;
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

		/// <summary>
		/// Gets or sets the width.
		/// </summary>
		public
			double Width
		{
			get { return width; }
			set { width = value; }
		}

		/// <summary>
		/// Gets or sets the height.
		/// </summary>
		public
			double Height
		{
			get { return height; }
			set { height = value; }
		}

		internal
			override
			void RegisterConnection(
			System.IO.Stream stream)
		{
			// Operands x y width height; (x, y) is one corner. A negative width or height extends
			// the rectangle the other way from that corner.
			ControlSerializer.DetachAspect(
				stream,
				x,
				y,
				width,
				height);

			base.RegisterConnection(stream);
		}
	}
}
