using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// Represents a polygon annotation: a closed shape through its vertices (/Vertices).
    /// </summary>
    public class PdfPolygonAnnotation : PdfMarkupAnnotation
    {
        /// <summary>
        /// Initializes a new instance of the PdfPolygonAnnotation class.
        /// </summary>
        public PdfPolygonAnnotation()
        {
            OpenBookmark[PdfNames.Subtype] = new PdfCosName("/Polygon");
            annotationType = PdfAnnotationType.Polygon;
        }

        internal PdfPolygonAnnotation(PdfCosDictionary dictionary)
            : base(dictionary)
        {
            annotationType = PdfAnnotationType.Polygon;
        }

        /// <summary>
        /// Gets or sets the vertices, in PDF page coordinates.
        /// </summary>
        public PdfPoint[] Points
        {
            get
            {
                PdfCosArray vertices = OpenBookmark["/Vertices"] as PdfCosArray;
                if (vertices == null)
                {
                    return null;
                }

                double[] values = vertices.LoadConfig();
                PdfPoint[] points = new PdfPoint[values.Length / 2];
                for (int i = 0; i < points.Length; i++)
                {
                    points[i] = new PdfPoint(values[2 * i], values[2 * i + 1]);
                }

                return points;
            }
            set
            {
                if (value == null)
                {
                    OpenBookmark["/Vertices"] = null;
                    return;
                }

                double[] values = new double[value.Length * 2];
                for (int i = 0; i < value.Length; i++)
                {
                    values[2 * i] = value[i].X;
                    values[2 * i + 1] = value[i].Y;
                }

                OpenBookmark["/Vertices"] = new PdfCosArray(values);
            }
        }

        /// <summary>
        /// Gets or sets the line color (/C).
        /// </summary>
        public PdfColor LineColor
        {
            get { return AnnotationColor.Read(OpenBookmark[PdfNames.C] as PdfCosArray); }
            set { OpenBookmark[PdfNames.C] = AnnotationColor.Write(value, "LineColor"); }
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
