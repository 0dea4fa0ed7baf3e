namespace Mivoza.Pdf.Pcl
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Globalization;
    using global::System.Text;
    using global::Mivoza.Pdf;
    using global::Mivoza.Pdf.Core;
    using global::Mivoza.Pdf.Core.Cos;
    using global::Mivoza.Pdf.Core.Encodings;
    using global::Mivoza.Pdf.Graphics;
    
    internal class CjkFontTable
    {
        internal static string[] FontNames = new string[] {
                "/HeiseiKakuGo-W5", 
                "/HeiseiKakuGo-W5,Bold", 
                "/HeiseiKakuGo-W5,Italic", 
                "/HeiseiKakuGo-W5,BoldItalic", 
                "/HeiseiMin-W3", 
                "/HeiseiMin-W3,Bold", 
                "/HeiseiMin-W3,Italic", 
                "/HeiseiMin-W3,BoldItalic", 
                "/KozMinPr6N-Regular", 
                "/KozMinPr6N-Regular,Bold", 
                "/KozMinPr6N-Regular,Italic", 
                "/KozMinPr6N-Regular,BoldItalic", 
                "/HYGoThic-Medium", 
                "/HYGoThic-Medium,Bold", 
                "/HYGoThic-Medium,Italic", 
                "/HYGoThic-Medium,BoldItalic", 
                "/HYSMyeongJo-Medium", 
                "/HYSMyeongJo-Medium,Bold", 
                "/HYSMyeongJo-Medium,Italic", 
                "/HYSMyeongJo-Medium,BoldItalic", 
                "/MHei-Medium", 
                "/MHei-Medium,Bold", 
                "/MHei-Medium,Italic", 
                "/MHei-Medium,BoldItalic", 
                "/MSung-Light", 
                "/MSung-Light,Bold", 
                "/MSung-Light,Italic", 
                "/MSung-Light,BoldItalic", 
                "/STSong-Light", 
                "/STSong-Light,Bold", 
                "/STSong-Light,Italic", 
                "/STSong-Light,BoldItalic"
            };

        internal static string[][] SystemInfos = new string[][] {
                new string[] {
                        "Adobe", 
                        "Japan1", 
                        "2", 
                        ""}, 
                new string[] {
                        "Adobe", 
                        "Japan1", 
                        "2", 
                        ""}, 
                new string[] {
                        "Adobe", 
                        "Japan1", 
                        "5", 
                        ""}, 
                new string[] {
                        "Adobe", 
                        "Korea1", 
                        "1", 
                        ""}, 
                new string[] {
                        "Adobe", 
                        "Korea1", 
                        "1", 
                        ""}, 
                new string[] {
                        "Adobe", 
                        "CNS1", 
                        "0", 
                        ""}, 
                new string[] {
                        "Adobe", 
                        "CNS1", 
                        "0", 
                        ""}, 
                new string[] {
                        "Adobe", 
                        "GB1", 
                        "2", 
                        ""}
            };

        internal static string[] CMapNames = new string[] {
                "/UniJIS-UCS2-H", 
                "/UniJIS-UCS2-H", 
                "/UniJIS-UTF16-H", 
                "/UniKS-UCS2-H", 
                "/UniKS-UCS2-H", 
                "/UniCNS-UCS2-H", 
                "/UniCNS-UCS2-H", 
                "/UniGB-UCS2-H"
            };

        internal static string[] WidthArrays = new string[] {
                "[ 1 95 500 231 632 500 ]", 
                "[ 1 95 500 231 632 500 ]", 
                "[ 1 95 500 231 632 500 ]", 
                "[ 1 95 500 8094 8190 500 ]", 
                "[ 1 95 500 8094 8190 500 ]", 
                "[ 1 95 500 13648 13742 500 ]", 
                "[ 1 95 500 13648 13742 500 ]", 
                "[ 1 95 500 814 939 500 7712 [ 500 ] 7716 [ 500 ] ]"
            };

        internal static int[] FontFlags = new int[] {
                4, 
                6, 
                34, 
                4, 
                6, 
                4, 
                6, 
                6
            };

        internal static string[] FontBoundingBoxes = new string[] {
                "[-92 -250 1010 922]", 
                "[-123 -257 1001 910]", 
                "[-437 -340 1144 1317]", 
                "[-6 -145 1003 880]", 
                "[0 -148 1001 880]", 
                "[-45 -250 1015 887]", 
                "[-160 -249 1015 888]", 
                "[-25 -254 1000 880]"
            };

        internal static double[][] FontMetrics = new double[][] {
                new double[] {
                        0d, 
                        875d, 
                        -125d, 
                        250d, 
                        718d, 
                        500d, 
                        93d, 
                        93d, 
                        689d, 
                        1000d, 
                        500d}, 
                new double[] {
                        0d, 
                        857d, 
                        -143d, 
                        250d, 
                        718d, 
                        500d, 
                        93d, 
                        93d, 
                        702d, 
                        1000d, 
                        500d}, 
                new double[] {
                        0d, 
                        1317d, 
                        -340d, 
                        250d, 
                        742d, 
                        501d, 
                        80d, 
                        0d, 
                        500d, 
                        1000d, 
                        500d}, 
                new double[] {
                        0d, 
                        880d, 
                        -120d, 
                        250d, 
                        880d, 
                        616d, 
                        93d, 
                        93d, 
                        1000d, 
                        1000d, 
                        500d}, 
                new double[] {
                        0d, 
                        880d, 
                        -120d, 
                        250d, 
                        880d, 
                        616d, 
                        93d, 
                        93d, 
                        1000d, 
                        1000d, 
                        500d}, 
                new double[] {
                        0d, 
                        880d, 
                        -120d, 
                        250d, 
                        880d, 
                        616d, 
                        93d, 
                        93d, 
                        1000d, 
                        1000d, 
                        500d}, 
                new double[] {
                        0d, 
                        880d, 
                        -120d, 
                        250d, 
                        880d, 
                        616d, 
                        93d, 
                        93d, 
                        1000d, 
                        1000d, 
                        500d}, 
                new double[] {
                        0d, 
                        880d, 
                        -120d, 
                        250d, 
                        880d, 
                        616d, 
                        93d, 
                        93d, 
                        1000d, 
                        1000d, 
                        500d}
            };
    }
}

