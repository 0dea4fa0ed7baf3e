using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Forms
{
	/// <summary>
	/// Represents a PDF check box widget.
	/// </summary>
	public class PdfCheckBoxWidget : PdfCheckWidget
	{
		#region ctor

		/// <summary>
		/// Initializes a new instance of the PdfCheckBoxWidget class.
		/// </summary>
		public PdfCheckBoxWidget()
		{
		}

		/// <summary>
		/// Initializes a new instance of the PdfCheckBoxWidget class.
		/// </summary>
		internal PdfCheckBoxWidget(PdfCosDictionary kernel)
			: base(kernel)
		{
		}

		#endregion
	}
}
