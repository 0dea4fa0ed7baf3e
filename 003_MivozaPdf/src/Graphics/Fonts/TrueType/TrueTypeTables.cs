/*
 * Holds parsed TrueType table data in classes made only of fields, and builds PDF Type 1 fonts
 * from font metric files. ConditionService.DeleteDrive reads an AFM stream line by line into a
 * CommandInvoker. Each CommandInvoker property wraps a private field that has a preset default,
 * and OrderPackage turns those fields into font descriptor flag bits. PdfType1Font takes that
 * CommandInvoker, or one from SolutionConverter for PFM input, writes a font dictionary with a
 * 256-entry width array and a font descriptor, optionally embeds the font program, and then reads
 * the descriptor back into its font metrics. A second PdfType1Font constructor wraps an existing
 * font dictionary and rebuilds the same width array from its /Widths, /FirstChar and /LastChar
 * entries. PdfUnicodeTrueTypeFont only forwards to PdfTrueTypeFont constructors and exposes the
 * text copy switch.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Mivoza.Pdf;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Encodings;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Fonts.TrueType;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics.Fonts.TrueType {
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class OffsetTable {
        public double SfntVersion;
        public ushort NumTables;
        public ushort SearchRange;
        public ushort EntryRange;
        public ushort RangeShift;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public class DirectoryEntry {
        public uint Tag;
        public uint CheckSum;
        public uint Offset;
        public uint Length;
        public byte[] TableData;

        /// <summary>
        /// Unpacks Tag as four 8-bit characters, highest byte first, so a tag packed big-endian
        /// reads back in its stored order. Each byte is cast straight to char, with no check that
        /// it is printable.
        /// </summary>
        public string TagName {
            get {
                return string.Format("{0}{1}{2}{3}",
                    (char)((Tag >> 24) & 0xFF),
                    (char)((Tag >> 16) & 0xFF),
                    (char)((Tag >> 8) & 0xFF),
                    (char)(Tag & 0xFF));
            }
        }

        public override string ToString() {
            // InvariantCulture keeps the numeric parts the same in every locale. The tag appears
            // twice: once as four characters and once as the raw number.
            return string.Format(CultureInfo.InvariantCulture, "{0}; Tag: {1}; Offset: {2}; Length: {3}", TagName, Tag, Offset, Length);
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public class HeadTable {
        public double Version;
        public double FontRevision;
        public ushort Flags;
        public ushort UnitsPerEm;
        public int Created1;
        public int Created2;
        public int Modified1;
        public int Modified2;
        public double[] Bounds;
        public ushort MacStyle;
        public short FontDirection;
        public int IndexToLocFormat;
        public int GlyphDataFormat;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public class MaxpTable {
        public double Version;
        public uint NumGlyphs;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public class CompositeGlyph {
        public int Flags;
        public int GlyphIndex;
        public int Argument1;
        public int Argument2;
        public double XScale;
        public double YScale;
        public double Scale01;
        public double Scale10;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public class GlyfTable {
        public int NumberOfContours;
        public int XMin;
        public int YMin;
        public int XMax;
        public int YMax;
        public ushort[] EndPtsOfContours;
        public PdfPoint[] Points;
        public byte[] Flags;
        public CompositeGlyph[] Composites;

        public override string ToString() {
            return base.ToString();
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public class PostTable {
        public double Version;
        public double ItalicAngle;
        public int UnderlinePosition;
        public int UnderlineThickness;
        public uint IsFixedPitch;
        public string[] GlyphNames;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public class OS2Table {
        public short AvgCharWidth;
        public int WeightClass;
        public int WidthClass;
        public short Type;
        public short SubscriptXSize;
        public short SubscriptYSize;
        public short SubscriptXOffset;
        public short SubscriptYOffset;
        public short SuperscriptXSize;
        public short SuperscriptYSize;
        public short SuperscriptXOffset;
        public short SuperscriptYOffset;
        public short StrikeoutSize;
        public short StrikeoutPosition;
        public short FamilyClass;
        public byte[] Panose;
        public byte[] VendorID;
        public int Selection;
        public int FirstCharIndex;
        public int LastCharIndex;
        public short TypoAscender;
        public short TypoDescender;
        public short TypoLineGap;
        public short TypoLeading;
        public int WinAscent;
        public int WinDescent;
        public int CodePageRange1;
        public int CodePageRange2;
        public int XHeight;
        public int CapHeight;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public class EncodingRecord {
        public ushort PlatformID;
        public ushort EncodingID;
        public int Offset;
        public ushort Language;
        public ushort Format;
        public PdfFontEncoding Encoding;
        /// <summary>
        /// Created with the instance, so a new record has an empty map ready for entries, unlike
        /// the array fields in these classes, which stay null until assigned.
        /// </summary>
        public Dictionary<int, int> EncodingMap = new Dictionary<int, int>();
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public class CmapTable {
        public double Version;
        public ushort NumTables;
        public EncodingRecord[] EncodingRecords;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public class HheaTable {
        public uint Version;
        public int Ascender;
        public int Descender;
        public int LineGap;
        public int AdvanceWidthMax;
        public int MinLeftSideBearing;
        public int MinRightSideBearing;
        public int XMaxExtent;
        public int CaretSlopRise;
        public int CaretSlopRun;
        public int CaretOffset;
        public int MetricDataFormat;
        public int NumberOfHMetrics;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public class HmtxTable {
        public ushort[] Widths;
        public ushort[] AdvanceWidth;
        public short[] LeftSideBearing;
    }
}

namespace Mivoza.Pdf.Pcl {
    internal class StreamAttribute {
        internal ushort currentUserData;

        /// <summary>
        /// Starts as an empty list, so callers can add entries without creating it first.
        /// </summary>
        internal List<ProjectProvider> nameID = new List<ProjectProvider>();
    }
}

namespace Mivoza.Pdf.Graphics {
    public class PdfUnicodeTrueTypeFont : PdfTrueTypeFont
    {
        /// <summary>
        /// Wraps an existing font dictionary and passes the flag through to the base constructor
        /// unchanged.
        /// </summary>
        internal PdfUnicodeTrueTypeFont(PdfCosDictionary dictionary, bool option)
            : base(dictionary, option)
        {
        }

        /// <summary>
        /// Both stream constructors pass a fixed trailing true to the base constructor, so every
        /// font built from a stream here takes that base path.
        /// </summary>
        public PdfUnicodeTrueTypeFont(Stream stream, double size, bool embed)
            : base(stream, size, embed, true)
        {
        }

        public PdfUnicodeTrueTypeFont(Stream stream, int index, double size, bool embed)
            : base(stream, index, size, embed, true)
        {
        }

        public PdfUnicodeTrueTypeFont(PdfUnicodeTrueTypeFont font)
            : base(font)
        {
        }

        /// <summary>
        /// Copies through the copy constructor first and only then overrides Size, so the copy
        /// keeps every other setting of the source font.
        /// </summary>
        public PdfUnicodeTrueTypeFont(PdfUnicodeTrueTypeFont font, double size)
            : this(font)
        {
            Size = size;
        }

        /// <summary>
        /// Gets or sets a value indicating whether text copying operation from PDF document is available.
        /// </summary>
        public bool EnableTextCopy
        {
            // Reads and writes the inherited enableTextCopy field directly, with nothing else
            // happening on set.
            get
            {
                return enableTextCopy;
            }
            set
            {
                enableTextCopy = value;
            }
        }
    }
}

namespace Mivoza.Pdf.Pcl {
    /// <summary>
    /// Font-level metrics collected from an AFM or PFM source and read by
    /// PdfType1Font.CreateFontDictionary. Each property is a plain wrapper over one private field,
    /// except DeleteMethod, which exposes the width dictionary through a getter only, and
    /// OrderPackage, which is computed.
    /// </summary>
    internal class CommandInvoker {
        private string fontName;

        private string fullName;

        private string familyName;

        private string weight;

        private double italicAngle;

        private bool isFixedPitch;

        private string characterSet;

        private double[] fontBBox;

        private double underlinePosition;

        private double underlineThickness;

        private double capHeight;

        private double xHeight;

        private double ascender;

        private double descender;

        private double stdHW;

        private double stdVW;

        private Dictionary<int, double> charWidths;

        private double defaultWidth;

        private double maxWidth;

        private int firstChar;

        private int lastChar;

        private string encodingScheme = "FontSpecific";

        /// <summary>
        /// These defaults stay in place for every key an AFM file omits. For example, a file
        /// without CapHeight still gives the descriptor 700, a file without FontBBox gets the box
        /// -50 -200 1000 900, and a file without StdVW writes StemV 80.
        /// </summary>
        internal CommandInvoker() {
            fontName = string.Empty;
            fullName = string.Empty;
            familyName = string.Empty;
            weight = string.Empty;
            italicAngle = 0.0;
            isFixedPitch = false;
            characterSet = string.Empty;
            fontBBox = new[] {
                -50.0,
                -200.0,
                1000.0,
                900.0
            };
            underlinePosition = -100.0;
            underlineThickness = 50.0;
            encodingScheme = "FontSpecific";
            capHeight = 700.0;
            xHeight = 480.0;
            ascender = 800.0;
            descender = -200.0;
            stdHW = 0.0;
            stdVW = 80.0;
            charWidths = new Dictionary<int, double>();
        }

        internal string CleanEditor {
            get {
                return fontName;
            }
            set {
                fontName = value;
            }
        }

        internal string RemoveFunction {
            get {
                return fullName;
            }
            set {
                fullName = value;
            }
        }

        internal string DisconnectGroup {
            get {
                return familyName;
            }
            set {
                familyName = value;
            }
        }

        internal string ExitAssembly {
            get {
                return weight;
            }
            set {
                weight = value;
            }
        }

        internal double TestSymbol {
            get {
                return italicAngle;
            }
            set {
                italicAngle = value;
            }
        }

        internal bool ResolveFunction {
            get {
                return isFixedPitch;
            }
            set {
                isFixedPitch = value;
            }
        }

        internal string ChangeResource {
            get {
                return characterSet;
            }
            set {
                characterSet = value;
            }
        }

        internal double[] ResolveAssembly {
            get {
                return fontBBox;
            }
            set {
                fontBBox = value;
            }
        }

        internal double ChangeToolbox {
            get {
                return underlinePosition;
            }
            set {
                underlinePosition = value;
            }
        }

        internal double RebuildContext {
            get {
                return underlineThickness;
            }
            set {
                underlineThickness = value;
            }
        }

        internal string AllocateDeployment {
            get {
                return encodingScheme;
            }
            set {
                encodingScheme = value;
            }
        }

        internal double ReplaceActivity {
            get {
                return capHeight;
            }
            set {
                capHeight = value;
            }
        }

        internal double UpdateCondition {
            get {
                return xHeight;
            }
            set {
                xHeight = value;
            }
        }

        internal double SaveQueue {
            get {
                return ascender;
            }
            set {
                ascender = value;
            }
        }

        internal double DisposeDatabase {
            get {
                return descender;
            }
            set {
                descender = value;
            }
        }

        internal double PrintVector {
            get {
                return stdHW;
            }
            set {
                stdHW = value;
            }
        }

        internal double DeleteNetwork {
            get {
                return stdVW;
            }
            set {
                stdVW = value;
            }
        }

        /// <summary>
        /// The dictionary instance never changes, and the parser adds entries to it in place. Keys
        /// are character codes, and they include -1 when an AFM line carries C -1.
        /// </summary>
        internal Dictionary<int, double> DeleteMethod {
            get {
                return charWidths;
            }
        }

        /// <summary>
        /// Each condition ORs in one bit. For example, a fixed-pitch font with EncodingScheme
        /// StandardEncoding and ItalicAngle -12 gives 1 + 32 + 64 = 97. Any other encoding scheme,
        /// including the FontSpecific default, sets 4 instead of 32.
        /// </summary>
        internal int OrderPackage {
            get
            {
                var flags = 0;
                if (ResolveFunction) {
                    flags |= 1;
                }
                if (AllocateDeployment == "AdobeStandardEncoding" || AllocateDeployment == "StandardEncoding") {
                    flags |= 32;
                }
                else {
                    flags |= 4;
                }
                if (TestSymbol < 0.0) {
                    flags |= 64;
                }
                // IndexOf without a StringComparison is culture-sensitive, while EndsWith("SC") is
                // ordinal and case-sensitive. Either match on the font name sets the 131072 bit.
                if (CleanEditor.IndexOf("Caps") >= 0 || CleanEditor.EndsWith("SC")) {
                    flags |= 131072;
                }
                // Only the exact, case-sensitive weight text Bold sets 262144; Semibold or bold do
                // not.
                if (ExitAssembly == "Bold") {
                    flags |= 262144;
                }
                return flags;
            }
        }

        /// <summary>
        /// Holds the width read for character 32. CreateFontDictionary gives it to every code 0-255
        /// without a width of its own, and it stays 0 if the AFM file has no code 32 entry.
        /// </summary>
        internal double TestPciture {
            get {
                return defaultWidth;
            }
            set {
                defaultWidth = value;
            }
        }

        internal double GenerateMemory {
            get {
                return maxWidth;
            }
            set {
                maxWidth = value;
            }
        }

        /// <summary>
        /// After parsing, firstChar stays 999 and lastChar stays 0 when no character metrics line
        /// carried a width.
        /// </summary>
        internal int RegisterMemory {
            get {
                return firstChar;
            }
            set {
                firstChar = value;
            }
        }

        internal int EditComponent {
            get {
                return lastChar;
            }
            set {
                lastChar = value;
            }
        }
    }

    internal class ConditionService {
        public ConditionService() {
        }

        /// <summary>
        /// Reads the AFM text in three passes over one reader: header keys up to StartCharMetrics,
        /// per-character widths up to EndCharMetrics, then a skip to EndFontMetrics. An empty
        /// stream, a first line without StartFontMetrics, or any missing section marker throws a
        /// plain Exception. Malformed numbers surface as FormatException from the parse calls.
        /// Lines between EndCharMetrics and EndFontMetrics, such as kerning data, are read and
        /// discarded.
        /// </summary>
        internal static CommandInvoker DeleteDrive(Stream afmStream) {
            // The reader decodes UTF-8 and is not closed here, so afmStream itself stays open for
            // the caller.
            var reader = new StreamReader(afmStream, Encoding.UTF8);
            var line = reader.ReadLine();
            if (line == null) {
                throw new Exception("The AFM stream is empty.");
            }
            if (!line.StartsWith("StartFontMetrics")) {
                throw new Exception("The AFM Stream is not valid because it does not starts with StartFontMetrics tag.");
            }
            var fontDetails = new CommandInvoker();
            var metricsStarted = false;
            string[] tokens;
            // Keys are matched exactly and case-sensitively on the first token. Unknown keys fall
            // through and are ignored, and a repeated key overwrites the earlier value. Only
            // tokens[1] is kept, so a value containing spaces, such as a FullName of several
            // words, keeps just its first word.
            while (!metricsStarted) {
                line = reader.ReadLine();
                if (line == null) {
                    break;
                }
                tokens = line.Split(new[] {
                    ' '
                }, StringSplitOptions.RemoveEmptyEntries);
                // Lines with fewer than two tokens are skipped. So a bare StartCharMetrics with no
                // count after it is never recognized, and the loop then runs to the end of the
                // stream and throws below.
                if (tokens.Length > 1) {
                    var key = tokens[0];
                    if (key != null) {
                        if (key == "FontName") {
                            fontDetails.CleanEditor = tokens[1];
                            continue;
                        }
                        if (key == "FullName") {
                            fontDetails.RemoveFunction = tokens[1];
                            continue;
                        }
                        if (key == "FamilyName") {
                            fontDetails.DisconnectGroup = tokens[1];
                            continue;
                        }
                        if (key == "Weight") {
                            fontDetails.ExitAssembly = tokens[1];
                            continue;
                        }
                        // Needs four numbers after the key; a shorter FontBBox line throws
                        // IndexOutOfRangeException.
                        if (key == "FontBBox") {
                            double[] resolveAssembly = {
                                double.Parse(tokens[1], CultureInfo.InvariantCulture),
                                double.Parse(tokens[2], CultureInfo.InvariantCulture),
                                double.Parse(tokens[3], CultureInfo.InvariantCulture),
                                double.Parse(tokens[4], CultureInfo.InvariantCulture)
                            };
                            fontDetails.ResolveAssembly = resolveAssembly;
                            continue;
                        }
                        if (key == "EncodingScheme") {
                            fontDetails.AllocateDeployment = tokens[1];
                            continue;
                        }
                        if (key == "CharacterSet") {
                            fontDetails.ChangeResource = tokens[1];
                            continue;
                        }
                        if (key == "CapHeight") {
                            fontDetails.ReplaceActivity = double.Parse(tokens[1], CultureInfo.InvariantCulture);
                            continue;
                        }
                        if (key == "XHeight") {
                            fontDetails.UpdateCondition = double.Parse(tokens[1], CultureInfo.InvariantCulture);
                            continue;
                        }
                        if (key == "Ascender") {
                            fontDetails.SaveQueue = double.Parse(tokens[1], CultureInfo.InvariantCulture);
                            continue;
                        }
                        if (key == "Descender") {
                            fontDetails.DisposeDatabase = double.Parse(tokens[1], CultureInfo.InvariantCulture);
                            continue;
                        }
                        if (key == "StdHW") {
                            fontDetails.PrintVector = double.Parse(tokens[1], CultureInfo.InvariantCulture);
                            continue;
                        }
                        if (key == "StdVW") {
                            fontDetails.DeleteNetwork = double.Parse(tokens[1], CultureInfo.InvariantCulture);
                            continue;
                        }
                        if (key == "UnderlinePosition") {
                            fontDetails.ChangeToolbox = double.Parse(tokens[1], CultureInfo.InvariantCulture);
                            continue;
                        }
                        if (key == "UnderlineThickness") {
                            fontDetails.RebuildContext = double.Parse(tokens[1], CultureInfo.InvariantCulture);
                            continue;
                        }
                        if (key == "ItalicAngle") {
                            fontDetails.TestSymbol = double.Parse(tokens[1], CultureInfo.InvariantCulture);
                            continue;
                        }
                        if (key == "IsFixedPitch") {
                            // Any value other than the exact lowercase true, including True,
                            // leaves the font proportional.
                            fontDetails.ResolveFunction = tokens[1] == "true";
                            continue;
                        }
                        // Setting the flag ends the while loop after this iteration, and the count
                        // that follows StartCharMetrics is never read.
                        if (key == "StartCharMetrics") {
                            metricsStarted = true;
                        }
                    }
                }
            }
            if (!metricsStarted) {
                throw new Exception("The StartCharMetrics section is missing in AFM stream.");
            }
            // firstChar starts at 999 and lastChar at 0, so the first width found replaces both.
            // For example, codes 32, 65 and 126 give firstChar 32 and lastChar 126.
            var metricsEnded = false;
            var spaceWidth = 0.0;
            var maxWidth = 0.0;
            var firstChar = 999;
            var lastChar = 0;
            while (true) {
                line = reader.ReadLine();
                if (line == null) {
                    break;
                }
                if (line.StartsWith("EndCharMetrics")) {
                    metricsEnded = true;
                    break;
                }
                // Splitting on both space and semicolon turns C 65 ; WX 722 ; N A into tokens C,
                // 65, WX, 722, N, A, so each value sits right after its key.
                tokens = line.Split(new[] {
                    ' ',
                    ';'
                }, StringSplitOptions.RemoveEmptyEntries);
                var charCode = 0;
                var widthFound = false;
                // Scanning stops at the first WX, so name, bounding box and ligature tokens after
                // it on the line are never parsed. A repeated code overwrites its earlier width.
                for (var i = 0; i < tokens.Length; i++) {
                    var key = tokens[i];
                    if (key == "C") {
                        // This throws if C is the last token or is not an integer. The
                        // double.Parse calls use the invariant culture, so AFM numbers read the
                        // same in every locale.
                        charCode = int.Parse(tokens[i + 1]);
                        continue;
                    }
                    if (key == "WX") {
                        fontDetails.DeleteMethod[charCode] = double.Parse(tokens[i + 1], CultureInfo.InvariantCulture);
                        widthFound = true;
                        break;
                    }
                }
                // Lines with C -1 still get a width stored under key -1 above. They are kept out
                // of the space width, the first and last codes, and the maximum width.
                if (widthFound && charCode != -1) {
                    if (charCode == 32) {
                        spaceWidth = fontDetails.DeleteMethod[charCode];
                    }
                    if (charCode < firstChar) {
                        firstChar = charCode;
                    }
                    if (charCode > lastChar) {
                        lastChar = charCode;
                    }
                    // maxWidth starts at 0, so a font whose widths are all 0 or negative reports
                    // 0.
                    if (fontDetails.DeleteMethod[charCode] > maxWidth) {
                        maxWidth = fontDetails.DeleteMethod[charCode];
                    }
                }
            }
            // These are assigned before the EndCharMetrics check, but when that check fails, the
            // exception means fontDetails is never returned.
            fontDetails.TestPciture = spaceWidth;
            fontDetails.RegisterMemory = firstChar;
            fontDetails.EditComponent = lastChar;
            fontDetails.GenerateMemory = maxWidth;
            if (!metricsEnded) {
                throw new Exception("The EndCharMetrics section is missing in AFM stream.");
            }
            // The rest of the stream only has to contain a line starting with EndFontMetrics;
            // nothing before it is interpreted.
            var fontEnded = false;
            while (true) {
                line = reader.ReadLine();
                if (line == null) {
                    break;
                }
                if (line.StartsWith("EndFontMetrics")) {
                    fontEnded = true;
                    break;
                }
            }
            if (!fontEnded) {
                throw new Exception("The EndFontMetrics section is missing in AFM stream.");
            }
            return fontDetails;
        }
    }
}

namespace Mivoza.Pdf.Graphics {
    /// <summary>
    /// Once set, widths is indexed by single-byte character code and has 256 entries. It stays null
    /// when a wrapped dictionary has no /Widths array.
    /// </summary>
    public class PdfType1Font : PdfFont
    {
        private double[] widths;

        /// <summary>
        /// The font stream is passed on only when embed is true, so without embedding no FontFile
        /// entry is written. ChangeResource must be assigned before LoadFontMetrics, because that
        /// method reads the FontDescriptor from it.
        /// </summary>
        internal PdfType1Font(Stream metricsStream, bool isAfm, Stream fontStream, double size, bool embed)
        {
            Size = size;
            CommandInvoker metrics;
            if (isAfm)
            {
                metrics = ConditionService.DeleteDrive(metricsStream);
            }
            else
            {
                var pfmReader = new SolutionConverter(string.Empty);
                metrics = pfmReader.AddToolbar(metricsStream);
            }
            ChangeResource = CreateFontDictionary(metrics, embed ? fontStream : null);
            // Uses the same encoder that TestSymbol always uses. The dictionary constructor takes
            // its encoding from the /Encoding entry instead.
            encoding = ReferenceService.BatchBuildView;
            LoadFontMetrics();
        }

        /// <summary>
        /// Widths come from the dictionary itself. /FirstChar defaults to 0 and /LastChar to 255
        /// when those entries are absent.
        /// </summary>
        internal PdfType1Font(PdfCosDictionary fontDictionary)
        {
            ChangeResource = fontDictionary;
            var pdfCosArray = fontDictionary[PdfNames.Widths] as PdfCosArray;
            if (pdfCosArray != null)
            {
                var array = pdfCosArray.LoadConfig();
                var firstChar = fontDictionary.RegisterMemory("/FirstChar", 0);
                var lastChar = fontDictionary.RegisterMemory("/LastChar", 255);
                widths = new double[256];
                // Only slots 0 to 255 are filled, whatever range the dictionary claims. With
                // FirstChar -5, filling starts at slot 0 using array element 5.
                var start = Math.Max(firstChar, 0);
                var end = Math.Min(lastChar, widths.Length - 1);
                var count = array.Count();
                // The long cast keeps i - firstChar from overflowing for a very negative
                // firstChar. For example, FirstChar 32, LastChar 126 and 95 widths fill slots 32
                // to 126 and leave the rest 0. A shorter array just stops the fill early.
                for (var i = start; i <= end && (long)i - firstChar < count; i++)
                {
                    widths[i] = array[i - firstChar];
                }
            }
            encoding = PdfEncoding.SplitMenu(fontDictionary[PdfNames.Encoding]);
            LoadFontMetrics();
        }

        /// <summary>
        /// Creates new Postscript type1 font with specified AFM metrics stream, font stream, size and embed option.
        /// </summary>
        /// <param name="metricsStream">AFM metrics stream with extension .afm.</param>
        /// <param name="fontStream">Font stream with extension .pfb.</param>
        /// <param name="size">Size.</param>
        /// <param name="embed">Specify whether to embed font in PDF document.</param>
        /// <returns>An instance of PdfType1Font class.</returns>
        public static PdfType1Font CreateWithAfmMetrics(Stream metricsStream, Stream fontStream, double size, bool embed)
        {
            return new PdfType1Font(metricsStream, true, fontStream, size, embed);
        }

        /// <summary>
        /// Creates new Postscript type1 font with specified PFM metrics stream, font stream, size and embed option.
        /// </summary>
        /// <param name="metricsStream">PFM metrics stream with extension .pfm.</param>
        /// <param name="fontStream">Font stream with extension .pfb.</param>
        /// <param name="size">Size.</param>
        /// <param name="embed">Specify whether to embed font in PDF document.</param>
        /// <returns>An instance of PdfType1Font class.</returns>
        public static PdfType1Font CreateWithPfmMetrics(Stream metricsStream, Stream fontStream, double size, bool embed)
        {
            return new PdfType1Font(metricsStream, false, fontStream, size, embed);
        }

        /// <summary>
        /// Returns the font dictionary and sets the widths field as a side effect; the constructor
        /// stores the result in ChangeResource.
        /// </summary>
        private PdfCosDictionaryContainer CreateFontDictionary(CommandInvoker metrics, Stream fontStream)
        {
            widths = new double[256];
            // Every code 0-255 gets a width: its own AFM width, or else the space width. For
            // example, with space at 250 and no entry for code 1, widths[1] is 250. The entry
            // under key -1 is never copied.
            for (var i = 0; i < 256; i++)
            {
                widths[i] = metrics.DeleteMethod.ContainsKey(i)
                    ? metrics.DeleteMethod[i]
                    : metrics.TestPciture;
            }
            var pdfCosDictionaryContainer = new PdfCosDictionaryContainer();
            pdfCosDictionaryContainer[PdfNames.Type] = PdfNames.FontDescriptor;
            // The same DetachAspect result is written for FontName, BaseFont and Name, so the
            // three names always agree.
            pdfCosDictionaryContainer[PdfNames.FontName] = new PdfCosName("/" + AspectContext.DetachAspect(metrics.CleanEditor));
            pdfCosDictionaryContainer[PdfNames.CapHeight] = new PdfCosNumber(metrics.ReplaceActivity);
            pdfCosDictionaryContainer[PdfNames.Ascent] = new PdfCosNumber(metrics.SaveQueue);
            pdfCosDictionaryContainer[PdfNames.Descent] = new PdfCosNumber(metrics.DisposeDatabase);
            pdfCosDictionaryContainer[PdfNames.ItalicAngle] = new PdfCosNumber(metrics.TestSymbol);
            pdfCosDictionaryContainer[PdfNames.StemV] = new PdfCosNumber(metrics.DeleteNetwork);
            pdfCosDictionaryContainer[PdfNames.FontBBox] = new PdfCosArray(metrics.ResolveAssembly);
            // The flags are computed at this point from the metrics as parsed, including the
            // EncodingScheme read from the AFM file.
            pdfCosDictionaryContainer[PdfNames.Flags] = new PdfCosNumber(metrics.OrderPackage);
            if (fontStream != null)
            {
                var array = new int[3];
                // The int[3] created above is replaced by the out argument. Its three values
                // become Length1, Length2 and Length3, in that order.
                var blockStream = DriveSite.DeleteDrive(fontStream, out array);
                var pdfCosStream = new PdfCosStream();
                // The block stream is disposed right after its content is copied into the PDF
                // stream. The caller's fontStream is not disposed here.
                pdfCosStream.InternalStream = SymbolInvoker.CopyMenuItem(blockStream);
                blockStream.Dispose();
                pdfCosStream[PdfNames.Filter] = PdfNames.FlateDecode;
                pdfCosStream[PdfNames.Length1] = new PdfCosNumber(array[0]);
                pdfCosStream[PdfNames.Length2] = new PdfCosNumber(array[1]);
                pdfCosStream[PdfNames.Length3] = new PdfCosNumber(array[2]);
                pdfCosDictionaryContainer[PdfNames.FontFile] = pdfCosStream;
            }
            var pdfCosDictionaryContainer2 = new PdfCosDictionaryContainer();
            pdfCosDictionaryContainer2[PdfNames.Type] = PdfNames.Font;
            pdfCosDictionaryContainer2[PdfNames.Subtype] = PdfNames.Type1;
            pdfCosDictionaryContainer2[PdfNames.BaseFont] = new PdfCosName("/" + AspectContext.DetachAspect(metrics.CleanEditor));
            pdfCosDictionaryContainer2[PdfNames.Name] = new PdfCosName("/" + AspectContext.DetachAspect(metrics.CleanEditor));
            // WinAnsiEncoding is written regardless of the AFM EncodingScheme, which only affects
            // the flag bits. FirstChar 0 and LastChar 255 match the 256 entries of the widths
            // array.
            pdfCosDictionaryContainer2[PdfNames.Encoding] = PdfNames.WinAnsiEncoding;
            pdfCosDictionaryContainer2[PdfNames.FirstChar] = new PdfCosNumber(0.0);
            pdfCosDictionaryContainer2[PdfNames.LastChar] = new PdfCosNumber(255.0);
            var pdfCosArray = new PdfCosArray(widths);
            pdfCosDictionaryContainer2[PdfNames.Widths] = pdfCosArray;
            pdfCosDictionaryContainer2[PdfNames.FontDescriptor] = pdfCosDictionaryContainer;
            return pdfCosDictionaryContainer2;
        }

        /// <summary>
        /// Without a FontDescriptor in ChangeResource, fontMetrics is left unchanged.
        /// </summary>
        private void LoadFontMetrics()
        {
            var pdfCosDictionary = ChangeResource[PdfNames.FontDescriptor] as PdfCosDictionary;
            if (pdfCosDictionary != null)
            {
                // EditComponent defaults to "/" here, so Substring(1) gives an empty name when
                // /FontName is missing. Otherwise it strips the leading slash of the stored name.
                var fontName = AspectContext.GenerateBitmap(pdfCosDictionary.EditComponent("/FontName", "/").Substring(1));
                var pdfCosArray = pdfCosDictionary[PdfNames.FontBBox] as PdfCosArray;
                if (pdfCosArray == null)
                {
                    // A missing FontBBox becomes four zeros, so PdfFontMetrics never receives a
                    // null box.
                    pdfCosArray = new PdfCosArray(new double[4]);
                }
                // Each missing key reads as 0. CreateFontDictionary writes no Leading, XHeight,
                // StemH, AvgWidth or MaxWidth, so fonts built from AFM or PFM data get 0 for
                // those.
                var unitAscent = pdfCosDictionary.GenerateMemory("/Ascent", 0.0);
                var unitDescent = pdfCosDictionary.GenerateMemory("/Descent", 0.0);
                var unitLeading = pdfCosDictionary.GenerateMemory("/Leading", 0.0);
                var unitCapHeight = pdfCosDictionary.GenerateMemory("/CapHeight", 0.0);
                var unitXHeight = pdfCosDictionary.GenerateMemory("/XHeight", 0.0);
                var unitStemV = pdfCosDictionary.GenerateMemory("/StemV", 0.0);
                var unitStemH = pdfCosDictionary.GenerateMemory("/StemH", 0.0);
                var unitAvgWidth = pdfCosDictionary.GenerateMemory("/AvgWidth", 0.0);
                var unitMaxWidth = pdfCosDictionary.GenerateMemory("/MaxWidth", 0.0);
                fontMetrics = new PdfFontMetrics(fontName, unitAscent, unitDescent, unitLeading, unitCapHeight, unitXHeight, unitStemV, unitStemH, unitAvgWidth, unitMaxWidth, pdfCosArray.LoadConfig());
            }
        }

        /// <summary>
        /// Scales a height in 1000-unit glyph space to the font size. For example, Size 12 with
        /// CapHeight 700 gives 12 * 700 / 1000 = 8.4.
        /// </summary>
        internal override double ResolveReference
        {
            get
            {
                var height = 750.0;
                var pdfCosDictionary = ChangeResource[PdfNames.FontDescriptor] as PdfCosDictionary;
                if (pdfCosDictionary != null)
                {
                    height = pdfCosDictionary.GenerateMemory("/CapHeight", -1.0);
                    // Negative values count as missing, so CapHeight 0 is kept, while a negative
                    // or absent one falls back to Ascent and then to 750.
                    if (height < 0.0)
                    {
                        height = pdfCosDictionary.GenerateMemory("/Ascent", -1.0);
                        if (height < 0.0)
                        {
                            height = 750.0;
                        }
                    }
                }
                return Size * height / 1000.0;
            }
        }

        /// <summary>
        /// Returns the point size itself, unscaled.
        /// </summary>
        internal override double DeployFile
        {
            get
            {
                return Size;
            }
        }

        internal override bool IncreaseClient
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The text goes through RemoveFunction before it is wrapped in parentheses. The whole
        /// string, parentheses included, is then encoded with this font's encoding. The option
        /// argument is not used.
        /// </summary>
        internal override byte[] ConnectRegistry(string text, bool option)
        {
            text = "(" + RemoveFunction(text) + ")";
            var array = encoding.QuoteIcon(text);
            return array;
        }

        /// <summary>
        /// Always encodes with ReferenceService.BatchBuildView and uses only the first encoded
        /// value as the index. The result is the raw width entry, not multiplied by Size. It
        /// returns 0 when widths is null or the index falls past the array.
        /// </summary>
        internal override double TestSymbol(char character)
        {
            var array = ReferenceService.BatchBuildView.QuoteIcon(character.ToString());
            double result = 0;
            if (widths != null && array[0] < widths.Length)
            {
                result = widths[array[0]];
            }
            return result;
        }
    }
}