namespace Mivoza.Pdf.Graphics
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Diagnostics;
    using global::System.Runtime.CompilerServices;
    using global::Mivoza.Pdf.Core;
    using global::Mivoza.Pdf.Core.Cos;
    using global::Mivoza.Pdf.Core.Encodings;
    
    public class PdfFontMetrics
    {
        /// <summary>
        /// Specifies font name.
        /// </summary>
        private string name;

        /// <summary>
        /// Specifies font Ascent.
        /// </summary>
        private double ascent;

        /// <summary>
        /// Specifies font Descent.
        /// </summary>
        private double descent;

        /// <summary>
        /// Specifies font Leading.
        /// </summary>
        private double leading;

        /// <summary>
        /// Specifies font CapHeight.
        /// </summary>
        private double capHeight;

        /// <summary>
        /// Specifies font XHeight.
        /// </summary>
        private double xHeight;

        /// <summary>
        /// Specifies font StemV.
        /// </summary>
        private double stemV;

        /// <summary>
        /// Specifies StemH.
        /// </summary>
        private double stemH;

        /// <summary>
        /// Specifies AverageWidth.
        /// </summary>
        private double averageWidth;

        /// <summary>
        /// Specifies MaxWidth.
        /// </summary>
        private double maxWidth;

        /// <summary>
        /// Specifies BoundingBox.
        /// </summary>
        private PdfStandardRectangle boundingBox;

        /// <summary>
        /// Highest CID value that a CIDFont can address.
        /// </summary>
        private const int MaxCid = 65535;
        
        internal PdfFontMetrics(string name, double ascent, double descent, double leading, double capHeight, double xHeight, double stemV, double stemH, double averageWidth, double maxWidth, double[] boundingBox)
        {
            this.name = name;
            this.ascent = ascent;
            this.descent = descent;
            this.leading = leading;
            this.capHeight = capHeight;
            this.xHeight = xHeight;
            this.stemV = stemV;
            this.stemH = stemH;
            this.averageWidth = averageWidth;
            this.maxWidth = maxWidth;
            this.boundingBox = new PdfStandardRectangle(boundingBox[0], boundingBox[1], boundingBox[2], boundingBox[3]);
        }

        /// <summary>
        /// Initializes new instance of the <see cref="PdfFontMetrics"/> class.
        /// </summary>
        /// <param name="metrics">Font metrics to copy.</param>
        internal PdfFontMetrics(PdfFontMetrics metrics)
        {
            this.name = metrics.name;
            this.ascent = metrics.ascent;
            this.descent = metrics.descent;
            this.leading = metrics.leading;
            this.capHeight = metrics.capHeight;
            this.xHeight = metrics.xHeight;
            this.stemV = metrics.stemV;
            this.stemH = metrics.stemH;
            this.averageWidth = metrics.averageWidth;
            this.maxWidth = metrics.maxWidth;
            this.boundingBox = metrics.boundingBox;
        }

        /// <summary>
        /// Specifies font name.
        /// </summary>
        public string Name
        {
            get
            {
                return this.name;
            }
        }

        /// <summary>
        /// Specifies font Ascent.
        /// </summary>
        public double Ascent
        {
            get
            {
                return this.ascent;
            }
        }

        /// <summary>
        /// Specifies font Descent.
        /// </summary>
        public double Descent
        {
            get
            {
                return this.descent;
            }
        }

        /// <summary>
        /// Specifies font Leading.
        /// </summary>
        public double Leading
        {
            get
            {
                return this.leading;
            }
        }

        /// <summary>
        /// Specifies font CapHeight.
        /// </summary>
        public double CapHeight
        {
            get
            {
                return this.capHeight;
            }
        }

        /// <summary>
        /// Specifies font XHeight.
        /// </summary>
        public double XHeight
        {
            get
            {
                return this.xHeight;
            }
        }

        /// <summary>
        /// Specifies font StemV.
        /// </summary>
        public double StemV
        {
            get
            {
                return this.stemV;
            }
        }

        /// <summary>
        /// Specifies StemH.
        /// </summary>
        public double StemH
        {
            get
            {
                return this.stemH;
            }
        }

        /// <summary>
        /// Specifies AverageWidth.
        /// </summary>
        public double AverageWidth
        {
            get
            {
                return this.averageWidth;
            }
        }

        /// <summary>
        /// Specifies MaxWidth.
        /// </summary>
        public double MaxWidth
        {
            get
            {
                return this.maxWidth;
            }
        }

        /// <summary>
        /// Specifies BoundingBox.
        /// </summary>
        public PdfStandardRectangle BoundingBox
        {
            get
            {
                return this.boundingBox;
            }
        }

        /// <summary>
        /// Returns glyph width by character code.
        /// </summary>
        /// <param name="charCode">Character code.</param>
        /// <returns>The glyph width.</returns>
        internal virtual int GetGlyphWidth(int charCode)
        {
            return 0;
        }
        
        /// <summary>
        /// Gets font metrics from a font dictionary.
        /// </summary>
        /// <param name="fontDictionary">Font dictionary object.</param>
        /// <param name="encoding">Font encoding object.</param>
        /// <returns>Returns the font metrics.</returns>
        internal static PdfFontMetrics FromFontDictionary(PdfCosDictionary fontDictionary, PdfEncoding encoding)
        {
            PdfFontMetrics metrics = null;
            
            string baseFont = fontDictionary.EditComponent("/BaseFont", "");
            
            string subtype = fontDictionary.GetKeyValueAsString(PdfNames.Subtype, "");

            if (subtype == "/Type3")
            {
                double ascent = 750;
                
                double descent = 0;
                
                double capHeight = 750;

                PdfCosArray fontBBox = fontDictionary[PdfNames.FontBBox] as PdfCosArray;
                
                double[] bbox;
                
                if (fontBBox != null && fontBBox.Length == 4)
                {
                    bbox = fontBBox.LoadConfig();
                    
                    ascent = Math.Abs(bbox[3] - bbox[1]);
                    
                    capHeight = ascent;
                }
                
                global::Mivoza.Pdf.Pcl.SimpleFontMetrics type3Metrics = new global::Mivoza.Pdf.Pcl.SimpleFontMetrics(baseFont, ascent, descent, 0, capHeight, 0, 0, 0, 0, 0, new double[] { 0, 0, 0, 0 });
                
                type3Metrics.Widths = new int[256];

                int[] widths = global::Mivoza.Pdf.Pcl.OutlineSettings.variableMap[8];
                
                PdfCosArray widthsArray = fontDictionary[PdfNames.Widths] as PdfCosArray;
                
                if (widthsArray != null)
                {
                    widths = widthsArray.DisableClient();
                }

                int firstChar = fontDictionary.RegisterMemory("/FirstChar", 0);
                
                int lastChar = fontDictionary.RegisterMemory("/LastChar", 255);

                for (int code = 0; code < type3Metrics.Widths.Length; code++)
                {
                    if (code < firstChar || code > lastChar)
                    {
                        type3Metrics.Widths[code] = 500;
                    }
                    else if (widths.Length > 0)
                    {
                        type3Metrics.Widths[code] = code - firstChar < widths.Length ? widths[code - firstChar] : widths[widths.Length - 1];
                    }
                }

                metrics = type3Metrics;
            }
            else
            {
                PdfCosDictionary fontDescriptor = null;

                PdfCosArray descendantFonts = fontDictionary[PdfNames.DescendantFonts] as PdfCosArray;

                if (descendantFonts == null)
                {
                    // simple font
                    fontDescriptor = fontDictionary[PdfNames.FontDescriptor] as PdfCosDictionary;

                    if (fontDescriptor == null)
                    {
                        int fontIndex = Array.IndexOf(global::Mivoza.Pdf.Pcl.OutlineSettings.currentUserData, baseFont);
                        
                        if (fontIndex == -1)
                        {
                            switch (baseFont)
                            {
                                case "/Arial":
                                    fontIndex = 0;
                                    break;
                                case "/TimesNewRoman":
                                    fontIndex = 4;
                                    break;
                                case "/CourierNew":
                                    fontIndex = 8;
                                    break;
                                case "/CourierNew,Bold":
                                    fontIndex = 9;
                                    break;
                            }
                        }

                        if (fontIndex != -1)
                        {
                            global::Mivoza.Pdf.Pcl.SimpleFontMetrics standardMetrics = new global::Mivoza.Pdf.Pcl.SimpleFontMetrics(baseFont, global::Mivoza.Pdf.Pcl.OutlineSettings.cancelCount[fontIndex], global::Mivoza.Pdf.Pcl.OutlineSettings.rootWrapper[fontIndex], 0, global::Mivoza.Pdf.Pcl.OutlineSettings.dataAvailable[fontIndex], global::Mivoza.Pdf.Pcl.OutlineSettings.cancelLength[fontIndex], 0, 0, global::Mivoza.Pdf.Pcl.OutlineSettings.activeLock[fontIndex], 0, global::Mivoza.Pdf.Pcl.OutlineSettings.messageLength[fontIndex]);
                            
                            standardMetrics.Widths = (int[])global::Mivoza.Pdf.Pcl.OutlineSettings.variableMap[fontIndex].Clone();

                            if (fontIndex >= 0 && fontIndex < 8)
                            {
                                Dictionary<char, int> charWidths = global::Mivoza.Pdf.Pcl.OutlineSettings.DisposeDatabase(fontIndex);
                                
                                for (int code = 0; code < 256; code++)
                                {
                                    char[] chars = encoding.ListAspect(code);
                                    
                                    if (chars != null && chars.Length > 0)
                                    {
                                        if (charWidths.ContainsKey(chars[0]))
                                        {
                                            standardMetrics.Widths[code] = charWidths[chars[0]];
                                        }
                                    }
                                }
                            }

                            metrics = standardMetrics;
                        }
                    }
                    else
                    {
                        double fontAscent = fontDescriptor.GenerateMemory("/Ascent", 750);
                        
                        double fontDescent = fontDescriptor.GenerateMemory("/Descent", -250);
                        
                        double fontCapHeight = fontDescriptor.GenerateMemory("/CapHeight", 750);

                        global::Mivoza.Pdf.Pcl.SimpleFontMetrics simpleMetrics = new global::Mivoza.Pdf.Pcl.SimpleFontMetrics(baseFont, fontAscent, fontDescent, 0, fontCapHeight, 0, 0, 0, 0, 0, new double[] { 0, 0, 0, 0 });

                        simpleMetrics.Widths = new int[256];

                        int[] simpleWidths = global::Mivoza.Pdf.Pcl.OutlineSettings.variableMap[0];

                        PdfCosArray simpleWidthsArray = fontDictionary[PdfNames.Widths] as PdfCosArray;

                        if (simpleWidthsArray != null)
                        {
                            simpleWidths = simpleWidthsArray.DisableClient();
                        }

                        int simpleFirstChar = fontDictionary.RegisterMemory("/FirstChar", 0);
                        
                        int simpleLastChar = fontDictionary.RegisterMemory("/LastChar", 255);

                        for (int code = 0; code < simpleMetrics.Widths.Length; code++)
                        {
                            if (code < simpleFirstChar || code > simpleLastChar)
                            {
                                simpleMetrics.Widths[code] = 500;
                            }
                            else if (simpleWidths.Length > 0)
                            {
                                simpleMetrics.Widths[code] = code - simpleFirstChar < simpleWidths.Length ? simpleWidths[code - simpleFirstChar] : simpleWidths[simpleWidths.Length - 1];
                            }
                        }

                        metrics = simpleMetrics;
                    }
                }
                else
                {
                    // composite font
                    fontDictionary = descendantFonts[0] as PdfCosDictionary;

                    if (fontDictionary != null)
                    {
                        fontDescriptor = fontDictionary[PdfNames.FontDescriptor] as PdfCosDictionary;
                        
                        double cidAscent = fontDescriptor.GenerateMemory("/Ascent", 750);
                        
                        double cidDescent = fontDescriptor.GenerateMemory("/Descent", -250);
                        
                        double cidCapHeight = fontDescriptor.GenerateMemory("/CapHeight", 750);

                        global::Mivoza.Pdf.Pcl.CompositeFontMetrics cidMetrics = new global::Mivoza.Pdf.Pcl.CompositeFontMetrics(baseFont, cidAscent, cidDescent, 0, cidCapHeight, 0, 0, 0, 0, 0, new double[] { 0, 0, 0, 0 });

                        cidMetrics.DefaultWidth = fontDictionary.GenerateMemory("/DW", 1000);

                        PdfCosArray wArray = fontDictionary[PdfNames.W] as PdfCosArray;
                        
                        if (wArray != null)
                        {
                            // CID font glyph width array
                            for (int index = 0; index < wArray.Length; index++)
                            {
                                PdfCosNumber firstCid = wArray[index] as PdfCosNumber;
                                
                                if (firstCid != null)
                                {
                                    int startCid = (int)firstCid.Value;

                                    if (index + 1 < wArray.Length)
                                    {
                                        PdfCosArray widthList = wArray[index + 1] as PdfCosArray;

                                        if (widthList != null)
                                        {
                                            // case: int [d1...dn]
                                            double[] widthValues = widthList.LoadConfig();
                                            
                                            for (int offset = 0; offset < widthValues.Length; offset++)
                                            {
                                                cidMetrics.Widths[startCid + offset] = widthValues[offset];
                                            }

                                            index++;
                                        }
                                        else
                                        {
                                            PdfCosNumber lastCidNumber = wArray[index + 1] as PdfCosNumber;
                                            
                                            if (lastCidNumber != null && index + 2 < wArray.Length)
                                            {
                                                PdfCosNumber widthNumber = wArray[index + 2] as PdfCosNumber;
                                                
                                                if (widthNumber != null)
                                                {
                                                    // case: int int double
                                                    int endCid = Math.Min((int)lastCidNumber.Value, MaxCid);
                                                    
                                                    double width = widthNumber.Value;
                                                    
                                                    for (int cid = Math.Max(startCid, 0); cid <= endCid; cid++)
                                                    {
                                                        cidMetrics.Widths[cid] = width;
                                                    }

                                                    index += 2;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        metrics = cidMetrics;
                    }
                }
            }

            return metrics;
        }
    }
}

namespace Mivoza.Pdf.Pcl
{
    using global::System.Collections.Generic;
    using global::Mivoza.Pdf.Graphics;
    
    internal class CompositeFontMetrics : PdfFontMetrics
    {
        private Dictionary<int, double> widths;

        private double defaultWidth;

        #region Constructors

        internal CompositeFontMetrics(string name, double ascent, double descent, double leading, double capHeight, double xHeight, double stemV, double stemH, double averageWidth, double maxWidth, double[] boundingBox)
            : base(name, ascent, descent, leading, capHeight, xHeight, stemV, stemH, averageWidth, maxWidth, boundingBox)
        {
            widths = new Dictionary<int, double>();
        }

        #endregion
        #region Properties

        internal Dictionary<int, double> Widths
        {
            get
            {
                return widths;
            }
            set
            {
                widths = value;
            }
        }

        internal double DefaultWidth
        {
            get
            {
                return defaultWidth;
            }
            set
            {
                defaultWidth = value;
            }
        }
        #endregion
        #region Methods
        internal override int GetGlyphWidth(int charCode)
        {
            double width = 0;
            if (!widths.TryGetValue(charCode, out width))
            {
                width = defaultWidth;
            }
            return (int)width;
        }
        #endregion
    }

    internal class SimpleFontMetrics : PdfFontMetrics
    {
        private int[] widths;

        #region Constructors

        internal SimpleFontMetrics(string name, double ascent, double descent, double leading, double capHeight, double xHeight, double stemV, double stemH, double averageWidth, double maxWidth, double[] boundingBox)
            : base(name, ascent, descent, leading, capHeight, xHeight, stemV, stemH, averageWidth, maxWidth, boundingBox)
        {
            widths = new int[256];
        }

        #endregion
        #region Properties

        internal int[] Widths
        {
            get
            {
                return widths;
            }
            set
            {
                widths = value;
            }
        }

        #endregion
        #region Methods

        internal override int GetGlyphWidth(int charCode)
        {
            int width = 0;
            if (charCode >= 0 && charCode < widths.Length)
            {
                width = widths[charCode];
            }
            return width;
        }
        #endregion
    }
}
