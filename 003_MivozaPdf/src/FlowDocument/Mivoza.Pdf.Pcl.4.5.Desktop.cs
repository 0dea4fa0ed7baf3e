/*
 * Declares the public enums of a PDF library, grouped by namespace: flow documents, TrueType
 * fonts, content-stream operators, graphics and barcodes, logical structure, annotations, COS
 * objects, forms and optional content. It also declares an internal Pcl group of enums, constant
 * holders, interfaces and one delegate. Nothing here runs; every member is a fixed integer or a
 * signature that other code compares, stores or implements. C# enums are integers underneath, so
 * renumbering or reordering members changes the meaning of stored or compared values, even when
 * names stay the same. Where no value is written, members count up by one from zero or from the
 * previous explicit value.
 */
using System.ComponentModel;

namespace Mivoza.Pdf.FlowDocument
{
	/// <summary>
	/// NoOverflow is 0, so a default-initialized field of this type means NoOverflow.
	/// </summary>
	public enum PdfFlowTableStringCellOverflowMode
	{
		NoOverflow,
		AbsoluteOverflow
	}
}
namespace Mivoza.Pdf.Graphics.Fonts.TrueType
{
	/// <summary>
	/// EditorBrowsable(Never) only hides the type from IntelliSense in consuming projects. The type
	/// stays public and usable from code.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public enum PdfTrueTypeTags
	{
		/// <summary>
		/// Every member has an explicit, non-sequential value, so members are identities rather
		/// than indexes. They can't be iterated as a range, and neighbouring members don't differ
		/// by one.
		/// </summary>
		Ttcf = 1953784678,
		Otto = 1330926671,
		True = 1953658213,
		Typ1 = 1954115633,
		Head = 1751474532,
		Maxp = 1835104368,
		Cmap = 1668112752,
		Name = 1851878757,
		Post = 1886352244,
		Hhea = 1751672161,
		Hmtx = 1752003704,
		Os2 = 1330851634,
		Loca = 1819239265,
		Glyf = 1735162214,
		Cff = 1128678944,
		Kern = 1801810542,
		Gsub = 1196643650,
		Gpos = 1196445523
	}
}
namespace Mivoza.Pdf.Graphics.Operators
{
	/// <summary>
	/// Values are explicit and scattered, with no ordering between related operators. A switch or
	/// lookup must match exact numbers, and the enum can't serve as an array index.
	/// </summary>
	public enum PdfContentStreamOperatorType
	{
		CloseFillNonZeroStroke = 98,
		FillNonZeroStroke = 66,
		CloseFillEvenOddStroke = 25130,
		FillEvenOddStroke = 16938,
		BeginMarkedContentPropertyList = 4342851,
		BeginImage = 16969,
		BeginMarkedContent = 4345155,
		BeginText = 16980,
		BeginCompatibilitySection = 16984,
		CCurveTo = 99,
		ConcatenateMatrix = 25453,
		SetFillColorSpace = 25459,
		SetStrokeColorSpace = 17235,
		SetLineDashPattern = 100,
		SetType3GlyphWidth = 25648,
		SetType3GlyphWidthAndBoundingBox = 25649,
		DisplayXObject = 17519,
		DefineMarkedContentPropertyList = 17488,
		EndImage = 17737,
		EndMarkedContent = 4541763,
		EndText = 17748,
		EndCompatibilitySection = 17752,
		/// <summary>
		/// FillNonZero and FillNonZero2 are separate members with different values (102 and 70), so
		/// handling one name doesn't cover the other.
		/// </summary>
		FillNonZero = 102,
		FillNonZero2 = 70,
		FillOddEven = 26154,
		SetGrayFill = 103,
		SetGrayStroke = 71,
		SetGraphicsState = 26483,
		CloseSubpath = 104,
		SetFlatnessTolerance = 105,
		BeginImageData = 18756,
		SetLineJoin = 106,
		SetLineCap = 74,
		SetCmykFill = 107,
		SetCmykStroke = 75,
		LineTo = 108,
		MoveTo = 109,
		SetMiterLimit = 77,
		DefineMarkedContent = 19792,
		EndPath = 110,
		SaveGraphicsState = 113,
		RestoreGraphicsState = 81,
		Rectangle = 29285,
		SetRgbFill = 29287,
		SetRgbStroke = 21063,
		SetRenderingIntent = 29289,
		CloseStroke = 115,
		Stroke = 83,
		SetFillColor = 29539,
		SetStrokeColor = 21315,
		SetFillColorN = 7562094,
		SetStrokeColorN = 5456718,
		SetShading = 29544,
		MoveStartNextTextLine = 21546,
		SetCharacterSpacing = 21603,
		MoveTextPosition = 21604,
		MoveTextPositionSetLeading = 21572,
		SetTextFontAndSize = 21606,
		/// <summary>
		/// ShowText, ShowText2, ShowText3 and ShowText4 have four different values (21610, 21578,
		/// 39 and 34), so a match on ShowText alone misses the other three.
		/// </summary>
		ShowText = 21610,
		ShowText2 = 21578,
		SetTextLeading = 21580,
		SetTextMatrix = 21613,
		SetTextRendering = 21618,
		SetTextRise = 21619,
		SetWordSpacing = 21623,
		SetTextHorizontalScaling = 21626,
		VCurveTo = 118,
		SetLineWidth = 119,
		SetClipNonZero = 87,
		SetClipEvenOdd = 22314,
		YCurveTo = 121,
		ShowText3 = 39,
		ShowText4 = 34
	}
}
namespace Mivoza.Pdf.Graphics.Text
{
	/// <summary>
	/// FillText through ClipText take 0 to 7, in the order of the eight PDF text rendering modes,
	/// so the int value is the mode number. Default is -1 and lies outside that range.
	/// </summary>
	public enum PdfTextRenderingMode
	{
		Default = -1,
		FillText,
		StrokeText,
		FillStrokeText,
		NoFillNoStrokeText,
		FillAndClipText,
		StrokeAndClipText,
		FillStrokeAndClipText,
		ClipText
	}
}
namespace Mivoza.Pdf.Graphics
{
	public enum DataMatrixBarcodeSize
	{
		/// <summary>
		/// Auto is -1, so Rows10Columns10 is 0 and is also the default(DataMatrixBarcodeSize)
		/// value, not Auto.
		/// </summary>
		Auto = -1,
		Rows10Columns10,
		Rows12Columns12,
		Rows14Columns14,
		Rows16Columns16,
		Rows18Columns18,
		Rows20Columns20,
		Rows22Columns22,
		Rows24Columns24,
		Rows26Columns26,
		Rows32Columns32,
		Rows36Columns36,
		Rows40Columns40,
		Rows44Columns44,
		Rows48Columns48,
		Rows52Columns52,
		Rows64Columns64,
		Rows72Columns72,
		Rows80Columns80,
		Rows88Columns88,
		Rows96Columns96,
		Rows104Columns104,
		Rows120Columns120,
		Rows132Columns132,
		Rows144Columns144,
		/// <summary>
		/// Square sizes occupy 0 to 23, and the six rectangular sizes follow at 24 to 29. For
		/// example, Rows8Columns18 is 24 and Rows16Columns48 is 29.
		/// </summary>
		Rows8Columns18,
		Rows8Columns32,
		Rows12Columns26,
		Rows12Columns36,
		Rows16Columns36,
		Rows16Columns48
	}
	public enum DataMatrixEncoding
	{
		Auto,
		ASCII,
		Base256,
		Numeric
	}
	public enum Pdf417DataCompactionMode
	{
		Text,
		Numeric,
		Byte
	}
	/// <summary>
	/// Level0 to Level8 are numbered 0 to 8, so the int value equals the level number.
	/// </summary>
	public enum Pdf417ErrorCorrectionLevel
	{
		Level0,
		Level1,
		Level2,
		Level3,
		Level4,
		Level5,
		Level6,
		Level7,
		Level8
	}
	public enum Pdf417MicroBarcodeSize
	{
		/// <summary>
		/// Auto is -1, and fixed sizes start at 0, grouped by column count: one column at 0 to 5,
		/// two at 6 to 12, three at 13 to 22 and four at 23 to 33. Within each group the row count
		/// rises with the value. The default value is Rows11Columns1, not Auto.
		/// </summary>
		Auto = -1,
		Rows11Columns1,
		Rows14Columns1,
		Rows17Columns1,
		Rows20Columns1,
		Rows24Columns1,
		Rows28Columns1,
		Rows8Columns2,
		Rows11Columns2,
		Rows14Columns2,
		Rows17Columns2,
		Rows20Columns2,
		Rows23Columns2,
		Rows26Columns2,
		Rows6Columns3,
		Rows8Columns3,
		Rows10Columns3,
		Rows12Columns3,
		Rows15Columns3,
		Rows20Columns3,
		Rows26Columns3,
		Rows32Columns3,
		Rows38Columns3,
		Rows44Columns3,
		Rows4Columns4,
		Rows6Columns4,
		Rows8Columns4,
		Rows10Columns4,
		Rows12Columns4,
		Rows15Columns4,
		Rows20Columns4,
		Rows26Columns4,
		Rows32Columns4,
		Rows38Columns4,
		Rows44Columns4
	}
	/// <summary>
	/// None is 0, so an unset position shows no text. This enum isn't marked Flags, so TopEmbedded
	/// and BottomEmbedded are values of their own, not bits to combine with Top or Bottom.
	/// </summary>
	public enum PdfBarcodeTextPosition
	{
		None,
		Top,
		TopEmbedded,
		Bottom,
		BottomEmbedded
	}
	/// <summary>
	/// None is 0 and comes before the sixteen blend modes, Normal (1) through Luminosity (16), so
	/// the default value is None, not Normal.
	/// </summary>
	public enum PdfBlendMode
	{
		None,
		Normal,
		Multiply,
		Screen,
		Overlay,
		Darken,
		Lighten,
		ColorDodge,
		ColorBurn,
		HardLight,
		SoftLight,
		Difference,
		Exclusion,
		Hue,
		Saturation,
		Color,
		Luminosity
	}
	/// <summary>
	/// Unknown is 0, so a default value of this type names no real color space.
	/// </summary>
	public enum PdfColorSpaceType
	{
		Unknown,
		Rgb,
		Cmyk,
		Gray,
		CalGray,
		CalRgb,
		Lab,
		IccBased,
		Indexed,
		Separation,
		DeviceN,
		Pattern
	}
	/// <summary>
	/// The two members are 2 and 1, and no member has 0. A default(PdfFillMode) or an uninitialized
	/// field therefore holds a value that matches neither NonZeroWinding nor EvenOdd.
	/// </summary>
	public enum PdfFillMode
	{
		NonZeroWinding = 2,
		EvenOdd = 1
	}
	/// <summary>
	/// Each member is a single bit. VerticalFlip | HorizontalFlip gives 3, a flip in both
	/// directions. NoFlip is 0, so HasFlag(NoFlip) is true for every value.
	/// </summary>
	[System.Flags]
	public enum PdfFlipDirection
	{
		NoFlip = 0,
		VerticalFlip = 1,
		HorizontalFlip = 2
	}
	public enum PdfGraphicAlign
	{
		Near,
		Center,
		Far
	}
	public enum PdfHatchBrushStyle
	{
		BackwardDiagonal,
		ForwardDiagonal,
		Horizontal,
		Vertical,
		Cross,
		DiagonalCross,
		CheckerBoard,
		LargeDiamond,
		SmallDiamond,
		LargeDisc,
		SmallDisc,
		LargeCircle,
		SmallCircle
	}
	/// <summary>
	/// Numbering runs from TopLeft at 1 to LeftBottom at 8. Zero isn't a member, so a default value
	/// matches none of the eight orientations.
	/// </summary>
	public enum PdfImageOrientation
	{
		TopLeft = 1,
		TopRight,
		BottomRight,
		BottomLeft,
		LeftTop,
		RightTop,
		RightBottom,
		LeftBottom
	}
	/// <summary>
	/// Flat, Round and Square take 0, 1 and 2, the same order as the PDF line cap styles butt,
	/// round and projecting square.
	/// </summary>
	public enum PdfLineCap
	{
		Flat,
		Round,
		Square
	}
	/// <summary>
	/// Miter, Round and Bevel take 0, 1 and 2, matching the PDF line join numbering.
	/// </summary>
	public enum PdfLineJoin
	{
		Miter,
		Round,
		Bevel
	}
	public enum PdfPageGraphicsPosition
	{
		UnderExistingPageContent,
		OverExistingPageContent
	}
	public enum PdfQrBarcodeCharacterSet
	{
		Cp437,
		ShiftJIS,
		ISO88591,
		UTF8
	}
	/// <summary>
	/// L, M, Q and H are the four QR error correction levels from lowest to highest recovery,
	/// numbered 0 to 3. L is the default value.
	/// </summary>
	public enum PdfQrBarcodeErrorCorrectionLevel
	{
		L,
		M,
		Q,
		H
	}
	/// <summary>
	/// The fourteen PDF standard fonts take 0 to 13. The remaining faces start at 100 in groups of
	/// four, ordered regular, bold, italic, bold italic. For example, HeiseiMinchoW3 is 104,
	/// HeiseiMinchoW3Bold is 105, and SinoTypeSongLightBoldItalic ends at 131. Values 14 to 99
	/// belong to no member.
	/// </summary>
	public enum PdfStandardFontFace
	{
		Helvetica,
		HelveticaBold,
		HelveticaItalic,
		HelveticaBoldItalic,
		TimesRoman,
		TimesRomanBold,
		TimesRomanItalic,
		TimesRomanBoldItalic,
		Courier,
		CourierBold,
		CourierItalic,
		CourierBoldItalic,
		Symbol,
		ZapfDingbats,
		HeiseiKakuGothicW5 = 100,
		HeiseiKakuGothicW5Bold,
		HeiseiKakuGothicW5Italic,
		HeiseiKakuGothicW5BoldItalic,
		HeiseiMinchoW3,
		HeiseiMinchoW3Bold,
		HeiseiMinchoW3Italic,
		HeiseiMinchoW3BoldItalic,
		KozMinProVIRegular,
		KozMinProVIRegularBold,
		KozMinProVIRegularItalic,
		KozMinProVIRegularBoldItalic,
		HanyangSystemsGothicMedium,
		HanyangSystemsGothicMediumBold,
		HanyangSystemsGothicMediumItalic,
		HanyangSystemsGothicMediumBoldItalic,
		HanyangSystemsShinMyeongJoMedium,
		HanyangSystemsShinMyeongJoMediumBold,
		HanyangSystemsShinMyeongJoMediumItalic,
		HanyangSystemsShinMyeongJoMediumBoldItalic,
		MonotypeHeiMedium,
		MonotypeHeiMediumBold,
		MonotypeHeiMediumItalic,
		MonotypeHeiMediumBoldItalic,
		MonotypeSungLight,
		MonotypeSungLightBold,
		MonotypeSungLightItalic,
		MonotypeSungLightBoldItalic,
		SinoTypeSongLight,
		SinoTypeSongLightBold,
		SinoTypeSongLightItalic,
		SinoTypeSongLightBoldItalic
	}
	public enum PdfStringHorizontalAlign
	{
		Left,
		Center,
		Right,
		Justified
	}
	/// <summary>
	/// Top is 0 and the default. Ascent is a fourth value at 3, not a modifier of the other three.
	/// </summary>
	public enum PdfStringVerticalAlign
	{
		Top,
		Middle,
		Bottom,
		Ascent
	}
}
namespace Mivoza.Pdf.Graphics.FormattedContent
{
	/// <summary>
	/// Single is 0 and the default spacing. Exact and Multiple are 1 and 2.
	/// </summary>
	public enum PdfFormattedParagraphLineSpacing
	{
		Single,
		Exact,
		Multiple
	}
}
namespace Mivoza.Pdf.Cmd
{
	public enum CmdOperation
	{
		ExtractImages,
		PdfIntoTiff,
		PdfIntoImages,
		TiffIntoPdf,
		ImagesIntoPdf,
		TextIntoPdf
	}
}
namespace Mivoza.Pdf.Content
{
	/// <summary>
	/// The members mirror path members of PdfContentStreamOperatorType, but their numbers differ.
	/// For example, MoveTo is 0 here and 109 there, so a cast between the two enums gives the wrong
	/// member.
	/// </summary>
	public enum PdfPathItemType
	{
		MoveTo,
		LineTo,
		Rectangle,
		CCurveTo,
		VCurveTo,
		YCurveTo,
		CloseSubpath
	}
	/// <summary>
	/// CaseInsensitiveSearch is 0, so it means the absence of CaseSensitiveSearch rather than a bit
	/// of its own, and HasFlag(CaseInsensitiveSearch) is true for every value. The other bits
	/// combine, so CaseSensitiveSearch | WholeWordSearch is 3.
	/// </summary>
	[System.Flags]
	public enum PdfTextSearchOptions
	{
		CaseInsensitiveSearch = 0,
		CaseSensitiveSearch = 1,
		WholeWordSearch = 2,
		RegExSearch = 4,
		IgnoreNewLineSpace = 8
	}
	public enum PdfVisualImageFormat
	{
		Raw,
		Jpeg,
		Jpeg2000
	}
	/// <summary>
	/// Native is 0 and comes first, so Raw is 1 here but 0 in PdfVisualImageFormat. Values can't be
	/// cast between the two enums.
	/// </summary>
	public enum PdfVisualImageSaveFormat
	{
		Native,
		Raw,
		Tiff,
		TiffZipCompressed,
		Png
	}
	public enum PdfVisualObjectType
	{
		Path,
		Text,
		Image,
		FormXObject,
		Shading
	}
}
namespace Mivoza.Pdf.LogicalStructure
{
	/// <summary>
	/// Implementers expose their COS object through a get-only CosContent property. The interface
	/// gives callers no way to replace it.
	/// </summary>
	public interface IPdfStructureElementContent
	{
		Mivoza.Pdf.Core.Cos.PdfCosObject CosContent
		{
			get;
		}
	}
	/// <summary>
	/// Unknown is 0 and the default, and the seven named subtypes follow at 1 to 7.
	/// </summary>
	public enum PdfStandardArtifactSubtype
	{
		Unknown,
		Header,
		Footer,
		Watermark,
		PageNum,
		Bates,
		LineNum,
		Redaction
	}
	public enum PdfStandardArtifactType
	{
		Pagination,
		Layout,
		Page,
		Inline
	}
	public enum PdfStandardLayoutBlockAlign
	{
		Before,
		Middle,
		After,
		Justify
	}
	public enum PdfStandardLayoutBorderStyle
	{
		None,
		Hidden,
		Dotted,
		Dashed,
		Solid,
		Double,
		Groove,
		Ridge,
		Inset,
		Outset
	}
	public enum PdfStandardLayoutInlineAlign
	{
		Start,
		Center,
		End
	}
	public enum PdfStandardLayoutPlacement
	{
		Block,
		Inline,
		Before,
		Start,
		End
	}
	public enum PdfStandardLayoutRubyAlign
	{
		Start,
		Center,
		End,
		Justify,
		Distribute
	}
	public enum PdfStandardLayoutRubyPosition
	{
		Before,
		After,
		Warichu,
		Inline
	}
	public enum PdfStandardLayoutTextAlign
	{
		Start,
		Center,
		End,
		Justify
	}
	public enum PdfStandardLayoutTextDecorationType
	{
		None,
		Underline,
		Overline,
		LineThrough
	}
	public enum PdfStandardLayoutTextPosition
	{
		Superscript,
		Subscript,
		Normal
	}
	public enum PdfStandardLayoutWritingMode
	{
		LeftToRightTopToBottom,
		RightToLeftTopToBottom,
		TopToBottomLeftToRight,
		TopToBottomRightToLeft,
		LeftToRightBottomToTop,
		RightToLeftBottomToTop,
		BottomToTopRightToLeft,
		BottomToTopLeftToRight
	}
	/// <summary>
	/// None is 0. Unordered (1) and Ordered (5) come before their specific styles: Disc to Square
	/// at 2 to 4, and Decimal to LowerAlpha at 6 to 10.
	/// </summary>
	public enum PdfStandardListNumbering
	{
		None,
		Unordered,
		Disc,
		Circle,
		Square,
		Ordered,
		Decimal,
		UpperRoman,
		LowerRoman,
		UpperAlpha,
		LowerAlpha
	}
	public enum PdfStandardPrintFieldChecked
	{
		Off,
		On,
		Neutral
	}
	/// <summary>
	/// NotSet is 0, so an unset role differs from every real role.
	/// </summary>
	public enum PdfStandardPrintFieldRole
	{
		NotSet,
		Radiobutton,
		Checkbox,
		Pushbutton,
		Textbox,
		Listbox
	}
	/// <summary>
	/// Row is 0 and the default. Both is a separate value, 2, not Row | Column.
	/// </summary>
	public enum PdfStandardTableScope
	{
		Row,
		Column,
		Both
	}
}
namespace Mivoza.Pdf.Annotations
{
	/// <summary>
	/// Unknown is 0. _3D starts with an underscore because a C# identifier can't begin with a
	/// digit.
	/// </summary>
	public enum PdfAnnotationType
	{
		Unknown,
		Text,
		FreeText,
		RubberStamp,
		FileAttachment,
		Square,
		Circle,
		Line,
		Link,
		Ink,
		TextMarkup,
		Widget,
		_3D,
		Screen,
		RichMedia,
		Polyline,
		Polygon,
		Sound,
		Redaction
	}
	/// <summary>
	/// Circle is 0, so it is the default line end, while None comes last at 3.
	/// </summary>
	public enum PdfLineEndSymbol
	{
		Circle,
		OpenArrow,
		ClosedArrow,
		None
	}
	public enum PdfLinkAnnotationHighlightStyle
	{
		None,
		Invert,
		Outline,
		Push
	}
	public enum PdfRichMediaActivationCondition
	{
		ExplicitActivation,
		PageOpen,
		PageVisible
	}
	public enum PdfRichMediaDeactivationCondition
	{
		ExplicitDeactivation,
		PageClose,
		PageInvisible
	}
	public enum PdfRichMediaType
	{
		ThreeD,
		Flash,
		Sound,
		Video,
		Unknown
	}
	public enum PdfSoundAnnotationDataEncoding
	{
		Raw,
		Signed,
		MuLaw,
		ALaw
	}
	/// <summary>
	/// NoState (0) and None (7) are different values, and the default is NoState.
	/// </summary>
	public enum PdfTextAnnotationState
	{
		NoState,
		Marked,
		Unmarked,
		Accepted,
		Rejected,
		Cancelled,
		Completed,
		None
	}
	public enum PdfTextMarkupAnnotationType
	{
		Highlight,
		Underline,
		Squiggly,
		StrikeOut
	}
}
namespace Mivoza.Pdf.Core.Cos
{
	/// <summary>
	/// IndirectReference is 0, so default(PdfCosObjectType) names a reference rather than Null,
	/// which is 10.
	/// </summary>
	public enum PdfCosObjectType
	{
		IndirectReference,
		CosContainer,
		Cos,
		Dictionary,
		Array,
		Number,
		String,
		Name,
		Bool,
		Stream,
		Null
	}
}
namespace Mivoza.Pdf.Core.Encodings
{
	public enum PdfFontEncoding
	{
		None,
		MicrosoftSymbol,
		Unicode,
		ShiftJis,
		GB2312,
		Big5,
		Wansung,
		Johab,
		AdobeStandard,
		AdobeExpert,
		AdobeCustom,
		AdobeLatin1,
		AdobeLatin2,
		MacRoman
	}
}
namespace Mivoza.Pdf.Core.Security
{
	/// <summary>
	/// None is 0. Unknown is a separate value at 3, after RC4 and AES.
	/// </summary>
	public enum PdfEncryptionAlgorithm
	{
		None,
		RC4,
		AES,
		Unknown
	}
}
namespace Mivoza.Pdf.Destinations
{
	public enum PdfDestinationType
	{
		PageDestination,
		PageNumberDestination,
		NamedDestination
	}
	/// <summary>
	/// The members follow the PDF destination forms XYZ through FitBV, numbered 0 to 7, and XYZ is
	/// the default.
	/// </summary>
	public enum PdfDestinationZoomMode
	{
		XYZ,
		Fit,
		FitH,
		FitV,
		FitR,
		FitB,
		FitBH,
		FitBV
	}
}
namespace Mivoza.Pdf.Forms
{
	public enum PdfCheckStyle
	{
		Unknown,
		Check,
		Circle,
		Cross,
		Diamond,
		Square,
		Star
	}
	/// <summary>
	/// TextBox is 0, so a default value reads as TextBox, while Unknown comes last at 7.
	/// </summary>
	public enum PdfFieldType
	{
		TextBox,
		PushButton,
		CheckBox,
		RadioButton,
		ComboBox,
		ListBox,
		Signature,
		Unknown
	}
	/// <summary>
	/// Values are explicit and not sequential. VisibleNonPrintable is 0 and therefore the default
	/// value, not Visible (4).
	/// </summary>
	public enum PdfFieldWidgetVisibility
	{
		Visible = 4,
		Hidden = 6,
		VisibleNonPrintable = 0,
		HiddenPrintable = 36
	}
	public enum PdfFormDataFormat
	{
		FDF,
		XFDF,
		XML
	}
	public enum PdfPushButtonHighlightMode
	{
		None,
		Invert,
		Outline,
		Push
	}
	public enum PdfPushButtonIconLayout
	{
		NoIcon,
		IconOnly,
		IconTop,
		IconBottom,
		IconLeft,
		IconRight,
		IconOverlay
	}
	public enum PdfSignatureLockType
	{
		All,
		Include,
		Exclude
	}
}
namespace Mivoza.Pdf.Graphics.OptionalContent
{
	/// <summary>
	/// On is 0 and the default. None is a third state at 2.
	/// </summary>
	public enum PdfOptionalContentGroupDefaultState
	{
		On,
		Off,
		None
	}
	public enum PdfOptionalContentGroupExportState
	{
		ExportWhenVisible,
		AlwaysExport,
		NeverExport
	}
	public enum PdfOptionalContentGroupPrintState
	{
		PrintWhenVisible,
		AlwaysPrint,
		NeverPrint
	}
	public enum PdfOptionalContentGroupVisibilityState
	{
		VisibleWhenOn,
		AlwaysVisible,
		NeverVisible
	}
}
namespace Mivoza.Pdf.Pcl
{
	/// <summary>
	/// Numbering starts at 2, so 0 and 1 aren't members and a default value matches none of them.
	/// </summary>
	internal enum AspectHelper
	{
		currentUserData = 2,
		nameID = 3,
		keywordsCount = 4,
		timerCount = 5
	}
	internal enum AssistantStream
	{
		currentUserData,
		nameID,
		keywordsCount,
		timerCount,
		uriLength
	}
	internal enum Builder
	{
		currentUserData,
		nameID
	}
	internal enum ComponentDesigner
	{
		currentUserData,
		nameID,
		keywordsCount,
		timerCount,
		uriLength
	}
	[System.Flags]
	internal enum ConnectionStream
	{
		currentUserData = 0,
		nameID = 1,
		keywordsCount = 2,
		timerCount = 3,
		uriLength = 4,
		dataList = 5,
		cancelInstance = 6
	}
	internal enum DeploymentLayout
	{
		currentUserData,
		nameID,
		keywordsCount,
		timerCount,
		uriLength,
		dataList
	}
	internal enum DialogManager
	{
		currentUserData,
		nameID,
		keywordsCount,
		timerCount,
		uriLength,
		dataList,
		cancelInstance,
		childLock,
		parentCategory,
		outputHeader,
		containerLength,
		previousHandler,
		urlSet,
		activeUri,
		managerEnabled,
		variableMap,
		cancelCount,
		rootWrapper,
		dataAvailable,
		cancelLength,
		activeLock,
		messageLength,
		rootCategory,
		lastKeywords
	}
	/// <summary>
	/// currentUserData is -1, so nameID is 0 and the default value, and childLock ends at 6.
	/// </summary>
	internal enum DirectorySerializer
	{
		currentUserData = -1,
		nameID,
		keywordsCount,
		timerCount,
		uriLength,
		dataList,
		cancelInstance,
		childLock
	}
	/// <summary>
	/// A matching method takes a source stream, a DockingPaneHelper save context and an object
	/// number as a long, and returns nothing.
	/// </summary>
	internal delegate void DiskToken(System.IO.Stream sourceStream, DockingPaneHelper saveContext, long objectNumber);
	internal enum DockingPaneLayout
	{
		currentUserData,
		nameID,
		keywordsCount,
		timerCount,
		uriLength
	}
	/// <summary>
	/// Only constants are declared here, so the struct holds no instance state. Several constants
	/// share a value: cancelInstance, containerLength and cancelCount are 0; outputHeader and
	/// rootWrapper are 1. uriLength equals PdfTrueTypeTags.Cmap (1668112752).
	/// </summary>
	internal struct EmulatorLoader
	{
		internal const int currentUserData = 1651532643;
		internal const int nameID = 1919251299;
		internal const int keywordsCount = 1667523942;
		internal const int timerCount = 1668246642;
		internal const int uriLength = 1668112752;
		internal const int dataList = 1785737827;
		internal const int cancelInstance = 0;
		internal const int childLock = 17;
		internal const int parentCategory = 16;
		internal const int outputHeader = 1;
		internal const int containerLength = 0;
		internal const int previousHandler = 1919251300;
		internal const int urlSet = 1718909296;
		internal const int activeUri = 1785737760;
		internal const int managerEnabled = 1768449138;
		internal const int variableMap = 7;
		internal const int cancelCount = 0;
		internal const int rootWrapper = 1;
		internal const int dataAvailable = 256;
		internal const int cancelLength = 1685074537;
		internal const int activeLock = 1785737832;
		internal const int messageLength = 1783636000;
		internal const int rootCategory = 1885564018;
		internal const int lastKeywords = 1920099697;
		internal const int handlerToken = 1919251232;
		internal const int lineInstance = 1970433056;
		internal const int optionsCount = 1970628964;
		internal const int caption = 1969843814;
		internal const int uriToken = 1969451892;
		internal const int pathHeader = 2020437024;
	}
	/// <summary>
	/// Values are explicit and non-sequential. Zero isn't a member, so a default value matches none
	/// of them.
	/// </summary>
	internal enum EmulatorScope
	{
		currentUserData = 9,
		nameID = 12,
		keywordsCount = 0x1000,
		timerCount = 256,
		uriLength = 257,
		dataList = 258,
		cancelInstance = 0x1001
	}
	/// <summary>
	/// Only int constants are declared here. currentUserData and nameID are both 15, and dataList,
	/// cancelInstance and childLock are negative (-2, -3 and -5).
	/// </summary>
	internal static class FunctionList
	{
		internal const int currentUserData = 15;
		internal const int nameID = 15;
		internal const int keywordsCount = 0;
		internal const int timerCount = 1;
		internal const int uriLength = 2;
		internal const int dataList = -2;
		internal const int cancelInstance = -3;
		internal const int childLock = -5;
		internal const int parentCategory = 16384;
		internal const int outputHeader = 1024;
	}
	internal enum FunctionStream
	{
		currentUserData,
		nameID,
		keywordsCount,
		timerCount,
		uriLength
	}
	internal enum IconResolver
	{
		currentUserData,
		nameID,
		keywordsCount,
		timerCount
	}
	/// <summary>
	/// Implementers carry a settable long Number. Both methods take the save context as object, so
	/// an implementation must cast it to the type it expects.
	/// </summary>
	internal interface MemoryDesigner
	{
		long Number
		{
			get;
			set;
		}
		long AssignObjectNumber(object saveContext, long objectNumber);
		void Write(object saveContext, long objectNumber);
	}
	/// <summary>
	/// Several members share values: currentUserData and nameID are 0, keywordsCount and timerCount
	/// 1, parentCategory and outputHeader 6, urlSet and activeUri 9. Shared values can't be told
	/// apart at run time, ToString returns one name for both, and a switch can't list both as
	/// cases.
	/// </summary>
	internal enum MemoryType
	{
		currentUserData = 0,
		nameID = 0,
		keywordsCount = 1,
		timerCount = 1,
		uriLength = 2,
		dataList = 3,
		cancelInstance = 4,
		childLock = 5,
		parentCategory = 6,
		outputHeader = 6,
		containerLength = 7,
		previousHandler = 8,
		urlSet = 9,
		activeUri = 9
	}
	/// <summary>
	/// ListCondition is overloaded: one form maps an IconAttribute to an IconAttribute, and the
	/// other takes nothing and returns an int.
	/// </summary>
	internal interface OptionsDictionary
	{
		int LoadDatabase
		{
			get;
		}
		int TestPartition
		{
			get;
		}
		int DisableForm
		{
			get;
		}
		int FindAddin
		{
			get;
		}
		int ToggleNode
		{
			get;
		}
		int FormatProject
		{
			get;
		}
		int ConnectNetwork(int currentUserData);
		int PrintDialog(int currentUserData);
		int AddMemory(int currentUserData);
		int DisconnectLine(int currentUserData);
		int ExitPciture(int currentUserData);
		int TestProcess(int currentUserData);
		int JoinPartition(int currentUserData, int nameID, int keywordsCount);
		int ResolveImage(int currentUserData, int nameID, int keywordsCount);
		int SortOptions(int currentUserData, int nameID);
		int DisableLine(int currentUserData, int nameID);
		void BatchBuildWindow(int currentUserData, int nameID);
		void AllocateMemory();
		IconAttribute CloneImage(IconAttribute currentUserData);
		int DisableControl(int currentUserData, int nameID);
		int PublishBookmark(int currentUserData, int nameID);
		int DisconnectAssembly(int currentUserData);
		int ToggleSymbol(int currentUserData);
		IconAttribute ListCondition(IconAttribute currentUserData);
		int ListCondition();
		EditorContext ReduceDisk(int currentUserData, int nameID);
	}
	/// <summary>
	/// RegisterFile is overloaded in the same shape as ListCondition in OptionsDictionary.
	/// ConnectMenuItem and AllocateReference both take a StreamFactory and an int and return a
	/// StreamFactory.
	/// </summary>
	internal interface OptionsQueue
	{
		int ResolveAction
		{
			get;
		}
		int SortOutline
		{
			get;
		}
		int OpenBookmark
		{
			get;
		}
		int EnableNode
		{
			get;
		}
		int ExitRegistry
		{
			get;
		}
		int EnableComponent
		{
			get;
		}
		int RegisterConnection
		{
			get;
		}
		int ViewFile
		{
			get;
		}
		int DeployGroup
		{
			get;
		}
		int ExitLine
		{
			get;
		}
		int ResolveDevice
		{
			get;
		}
		int BuildDomain
		{
			get;
		}
		int DetachPane(int currentUserData);
		int FindAction(int currentUserData);
		int ReplacePartition(int currentUserData, int nameID);
		int ReduceToolbar(int currentUserData, int nameID);
		int ReplaceIcon(int currentUserData);
		int ExtractQueue(int currentUserData);
		int CloneOutline(int currentUserData);
		void GenerateMethod(int currentUserData, int nameID);
		void UpdateView();
		IconAttribute EnableAssistant(IconAttribute currentUserData);
		int UpdateVector(int currentUserData);
		int PublishMethod(int currentUserData);
		IconAttribute RegisterFile(IconAttribute currentUserData);
		int RegisterFile();
		int ShowDockingPane(int currentUserData);
		StreamFactory ConnectMenuItem(StreamFactory currentUserData, int nameID);
		StreamFactory AllocateReference(StreamFactory currentUserData, int nameID);
	}
	internal enum PackageResolver
	{
		currentUserData,
		nameID,
		keywordsCount
	}
	/// <summary>
	/// Members count from 0 to 6, then childLock jumps to 8, so 7 isn't a member.
	/// </summary>
	internal enum PcitureSerializer
	{
		currentUserData,
		nameID,
		keywordsCount,
		timerCount,
		uriLength,
		dataList,
		cancelInstance,
		childLock = 8
	}
	[System.Flags]
	internal enum PluginScope
	{
		currentUserData = 1
	}
	/// <summary>
	/// Members are reads returning byte, short, int, long or double, plus void calls. The void
	/// calls take nothing, or an int, long, double or byte, or a byte array with two ints.
	/// </summary>
	internal interface ProcessHelper
	{
		int QuoteIcon
		{
			get;
		}
		int OpenStream
		{
			get;
		}
		byte FormatClient();
		byte NavigateQueue();
		short SplitMenu();
		int IncreaseDeployment();
		int ToggleSelection();
		long BatchBuildView();
		long BuildDatabase();
		double ResolveReference();
		double DeployFile();
		int IncreaseClient(int currentUserData);
		void ConnectRegistry(int currentUserData);
		void CleanEditor(int currentUserData);
		void RemoveFunction(int currentUserData);
		void DisconnectGroup(long currentUserData);
		void ExitAssembly(double currentUserData);
		void TestSymbol(double currentUserData);
		void ResolveFunction();
		void ChangeResource();
		int ResolveAssembly();
		void ChangeToolbox(int currentUserData);
		byte RebuildContext();
		void AllocateDeployment(byte[] currentUserData, int nameID, int keywordsCount);
		void ReplaceActivity(byte currentUserData);
	}
	/// <summary>
	/// The first five named bits are 1, 2, 4, 8 and 16. cancelInstance is 0x1F (31), their sum, so
	/// it equals all five ORed together, and currentUserData (0) means none.
	/// </summary>
	[System.Flags]
	internal enum ProjectConverter
	{
		currentUserData = 0,
		nameID = 1,
		keywordsCount = 2,
		timerCount = 4,
		uriLength = 8,
		dataList = 0x10,
		cancelInstance = 0x1F
	}
}
namespace Mivoza.Pdf.Core.Xml
{
	/// <summary>
	/// This type shares its name with System.Xml.XmlNodeType, so a file importing both namespaces
	/// must qualify the name. Element is 0 and the default.
	/// </summary>
	internal enum XmlNodeType
	{
		Element,
		Text
	}
}
