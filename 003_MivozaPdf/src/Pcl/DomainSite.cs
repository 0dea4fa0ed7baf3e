/*
 * Represents a Type0 font whose dictionary and metrics come from static tables in OptionsTree. The
 * face value selects the base name, and face / 4 selects a family row that supplies the descriptor
 * values, CID system info, widths array and encoding name. CreateFontDictionary builds the Type0
 * dictionary with one CIDFontType2 descendant, and LoadMetrics then reads the metrics back from
 * whichever dictionary is current, so a face change rebuilds both in that order. Text is measured
 * with two fixed widths and written as four hex digits per UTF-16 code unit.
 */
using System;
using System.Text;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Core.Encodings;

namespace Mivoza.Pdf.Pcl
{
	internal class DomainSite : PdfFont
	{
		#region Fields (1) 

		/// <summary>
		/// Face index; four consecutive faces share one family row, so faces 4 to 7 use row 1.
		/// </summary>
		private RegistrySettings fontFace;

		#endregion //Fields

		#region Constructors (3) 

		internal DomainSite(PdfStandardFontFace face, double size)
		{
			int faceIndex = (int)face;
			// The standard face's numeric value, less 100, becomes the face index.
			fontFace = (RegistrySettings)(faceIndex - 100);
			Size = size;
			// The dictionary has to exist before LoadMetrics, which reads the descriptor from it.
			ChangeResource = CreateFontDictionary();
			LoadMetrics();
        }

		internal DomainSite(RegistrySettings face, double size)
		{
			fontFace = face;
			Size = size;
			ChangeResource = CreateFontDictionary();
			LoadMetrics();
        }
		internal DomainSite(PdfCosDictionary fontDictionary)
		{
			// Metrics come from the given dictionary's own descriptor.
			ChangeResource = fontDictionary;
			LoadMetrics();
        }

		#endregion //Constructors

		#region Properties (4) 

		internal RegistrySettings AllocateDeployment
		{
			get
			{
				return fontFace;
			}
			set
			{
				if(value != fontFace)
				{
					fontFace = value;
					// The dictionary is rebuilt only on a real change; metrics are reloaded from it.
					ChangeResource = CreateFontDictionary();
					LoadMetrics();
				}
			}
		}

