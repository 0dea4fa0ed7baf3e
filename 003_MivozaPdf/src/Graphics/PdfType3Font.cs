/*
 * Builds and exposes the font dictionary of a Type 3 PDF font, whose glyphs are drawn by content
 * streams. The constructor fills ChangeResource with a name, type and subtype, a code range of
 * 0–255, 256 zero widths, an empty bounding box, an identity matrix, an encoding that names each
 * code by its two-digit hex, and an empty CharProcs dictionary. The glyph collection keeps
 * CharProcs in step under those same names, so adding a glyph for a code links that code to its
 * drawing stream. The public properties read and write the dictionary directly, and TestSymbol
 * combines FirstChar, LastChar, Widths and FontMatrix to report a character's width.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents Type3 PDF font.
    /// </summary>
    public class PdfType3Font : PdfFont
    {
        #region Fields

        /// <summary>
        /// Created last in the constructor, because it takes the CharProcs dictionary from
        /// ChangeResource when it is built.
        /// </summary>
        private PdfType3GlyphCollection glyphs;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfType3Font"/> class that has default font name.
        /// </summary>
        public PdfType3Font()
            : this("Unknown")
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfType3Font"/> class.
        /// </summary>
        /// <param name="name">The name of the font.</param>
        public PdfType3Font(string name)
            : base()
        {
            // A null, empty or whitespace-only name falls back to "Unknown", so the /Name entry
            // never ends up blank.
            if (name == null || name.Trim().Length == 0)
            {
                name = "Unknown";
            }

            ChangeResource = new PdfCosDictionaryContainer();
            ChangeResource[PdfNames.Name] = new PdfCosName("/" + name);
            ChangeResource[PdfNames.Type] = PdfNames.Font;
            ChangeResource[PdfNames.Subtype] = PdfNames.Type3;
            ChangeResource[PdfNames.FirstChar] = new PdfCosNumber(0);
            ChangeResource[PdfNames.LastChar] = new PdfCosNumber(0xff);
            // Holds 256 zeros, one for each code from FirstChar 0 to LastChar 255, so a code with
            // no width set reports zero width.
            ChangeResource[PdfNames.Widths] = new PdfCosArray(new double[0x100]);
            this.FontBBox = new PdfStandardRectangle(0, 0, 0, 0);
            // An identity matrix maps glyph-space units to text space without scaling.
            this.FontMatrix = new PdfMatrix(1, 0, 0, 1, 0, 0);
            ChangeResource[PdfNames.Encoding] = this.CreateDefaultEncodingDictionary();
            ChangeResource[PdfNames.CharProcs] = new PdfCosDictionaryContainer();

            // Must come after the CharProcs entry above: the collection reads that dictionary in
            // its constructor and writes each glyph's stream into it.
            this.glyphs = new PdfType3GlyphCollection(this);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets font glyphs.
        /// </summary>
        /// <value>Glyph collection.</value>
        public PdfType3GlyphCollection Glyphs
        {
            get
            {
                return this.glyphs;
            }
        }

        /// <summary>
        /// Gets or sets first character code.
        /// </summary>
        /// <value>First character code.</value>
        public byte FirstChar
        {
            get
            {
                // Reads the stored number through RegisterMemory and narrows it to byte, so only
                // codes 0–255 can be held. Changing FirstChar does not shift Widths, whose index 0
                // always belongs to the current FirstChar.
                return (byte)this.ChangeResource.RegisterMemory(PdfNames.FirstChar, 0);
            }

            set
            {
                this.ChangeResource[PdfNames.FirstChar] = new PdfCosNumber(value);
            }
        }

        /// <summary>
        /// Gets or sets last character code.
        /// </summary>
        /// <value>Last character code.</value>
        public byte LastChar
        {
            get
            {
                return (byte)this.ChangeResource.RegisterMemory(PdfNames.LastChar, 0xff);
            }

            set
            {
                this.ChangeResource[PdfNames.LastChar] = new PdfCosNumber(value);
            }
        }

        /// <summary>
        /// Gets or sets array of character glyphs widths. The width of i'th element is the width for the [i+firstcode] character code.
        /// </summary>
        /// <value>The array of character glyph widths.</value>
        public double[] Widths
        {
            get
            {
                double[] widths = null;
                // Returns null when the Widths entry is missing or is not an array; otherwise it
                // returns a double array built from it by LoadConfig.
                PdfCosArray widthsArray = this.ChangeResource[PdfNames.Widths] as PdfCosArray;
                if (widthsArray != null)
                {
                    widths = widthsArray.LoadConfig();
                }

                return widths;
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Widths");
                }

                // Replaces the whole entry. TestSymbol gives zero width to codes past the end of
                // the array, so a shorter array leaves those codes at zero.
                this.ChangeResource[PdfNames.Widths] = new PdfCosArray(value);
            }
        }

        /// <summary>
        /// Gets or sets font bounding box.
        /// </summary>
        /// <value>Font bounding box.</value>
        public PdfStandardRectangle FontBBox
        {
            get
            {
                PdfStandardRectangle rect = null;
                PdfCosArray arr = this.ChangeResource[PdfNames.FontBBox] as PdfCosArray;
                // Fewer than four numbers cannot form a rectangle, so the getter returns null in
                // that case.
                if (arr != null && arr.Length >= 4)
                {
                    rect = new PdfStandardRectangle(arr);
                }

                return rect;
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("FontBBox");
                }
                
                this.ChangeResource[PdfNames.FontBBox] = value.COSObject;
            }
        }

        /// <summary>
        /// Gets or sets font transformation matrix.
        /// </summary>
        /// <value>Font transformation matrix.</value>
        public PdfMatrix FontMatrix
        {
            get
            {
                PdfMatrix fontMatrix = null;
                PdfCosArray arr = this.ChangeResource[PdfNames.FontMatrix] as PdfCosArray;
                if (arr != null && arr.Length >= 6)
                {
                    fontMatrix = new PdfMatrix(arr.LoadConfig());
                }

                return fontMatrix;
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("FontMatrix");
                }

                // Written in the PDF matrix order [a b c d e f]. The getter turns an array of at
                // least six numbers back into a PdfMatrix and returns null otherwise.
                this.ChangeResource[PdfNames.FontMatrix] = new PdfCosArray(new double[] { value.M11, value.M12, value.M21, value.M22, value.TX, value.TY });
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The Differences array starts at code 0 and names each of the 256 codes by its lowercase
        /// two-digit hex: code 10 becomes /0a and code 65 becomes /41. PdfType3GlyphCollection keys
        /// CharProcs with the same format, which ties each code to its glyph stream.
        /// </summary>
        private PdfCosDictionaryContainer CreateDefaultEncodingDictionary()
        {
            PdfCosDictionaryContainer result = new PdfCosDictionaryContainer();
            result[PdfNames.Type] = PdfNames.Encoding;

            PdfCosArray diff = new PdfCosArray();
            // The leading number is the first code, and the names that follow apply to the
            // consecutive codes 0, 1, 2 and onward.
            diff.Add(new PdfCosNumber(0));
            for (int i = 0; i < 0x100; i++)
            {
                string glyphName = i.ToString("x02");
                diff.Add(new PdfCosName("/" + glyphName));
            }

            result[PdfNames.Differences] = diff;

            return result;
        }

        #endregion

        #region Override Methods

        internal override bool IncreaseClient
        {
            get
            {
                return true;
            }
        }

        internal override double ResolveReference
        {
            get
            {
                return this.Size;
            }
        }

        internal override double DeployFile
        {
            get
            {
                return this.Size;
            }
        }

        internal override byte[] ConnectRegistry(string text, bool encoding)
        {
            // Wraps the text returned by RemoveFunction in parentheses to form a PDF literal
            // string operand, then converts it to bytes.
            text = "(" + RemoveFunction(text) + ")";

            return ReferenceService.BatchBuildView.QuoteIcon(text);
        }

        internal override double TestSymbol(char unicodeCharacter)
        {
            double width = 0;
            // The character is narrowed to one byte, which keeps only its low 8 bits, and is then
            // made relative to FirstChar. With FirstChar 32, 'A' (65) becomes index 33, which is
            // read from Widths only if 65 ≤ LastChar and 33 lies inside the array; otherwise the
            // width stays 0.
            int charCode = (byte)unicodeCharacter - this.FirstChar;
            if (charCode >= 0 && (byte)unicodeCharacter <= this.LastChar)
            {
                double[] w = this.Widths;
                if (charCode < w.Length)
                {
                    width = w[charCode];
                }
            }

            PdfPoint scaleFactor = this.FontMatrix.OpenStream();

            // The width is scaled by the X of the point that FontMatrix.OpenStream returns, then
            // multiplied by 1000.
            return width * scaleFactor.X * 1000;
        }

        #endregion
    }
}
