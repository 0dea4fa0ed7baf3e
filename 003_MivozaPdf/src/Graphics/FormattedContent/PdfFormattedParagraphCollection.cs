using System;
using System.Collections.ObjectModel;
namespace Mivoza.Pdf.Graphics.FormattedContent
{
	/// <summary>
	/// Represents a collection of formatted text paragrpahs's.
	/// </summary>
	public class PdfFormattedParagraphCollection : Collection<PdfFormattedParagraph>
	{
		/// <summary>
		/// The constructor is internal, so only the library can create this collection.
		/// </summary>
		internal PdfFormattedParagraphCollection()
		{

		}

		/// <summary>
		/// Adds a specified paragraph containing text to this collection.
		/// </summary>
		/// <param name="content">Text of the paragraph.</param>
		public PdfFormattedParagraph Add(string content)
		{
			// Null text is rejected here, before the paragraph constructor is reached.
			if(content == null)
			{
				throw new ArgumentNullException("content");
			}

			PdfFormattedParagraph paragraph = new PdfFormattedParagraph(content);
			Add(paragraph);
			return paragraph;
		}

		/// <summary>
		/// Adds a specified array of blocks to this collection.
		/// </summary>
		/// <param name="blocks">Blocks to add to this collection.</param>
		public PdfFormattedParagraph Add(params PdfFormattedBlock[] blocks)
		{
			if(blocks == null)
			{
				throw new ArgumentNullException("blocks");
			}

			// Null entries in the array are dropped by the paragraph constructor, so an array of
			// only nulls still adds an empty paragraph.
			PdfFormattedParagraph paragraph = new PdfFormattedParagraph(blocks);
			Add(paragraph);
			return paragraph;
		}
	}
}
