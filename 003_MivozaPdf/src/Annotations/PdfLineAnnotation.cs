/*
 * Models a line annotation whose settings are entries in the dictionary reached through
 * OpenBookmark: /L holds the two end points, /C and /IC the line and interior colours, /BS the
 * width, /LE the two end symbols and /Rect the bounding rectangle. The colour, width, symbol and
 * point setters write their entry and then call NavigateOptions. NavigateOptions rebuilds the
 * whole normal appearance form from the current entries and stores it under /AP. The point and
 * width setters also recompute /Rect from the end points with a margin of five line widths before
 * the appearance is rebuilt. End symbols are drawn by DrawStartSymbol and DrawEndSymbol, which add
 * subpaths and return where the visible line should begin and end.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Pcl;
using System.IO;

namespace Mivoza.Pdf.Annotations
{
	/// <summary>
	/// Line annotation.
	/// </summary>
    public class PdfLineAnnotation : PdfMarkupAnnotation
    {
        /// <summary>
        /// Creates new instance of the PdfLineAnnotation class.
        /// </summary>
        public PdfLineAnnotation()
            : base()
        {
            // Every entry NavigateOptions reads has to be in place before the call at the end of
            // this constructor, so the subtype, colour, rectangle and points are all written
            // first.
            this.OpenBookmark[PdfNames.Subtype] = PdfNames.Line;

            // initialize line color with red color
            this.OpenBookmark[PdfNames.C] = new PdfCosArray(new double[] { 1, 0, 0 });

            // initialize rectangle
            this.OpenBookmark[PdfNames.Rect] = new PdfCosArray(new double[] { 0, 0, 1, 1 });

            // initialize line points
            this.OpenBookmark[PdfNames.L] = new PdfCosArray(new double[] { 0, 0, 1, 1 });

            this.annotationType = Annotations.PdfAnnotationType.Line;

            // Builds an initial appearance so a new annotation can be drawn before any property is
            // set; with no /BS the width reads as 1 and with no /LE both ends read as None.
            this.NavigateOptions();
        }

        /// <summary>
        /// Wraps an existing annotation dictionary; unlike the public constructor it writes no
        /// defaults and does not rebuild the appearance, so the stored /AP stays until a setter
        /// changes something.
        /// </summary>
        internal PdfLineAnnotation(PdfCosDictionary annotation)
            : base(annotation)
        {
            this.annotationType = Annotations.PdfAnnotationType.Line;
        }

        /// <summary>
        /// Gets or sets the color used to fill interior of the annotation. 
        /// </summary>
        /// <value>Interior color used to fill interior of the annotation.</value>
        public PdfColor InteriorColor
        {
            // Decodes /IC by its element count: 1 gives gray, 3 gives RGB, 4 gives CMYK, and any
            // other count, or a missing or non-array entry, gives null.
            get
            {
                PdfColor color = null;

                PdfCosArray colorArray = this.OpenBookmark[PdfNames.IC] as PdfCosArray;

                if (colorArray != null)
                {
                    double[] clrarr = colorArray.LoadConfig();

                    switch (clrarr.Length)
                    {
                        case 1:
                            color = new PdfGrayColor(clrarr[0]);
                            break;
                        case 3:
                            // RGB components are stored as 0..1 and scaled to bytes with rounding,
                            // e.g. 0.5 becomes (byte)(127.5 + 0.5) = 128 and 1.0 becomes 255.
                            color = new PdfRgbColor((Byte)(255.0 * clrarr[0] + 0.5), (Byte)(255.0 * clrarr[1] + 0.5), (Byte)(255.0 * clrarr[2] + 0.5));
                            break;
                        case 4:
                            color = new PdfCmykColor(clrarr[0], clrarr[1], clrarr[2], clrarr[3]);
                            break;
                        default:
                            break;
                    }
                }

                return color;
            }

            set
            {
                // The current colour is decoded fresh from /IC for this comparison; only when it
                // finds a difference is /IC written and the appearance rebuilt.
                if (this.InteriorColor != value)
                {
                    if (value != null)
                    {
                        // Only the three colour spaces the getter can decode back are accepted;
                        // any other space throws before /IC is touched.
                        if (value.ColorSpace.Type != PdfColorSpaceType.Gray &&
                            value.ColorSpace.Type != PdfColorSpaceType.Rgb &&
                            value.ColorSpace.Type != PdfColorSpaceType.Cmyk)
                            throw new ArgumentOutOfRangeException("InteriorColor", "InteriorColor must be Gray, RGB or CMYK.");

                        // The colour's component values become the /IC array, and the getter later
                        // picks the colour type from how many there are.
                        double[] vals = value.ResolveReference;

                        this.OpenBookmark[PdfNames.IC] = new PdfCosArray(vals);
                    }
                    else
                    {
                        //clear value
                        this.OpenBookmark[PdfNames.IC] = null;
                    }

                    // Rebuilding here matters because NavigateOptions decides from InteriorColor
                    // whether a fill is part of the paint operator.
                    this.NavigateOptions();
                }

            }
        }

        /// <summary>
        /// Gets or sets the line color used to draw the line.
        /// </summary>
        /// <value>Color used to draw the line.</value>
        public PdfColor LineColor
        {
            // Decodes /C exactly as InteriorColor decodes /IC: one value gray, three RGB with byte
            // rounding, four CMYK, anything else null.
            get
            {
                PdfColor color = null;

                PdfCosArray colorArray = this.OpenBookmark[PdfNames.C] as PdfCosArray;

                if (colorArray != null)
                {
                    double[] clrarr = colorArray.LoadConfig();

                    switch (clrarr.Length)
                    {
                        case 1:
                            color = new PdfGrayColor(clrarr[0]);
                            break;
                        case 3:
                            color = new PdfRgbColor((Byte)(255.0 * clrarr[0] + 0.5), (Byte)(255.0 * clrarr[1] + 0.5), (Byte)(255.0 * clrarr[2] + 0.5));
                            break;
                        case 4:
                            color = new PdfCmykColor(clrarr[0], clrarr[1], clrarr[2], clrarr[3]);
                            break;
                        default:
                            break;
                    }
                }

                return color;
            }

            set
            {
                // Unlike InteriorColor this setter has no equality check, so every assignment
                // rewrites /C and rebuilds the appearance.
                if (value != null)
                {
                    if (value.ColorSpace.Type != PdfColorSpaceType.Gray &&
                        value.ColorSpace.Type != PdfColorSpaceType.Rgb &&
                        value.ColorSpace.Type != PdfColorSpaceType.Cmyk)
                        throw new ArgumentOutOfRangeException("LineColor", "LineColor must be Gray, RGB or CMYK.");

                    double[] vals = value.ResolveReference;

                    this.OpenBookmark[PdfNames.C] = new PdfCosArray(vals);
                }
                else
                {
                    //clear value
                    this.OpenBookmark[PdfNames.C] = null;
                }

                // With a null line colour only the fill, if any, is painted, since NavigateOptions
                // adds the stroke part only when a line colour exists and the width is above zero.
                this.NavigateOptions();
            }
        }

		/// <summary>
		/// Gets or sets the border width in points that is used to draw the line. Zero value means no border. 
		/// </summary>
        public double LineWidth
        {
            // Reads /W from the /BS dictionary; with no /BS the width is 1, and 1 is also passed
            // to GenerateMemory together with the key.
            get
            {
                double width = 1;

                PdfCosDictionary bordStyle = this.OpenBookmark[PdfNames.BS] as PdfCosDictionary;

                if (bordStyle != null)
                {
                    width = bordStyle.GenerateMemory("/W", 1);
                }
 
                return width;
            }

            set
            {
                // Zero is allowed and turns stroking off in NavigateOptions; only negative widths
                // throw.
                if (value < 0)
                    throw new ArgumentOutOfRangeException("BorderWidth");

                // Compares with the stored width so an unchanged value writes nothing and does not
                // rebuild.
                if (value != this.LineWidth)
                {
                    PdfCosDictionary bordStyle = this.OpenBookmark[PdfNames.BS] as PdfCosDictionary;

                    if (bordStyle == null)
                    {
                        // A /BS dictionary is created on first use and kept in the annotation
                        // dictionary so later reads find it.
                        bordStyle = new PdfCosDictionary();
                        this.OpenBookmark[PdfNames.BS] = bordStyle;
                        bordStyle[PdfNames.S] = PdfNames.S;
                    }

                    bordStyle[PdfNames.W] = new PdfCosNumber(value);

                    //update rect arrays

                    PdfCosArray lineArray = this.OpenBookmark[PdfNames.L] as PdfCosArray;

                    // The rectangle is recomputed only when /L holds exactly four numbers;
                    // otherwise /Rect keeps its old value.
                    if (lineArray != null && lineArray.Length == 4)
                    {
                        double x1 = lineArray.GetElementAsNumber(0);
                        double y1 = lineArray.GetElementAsNumber(1);
                        double x2 = lineArray.GetElementAsNumber(2);
                        double y2 = lineArray.GetElementAsNumber(3);

                        // Reads the width back through the getter, so the margin uses the value
                        // just stored in /BS.
                        double bwidth = this.LineWidth;

                        // The box around both end points is grown by five widths on every side;
                        // arrow heads are at most five widths long and circles at most three in
                        // radius. E.g. points (10,20) and (110,60) with width 2 give [0 10 120
                        // 70].
                        this.OpenBookmark[PdfNames.Rect] = new PdfCosArray(new double[] { Math.Min(x1, x2) - (5 * bwidth), Math.Min(y1, y2) - (5 * bwidth), Math.Max(x1, x2) + (5 * bwidth), Math.Max(y1, y2) + (5 * bwidth) });
                        
                    }
                    
                    this.NavigateOptions();
                    
                }
            }
        }

        /// <summary>
        /// Gets or sets the line symbol that is drawn at the beginning of the line.  
        /// </summary>
        public PdfLineEndSymbol StartLineSymbol
        {
            // Reads the first name in /LE; a missing /LE or a name other than the four recognised
            // ones yields None.
            get
            {
                PdfLineEndSymbol symbol = PdfLineEndSymbol.None;

                PdfCosArray lineArray = this.OpenBookmark.OrderPackage("/LE", null);

                if (lineArray != null)
                {
                    // Index 0 is the start and index 1 the end, matching the indexes the two
                    // setters write.
                    PdfCosName line = lineArray[0] as PdfCosName;

                    string lineValue = line.Value;

                    if (lineValue == "/None")
                        symbol = PdfLineEndSymbol.None;
                    else if (lineValue == "/Circle")
                        symbol = PdfLineEndSymbol.Circle;
                    else if (lineValue == "/ClosedArrow")
                        symbol = PdfLineEndSymbol.ClosedArrow;
                    else if (lineValue == "/OpenArrow")
                        symbol = PdfLineEndSymbol.OpenArrow;
                }

                return symbol;
            }

            set
            {
                // Comparing with the current symbol keeps an unchanged value from creating /LE or
                // rebuilding the appearance.
                if (value != this.StartLineSymbol)
                {
                    PdfCosArray lineArray = this.OpenBookmark[PdfNames.LE] as PdfCosArray;

                    // A missing /LE is created as [/None /None] so that setting one end leaves the
                    // other end reading None.
                    if (lineArray == null)
                    {
                        lineArray = new PdfCosArray();

                        lineArray.Add(new PdfCosName("/None"));
                        lineArray.Add(new PdfCosName("/None"));

                        this.OpenBookmark[PdfNames.LE] = lineArray;
                    }
                    
                    // The enum member name becomes the PDF name, e.g. ClosedArrow is stored as
                    // /ClosedArrow, the spelling the getter compares against.
                    lineArray[0] = new PdfCosName("/" + value.ToString());

                    this.NavigateOptions();

                }
            }
        }

        /// <summary>
        /// Gets or sets the line symbol that is drawn at the end of the line.  
        /// </summary>
        public PdfLineEndSymbol EndLineSymbol
        {
            // Same decoding as StartLineSymbol but from the second name in /LE.
            get
            {
                PdfLineEndSymbol symbol = PdfLineEndSymbol.None;

                PdfCosArray lineArray = this.OpenBookmark.OrderPackage("/LE", null);

                if (lineArray != null)
                {
                    PdfCosName line = lineArray[1] as PdfCosName;

                    string lineValue = line.Value;

                    if (lineValue == "/None")
                        symbol = PdfLineEndSymbol.None;
                    else if (lineValue == "/Circle")
                        symbol = PdfLineEndSymbol.Circle;
                    else if (lineValue == "/ClosedArrow")
                        symbol = PdfLineEndSymbol.ClosedArrow;
                    else if (lineValue == "/OpenArrow")
                        symbol = PdfLineEndSymbol.OpenArrow;
                }

                return symbol;
            }

            set
            {
                if (value != this.EndLineSymbol)
                {
                    PdfCosArray lineArray = this.OpenBookmark[PdfNames.LE] as PdfCosArray;

                    if (lineArray == null)
                    {
                        lineArray = new PdfCosArray();

                        lineArray.Add(new PdfCosName("/None"));
                        lineArray.Add(new PdfCosName("/None"));

                        this.OpenBookmark[PdfNames.LE] = lineArray;
                    }

                    // Only the second element is replaced, so the start symbol is kept.
                    lineArray[1] = new PdfCosName("/" + value.ToString());

                    this.NavigateOptions();

                }
            }
        }

        /// <summary>
        /// Gets line visual rectangle that bounds the line. 
        /// </summary>
        /// <remarks>For line annotations, the value of the VisualRectangle property cannot be set. You should use the StartPoint and EndPoint properties
        /// to control the size and location of the annotation.</remarks>
        /// <exception cref="InvalidOperationException">Thrown if attempt to set value of the VisualRectangle property is made.</exception>
        public override PdfVisualRectangle VisualRectangle
        {
            get
            {
                return base.VisualRectangle;
            }
            // Setting is refused because the rectangle here is derived from the end points and the
            // width by their setters.
            set
            {
                throw new InvalidOperationException("VisualRectangle property cannot be set for line annotations, use the StartPoint / EndPoint properties instead.");
            }
        }

        /// <summary>
        /// Gets or sets the line annotation start point.
        /// </summary>
        public PdfPoint StartPoint
        {
            // Returns null when /L is missing or not four numbers; otherwise takes elements 0 and
            // 1 and, once the annotation is on a page, passes the point through
            // FileCollection.DeleteDrive with that page.
            get
            {
                PdfPoint startPoint = null;

                PdfCosArray lineArray = this.OpenBookmark[PdfNames.L] as PdfCosArray;

                if (lineArray != null && lineArray.Length == 4)
                {
                    startPoint = new PdfPoint();
                    startPoint.X = lineArray.GetElementAsNumber(0);
                    startPoint.Y = lineArray.GetElementAsNumber(1);

                    if (this.Page != null)
                    {
                        startPoint = FileCollection.DeleteDrive(startPoint, this.Page);
                    }
                }

                return startPoint;
            }

            set
            {
                // A page is needed first because the incoming point is converted with
                // FileCollection.AddToolbar against that page before it is stored.
                if (this.Page == null)
                    throw new ArgumentException("The annotation must be added to a page before setting the StartPoint property.");


                if (value == null)
                    throw new ArgumentNullException("StartPoint");


                PdfCosArray lineArray = this.OpenBookmark[PdfNames.L] as PdfCosArray;

                // A missing or malformed /L is replaced by the default (0,0)-(1,1) so the new
                // start point has an end point to pair with.
                if (lineArray == null || lineArray.Length != 4)
                {
                    lineArray = new PdfCosArray();

                    lineArray.Add(new PdfCosNumber(0));
                    lineArray.Add(new PdfCosNumber(0));
                    lineArray.Add(new PdfCosNumber(1));
                    lineArray.Add(new PdfCosNumber(1));

                    this.OpenBookmark[PdfNames.L] = lineArray;
                }



                // From here on value holds the converted point, and both /L and the rectangle use
                // it rather than the caller's coordinates.
                value = FileCollection.AddToolbar(value, this.Page);
                
                lineArray[0] = new PdfCosNumber(value.X);
                lineArray[1] = new PdfCosNumber(value.Y);

                //update rect arrays

                double x2 = lineArray.GetElementAsNumber(2);
                // The other end is read back from /L as stored, so both ends are in the same
                // converted coordinates.
                double y2 = lineArray.GetElementAsNumber(3);

                double bwidth = this.LineWidth;

                // Same padding rule as in LineWidth: the box of both ends grown by five widths on
                // each side.
                this.OpenBookmark[PdfNames.Rect] = new PdfCosArray(new double[] { Math.Min(value.X, x2) - (5 * bwidth), Math.Min(value.Y, y2) - (5 * bwidth), Math.Max(value.X, x2) + (5 * bwidth), Math.Max(value.Y, y2) + (5 * bwidth) });
                 
                this.NavigateOptions();
            }
        }

        /// <summary>
        /// Gets or sets the line annotation end point.
        /// </summary>
        public PdfPoint EndPoint
        {
            // Mirrors StartPoint using elements 2 and 3 of /L; null when /L is missing or not four
            // numbers.
            get
            {
                PdfPoint endPoint = null;

                PdfCosArray lineArray = this.OpenBookmark[PdfNames.L] as PdfCosArray;

                if (lineArray != null && lineArray.Length == 4)
                {
                    endPoint = new PdfPoint();
                    endPoint.X = lineArray.GetElementAsNumber(2);
                    endPoint.Y = lineArray.GetElementAsNumber(3);

                    if (this.Page != null)
                    {
                        endPoint = FileCollection.DeleteDrive(endPoint, this.Page);
                    }
                }

                return endPoint;
            }

            set
            {
                // Same page requirement as StartPoint, for the same conversion through
                // FileCollection.AddToolbar.
                if (this.Page == null)
                    throw new ArgumentException("The annotation must be added to a page before setting the EndPoint property.");


                if (value == null)
                    throw new ArgumentNullException("EndPoint");


                PdfCosArray lineArray = this.OpenBookmark[PdfNames.L] as PdfCosArray;

                if (lineArray == null || lineArray.Length != 4)
                {
                    lineArray = new PdfCosArray();

                    lineArray.Add(new PdfCosNumber(0));
                    lineArray.Add(new PdfCosNumber(0));
                    lineArray.Add(new PdfCosNumber(1));
                    lineArray.Add(new PdfCosNumber(1));

                    this.OpenBookmark[PdfNames.L] = lineArray;
                }

                // The converted point is what goes into /L and the rectangle below.
                value = FileCollection.AddToolbar(value, this.Page);

                lineArray[2] = new PdfCosNumber(value.X);
                lineArray[3] = new PdfCosNumber(value.Y);

                //update rect arrays
                double x1 = lineArray.GetElementAsNumber(0);
                double y1 = lineArray.GetElementAsNumber(1);

                double bwidth = this.LineWidth;

                // The rectangle pairs the new end point with the stored start point and pads by
                // five widths, as in the StartPoint setter.
                this.OpenBookmark[PdfNames.Rect] = new PdfCosArray(new double[] { Math.Min(value.X, x1) - (5 * bwidth), Math.Min(value.Y, y1) - (5 * bwidth), Math.Max(value.X, x1) + (5 * bwidth), Math.Max(value.Y, y1) + (5 * bwidth) });

                this.NavigateOptions();
            }
        }

        /// <summary>
        /// Rebuilds the normal appearance from scratch as a form XObject: resources, optional
        /// opacity state, optional rotation scaling, colours, width, end symbols and the line, then
        /// stores it under /AP /N and in the appearance field. Each call discards the previous
        /// appearance, so it has to follow any change to /L, /C, /IC, /BS or /LE to keep the
        /// drawing in step.
        /// </summary>
        internal override void NavigateOptions()
        {
            PdfCosStream an = new PdfCosStream();
            an[PdfNames.Type] = PdfNames.XObject;
            an[PdfNames.Subtype] = PdfNames.Form;
            an[PdfNames.FormType] = new PdfCosNumber(1);
            PdfCosArray procsetarr = new PdfCosArray();
            procsetarr.Add(PdfNames.PDF);
            PdfCosDictionary resdict = new PdfCosDictionary();
            resdict[PdfNames.ProcSet] = procsetarr;

            string rotMatrix = "";

            //set opacity
            if (this.Opacity < 1 && this.Opacity >= 0)
            {
                PdfCosDictionaryContainer dict = new PdfCosDictionaryContainer();
                dict[PdfNames.Type] = PdfNames.ExtGState;
                dict[PdfNames.CA] = new PdfCosNumber(this.Opacity);
                dict[PdfNames.ca] = new PdfCosNumber(this.Opacity);

                //set ext gstate dictionary
                PdfCosDictionary egsdict = new PdfCosDictionary();
                egsdict["/Opacity"] = dict;

                resdict[PdfNames.ExtGState] = egsdict;

                rotMatrix = "/Opacity gs\r\n";
            }

            an[PdfNames.Resources] = resdict;

            an.InternalStream = new PdfBlockStream();
            ControlSerializer.AddToolbar(an.InternalStream, rotMatrix);

            // Drawing coordinates are taken relative to this rectangle's lower-left corner, and
            // its size sets the BBox.
            PdfStandardRectangle r = this.SplitConnection;

            double w = r.Width;
            double h = r.Height;

            int rotation = this.Rotation;

            // For quarter turns width and height are swapped and the content is scaled: a 100 by
            // 50 rectangle at 90 degrees gets a 50 by 100 BBox, ax = 100/50 = 2 and ay = 50/100 =
            // 0.5, and these four numbers with the trailing "0 0 cm" make the operands of one cm.
            if (rotation == 90 || rotation == -90 || rotation == 270 || rotation == -270)
            {                                    
                w = r.Height;
                h = r.Width;

                double ax = r.Width / w;
                double ay = r.Height / h;

                ControlSerializer.DetachAspect(an.InternalStream, new double[] { ay, 0, 0, ax });
                ControlSerializer.AddToolbar(an.InternalStream, "0 0 cm\n");
            }

            //set bbox
            double[] bbox = new double[] { 0, 0, w, h };

            // The BBox starts at the origin, and the /Matrix set below comes from
            // FormConverter.DisconnectServer given this box and the rotation.
            an[PdfNames.BBox] = new PdfCosArray(bbox);

            //set matrix
            double[] matrix = FormConverter.DisconnectServer(bbox, rotation);

            //set matrix
            an[PdfNames.Matrix] = new PdfCosArray(matrix);


            double bwidth = this.LineWidth;

            // Indexed by paintop, which gains 2 for a stroke and 1 for a fill: stroke only gives
            // S, fill only f, both B, and neither gives an empty string.
            string[] msgs = new string[] { "", "f", "S", "B" };

            int paintop = 0;

            // The line colour counts only with a positive width, so a zero width never strokes
            // even when /C is set.
            if (this.LineColor != null && bwidth > 0)
            {
                // The colour components are built into the shared doubleBuffer from index 0, and
                // se from BuildDatabase is passed on with it; the flag is true here and false for
                // the interior colour.
                int se = this.LineColor.BuildDatabase(this.doubleBuffer, 0);
                ControlSerializer.DeleteDrive(an.InternalStream, this.doubleBuffer, 0, se, true);
                paintop += 2;
            }

            if (this.InteriorColor != null)
            {
                int se = this.InteriorColor.BuildDatabase(this.doubleBuffer, 0);
                ControlSerializer.DeleteDrive(an.InternalStream, this.doubleBuffer, 0, se, false);
                paintop++;
            }

            // The width operator is written only when positive, so a zero width leaves the line
            // width unset in this stream.
            if (bwidth > 0)
            {
                ControlSerializer.DetachAspect(an.InternalStream, new double[] { bwidth });
                ControlSerializer.AddToolbar(an.InternalStream, "w\n");
            }

            // When /L is missing or not four numbers no path is drawn, though the rest of the form
            // is still built and stored.
            PdfCosArray lineArray = this.OpenBookmark[PdfNames.L] as PdfCosArray;

            if (lineArray != null && lineArray.Length == 4)
            {
                // Shifting by the rectangle's lower-left puts the points inside the BBox that
                // starts at 0,0; e.g. point (110,60) with LLX 0 and LLY 10 becomes (110,50).
                PdfPoint startPoint = new PdfPoint(lineArray.GetElementAsNumber(0) - r.LLX, lineArray.GetElementAsNumber(1) - r.LLY);
                PdfPoint endPoint = new PdfPoint(lineArray.GetElementAsNumber(2) - r.LLX, lineArray.GetElementAsNumber(3) - r.LLY);

                // The symbols are drawn first as subpaths of the same path as the line, so the
                // single paint operator at the end strokes and fills them together with it; each
                // call returns where the visible line should stop on its side.
                PdfPoint redefinedStart = this.DrawStartSymbol(an.InternalStream, startPoint, endPoint);
                PdfPoint redefinedEnd = this.DrawEndSymbol(an.InternalStream, startPoint, endPoint);

                // The line runs between the two returned points, not the raw ends, and is closed
                // off by the paint operator chosen above.
                ControlSerializer.DetachAspect(an.InternalStream, new double[] { redefinedStart.X, redefinedStart.Y });
                ControlSerializer.AddToolbar(an.InternalStream, "m\n");
                ControlSerializer.DetachAspect(an.InternalStream, new double[] { redefinedEnd.X, redefinedEnd.Y });
                ControlSerializer.AddToolbar(an.InternalStream, "l " + msgs[paintop] + "\n");
            }

            // The content stream is replaced by what SymbolInvoker.CopyMenuItem returns before
            // /Filter /FlateDecode is declared on the form.
            an.InternalStream = SymbolInvoker.CopyMenuItem(an.InternalStream);
            an[PdfNames.Filter] = PdfNames.FlateDecode;

            // A fresh /AP holding only /N replaces any previous appearance dictionary.
            PdfCosDictionary annotd = new PdfCosDictionary();
            annotd[PdfNames.N] = an;

            this.OpenBookmark[PdfNames.AP] = annotd;
            this.appearance = new PdfAnnotationAppearance(an);
        }

        /// <summary>
        /// Draws the symbol chosen by StartLineSymbol at the start point, facing the end point, and
        /// returns where the line should begin: the start point for None and open arrows, the
        /// circle's rim for circles, the middle of the arrow's base for closed arrows.
        /// </summary>
        private PdfPoint DrawStartSymbol(Stream annotd, PdfPoint startPoint, PdfPoint endPoint)
        {
            PdfLineEndSymbol hangstyle = this.StartLineSymbol;

            PdfPoint an = null;

            switch (hangstyle)
            {
                case PdfLineEndSymbol.None:
                    an = startPoint;
                    break;
                case PdfLineEndSymbol.Circle:
                    an = this.DrawCircle(annotd, startPoint, endPoint);
                    break;
                case PdfLineEndSymbol.ClosedArrow:
                    an = this.DrawArrow(annotd, startPoint, endPoint, false);
                    break;
                case PdfLineEndSymbol.OpenArrow:
                    an = this.DrawArrow(annotd, startPoint, endPoint, true);
                    break;
            }

            return an;
        }

        /// <summary>
        /// Mirrors DrawStartSymbol for the end: the points are passed swapped so the symbol sits at
        /// the end point and faces the start.
        /// </summary>
        private PdfPoint DrawEndSymbol(Stream annotd, PdfPoint startPoint, PdfPoint endPoint)
        {
            PdfLineEndSymbol hangstyle = this.EndLineSymbol;

            PdfPoint an = null;

            switch (hangstyle)
            {
                case PdfLineEndSymbol.None:
                    an = endPoint;
                    break;
                case PdfLineEndSymbol.Circle:
                    an = this.DrawCircle(annotd, endPoint, startPoint);
                    break;
                case PdfLineEndSymbol.ClosedArrow:
                    an = this.DrawArrow(annotd, endPoint, startPoint, false);
                    break;
                case PdfLineEndSymbol.OpenArrow:
                    an = this.DrawArrow(annotd, endPoint, startPoint, true);
                    break;
            }

            return an;
        }

        private PdfPoint DrawArrow(Stream annotd, PdfPoint tipPoint, PdfPoint otherPoint, bool isOpen)
        {
            double bwidth = this.LineWidth;

            double d = Math.Sqrt(((tipPoint.X - otherPoint.X) * (tipPoint.X - otherPoint.X)) + ((tipPoint.Y - otherPoint.Y) * (tipPoint.Y - otherPoint.Y)));
            // Arrow length si is a third of the line length capped at five widths, e.g. a 100-unit
            // line with width 1 gives si = min(33.3, 5) = 5.
            double si = Math.Min(d / 3, bwidth * 5);

            // The angle is measured with Y negated, which is why y3 subtracts the sine; together
            // they move si from the tip toward the other point. Tip (0,0) and other (100,0) give
            // angle 0 and base centre (5,0).
            double an7 = Math.Atan2(tipPoint.Y - otherPoint.Y, otherPoint.X - tipPoint.X);

            double x3 = tipPoint.X + si * Math.Cos(an7);
            double y3 = tipPoint.Y - si * Math.Sin(an7);

            // The two base corners lie si/2 either side of the base centre, across the line:
            // (5,-2.5) and (5,2.5) in the example above.
            double x1 = x3 - (si / 2) * Math.Sin(an7);
            double y1 = y3 - (si / 2) * Math.Cos(an7);

            double x2 = x3 + (si / 2) * Math.Sin(an7);
            double y2 = y3 + (si / 2) * Math.Cos(an7);

            // Draws corner, tip, corner as an open V; a closed arrow adds h to close the triangle,
            // and no paint operator is written here.
            ControlSerializer.DetachAspect(annotd, new double[] { x1, y1 });
            ControlSerializer.AddToolbar(annotd, "m ");
            ControlSerializer.DetachAspect(annotd, new double[] { tipPoint.X, tipPoint.Y });
            ControlSerializer.AddToolbar(annotd, "l ");
            ControlSerializer.DetachAspect(annotd, new double[] { x2, y2 });
            ControlSerializer.AddToolbar(annotd, "l ");
            if (!isOpen)
                ControlSerializer.AddToolbar(annotd, "h ");

            // A closed arrow returns its base centre so the line stops at the triangle; an open
            // arrow returns the tip so the line runs into the V.
            PdfPoint an = isOpen ? tipPoint : new PdfPoint(x3, y3);

            return an;
        }

        private PdfPoint DrawCircle(Stream annotd, PdfPoint centerPoint, PdfPoint otherPoint)
        {
            double bwidth = this.LineWidth;

            double d = Math.Sqrt(((centerPoint.X - otherPoint.X) * (centerPoint.X - otherPoint.X)) + ((centerPoint.Y - otherPoint.Y) * (centerPoint.Y - otherPoint.Y)));
            // Circle radius si is a third of the line length capped at three widths, e.g. a
            // 100-unit line with width 2 gives min(33.3, 6) = 6.
            double si = Math.Min(d / 3, bwidth * 3);

            // Same angle convention as DrawArrow: (x3, y3) is the point on the circle's edge
            // toward the other end, returned so the line starts at the rim rather than the centre.
            double an7 = Math.Atan2(centerPoint.Y - otherPoint.Y, otherPoint.X - centerPoint.X);

            double x3 = centerPoint.X + si * Math.Cos(an7);
            double y3 = centerPoint.Y - si * Math.Sin(an7);

            double div1 = 0.5522999763488770;

            // The circle starts at its rightmost point and is built from four c segments, one per
            // quarter turn counter-clockwise, with control points offset by si times div1 from
            // each on-circle point.
            ControlSerializer.DetachAspect(annotd, new double[] { centerPoint.X + si, centerPoint.Y });
            ControlSerializer.AddToolbar(annotd, "m\n");
            ControlSerializer.DetachAspect(annotd, new double[] { centerPoint.X + si, centerPoint.Y + (si * div1), centerPoint.X + (si * div1), centerPoint.Y + si, centerPoint.X, centerPoint.Y + si });
            ControlSerializer.AddToolbar(annotd, "c\n");
            ControlSerializer.DetachAspect(annotd, new double[] { centerPoint.X - (si * div1), centerPoint.Y + si, centerPoint.X - si, centerPoint.Y + (si * div1), centerPoint.X - si, centerPoint.Y });
            ControlSerializer.AddToolbar(annotd, "c\n");
            ControlSerializer.DetachAspect(annotd, new double[] { centerPoint.X - si, centerPoint.Y - (si * div1), centerPoint.X - (si * div1), centerPoint.Y - si, centerPoint.X, centerPoint.Y - si });
            ControlSerializer.AddToolbar(annotd, "c\n");
            ControlSerializer.DetachAspect(annotd, new double[] { centerPoint.X + (si * div1), centerPoint.Y - si, centerPoint.X + si, centerPoint.Y - (si * div1), centerPoint.X + si, centerPoint.Y });
            ControlSerializer.AddToolbar(annotd, "c\n");


            return new PdfPoint(x3, y3);
        }
    }
}
