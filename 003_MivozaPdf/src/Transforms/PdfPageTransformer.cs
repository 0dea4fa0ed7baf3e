using System;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Operators;

// ReSharper disable CheckNamespace
namespace Mivoza.Pdf.Transforms
// ReSharper restore CheckNamespace
{
	/// <summary>
	/// Applies page transforms to a PDF page.
	/// </summary>
	public class PdfPageTransformer
	{
		private PdfPage page;

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfPageTransformer"/> class.
		/// </summary>
		/// <param name="page">
		/// The <see cref="PdfPage"/> representing the page to transform.
		/// </param>
		public PdfPageTransformer(PdfPage page)
		{
			if (page == null)
			{
				throw new ArgumentNullException("page");
			}

			this.page = page;
		}

		/// <summary>
		/// Applies the transform.
		/// </summary>
		/// <param name="pageTransform">The page transform.</param>
		public void ApplyTransform(PdfPageTransform pageTransform)
		{
			// The page must be set as Context before running, because the transform reads its
			// resources and contents.
			pageTransform.Context = page;
			pageTransform.ListAspect();
		}
	}
}