		internal override double ResolveReference
		{
			get
			{
				// Column 4 of the family row is the value also written as /CapHeight, scaled from
				// thousandths to Size: 700 at Size 10 gives 7.
				int familyIndex = (int)fontFace / 4;
				return Size * OptionsTree.cancelInstance[familyIndex][4] / 1000d;
			}
		}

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
				return false;
			}
		}

		#endregion //Properties

		#region Methods (5) 

		internal override double TestSymbol(char symbol)
        {
			return ReplaceActivity(symbol);
        }

		internal double ReplaceActivity(char symbol)
        {
			// Characters below 256 count as 500 units, half the 1000 set as /DW; all others count
			// as the full 1000.
			if(symbol < 256)
				return 500d;
			return 1000d;
        }

		private PdfCosDictionaryContainer CreateFontDictionary()
        {
			int faceIndex = (int)fontFace;
			int familyIndex = faceIndex / 4;
			// The Panose string from column 3 of the family's name row goes into the descriptor's
			// /Style.
			PdfCosDictionary style = new PdfCosDictionary();
			style[PdfNames.Panose] = new PdfCosString(OptionsTree.nameID[familyIndex][3]);

			// Descriptor numbers come from the family's metric row in a fixed column order, 0 to
			// 10, which ResolveReference relies on when it reads column 4.
			PdfCosDictionaryContainer descriptor = new PdfCosDictionaryContainer();
			descriptor[PdfNames.Type] = PdfNames.FontDescriptor;
            descriptor[PdfNames.FontName] = new PdfCosName(OptionsTree.currentUserData[faceIndex]);
			descriptor[PdfNames.Flags] = new PdfCosNumber(OptionsTree.uriLength[familyIndex]);
			// The bounding box is stored as a DeploymentProvider rather than an array, which is
			// why LoadMetrics parses it back from text.
			descriptor[PdfNames.FontBBox] = new DeploymentProvider(OptionsTree.dataList[familyIndex]);
			descriptor[PdfNames.ItalicAngle] = new PdfCosNumber(OptionsTree.cancelInstance[familyIndex][0]);
			descriptor[PdfNames.Ascent] = new PdfCosNumber(OptionsTree.cancelInstance[familyIndex][1]);
			descriptor[PdfNames.Descent] = new PdfCosNumber(OptionsTree.cancelInstance[familyIndex][2]);
			descriptor[PdfNames.Leading] = new PdfCosNumber(OptionsTree.cancelInstance[familyIndex][3]);
			descriptor[PdfNames.CapHeight] = new PdfCosNumber(OptionsTree.cancelInstance[familyIndex][4]);
			descriptor[PdfNames.XHeight] = new PdfCosNumber(OptionsTree.cancelInstance[familyIndex][5]);
			descriptor[PdfNames.StemV] = new PdfCosNumber(OptionsTree.cancelInstance[familyIndex][6]);
			descriptor[PdfNames.StemH] = new PdfCosNumber(OptionsTree.cancelInstance[familyIndex][7]);
			descriptor[PdfNames.AvgWidth] = new PdfCosNumber(OptionsTree.cancelInstance[familyIndex][8]);
			descriptor[PdfNames.MaxWidth] = new PdfCosNumber(OptionsTree.cancelInstance[familyIndex][9]);
			descriptor[PdfNames.MissingWidth] = new PdfCosNumber(OptionsTree.cancelInstance[familyIndex][10]);
            descriptor[PdfNames.Style] = style;

			// CIDSystemInfo takes Registry, Ordering and Supplement from columns 0 to 2 of the
			// same name row.
			PdfCosDictionary cidSystemInfo = new PdfCosDictionary();
            cidSystemInfo[PdfNames.Registry] = new PdfCosString(OptionsTree.nameID[familyIndex][0]);
            cidSystemInfo[PdfNames.Ordering] = new PdfCosString(OptionsTree.nameID[familyIndex][1]);
            cidSystemInfo[PdfNames.Supplement] = new DeploymentProvider(OptionsTree.nameID[familyIndex][2]);

			PdfCosDictionaryContainer cidFont = new PdfCosDictionaryContainer();
			cidFont[PdfNames.Type] = PdfNames.Font;
			cidFont[PdfNames.Subtype] = PdfNames.CIDFontType2;
			cidFont[PdfNames.BaseFont] = new PdfCosName(OptionsTree.currentUserData[faceIndex]);
            cidFont[PdfNames.CIDSystemInfo] = cidSystemInfo;
			cidFont[PdfNames.FontDescriptor] = descriptor;
			// /W comes from the family's widths table, with /DW 1000 as the width of any CID it
			// omits.
			cidFont[PdfNames.W] = new DeploymentProvider(OptionsTree.timerCount[familyIndex]);
			cidFont[PdfNames.DW] = new PdfCosNumber(1000);

			PdfCosDictionaryContainer font = new PdfCosDictionaryContainer();
			font[PdfNames.Type] = PdfNames.Font;
			font[PdfNames.Subtype] = PdfNames.Type0;
			// The encoding is a name from the family's table, and the outer font and its
			// descendant share the face's base name.
			font[PdfNames.Encoding] = new PdfCosName(OptionsTree.keywordsCount[familyIndex]);
			font[PdfNames.BaseFont] = new PdfCosName(OptionsTree.currentUserData[faceIndex]);
			// The font holds exactly one descendant, matching what LoadMetrics and RebuildContext
			// read at index 0.
			PdfCosArray descendantFonts = new PdfCosArray();
			descendantFonts.Add(cidFont);
			font[PdfNames.DescendantFonts] = descendantFonts;

			return font;
        }

		private void LoadMetrics()
        {
			// Expects /DescendantFonts whose first entry is a dictionary with a /FontDescriptor.
			var array = ChangeResource[PdfNames.DescendantFonts] as PdfCosArray;
            var font = array[0] as PdfCosDictionary;

            var descriptor = font[PdfNames.FontDescriptor] as PdfCosDictionary;
			// The default name '/' leaves an empty string once the leading slash is cut off.
			var name = AspectContext.GenerateBitmap(descriptor.EditComponent(@"/FontName","/").Substring(1));
            var bbox = descriptor[PdfNames.FontBBox] as PdfCosArray;
            if (bbox == null)
            {
                // A box stored by CreateFontDictionary is text; it is split on spaces and
                // brackets, so '[0 -200 1000 900]' yields four numbers.
                var pdfStringFontBBox = descriptor[PdfNames.FontBBox] as DeploymentProvider;
                if (pdfStringFontBBox != null)
                {
                    var parts = pdfStringFontBBox.RegisterConnection.Split(new[] { ' ', '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
                    // Any count other than four is ignored; an unparsable part becomes 0, since
                    // TryParse sets its output to 0 on failure.
                    if (parts.Length == 4)
                    {
                        bbox = new PdfCosArray();
                        var p = 0.0;
                        for (int i = 0; i < parts.Length; i++)
                        {
                            double.TryParse(parts[i], System.Globalization.NumberStyles.Float,
                                            System.Globalization.CultureInfo.InvariantCulture, out p);
                            bbox.Add(new PdfCosNumber(p));
                        }
                    }
                }
            }

            if (bbox == null)
            {
                // Without a usable box, a 1000-unit square at the origin is assumed.
                bbox = new PdfCosArray(new double[] { 0.0, 0.0, 1000.0, 1000.0 });
            }
			
            // process metrics
			var ascent = descriptor.GenerateMemory("/Ascent", 0d);
			var descent = descriptor.GenerateMemory("/Descent", 0d);
			var leading = descriptor.GenerateMemory("/Leading", 0d);
			var capHeight = descriptor.GenerateMemory("/CapHeight", 0d);
			var xHeight = descriptor.GenerateMemory("/XHeight", 0d);
			var stemV = descriptor.GenerateMemory("/StemV", 0d);
			var stemH = descriptor.GenerateMemory("/StemH", 0d);
			var averageWidth = descriptor.GenerateMemory("/AvgWidth", 0d);
			var maximumWidth = descriptor.GenerateMemory("/MaxWidth", 0d);
			// Each descriptor entry above is read with 0 as its default value.
			fontMetrics = new PdfFontMetrics(name, ascent, descent, leading, capHeight, xHeight, stemV, stemH, averageWidth, maximumWidth, bbox.LoadConfig());
        }

		protected internal override int GetFittedTextLength(string text, double width, PdfStringLayoutOptions slo)
		{
			int length = text.Length;
			int position = 0;
			int lastPosition = 0;
			int lastSpace = 0;
			int lineBreak = -1;
			double charWidth;
			double totalWidth = 0d;
			int fittedLength = 0;
			char[] separators = new char[]{' ', '\r', '\n'};
			// Walks one character at a time, breaking lines anywhere rather than at word
			// boundaries, and stops at the first line break or at the character that would
			// overflow.
			while (position < length)
			{
				lastPosition = position;
				if (text[position] == ' ')
				{
					lastSpace = position;
				}
				if (text[position] == '\r' || text[position] == '\n')
				{
					lineBreak = position;
					break;
				}
				// Uses the raw unit width scaled by Size, without the bold-italic extra that
				// ExitAssembly adds.
				charWidth = TestSymbol(text[position]) * Size / 1000d;
				if (totalWidth + charWidth > width)
				{
					break;
				}
				totalWidth += charWidth;
				position++;
			}
			if (lineBreak == position)
			{
				// Ending on a line break counts that one character too, so '\r\n' consumes only
				// the '\r' in this call.
				fittedLength = lineBreak + 1;
			}
			else if (lastPosition == position || position == length)
			{
				// On overflow the loop exits before advancing, so position is the count that fit:
				// 'abc' at Size 10 with width 12 fits 5 + 5, stops at 15, and returns 2.
				fittedLength = position;
			}
			else if (lastPosition == 0)
			{
				if (lastSpace == 0)
				{
					int nextSeparator = text.IndexOfAny(separators, lastSpace);
					if (nextSeparator == -1)
					{
						fittedLength = text.Length;
					}
					else
					{
						fittedLength = nextSeparator + 1;
					}
				}
				else
				{
					fittedLength = lastSpace + 1;
				}
			}
			else
			{
				fittedLength = lastPosition + 1;
			}
			return fittedLength;
		}
		#endregion //Methods

		internal override byte[] ConnectRegistry(string text, bool option)
        {
			// Each UTF-16 code unit becomes high byte then low byte, two hex digits each: 'A'
			// gives 0041 and '€' gives 20AC.
			var hex = new StringBuilder(@"<");
			for(int index = 0; index < text.Length; index++)
            {
				int code = (int)text[index];
				hex.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0:X02}{1:X02}",(code >> 8) & 0xFF, (code) & 0xFF);
			}
			hex.Append(@">");
			var encoded = (ReferenceService.BatchBuildView.QuoteIcon(hex.ToString()));
			return encoded;
		}
		internal override byte[] CleanEditor(string text, double width, bool option)
        {
			byte[] encoded = null;
			int spaceCount = 0;
			for(int index = 0; index < text.Length; index++)
            {
				if(text[index] == ' ')
                {
					spaceCount++;
				}
			}

			string adjustment = "";
			if(spaceCount > 0)
            {
				// Same spacing as the base class, so width 100, measured 80, 4 spaces and Size 10
				// give 500; the raw text is measured since hex output needs no escaping.
				double spacing = 1000 * (width - ExitAssembly(text)) / spaceCount / Size;
				// Here the adjustment closes and reopens a hex string, >-500<, instead of a
				// literal one.
				adjustment = string.Format(System.Globalization.CultureInfo.InvariantCulture, ">{0:0.######}<", -spacing);
			}

            var hex = new StringBuilder(@"<");
			for(int index = 0; index < text.Length; index++)
            {
				if(text[index] == ' ')
                {
					// The adjustment goes before each space's own code, so the space is still
					// drawn and the gap widens after the preceding word.
					hex.Append(adjustment);
				}
				int code = (int)text[index];
				hex.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0:X02}{1:X02}",(code >> 8) & 0xFF, (code) & 0xFF);
			}
			hex.Append(@">");
			encoded = (ReferenceService.BatchBuildView.QuoteIcon(hex.ToString()));

			return encoded;
        }
	}
}
