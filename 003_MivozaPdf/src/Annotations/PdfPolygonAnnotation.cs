using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// Represents a polygon annotation: a closed shape through its vertices (/Vertices).
    /// </summary>
    public class PdfPolygonAnnotation : PdfPolylineAnnotation
    {
        /// <summary>
        /// Initializes a new instance of the PdfPolygonAnnotation class.
        /// </summary>
        public PdfPolygonAnnotation()
            : base("/Polygon", PdfAnnotationType.Polygon)
        {
        }

        internal PdfPolygonAnnotation(PdfCosDictionary dictionary)
            : base(dictionary, PdfAnnotationType.Polygon)
        {
        }

        /// <summary>
        /// Gets or sets the fill color (/IC).
        /// </summary>
        public PdfColor InteriorColor
        {
            get { return AnnotationColor.Read(OpenBookmark[PdfNames.IC] as PdfCosArray); }
            set { OpenBookmark[PdfNames.IC] = AnnotationColor.Write(value, "InteriorColor"); }
        }
    }
}
