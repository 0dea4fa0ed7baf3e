using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// Represents a polyline annotation: connected lines through its vertices (/Vertices).
    /// </summary>
    public class PdfPolylineAnnotation : PdfMarkupAnnotation
    {
        /// <summary>
        /// Initializes a new instance of the PdfPolylineAnnotation class.
        /// </summary>
        public PdfPolylineAnnotation()
            : this("/PolyLine", PdfAnnotationType.Polyline)
        {
        }

        internal PdfPolylineAnnotation(PdfCosDictionary dictionary)
            : this(dictionary, PdfAnnotationType.Polyline)
        {
        }

        /// <summary>
        /// For PdfPolygonAnnotation, which shares the vertices and the line color.
        /// </summary>
        private protected PdfPolylineAnnotation(string subtype, PdfAnnotationType type)
        {
            OpenBookmark[PdfNames.Subtype] = new PdfCosName(subtype);
            annotationType = type;
        }

        private protected PdfPolylineAnnotation(PdfCosDictionary dictionary, PdfAnnotationType type)
            : base(dictionary)
        {
            annotationType = type;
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
    }
}
