using System;

namespace Mivoza.Pdf.Core.Exceptions
{
	/// <summary>
	///  The exception that is thrown when PdfFlowLayout infinite cycle is detected. Infinite cycle occurs when FlowLayoutBrick.Break method is called and then PdfFlowLayout.DataSource method is called again.
	/// </summary>
	/// <remarks>The exception that is thrown when PdfFlowLayout infinite cycle is detected. Infinite cycle occurs when FlowLayoutBrick.Break method is called and then PdfFlowLayout.DataSource method is called again.</remarks>
	public class PdfInvalidFlowLayoutException : PdfException
	{
		#region constructors

		/// <summary>
		/// Raised to stop the layout instead of repeating the Break and DataSource calls without
		/// end.
		/// </summary>
		internal PdfInvalidFlowLayoutException(string message) : this(message, null)
		{
		}

		internal PdfInvalidFlowLayoutException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		#endregion
	}
}
