using System;

namespace Mivoza.Pdf.Core.Exceptions
{
	/// <summary>
	/// The exception that is thrown when PDF file data is corrupted or is invalid
	/// </summary>
	/// <remarks>The exception that is thrown when PDF file data is corrupted or is invalid</remarks>
	public class PdfInvalidDataException : PdfException
	{
		#region constructors

		/// <summary>
		/// Delegates with a null inner exception to the two-argument constructor.
		/// </summary>
		internal PdfInvalidDataException(string message) : this(message, null)
		{
		}

		/// <summary>
		/// Pass the underlying exception here when corrupt data surfaces as a parsing or stream
		/// error.
		/// </summary>
		internal PdfInvalidDataException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		#endregion
	}
}
