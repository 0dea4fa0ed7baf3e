/*
 * Base class for image encoders, holding pixel dimensions, bits per component and a PdfStream
 * source, all readable and writable through properties. Encode is virtual and empty here, so a
 * subclass must override it to write anything to the output stream. Every member is hidden from
 * editor browsing.
 */
using Mivoza.Pdf.Core;
using System.ComponentModel;
using System.IO;

namespace Mivoza.Pdf.Imaging
{
   [EditorBrowsable(EditorBrowsableState.Never)] 
   public class ImageEncoder
   {
      protected int width;
      protected int height;
      /// <summary>
      /// The constructor does not set this field; it stays 0 until BitsPerComponent is assigned.
      /// </summary>
      protected int bitsPerComponent;
      protected PdfStream input;

      [EditorBrowsable(EditorBrowsableState.Never)] 
      public ImageEncoder(int width, int height, PdfStream input)
      {
         this.width = width;
         this.height = height;
         this.input = input;
      }

      [EditorBrowsable(EditorBrowsableState.Never)] 
      public int Width
      {
         get { return this.width; }
         set { this.width = value; }
      }

      [EditorBrowsable(EditorBrowsableState.Never)] 
      public int Height
      {
         get { return this.height; }
         set { this.height = value; }
      }

      [EditorBrowsable(EditorBrowsableState.Never)] 
      public int BitsPerComponent
      {
         get { return this.bitsPerComponent; }
         set { this.bitsPerComponent = value; }
      }

      [EditorBrowsable(EditorBrowsableState.Never)] 
      public PdfStream Input
      {
         get { return this.input; }
         set { this.input = value; }
      }

      /// <summary>
      /// On the base class this writes nothing to outputStream.
      /// </summary>
      [EditorBrowsable(EditorBrowsableState.Never)] 
      virtual public void Encode(Stream outputStream)
      {}
   }
}
