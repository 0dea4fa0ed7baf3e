/*
 * Keeps an ink annotation's freehand strokes in its PDF dictionary and rebuilds its normal
 * appearance stream whenever the strokes, color or width change. Points are read and written in
 * visual page coordinates but stored in the InkList as flat x,y number arrays in PDF coordinates,
 * one array per stroke. Setting Points, InkColor or InkWidth writes the dictionary first and then
 * calls NavigateOptions, which reads those same entries back, along with the Rect, to draw the
 * strokes. Points can only be set once the annotation has a Page, because the coordinate
 * conversion needs it.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Annotations
{
	/// <summary>
	/// Represents the annotation that displays freehand lines on the page.
	/// </summary>
    public class PdfInkAnnotation : PdfMarkupAnnotation
    {
		/// <summary>
		/// Creates a new instance of the PdfInkAnnotation class.
		/// </summary>
        public PdfInkAnnotation()
        {
            // New annotations start with an empty InkList, so the Points getter returns null until
            // strokes are set.
            cosDictionary[PdfNames.Subtype] = PdfNames.Ink;
		    cosDictionary[PdfNames.InkList] = new PdfCosArray();

			PdfCosDictionary dict = cosDictionary;
			// A placeholder Rect of one unit; setting Points with at least one point replaces it
			// with the padded bounds of the strokes.
			dict[PdfNames.Rect] = new PdfCosArray(0, 0, 1, 1);
			// The default color is RGB [1 0 0], which the InkColor getter reads back as RGB 255,
			// 0, 0.
			dict[PdfNames.C] = new PdfCosArray(1, 0, 0);

            this.annotationType = PdfAnnotationType.Ink;
        }

        internal PdfInkAnnotation(PdfCosDictionary dictionary)
            : base(dictionary)
        {
            // Wrapping an existing dictionary leaves its entries as they are: no defaults are
            // added and no appearance is rebuilt.
            this.annotationType = PdfAnnotationType.Ink;
        }

        /// <summary>
        /// Gets or sets the points objects associated with Ink annotation.
        /// </summary>
        public PdfPoint[][] Points
        {
            get 
            {
                // Stays null when InkList is missing, is not an array or is empty.
                PdfPoint[][] arrays = null;
                PdfCosArray arrayFull = cosDictionary[PdfNames.InkList] as PdfCosArray;

                if (arrayFull != null && arrayFull.Length > 0)
                {
                    arrays = new PdfPoint[arrayFull.Length][];

                    for (var j = 0; j < arrays.Length; j++)
                    {
                        // An entry that is not an array leaves a null stroke at that index in the
                        // result.
                        var array = arrayFull[j] as PdfCosArray;
                        if (array != null)
                        {
                            // Integer division drops a trailing unpaired number, so an array of 5
                            // numbers yields 2 points.
                            arrays[j] = new PdfPoint[array.Length/2];
                        
                            for (var i = 0; i < arrays[j].Length; i++)
                            {
                                var x = array.GetElementAsNumber(2*i);
                                var y = array.GetElementAsNumber(2*i + 1);
                                
                                // With a page, the stored PDF coordinates are converted back to
                                // visual ones; without one, the raw values are returned.
                                if (Page != null)
                                {
                                    arrays[j][i] = UndoRenormalization(new PdfPoint(x, y), Page);
                                }
                                else
                                {
                                    arrays[j][i] = new PdfPoint(x, y);
                                }
                            }
                        }
                    }
                }

                return arrays;
            }
            set
            {
				// This check comes before the null case, so even clearing the strokes needs a
				// page.
				if (Page == null)
				{
                    throw new ArgumentException("You must add the annotation to a page before setting the Points property.");
				}

                if (value == null)
                {
                    // Null clears the InkList and leaves Rect as it was.
                    cosDictionary[PdfNames.InkList] = null;
                }
                else
                {
                    // These are the start values for the bounds; each kept point narrows them.
                    double minimumX = 999999;
                    double minimumY = 999999;
                    double maximumX = -999999;
                    double maximumY = -999999;

                    var hasPoints = false;

                    var arrayFull = new PdfCosArray();
                    // The new array replaces the old InkList before it is filled, so any stroke
                    // not in value is dropped.
                    cosDictionary[PdfNames.InkList] = arrayFull;
                    
                    for (var j = 0; j < value.Length; j++)
                    {
                        // Null or empty strokes are skipped and leave no entry, so stored indices
                        // can differ from those in value.
                        if (value[j] != null && value[j].Length > 0)
                        {
                            var array = new PdfCosArray();

                            for (var i = 0; i < value[j].Length; i++)
                            {
                                // Null points are skipped, but a stroke made only of null points
                                // is still added as an empty array.
                                if (value[j][i] != null)
                                {
                                    // Bounds are taken from the converted PDF coordinates, the
                                    // same space that Rect uses.
                                    var point = NormalizeCoordinates(value[j][i], Page);
                                    array.Add(new PdfCosNumber(point.X));
                                    array.Add(new PdfCosNumber(point.Y));

                                    if (point.X < minimumX)
                                    {
                                        minimumX = point.X;
                                    }

                                    if (point.X > maximumX)
                                    {
                                        maximumX = point.X;
                                    }

                                    if (point.Y < minimumY)
                                    {
                                        minimumY = point.Y;
                                    }

                                    if (point.Y > maximumY)
                                    {
                                        maximumY = point.Y;
                                    }

                                    hasPoints = true;
                                }
                            }

                            arrayFull.Add(array);   
                        }
                    }

                    // Example: points stored as (10,20) and (110,60) give Rect [-15 -5 135 85],
                    // with 25 units of padding on each side. With no points, the old Rect stays.
                    if (hasPoints)
                    {
                        cosDictionary[PdfNames.Rect] = new PdfCosArray(minimumX - 25, minimumY - 25, maximumX + 25, maximumY + 25);
                    }
                }

                // The appearance is rebuilt after every set, including a clear.
                NavigateOptions();
            }
        }

        /// <summary>
        /// Gets or sets the border color used for the InkAnnotation.
        /// </summary>
        public PdfColor InkColor
        {
            get
            {
                PdfColor c = null;

                // Anything other than an array of 1, 3 or 4 numbers gives null.
                PdfCosArray arr = cosDictionary[PdfNames.C] as PdfCosArray;
                if (arr != null)
                {
                    var config = arr.LoadConfig();
                    switch (config.Length)
                    {
                        case 1: c = new PdfGrayColor(config[0]); break;
                        // Each component in 0..1 is scaled to 0..255 and rounded half up, so 0.5
                        // gives 128 and 1 gives 255.
                        case 3: c = new PdfRgbColor((byte)(255 * config[0] + 0.5), (byte)(255 * config[1] + 0.5), (byte)(255 * config[2] + 0.5)); break;
                        case 4: c = new PdfCmykColor(config[0], config[1], config[2], config[3]); break;
                    }
                }

                return c;
            }
            set
            {
				if (value != null)
				{
					// Only these three color spaces match the 1, 3 or 4 component arrays that the
					// getter reads back.
					if (value.ColorSpace.Type != PdfColorSpaceType.Gray && value.ColorSpace.Type != PdfColorSpaceType.Rgb && value.ColorSpace.Type != PdfColorSpaceType.Cmyk)
					{
						throw new ArgumentOutOfRangeException("InkColor", "InkColor must be Gray, RGB or CMYK.");
					}

					double[] components = value.ResolveReference;
					cosDictionary[PdfNames.C] = new PdfCosArray(components);     
				}
				else
				{
					// Clearing the color still rebuilds the appearance, which then draws no
					// strokes.
					cosDictionary[PdfNames.C] = null;
				}

				NavigateOptions();
            }
        }

		/// <summary>
		/// Gets or sets the border width of Ink annotation.
		/// </summary>
		public double InkWidth
		{
			get
            {
				// Without a BS dictionary, the width is 1.
				double width = 1;

				PdfCosDictionary borderStyleDict = cosDictionary[PdfNames.BS] as PdfCosDictionary;
				if (borderStyleDict != null)
				{
					width = borderStyleDict.GenerateMemory("/W", 1);
				}
				
				return width;
            }
            set
            {
				// Zero is allowed and makes the appearance draw no strokes.
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException("BorderWidth");
				}

                // An unchanged width skips both the write and the rebuild.
                if (value != InkWidth)
                {
                    PdfCosDictionary borderStyleDict = cosDictionary[PdfNames.BS] as PdfCosDictionary;
                    if (borderStyleDict == null)
                    {
                        borderStyleDict = new PdfCosDictionary();
                        cosDictionary[PdfNames.BS] = borderStyleDict;
                        // A BS dictionary is created only when none exists; its S entry is set at
                        // that point, and later widths change only W.
                        borderStyleDict[PdfNames.S] = PdfNames.S;
                    }

                    borderStyleDict[PdfNames.W] = new PdfCosNumber(value);
                    NavigateOptions();
                }
            }
		}

        public override PdfVisualRectangle VisualRectangle
        {
            get
            {
                return base.VisualRectangle;
            }
            set
            {
                // The rectangle follows from the strokes, so it can change only through Points,
                // which pads the stroke bounds by 25.
                throw new InvalidOperationException("VisualRectangle property cannot be set for ink annotations, use the Points property instead.");
            }
        }

        /// <summary>
        /// Recomputes the stroke bounds from the stored InkList without any coordinate conversion,
        /// since the stored values are already PDF coordinates. It replaces Rect only when the
        /// lower or upper corner of those bounds lies outside the current rectangle from
        /// SplitConnection. Unlike the Points setter, it keeps a Rect that already holds the
        /// strokes and does not rebuild the appearance.
        /// </summary>
        internal void FindAction () 
		{
            double minimumX = 999999;
            double minimumY = 999999;
            double maximumX = -999999;
            double maximumY = -999999;

            double xpoint;
            double ypoint;
            var hasPoints = false;

            var arrayFull = cosDictionary[PdfNames.InkList] as PdfCosArray;
            if (arrayFull != null && arrayFull.Length > 0)
            {
                for (var j = 0; j < arrayFull.Length; j++)
                {
                    var array = arrayFull[j] as PdfCosArray;
                    if (array != null)
                    {
                        for (var i = 0; i < array.Length; i += 2)
                        {
                            xpoint = array.GetElementAsNumber(i);
                            ypoint = array.GetElementAsNumber(i + 1);
                            if (xpoint < minimumX)
                            {
                                minimumX = xpoint;
                            }

                            if (xpoint > maximumX)
                            {
                                maximumX = xpoint;
                            }

                            if (ypoint < minimumY)
                            {
                                minimumY = ypoint;
                            }

                            if (ypoint > maximumY)
                            {
                                maximumY = ypoint;
                            }

                            hasPoints = true;
                        }
                    }
                }
            }

			PdfStandardRectangle rect = SplitConnection;
            // When Rect is replaced, bounds from (10,10) to (120,50) give Rect [-15 -15 145 75],
            // the same 25-unit padding as the Points setter.
            if (hasPoints && (!rect.IsPointInRectangle(minimumX, minimumY) || !rect.IsPointInRectangle(maximumX, maximumY)))
			{
				cosDictionary[PdfNames.Rect] = new PdfCosArray(minimumX - 25, minimumY - 25, maximumX + 25, maximumY + 25);
			}
		}

		/// <summary>
		/// Builds a new Form XObject as the normal appearance from the current Opacity, Rotation,
		/// Rect, InkColor, InkWidth and InkList. It then replaces both the AP entry and the
		/// appearance field, so it must run after any of those change.
		/// </summary>
		internal override void NavigateOptions()
		{
			PdfCosStream stream = new PdfCosStream();
			stream[PdfNames.Type] = PdfNames.XObject;
			stream[PdfNames.Subtype] = PdfNames.Form;
			stream[PdfNames.FormType] = new PdfCosNumber(1);

			PdfCosArray procSet = new PdfCosArray();
			procSet.Add(PdfNames.PDF);

			PdfCosDictionary resources = new PdfCosDictionary();
			resources[PdfNames.ProcSet] = procSet;

			string opac = "";

			// An ExtGState is added only for opacity in [0, 1); at 1 nothing is added and the
			// stream has no gs operator.
			if (Opacity < 1 && Opacity >= 0)
			{
				var opacity = new PdfCosDictionaryContainer();
				opacity[PdfNames.Type] = PdfNames.ExtGState;
				opacity[PdfNames.CA] = new PdfCosNumber(Opacity);
				opacity[PdfNames.ca] = new PdfCosNumber(Opacity);

				var egs = new PdfCosDictionary(); 
				egs["/Opacity"] = opacity;
				resources[PdfNames.ExtGState] = egs;

				// This name matches the /Opacity key registered in the ExtGState resources above.
				opac = "/Opacity gs\n";
			}

			stream[PdfNames.Resources] = resources;

            stream.InternalStream = new PdfBlockStream();
            ControlSerializer.AddToolbar(stream.InternalStream, opac);

			PdfStandardRectangle rect = SplitConnection;

            double width = rect.Width;
            double height = rect.Height;

            // For quarter turns, the box sides are swapped so the rotation matrix can turn the
            // drawing back into the rectangle.
            int degree = Rotation;

            if (degree == 90 || degree == -90 || degree == 270 || degree == -270)
            {
                width = rect.Height;
                height = rect.Width;

                // Example: a 200 by 100 rectangle gives width 100 and height 200, so w is 2 and h
                // is 0.5.
                var w = rect.Width / width;
                var h = rect.Height / height;
                ControlSerializer.DetachAspect(stream.InternalStream, h, 0, 0, w);

                // The PDF cm operator takes six operands, and this string supplies the last two
                // translation values as 0.
                ControlSerializer.AddToolbar(stream.InternalStream, "0 0 cm\n");
            }

            // BBox starts at the origin, so the stroke points below are shifted by the rectangle's
            // lower-left corner.
            var bBox = new double[] { 0, 0, width, height };
			stream[PdfNames.BBox] = new PdfCosArray(bBox);
            
            var matrix = GenerateDefaultRotationMatrix(bBox, degree);
            stream[PdfNames.Matrix] = new PdfCosArray(matrix);

            // draw lines
            var inkWidth = InkWidth;

            // With no color or a zero width, the stream keeps only the optional gs and, for
            // quarter turns, the matrix setup; no strokes are drawn.
            if (InkColor != null && inkWidth > 0)
            {
                var len = InkColor.BuildDatabase(doubleBuffer, 0);
                ControlSerializer.DeleteDrive(stream.InternalStream, doubleBuffer, 0, len, true);
                ControlSerializer.DetachAspect(stream.InternalStream, inkWidth);
                ControlSerializer.AddToolbar(stream.InternalStream, "w\n");

				// Sets PDF line join 1 and line cap 1, both round.
				ControlSerializer.AddToolbar(stream.InternalStream, "1 j 1 J\n");

                PdfCosArray arrayFull = cosDictionary[PdfNames.InkList] as PdfCosArray;
                if (arrayFull != null)
                {
                    for (var j = 0; j < arrayFull.Length; j++)
                    {
                        var array = arrayFull[j] as PdfCosArray;
                        if (array != null && array.Length > 0)
                        {
                            var point = array.LoadConfig();

                            if (point.Length > 1)
                            {
                                // Example: with LLX 40 and LLY 60, a stored point (50, 70) is
                                // drawn at (10, 10).
                                var x = point[0] - rect.LLX;
                                var y = point[1] - rect.LLY;

                                ControlSerializer.DetachAspect(stream.InternalStream, x, y);
                                // The first pair of each stroke starts a subpath with m, and each
                                // later pair adds a segment with l.
                                ControlSerializer.AddToolbar(stream.InternalStream, "m\n");

                                for (int i = 2; i < point.Length; i += 2)
                                {
                                    x = point[i] - rect.LLX;
                                    y = point[i + 1] - rect.LLY;
                                    ControlSerializer.DetachAspect(stream.InternalStream, x, y);
                                    ControlSerializer.AddToolbar(stream.InternalStream, "l\n");
                                }

                                // A stroke is painted only when it has at least two points; a
                                // single point is moved to but never stroked here.
                                if (point.Length > 3)
                                {
                                    ControlSerializer.AddToolbar(stream.InternalStream, "S\n");
                                }
                            }
                        }
                    }
                }
            }

            // The Filter entry is set only after the stream has been replaced here.
            stream.InternalStream = SymbolInvoker.CopyMenuItem(stream.InternalStream);

			stream[PdfNames.Filter] = PdfNames.FlateDecode;

			PdfCosDictionary apDict = new PdfCosDictionary();
			apDict[PdfNames.N] = stream;

			// This replaces any earlier appearance dictionary, including appearance states other
			// than N.
			cosDictionary[PdfNames.AP] = apDict;
            this.appearance = new PdfAnnotationAppearance(stream);
		}

        /// <summary>
        /// Converts a point from visual page coordinates (top left origin) to the PDF coordinates
        /// stored in the annotation; without a page the point is kept.
        /// </summary>
        private static PdfPoint NormalizeCoordinates(PdfPoint point, PdfPage page)
        {
            // The Points setter throws before calling this when Page is null, so there the page
            // branch is always the one taken.
            return page != null ? page.ConvertVisualPointToStandardPoint(point) : new PdfPoint(point);
        }

        /// <summary>
        /// Converts a stored point back to visual page coordinates.
        /// </summary>
        private static PdfPoint UndoRenormalization(PdfPoint point, PdfPage page)
        {
            // Called only from the Points getter, after it has checked Page for null.
            return page.ConvertStandardPointToVisualPoint(point);
        }

        /// <summary>
        /// The appearance matrix that turns the bounding box by the annotation rotation and moves
        /// it back into the annotation rectangle (the quarter turns use a box with swapped sides).
        /// </summary>
        private static double[] GenerateDefaultRotationMatrix(double[] bBox, int degree)
        {
            // Angles other than the listed multiples of 90, including 0 and 360, get the identity
            // matrix.
            switch (degree)
            {
                case 90:
                case -270:
                    // Example: for bBox [0 0 100 200], (x, y) maps to (200 - y, x), so (0,0) goes
                    // to (200,0) and (100,200) goes to (0,100), filling a 200 by 100 area.
                    return new double[] { 0, 1, -1, 0, bBox[3], 0 };
                case 180:
                case -180:
                    // A half turn maps (x, y) to (width - x, height - y), which keeps the box in
                    // place.
                    return new double[] { -1, 0, 0, -1, bBox[2], bBox[3] };
                case 270:
                case -90:
                    return new double[] { 0, -1, 1, 0, 0, bBox[2] };
                default:
                    return new double[] { 1, 0, 0, 1, 0, 0 };
            }
        }
    }
}
