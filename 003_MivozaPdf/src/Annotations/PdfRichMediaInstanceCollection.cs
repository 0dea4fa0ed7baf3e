namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// The instances of a rich media configuration; the collection is kept in step with the /Instances array of its
    /// dictionary.
    /// </summary>
    public class PdfRichMediaInstanceCollection : PdfRichMediaCollection<PdfRichMediaInstance>
    {
        /// <summary>
        /// Loads the instances already in the dictionary; their assets are resolved against the
        /// shared asset collection.
        /// </summary>
        internal PdfRichMediaInstanceCollection(PdfRichMediaConfiguration owner, PdfRichMediaAssetCollection assets)
            : base(owner.DisconnectServer, "/Instances",
                itemDictionary => new PdfRichMediaInstance(itemDictionary, assets), item => item.CheckView)
        {
        }
    }
}
