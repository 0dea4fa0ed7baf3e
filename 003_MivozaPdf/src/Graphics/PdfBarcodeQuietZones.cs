namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// The blank margins around a barcode, in multiples of the barcode X dimension.
    /// </summary>
    public class PdfBarcodeQuietZones
    {
        /// <summary>
        /// Gets or sets the left quiet zone.
        /// </summary>
        public double Left { get; set; }

        /// <summary>
        /// Gets or sets the top quiet zone.
        /// </summary>
        public double Top { get; set; }

        /// <summary>
        /// Gets or sets the right quiet zone.
        /// </summary>
        public double Right { get; set; }

        /// <summary>
        /// Gets or sets the bottom quiet zone.
        /// </summary>
        public double Bottom { get; set; }
    }
}
