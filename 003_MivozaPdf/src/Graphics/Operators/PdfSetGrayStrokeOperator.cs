using System.IO;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics.Operators
{
	/// <summary>
	/// Represent 'G' PDF content stream operator.
	/// </summary>
	public class PdfSetGrayStrokeOperator : PdfContentStreamOperator
    {
		#region Fields

		/// <summary>
		/// The gray level is stored clamped to 0.0-1.0.
		/// </summary>
		private double m_G;

		#endregion
		#region .ctors

		/// <summary>
		/// Initializes new instance of the <see cref="PdfSetGrayStrokeOperator"/> class.
		/// </summary>
		public PdfSetGrayStrokeOperator() : base(PdfContentStreamOperatorType.SetGrayStroke) { }

		/// <summary>
		/// Initializes new instance of the <see cref="PdfSetGrayStrokeOperator"/> class with gray level.
		/// </summary>
		public PdfSetGrayStrokeOperator(double g)
			: base(PdfContentStreamOperatorType.SetGrayStroke)
        {
			// Goes through the property so the clamp applies; for example, -1.0 is stored as 0.0.
			G = g;
        }

		#endregion
		#region Properties

		/// <summary>
		/// Gets or gray level. This property accept values in a range 0.0 - 1.0.
		/// Value less then 0.0 sets to 0.0. Value more then 1.0 sets to 1.0.
		/// </summary>
		public double G
		{
			get => m_G;
			set => m_G = value < 0.0 ? 0.0 : value > 1.0 ? 1.0 : value;
        }

		#endregion
		#region Methods

		/// <summary>
		/// The single operand precedes the operator written by the base call.
		/// </summary>
		internal override void RegisterConnection(Stream stream)
		{
			ControlSerializer.DetachAspect(stream, G);
			base.RegisterConnection(stream);
		}

		#endregion
	}
}
