/*
 * Builds and rebuilds a stamp annotation's normal appearance stream from its COS dictionary
 * entries. The constructor fills in default entries. The Opacity, Color and SplitConnection
 * setters, and the StampName setter for the standard names, call NavigateOptions. NavigateOptions
 * draws the uppercase stamp text into a form template and places it in a new appearance stream,
 * with an optional opacity graphics state. It stores that stream under /AP /N and in the
 * appearance field. Redraws happen only for names accepted by
 * PdfRubberStampAnnotationName.IsStandardName, so stamps with any other name keep their existing
 * appearance.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// Represents rubber stamp annotation.
    /// </summary>
    public class PdfRubberStampAnnotation : PdfMarkupAnnotation
    {
        #region *** Constructors ***

        /// <summary>
        /// Initializes new instance of PdfRubberStampAnnotation class.
        /// </summary>
        public PdfRubberStampAnnotation()
        {
            cosDictionary[PdfNames.Subtype] = PdfNames.Stamp;
            //initial stamp name
            cosDictionary[PdfNames.Name] = PdfNames.Draft;
            //initial rect.
            cosDictionary[PdfNames.Rect] = new PdfCosArray(new double[] { 0, 0, 1, 1 });
            //initial enclosing color
            cosDictionary[PdfNames.C] = new PdfCosArray(new double[] { 1, 0, 0 });

            annotationType = PdfAnnotationType.RubberStamp;
        }

        /// <summary>
        /// Wraps a dictionary read from a document and keeps its entries as they are; only the
        /// annotation type is set here.
        /// </summary>
        internal PdfRubberStampAnnotation(PdfCosDictionary dictionary)
            : base(dictionary)
        {
            annotationType = PdfAnnotationType.RubberStamp;
        }

        #endregion

        #region *** Methods ***

        /// <summary>
        /// Rebuilds the whole appearance on every call, replacing any earlier /AP dictionary, and
        /// marks it as standard.
        /// </summary>
        internal override void NavigateOptions()
        {
            isStandardAppearance = true;

            // A null StampName falls back to a single space, so the text passed to the template
            // and DrawString is never null.
            string stampText = (StampName ?? " ").ToUpper();

            //create template
            var font = new PdfStandardFont(PdfStandardFontFace.HelveticaBold, 10);
            // The template's size comes from font.ExitAssembly for the uppercase text together
            // with the 10-point size, so longer names give a wider template.
            PdfFormXObject formTemplate = new PdfFormXObject(font.ExitAssembly(stampText), font.Size);

            PdfStringAppearanceOptions optionsstrapp = new PdfStringAppearanceOptions();

            optionsstrapp.Font = font;
            optionsstrapp.Brush = new PdfBrush(Color);

            PdfStringLayoutOptions optionslayout = new PdfStringLayoutOptions();

            // Centring on the template's midpoint with Center/Middle alignment puts the text in
            // the middle of the template whatever its size.
            optionslayout.X = formTemplate.Width / 2;
            optionslayout.Y = formTemplate.Height / 2;
            optionslayout.HorizontalAlign = PdfStringHorizontalAlign.Center;
            optionslayout.VerticalAlign = PdfStringVerticalAlign.Middle;

            //draw stamp text
            formTemplate.Graphics.DrawString(stampText, optionsstrapp, optionslayout);
            // The template's graphics are closed here, before its content stream is referenced
            // from the appearance resources below.
            formTemplate.Graphics.CompressAndClose();

            //create appearance stream
            PdfCosStream stream = new PdfCosStream();

            stream[PdfNames.Type] = PdfNames.XObject;
            stream[PdfNames.Subtype] = PdfNames.Form;
            stream[PdfNames.FormType] = new PdfCosNumber(1);
            //A stream’s Resources entry, if any, should be an inheritable resource dictionary
            //as defined in 7.8.3, "Resource Dictionaries". 
            PdfCosDictionary formResources = new PdfCosDictionary();

            // The template is registered as the XObject named /StampText, which the ShowActivator
            // call below refers to by that name.
            formResources["/StampText"] = formTemplate.ContentStreamContainer;

            PdfCosArray procSet = new PdfCosArray();
            procSet.Add(PdfNames.PDF);

            PdfCosDictionary resources = new PdfCosDictionary();
            resources[PdfNames.ProcSet] = procSet;
            resources[PdfNames.XObject] = formResources;

            string stringOperators = "";

            // An ExtGState is added only for opacities in [0, 1). With the default of 1, or any
            // value outside that range, the stream gets no /ExtGState entry and the operator
            // string stays empty.
            if (Opacity < 1 && Opacity >= 0)
            {
                //create opacity graphics state.
                PdfCosDictionaryContainer opacityGS = new PdfCosDictionaryContainer();
                opacityGS[PdfNames.Type] = PdfNames.ExtGState;
                // CA and ca set the stroking and non-stroking alpha to the same value, so the
                // border and the text fade together.
                opacityGS[PdfNames.CA] = new PdfCosNumber(Opacity);
                opacityGS[PdfNames.ca] = new PdfCosNumber(Opacity);

                PdfCosDictionary extGState = new PdfCosDictionary();
                extGState["/Opacity"] = opacityGS;
                resources[PdfNames.ExtGState] = extGState;

                //create extra operator
                stringOperators = "/Opacity gs\r\n";
            }

            stream[PdfNames.Resources] = resources;

            stream.InternalStream = new PdfBlockStream();

            ControlSerializer.AddToolbar(stream.InternalStream, stringOperators);

            double[] localsRect = SplitConnection.ToArray();
            // The box starts at the origin and uses absolute differences, so a Rect with reversed
            // corners still gives a positive size. For example, [10, 20, 110, 60] gives [0, 0,
            // 100, 40].
            double[] currRect = new double[] { 0, 0, Math.Abs(localsRect[2] - localsRect[0]), Math.Abs(localsRect[3] - localsRect[1]) };

            // Quarter-turn rotations swap width and height. The 100 x 40 box above becomes [0, 0,
            // 40, 100] for Rotation 90 or -270, and the matrix below receives the swapped box.
            if (Rotation == 90 || Rotation == -90 || Rotation == 270 || Rotation == -270)
            {
                var temp = currRect[2];
                currRect[2] = currRect[3];
                currRect[3] = temp;
            }

            stream[PdfNames.BBox] = new PdfCosArray(currRect);
            double[] matrix = FormConverter.DisconnectServer(currRect, Rotation);
            stream[PdfNames.Matrix] = new PdfCosArray(matrix);

            // Every drawing call, including the one that shows /StampText, is inside this branch.
            // With Color null, the stream keeps only what AddToolbar wrote and gets no /Filter
            // entry.
            if (Color != null)
            {
                // The color's components are written into doubleBuffer from index 0, and the
                // returned offset bounds the slice passed to the two calls below.
                int offset = Color.BuildDatabase(doubleBuffer, 0);

                FormConverter.TestSymbol(stream.InternalStream, Color.ColorSpace.NavigateQueue);
                FormConverter.ChangeResource(stream.InternalStream, Color.ColorSpace, doubleBuffer, 0, offset);
                FormConverter.ResolveFunction(stream.InternalStream, Color.ColorSpace.NavigateQueue);
                FormConverter.ChangeToolbox(stream.InternalStream, Color.ColorSpace, doubleBuffer, 0, offset);
                FormConverter.ToggleSelection(stream.InternalStream, 1);
                // Inset by one unit on each side. For a 100 x 40 box this passes origin (1, 1) and
                // size 98 x 38.
                FormConverter.AllocateNetwork(stream.InternalStream, 1, 1, currRect[2] - 2, currRect[3] - 2, 5, 5, 0);
                FormConverter.AllocateDeployment(stream.InternalStream);
                //scale and align
                FormConverter.IncreaseClient(stream.InternalStream, 1, 0, 0, -1, 0, 10);
                // The horizontal factor leaves 8 units of the box width free, and the vertical
                // factor fills the full height. For a 100-wide box and a 46-wide template, the x
                // factor is (100 - 8) / 46 = 2.
                FormConverter.ShowActivator(stream.InternalStream, "/StampText", 4, 0, formTemplate.Width, formTemplate.Height, 0, (currRect[2] - 8) / formTemplate.Width, currRect[3] / formTemplate.Height, 1, 1);
                stream.InternalStream = SymbolInvoker.CopyMenuItem(stream.InternalStream);

                // The Filter entry is set only on this path, after the stream is replaced by the
                // result of SymbolInvoker.CopyMenuItem.
                stream[PdfNames.Filter] = PdfNames.FlateDecode;
            }

            PdfCosDictionary dict = new PdfCosDictionary();

            dict[PdfNames.N] = stream;
            // The new stream becomes the normal (/N) appearance, replacing any /AP dictionary the
            // annotation had before.
            cosDictionary[PdfNames.AP] = dict;

            appearance = new PdfAnnotationAppearance(stream);
        }

        #endregion

        #region *** Properties ***

        /// <summary>
        /// Gets or sets stamp name.
        /// </summary>
        /// <exception cref="System.ArgumentNullException">Thrown when trying to set name to null or empty string.</exception>
        public string StampName
        {
            get
            {
                // Substring(1) drops the first character of the returned name, so a returned value
                // of "/" gives an empty string.
                string name = cosDictionary.EditComponent("/Name", "/").Substring(1);
                return AspectContext.GenerateBitmap(name);
            }
            set
            {
                if (value == null || value == "")
                {
                    throw new ArgumentNullException("StampName cannot be null or empty.");
                }

                // Assigning the current name again changes nothing and triggers no redraw.
                if (value != StampName)
                {
                    // Standard names are stored as given and redrawn at once. Any other name is
                    // stored after AspectContext.DetachAspect, and its appearance is left
                    // untouched.
                    if (PdfRubberStampAnnotationName.IsStandardName(value))
                    {
                        cosDictionary[PdfNames.Name] = PdfNames.GetMatchingName("/" + value);
                        NavigateOptions();
                    }
                    else
                    {
                        cosDictionary[PdfNames.Name] = PdfNames.GetMatchingName("/" + AspectContext.DetachAspect(value));
                    }
                }
            }
        }



        /// <summary>
        /// Gets or sets annotation opacity value where 0 is completely transparent and 1 is completely opaque.
        /// </summary>
        public override double Opacity
        {
            get
            {
                return base.Opacity;
            }
            set
            {
                // An unchanged value skips the base setter and the redraw.
                if (Opacity != value)
                {
                    base.Opacity = value;

                    if (PdfRubberStampAnnotationName.IsStandardName(StampName))
                    {
                        NavigateOptions();
                    }
                }
            }
        }


        /// <summary>
        /// Gets or sets stamp enclosing line, title bar and drop shadow color. Null or undefinded color indicates no border.
        /// </summary>
        /// <exception cref="System.ArgumentOutOfRangeException">Thrown when trying to set color with color space other than Gray, RGB or CMYK.</exception>
        public PdfColor Color
        {
            get
            {
                PdfColor borderColor = null;

                var cosArray = cosDictionary[PdfNames.C] as PdfCosArray;
                if (cosArray != null)
                {
                    // The array's length decides the color space; any length other than 1, 3 or 4
                    // (an empty array included) yields null.
                    var colorArray = cosArray.LoadConfig();

                    switch (colorArray.Length)
                    {
                        case 1:
                            borderColor = new PdfGrayColor(colorArray[0]);
                            break;
                        case 3:
                            // RGB components in 0..1 are scaled to bytes and rounded, for example
                            // 0.5 gives 255 * 0.5 + 0.5 = 128.
                            borderColor = new PdfRgbColor((byte)(255 * colorArray[0] + 0.5), (byte)(255 * colorArray[1] + 0.5), (byte)(255 * colorArray[2] + 0.5));
                            break;
                        case 4:
                            borderColor = new PdfCmykColor(colorArray[0], colorArray[1], colorArray[2], colorArray[3]);
                            break;
                        default:
                            borderColor = null;
                            break;
                    }
                }

                return borderColor;
            }
            set
            {
                if (value != null)
                {
                    // Only Gray, RGB and CMYK are accepted, matching the 1-, 3- and 4-component
                    // arrays the getter can turn back into a color.
                    if (value.ColorSpace.Type != PdfColorSpaceType.Gray && value.ColorSpace.Type != PdfColorSpaceType.Rgb && value.ColorSpace.Type != PdfColorSpaceType.Cmyk)
                    {
                        throw new ArgumentOutOfRangeException("Color", "Color must be Gray, RGB or CMYK.");
                    }

                    var arr = value.ResolveReference;
                    cosDictionary[PdfNames.C] = new PdfCosArray(arr);
                }
                else
                {
                    cosDictionary[PdfNames.C] = null;
                }

                // Like the other setters, only standard stamps are redrawn, because custom stamps
                // keep their own appearance.
                if (PdfRubberStampAnnotationName.IsStandardName(StampName))
                {
                    NavigateOptions();
                }

            }
        }

        /// <summary>
        /// Setting the rectangle redraws standard stamps, because NavigateOptions derives the
        /// bounding box from SplitConnection.
        /// </summary>
        internal override PdfStandardRectangle SplitConnection
        {
            get
            {
                return base.SplitConnection;
            }
            set
            {
                base.SplitConnection = value;

                if (PdfRubberStampAnnotationName.IsStandardName(StampName))
                {
                    NavigateOptions();
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Contains standard stamp names.
    /// </summary>
    public class PdfRubberStampAnnotationName
    {
        #region *** Constants ***

        /// <summary>
        /// Approved
        /// </summary>
        public const string Approved = "Approved";
        /// <summary>
        /// As Is
        /// </summary>
        public const string AsIs = "AsIs";
        /// <summary>
        /// Confidential
        /// </summary>
        public const string Confidential = "Confidential";
        /// <summary>
        /// Departmental
        /// </summary>
        public const string Departmental = "Departmental";
        /// <summary>
        /// Draft
        /// </summary>
        public const string Draft = "Draft";
        /// <summary>
        /// Experimental
        /// </summary>
        public const string Experimental = "Experimental";
        /// <summary>
        /// Expired
        /// </summary>
        public const string Expired = "Expired";
        /// <summary>
        /// Final
        /// </summary>
        public const string Final = "Final";
        /// <summary>
        /// For Comment
        /// </summary>
        public const string ForComment = "ForComment";
        /// <summary>
        /// For Public Release
        /// </summary>
        public const string ForPublicRelease = "ForPublicRelease";
        /// <summary>
        /// Not Approved
        /// </summary>
        public const string NotApproved = "NotApproved";
        /// <summary>
        /// Not For Public Release
        /// </summary>
        public const string NotForPublicRelease = "NotForPublicRelease";
        /// <summary>
        /// Sold
        /// </summary>
        public const string Sold = "Sold";
        /// <summary>
        /// Top Secret
        /// </summary>
        public const string TopSecret = "TopSecret";

        #endregion

        #region *** Constructors ***

        /// <summary>
        /// A private constructor leaves the class usable only through its constants and static
        /// method.
        /// </summary>
        private PdfRubberStampAnnotationName()
        {
        }

        #endregion

        #region *** Methods ***

        /// <summary>
        /// Exact, case-sensitive comparison against the 14 constants above; null or any differently
        /// cased name returns false.
        /// </summary>
        internal static bool IsStandardName(string name)
        {
            return (name == Approved || name == AsIs || name == Confidential || name == Departmental || name == Draft || name == Experimental || name == Expired || name == Final || name == ForComment || name == ForPublicRelease || name == NotApproved || name == NotForPublicRelease || name == Sold || name == TopSecret);
        }

        #endregion
    }
}
