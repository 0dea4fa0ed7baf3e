using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Pcl
{
    /// <summary>
    /// The library's own dictionary keys and marker values: the tag key of the content streams the
    /// library adds to a page, its two marker values (page content wrapper, flattened
    /// annotations), and the keys of two working entries (marked-content parents of a page, the
    /// font resource of a TrueType font) that are removed before the file is written.
    /// </summary>
    internal static class IconEditor
    {
        internal static readonly PdfCosName nameID = new PdfCosName("/MivozaPdfContent");
        internal static readonly PdfCosName uriLength = new PdfCosName("/PageContent");
        internal static readonly PdfCosName timerCount = new PdfCosName("/FlattenedAnnotations");
        internal static readonly PdfCosName currentUserData = new PdfCosName("/MivozaPdfStructureParents");
        internal static readonly PdfCosName keywordsCount = new PdfCosName("/MivozaPdfFontResource");
    }
}
