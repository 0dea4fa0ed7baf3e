using System;

namespace Mivoza.Pdf.Redaction
{
    ///<summary>
    ///Specifies PDF content redact type.
    ///</summary>
    [Flags]
    public enum PdfContentRedactType
    {
    ///<summary>
    ///Redact text.
    ///</summary>
        Text = 1,
    ///<summary>
    ///Redact images.
    ///</summary>
        Image = 2
    }
}
