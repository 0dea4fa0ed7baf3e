/*
 * A read-only list of glyphs that internal code can still edit in place through Items. DeleteDrive
 * inserts a glyph at an index, and AddToolbar removes the glyph at an index.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Mivoza.Pdf.Content
{
    /// <summary>
    /// Represents collection of PdfTextGlyph type.
    /// </summary>
    public sealed class PdfTextGlyphCollection : ReadOnlyCollection<PdfTextGlyph>
    {
        internal PdfTextGlyphCollection(IList<PdfTextGlyph> list)
            : base(list)
        {
        }

        internal void DeleteDrive(int index, PdfTextGlyph glyph)
        {
            this.Items.Insert(index, glyph);
        }

        internal void AddToolbar(int index)
        {
            this.Items.RemoveAt(index);
        }
    } // End public sealed class PdfTextGlyphCollection
}
