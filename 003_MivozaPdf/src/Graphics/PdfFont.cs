/*
 * Base for the library's font kinds: it holds the size and style flags, a font dictionary and
 * metrics, and it measures, fits and encodes text for content streams. Width math flows through
 * ExitAssembly, which sums per-character units from the subclass's TestSymbol and scales them by
 * Size; GetFittedTextLength and CleanEditor both build on it. Subclasses supply character widths
 * and the byte encoding in ConnectRegistry, which EncodeString and CleanEditor return as bytes.
 * RebuildContext picks the subclass for a font dictionary, and ChangeResource must be set before
 * the BaseFont properties are read.
 */
using System;
using System.Text;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Graphics.Text;
using System.Globalization;
using Mivoza.Pdf.Core.Security;
using Mivoza.Pdf.Core.Encodings;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics
{
	public abstract class PdfFont
	{
		#region Fields (11) 

		/// <summary>
		/// Six random uppercase letters between a leading slash and a trailing plus, made once per
		/// instance in the constructor.
		/// </summary>
		protected string label;

		protected PdfEncoding encoding;

		protected PdfFontMetrics fontMetrics;

		private PdfCosDictionary fontDictionary;

		private double size;

		private bool bold = false;

		private bool italic = false;

		private bool underline = false;

		private bool strikethrough = false;

		private double strikethroughOffset;

		private PdfTextRenderingMode textRenderingMode = PdfTextRenderingMode.Default;

		#endregion //Fields

		#region Constructors (1) 

		internal PdfFont()
		{				
			// The seed mixes the clock with the GUID's 16 bytes, weighting byte i by 2^(15 - i),
			// so fonts created within the same tick still tend to get different tags.
			Guid guid = System.Guid.NewGuid();
			byte[] guidBytes = guid.ToByteArray();
			int seed = 0;
			for(int index = 0; index < guidBytes.Length; index ++)
			{
				seed += (guidBytes[index] * (1 << (15 - index)));
            }
			Random random = new Random(Environment.TickCount + seed);
			// Next(26) + 65 yields 65 to 90, the codes for 'A' to 'Z'.
			int first = random.Next(26) + 65;
			int second = random.Next(26) + 65;
			int third = random.Next(26) + 65;
			int fourth = random.Next(26) + 65;
			int fifth = random.Next(26) + 65;
			int sixth = random.Next(26) + 65;
			// The result looks like /QXRTBM+, the six-letter-plus-sign prefix form PDF uses to tag
			// subset font names.
			label = string.Format(CultureInfo.InvariantCulture, @"/{0}{1}{2}{3}{4}{5}+", (char)first, (char)second, (char)third, (char)fourth, (char)fifth, (char)sixth);
		}

		#endregion //Constructors

		#region Properties (15) 

		public PdfTextRenderingMode TextRenderingMode
		{
			get
			{
				return textRenderingMode;
			}
			set
			{
				textRenderingMode = value;
			}
		}

		internal PdfEncoding ResolveFunction
		{
			get
			{
				return encoding;
			}
			set
			{
				encoding = value;
			}
		}

		public PdfFontMetrics Metrics
		{
			get
			{
				return fontMetrics;
			}
		}

		internal PdfCosDictionary ChangeResource
		{
			get
			{
				return fontDictionary;
			}
			set
			{
				fontDictionary = value;
			}
		}

		internal virtual bool BuildDatabase
		{
			get
			{
				return false;
			}
		}

		internal string ResolveAssembly
		{
			get
			{
				// Drops any tag up to the first plus and re-adds the slash: /ABCDEF+Helvetica
				// becomes /Helvetica, and a name without a plus comes back unchanged.
				string baseFont = ChangeToolbox;
				int plusIndex = baseFont.IndexOf(@"+");
				if(plusIndex >= 0)
				{
					baseFont = @"/" + baseFont.Substring(plusIndex + 1);
				}
				return baseFont;
			}
		}

		internal string ChangeToolbox
		{
			get
			{
				// An absent /BaseFont gives an empty string, so the IndexOf in ResolveAssembly
				// does not receive null.
				return fontDictionary.EditComponent("/BaseFont", @"");
			}
		}

		internal abstract double ResolveReference
		{
			get;
		}

		internal abstract double DeployFile
		{
			get;
		}

		public double Size
		{
			get
			{
				return size;
			}
			set
			{
				size = value;
			}
		}

		public virtual bool Bold
		{
			get
			{
				return bold;
			}
			set
			{
				bold = value;
			}
		}

		public virtual bool Italic
		{
			get
			{
				return italic;
			}
			set
			{
				italic = value;
			}
		}

		public bool Underline
		{
			get
			{
				return underline;
			}
			set
			{
				underline = value;
			}
		}

		public bool Strikethrough
		{
			get
			{
				return strikethrough;
			}
			set
			{
				strikethrough = value;
			}
		}

		public double StrikethroughOffset
		{
			get
			{
				return strikethroughOffset;
			}
			set
			{
				strikethroughOffset = value;
			}
		}

		#endregion //Properties

		#region Methods (9) 

        public virtual byte[] EncodeString(string text)
        {
            if (text == null)
                throw new ArgumentNullException("text");

            // ConnectRegistry returns the delimited form; the copy keeps everything but its first
            // and last byte.
            byte[] encoded = ConnectRegistry(text, false);
            byte[] pdfTextHexBytes = new byte[encoded.Length - 2];
            Array.Copy(encoded, 1, pdfTextHexBytes, 0, pdfTextHexBytes.Length); // skip first '<'
            return pdfTextHexBytes;
        }
   
		internal abstract bool IncreaseClient
		{
			get;
		}

		internal abstract byte[] ConnectRegistry(string text, bool option);

		internal virtual byte[] CleanEditor(string text, double width, bool option)
		{
			int spaceCount = 0;
			for(int index = 0; index < text.Length; index++)
			{
				if(text[index] == ' ')
				{
					spaceCount++;
				}
			}
			// Width is measured before escaping, since RemoveFunction adds backslashes that are
			// not drawn.
			double textWidth = ExitAssembly(text);
			text = RemoveFunction(text);
			double spacing = 0d;
			if(spaceCount > 0)
			{
				// Spreads the leftover width over the spaces in thousandths of text space: width
				// 100, measured 80, 4 spaces and Size 10 give 1000 * 20 / 4 / 10 = 500.
				spacing = 1000 * (width - textWidth) / spaceCount / Size;
				// Each space becomes ')-500( ', ending with the space itself: the string closes,
				// the negative number pushes the next text right by 500 * 10 / 1000 = 5 units, and
				// a new string opens, so four gaps absorb the 20 extra units.
				string adjustment = string.Format(CultureInfo.InvariantCulture, @"){0:0.######}( ", -spacing);
				text = text.Replace(@" ", adjustment);
			}
			text = @"(" + text + @")";

            return ReferenceService.BatchBuildView.QuoteIcon(text);
		}

		internal virtual string RemoveFunction(string text)
		{
			var escaped = new StringBuilder(text);
			// Backslashes are doubled first; doing it later would double the backslashes that the
			// other replacements insert.
			escaped.Replace(@"\", @"\\");
			escaped.Replace("\n", @"\n");
			escaped.Replace("\r", @"\r");
			escaped.Replace("\t", @"\t");
			escaped.Replace("\b", @"\b");
			escaped.Replace("\f", @"\f");
			// Parentheses are escaped so they cannot end the literal string early.
			escaped.Replace(@"(", @"\(");
			escaped.Replace(@")", @"\)");
			return escaped.ToString();
		}

		internal virtual void DisconnectGroup(string text)
        {
        }

		protected internal virtual int GetFittedTextLength(string text, double width, PdfStringLayoutOptions slo)
		{
			int separatorIndex = 0;
			int fittedLength = 0;
			int partLength = 0;
			int trimmedLength = 0;
			double totalWidth = 0d;
			string remaining;
			string part;
			char[] separators = new char[]{' ', '\r', '\n'};
			bool isWord = false;
			bool isFirstWord = true;
			double partWidth;

			// For justified text, leading spaces are skipped while measuring but added back into
			// the result through trimmedLength.
			if (slo.HorizontalAlign != PdfStringHorizontalAlign.Justified)
			{
				remaining = text;
			}
			else
			{
				remaining = text.TrimStart(' ');
				trimmedLength = text.Length - remaining.Length;
			}

			do
			{
				// Each pass takes one part: a separator of length 1 (or 2 for CRLF), or a word up
				// to the next separator.
				separatorIndex = remaining.IndexOfAny(separators);
				if(separatorIndex >= 0)
				{
					if (separatorIndex == 0)
					{
						partLength = 1;
						if (remaining[0] == '\r' && remaining.Length > 1 &&  remaining[1] == '\n')
						{
							partLength = 2;
						}
						isWord = false;
					}
					else
					{
						partLength = separatorIndex;
						isWord = true;
					}
					part = remaining.Substring(0, partLength);
					remaining = remaining.Substring(partLength);
				}
				else
				{
					part = remaining;
					partLength = part.Length;
					remaining = "";
					isWord = true;
				}
				partWidth = ExitAssembly(part);
				// Only words can overflow, and never the first word, so trailing spaces always
				// fit; for 'Hello world' with room for 'Hello ' only, 'world' breaks the loop and
				// 6 is returned.
				if (isWord && totalWidth + partWidth > width && !isFirstWord)
				{
					break;
				}
				totalWidth += partWidth;
				fittedLength +=  partLength;
				if (isWord)
				{
					if (isFirstWord)
					{
						isFirstWord = false;
						// A first word wider than the line is either cut at the last character
						// that fits, or reported as a negative length so the caller can tell it
						// did not fit.
						if (partWidth > width)
						{
							if (slo.ForceLongWordsWrap)
							{
								double fittedWidth = 0d;
								double charWidth = 0d;
								fittedLength = 0;
								fittedLength = 0;
								for (; fittedLength < part.Length; fittedLength++)
								{
									charWidth = ExitAssembly(part.Substring(fittedLength,1));
									if (fittedWidth + charWidth > width)
									  {
										break;
									   }
                                    fittedWidth += charWidth;
								}
								break;
							}
							else
							{
								fittedLength = -fittedLength;
								break;
							}
						}
					}
				}
				// A line break ends the line after it has been counted into the length.
				if (part != "" && (part[0] == '\r' || part[0] == '\n'))
				{
					break;
				}
            } while (remaining != "");
            return fittedLength + trimmedLength;
		}

		internal virtual double ExitAssembly(string text)
		{
			double widthSum = 0d;
			// Null text measures as zero glyph width.
			if(text != null)
			{
				for(int index = 0; index < text.Length; index ++)
				{
					widthSum += TestSymbol(text[index]);
				}
			}
			double extraWidth = 0;
			if(Bold && Italic)
			{
				// Bold italic adds 0.039 * Size once per call, whatever the length; widths summing
				// 2500 at Size 12 give 30, plus 0.468 when both flags are set.
				extraWidth = (Size/10) * 0.39;
			}
			return (widthSum * Size / 1000 + extraWidth);
		}

		internal abstract double TestSymbol(char symbol);

		internal static PdfFont RebuildContext(PdfCosDictionary fontDictionary)
		{
			PdfFont font = null;
			string subtype = fontDictionary.EditComponent(@"/Subtype", "");
			string baseFontName = fontDictionary.EditComponent(@"/BaseFont", @"");
			// Picks the subclass from /Subtype; an unknown subtype, or a Type0 font without
			// /DescendantFonts, leaves the result null.
			switch(subtype)
			{
				case @"/Type1":
					var descriptor = fontDictionary[PdfNames.FontDescriptor] as PdfCosDictionary;
					if(descriptor == null)
					{
						font = new PdfStandardFont(fontDictionary);
						// A Type1 font without a descriptor and without /Encoding gets
						// /WinAnsiEncoding written into the dictionary itself.
						if(fontDictionary[PdfNames.Encoding] == null)
						{
							fontDictionary[PdfNames.Encoding] = PdfNames.WinAnsiEncoding;
						}
					}
					else
					{
						int standardIndex = Array.IndexOf(OutlineSettings.currentUserData, baseFontName);
						//pdf standard font requires special processing
						//handle widths in it's wrapper class
						if(standardIndex != -1 && fontDictionary[PdfNames.Widths] == null)
						{
							font = new PdfStandardFont(fontDictionary);
						}
						else
						{
							font = new PdfType1Font(fontDictionary);
						}
					}
					break;

				case @"/TrueType":
					font = new PdfTrueTypeFont(fontDictionary, false);
					break;

				case @"/Type0":
					// Names found in this table at an index above zero are served by DomainSite
					// from its built-in tables.
					if(Array.IndexOf(OptionsTree.currentUserData, baseFontName) > 0)
					  {
						font = new DomainSite(fontDictionary);
                        break;
                      }
					PdfCosArray descendantFonts = fontDictionary.OrderPackage(@"/DescendantFonts", null);
					if(descendantFonts != null)
					  {
						// Only the first descendant is inspected; CIDFontType2 descendants are
						// handled as TrueType, every other kind by ConnectionInvoker.
						var descendantFont = descendantFonts[0] as PdfCosDictionary;
                        subtype = descendantFont.EditComponent(@"/Subtype", @"");
						if(subtype == @"/CIDFontType2")
						  {
							font = new PdfTrueTypeFont(fontDictionary, false);
						  }
						else
						  {
							font = new ConnectionInvoker(fontDictionary);
						  }
                      }
					break;

				default:
					break;
			}
			return font;
		}

		#endregion //Methods
	}
}
