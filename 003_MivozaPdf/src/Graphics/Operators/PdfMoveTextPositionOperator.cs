using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics.Operators
{
	/// <summary>
	/// Represents a PDF move text position operator.
	/// </summary>
	public class PdfMoveTextPositionOperator : PdfContentStreamOperator
	{
		private double tx;

		private double ty;

		/// <summary>
		/// Creates a new instance of the type.
		/// </summary>
		public
			PdfMoveTextPositionOperator()
			:
			base(PdfContentStreamOperatorType.MoveTextPosition)
		{
		}

		/// <summary>
		/// Creates a new instance of the type.
		/// </summary>
		/// <param name="tx">TX value.</param>
		/// <param name="ty">TY value.</param>
		public
			PdfMoveTextPositionOperator(
			double tx,
			double ty)
			:
			base(PdfContentStreamOperatorType.MoveTextPosition)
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
			// Offsets are relative to the start of the current line, not absolute page
			// coordinates.
			ControlSerializer.DetachAspect(
				stream,
				tx,
				ty
				);

			base.RegisterConnection(stream);
		}
	}
}
