using System.IO;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics.Operators
{
	/// <summary>
	/// Represent 'RG' PDF content stream operator.
	/// </summary>
	public class PdfSetRgbStrokeOperator : PdfContentStreamOperator
    {
		#region Fields

		/// <summary>
		/// Components are stored already clamped to 0.0-1.0.
		/// </summary>
		private double m_R;
		private double m_G;
		private double m_B;

		#endregion
		#region .ctors

		/// <summary>
		/// Initializes new instance of the <see cref="PdfSetRgbStrokeOperator"/> class.
		/// </summary>
		public PdfSetRgbStrokeOperator() : base(PdfContentStreamOperatorType.SetRgbStroke) { }

		/// <summary>
		/// Initializes new instance of the <see cref="PdfSetRgbStrokeOperator"/> class with red, green, blue color components values.
		/// </summary>
		public PdfSetRgbStrokeOperator(double r, double g, double b) : base(PdfContentStreamOperatorType.SetRgbStroke)
        {
			// Property assignment applies the clamp; for example, b = -0.1 is stored as 0.0.
			R = r;
			G = g;
			B = b;
        }
		#endregion
		#region Properties

		/// <summary>
		/// Gets or sets red color component value. This property accept values in a range 0.0 - 1.0.
		/// Value less then 0.0 sets to 0.0. Value more then 1.0 sets to 1.0.
		/// </summary>
		public double R
        {
			get => m_R;
			set => m_R = value < 0.0 ? 0.0 : value > 1.0 ? 1.0 : value;
        }

		/// <summary>
		/// Gets or sets green color component value. This property accept values in a range 0.0 - 1.0.
		/// Value less then 0.0 sets to 0.0. Value more then 1.0 sets to 1.0.
		/// </summary>
		public double G
        {
			get => m_G;
			set => m_G = value < 0.0 ? 0.0 : value > 1.0 ? 1.0 : value;
        }

		/// <summary>
		/// Gets or sets blue color component value. This property accept values in a range 0.0 - 1.0.
		/// Value less then 0.0 sets to 0.0. Value more then 1.0 sets to 1.0.
		/// </summary>
		public double B
		{
			get => m_B;
			set => m_B = value < 0.0 ? 0.0 : value > 1.0 ? 1.0 : value;
        }

		#endregion
		#region Methods

		/// <summary>
		/// Writes R, G and B in that order, then the operator through the base call.
		/// </summary>
		internal override void RegisterConnection(Stream stream)
		{
			ControlSerializer.DetachAspect(stream, R, G, B);
			base.RegisterConnection(stream);
		}

		#endregion
	}
}
