using System.IO;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics.Operators
{
	/// <summary>
	/// Represent 'J' PDF content stream operator.
	/// </summary>
	public class PdfSetLineCapOperator : PdfContentStreamOperator
    {
		#region .ctors

		/// <summary>
		/// Initializes new instance of the <see cref="PdfSetLineCapOperator"/> class.
		/// </summary>
		public PdfSetLineCapOperator() : base(PdfContentStreamOperatorType.SetLineCap) { }

		/// <summary>
		/// Initializes new instance of the <see cref="PdfSetLineCapOperator"/> class with line cap.
		/// </summary>
		public PdfSetLineCapOperator(PdfLineCap lineCap) : base(PdfContentStreamOperatorType.SetLineCap)
        {
			LineCap = lineCap;
		}

		#endregion
		#region Properties

		/// <summary>
		/// Gets or sets line cap.
		/// </summary>
		public PdfLineCap LineCap { get; set; }

		#endregion
		#region Methods

		/// <summary>
		/// The enum is written as its integer value, so the PdfLineCap values must match the
		/// numeric cap codes.
		/// </summary>
		internal override void RegisterConnection(Stream stream)
		{
			// The integer operand precedes the operator written by the base call.
			ControlSerializer.GenerateBitmap(stream, (int)LineCap);
			base.RegisterConnection(stream);
		}

		#endregion
	}
}
