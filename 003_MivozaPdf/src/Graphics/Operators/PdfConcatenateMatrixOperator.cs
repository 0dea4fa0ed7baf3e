using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics.Operators
{
	/// <summary>
	/// Represents a PDF concatenate matrix operator.
	/// </summary>
	public class PdfConcatenateMatrixOperator : PdfContentStreamOperator
	{
		private double m11;

		private double m12;

		private double m21;

		private double m22;

		private double dx;

		private double dy;

		/// <summary>
		/// Creates a new instance of type.
		/// </summary>
		public
			PdfConcatenateMatrixOperator()
			:
			base(PdfContentStreamOperatorType.ConcatenateMatrix)
		{
		}

		/// <summary>
		/// Creates a new instance of the type.
		/// </summary>
		/// <param name="m11">M11 value.</param>
		/// <param name="m12">M12 value.</param>
		/// <param name="m21">M21 value.</param>
		/// <param name="m22">M22 value.</param>
		/// <param name="dx">DX value.</param>
		/// <param name="dy">DY value.</param>
		public
			PdfConcatenateMatrixOperator(
			double m11, double m12,
			double m21, double m22,
			double dx, double dy)
			:
			base(PdfContentStreamOperatorType.ConcatenateMatrix)
		{
			this.m11 = m11;

			this.m12 = m12;

			this.m21 = m21;

			this.m22 = m22;

			this.dx = dx;

			this.dy = dy;
		}

		/// <summary>
		/// Gets or sets the M11 value.
		/// </summary>
		public
			double M11
		{
			get { return m11; }
			set { m11 = value; }
		}

		/// <summary>
		/// Gets or sets the M12 value.
		/// </summary>
		public
			double M12
		{
			get { return m12; }
			set { m12 = value; }
		}

		/// <summary>
		/// Gets or sets the M21 value.
		/// </summary>
		public
			double M21
		{
			get { return m21; }
			set { m21 = value; }
		}

		/// <summary>
		/// Gets or sets the M22 value.
		/// </summary>
		public
			double M22
		{
			get { return m22; }
			set { m22 = value; }
		}

		/// <summary>
		/// Gets or sets the DX value.
		/// </summary>
		public
			double DX
		{
			get { return dx; }
			set { dx = value; }
		}

		/// <summary>
		/// Gets or sets the DY value.
		/// </summary>
		public
			double DY
		{
			get { return dy; }
			set { dy = value; }
		}

		/// <summary>
		/// Writes the six values a b c d e f in the order m11 m12 m21 m22 dx dy. For example, 1 0 0
		/// 1 10 20 translates by (10, 20).
		/// </summary>
		internal
			override
			void RegisterConnection(
			System.IO.Stream stream)
		{
			ControlSerializer.DetachAspect(
				stream,
				m11,
				m12,
				m21,
				m22,
				dx,
				dy
				);

			base.RegisterConnection(stream);
		}
	}
}
