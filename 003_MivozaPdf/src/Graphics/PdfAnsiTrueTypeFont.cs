using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Encodings;
using System.IO;

namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents the Ansi-coded TrueType font.
	/// </summary>
	public class PdfAnsiTrueTypeFont : PdfTrueTypeFont
	{
		/// <summary>
		/// Loads an existing font resource; the flag is passed as the subset argument of the base
		/// constructor.
		/// </summary>
		internal PdfAnsiTrueTypeFont(PdfCosDictionary fontResource, bool subset)
			: base(fontResource, subset)
		{
		}

		/// <summary>
		/// Initializes a new instance of the PdfAnsiTrueTypeFont class.
		/// </summary>
		/// <param name="stream">Стрим с ttf шрифтом.</param>
		/// <param name="size">Размер шрифта.</param>
		/// <param name="embed">Внедрять ли шрифт в Pdf.</param>
		public PdfAnsiTrueTypeFont(Stream stream, double size, bool embed)
			: base(stream, size, embed, false)
		{
		}

		/// <summary>
		/// The index selects one font within a multi-font file; strikeout is always off.
		/// </summary>
		public PdfAnsiTrueTypeFont(Stream stream, int index, double size, bool embed)
			: base(stream, index, size, embed, false)
		{
		}

		/// <summary>
		/// Initializes a new instance of the PdfAnsiTrueTypeFont class
		/// </summary>
		/// <param name="font">Шрифт, копию которого нужно создать.</param>
		public PdfAnsiTrueTypeFont(PdfAnsiTrueTypeFont font) : base(font)
		{
		}

		/// <summary>
		/// Initializes a new instance of the PdfAnsiTrueTypeFont class
		/// </summary>
		/// <param name="font">Шрифт, копию которого нужно создать.</param>
		/// <param name="size">Размер шрифта.</param>
		public PdfAnsiTrueTypeFont(PdfAnsiTrueTypeFont font, double size)
			: this(font)
		{
			// Only the size differs; other state is shared with the copied font.
			this.Size = size;
		}
	}
}
