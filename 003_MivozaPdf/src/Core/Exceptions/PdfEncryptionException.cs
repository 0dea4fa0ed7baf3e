using System;

namespace Mivoza.Pdf.Core.Exceptions
{
	/// <summary>
	/// The exception that is thrown when processing PDF file encryption fails
	/// </summary>
	/// <remarks>The exception that is thrown when processing PDF file encryption fails</remarks>
	public class PdfEncryptionException : PdfException
	{
		#region constructors

		/// <summary>
		/// Passes a null inner exception, matching the other single-message constructors.
		/// </summary>
		internal PdfEncryptionException(string message) : this(message, null)
		{
		}

		/// <summary>
		/// Keep the inner exception when wrapping a lower-level failure so its stack trace is not
		/// lost.
		/// </summary>
		internal PdfEncryptionException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		#endregion
	}
}
