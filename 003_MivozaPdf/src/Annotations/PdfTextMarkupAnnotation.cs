using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// Represents a text markup annotation: highlight, underline, squiggly underline or strike out
    /// of the text under its rectangle.
    /// </summary>
    public class PdfTextMarkupAnnotation : PdfMarkupAnnotation
    {
        /// <summary>
        /// Initializes a new highlight annotation.
        /// </summary>
        public PdfTextMarkupAnnotation()
        {
            annotationType = PdfAnnotationType.TextMarkup;
            TextMarkupType = PdfTextMarkupAnnotationType.Highlight;
        }

        internal PdfTextMarkupAnnotation(PdfCosDictionary dictionary)
            : base(dictionary)
        {
            annotationType = PdfAnnotationType.TextMarkup;
        }

        /// <summary>
        /// Gets or sets the kind of markup (the annotation subtype).
        /// </summary>
        public PdfTextMarkupAnnotationType TextMarkupType
        {
            get
            {
                switch (OpenBookmark.EditComponent("/Subtype", "/Highlight"))
                {
                    case "/Underline": return PdfTextMarkupAnnotationType.Underline;
                    case "/Squiggly": return PdfTextMarkupAnnotationType.Squiggly;
                    case "/StrikeOut": return PdfTextMarkupAnnotationType.StrikeOut;
                    default: return PdfTextMarkupAnnotationType.Highlight;
                }
            }
            set
            {
                OpenBookmark[PdfNames.Subtype] = new PdfCosName("/" + value.ToString());
            }
        }

        /// <summary>
        /// Gets or sets the markup color (/C).
        /// </summary>
        public PdfColor TextMarkupColor
        {
            get { return AnnotationColor.Read(OpenBookmark[PdfNames.C] as PdfCosArray); }
            set { OpenBookmark[PdfNames.C] = AnnotationColor.Write(value, "TextMarkupColor"); }
        }

        /// <summary>
        /// Gets or sets the quadrilaterals of the marked text (/QuadPoints, 8 numbers each, in PDF
        /// page coordinates).
        /// </summary>
        public double[] QuadPoints
        {
            get
            {
                PdfCosArray quadPoints = OpenBookmark["/QuadPoints"] as PdfCosArray;
                return quadPoints == null ? null : quadPoints.LoadConfig();
            }
            set
            {
                OpenBookmark["/QuadPoints"] = value == null ? null : new PdfCosArray(value);
            }
        }
    }
}
