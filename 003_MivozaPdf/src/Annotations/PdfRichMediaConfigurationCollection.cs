namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// The configurations of a rich media content; the collection is kept in step with the /Configurations array of its
    /// dictionary.
    /// </summary>
    public class PdfRichMediaConfigurationCollection : PdfRichMediaCollection<PdfRichMediaConfiguration>
    {
        /// <summary>
        /// Loads the configurations already in the dictionary; their assets are resolved against the
        /// shared asset collection.
        /// </summary>
        internal PdfRichMediaConfigurationCollection(PdfRichMediaContent owner, PdfRichMediaAssetCollection assets)
            : base(owner.CheckView, "/Configurations",
                itemDictionary => new PdfRichMediaConfiguration(itemDictionary, assets), item => item.DisconnectServer)
        {
        }
    }
}
