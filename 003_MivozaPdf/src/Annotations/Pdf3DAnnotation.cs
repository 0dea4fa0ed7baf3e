/*
 * Wraps a 3D annotation's dictionary and exposes its 3D stream and activation as wrapper objects.
 * A new annotation gets its subtype and annotation type set when it is constructed. One built from
 * an existing dictionary wraps whichever of the two entries hold dictionaries and leaves the other
 * fields null. The property setters keep each cached wrapper in step with its dictionary entry.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// Represents a 3D annotation. A 3D annotation (PDF 1.6) enables a 3D artwork to be imported into a PDF file.
    /// </summary>
	public class Pdf3DAnnotation : PdfAnnotation
    {
        #region Fields

        /// <summary>
        /// Cached wrappers that the getters return as they are. The dictionary is read only in the
        /// internal constructor, so entries changed directly afterwards are not seen here.
        /// </summary>
        private Pdf3DStream threeDStream;
        private Pdf3DActivation activation;

        #endregion Fields

        #region Init

        public Pdf3DAnnotation()
            : base()
        {
            this.cosDictionary[PdfNames.Subtype] = PdfNames._3D;
            this.annotationType = PdfAnnotationType._3D;
        }

        internal Pdf3DAnnotation(PdfCosDictionary nativeDictionary)
            : base(nativeDictionary)
        {
            // An entry that is missing or is not a dictionary leaves threeDStream null.
            PdfCosDictionary _3DDIct = this.cosDictionary[PdfNames._3DD] as PdfCosDictionary;
            if (_3DDIct != null)
            {
                this.threeDStream = new Pdf3DStream(_3DDIct);
            }

            PdfCosDictionary _3DAIct = this.cosDictionary[PdfNames._3DA] as PdfCosDictionary;
            if (_3DAIct != null)
            {
                this.activation = new Pdf3DActivation(_3DAIct);
            }

            this.annotationType = PdfAnnotationType._3D;
        }

        #endregion Init

        #region Properties

        /// <summary>
        /// Gets or sets 3D annotation stream.
        /// </summary>
        public Pdf3DStream Stream
        {
            get { return this.threeDStream; }
            set
            {
                // The field is updated before the entry, and the entry receives the stream's
                // GenerateBitmap value rather than the wrapper itself.
                this.threeDStream = value;
                if (this.threeDStream != null)
                    this.cosDictionary[PdfNames._3DD] = this.threeDStream.GenerateBitmap;
                else
                    this.cosDictionary[PdfNames._3DD] = null;
            }
        }

        public Pdf3DActivation Activation
        {
            get { return this.activation; }
            set
            {
                this.activation = value;
                if (this.activation != null)
                    this.cosDictionary[PdfNames._3DA] = this.activation.AddToolbar;
                else
                    this.cosDictionary[PdfNames._3DA] = null;
            }
        }

        #endregion Properties
    }
}
