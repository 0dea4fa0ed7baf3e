namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Shading types (the /ShadingType entry of a shading dictionary).
    /// </summary>
    public enum PdfShadingType
    {
        Function = 1,
        Axial = 2,
        Radial = 3,
        FreeFormGouraud = 4,
        LatticeFormGouraud = 5,
        CoonsPatch = 6,
        TensorProductPatch = 7
    }
}
