using System;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Content
{
    /// <summary>
    /// Represents single word and corresponding text fragments.
    /// </summary>
    public class PdfTextWord
    {
        private string text = null;
        private PdfTextFragmentCollection textFragments = null;
        private PdfPoint[] wordCorners;

        internal PdfTextWord(string text)
        {
            this.text = text;
            // All four entries stay null until TextFragments is assigned.
            this.wordCorners = new PdfPoint[4];
        }

        /// <summary>
        /// Gets text.
        /// </summary>
        public string Text
        {
            get { return this.text; }
        }

        /// <summary>
        /// Gets collection of text fragments.
        /// </summary>
        public PdfTextFragmentCollection TextFragments
        {
            get { return this.textFragments; }
            internal set
            {
                this.textFragments = value;
                // Requires at least one fragment. Corners 0 and 3 come from the first fragment and
                // corners 1 and 2 from the last, each as a new PdfPoint.
                this.wordCorners[0] = new PdfPoint(this.textFragments[0].FragmentCorners[0]);
                this.wordCorners[3] = new PdfPoint(this.textFragments[0].FragmentCorners[3]);

                this.wordCorners[1] = new PdfPoint(this.textFragments[this.textFragments.Count - 1].FragmentCorners[1]);
                this.wordCorners[2] = new PdfPoint(this.textFragments[this.textFragments.Count - 1].FragmentCorners[2]);
            }
        }

        /// <summary>
        /// Gets word bounds.
        /// </summary>
        public PdfPoint[] WordCorners
        {
            // The array is returned directly, so callers share it with this word.
            get { return this.wordCorners; }
        }

        /// <summary>
        /// Returns System.String containing the found text.
        /// </summary>
        /// <returns>System.String containing the found text.</returns>
        public override string ToString()
        {
            return this.text;
        }
    } // End public class PdfTextWord
}
