/*
 * Holds the ordered rows produced by wrapping, and sums their Ascent values into a height that
 * ignores paragraph spacing and line-spacing modes.
 */
using System.Collections.ObjectModel;

namespace Mivoza.Pdf.Pcl
{
    internal class FormattedRowCollection : Collection<FormattedRow>
    {
        internal FormattedRowCollection()
        {
        }

        internal System.Double Height
        {
            get
            {
                double height = 0;
                for (int r = 0; r < this.Count; r++)
                {
                    height += this[r].Ascent;
                }
                return height;
            }
        }
    }
}
