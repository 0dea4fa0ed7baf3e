using System;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Content
{
    /// <summary>
    /// Represents text search result object.
    /// </summary>
    public class PdfTextSearchResult
    {
        private string text = null;
        /// <summary>
        /// VisualBounds needs at least one fragment to be set here.
        /// </summary>
        private PdfTextFragmentCollection textFragments = null;

        internal PdfTextSearchResult(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// Gets found text.
        /// </summary>
        public string Text
        {
            get { return this.text; }
        }

        /// <summary>
        /// Gets text fragments where match was found.
        /// </summary>
        public PdfTextFragmentCollection TextFragments
        {
            get { return this.textFragments; }
            internal set { this.textFragments = value; }
        }

        /// <summary>
        /// Gets match instance visual bounds.
        /// </summary>
        public PdfVisualRectangle VisualBounds
        {
            get
            {
                // Uses corners 0 and 3 of the first fragment and corners 1 and 2 of the last.
                // Middle fragments are ignored.
                var uL = this.textFragments[0].FragmentCorners[0];
                var uR = this.textFragments[0].FragmentCorners[3];
                var lL = this.textFragments[this.textFragments.Count - 1].FragmentCorners[1];
                var lR = this.textFragments[this.textFragments.Count - 1].FragmentCorners[2];

                // Axis-aligned box around the four points, with the smallest Y as top. Example:
                // (10,20), (50,20), (50,32), (10,32) gives left 10, top 20, width 40, height 12.
                double left = Math.Min(Math.Min(uL.X, lL.X), Math.Min(lR.X, uR.X));
                double top = Math.Min(Math.Min(uL.Y, lL.Y), Math.Min(lR.Y, uR.Y));
                double right = Math.Max(Math.Max(uL.X, lL.X), Math.Max(lR.X, uR.X));
                double bottom = Math.Max(Math.Max(uL.Y, lL.Y), Math.Max(lR.Y, uR.Y));

                return new PdfVisualRectangle(left, top, right - left, bottom - top);
            }
        }

        /// <summary>
        /// Returns System.String containing the found text.
        /// </summary>
        /// <returns>System.String containing the found text.</returns>
        public override string ToString()
        {
            return this.text;
        }
    } // End public class PdfTextSearchResult 
}
