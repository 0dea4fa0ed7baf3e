using System.IO;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics.Operators
{
	/// <summary>
	/// Represent 'Tz' PDF content stream operator.
	/// </summary>
	public class PdfSetTextHorizontalScalingOperator : PdfContentStreamOperator
    {
		#region .ctors

		/// <summary>
		/// Initializes new instance of the <see cref="PdfSetTextHorizontalScalingOperator"/> class.
		/// </summary>
		public PdfSetTextHorizontalScalingOperator() : base(PdfContentStreamOperatorType.SetTextHorizontalScaling) { }

		/// <summary>
		/// Initializes new instance of the <see cref="PdfSetTextHorizontalScalingOperator"/> class with horizontal scaling factor.
		/// </summary>
		public PdfSetTextHorizontalScalingOperator(double horizontalScaling) : base(PdfContentStreamOperatorType.SetTextHorizontalScaling)
        {
			HorizontalScaling = horizontalScaling;
		}

		#endregion
		#region Properties

		/// <summary>
		/// Gets or sets horizontal scaling factor.
		/// </summary>
		public double HorizontalScaling { get; set; }

        #endregion
        #region Methods

        /// <summary>
        /// The scaling is not clamped. It is written as the single operand before the operator.
        /// </summary>
        internal override void RegisterConnection(Stream stream)
		{
			ControlSerializer.DetachAspect(stream, HorizontalScaling);
			base.RegisterConnection(stream);
		}

		#endregion
	}
}
