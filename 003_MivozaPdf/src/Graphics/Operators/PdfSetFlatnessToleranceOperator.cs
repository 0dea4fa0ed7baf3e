using System.IO;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics.Operators
{
	/// <summary>
	/// Represent 'i' PDF content stream operator.
	/// </summary>
	public class PdfSetFlatnessToleranceOperator : PdfContentStreamOperator
    {
		#region Fields

		private double m_I;

		#endregion
		#region .ctors

		/// <summary>
		/// Initializes new instance of the <see cref="PdfSetFlatnessToleranceOperator"/> class.
		/// </summary>
		public PdfSetFlatnessToleranceOperator() : base(PdfContentStreamOperatorType.SetFlatnessTolerance) { }

		/// <summary>
		/// Initializes new instance of the <see cref="PdfSetFlatnessToleranceOperator"/> class with flatness tolerance value.
		/// </summary>
		public PdfSetFlatnessToleranceOperator(double i) : base(PdfContentStreamOperatorType.SetFlatnessTolerance)
        {
			m_I = i;
		}

		#endregion
		#region Properties

		/// <summary>
		/// Gets or sets flatness tolerance. This property accept values in a range 0 - 100.
		/// </summary>
		public double I
        {
			get => m_I;
			// Clamp: -5 becomes 0 and 250 becomes 100.
			set => m_I = value < 0 ? 0 : value > 100.0 ? 100.0 : value;
        }

		#endregion
		#region Methods

		/// <summary>
		/// The single operand precedes the operator written by the base call.
		/// </summary>
		internal override void RegisterConnection(Stream stream)
		{
			ControlSerializer.DetachAspect(stream, I);
			base.RegisterConnection(stream);
		}

		#endregion
	}
}
