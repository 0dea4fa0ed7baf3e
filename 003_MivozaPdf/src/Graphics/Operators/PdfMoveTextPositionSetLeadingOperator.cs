using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics.Operators
{
	/// <summary>
	/// Represents a PDF move text position set leading operator.
	/// </summary>
	public class PdfMoveTextPositionSetLeadingOperator : PdfContentStreamOperator
	{
		private double tx;

		private double ty;

		/// <summary>
		/// Creates a new instance of the type.
		/// </summary>
		public
			PdfMoveTextPositionSetLeadingOperator()
			:
			base(PdfContentStreamOperatorType.MoveTextPositionSetLeading)
		{
		}

		/// <summary>
		/// Creates a new instance of the type.
		/// </summary>
		/// <param name="tx">TX value.</param>
		/// <param name="ty">TY value.</param>
		public
			PdfMoveTextPositionSetLeadingOperator(
			double tx,
			double ty)
			:
			base(PdfContentStreamOperatorType.MoveTextPositionSetLeading)
		{
			this.tx = tx;

			this.ty = ty;
		}

		/// <summary>
		/// Gets or sets the TX value.
		/// </summary>
		public
			double TX
		{
			get { return tx; }
			set { tx = value; }
		}

		/// <summary>
		/// Gets or sets the TY value.
		/// </summary>
		public
			double TY
		{
			get { return ty; }
			set { ty = value; }
		}

		internal
			override
			void RegisterConnection(
			System.IO.Stream stream)
		{
			// Moves like the plain text-move operator, and also sets the leading to -ty. For
			// example, "0 -14" gives a leading of 14.
			ControlSerializer.DetachAspect(
				stream,
				tx,
				ty
				);

			base.RegisterConnection(stream);
		}
	}
}
