/*
 * A circle (ellipse) markup annotation that rebuilds its appearance stream whenever a drawing
 * property changes. Interior and border colors are stored in /IC and /C as 1-, 3- or 4-number
 * arrays (gray, RGB, CMYK), and border width in /BS /W. NavigateOptions uses these, together with
 * the rectangle, rotation and opacity, to write a form XObject that draws an ellipse inscribed in
 * the box from four Bézier curves. It then fills, strokes, or does both, and stores the result as
 * the normal appearance in /AP.
 */
using System;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// Represents an PdfCircleAnnotation.
    /// </summary>
    public class PdfCircleAnnotation : PdfMarkupAnnotation
    {
        /// <summary>
        /// Initialize a new instance of the PdfCircleAnnotation class.
        /// </summary>
        public PdfCircleAnnotation()
        {
            // New annotations default to a 1x1 rectangle with a red border, and an appearance is
            // generated at once.
            OpenBookmark[Core.PdfNames.Subtype] = Core.PdfNames.Circle;
            OpenBookmark[Core.PdfNames.Rect] = new Core.Cos.PdfCosArray(new double[] { 0, 0, 1, 1 });
            OpenBookmark[Core.PdfNames.C] = new Core.Cos.PdfCosArray(new double[] { 1, 0, 0 });
            annotationType = PdfAnnotationType.Circle;
            NavigateOptions();
        }

        /// <summary>
        /// The loading path does not regenerate the appearance, so the dictionary's existing /AP
        /// stays until a property changes.
        /// </summary>
        internal PdfCircleAnnotation(Core.Cos.PdfCosDictionary dictionary)
            :
            base(dictionary)
        {
            annotationType = PdfAnnotationType.Circle;
        }

        /// <summary>
        /// Gets or sets color of the annotation interior.
        /// </summary>
        public Graphics.PdfColor InteriorColor
        {
            get
            {
                Graphics.PdfColor color = null;
                Core.Cos.PdfCosArray icArray = OpenBookmark[Core.PdfNames.IC] as Core.Cos.PdfCosArray;

                if (icArray != null)
                {
                    double[] colorParams = icArray.LoadConfig();

                    // The component count selects the color type. Any other length, such as 0 or
                    // 2, yields null.
                    switch (colorParams.Length)
                    {
                        default:
                            break;
                        case 1:
                            color = new Graphics.PdfGrayColor(colorParams[0]);
                            break;
                        case 3:
                            // RGB components in 0..1 are scaled to bytes with rounding, so 0.5
                            // becomes (byte)128.0 = 128 and 1 becomes 255.
                            color = new Graphics.PdfRgbColor((byte)(255 * colorParams[0] + 0.5), (byte)(255 * colorParams[1] + 0.5), (byte)(255 * colorParams[2] + 0.5));
                            break;
                        case 4:
                            color = new Graphics.PdfCmykColor(colorParams[0], colorParams[1], colorParams[2], colorParams[3]);
                            break;
                    }
                }

                return color;
            }
            set
            {
                // The appearance is rebuilt only when != reports a change.
                if (InteriorColor != value)
                {
                    if (value != null)
                    {
                        // Only gray, RGB and CMYK can be written as a plain number array in /IC.
                        if (value.ColorSpace.Type != Graphics.PdfColorSpaceType.Gray &&
                            value.ColorSpace.Type != Graphics.PdfColorSpaceType.Rgb &&
                            value.ColorSpace.Type != Graphics.PdfColorSpaceType.Cmyk)
                        {
                            throw new ArgumentOutOfRangeException("InteriorColor", "InteriorColor must be Gray, RGB or CMYK.");
                        }

                        double[] colorParams = value.ResolveReference;
                        OpenBookmark[Core.PdfNames.IC] = new Core.Cos.PdfCosArray(colorParams);
                    }
                    else
                    {
                        // Without /IC the circle is not filled.
                        OpenBookmark[Core.PdfNames.IC] = null;
                    }

                    NavigateOptions();
                }
            }
        }

        /// <summary>
        /// Gets or sets color of the annotation border.
        /// </summary>
        public Graphics.PdfColor BorderColor
        {
            get
            {
                Graphics.PdfColor color = null;
                Core.Cos.PdfCosArray icArray = OpenBookmark[Core.PdfNames.C] as Core.Cos.PdfCosArray;

                if (icArray != null)
                {
                    double[] colorParams = icArray.LoadConfig();

                    switch (colorParams.Length)
                    {
                        default:
                            break;
                        case 1:
                            color = new Graphics.PdfGrayColor(colorParams[0]);
                            break;
                        case 3:
                            color = new Graphics.PdfRgbColor((byte)(255 * colorParams[0] + 0.5), (byte)(255 * colorParams[1] + 0.5), (byte)(255 * colorParams[2] + 0.5));
                            break;
                        case 4:
                            color = new Graphics.PdfCmykColor(colorParams[0], colorParams[1], colorParams[2], colorParams[3]);
                            break;
                    }
                }

                return color;
            }
            set
            {
                // Unlike InteriorColor, this setter rebuilds the appearance even when the value is
                // unchanged.
                if (value != null)
                {
                    if (value.ColorSpace.Type != Graphics.PdfColorSpaceType.Gray &&
                        value.ColorSpace.Type != Graphics.PdfColorSpaceType.Rgb &&
                        value.ColorSpace.Type != Graphics.PdfColorSpaceType.Cmyk)
                    {
                        throw new ArgumentOutOfRangeException("BorderColor", "BorderColor must be Gray, RGB or CMYK.");
                    }

                    double[] colorParams = value.ResolveReference;
                    OpenBookmark[Core.PdfNames.C] = new Core.Cos.PdfCosArray(colorParams);
                }
                else
                {
                    // Without /C the outline is not stroked.
                    OpenBookmark[Core.PdfNames.C] = null;
                }

                NavigateOptions();
            }
        }

        /// <summary>
        /// Gets or sets width of the annotation border.
        /// </summary>
        public double BorderWidth
        {
            get
            {
                // Width is 1 when /BS is absent or has no /W.
                double width = 1;
                Core.Cos.PdfCosDictionary dictionary = OpenBookmark[Core.PdfNames.BS] as Core.Cos.PdfCosDictionary;
                if (dictionary != null)
                {
                    width = dictionary.GenerateMemory("/W", 1);
                }
                return width;
            }
            set
            {
                // Negative widths are rejected; zero is allowed and turns the outline off.
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("BorderWidth");
                }

                if (value != BorderWidth)
                {
                    Core.Cos.PdfCosDictionary dictionary = OpenBookmark[Core.PdfNames.BS] as Core.Cos.PdfCosDictionary;
                    if (dictionary == null)
                    {
                        // A new border-style dictionary is created with style /S (solid).
                        dictionary = new Core.Cos.PdfCosDictionary();
                        OpenBookmark[Core.PdfNames.BS] = dictionary;
                        dictionary[Core.PdfNames.S] = Core.PdfNames.S;
                    }

                    dictionary[Core.PdfNames.W] = new Core.Cos.PdfCosNumber(value);
                    NavigateOptions();
                }
            }
        }

        internal override Graphics.PdfStandardRectangle SplitConnection
        {
            get
            {
                return base.SplitConnection;
            }
            set
            {
                // The appearance is regenerated after the base class stores the new rectangle.
                base.SplitConnection = value;
                NavigateOptions();
            }
        }

        /// <summary>
        /// Builds a fresh form XObject each time; nothing from the previous appearance is reused.
        /// </summary>
        internal override void NavigateOptions()
        {
            Core.Cos.PdfCosStream stream = new Core.Cos.PdfCosStream();

            stream[Core.PdfNames.Type] = Core.PdfNames.XObject;
            stream[Core.PdfNames.Subtype] = Core.PdfNames.Form;
            stream[Core.PdfNames.FormType] = new Core.Cos.PdfCosNumber(1);

            Core.Cos.PdfCosArray procSet = new Core.Cos.PdfCosArray();
            procSet.Add(Core.PdfNames.PDF);

            Core.Cos.PdfCosDictionary resources = new Core.Cos.PdfCosDictionary();
            resources[Core.PdfNames.ProcSet] = procSet;

            string preserveGraphicsState = "";

            // At full opacity no graphics state is added. Below 1, an ExtGState named /Opacity
            // sets both stroke (CA) and fill (ca) alpha and is invoked with "gs" at the start of
            // the content.
            if (Opacity < 1 && Opacity >= 0)
            {
                Core.Cos.PdfCosDictionaryContainer opacityContainer = new Core.Cos.PdfCosDictionaryContainer();
                opacityContainer[Core.PdfNames.Type] = Core.PdfNames.ExtGState;
                opacityContainer[Core.PdfNames.CA] = new Core.Cos.PdfCosNumber(Opacity);
                opacityContainer[Core.PdfNames.ca] = new Core.Cos.PdfCosNumber(Opacity);

                Core.Cos.PdfCosDictionary extGState = new Core.Cos.PdfCosDictionary();
                extGState["/Opacity"] = opacityContainer;
                resources[Core.PdfNames.ExtGState] = extGState;

                preserveGraphicsState = "/Opacity gs\r\n";
            }

            stream[Core.PdfNames.Resources] = resources;

            //pdf spec 8.10.4 - The width and height in BBox shall be the same as the width and height of the form XObject after any nonzero rotation, as specified by the Matrix entry.

            Graphics.PdfStandardRectangle box = SplitConnection;

            double aW = box.Width;
            double aH = box.Height;

            int rotation = Rotation;

            // For quarter-turn rotations the BBox swaps width and height, so the rotated form
            // still covers the rectangle. Example: a 200x100 rectangle at 90 gets BBox [0 0 100
            // 200].
            if (rotation == 90 || rotation == -90 || rotation == 270 || rotation == -270)
            {
                aW = box.Height;
                aH = box.Width;
            }

            double[] bboxConfig = new double[] { 0, 0, aW, aH };
            double[] matrix = FormConverter.DisconnectServer(bboxConfig, rotation);

            stream[Core.PdfNames.BBox] = new Core.Cos.PdfCosArray(bboxConfig);
            stream[Core.PdfNames.Matrix] = new Core.Cos.PdfCosArray(matrix);

            stream.InternalStream = new Core.PdfBlockStream();
            // The gs operator, or an empty string, is written before any drawing.
            ControlSerializer.AddToolbar(stream.InternalStream, preserveGraphicsState);

            double width = BorderWidth;

            // The paint operator is chosen by index: 0 for no paint, 1 for f (fill only), 2 for S
            // (stroke only), 3 for B (fill and stroke). A visible border sets 2 and an interior
            // adds 1, so both give B and interior alone gives f.
            string[] drawingInstructions = new string[] { "", "f", "S", "B" };

            int index = 0;

            // The border counts only when it has a color and a positive width.
            if (BorderColor != null && width > 0)
            {
                // doubleBuffer receives the color components, and the returned count says how many
                // to write. The last argument is true for the border color and false for the
                // interior color.
                int count = BorderColor.BuildDatabase(doubleBuffer, 0);
                ControlSerializer.DeleteDrive(stream.InternalStream, doubleBuffer, 0, count, true);

                index = 2;
            }

            if (InteriorColor != null)
            {
                int count = InteriorColor.BuildDatabase(doubleBuffer, 0);
                ControlSerializer.DeleteDrive(stream.InternalStream, doubleBuffer, 0, count, false);

                index++;
            }

            // Writes the line width with the w operator, only when the border is drawn.
            if (width > 0)
            {
                System.IO.Stream extensionStream = stream.InternalStream;
                ControlSerializer.DetachAspect(extensionStream, new double[] { width });
                ControlSerializer.AddToolbar(stream.InternalStream, "w\n");
            }

            // A Bézier factor of about 0.5523 lets each cubic curve approximate a quarter of the
            // ellipse.
            double k = 0.552299976348877;
            double centerX = aW / 2.0;
            double centerY = aH / 2.0;
            // The radii shrink by half the line width and one extra unit, so the stroke stays
            // inside the box. Example: a 100x60 box with width 2 gives center (50,30) and radii 48
            // and 28, so the path starts at (98,30).
            double radiusX = (aW - width) / 2.0 - 1;
            double radiusY = (aH - width) / 2.0 - 1;

            System.IO.Stream s = stream.InternalStream;

            // The path starts at the rightmost point of the ellipse.
            ControlSerializer.DetachAspect(s, new double[] 
            { 
                centerX + radiusX, centerY //move to
            });

            ControlSerializer.AddToolbar(stream.InternalStream, "m\n");

            s = stream.InternalStream;
            // The four curves run counter-clockwise: right to top, top to left, left to bottom,
            // and bottom back to right. Control points sit k times the radius from each end point.
            ControlSerializer.DetachAspect(s, new double[] 
            { 
                centerX + radiusX, centerY + radiusY * k,
                centerX + (radiusX * k), centerY + radiusY,
                centerX, centerY + radiusY
            });

            ControlSerializer.AddToolbar(stream.InternalStream, "c\n");

            s = stream.InternalStream;
            ControlSerializer.DetachAspect(s, new double[] 
            { 
                centerX - (radiusX * k), centerY + radiusY,
                centerX - radiusX, centerY + radiusY * k,
                centerX - radiusX, centerY
            });

            ControlSerializer.AddToolbar(stream.InternalStream, "c\n");

            s = stream.InternalStream;
            ControlSerializer.DetachAspect(s, new double[] 
            { 
                centerX - radiusX, centerY - radiusY * k, //p2
                centerX - (radiusX * k), centerY - radiusY, //p3
                centerX, centerY - radiusY //p4
            });

            ControlSerializer.AddToolbar(stream.InternalStream, "c\n");

            s = stream.InternalStream;
            ControlSerializer.DetachAspect(s, new double[] 
            { 
                centerX + (radiusX * k), centerY - radiusY, //p2
                centerX + radiusX, centerY - radiusY * k, //p3
                centerX + radiusX, centerY //p4
            });

            ControlSerializer.AddToolbar(stream.InternalStream, "c\n");

            // Ends the path with the chosen paint operator; at index 0 only a newline is written.
            ControlSerializer.AddToolbar(stream.InternalStream, drawingInstructions[index] + "\n");

            // The content is replaced by what CopyMenuItem returns, and the stream is tagged
            // /FlateDecode, so readers will inflate those bytes.
            stream.InternalStream = SymbolInvoker.CopyMenuItem(stream.InternalStream);

            stream[Core.PdfNames.Filter] = Core.PdfNames.FlateDecode;

            Core.Cos.PdfCosDictionary normalContainer = new Core.Cos.PdfCosDictionary();
            normalContainer[Core.PdfNames.N] = stream;

            // A new /AP dictionary holding only /N replaces any previous one. The appearance field
            // is updated to wrap the same stream.
            OpenBookmark[Core.PdfNames.AP] = normalContainer;
            appearance = new PdfAnnotationAppearance(stream);
        }
    }
}
