using System.IO;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics.Operators
{
	/// <summary>
	/// Represent 'k' PDF content stream operator.
	/// </summary>
	public class PdfSetCmykFillOperator : PdfContentStreamOperator
    {
		#region Fields

		/// <summary>
		/// Components are stored already clamped to 0.0-1.0, so the stream never receives an
		/// out-of-range value.
		/// </summary>
		private double m_C;
		private double m_M;
		private double m_Y;
		private double m_K;

		#endregion
		#region .ctors

		/// <summary>
		/// Initializes new instance of the <see cref="PdfSetCmykFillOperator"/> class.
		/// </summary>
		public PdfSetCmykFillOperator() : base(PdfContentStreamOperatorType.SetCmykFill) { }

		/// <summary>
		/// Initializes new instance of the <see cref="PdfSetCmykFillOperator"/> class with cyan, magenta, yellow, key (black) color components values.
		/// </summary>
		public PdfSetCmykFillOperator(double c, double m, double y, double k) : base(PdfContentStreamOperatorType.SetCmykFill)
        {
			// Assigning through the properties rather than the fields applies the clamp; for
			// example, c = 1.5 is stored as 1.0.
			C = c;
			M = m;
			Y = y;
			K = k;
		}

		#endregion
		#region Properties

		/// <summary>
		/// Gets or sets cyan color component value. This property accept values in a range 0.0 - 1.0.
		/// Value less then 0.0 sets to 0.0. Value more then 1.0 sets to 1.0.
		/// </summary>
		public double C
        {
			get => m_C;
			set => m_C = value < 0.0 ? 0.0 : value > 1.0 ? 1.0 : value;
        }

		/// <summary>
		/// Gets or sets magenta color component value. This property accept values in a range 0.0 - 1.0.
		/// Value less then 0.0 sets to 0.0. Value more then 1.0 sets to 1.0.
		/// </summary>
		public double M
		{
			get => m_M;
			set => m_M = value < 0.0 ? 0.0 : value > 1.0 ? 1.0 : value;
        }

		/// <summary>
		/// Gets or sets yellow color component value. This property accept values in a range 0.0 - 1.0.
		/// Value less then 0.0 sets to 0.0. Value more then 1.0 sets to 1.0.
		/// </summary>
		public double Y
		{
			get => m_Y;
			set => m_Y = value < 0.0 ? 0.0 : value > 1.0 ? 1.0 : value;
        }

		/// <summary>
		/// Gets or sets key (black) color component value. This property accept values in a range 0.0 - 1.0.
		/// Value less then 0.0 sets to 0.0. Value more then 1.0 sets to 1.0.
		/// </summary>
		public double K
		{
			get => m_K;
			set => m_K = value < 0.0 ? 0.0 : value > 1.0 ? 1.0 : value;
        }

		#endregion
		#region Methods

		/// <summary>
		/// Writes the four operands in C, M, Y, K order and then calls the base. In content-stream
		/// syntax the operator follows its operands, so this order must hold.
		/// </summary>
		internal override void RegisterConnection(Stream stream)
		{
			// The order here must match the operand order of 'k': cyan, magenta, yellow, black.
			ControlSerializer.DetachAspect(stream, C, M, Y, K);
			base.RegisterConnection(stream);
		}

        #endregion
    }
}
