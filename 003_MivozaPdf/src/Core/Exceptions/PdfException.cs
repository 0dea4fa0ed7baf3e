using System;

namespace Mivoza.Pdf.Core.Exceptions
{
	/// <summary>
	/// Base exception for exceptions that can be thrown while using Mivoza.Pdf Library
	/// </summary>
	/// <remarks>Base exception for exceptions that can be thrown while using Mivoza.Pdf Library</remarks>
	public class PdfException : Exception
	{
		#region constructors

		/// <summary>
		/// Delegates with a null inner exception so every instance is built through the
		/// two-argument constructor.
		/// </summary>
		internal PdfException(string message) : this(message, null)
		{
		}

		/// <summary>
		/// Internal constructors mean only this library can raise these errors, though callers can
		/// catch them by this base type.
		/// </summary>
		internal PdfException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		#endregion
	}
}
