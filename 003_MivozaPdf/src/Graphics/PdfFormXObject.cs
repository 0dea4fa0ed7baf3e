using System.ComponentModel;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.LogicalStructure;
using Mivoza.Pdf.Pcl;
using Mivoza.Pdf.Spatial;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents FormXObject resource of the PDF file.
    /// </summary>
    public class PdfFormXObject : PdfContentStreamContainer
    {
        // =========================================================================
        // FIELDS
        // =========================================================================

        #region Fields

        private readonly PdfGraphics graphics;
        private PdfMeasure measure;
        private PdfPointData pointData;
        private PdfGroupXObject transparencyGroup;

        private PdfStructureElement structureElement;

        #endregion

        // =========================================================================
        // CONSTRUCTORS
        // =========================================================================
        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of this class with the specified dimensions.
        /// </summary>
        /// <param name="width">Width of the form XObject.</param>
        /// <param name="height">Height of the form XObject.</param>
        public PdfFormXObject(double width, double height)
            : base(new PdfCosStream())
        {
            // A new form gets a /BBox from the origin to width by height, a default ProcSet, and
            // an empty block stream as its content.
            this.contentStreamContainer[PdfNames.Type] = PdfNames.XObject;
            this.contentStreamContainer[PdfNames.Subtype] = PdfNames.Form;

            var cosBBox = new PdfCosArray(new double[] { 0, 0, width, height });
            this.contentStreamContainer[PdfNames.BBox] = cosBBox;

            var procList = new PdfCosArray();
            procList.Add(new PdfCosName("/PDF"));
            procList.Add(new PdfCosName("/Text"));
            procList.Add(new PdfCosName("/ImageB"));
            procList.Add(new PdfCosName("/ImageC"));
            var resourcesDictionary = new PdfCosDictionary();
            resourcesDictionary[PdfNames.ProcSet] = procList;
            this.contentStreamContainer[PdfNames.Resources] = resourcesDictionary;

            this.graphics = new PdfGraphics(this);
            this.graphics.AllocateDrive = this.contentStreamContainer as PdfCosStream;

            this.graphics.AllocateDrive.InternalStream = new PdfBlockStream();

            // Writes an initial operation for the full box into the new stream, so later drawing
            // follows it.
            FormConverter.IncreaseDeployment(this.graphics.AllocateDrive.InternalStream, 0, 0, width, height, 0);
        }

        /// <summary>
        /// Converts a new instance of this class from existing <see cref="PdfCosStream"/> instance.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public PdfFormXObject(PdfCosStream cosFormXObject)
            : base(cosFormXObject)
        {
            // Wraps an existing stream and sets /Subtype to /Form; /Type, /BBox and the content
            // are left as they are, and an existing /Group is read into TransparencyGroup.
            this.contentStreamContainer[PdfNames.Subtype] = PdfNames.Form;

            this.graphics = new PdfGraphics(this);
            this.graphics.AllocateDrive = this.contentStreamContainer as PdfCosStream;

            var groupDict = this.contentStreamContainer[PdfNames.Group] as PdfCosDictionary;

            if (groupDict != null)
            {
                this.transparencyGroup = PdfGroupXObject.CreateFromCosDictionary(groupDict);
            }
        }


        /// <summary>
        /// Initializes a new instance of the class with the same dimensions as the image and draws the image.
        /// </summary>
        /// <param name="image">The image object to draw.</param>
        internal PdfFormXObject(PdfImage image)
            : base(new PdfCosStream())
        {
            this.contentStreamContainer[PdfNames.Type] = PdfNames.XObject;
            this.contentStreamContainer[PdfNames.Subtype] = PdfNames.Form;

            // The box uses the image's logical size, so with the rotated orientations the drawing
            // size passed below has width and height swapped.
            double width = image.LogicalWidth;
            double height = image.LogicalHeight;

            var cosBBox = new PdfCosArray(new double[] { 0, 0, width, height });
            this.contentStreamContainer[PdfNames.BBox] = cosBBox;

            var procList = new PdfCosArray();
            procList.Add(new PdfCosName("/PDF"));
            procList.Add(new PdfCosName("/Text"));
            procList.Add(new PdfCosName("/ImageB"));
            procList.Add(new PdfCosName("/ImageC"));
            var resourcesDictionary = new PdfCosDictionary();
            resourcesDictionary[PdfNames.ProcSet] = procList;
            this.contentStreamContainer[PdfNames.Resources] = resourcesDictionary;

            this.graphics = new PdfGraphics(this);
            this.graphics.AllocateDrive = this.contentStreamContainer as PdfCosStream;

            this.graphics.AllocateDrive.InternalStream = new PdfBlockStream();

            FormConverter.IncreaseDeployment(this.graphics.AllocateDrive.InternalStream, 0, 0, width, height, 0);

            // Draw based on orientation.
            PdfImageOrientation originalImageOrientation = image.Orientation;
            // The orientation is set to TopLeft while drawing so DrawImage does not apply it a
            // second time; the stored value is put back afterwards, so the caller's image ends
            // unchanged.
            image.Orientation = PdfImageOrientation.TopLeft;

            switch (originalImageOrientation)
            {
                case PdfImageOrientation.TopLeft:
                    {
                        this.graphics.DrawImage(image, 0, 0, width, height);
                        break;
                    }
                case PdfImageOrientation.TopRight:
                    {
                        this.graphics.DrawImage(image, 0, 0, width, height, 0, PdfFlipDirection.HorizontalFlip);
                        break;
                    }
                case PdfImageOrientation.BottomRight:
                    {
                        // With a 180 degree turn the anchor is the opposite corner; for a 100 by
                        // 50 image that is the point (100, 50).
                        this.graphics.DrawImage(image, width, height, width, height, 180);
                        break;
                    }
                case PdfImageOrientation.BottomLeft:
                    {
                        // BottomLeft is a vertical flip, drawn as a 180 degree turn combined with
                        // a horizontal flip, anchored like BottomRight.
                        this.graphics.DrawImage(image, width, height, width, height, 180, PdfFlipDirection.HorizontalFlip);
                        break;
                    }
                case PdfImageOrientation.LeftTop:
                    {
                        this.graphics.DrawImage(image, width, 0, width, height, -90, PdfFlipDirection.HorizontalFlip);
                        break;
                    }
                case PdfImageOrientation.RightTop:
                    {
                        // With a quarter turn the image is drawn at height by width, anchored at x
                        // = width, so it fills the width by height box.
                        this.graphics.DrawImage(image, width, 0, height, width, -90);
                        break;
                    }
                case PdfImageOrientation.RightBottom:
                    {
                        this.graphics.DrawImage(image, 0, height, width, height, 90, PdfFlipDirection.HorizontalFlip);
                        break;
                    }
                case PdfImageOrientation.LeftBottom:
                    {
                        this.graphics.DrawImage(image, 0, height, height, width, 90);
                        break;
                    }
                // Any other orientation value is drawn upright, like TopLeft.
                default:
                    {
                        this.graphics.DrawImage(image, 0, 0, width, height);
                        break;
                    }
            }
            image.Orientation = originalImageOrientation;
        }
        #endregion

        // =========================================================================
        // METHODS
        // =========================================================================

        #region Methods
        internal override void RebuildContext()
        {
            FormConverter.IncreaseClient(this.graphics.AllocateDrive.InternalStream, 1, 0, 0, 1, 0, this.Height);
            FormConverter.IncreaseClient(this.graphics.AllocateDrive.InternalStream, 1, 0, 0, -1, 0, 0);
        }

        internal override void AllocateDeployment()
        {
            // Entries are taken as /BBox order [x0 y0 x1 y1] despite the names; this throws if
            // /BBox is missing or is not an array.
            var cosBBox = this.contentStreamContainer[PdfNames.BBox] as PdfCosArray;
            double urx = cosBBox.GetElementAsNumber(0);
            double ury = cosBBox.GetElementAsNumber(1);
            double llx = cosBBox.GetElementAsNumber(2);
            double lly = cosBBox.GetElementAsNumber(3);

            FormConverter.IncreaseDeployment(this.graphics.AllocateDrive.InternalStream, urx, ury, llx, lly, 0);
        }
        #endregion

        // =========================================================================
        // PROPERTIES
        // =========================================================================
        #region Properties


        /// <summary>
        /// Gets the form XObject content stream dictionary.
        /// </summary>
        public PdfCosDictionary CosDictionary
        {
            get
            {
                return this.contentStreamContainer;
            }
        }

        /// <summary>
        /// Gets the width of the form XObject.
        /// </summary>
        public virtual double Width
        {
            get
            {
                // Width is entry 2 minus entry 0; for [10 20 110 70] it is 100.
                var cosBBox = this.contentStreamContainer[PdfNames.BBox] as PdfCosArray;
                double urx = cosBBox.GetElementAsNumber(0);
                double llx = cosBBox.GetElementAsNumber(2);

                return llx - urx;
            }
        }

        /// <summary>
        /// Gets the height of the form XObject.
        /// </summary>
        public virtual double Height
        {
            get
            {
                // Height is entry 3 minus entry 1; for [10 20 110 70] it is 50. RebuildContext
                // depends on this value.
                var cosBBox = this.contentStreamContainer[PdfNames.BBox] as PdfCosArray;
                double ury = cosBBox.GetElementAsNumber(1);
                double lly = cosBBox.GetElementAsNumber(3);

                return lly - ury;
            }
        }

        /// <summary>
        /// Gets <see cref="PdfGraphics"/> instance for drawing.
        /// </summary>
        public PdfGraphics Graphics
        {
            get { return this.graphics; }
        }


        /// <summary>
        /// Gets or sets objects that provides information necessary to interpret the physical size associated with the page's visual media in real-world units.
        /// </summary>
        /// <remarks><see cref="PdfMeasure"/> specifies physical measurement units for the page content.</remarks>
        public PdfMeasure Measure
        {
            get
            {
                return this.measure;
            }
            // A null value removes /Measure, and any other value writes its ListAspect into the
            // dictionary.
            set
            {
                this.measure = value;

                if (this.measure != null)
                {
                    this.contentStreamContainer[PdfNames.Measure] = this.measure.CosDictionary;
                }
                else
                {
                    this.contentStreamContainer[PdfNames.Measure] = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets objects that can specify the intended purpose of the form XObject.
        /// </summary>
        /// <remarks><see cref="PdfPointData"/> specifies physical measurement units for the form XObject content.</remarks>
        public PdfPointData PointData
        {
            get
            {
                return this.pointData;
            }
            set
            {
                this.pointData = value;

                if (this.pointData != null)
                {
                    this.contentStreamContainer[PdfNames.PtData] = this.pointData.CosDictionary;
                }
                else
                {
                    this.contentStreamContainer[PdfNames.PtData] = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the group attributes dictionary. 
        /// </summary>
        /// <remarks>All transparency group XObject must specify this attribute.</remarks>
        public PdfGroupXObject TransparencyGroup
        {
            get
            {
                return this.transparencyGroup;
            }
            set
            {
                this.transparencyGroup = value;

                if (this.transparencyGroup != null)
                {
                    this.contentStreamContainer[PdfNames.Group] = this.transparencyGroup.CosDictionary;
                }
                else
                {
                    this.contentStreamContainer[PdfNames.Group] = null;
                }
            }
        }


        /// <summary>
        /// Gets or sets matrix that defines how the form XObject content space is mapped to the default coordinate space of the containing content stream.
        /// </summary>
        public PdfMatrix Matrix
        {
            get
            {
                PdfMatrix matrix = null;
                var matrixArray = this.contentStreamContainer[PdfNames.Matrix] as PdfCosArray;
                // A /Matrix that is not an array of exactly six numbers reads as null, meaning the
                // identity is implied.
                if (matrixArray != null && matrixArray.Length == 6)
                {
                    matrix = new PdfMatrix(matrixArray.LoadConfig());
                }

                return matrix;
            }
            set
            {
                if (value != null)
                {
                    // Written as [a b c d e f] in M11, M12, M21, M22, TX, TY order; null removes
                    // the key.
                    this.contentStreamContainer[PdfNames.Matrix] = new PdfCosArray(new double[] { value.M11, value.M12, value.M21, value.M22, value.TX, value.TY });
                }
                else
                {
                    this.contentStreamContainer[PdfNames.Matrix] = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets reference to the structure element containing this object.
        /// </summary>
        /// <remarks><para>Value must be null if form XObject is not part of the logical structure.</para></remarks>
        public PdfStructureElement StructureElement
        {
            get
            {
                return this.structureElement;
            }
            // This is stored only in the object and never written to the dictionary; StructParent
            // has to be set on its own.
            set
            {
                this.structureElement = value;
            }
        }
        #endregion
    }
}
