namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents the exception that is thrown when a barcode cannot be created or encoded.
	/// </summary>
	public class PdfBarcodeException : Mivoza.Pdf.Core.Exceptions.PdfException
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PdfBarcodeException"/> class.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		public PdfBarcodeException(string message)
			: base(message)
		{
		}
	}
}
