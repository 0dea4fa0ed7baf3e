/*
 * Holds one wrapped line and its measured rectangle; the constructor and setters are internal, so
 * outside the assembly it is read-only.
 */
using Mivoza.Pdf.Graphics.Text;

namespace Mivoza.Pdf.Graphics.Text
{
   public class PdfTextLine
   {
      private string text;
      private PdfVisualRectangle position;

      internal PdfTextLine(string text, PdfVisualRectangle position)
      {
         this.text = text;
         this.position = position;
      }

      public string Text
      {
         get { return this.text; }
         internal set { this.text = value; }
      }

      public PdfVisualRectangle Rectangle
      {
         get { return this.position; }
         internal set { this.position = value; }
      }
   }
}
