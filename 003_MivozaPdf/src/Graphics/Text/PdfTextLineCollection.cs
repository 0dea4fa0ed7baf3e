/*
 * Read-only list of the lines produced by WrapString; it wraps the given list, and only this
 * assembly can create one.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Mivoza.Pdf.Graphics.Text;

namespace Mivoza.Pdf.Graphics.Text
{
   public class PdfTextLineCollection : ReadOnlyCollection<PdfTextLine>
   {
      internal PdfTextLineCollection(IList<PdfTextLine> lines)
         :base(lines)
      {
      }
   }
}
