/*
 * A form XObject that serves as an annotation's appearance. It is built either from a bounding-box
 * size or by wrapping an existing COS stream. Setting UpdateCondition writes a /Matrix entry,
 * derived from the stream's own /BBox, for a rotation given in degrees.
 */
namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// Represents form data object for an annotation.
    /// </summary>
    public class PdfAnnotationAppearance : Graphics.PdfFormXObject
    {
        /// <summary>
        /// Initialize a new instance of the PdfAnnotationAppearance class.
        /// </summary>
        /// <param name="width">Form data bounding box width.</param>
        /// <param name="height">Form data bounding box height.</param>
        public PdfAnnotationAppearance(double width, double height)
            :
            base(width, height)
        { }

        internal PdfAnnotationAppearance(Core.Cos.PdfCosStream stream)
            :
            base(stream)
        { }
        /// <summary>
        /// The getter always returns 0 and does not read back the stored matrix. The setter accepts
        /// multiples of 90 between -270 and 270.
        /// </summary>
        internal virtual int UpdateCondition
        {
            get
            {
                return 0;
            }
            set
            {
                // BBox is read as [x0, y0, x1, y1]. Its corners supply the translation part of
                // each matrix.
                double[] box = (ContentStreamContainer[Core.PdfNames.BBox] as Core.Cos.PdfCosArray).LoadConfig();
                double[] matrix = null;
                // Each angle gives a rotation that also shifts the box back to the origin. The
                // pairs -270/90, -180/180 and -90/270 get identical matrices. Example for 90 with
                // box [0 0 100 50]: the matrix is [0 1 -1 0 50 0], which maps (x,y) to (50-y, x),
                // so the box lands on x 0..50, y 0..100.
                switch (value)
                {
                    case -270:
                        matrix = new double[] { 0, 1, -1, 0, box[3], -box[0] };
                        break;
                    case -180:
                        matrix = new double[] { -1, 0, 0, -1, box[2], box[3] };
                        break;
                    case -90:
                        matrix = new double[] { 0, -1, 1, 0, -box[1], box[2] };
                        break;
                    case 0:
                        matrix = new double[] { 1, 0, 0, 1, -box[0], -box[1] };
                        break;
                    case 90:
                        matrix = new double[] { 0, 1, -1, 0, box[3], -box[0] };
                        break;
                    case 180:
                        matrix = new double[] { -1, 0, 0, -1, box[2], box[3] };
                        break;
                    case 270:
                        matrix = new double[] { 0, -1, 1, 0, -box[1], box[2] };
                        break;
                    default:
                        break;
                }
                ContentStreamContainer[Core.PdfNames.Matrix] = new Core.Cos.PdfCosArray(matrix);
            }
        }
    }
}
