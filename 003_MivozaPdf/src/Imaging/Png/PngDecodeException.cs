using Mivoza.Pdf.Core.Exceptions;

namespace Mivoza.Pdf.Imaging.Png
{
	/// <summary>
	/// PDF Png import exception.
	/// </summary>
	public class PngDecodeException : PdfException
	{
		/// <summary>
		/// Initializes new instance.
		/// </summary>
		public PngDecodeException(string message)
			: base(message)
		{
		}
	}
}
