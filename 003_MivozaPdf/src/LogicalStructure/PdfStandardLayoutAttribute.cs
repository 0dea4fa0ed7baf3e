/*
 * Exposes the layout attributes of a structure element as typed properties over the dictionary
 * held in the inherited CosDictionary. The constructor tags the dictionary's O entry as Layout.
 * Each property then reads or writes its own key on every access, with nothing cached. Getters
 * tolerate a missing or wrongly typed entry by returning a fixed default. Several setters encode
 * special inputs as names such as /Auto or /Normal, which the getters then report as a number such
 * as -1. Enum properties use either explicit name tables or a "/" plus member-name write paired
 * with a ListAspect read.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
namespace Mivoza.Pdf.LogicalStructure
{
    /// <summary>
    /// The class adds no fields of its own. Every property goes to the inherited CosDictionary on
    /// each access, so a change made to that dictionary by other code is seen at the next read.
    /// </summary>
    public class PdfStandardLayoutAttribute : PdfStructureElementAttribute
    {
        public PdfStandardLayoutAttribute()
        {
            // O is set once at construction, so a new instance is tagged as a layout attribute
            // before any property is assigned. None of the other properties writes O.
            base.CosDictionary[PdfNames.O] = PdfNames.Layout;
        }

        /// <summary>
        /// The setter stores "/" plus the enum member's name, so Block is written as the name
        /// /Block. The getter hands the stored string and Block as the fallback to ListAspect, and
        /// that method decides the result for a missing or unknown name.
        /// </summary>
        public PdfStandardLayoutPlacement Placement
        {
            get
            {
                return Pcl.AspectContext.ListAspect<PdfStandardLayoutPlacement>(this.CosDictionary.GetKeyValueAsString(PdfNames.Placement, ""), PdfStandardLayoutPlacement.Block);
            }
            set
            {
                this.CosDictionary[PdfNames.Placement] = new PdfCosName("/" + value.ToString());
            }
        }

        public PdfStandardLayoutWritingMode WritingMode
        {
            get
            {
                // Starting at LeftToRightTopToBottom means a missing entry, an empty string or any
                // name not matched below yields that mode.
                PdfStandardLayoutWritingMode retval = PdfStandardLayoutWritingMode.LeftToRightTopToBottom;
                string mode = this.CosDictionary.GetKeyValueAsString(PdfNames.WritingMode, "");

                // Matching is an exact, case-sensitive string comparison that includes the leading
                // slash. The eight cases mirror the setter's table, so each value written by the
                // setter reads back unchanged.
                switch (mode)
                {
                    case "/LrTb":
                        retval = PdfStandardLayoutWritingMode.LeftToRightTopToBottom;
                        break;
                    case "/RlTb":
                        retval = PdfStandardLayoutWritingMode.RightToLeftTopToBottom;
                        break;
                    case "/TbRl":
                        retval = PdfStandardLayoutWritingMode.TopToBottomRightToLeft;
                        break;
                    case "/TbLr":
                        retval = PdfStandardLayoutWritingMode.TopToBottomLeftToRight;
                        break;
                    case "/LrBt":
                        retval = PdfStandardLayoutWritingMode.LeftToRightBottomToTop;
                        break;
                    case "/RlBt":
                        retval = PdfStandardLayoutWritingMode.RightToLeftBottomToTop;
                        break;
                    case "/BtRl":
                        retval = PdfStandardLayoutWritingMode.BottomToTopRightToLeft;
                        break;
                    case "/BtLr":
                        retval = PdfStandardLayoutWritingMode.BottomToTopLeftToRight;
                        break;
                }

                return retval;
            }
            set
            {
                // An enum value outside the eight cases, such as an integer cast to the enum, is
                // written as /LrTb.
                string mode = "/LrTb";

                switch (value)
                {
                    case PdfStandardLayoutWritingMode.LeftToRightTopToBottom:
                        mode = "/LrTb";
                        break;
                    case PdfStandardLayoutWritingMode.RightToLeftTopToBottom:
                        mode = "/RlTb";
                        break;
                    case PdfStandardLayoutWritingMode.TopToBottomRightToLeft:
                        mode = "/TbRl";
                        break;
                    case PdfStandardLayoutWritingMode.TopToBottomLeftToRight:
                        mode = "/TbLr";
                        break;
                    case PdfStandardLayoutWritingMode.LeftToRightBottomToTop:
                        mode = "/LrBt";
                        break;
                    case PdfStandardLayoutWritingMode.RightToLeftBottomToTop:
                        mode = "/RlBt";
                        break;
                    case PdfStandardLayoutWritingMode.BottomToTopRightToLeft:
                        mode = "/BtRl";
                        break;
                    case PdfStandardLayoutWritingMode.BottomToTopLeftToRight:
                        mode = "/BtLr";
                        break;
                }

                // The setter always writes a name here; it never assigns null to this entry.
                this.CosDictionary[PdfNames.WritingMode] = new PdfCosName(mode);
            }
        }

        /// <summary>
        /// The getter returns null unless the entry is an array of exactly three entries. Each
        /// component returned by LoadConfig is scaled by 255 and has 0.5 added before the byte
        /// cast, so 0.5 gives 128.0, which becomes 128, and 1.0 gives 255.5, which becomes 255.
        /// </summary>
        public PdfRgbColor BackgroundColor
        {
            get
            {
                PdfRgbColor color = null;
                PdfCosArray colorArray = this.CosDictionary[PdfNames.BackgroundColor] as PdfCosArray;
                if (colorArray != null && colorArray.Length == 3)
                {
                    double[] values = colorArray.LoadConfig();
                    color = new PdfRgbColor((byte)(255.0 * values[0] + 0.5), (byte)(255.0 * values[1] + 0.5), (byte)(255.0 * values[2] + 0.5));
                }
                return color;
            }
            set
            {
                // The getter builds a new PdfRgbColor from the stored numbers on each call.
                // Changing a returned color therefore leaves the dictionary as it was until the
                // color is assigned back through this setter. A null color assigns null to the
                // entry.
                this.CosDictionary[PdfNames.BackgroundColor] = value != null ? new PdfCosArray(value.ResolveReference) : null;
            }
        }

        /// <summary>
        /// Uses the same three-entry check, 255 scaling and null handling as BackgroundColor, under
        /// the BorderColor key.
        /// </summary>
        public PdfRgbColor BorderColor
        {
            get
            {
                PdfRgbColor color = null;
                PdfCosArray colorArray = this.CosDictionary[PdfNames.BorderColor] as PdfCosArray;
                if (colorArray != null && colorArray.Length == 3)
                {
                    double[] values = colorArray.LoadConfig();
                    color = new PdfRgbColor((byte)(255.0 * values[0] + 0.5), (byte)(255.0 * values[1] + 0.5), (byte)(255.0 * values[2] + 0.5));
                }
                return color;
            }
            set
            {
                this.CosDictionary[PdfNames.BorderColor] = value != null ? new PdfCosArray(value.ResolveReference) : null;
            }
        }

        /// <summary>
        /// Uses the same "/" plus name write and ListAspect read as Placement, with None as the
        /// fallback.
        /// </summary>
        public PdfStandardLayoutBorderStyle BorderStyle
        {
            get
            {
                return Pcl.AspectContext.ListAspect<PdfStandardLayoutBorderStyle>(this.CosDictionary.GetKeyValueAsString(PdfNames.BorderStyle, ""), PdfStandardLayoutBorderStyle.None);
            }
            set
            {
                this.CosDictionary[PdfNames.BorderStyle] = new PdfCosName("/" + value.ToString());
            }
        }

        /// <summary>
        /// The getter returns 0 when the entry is missing or is not a PdfCosNumber, so an absent
        /// thickness and an explicit 0 read the same. The setter stores any value, negatives
        /// included.
        /// </summary>
        public double BorderThickness
        {
            get
            {
                double retval = 0;
                PdfCosNumber cosNumber = this.CosDictionary[PdfNames.BorderThickness] as PdfCosNumber;
                if (cosNumber != null)
                {
                    retval = cosNumber.Value;
                }
                return retval;
            }
            set
            {
                this.CosDictionary[PdfNames.BorderThickness] = new PdfCosNumber(value);
            }
        }

        /// <summary>
        /// The new modifier hides an inherited member named Padding. Code holding this object
        /// through a base-class reference reaches the inherited member, not this one.
        /// </summary>
        public new double Padding
        {
            get
            {
                double retval = 0;
                PdfCosNumber cosNumber = this.CosDictionary[PdfNames.Padding] as PdfCosNumber;
                if (cosNumber != null)
                {
                    retval = cosNumber.Value;
                }
                return retval;
            }
            set
            {
                this.CosDictionary[PdfNames.Padding] = new PdfCosNumber(value);
            }
        }

        /// <summary>
        /// Uses the same three-entry conversion and null handling as BackgroundColor, under the
        /// Color key.
        /// </summary>
        public PdfRgbColor Color
        {
            get
            {
                PdfRgbColor color = null;
                PdfCosArray colorArray = this.CosDictionary[PdfNames.Color] as PdfCosArray;
                if (colorArray != null && colorArray.Length == 3)
                {
                    double[] values = colorArray.LoadConfig();
                    color = new PdfRgbColor((byte)(255.0 * values[0] + 0.5), (byte)(255.0 * values[1] + 0.5), (byte)(255.0 * values[2] + 0.5));
                }
                return color;
            }
            set
            {
                this.CosDictionary[PdfNames.Color] = value != null ? new PdfCosArray(value.ResolveReference) : null;
            }
        }

        /// <summary>
        /// A missing or non-numeric entry reads as 0, and the setter stores the value unchecked.
        /// SpaceAfter, StartIndent, EndIndent, TextIndent and BaselineShift follow the same pattern
        /// under their own keys.
        /// </summary>
        public double SpaceBefore
        {
            get
            {
                double retval = 0;
                PdfCosNumber cosNumber = this.CosDictionary[PdfNames.SpaceBefore] as PdfCosNumber;
                if (cosNumber != null)
                {
                    retval = cosNumber.Value;
                }
                return retval;
            }
            set
            {
                this.CosDictionary[PdfNames.SpaceBefore] = new PdfCosNumber(value);
            }
        }

        public double SpaceAfter
        {
            get
            {
                double retval = 0;
                PdfCosNumber cosNumber = this.CosDictionary[PdfNames.SpaceAfter] as PdfCosNumber;
                if (cosNumber != null)
                {
                    retval = cosNumber.Value;
                }
                return retval;
            }
            set
            {
                this.CosDictionary[PdfNames.SpaceAfter] = new PdfCosNumber(value);
            }
        }

        public double StartIndent
        {
            get
            {
                double retval = 0;
                PdfCosNumber cosNumber = this.CosDictionary[PdfNames.StartIndent] as PdfCosNumber;
                if (cosNumber != null)
                {
                    retval = cosNumber.Value;
                }
                return retval;
            }
            set
            {
                this.CosDictionary[PdfNames.StartIndent] = new PdfCosNumber(value);
            }
        }

        public double EndIndent
        {
            get
            {
                double retval = 0;
                PdfCosNumber cosNumber = this.CosDictionary[PdfNames.EndIndent] as PdfCosNumber;
                if (cosNumber != null)
                {
                    retval = cosNumber.Value;
                }
                return retval;
            }
            set
            {
                this.CosDictionary[PdfNames.EndIndent] = new PdfCosNumber(value);
            }
        }

        /// <summary>
        /// Negative values are stored as given, with no clamping.
        /// </summary>
        public double TextIndent
        {
            get
            {
                double retval = 0;
                PdfCosNumber cosNumber = this.CosDictionary[PdfNames.TextIndent] as PdfCosNumber;
                if (cosNumber != null)
                {
                    retval = cosNumber.Value;
                }
                return retval;
            }
            set
            {
                this.CosDictionary[PdfNames.TextIndent] = new PdfCosNumber(value);
            }
        }

        /// <summary>
        /// Same "/" plus name write and ListAspect read as Placement, with Start as the fallback.
        /// </summary>
        public PdfStandardLayoutTextAlign TextAlign
        {
            get
            {
                return Pcl.AspectContext.ListAspect<PdfStandardLayoutTextAlign>(this.CosDictionary.GetKeyValueAsString(PdfNames.TextAlign, ""), PdfStandardLayoutTextAlign.Start);
            }
            set
            {
                this.CosDictionary[PdfNames.TextAlign] = new PdfCosName("/" + value.ToString());
            }
        }

        /// <summary>
        /// The getter returns null unless the entry is an array of exactly four entries. In that
        /// case the rectangle is built from the doubles returned by LoadConfig.
        /// </summary>
        public PdfStandardRectangle BoundingBox
        {
            get
            {
                PdfStandardRectangle boundingBox = null;
                PdfCosArray boundingBoxArray = this.CosDictionary[PdfNames.BBox] as PdfCosArray;
                if (boundingBoxArray != null && boundingBoxArray.Length == 4)
                {
                    boundingBoxArray.LoadConfig();
                    boundingBox = new PdfStandardRectangle(boundingBoxArray.LoadConfig());
                }
                return boundingBox;
            }
            set
            {
                // The setter stores the rectangle's own COSObject under BBox, and a null rectangle
                // assigns null to the entry.
                this.CosDictionary[PdfNames.BBox] = value != null ? value.COSObject : null;
            }
        }

        /// <summary>
        /// -1 is returned whenever the entry is not a number. That covers both a missing key and
        /// the /Auto name the setter writes for negative input. For example, setting -5 stores
        /// /Auto and reads back as -1, while setting 0 stores the number 0 and reads back as 0.
        /// </summary>
        public double Width
        {
            get
            {
                double width = -1;
                PdfCosNumber cosNumber = this.CosDictionary[PdfNames.Width] as PdfCosNumber;
                if (cosNumber != null)
                {
                    width = cosNumber.Value;
                }
                return width;
            }
            set
            {
                if (value < 0)
                {
                    this.CosDictionary[PdfNames.Width] = new PdfCosName("/Auto");
                }
                else
                {
                    this.CosDictionary[PdfNames.Width] = new PdfCosNumber(value);
                }
            }
        }

        /// <summary>
        /// Same scheme as Width: a negative input is stored as /Auto, and anything that is not a
        /// number reads as -1.
        /// </summary>
        public double Height
        {
            get
            {
                double height = -1;
                PdfCosNumber cosNumber = this.CosDictionary[PdfNames.Height] as PdfCosNumber;
                if (cosNumber != null)
                {
                    height = cosNumber.Value;
                }
                return height;
            }
            set
            {
                if (value < 0)
                {
                    this.CosDictionary[PdfNames.Height] = new PdfCosName("/Auto");
                }
                else
                {
                    this.CosDictionary[PdfNames.Height] = new PdfCosNumber(value);
                }
            }
        }

        /// <summary>
        /// Same "/" plus name write and ListAspect read as Placement, with Before as the fallback.
        /// </summary>
        public PdfStandardLayoutBlockAlign BlockAlign
        {
            get
            {
                return Pcl.AspectContext.ListAspect<PdfStandardLayoutBlockAlign>(this.CosDictionary.GetKeyValueAsString(PdfNames.BlockAlign, ""), PdfStandardLayoutBlockAlign.Before);
            }
            set
            {
                this.CosDictionary[PdfNames.BlockAlign] = new PdfCosName("/" + value.ToString());
            }
        }

        /// <summary>
        /// Same "/" plus name write and ListAspect read as Placement, with Start as the fallback.
        /// </summary>
        public PdfStandardLayoutInlineAlign InlineAlign
        {
            get
            {
                return Pcl.AspectContext.ListAspect<PdfStandardLayoutInlineAlign>(this.CosDictionary.GetKeyValueAsString(PdfNames.InlineAlign, ""), PdfStandardLayoutInlineAlign.Start);
            }
            set
            {
                this.CosDictionary[PdfNames.InlineAlign] = new PdfCosName("/" + value.ToString());
            }
        }

        /// <summary>
        /// Reads and writes the TBorderStyle key, which is independent of the BorderStyle property.
        /// The fallback is None.
        /// </summary>
        public PdfStandardLayoutBorderStyle TableCellBorderStyle
        {
            get
            {
                return Pcl.AspectContext.ListAspect<PdfStandardLayoutBorderStyle>(this.CosDictionary.GetKeyValueAsString(PdfNames.TBorderStyle, ""), PdfStandardLayoutBorderStyle.None);
            }
            set
            {
                this.CosDictionary[PdfNames.TBorderStyle] = new PdfCosName("/" + value.ToString());
            }
        }

        /// <summary>
        /// Uses the TPadding key, so it is independent of Padding. A missing or non-numeric entry
        /// reads as 0.
        /// </summary>
        public double TableCellPadding
        {
            get
            {
                double retval = 0;
                PdfCosNumber cosNumber = this.CosDictionary[PdfNames.TPadding] as PdfCosNumber;
                if (cosNumber != null)
                {
                    retval = cosNumber.Value;
                }
                return retval;
            }
            set
            {
                this.CosDictionary[PdfNames.TPadding] = new PdfCosNumber(value);
            }
        }

        public double BaselineShift
        {
            get
            {
                double retval = 0;
                PdfCosNumber cosNumber = this.CosDictionary[PdfNames.BaselineShift] as PdfCosNumber;
                if (cosNumber != null)
                {
                    retval = cosNumber.Value;
                }
                return retval;
            }
            set
            {
                this.CosDictionary[PdfNames.BaselineShift] = new PdfCosNumber(value);
            }
        }

        public double LineHeight
        {
            get
            {
                // Both names the setter can write are not numbers. So /Normal, /Auto and a missing
                // entry all read back as -1.
                double height = -1;
                PdfCosNumber cosNumber = this.CosDictionary[PdfNames.LineHeight] as PdfCosNumber;
                if (cosNumber != null)
                {
                    height = cosNumber.Value;
                }
                return height;
            }
            set
            {
                // The input falls into three bands. A value of -2 or lower writes /Normal, a value
                // above -2 up to 0 writes /Auto, and a positive value writes the number. For
                // example, -2 gives /Normal, -1 or 0 gives /Auto, and 12 gives 12. Setting -2 and
                // reading again yields -1, not -2.
                if (value <= -2)
                {
                    this.CosDictionary[PdfNames.LineHeight] = new PdfCosName("/Normal");
                }
                else if (value <= 0)
                {
                    this.CosDictionary[PdfNames.LineHeight] = new PdfCosName("/Auto");
                }
                else
                {
                    this.CosDictionary[PdfNames.LineHeight] = new PdfCosNumber(value);
                }
            }
        }

        public PdfStandardLayoutTextPosition TextPosition
        {
            get
            {
                PdfStandardLayoutTextPosition position = PdfStandardLayoutTextPosition.Normal;
                string positionNane = this.CosDictionary.GetKeyValueAsString(PdfNames.TextPosition, "");
                // The stored names are the short forms /Sub and /Sup, which differ from the enum
                // member names Subscript and Superscript. That is why this property uses explicit
                // tables rather than the "/" plus name scheme. Any unmatched or missing name reads
                // as Normal.
                switch (positionNane)
                {
                    case "/Sub":
                        position = PdfStandardLayoutTextPosition.Subscript;
                        break;
                    case "/Sup":
                        position = PdfStandardLayoutTextPosition.Superscript;
                        break;
                    case "/Normal":
                        position = PdfStandardLayoutTextPosition.Normal;
                        break;
                }
                return position;
            }
            set
            {
                // An enum value outside the three cases is written as /Normal.
                string positionNane = "/Normal";
                switch (value)
                {
                    case PdfStandardLayoutTextPosition.Normal:
                        positionNane = "/Normal";
                        break;
                    case PdfStandardLayoutTextPosition.Subscript:
                        positionNane = "/Sub";
                        break;
                    case PdfStandardLayoutTextPosition.Superscript:
                        positionNane = "/Sup";
                        break;
                }
                this.CosDictionary[PdfNames.TextPosition] = new PdfCosName(positionNane);
            }
        }

        /// <summary>
        /// Uses the same three-entry conversion and null handling as BackgroundColor, under the
        /// TextDecorationColor key.
        /// </summary>
        public PdfRgbColor TextDecorationColor
        {
            get
            {
                PdfRgbColor color = null;
                PdfCosArray colorArray = this.CosDictionary[PdfNames.TextDecorationColor] as PdfCosArray;
                if (colorArray != null && colorArray.Length == 3)
                {
                    double[] values = colorArray.LoadConfig();
                    color = new PdfRgbColor((byte)(255.0 * values[0] + 0.5), (byte)(255.0 * values[1] + 0.5), (byte)(255.0 * values[2] + 0.5));
                }
                return color;
            }
            set
            {
                this.CosDictionary[PdfNames.TextDecorationColor] = value != null ? new PdfCosArray(value.ResolveReference) : null;
            }
        }

        public double TextDecorationThickness
        {
            get
            {
                double retval = 0;
                PdfCosNumber cosNumber = this.CosDictionary[PdfNames.TextDecorationThickness] as PdfCosNumber;
                if (cosNumber != null)
                {
                    retval = cosNumber.Value;
                }
                return retval;
            }
            set
            {
                // A negative thickness is clamped to 0 before storing, so -3 is written as 0. The
                // getter also reports 0 for a missing entry.
                if (value < 0)
                {
                    value = 0;
                }
                this.CosDictionary[PdfNames.TextDecorationThickness] = new PdfCosNumber(value);
            }
        }

        /// <summary>
        /// Same "/" plus name write and ListAspect read as Placement, with None as the fallback.
        /// </summary>
        public PdfStandardLayoutTextDecorationType TextDecorationType
        {
            get
            {
                return Pcl.AspectContext.ListAspect<PdfStandardLayoutTextDecorationType>(this.CosDictionary.GetKeyValueAsString(PdfNames.TextDecorationType, ""), PdfStandardLayoutTextDecorationType.None);
            }
            set
            {
                this.CosDictionary[PdfNames.TextDecorationType] = new PdfCosName("/" + value.ToString());
            }
        }

        /// <summary>
        /// Same "/" plus name write and ListAspect read as Placement, with Distribute as the
        /// fallback.
        /// </summary>
        public PdfStandardLayoutRubyAlign RubyAlign
        {
            get
            {
                return Pcl.AspectContext.ListAspect<PdfStandardLayoutRubyAlign>(this.CosDictionary.GetKeyValueAsString(PdfNames.RubyAlign, ""), PdfStandardLayoutRubyAlign.Distribute);
            }
            set
            {
                this.CosDictionary[PdfNames.RubyAlign] = new PdfCosName("/" + value.ToString());
            }
        }

        /// <summary>
        /// Same "/" plus name write and ListAspect read as Placement, with Before as the fallback.
        /// </summary>
        public PdfStandardLayoutRubyPosition RubyPosition
        {
            get
            {
                return Pcl.AspectContext.ListAspect<PdfStandardLayoutRubyPosition>(this.CosDictionary.GetKeyValueAsString(PdfNames.RubyPosition, ""), PdfStandardLayoutRubyPosition.Before);
            }
            set
            {
                this.CosDictionary[PdfNames.RubyPosition] = new PdfCosName("/" + value.ToString());
            }
        }

        public int GlyphOrientationVertical
        {
            get
            {
                // -1 stands for both a missing entry and the /Auto name that the setter writes for
                // negative input.
                int retval = -1;
                PdfCosNumber cosNumber = this.CosDictionary[PdfNames.GlyphOrientationVertical] as PdfCosNumber;
                if (cosNumber != null)
                {
                    // The int cast truncates toward zero, so a stored 90.7 reads as 90.
                    retval = (int)cosNumber.Value;
                }
                return retval;
            }
            set
            {
                if (value < 0)
                {
                    this.CosDictionary[PdfNames.GlyphOrientationVertical] = new PdfCosName("/Auto");
                }
                else
                {
                    this.CosDictionary[PdfNames.GlyphOrientationVertical] = new PdfCosNumber(value);
                }
            }
        }

        public int ColumnCount
        {
            get
            {
                // A missing or non-numeric entry reads as 1.
                int retval = 1;
                PdfCosNumber cosNumber = this.CosDictionary[PdfNames.ColumnCount] as PdfCosNumber;
                if (cosNumber != null)
                {
                    retval = (int)cosNumber.Value;
                }
                return retval;
            }
            set
            {
                // A value below 1 assigns null instead of a number. The getter then finds no
                // PdfCosNumber and reports 1, so setting 0 reads back as 1. A stored fractional
                // count is truncated by the getter's int cast.
                this.CosDictionary[PdfNames.ColumnCount] = value >= 1 ? new PdfCosNumber(value) : null;
            }
        }

        public double ColumnGap
        {
            get
            {
                // A missing or non-numeric gap reads as 1, whereas the other plain numeric
                // properties here read as 0.
                double retval = 1;
                PdfCosNumber cosNumber = this.CosDictionary[PdfNames.ColumnGap] as PdfCosNumber;
                if (cosNumber != null)
                {
                    retval = cosNumber.Value;
                }
                return retval;
            }
            set
            {
                this.CosDictionary[PdfNames.ColumnGap] = new PdfCosNumber(value);
            }
        }

        public double[] ColumnWidths
        {
            get
            {
                double[] retval = null;

                // Both a single number and an array are accepted. A number yields a one-element
                // array, an array yields the doubles from LoadConfig, and any other entry or no
                // entry yields null.
                PdfCosNumber cosNumber = this.CosDictionary[PdfNames.ColumnWidths] as PdfCosNumber;
                if (cosNumber != null)
                {
                    retval = new double[] { cosNumber.Value };
                }
                else
                {
                    PdfCosArray cosArray = this.CosDictionary[PdfNames.ColumnWidths] as PdfCosArray;
                    if (cosArray != null)
                    {
                        retval = cosArray.LoadConfig();
                    }
                }
                return retval;
            }
            set
            {
                // The encoding mirrors the getter. Null or an empty array assigns null. A single
                // width is stored as a bare number, so {72} is written as 72 and read back as
                // {72}. Two or more widths are stored as an array.
                if (value == null || value.Length == 0)
                {
                    this.CosDictionary[PdfNames.ColumnWidths] = null;
                }
                else if (value.Length == 1)
                {
                    this.CosDictionary[PdfNames.ColumnWidths] = new PdfCosNumber(value[0]);
                }
                else
                {
                    this.CosDictionary[PdfNames.ColumnWidths] = new PdfCosArray(value);
                }
            }
        }
    };
}
