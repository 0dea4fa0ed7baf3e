/*
 * Wraps a TrueType font program and its PDF font dictionary so text can be measured, encoded and
 * subset. Fonts come from three sources: a dictionary loaded from a document, a font stream read
 * through SetupNewFont, or another font copied by reference. Every path ends with ReadFontMetrics,
 * which fills _widths and fontMetrics from the dictionary. Simple fonts (Subtype /TrueType, tested
 * by IncreaseClient) are written as parenthesized byte strings. Other fonts are written as
 * two-byte hex glyph ids, and DisconnectGroup and Subset keep the font program and the W array in
 * step with the glyphs used.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Encodings;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents the TrueType font.
	/// </summary>
	public class PdfTrueTypeFont : PdfFont
	{
        /// <summary>
        /// The embedded program is parsed only when subset is true and the descriptor holds
        /// FontFile2. Otherwise just the name is kept, and measuring falls back to the widths read
        /// from the dictionary.
        /// </summary>
        internal PdfTrueTypeFont(PdfCosDictionary fontResource, bool subset)
        {
            this.ChangeResource = fontResource;

			var descriptor = this.ChangeResource[PdfNames.FontDescriptor] as PdfCosDictionary;
            if (descriptor != null)
            {
                var fontFile = descriptor[PdfNames.FontFile2] as PdfCosStream;
			    // Without a descriptor neither branch runs, so trueTypeFontName stays null.
			    if (fontFile != null && subset == true)
			    {
				    this.trueTypeFont = new TrueTypeFontFile(fontFile.DecodedStream);
                    this.trueTypeFontName = this.trueTypeFont.FontName;
			    }
                else
                {
                    // Drops the leading slash of /BaseFont, so "/ABCDEF+Arial" becomes
                    // "ABCDEF+Arial" before the tag is stripped below.
                    this.trueTypeFontName = fontResource.EditComponent("/BaseFont", "/").Substring(1);
                   
                    // Everything up to and including the first '+' is removed, so "ABCDEF+Arial"
                    // becomes "Arial"; a name without '+' is kept whole.
                    int n = this.trueTypeFontName.IndexOf('+');
                    if (n != -1)
                        this.trueTypeFontName = this.trueTypeFontName.Substring(n + 1);
                }
            }

            // /Encoding may be a name or a dictionary; for a dictionary its /BaseEncoding name is
            // used, and when neither is found an empty name is passed on.
            PdfCosName encodingName = this.ChangeResource[PdfNames.Encoding] as PdfCosName;
			if (encodingName == null)
			{
                var encodingDictionary = this.ChangeResource[PdfNames.Encoding] as PdfCosDictionary;
				if (encodingDictionary != null)
				{
					encodingName = encodingDictionary[PdfNames.BaseEncoding] as PdfCosName;
				}
			}

			string encodingValue = encodingName != null ? encodingName.Value : "";
			this.encoding = PdfEncoding.GetBaseEncoding(encodingValue);

            // Text copy is on for every loaded font, so DisconnectGroup(string) also records the characters
            // used.
            this.enableTextCopy = true;

            // Must run after ChangeResource is set, because widths and the descriptor are read from it.
            this.ReadFontMetrics();
        }

		/// <summary>
		/// Same as the five-argument form with strikeout false.
		/// </summary>
		internal PdfTrueTypeFont(Stream fontFileStream, double size, bool subset)
            : this(fontFileStream, size, subset, false)
        {
        }

        /// <summary>
        /// The stream is parsed at once, and SetupNewFont then builds a new font dictionary from it
        /// with WinAnsi encoding.
        /// </summary>
        internal PdfTrueTypeFont(Stream fontFileStream, double size, bool subset, bool strikeout)
        {
            this.Size = size;
            this.trueTypeFont = new TrueTypeFontFile(fontFileStream);
            this.SetupNewFont(subset, strikeout);
        }

        /// <summary>
        /// Shares the font program, resource, metrics, widths and encoding with the source font and
        /// takes its name and settings; changes to the shared objects show in both fonts.
        /// </summary>
        internal PdfTrueTypeFont(PdfTrueTypeFont font)
        {
            this.Size = font.Size;
            this.trueTypeFont = font.TrueTypeFontLowLevel;
            this.ChangeResource = font.ChangeResource;
            this.fontMetrics = font.fontMetrics;
            this.encoding = font.encoding;
            this._widths = font._widths;
            this.trueTypeFontName = font.trueTypeFontName;
            this.enableTextCopy = font.enableTextCopy;
            this.allowSubsetting = font.allowSubsetting;
        }

        internal PdfTrueTypeFont(Stream fontFileStream, int index, double size, bool subset, bool strikeout)
        {
            this.Size = size;
            this.trueTypeFont = new TrueTypeFontFile(fontFileStream);
            ((TrueTypeFontFile)this.trueTypeFont).Index = index;
            // The index is set before SetupNewFont, so it is already in effect when tables are
            // added and the name and resource are read from the program.
            this.SetupNewFont(subset, strikeout);
        }

        /// <summary>
        /// Set directly by RecreateFont to hand the loaded program to a new font; the copy
        /// constructor reads it to share the program.
        /// </summary>
        internal FontFileBase TrueTypeFontLowLevel
        {
            get
            {
                return this.trueTypeFont;
            }
            set
            {
                this.trueTypeFont = value;
            }
        }

        /// <summary>
        /// Kerning is off unless a subclass turns it on, so by default ExitAssembly falls back to
        /// the base measurement.
        /// </summary>
        internal override bool BuildDatabase
        {
            get
            {
				return this.enableKerning == true && this.trueTypeFont != null && this.trueTypeFont.SubsetData != null;
            }
        }

		/// <summary>
		/// Subsetting can only be switched off: the setter does nothing once the flag is false, so
		/// a false value can never return to true.
		/// </summary>
		internal bool AllowSubsetting
		{
			get
			{
				return this.allowSubsetting;
			}
			set
			{
				// The program's EnableSubsetting flag is updated together with this one so both
				// stay in agreement.
				if (this.allowSubsetting == true)
				{
					this.allowSubsetting = value;
					this.trueTypeFont.EnableSubsetting = this.allowSubsetting;
                    
                    //update font name
                    if (this.allowSubsetting == false)
                    {
                        // The subset tag is removed from the name, so "/ABCDEF+Arial" becomes
                        // "/Arial", and the result is written to both /BaseFont and /Name. A name
                        // without '+' is written back unchanged.
                        string s = this.ChangeResource.EditComponent("/BaseFont", "");
                        int n = s.IndexOf("+");
                        if (n >= 0)
                        {
                            s = "/" + s.Substring(n + 1);
                        }
							
                        this.ChangeResource[PdfNames.BaseFont] = new PdfCosName(s);
                        this.ChangeResource[PdfNames.Name] = new PdfCosName(s);
                    }
				}
			}
		}

		/// <summary>
		/// Ascent in text space units. It uses /Ascent, falls back to /CapHeight when that is
		/// missing or negative, and falls back to 750 after that. For example, Size 12 and Ascent
		/// 800 give 12 * 800 / 1000 = 9.6.
		/// </summary>
		internal override double ResolveReference
		{
			get
			{
                double ascent = 750;
                PdfCosDictionary descriptor = null;
                // A simple font holds its descriptor directly. Any other subtype reads it from the
                // first entry of /DescendantFonts, with no null checks on that path.
                if (this.IncreaseClient == true)
                {
                    descriptor = this.ChangeResource[PdfNames.FontDescriptor] as PdfCosDictionary;
                }
                else
                {
                    var descendants = this.ChangeResource[PdfNames.DescendantFonts] as PdfCosArray;
                    PdfCosDictionary descendantFont = (PdfCosDictionary)descendants[0];
                    descriptor = descendantFont[PdfNames.FontDescriptor] as PdfCosDictionary;
                }

                // The 750 set above is always overwritten here; only the negative default from
                // GenerateMemory triggers the fallbacks. An Ascent of 0 is kept as 0.
                ascent = descriptor.GenerateMemory("/Ascent", -1);
				if (ascent < 0)
				{
                    ascent = descriptor.GenerateMemory("/CapHeight", -1);
					if (ascent < 0)
					{
						ascent = 750;
					}
				}

                return this.Size * ascent / 1000;
			}
		}

		/// <summary>
		/// Line height in text space units. The nominal Size is used unless ascent plus the
		/// absolute descent exceeds 1000 units, in which case it is scaled up.
		/// </summary>
		internal override double DeployFile
		{
			get
			{
				double fontHeight = this.Size;
				// For example, Ascent 900 and Descent -300 give 1200, so a size of 12 yields 1200
				// / 1000 * 12 = 14.4. A total of 1000 or less leaves 12.
				double fh = this.fontMetrics.Ascent + Math.Abs(this.fontMetrics.Descent);
				if (fh > 1000)
				{
                    fontHeight = fh / 1000 * this.Size;
				}

                return fontHeight;
			}
		}

		/// <summary>
		/// True only when /Subtype is exactly /TrueType. This choice selects the single-byte
		/// encoding path over the two-byte glyph id path in EncodeString, ConnectRegistry,
		/// CleanEditor and Subset.
		/// </summary>
		internal override bool IncreaseClient
		{
			get
			{
                return this.ChangeResource.EditComponent("/Subtype", "") == "/TrueType";
			}
		}

        /// <summary>
        /// The name from the program, or from /BaseFont with its subset tag removed; it is null
        /// when a loaded font had no descriptor.
        /// </summary>
        public string Name
        {
            get
            {
                return this.trueTypeFontName;
            }
        }

        /// <summary>
        /// Widths are read first. The descriptor is then taken from the font itself or from its
        /// first descendant, and with no descriptor at all fontMetrics keeps whatever value it had
        /// before.
        /// </summary>
        void ReadFontMetrics()
        {
            this.ReadWidths();

			// Looked up on the current ChangeResource, so callers must replace the resource before
			// calling this, as RecreateFont does.
			var descriptor = this.ChangeResource[PdfNames.FontDescriptor] as PdfCosDictionary;
			if (descriptor == null)
			{
			    var descendants = this.ChangeResource[PdfNames.DescendantFonts] as PdfCosArray;
				if (descendants != null)
				{
					PdfCosDictionary descendantFont = descendants[0] as PdfCosDictionary;
					if (descendantFont != null)
					{
						descriptor = descendantFont[PdfNames.FontDescriptor] as PdfCosDictionary;
					}
				}
			}

			if (descriptor != null)
			{
				string FontFamily = StandardFontNames.Normalize(descriptor.EditComponent("/FontName", "/").Substring(1));

				// A missing FontBBox becomes four zeros, so PdfFontMetrics always receives a box.
				var o = descriptor[PdfNames.FontBBox] as PdfCosArray;
				if (o == null)
				{
					o = new PdfCosArray(new double[4]);
				}

                // Each missing descriptor entry defaults to 0 rather than failing.
                double Ascent = descriptor.GenerateMemory("/Ascent", 0);
                double Descent = descriptor.GenerateMemory("/Descent", 0);
                double Leading = descriptor.GenerateMemory("/Leading", 0);
                double CapHeight = descriptor.GenerateMemory("/CapHeight", 0);
                double XHeight = descriptor.GenerateMemory("/XHeight", 0);
                double StemV = descriptor.GenerateMemory("/StemV", 0);
                double StemH = descriptor.GenerateMemory("/StemH", 0);
                double AvgWidth = descriptor.GenerateMemory("/AvgWidth", 0);
                double MaxWidth = descriptor.GenerateMemory("/MaxWidth", 0);

				fontMetrics = new PdfFontMetrics(FontFamily, Ascent, Descent, Leading, CapHeight, XHeight, StemV, StemH, AvgWidth, MaxWidth, o.LoadConfig());
			}
        }

        /// <summary>
        /// The flags and WinAnsi encoding are set before the resource is built. The program's
        /// AddTable runs before its name and dictionary are read from it, and ReadFontMetrics comes
        /// last because it reads the new dictionary.
        /// </summary>
        void SetupNewFont(bool subset, bool strikeout)
        {
            this.allowSubsetting = true;
            this.enableTextCopy = true;
            this.encoding = StandardEncodings.WinAnsi;
            this.trueTypeFont.AddTable();
			this.trueTypeFontName = this.trueTypeFont.FontName;
			this.ChangeResource = this.trueTypeFont.CreateFontResource(subset, strikeout);
            this.ReadFontMetrics();
        }

        /// <summary>
        /// Builds _widths as flat triples of first code, last code and width. Lookup in TestSymbol
        /// steps through the array three entries at a time.
        /// </summary>
        void ReadWidths()
        {
            List<ushort> widths = new List<ushort>();

            var widthsArray = this.ChangeResource[PdfNames.Widths] as PdfCosArray;
			PdfCosArray j = null;
			PdfCosNumber dw = null;
            if (widthsArray == null)
            {
                var desc = this.ChangeResource[PdfNames.DescendantFonts] as PdfCosArray;
                if (desc != null)
                {
                    PdfCosDictionary d = desc[0] as PdfCosDictionary;
                    if (d != null)
                    {
                        j = d[PdfNames.W] as PdfCosArray;
                        dw = d[PdfNames.DW] as PdfCosNumber;
                    }
                }
            }

            // A simple /Widths array gives one triple per code starting at /FirstChar. For
            // example, FirstChar 32 with widths [250 333] gives (32,32,250) and (33,33,333).
            if (widthsArray != null)
            {
                int j2 = this.ChangeResource.RegisterMemory("/FirstChar", 0);
                for (int i2 = 0; i2 < widthsArray.Length; ++i2)
                {
                    double width = widthsArray.GetElementAsNumber(i2);
                    widths.Add((ushort)j2);
                    widths.Add((ushort)j2);
                    widths.Add((ushort)width);

                    ++j2;
                }
            }
            else if (j != null)
            {
                ushort first, w, width, w2;
                int length, length2;
                PdfCosObject nextItem;
				PdfCosArray proposedCount = null;

                length = j.Length;
                // W holds two forms. "c [w1 w2 ...]" gives consecutive codes from c, and "c1 c2 w"
                // gives one width for a range. The index advances by 2 or 3 to match the form just
                // read.
                for (int i = 0; i < length; )
                {
                    first = (ushort)j.GetElementAsNumber(i);
                    nextItem = j[i + 1];
					proposedCount = nextItem as PdfCosArray;
                    // For example, "1 [500 600]" yields (1,1,500) and (2,2,600).
                    if (proposedCount != null)
                    {
                        length2 = proposedCount.Length;
                        for (w2 = 0; w2 < length2; w2++)
                        {
							width = (ushort)proposedCount.GetElementAsNumber(w2);
                            widths.Add((ushort)(first + w2));
                            widths.Add((ushort)(first + w2));
                            widths.Add(width);
                        }

                        i += 2;
                    }
                    else
                    {
                        // For example, "10 20 400" yields a single triple (10,20,400).
                        w = (ushort)j.GetElementAsNumber(i + 1);
                        width = (ushort)j.GetElementAsNumber(i + 2);
                        widths.Add(first);
                        widths.Add(w);
                        widths.Add(width);
                        i += 3;
                    }
                }
            }
            else if (dw != null)
            {
                // Only a /DW default is present, so it covers every code from 0 to 65535. With
                // none of the three sources the array is empty, and TestSymbol returns 1000.
                widths.Add(0);
                widths.Add(ushort.MaxValue);
                widths.Add((ushort)dw.Value);
            }

            // The copy constructor shares this array by reference.
            this._widths = widths.ToArray();
        }

        /// <summary>
        /// Returns a new font built over a fresh resource when a font program is available, or
        /// otherwise this same instance unchanged.
        /// </summary>
        internal PdfTrueTypeFont RecreateFont()
        {
            PdfTrueTypeFont font = this;
            // A missing program is loaded from the embedded FontFile2 stream first, and from a
            // system font matching trueTypeFontName second.
            if (this.trueTypeFont == null)
            {
                PdfCosDictionary desc = this.ChangeResource[PdfNames.FontDescriptor] as PdfCosDictionary;
                if (desc != null)
                {
                    PdfCosStream fontFile = desc[PdfNames.FontFile2] as PdfCosStream;
                    if (fontFile != null)
                    {
                        this.trueTypeFont = new TrueTypeFontFile(fontFile.DecodedStream);
                        this.trueTypeFont.AddTable();
                    }
                    else
                    {
                        Stream p = FontFileBase.OpenSystemFont(this.trueTypeFontName, 0);
                        if (p != null)
                        {
                            this.trueTypeFont = new TrueTypeFontFile(p);
                            this.trueTypeFont.AddTable();
                            p = null;
                        }
                    }
                }
            }

            // The new font is built from the old dictionary with subset false, so it takes its
            // name from /BaseFont. Its program is then swapped in and its resource replaced, so
            // metrics are read again from the new resource.
            if (this.trueTypeFont != null)
            {
                font = new PdfTrueTypeFont(this.ChangeResource, false);
                font.TrueTypeFontLowLevel = this.trueTypeFont;
                // The dictionary is rebuilt from the program with both flags true.
                font.ChangeResource = this.trueTypeFont.CreateFontResource(true, true);
                font.Size = this.Size;
                font.ReadFontMetrics();
            }

            return font;
        }

        /// <summary>
        /// Width of text in text space units. Glyph em widths and pair kerning are summed in 1/1000
        /// em and then scaled by Size. Fonts without kerning data use the base measurement.
        /// </summary>
        internal override double ExitAssembly(string text)
        {
            double w = 0;
            if (this.BuildDatabase == true)
            {
                if (text != null && text.Length > 0)
                {
					// A single character needs no kerning, so TestSymbol gives its width directly.
					if (text.Length == 1)
					{
						w = this.TestSymbol(text[0]);
					}
					else
					{
	                    int id1 = this.trueTypeFont.RemapChar(text[0]);
	                    w = this.trueTypeFont.GetGlyphEmWidth(id1);
	                    for (int i = 1; i < text.Length; ++i)
	                    {
	                        int id2 = this.trueTypeFont.RemapChar(text[i]);
	                        int g2 = this.trueTypeFont.GetGlyphEmWidth(id2);
	                        w += g2;

	                        // Kerning is looked up for each adjacent pair of glyph ids and added
	                        // to the running width, so negative values tighten the text.
	                        short kerning = this.trueTypeFont.GetKerning(id1, id2);
	                        w += kerning;

	                        id1 = id2;
	                    }
					}
                }

                // Only fonts that are both bold and italic get the extra width. For example, Size
                // 10 adds 10 / 10 * 0.39 = 0.39.
                double bold = 0;
                if (this.Bold == true && this.Italic == true)
                {
                    bold = this.Size / 10 * 0.39;
                }

                // For example, a total of 1500 units at Size 12 gives 1500 * 12 / 1000 = 18.
                return w * this.Size / 1000 + bold;
            }

            return base.ExitAssembly(text);
        }

        /// <summary>
        /// Raw code bytes without string delimiters. A null argument throws.
        /// </summary>
        public override byte[] EncodeString(string text)
        {
            if (text == null)
                throw new ArgumentNullException("text");
            
            byte[] code = null;
            // Simple fonts pass the text through RemoveFunction and encode it as WinAnsi bytes,
            // regardless of the encoding field.
            if (this.IncreaseClient == true)
            {
                text = this.RemoveFunction(text);
                code = StandardEncodings.WinAnsi.GetBytes(text);
            }
            else
            {
                if (this.trueTypeFont != null)
                {
                    // Two bytes per character, big-endian glyph id. Characters whose id is
                    // negative keep the array's zero bytes, so they become 0x0000 and the string
                    // length is preserved.
                    code = new byte[text.Length * 2];

                    for (int i = 0; i < text.Length; i++)
                    {
                        int id = this.trueTypeFont.RemapChar(text[i]);
                        // For example, id 0x01F4 writes the bytes 0x01 and 0xF4.
                        if (id >= 0)
                        {
                            code[2 * i] = (byte)((id >> 8) & 0xff);
                            code[2 * i + 1] = (byte)(id & 0xff);
                        }
                    }
                }
                else
                {
                    code = this.encoding.GetBytes(text);
                }
            }
           
            return code;
        }

        /// <summary>
        /// Builds the operand as it is written into content: "(...)" for simple fonts or
        /// "&lt;...&gt;" hex glyph ids for others, returned as WinAnsi bytes.
        /// </summary>
        internal override byte[] ConnectRegistry(string s, bool kerning)
        {
            byte[] code = null;
            // The parentheses are added before encoding, using the font's own encoding rather than
            // WinAnsi.
            if (this.IncreaseClient == true)
            {
                s = "(" + this.RemoveFunction(s) + ")";
                code = this.encoding.GetBytes(s);
            }
            else
            {
                StringBuilder sb = new StringBuilder("<");

                if (this.trueTypeFont != null)
                {
                    // With kerning, a nonzero pair value closes the hex string, writes the negated
                    // value as a number and opens a new hex string. Positive numbers between
                    // strings move the next glyph left, so negative kerning widens the gap into
                    // the expected tightening.
                    if (kerning == true && s.Length > 1)
                    {
                        int id1 = this.trueTypeFont.RemapChar(s[0]);
                        sb.AppendFormat(CultureInfo.InvariantCulture, "{0:X02}{1:X02}", id1 >> 8 & 0xFF, id1 & 0xFF);
                        for (int i = 1; i < s.Length; ++i)
                        {
                            int id2 = this.trueTypeFont.RemapChar(s[i]);
                            short kerningValue = this.trueTypeFont.GetKerning(id1, id2);
                            if (kerningValue != 0)
                            {
                                // For example, kerning -50 between two glyphs produces
                                // "<0024>50<0025>".
                                sb.AppendFormat(CultureInfo.InvariantCulture, ">{0:0.####}<", -kerningValue);
                            }

                            sb.AppendFormat(CultureInfo.InvariantCulture, "{0:X02}{1:X02}", id2 >> 8 & 0xFF, id2 & 0xFF);
                            id1 = id2;
                        }
                    }
                    else
                    {
                        // Without kerning, characters with a negative id are left out of the
                        // output.
                        for (int j = 0; j < s.Length; ++j)
                        {
                            int id = this.trueTypeFont.RemapChar(s[j]);
                            if (id >= 0)
                            {
                                sb.AppendFormat(CultureInfo.InvariantCulture, "{0:X02}{1:X02}", id >> 8 & 0xFF, id & 0xFF);
                            }
                        }
                    }
                }
                else
                {
                    // Without a font program, each encoded byte becomes two hex digits.
                    var bytes = this.encoding.GetBytes(s);
                    for (int i = 0; i < bytes.Length; i++)
                    {
                        sb.AppendFormat(CultureInfo.InvariantCulture, "{0:X02}", bytes[i]);
                    }
                }

                sb.Append(">");
                code = StandardEncodings.WinAnsi.GetBytes(sb.ToString());
            }

            return code;
        }

        /// <summary>
        /// Writes ready-made glyph ids as a hex string and skips negative ones. For example, ids
        /// 0x41 and 0x1F4 give "&lt;004101F4&gt;".
        /// </summary>
        internal byte[] EncodeString(int[] ids)
        {
            byte[] code = null;
            StringBuilder sb = new StringBuilder("<");
            for (int i = 0; i < ids.Length; i++)
            {
                int id = ids[i];
                if (id >= 0)
                {
                    sb.AppendFormat(CultureInfo.InvariantCulture, "{0:X02}{1:X02}", id >> 8 & 0xFF, id & 0xFF);
                }
            }

            sb.Append(">");
            code = StandardEncodings.WinAnsi.GetBytes(sb.ToString());

            return code;
        }

        /// <summary>
        /// Encodes s so that it fills newWidth by spreading the difference over its spaces as
        /// adjustments between hex strings. Simple fonts use the base implementation without
        /// kerning.
        /// </summary>
        internal override byte[] CleanEditor(string s, double newWidth, bool kerning)
        {
            byte[] result = null;
            if (this.IncreaseClient == true)
            {
                // The kerning argument is replaced by false for simple fonts.
                result = base.CleanEditor(s, newWidth, false);
            }
            else
            {
                // The space count divides the extra width. With no spaces, no adjustment is
                // written and the text keeps its natural width.
                int spaces = 0;
                for (int i = 0; i < s.Length; ++i)
                {
                    if (s[i] == ' ')
                    {
                        ++spaces;
                    }
                }

                string space = "";
                if (spaces > 0)
                {
                    // The difference is converted to 1/1000 em per space and negated, since a
                    // negative number between strings moves the next glyph right. For example,
                    // newWidth 100, a measured width of 90, Size 10 and 2 spaces give kb = 1000 *
                    // 10 / 2 / 10 = 500, written as ">-500<".
                    double kb = 1000 * (newWidth - this.ExitAssembly(s)) / spaces / this.Size;
                    space = string.Format(CultureInfo.InvariantCulture, ">{0:0.######}<", -kb);
                }

                StringBuilder sb = new StringBuilder("<");

                if (kerning == true && s.Length > 1)
                {
                    int id1 = this.trueTypeFont.RemapChar(s[0]);
                    sb.AppendFormat(CultureInfo.InvariantCulture, "{0:X02}{1:X02}", id1 >> 8 & 0xFF, id1 & 0xFF);
                    for (int i = 1; i < s.Length; ++i)
                    {
                        int id2 = this.trueTypeFont.RemapChar(s[i]);
                        short kerningValue = this.trueTypeFont.GetKerning(id1, id2);
                        if (kerningValue != 0)
                        {
                            sb.AppendFormat(CultureInfo.InvariantCulture, ">{0:0.####}<", -kerningValue);
                        }

                        if (s[i] == ' ')
                        {
                            sb.Append(space);
                        }

                        sb.AppendFormat(CultureInfo.InvariantCulture, "{0:X02}{1:X02}", id2 >> 8 & 0xFF, id2 & 0xFF);
                        id1 = id2;
                    }
                }
                else
                {
                    for (int i = 0; i < s.Length; ++i)
                    {
                        if (s[i] == ' ')
                        {
                            sb.Append(space);
                        }

                        int id = this.trueTypeFont.RemapChar(s[i]);
                        // Unmapped characters become glyph 0 on this path, so every character
                        // still takes two bytes.
                        if (id == -1)
                        {
                            id = 0;
                        }

                        sb.AppendFormat(CultureInfo.InvariantCulture, "{0:X02}{1:X02}", id >> 8 & 0xFF, id & 0xFF);
                    }
                }

                sb.Append(">");
                result = StandardEncodings.WinAnsi.GetBytes(sb.ToString());
            }

            return result;
        }

        /// <summary>
        /// The ids are passed to the program's subset first. For non-simple fonts, each id whose
        /// width is not yet in the W array of the first descendant font is then appended as "id
        /// [width]".
        /// </summary>
        internal void Subset(int[] ids)
        {
            this.trueTypeFont.Subset(ids);

            // Simple fonts use /Widths, which is left unchanged.
            if (this.IncreaseClient == false)
            {
                var desc = this.ChangeResource[PdfNames.DescendantFonts] as PdfCosArray;
                PdfCosDictionary ft2 = desc[0] as PdfCosDictionary;
                PdfCosArray W = ft2[PdfNames.W] as PdfCosArray;
                for (int i = 0; i < ids.Length; ++i)
                {
                    bool overlap = false;
                    int id = ids[i];
                    if (id >= 0)
                    {
                        // The scan follows the two W forms. When the element after the start is a
                        // number, it is a "c1 c2 w" range and j moves 3 places in total. When it
                        // is an array, the range is c to c plus its length minus one, and j moves
                        // 2 places.
                        for (int j = 0; j < W.Length; ++j)
                        {
                            double c = W.GetElementAsNumber(j);
                            // For example, with W = [5 9 500] an id of 7 falls in 5..9 and is
                            // treated as present.
                            var cNext = W.SplitConnection(j + 1) as PdfCosNumber;
                            if (cNext != null)
                            {
                                double c2 = cNext.Value;
                                if (c <= id && id <= c2)
                                {
                                    overlap = true;
                                    break;
                                }
                                j += 2;
                            }
                            else
                            {
                                // With W = [20 [400 410]], the ids 20 and 21 count as present but
                                // 22 does not.
                                var W2 = W[j + 1] as PdfCosArray;
                                if (W2 != null)
                                {
                                    if (c <= id && id < c + W2.Length)
                                    {
                                        overlap = true;
                                        break;
                                    }
                                    ++j;
                                }
                            }
                        }

                        // A missing id is added with its em width from the program, so W grows by
                        // two items for each new glyph.
                        if (overlap == false)
                        {
                            double w = this.trueTypeFont.GetGlyphEmWidth(id);
                            var wa = new PdfCosArray(new double[] { w });
                            W.Add(new PdfCosNumber((double)id));
                            W.Add(wa);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps each character to a glyph id, drops unmapped ones, and subsets by those ids.
        /// Nothing happens without a font program.
        /// </summary>
        internal override void DisconnectGroup(string s)
        {
            if (trueTypeFont != null)
            {
                var ids = new List<int>();
                for (int i = 0; i < s.Length; ++i)
                {
                    int id = this.trueTypeFont.RemapChar(s[i]);
                    if (id >= 0)
                        ids.Add(id);
                }

                // This must run before the string subset below so the W array gains the widths of
                // the glyphs used.
                this.Subset(ids.ToArray());

                // With text copy on, the characters themselves are also passed to the program.
                if (enableTextCopy)
                    trueTypeFont.Subset(s);
            }
        }

        /// <summary>
        /// Returns the program's GetGlyphWidth for a code point, or 0 without a program.
        /// </summary>
        internal ushort GetGlyph(int unicode)
        {
            ushort width = 0;
            if (trueTypeFont != null)
            {
                width = trueTypeFont.GetGlyphWidth(unicode);
            }

            return width;
        }

        /// <summary>
        /// A plain sum of GetGlyph values with no kerning; an empty array gives 0.
        /// </summary>
        internal int GetTextWidth(int[] unicodeArray)
        {
            int width = 0;
            for (int i = 0; i < unicodeArray.Length; i++)
            {
                width += GetGlyph(unicodeArray[i]);
            }

            return width;
        }

		/// <summary>
		/// The advance width of a glyph in 1/1000 em, read from the font program; 0 when there is
		/// none.
		/// </summary>
		public int GetGlyphEmWidth(int glyph)
        {
            int width = 0;
            if (trueTypeFont != null)
            {
                width = trueTypeFont.GetGlyphEmWidth(glyph);
            }

            return width;
        }

        public void UpdateCharsSubset(char[] chars)
        {
            var s = new string(chars);
            DisconnectGroup(s);
        }

        public void UpdateGlyphsSubset(int[] glyphs)
        {
            Subset(glyphs);
        }

        /// <summary>
        /// Width in 1/1000 em. The program's glyph width is used when present; otherwise _widths is
        /// searched for the first triple whose range holds the character.
        /// </summary>
        internal override double TestSymbol(char c)
        {
            double w = 0;
            if (this.trueTypeFont != null)
            {
                int id = this.trueTypeFont.RemapChar(c);
                w = this.trueTypeFont.GetGlyphEmWidth(id);
            }
            else
            {
                // For example, with the triple (32,32,250) a space gives 250.
                if (this._widths != null)
                {
                    for (int i = 0; i < this._widths.Length; i += 3)
                    {
                        if (c >= this._widths[i] && c <= this._widths[i + 1])
                        {
                            w = this._widths[i + 2];
                            break;
                        }
                    }
                }

                // A zero width or a character outside every range is reported as 1000, one full
                // em. This branch is only reached without a font program.
                if (w == 0)
                {
                    w = 1000;
                }
            }

            return w;
        }

        private FontFileBase trueTypeFont;

        /// <summary>
        /// The font resource server that writes this font's subset, set when the font is drawn.
        /// </summary>
        internal EditorSerializer DisposeDatabase { get; set; }
        /// <summary>
        /// Flat triples of first code, last code and width, filled by ReadWidths and used by
        /// TestSymbol only when there is no font program.
        /// </summary>
        private ushort[] _widths;
        /// <summary>
        /// Set to true by both the dictionary constructor and SetupNewFont. It controls whether
        /// DisconnectGroup also passes the characters to the program.
        /// </summary>
        protected bool enableTextCopy = false;
        /// <summary>
        /// Nothing in this class sets this to true, so BuildDatabase stays false unless a subclass
        /// changes it.
        /// </summary>
        protected bool enableKerning = false;

		/// <summary>
		/// SetupNewFont sets this to true, and the dictionary constructor leaves it false, so the
		/// AllowSubsetting setter has no effect on loaded fonts.
		/// </summary>
		private bool allowSubsetting = false;
        /// <summary>
        /// Read through Name, and used by RecreateFont to look up a system font.
        /// </summary>
        private String trueTypeFontName;
    }
}
