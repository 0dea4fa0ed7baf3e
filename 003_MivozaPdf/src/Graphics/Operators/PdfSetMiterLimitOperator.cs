using System.IO;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics.Operators
{
	/// <summary>
	/// Represent 'M' PDF content stream operator.
	/// </summary>
	public class PdfSetMiterLimitOperator : PdfContentStreamOperator
    {
		#region .ctors

		/// <summary>
		/// Initializes new instance of the <see cref="PdfSetMiterLimitOperator"/> class.
		/// </summary>
		public PdfSetMiterLimitOperator() : base(PdfContentStreamOperatorType.SetMiterLimit) { }

		/// <summary>
		/// Initializes new instance of the <see cref="PdfSetMiterLimitOperator"/> class with miter limit.
		/// </summary>
		public PdfSetMiterLimitOperator(double m) : base(PdfContentStreamOperatorType.SetMiterLimit)
        {
			M = m;
		}

		#endregion
		#region Properties

		/// <summary>
		/// Gets or miter limit.
		/// </summary>
		public double M { get; set; }

        #endregion
        #region Methods

        /// <summary>
        /// Miter limit is not clamped. The stored value is written as the single operand before the
        /// operator.
        /// </summary>
        internal override void RegisterConnection(Stream stream)
		{
			ControlSerializer.DetachAspect(stream, M);
			base.RegisterConnection(stream);
		}

		#endregion
	}
}
