/*
 * Represents a PDF font that is either one of the fourteen built-in faces or, for face values of
 * 100 and above, a font subset held in a DomainSite. The face value drives everything. Setting
 * FontFace, Bold or Italic picks a face and rebuilds the font dictionary through UpdateCondition,
 * which then refreshes the metrics through SaveQueue. Width, height, underline and text-encoding
 * members all branch on whether a subset object exists: they read static OutlineSettings tables
 * when it does not, and delegate to the subset when it does.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Defines standard (base) font used in a PDF document.
    /// </summary>
    public class PdfStandardFont : PdfFont
    {
	    /// <summary>
        /// Font subset
        /// </summary>
        private DomainSite outputHeader;
        /// <summary>
        /// Font Face
        /// </summary>
        private PdfStandardFontFace parentCategory;

	    /// <summary>
        /// Creates new standard PDF font from PDF structure
        /// </summary>
	    /// <param name="currentUserData">PDF font structure</param>
        internal PdfStandardFont(PdfCosDictionary currentUserData)
        {
            // The parsed dictionary is kept as the resource as it is, not rebuilt. The
            // outputHeader field stays null, so this font always uses the standard-font branches.
            this.ChangeResource = currentUserData;
            // A missing or unmatched /BaseFont name leaves parentCategory at its field default
            // rather than throwing. Metrics are then built for that default face.
            string font = currentUserData.EditComponent("/BaseFont", null);
            if (font == "/Helvetica") this.parentCategory = PdfStandardFontFace.Helvetica;
            else if (font == "/Helvetica-Bold") this.parentCategory = PdfStandardFontFace.HelveticaBold;
            else if (font == "/Helvetica-Oblique") this.parentCategory = PdfStandardFontFace.HelveticaItalic;
            else if (font == "/Helvetica-BoldOblique") this.parentCategory = PdfStandardFontFace.HelveticaBoldItalic;
            else if (font == "/Times-Roman") this.parentCategory = PdfStandardFontFace.TimesRoman;
            else if (font == "/Times-Bold") this.parentCategory = PdfStandardFontFace.TimesRomanBold;
            else if (font == "/Times-Italic") this.parentCategory = PdfStandardFontFace.TimesRomanItalic;
            else if (font == "/Times-BoldItalic") this.parentCategory = PdfStandardFontFace.TimesRomanBoldItalic;
            else if (font == "/Courier") this.parentCategory = PdfStandardFontFace.Courier;
            else if (font == "/Courier-Bold") this.parentCategory = PdfStandardFontFace.CourierBold;
            else if (font == "/Courier-Oblique") this.parentCategory = PdfStandardFontFace.CourierItalic;
            else if (font == "/Courier-BoldOblique") this.parentCategory = PdfStandardFontFace.CourierBoldItalic;
            else if (font == "/Symbol") this.parentCategory = PdfStandardFontFace.Symbol;
            else if (font == "/ZapfDingbats") this.parentCategory = PdfStandardFontFace.ZapfDingbats;
            // Only the metrics are refreshed here, because UpdateCondition would replace the
            // dictionary read from the document.
            this.SaveQueue();
        }

        /// <summary>
        /// Creates new standard font with Helvetica font and size of 10 points
        /// </summary>
        public PdfStandardFont() : this(PdfStandardFontFace.Helvetica, 10d) { }

        /// <summary>
        /// Creates standard font with specified font face and font size
        /// </summary>
        /// <param name="fontFace">Standard font face</param>
        /// <param name="size">Font size</param>
        public PdfStandardFont(PdfStandardFontFace fontFace, double size)
        {
            // Size must be assigned before UpdateCondition runs, because a subset face passes the
            // current Size to the DomainSite constructor.
            this.Size = size;
            this.parentCategory = fontFace;
            this.Underline = false;
            this.Strikethrough = false;
            // Any face value of 100 or more makes UpdateCondition build a subset instead of a
            // Type1 dictionary.
            this.ChangeResource = this.UpdateCondition();
        }

        /// <summary>
        /// Creates copy of the specified standard font
        /// </summary>
        /// <param name="font">Standard font to copy.</param>
        public PdfStandardFont(PdfStandardFont font)
        {
            this.Size = font.Size;
            this.parentCategory = font.FontFace;
            // The face already equals the source face, so these Bold and Italic setters find no
            // face change. They only pass the flags to the base class, and no dictionary is
            // rebuilt until the next line.
            this.Italic = font.Italic;
            this.Bold = font.Bold;
            this.Underline = font.Underline;
            this.Strikethrough = font.Strikethrough;
            this.ChangeResource = this.UpdateCondition();
        }

        /// <summary>
        /// Gets or sets standard font face.
        /// </summary>
        public PdfStandardFontFace FontFace
        {
            get { return this.parentCategory; }
            set {
                // Assigning the current face again skips the rebuild, so the resource dictionary
                // and the metrics object stay the same instances.
                if (this.parentCategory != value)
                {
                    this.parentCategory = value;
                    this.ChangeResource = this.UpdateCondition();
                }
            }
        }

        /// <summary>
        /// Indicates whether or not the font is bold.
        /// </summary>
        public override bool Bold
        {
            get
            {
                // Bold is derived from the face alone, not from the value stored through
                // base.Bold. Every face not listed here, including any value outside the named
                // cases, reports true.
                switch (this.parentCategory)
                {
                    case PdfStandardFontFace.Helvetica:
                    case PdfStandardFontFace.HelveticaItalic:
                    case PdfStandardFontFace.TimesRoman:
                    case PdfStandardFontFace.TimesRomanItalic:
                    case PdfStandardFontFace.Courier:
                    case PdfStandardFontFace.CourierItalic:
                    case PdfStandardFontFace.Symbol:
                    case PdfStandardFontFace.ZapfDingbats:
                        return false;
                    default:
                        return true;
                }
            }
            set
            {
                // The flag is handed to the base class before the face mapping, so it is recorded
                // even when the face cannot change.
                base.Bold = value;
                PdfStandardFontFace newFontFace = this.parentCategory;
                // Each family maps to its bold partner when setting true and back when setting
                // false, and the italic part is kept. For example, HelveticaItalic with value true
                // becomes HelveticaBoldItalic. Setting true on a face that is already bold falls
                // through unchanged.
                switch (this.parentCategory)
                {
                    case PdfStandardFontFace.Helvetica:
                        if (value) newFontFace = PdfStandardFontFace.HelveticaBold;
                        break;

                    case PdfStandardFontFace.HelveticaBold:
                        if (!value) newFontFace = PdfStandardFontFace.Helvetica;
                        break;

                    case PdfStandardFontFace.HelveticaItalic:
                        if (value) newFontFace = PdfStandardFontFace.HelveticaBoldItalic;
                        break;

                    case PdfStandardFontFace.HelveticaBoldItalic:
                        if (!value) newFontFace = PdfStandardFontFace.HelveticaItalic;
                        break;
                    
                    case PdfStandardFontFace.Courier:
                        if (value) newFontFace = PdfStandardFontFace.CourierBold;
                        break;

                    case PdfStandardFontFace.CourierBold:
                        if (!value) newFontFace = PdfStandardFontFace.Courier;
                        break;

                    case PdfStandardFontFace.CourierItalic:
                        if (value) newFontFace = PdfStandardFontFace.CourierBoldItalic;
                        break;

                    case PdfStandardFontFace.CourierBoldItalic:
                        if (!value) newFontFace = PdfStandardFontFace.CourierItalic;
                        break;

                    case PdfStandardFontFace.TimesRoman:
                        if (value) newFontFace = PdfStandardFontFace.TimesRomanBold;
                        break;

                    case PdfStandardFontFace.TimesRomanBold:
                        if (!value) newFontFace = PdfStandardFontFace.TimesRoman;
                        break;

                    case PdfStandardFontFace.TimesRomanItalic:
                        if (value) newFontFace = PdfStandardFontFace.TimesRomanBoldItalic;
                        break;

                    case PdfStandardFontFace.TimesRomanBoldItalic:
                        if (!value) newFontFace = PdfStandardFontFace.TimesRomanItalic;
                        break;

                    case PdfStandardFontFace.Symbol:
                    // Symbol and ZapfDingbats have no bold variant and keep their face. Faces with
                    // no case here are also left as they are.
                    case PdfStandardFontFace.ZapfDingbats:
                        newFontFace = this.parentCategory;
                        break;
                }
                if (newFontFace != this.parentCategory)
                {
                    // The face is changed through the property, so the dictionary and metrics are
                    // rebuilt.
                    this.FontFace = newFontFace;
                }
            }
        }

        /// <summary>
        /// Indicates whether or not the font is italic.
        /// </summary>
        public override bool Italic
        {
            get
            {
                // Italic is read from the face, in the same way as Bold. Only the upright faces
                // listed here report false.
                switch (this.parentCategory)
                {
                    case PdfStandardFontFace.Helvetica:
                    case PdfStandardFontFace.HelveticaBold:
                    case PdfStandardFontFace.TimesRoman:
                    case PdfStandardFontFace.TimesRomanBold:
                    case PdfStandardFontFace.Courier:
                    case PdfStandardFontFace.CourierBold:
                    case PdfStandardFontFace.Symbol:
                    case PdfStandardFontFace.ZapfDingbats:
                        return false;
                    default:
                        return true;
                }
            }
            set
            {
                base.Italic = value;
                PdfStandardFontFace newFontFace = this.parentCategory;
                // This mirrors the Bold setter and keeps the weight. For example, TimesRomanBold
                // with value true becomes TimesRomanBoldItalic, and TimesRomanBoldItalic with
                // value false becomes TimesRomanBold.
                switch (this.parentCategory)
                {
                    case PdfStandardFontFace.Helvetica:
                        if (value) newFontFace = PdfStandardFontFace.HelveticaItalic;
                        break;

                    case PdfStandardFontFace.HelveticaBold:
                        if (value) newFontFace = PdfStandardFontFace.HelveticaBoldItalic;
                        break;

                    case PdfStandardFontFace.HelveticaItalic:
                        if (!value) newFontFace = PdfStandardFontFace.Helvetica;
                        break;

                    case PdfStandardFontFace.HelveticaBoldItalic:
                        if (!value) newFontFace = PdfStandardFontFace.HelveticaBold;
                        break;

                    case PdfStandardFontFace.Courier:
                        if (value) newFontFace = PdfStandardFontFace.CourierItalic;
                        break;

                    case PdfStandardFontFace.CourierBold:
                        if (value) newFontFace = PdfStandardFontFace.CourierBoldItalic;
                        break;

                    case PdfStandardFontFace.CourierItalic:
                        if (!value) newFontFace = PdfStandardFontFace.Courier;
                        break;

                    case PdfStandardFontFace.CourierBoldItalic:
                        if (!value) newFontFace = PdfStandardFontFace.CourierBold;
                        break;

                    case PdfStandardFontFace.TimesRoman:
                        if (value) newFontFace = PdfStandardFontFace.TimesRomanItalic;
                        break;

                    case PdfStandardFontFace.TimesRomanBold:
                        if (value) newFontFace = PdfStandardFontFace.TimesRomanBoldItalic;
                        break;

                    case PdfStandardFontFace.TimesRomanItalic:
                        if (!value) newFontFace = PdfStandardFontFace.TimesRoman;
                        break;

                    case PdfStandardFontFace.TimesRomanBoldItalic:
                        if (!value) newFontFace = PdfStandardFontFace.TimesRomanBold;
                        break;

                    case PdfStandardFontFace.Symbol:
                    // Symbol and ZapfDingbats have no italic variant, so the face stays the same.
                    case PdfStandardFontFace.ZapfDingbats:
                        newFontFace = this.parentCategory;
                        break;
                }
                if (newFontFace != this.parentCategory)
                {
                    this.FontFace = newFontFace;
                }
            }
        }
	
        /// <summary>
        /// Gets width of the character.
        /// </summary>
        /// <param name="currentUserData">Character.</param>
        /// <returns>Character width</returns>
        internal override double TestSymbol(char currentUserData)
        {
            // A null subset object means a standard face, whose widths come from a static table
            // indexed by face.
            if (this.outputHeader == null)
            { 
                // Standard font.
                byte[] translateRegistry = ReferenceService.BatchBuildView.QuoteIcon(currentUserData.ToString());
                // The first byte of the encoded character, from 0 to 255, picks the entry in the
                // face's row. Only that single byte is used.
                return OutlineSettings.variableMap[(int)this.parentCategory][(int)translateRegistry[0]] ;
            }
            else
            {
                // TrueType font subset.
                return this.outputHeader.ReplaceActivity(currentUserData);
            }
        }

        /// <summary>
        /// Gets font normalized height.
        /// </summary>
        internal override double ResolveReference
        {
            get
            {
                // For a standard face, the table value is scaled by size per thousand units. For
                // example, Size 10 with a table value of 700 gives 10 * 700 / 1000 = 7.
                if (this.outputHeader == null)
                { 
                    // Standard font.
                    return this.Size * OutlineSettings.dataAvailable[(int)this.parentCategory] / 1000d;
                }
                else
                {
                    // TrueType font subset.
                    return this.outputHeader.ResolveReference;
                }
            }
        }

        /// <summary>
        /// Gets font height.
        /// </summary>
        internal override double DeployFile
        {
            get
            {
                // For a standard face, the height reported is the point size itself.
                if (this.outputHeader == null)
                {
                    // Standard font.
                    return this.Size;
                }
                else
                {
                    // TrueType font subset.
                    return this.outputHeader.DeployFile;
                }
            }
        }
		
        /// <summary>
        /// Gets a boolean value indicates that underline will be under the text ascent line.
        /// </summary>
        internal override bool IncreaseClient
        {
            get
            {
                // For a standard face, this always returns true. For a subset, the answer comes
                // from the subset object.
                if (this.outputHeader == null)
                {
                    return true;
                }
                else
                {
                    return this.outputHeader.IncreaseClient;
                }
            }
        }

        /// <summary>
        /// Updates font data
        /// </summary>
        /// <returns>Font data.</returns>
        private PdfCosDictionaryContainer UpdateCondition()
        {
            // The returned dictionary is assigned to ChangeResource by each caller. This method
            // also resets outputHeader, the encoding and the metrics, so those all follow the face
            // after any call.
            PdfCosDictionaryContainer font = null;
            int font14 = (int)this.parentCategory;
            // Face values below 100 are the built-in faces. Any higher value is treated as a
            // subset face.
            if (font14 < 100)
            { 
                // 14 standard font.
                this.outputHeader = null;
                font = new PdfCosDictionaryContainer();
                font[PdfNames.Type] = (PdfCosObject)PdfNames.Font;
                font[PdfNames.Subtype] = (PdfCosObject)PdfNames.Type1;
                // Only face values below 12 receive an /Encoding entry. The others are written
                // with no encoding key.
                if (font14 < 12)
                {
                    font[PdfNames.Encoding] = (PdfCosObject)PdfNames.WinAnsiEncoding;
                }
                // The face value indexes the same name table that SaveQueue uses, so the
                // dictionary name and the metrics name always come from one entry.
                font[PdfNames.BaseFont] = new PdfCosName(OutlineSettings.currentUserData[font14]);
                this.encoding = new ReferenceService();
            }
            else
            {
                // TrueType font subset.
                this.outputHeader = new DomainSite(this.parentCategory, this.Size);
                // The subset's own resource is reused as this font's dictionary. If that resource
                // is not a PdfCosDictionaryContainer, the cast yields null.
                font = this.outputHeader.ChangeResource as PdfCosDictionaryContainer;
                this.encoding = new ConnectionEventArgs();
            }
            // The metrics are refreshed after outputHeader is set, so SaveQueue takes the branch
            // that matches the new face.
            this.SaveQueue();
            return font;
        }

        /// <summary>
        /// Updates metrics of the standard font.
        /// </summary>
        private void SaveQueue()
        {
            // For a standard face, the metrics are built from per-face static tables. For a subset
            // face, the subset's own metrics object is used.
            if (this.outputHeader == null)
            {
                int fc = (int)this.parentCategory;
                // This drops the first character of the table entry that UpdateCondition writes as
                // the BaseFont name.
                string fn = OutlineSettings.currentUserData[fc].Substring(1);
                double[] kerns = OutlineSettings.messageLength[fc];
                double at = OutlineSettings.cancelCount[fc];
                double dl = OutlineSettings.rootWrapper[fc];
                // These arguments are fixed at zero for every standard face, and no table supplies
                // them.
                double pr = 0.0d;
                double ah = OutlineSettings.dataAvailable[fc];
                double ul = OutlineSettings.cancelLength[fc];
                double us = 0.0d;
                double us2 = 0.0d;
                double uno = OutlineSettings.activeLock[fc];
                double nps = 0.0d;
                // A new metrics object replaces the old one on every call, so callers holding the
                // old instance do not see the change.
                this.fontMetrics = new PdfFontMetrics(fn, at, dl, pr, ah, ul, us, us2, uno, nps, kerns);
            }
            else
            {
                this.fontMetrics = this.outputHeader.Metrics;
            }
        }

        /// <summary>
        /// Prepares text for use in text drawing.
        /// </summary>
        /// <param name="currentUserData">Text.</param>
        /// <returns>Encoded text bytes.</returns>
        internal override byte[] ConnectRegistry(string currentUserData, bool nameID)
        {
            if (this.outputHeader == null)
            { 
                // Standard font.
                currentUserData = "(" + this.RemoveFunction(currentUserData) + ")";
                // The standard branch ignores nameID. Only the subset branch receives it.
                return ReferenceService.BatchBuildView.QuoteIcon(currentUserData);
            }
            else
            { // TrueType font subset.
                // The subset object performs its own encoding of the text.
                return this.outputHeader.ConnectRegistry(currentUserData, nameID);
            }
        }
    }
}
