using System.Collections.ObjectModel;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents a collection of type3 PDF font glyphs.
    /// </summary>
    public class PdfType3GlyphCollection : Collection<PdfType3Glyph>
    {
        /// <summary>
        /// The collection list and the font's CharProcs dictionary are kept in step by the
        /// overrides below.
        /// </summary>
        private PdfType3Font font;
        private PdfCosDictionary glyphsDictionary;

        internal PdfType3GlyphCollection(PdfType3Font font)
        {
            this.font = font;
            this.glyphsDictionary = this.font.ChangeResource[PdfNames.CharProcs] as PdfCosDictionary;
        }

        #region Collection<PdfType3Glyph> Overrided Methods

        /// <summary>
        /// Inserts a font glyph at the specified index in the collection.
        /// </summary>
        /// <param name="index">The zero-based index at which item should be inserted.</param>
        /// <param name="item">The font glyph to insert.</param>
        protected override void InsertItem(int index, PdfType3Glyph item)
        {
            // Two glyphs with the same code both stay in the list, but the later one overwrites
            // the dictionary entry. Removing either of them deletes that entry.
            base.InsertItem(index, item);

            // The key must match the encoding names built by the font. For example, code 65
            // becomes /41.
            string glyphName = string.Format(@"/{0:x02}", item.Code);
            this.glyphsDictionary[glyphName] = item.ContentStreamContainer;
        }

        /// <summary>
        /// Replaces element at the specified index with a new font glyph.
        /// </summary>
        /// <param name="index">The index of the font glyph to replace.</param>
        /// <param name="item">The new font glyph.</param>
        protected override void SetItem(int index, PdfType3Glyph item)
        {
            base.SetItem(index, item);

            string glyphName = string.Format(@"/{0:x02}", item.Code);
            this.glyphsDictionary[glyphName] = item.ContentStreamContainer;
        }

        /// <summary>
        /// Removes the element at the specified index of the collection.
        /// </summary>
        /// <param name="index">The zero-based index of the element to remove.</param>
        protected override void RemoveItem(int index)
        {
            // Read the glyph before removing it, because the index is no longer valid afterwards.
            PdfType3Glyph glyph = this[index];
            base.RemoveItem(index);

            string glyphName = string.Format(@"/{0:x02}", glyph.Code);
            this.glyphsDictionary.ReduceDirectory(glyphName);
        }

        /// <summary>
        /// Removes all glyphs item from the collection.
        /// </summary>
        protected override void ClearItems()
        {
            base.ClearItems();

            // Empties CharProcs completely, including entries not added through this collection.
            this.glyphsDictionary.ReduceNode.Clear();
        }

        #endregion
    }
}
