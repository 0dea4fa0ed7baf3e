using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Spatial
{
    /// <summary>
    /// The PdfMeasure is the base class for all supported measurement objects.
    /// Supported measurement objects are PdfGeospatialMeasure.
    /// </summary>
    public abstract class PdfMeasure
    {
        /// <summary>
        /// Represents cos value of the object.
        /// </summary>
        protected PdfCosDictionary cosMeasure;

        /// <summary>
        /// Initializes new instance o PdfMeasure class.
        /// </summary>
        public PdfMeasure()
        {
            // Every measure starts with /Type /Measure; subclasses add their own /Subtype on top
            // of this base entry.
            this.cosMeasure = new PdfCosDictionaryContainer();
            cosMeasure[Core.PdfNames.Type] = Core.PdfNames.Measure;
        }

        /// <summary>
        /// Gets or sets associated cos dictionary.
        /// </summary>
        internal PdfCosDictionary CosDictionary
        {
            get
            {
                return this.cosMeasure;
            }

            set
            {
                this.cosMeasure = value;
            }
        }

        /// <summary>
        /// Returns null when the dictionary has no /Subtype name or its subtype is anything other
        /// than /GEO, so callers must handle a null result.
        /// </summary>
        internal static PdfMeasure CreateMeasureObject(PdfCosDictionary cosDictionary)
        {
            PdfMeasure measure = null;
            // A /Subtype entry that is not a name object, such as a string, is treated the same as
            // a missing entry.
            PdfCosName subtype = cosDictionary[Core.PdfNames.Subtype] as PdfCosName;
            if (subtype != null && subtype.Value == "/GEO")
            {
                measure = new PdfGeospatialMeasure(cosDictionary);
            }

            return measure;
        }
    }
}
