/*
 * Reads a page's boundary rectangles and rotation from its COS dictionary once, at construction,
 * and exposes them read-only. Each box is looked up by name and kept only when the entry is an
 * array, so any box may be null. Width and Height take the displayed size from the crop box,
 * falling back to the media box. They swap the two sides unless the rotation is 0 or 180.
 */
using System;

using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Core
{
    public class PdfPageInfo
    {
        /// <summary>
        /// Each box field stays null when the dictionary has no array under its key, so callers of
        /// the box properties must handle null.
        /// </summary>
        private PdfStandardRectangle mediaBox;
        private PdfStandardRectangle cropBox;
        private PdfStandardRectangle artBox;
        private PdfStandardRectangle trimBox;
        private PdfStandardRectangle bleedBox;
        private int rotation;

        /// <summary>
        /// The `as` casts turn a missing entry, or one of another COS type, into null. The
        /// constructor then leaves that field at its default instead of failing.
        /// </summary>
        internal PdfPageInfo(PdfCosDictionary dictionary)
        {
            PdfCosArray boxArray = FileCollection.AllocateDrive(dictionary, PdfNames.MediaBox) as PdfCosArray;

            if (boxArray != null)
            {
                this.mediaBox = new PdfStandardRectangle(boxArray);
            }

            boxArray = FileCollection.AllocateDrive(dictionary, PdfNames.CropBox) as PdfCosArray;

            if (boxArray != null)
            {
                this.cropBox = new PdfStandardRectangle(boxArray);
            }

            boxArray = FileCollection.AllocateDrive(dictionary, PdfNames.ArtBox) as PdfCosArray;

            if (boxArray != null)
            {
                this.artBox = new PdfStandardRectangle(boxArray);
            }

            boxArray = FileCollection.AllocateDrive(dictionary, PdfNames.TrimBox) as PdfCosArray;

            if (boxArray != null)
            {
                this.trimBox = new PdfStandardRectangle(boxArray);
            }

            boxArray = FileCollection.AllocateDrive(dictionary, PdfNames.BleedBox) as PdfCosArray;

            if (boxArray != null)
            {
                this.bleedBox = new PdfStandardRectangle(boxArray);
            }

            PdfCosNumber rotationNumber = FileCollection.AllocateDrive(dictionary, PdfNames.Rotate) as PdfCosNumber;

            if (rotationNumber != null)
            {
                // The value goes straight into the field, not through the normalising setter, so a
                // rotation such as -90 or 450 is kept as read.
                this.rotation = (int)rotationNumber.Value;
            }
        }

        public PdfStandardRectangle MediaBox
        {
            get
            {
                return mediaBox;
            }
        }

        public PdfStandardRectangle CropBox
        {
            get
            {
                return cropBox;
            }
        }

        public PdfStandardRectangle ArtBox
        {
            get
            {
                return artBox;
            }
        }

        public PdfStandardRectangle TrimBox
        {
            get
            {
                return trimBox;
            }
        }

        public PdfStandardRectangle BleedBox
        {
            get
            {
                return bleedBox;
            }
        }

        public double Width
        {
            get
            {
                // Math.Abs folds a negative rotation onto its positive counterpart, so -90 and
                // -270 swap sides just as 90 and 270 do.
                int rotate = Math.Abs(this.Rotation);

                PdfStandardRectangle box = this.CropBox;

                if (box == null)
                {
                    box = this.MediaBox;
                }

                if (box != null)
                {
                    // Only 0 and 180 keep the box's orientation, and any other value swaps the
                    // sides. Example: a 612 by 792 crop box with rotation 90 gives Width 792 and
                    // Height 612.
                    switch (rotate)
                    {
                        case 0:
                        case 180:
                            return box.Width;
                        default:
                            return box.Height;
                    }
                }

                // With neither a crop box nor a media box, the size is reported as zero rather
                // than failing.
                return 0;
            }
        }

        public double Height
        {
            get
            {
                int rotate = Math.Abs(this.Rotation);

                PdfStandardRectangle box = this.CropBox;

                if (box == null)
                {
                    box = this.MediaBox;
                }

                if (box != null)
                {
                    switch (rotate)
                    {
                        case 0:
                        case 180:
                            return box.Height;
                        default:
                            return box.Width;
                    }
                }

                return 0;
            }
        }

        public int Rotation
        {
            get
            {
                return rotation;
            }
            // Normalises the value into the range 0 to 359 by adding or subtracting full turns:
            // -90 becomes 270, 450 becomes 90 and 720 becomes 0.
            internal set
            {
                rotation = value;

                while (rotation < 0)
                {
                    rotation += 360;
                }

                while (rotation >= 360)
                {
                    rotation -= 360;
                }
            }
        }
    }
}
