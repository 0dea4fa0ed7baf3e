using System.IO;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics.Operators
{
	/// <summary>
	/// Represent 'TL' PDF content stream operator.
	/// </summary>
	public class PdfSetTextLeadingOperator : PdfContentStreamOperator
    {
		#region .ctors

		/// <summary>
		/// Initializes new instance of the <see cref="PdfSetTextLeadingOperator"/> class.
		/// </summary>
		public PdfSetTextLeadingOperator() : base(PdfContentStreamOperatorType.SetTextLeading) { }

		/// <summary>
		/// Initializes new instance of the <see cref="PdfSetTextLeadingOperator"/> class with text leading.
		/// </summary>
		public PdfSetTextLeadingOperator(double textLeading) : base(PdfContentStreamOperatorType.SetTextLeading)
        {
			TextLeading = textLeading;
		}

		#endregion
		#region Properties

		/// <summary>
		/// Gets or sets text leading.
		/// </summary>
		public double TextLeading { get; set; }

        #endregion
        #region Methods

        /// <summary>
        /// The leading is not clamped. It is written as the single operand before the operator.
        /// </summary>
        internal override void RegisterConnection(Stream stream)
		{
			ControlSerializer.DetachAspect(stream, TextLeading);
			base.RegisterConnection(stream);
		}

		#endregion
	}
}
