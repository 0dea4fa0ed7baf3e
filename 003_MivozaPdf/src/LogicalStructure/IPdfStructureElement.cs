namespace Mivoza.Pdf.LogicalStructure
{
    /// <summary>
    /// Marks the objects that can stand as the root of a structure tree: a
    /// <see cref="PdfStructureElement"/> or a <see cref="PdfStructureElementCollection"/>.
    /// </summary>
    public interface IPdfStructureElement
    {
    }
}
