using System;

namespace Mivoza.Pdf.Core.Exceptions
{
	/// <summary>
	/// The exception is thrown when unsupported PDF file data is encountered. For example an unrecognized compression method
	/// </summary>
	/// <remarks>The exception is thrown when unsupported PDF file data is encountered. For example an unrecognized compression method</remarks>
	public class PdfUnsupportedDataException : PdfException
	{
		#region constructors

		/// <summary>
		/// Means the data is readable but not handled, as opposed to PdfInvalidDataException for
		/// corrupt data.
		/// </summary>
		internal PdfUnsupportedDataException(string message) : this(message, null)
		{
		}

		internal PdfUnsupportedDataException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		#endregion
	}
}
