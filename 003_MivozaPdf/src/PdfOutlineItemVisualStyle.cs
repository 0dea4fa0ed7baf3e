using System;

namespace Mivoza.Pdf
{
	/// <summary>
	/// Defines the visual style in which the text of outline items is displayed in a user interface.
	/// </summary>
	[Flags]
	public enum PdfOutlineItemVisualStyle
	{
		/// <summary>
		/// Regular text.
		/// </summary>
		Regular = 0,
		/// <summary>
		/// Italic text.
		/// </summary>
		Italic = 1,
		/// <summary>
		/// Bold text.
		/// </summary>
		Bold = 2
	}
}
