using System;

namespace Mivoza.Pdf.Core.Exceptions
{
	/// <summary>
	/// The exception is thrown when error occurs while trying to access encrypted document with invalid password.
	/// </summary>
	/// <remarks>The exception is thrown when error occurs while trying to access encrypted document with invalid password.</remarks>
	public class PdfInvalidPasswordException : PdfException
	{
		#region constructors

		/// <summary>
		/// Kept apart from PdfEncryptionException so callers can catch a wrong password alone and
		/// ask for another.
		/// </summary>
		internal PdfInvalidPasswordException(string message) : this(message, null)
		{
		}

		internal PdfInvalidPasswordException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		#endregion
	}
}
