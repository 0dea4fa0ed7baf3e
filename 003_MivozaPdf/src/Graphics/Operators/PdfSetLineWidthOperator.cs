using System.IO;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics.Operators
{
	/// <summary>
	/// Represent 'w' PDF content stream operator.
	/// </summary>
	public class PdfSetLineWidthOperator : PdfContentStreamOperator
    {
		#region .ctors

		/// <summary>
		/// Initializes new instance of the <see cref="PdfSetLineWidthOperator"/> class.
		/// </summary>
		public PdfSetLineWidthOperator() : base(PdfContentStreamOperatorType.SetLineWidth) { }

		/// <summary>
		/// Initializes new instance of the <see cref="PdfSetLineWidthOperator"/> class with line width.
		/// </summary>
		public PdfSetLineWidthOperator(double w) : base(PdfContentStreamOperatorType.SetLineWidth)
        {
			W = w;
		}

		#endregion
		#region Properties

		/// <summary>
		/// Gets or sets line width.
		/// </summary>
		public double W { get; set; }

        #endregion
        #region Methods

        /// <summary>
        /// Width is not clamped. Whatever is stored is written as the single operand before the
        /// operator.
        /// </summary>
        internal override void RegisterConnection(Stream stream)
		{
			ControlSerializer.DetachAspect(stream, W);
			base.RegisterConnection(stream);
		}

		#endregion
	}
}
