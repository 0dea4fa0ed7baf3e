using System;

namespace Mivoza.Pdf.Core.Exceptions
{
	/// <summary>
	/// The exception is thrown when PDF page data may be corrupted. One of the cause may be when page content contains operation that are not balanced (for example insude one operation contains multiple Restore Graphics State operations, but there isn't any Save Graphics State operation in the beeginning).
	/// </summary>
	/// <remarks> The exception is thrown when PDF page data may be corrupted. One of the cause may be when page content contains operation that are not balanced (for example insude one operation contains multiple Restore Graphics State operations, but there isn't any Save Graphics State operation in the beeginning).</remarks>
	public class PdfInvalidPageContentException : PdfException
	{
		#region constructors

		/// <summary>
		/// This constructor is public, unlike the others here, so code outside the library can
		/// throw this exception with a message.
		/// </summary>
		public PdfInvalidPageContentException(string message) : this(message, null)
		{
		}

		/// <summary>
		/// The constructor that takes an inner exception stays internal, so outside code can only
		/// throw it without one.
		/// </summary>
		internal PdfInvalidPageContentException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		#endregion
	}
}
