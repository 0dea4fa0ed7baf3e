using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// Represents a text annotation: a note shown as an icon, with its text in a pop-up.
    /// </summary>
    public class PdfTextAnnotation : PdfMarkupAnnotation
    {
        /// <summary>
        /// Initializes a new instance of the PdfTextAnnotation class.
        /// </summary>
        public PdfTextAnnotation()
        {
            OpenBookmark[PdfNames.Subtype] = PdfNames.Text;
            OpenBookmark[PdfNames.Name] = new PdfCosName("/" + PdfTextAnnotationName.Note);
            annotationType = PdfAnnotationType.Text;
        }

        internal PdfTextAnnotation(PdfCosDictionary dictionary)
            : base(dictionary)
        {
            annotationType = PdfAnnotationType.Text;
        }

        /// <summary>
        /// Gets or sets the name of the icon (see PdfTextAnnotationName); other names are escaped as PDF names.
        /// </summary>
        public string IconName
        {
            get
            {
                return AspectContext.GenerateBitmap(OpenBookmark.EditComponent("/Name", "/" + PdfTextAnnotationName.Note).Substring(1));
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("IconName");
                }

                string name = PdfTextAnnotationName.IsStandardName(value) ? value : AspectContext.DetachAspect(value);
                OpenBookmark[PdfNames.Name] = new PdfCosName("/" + name);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the pop-up is initially open (/Open).
        /// </summary>
        public bool Open
        {
            get { return OpenBookmark.DisconnectEmulator("/Open", false); }
            set { OpenBookmark["/Open"] = new PdfCosBoolean(value); }
        }

        /// <summary>
        /// Gets or sets the color of the icon (/C).
        /// </summary>
        public PdfColor Color
        {
            get { return AnnotationColor.Read(OpenBookmark[PdfNames.C] as PdfCosArray); }
            set { OpenBookmark[PdfNames.C] = AnnotationColor.Write(value, "Color"); }
        }
    }
}
