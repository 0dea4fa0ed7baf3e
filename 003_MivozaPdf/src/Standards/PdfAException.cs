using System.Collections.Generic;
using Mivoza.Pdf.Core.Exceptions;

namespace Mivoza.Pdf.Standards
{
    /// <summary>
    /// Represents PDF/A-related exceptions.
    /// </summary>
    public class PdfAException : PdfException
    {
        private PdfAError errorCode;

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfAException"/> class.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <param name="message">The error message.</param>
        public PdfAException(PdfAError errorCode, string message)
          : base(message)
        {
          // The code is kept apart from the message so callers can filter errors by kind.
          this.errorCode = errorCode;
        }

        /// <summary>
        /// Gets the PDF/A error code.
        /// </summary>
        public PdfAError ErrorCode
        {
          get { return errorCode; }
        }
    }

    /// <summary>
    /// Represents collection of aggregated PDF/A-related exceptions.
    /// </summary>
    public class PdfAAggregateException : PdfAException
    {
        private PdfAExceptionCollection innerExceptions;

        internal PdfAAggregateException(PdfAError errorCode, string message, List<PdfAException> exceptions)
            : base(errorCode, message)
        {
            // Wraps the caller's list, so later changes to that list show through the read-only
            // collection.
            this.innerExceptions = new PdfAExceptionCollection(exceptions);
        }

        /// <summary>
        /// Gets the collection of aggregated PDF/A-related exceptions.
        /// </summary>
        public PdfAExceptionCollection InnerExceptions
        {
            get { return innerExceptions; }
        }
    }
}
