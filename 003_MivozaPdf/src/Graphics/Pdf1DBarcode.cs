using System;
using System.Collections.Generic;

namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents the base class for a one-dimensional (1D) barcode. 
	/// </summary>
	public abstract class Pdf1DBarcode : PdfBarcode
	{
		#region --- fields ---

		/// <summary>
		/// Keyed by barcode character; every symbol emitted by GetBarcodeSymbols must have an entry
		/// here, otherwise width and rendering lookups throw KeyNotFoundException.
		/// </summary>
		internal Dictionary<char, Pcl.BarcodeSymbol> barcodeSymbolsMap;

		/// <summary>
		///  Specifies a value to reduce the thickness of each barcode bar by the specified value. 
		/// </summary>
		protected double barWidthReduction;
		/// <summary>
		/// Set to '<c>true</c>' to enable cecksum calculation; otherwise, set to '<c>false</c>'.
		/// </summary>
		protected bool enableCheckSum;

		// text settings

		/// <summary>
		/// Represents the font that is used to draw text for the barcode.
		/// </summary>
		protected PdfFont font;

		/// <summary>
		/// Specifies the value of <see cref="PdfBarcodeTextPosition"/> enumeration that indicates the barcode text position.
		/// </summary>
		protected PdfBarcodeTextPosition barcodeTextPosition;
		/// <summary>
		/// Shows or hides the checksum in the barcode text.
		/// </summary>
		protected bool showCheckSum;

		/// <summary>
		/// Shows or hides the start and stop symbols.
		/// </summary>
		protected bool showStartStopCharacters;
		#endregion fields

		// barcode settings

		/// <summary>
		/// A array of barcode lengthts that are allowed to encode. Set to null to disable check.
		/// </summary>
		protected int[] requiredLength;
		/// <summary>
		/// Specifies the start symbol that is a part of the barcode.
		/// </summary>
		protected char startSymbol;
		/// <summary>
		/// Specifies the stop symbol that is a part of the barcode.
		/// </summary>
		protected char stopSymbol;
		/// <summary>
		/// Specifies the size of the narrow space between each barcode character. 
		/// </summary>
		protected double intercharacterGapSize;

		/// <summary>
		/// Specifies the symbols that are allowed in the barcode data.
		/// </summary>
		protected string allowedSymbols;

		#region --- constructors ---
		/// <summary>
		/// Initializes a new instance of the <see cref="Pdf1DBarcode"/> class.
		/// </summary>
		public Pdf1DBarcode()
			: base()
		{
			this.enableCheckSum = false;

			// Defaults are set before Initialize runs so a derived Initialize can override any of
			// them, as Code 11 does with enableCheckSum.
			xDimension = 0.864f;
			font = new PdfStandardFont(PdfStandardFontFace.Helvetica, 10.0);
			barcodeTextPosition = PdfBarcodeTextPosition.Bottom;
			showCheckSum = false;
			showStartStopCharacters = true;

			intercharacterGapSize = 1.0;
			// Left and right quiet zones are counted in barcode units and multiplied by xDimension
			// when drawn.
			QuietZones.Left = QuietZones.Right = 2.0;

			requiredLength = null;
			startSymbol = '\0';
			stopSymbol = '\0';
			allowedSymbols = "";

			// The map must exist before Initialize, because derived Initialize methods fill it.
			barcodeSymbolsMap = new Dictionary<char, Pcl.BarcodeSymbol>();

			this.barWidthReduction = 0;

			// Virtual call from the base constructor: derived Initialize runs before any derived
			// constructor body, so it must rely only on fields set above.
			Initialize();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Pdf1DBarcode"/> class.
		/// </summary>
		/// <param name="data">The value to encode by the barcode.</param>
		public Pdf1DBarcode(string data)
			: this()
		{
			// Assigned after Initialize so the allowed symbols and required lengths are already in
			// place when the data is set.
			Data = data;
		}
		#endregion --- constructors ---

		#region --- properties ---
		/// <summary>
		/// Gets or sets a value indicating whether barcode text type is auto checksum
		/// </summary>
		public bool EnableCheckSum
		{
			get
			{
				return enableCheckSum;
			}
			set
			{
				enableCheckSum = value;
			}
		}

		/// <summary>
		/// Gets or sets the font that is used to draw text for the barcode.
		/// </summary>
		public PdfFont Font
		{
			get
			{
				return font;
			}
			set
			{
				font = value;
			}
		}

		/// <summary>
		/// Gets or sets the value of the <c>PdfBarcodeTextPosition</c> enumeration that indicates the barcode text position.
		/// </summary>
		public PdfBarcodeTextPosition BarcodeTextPosition
		{
			get
			{
				return barcodeTextPosition;
			}
			set
			{
				barcodeTextPosition = value;
			}
		}
		/// <summary>
		/// Shows or hides barcode checksum.
		/// </summary>
		public bool ShowCheckSum
		{
			get
			{
				return showCheckSum;
			}
			set
			{
				showCheckSum = value;
			}
		}
		#endregion --- properties ---

		internal int[] RequiredLength
		{
			get
			{
				return requiredLength;
			}
			set
			{
				requiredLength = value;
			}
		}

		internal char StartSymbol
		{
			get
			{
				return startSymbol;
			}
			set
			{
				startSymbol = value;
			}
		}

		internal char StopSymbol
		{
			get
			{
				return stopSymbol;
			}
			set
			{
				stopSymbol = value;
			}
		}

		internal double IntercharacterGapSize
		{
			get
			{
				return intercharacterGapSize;
			}
			set
			{
				intercharacterGapSize = value;
			}
		}

		internal string AllowedSymbols
		{
			get
			{
				return allowedSymbols;
			}
			set
			{
				allowedSymbols = value;
			}
		}

		internal Dictionary<char, Pcl.BarcodeSymbol> BarcodeSymbolsMap
		{
			get
			{
				return barcodeSymbolsMap;
			}
			set
			{
				barcodeSymbolsMap = value;
			}
		}

		#region --- protected methods ---
		/// <summary>
		/// Initializes the barcode.
		/// </summary>
		protected override void Initialize()
		{
		}

		/// <summary>
		/// Returns actual barcode width.
		/// </summary>
		/// <returns>The width of barcode measured in user of measure.</returns>
		protected override double GetActualWidth()
		{
			// Quiet zones are already included in GetBarcodeWidth, so they scale with xDimension
			// like the bars.
			double w = GetBarcodeWidth() * xDimension;
			return w;
		}

		/// <summary>
		/// Returns actual barcode height
		/// </summary>
		/// <returns>The heigth of barcode measured in user of measure.</returns>
		protected override double GetActualHeight()
		{
			// Vertical quiet zones are also multiplied by xDimension, while yDimension is added as
			// is.
			double h = yDimension + (QuietZones.Top + QuietZones.Bottom) * this.xDimension;

			if (barcodeTextPosition == PdfBarcodeTextPosition.Top
				|| barcodeTextPosition == PdfBarcodeTextPosition.Bottom)
			{
				if (this.Font != null)
				{
					// Only Top and Bottom reserve room for text; embedded positions draw the text
					// over the bars.
					h += this.Font.Size;
				}
			}
			return h;
		}
		/// <summary>
		/// Validates data provided for the barcode
		/// </summary>
		/// <param name="rawData">Data to validate</param>
		/// <returns><c>True</c> if specified data can be endoded by the barcode, otherwise returns <c>false</c>.</returns>
		protected internal override bool ValidateData(string rawData)
		{
			// Null or empty data is accepted; the character and length checks apply only to
			// non-empty data.
			if (rawData == null || rawData.Length == 0)
				return true;

			for (int i = 0; i < rawData.Length; ++i)
			{
				// Start and stop symbols are not in allowedSymbols, so they cannot appear in the
				// data itself.
				if (this.allowedSymbols.IndexOf(rawData[i]) == -1)
				{
					return false;
				}
			}

			//check requires barcode length
			if (this.requiredLength != null)
			{
				// Data is accepted if its length equals any one of the listed lengths.
				for (int i = 0; i < requiredLength.Length; ++i)
				{
					if (rawData.Length == requiredLength[i])
					{
						return true;
					}
				}
				//if the provided value does not match any of the required lengths, return false.
				return false;
			}
			return true;
		}

		/// <summary>
		/// Renders the barcode to the canvas.
		/// </summary>
		protected internal override void Render()
		{
			string barcodSymbols = GetBarcodeSymbols();
			double barcodeWidth = this.GetBarcodeWidth() * this.xDimension;

			// Zero width means nothing can be drawn; the early return also skips the background.
			if (barcodeWidth == 0)
			{
				return;
			}

			//get the text height and width if barcode text is shown
			double textHeight = 0;
			double textWidth = 0;
			double totalHeight = this.Height;
			double totalWidth = this.Width;

			double barTop = this.nameID + this.QuietZones.Top * this.xDimension;

			string barcodeText = GetBarcodeText();

			if (this.barcodeTextPosition != PdfBarcodeTextPosition.None)
			{
				textWidth = this.font.ExitAssembly(barcodeText);
				textHeight = this.font.Size;
			}

			//paint background
			if (this.backgroundColor != null)
			{
				currentUserData.FillRectangle(left, nameID, totalWidth, totalHeight, backgroundColor);
			}

			// From here totalHeight excludes the top and bottom quiet zones; the text is laid out
			// inside that area.
			totalHeight -= (this.QuietZones.Top + this.QuietZones.Bottom) * this.xDimension;
			double barsHeight = totalHeight;

			if (this.barcodeTextPosition != PdfBarcodeTextPosition.None)
			{
				if (this.barcodeTextPosition == PdfBarcodeTextPosition.Top
					|| this.barcodeTextPosition == PdfBarcodeTextPosition.Bottom)
				{
					// The extra unit leaves a one-unit gap between the bars and the text.
					barsHeight = totalHeight - textHeight - 1;

					if (this.barcodeTextPosition == PdfBarcodeTextPosition.Top)
					{
						barTop += textHeight + 1;
					}
				}
			}

			// Relative to this.left; UpdateSymbol adds the barcode origin itself.
			double barLeft = this.QuietZones.Left * xDimension;

			// render barcode bars
			for (int i = 0; i < barcodSymbols.Length; ++i)
			{
				double symbolWidth = this.UpdateSymbol(barcodSymbols[i], barLeft, barTop, barsHeight, this.xDimension);

				// A gap follows every symbol, including the last; it does not affect placement
				// because nothing is drawn after it.
				barLeft += symbolWidth + this.intercharacterGapSize * this.xDimension;
			}

			// render text
			if (this.barcodeTextPosition != PdfBarcodeTextPosition.None)
			{
				PdfStringVerticalAlign textVerticalAlignment = (this.barcodeTextPosition == PdfBarcodeTextPosition.TopEmbedded) || (this.barcodeTextPosition == PdfBarcodeTextPosition.Top) ? PdfStringVerticalAlign.Top : PdfStringVerticalAlign.Bottom;
				// The text box spans barcodeWidth, which includes the quiet zones, and the area
				// between the quiet zones.
				currentUserData.DrawText(barcodeText, this.font, left, nameID + this.QuietZones.Top * xDimension, barcodeWidth, totalHeight, textWidth, textVerticalAlignment, textColor, backgroundColor);
			}
		}

		/// <summary>
		/// Renders single barcode symbol to the current target.
		/// </summary>
		/// <param name="symbol">The barcode symbol that represonts a character to render.</param>
		/// <param name="left">X coordinate in the coordinate system.</param>
		/// <param name="top">Y coordinate in the coordinate system.</param>
		/// <param name="barsHeight">The heigth of each bar.</param>
		/// <param name="unitOfMeasure">The coordinate system's unit of measure (user space, points - 72 dpi, inch, millimeter or centimeter).</param>
		/// <returns>The width of a single barcode character.</returns>
		internal override double UpdateSymbol(char symbol, double left, double top, double barsHeight, double unitOfMeasure)
		{
			// Throws KeyNotFoundException for a character without an entry, so the null check
			// below only covers entries stored as null.
			Mivoza.Pdf.Pcl.BarcodeSymbol barcodeSymbol = barcodeSymbolsMap[symbol];
			double leftBase = left;
			left = this.left + left;
			if (barcodeSymbol != null)
			{
				for (int i = 0; i < barcodeSymbol.Bars.Length; ++i)
				{
					// Even indexes are bars and odd indexes are spaces; a bar that
					// barWidthReduction shrinks to zero or less is skipped but still advances the
					// position.
					if (i % 2 == 0 && (barcodeSymbol.Bars[i] * unitOfMeasure) - barWidthReduction > 0)
					{
						// The reduction is split evenly between both sides, so the bar stays
						// centred on its nominal slot.
						currentUserData.FillRectangle(left + barWidthReduction / 2, top, (barcodeSymbol.Bars[i] * unitOfMeasure) - barWidthReduction, barsHeight, this.barColor);
					}
					left += barcodeSymbol.Bars[i] * unitOfMeasure;
				}
			}

			// Returns only the advance of this symbol, e.g. Codabar '0' {1,1,1,1,1,2,2} at
			// xDimension 0.864 gives 9 × 0.864 = 7.776.
			return left - this.left - leftBase;
		}

		/// <summary>
		/// Gets the width of a single barcode character in barcode width units.
		/// </summary>
		/// <param name="symbol">The barcode symbol for which to return the length.</param>
		/// <returns>The width of the barcode symbol in barcode width units.</returns>
		internal virtual double GetSymbolWidth( char symbol )
		{
			Mivoza.Pdf.Pcl.BarcodeSymbol barcodeSymbols = barcodeSymbolsMap[symbol];

			if (barcodeSymbols == null)
			{
				return 0;
			}

			// A ratio of 1 sums the stored widths as they are.
			return barcodeSymbols.GetWidth(1);
		}

		/// <summary>
		/// Returns the width of the bacode in barcode units.
		/// </summary>
		/// <returns>The width of the barcode measured in barcode units.</returns>
		protected internal virtual double GetBarcodeWidth()
		{
			// Example for Codabar "1" with start and stop: 2 + 10 + 1 + 9 + 1 + 10 + 2 = 35 units.
			double width = this.QuietZones.Left;

			string symbols = this.GetBarcodeSymbols();

			for (int i = 0; i < symbols.Length; ++i)
			{
				width += GetSymbolWidth(symbols[i]);
				// Gaps fall only between symbols, so n symbols add n − 1 gaps.
				if (i != symbols.Length - 1)
				{
					width += this.intercharacterGapSize;
				}
			}

			width += this.QuietZones.Right;

			return width;
		}

		/// <summary>
		/// Returns charactert symbol for the specified value.
		/// </summary>
		/// <param name="checkValue">Checksum value.</param>
		/// <returns>A <see cref="PdfBarcode"/> symbol.</returns>
		protected char GetSymbolByValue(int checkValue)
		{
			foreach (KeyValuePair<char, Pcl.BarcodeSymbol> pair in barcodeSymbolsMap)
			{
				if (pair.Value.CheckValue == checkValue)
				{
					return pair.Value.Character;
				}
			}
			// '\0' means no symbol has that value; callers treat it as "no checksum character".
			return '\0';
		}

		/// <summary>
		/// Returns a <see cref="char"/> array that represents checksum symbols that correspond to calculated checksum values.
		/// </summary>
		/// <returns>A <see cref="char"/> array that corresponds to calculated checksum values.</returns>
		protected internal virtual char[] GetCheckSumSymbols()
		{
			return null;
		}

		/// <summary>
		/// Returns a string that represents barcode symbols that will be encoded.
		/// </summary>
		/// <returns>A string that represents barcode symbols that will be encoded.</returns>		
		protected virtual string GetBarcodeSymbols()
		{
			char[] checkSumPair = null;
			string checkSumCharacters = "";

			// get check sum
			checkSumPair = GetCheckSumSymbols();

			if (checkSumPair != null)
			{
				for (int i = 0; i < checkSumPair.Length; ++i)
				{
					checkSumCharacters += checkSumPair[i];
				}
			}

			// A '\0' start or stop symbol means the barcode type has none.
			string startCharacter = (startSymbol == 0 || !showStartStopCharacters) ? "" : new string(startSymbol, 1);
			string stopCharacter = (stopSymbol == 0 || !showStartStopCharacters) ? "" : new string(stopSymbol, 1);

			// The order is fixed as start, data, checksum, stop; the checksum is computed from the
			// raw data, not from GetDataToEncode.
			string symbols = startCharacter + this.GetDataToEncode(this.data) + checkSumCharacters + stopCharacter;
			return symbols;
		}

		/// <summary>
		/// Returns the text that will be displayed to the side of the barcode.
		/// </summary>
		/// <returns>The text that will be displayed to the side of the barcode.</returns>
		protected virtual string GetBarcodeText()
		{
			// The start and stop characters are never part of the text, and the checksum is shown
			// only when ShowCheckSum is set.
			string barcodeText = this.data;

			char[] checkSum = GetCheckSumSymbols();

			if (this.showCheckSum && checkSum != null)
			{
				for (int i = 0; i < checkSum.Length; ++i)
				{
					barcodeText += checkSum[i];
				}
			}
			return barcodeText;
		}

		/// <summary>
		/// Returns the data used to generate a barcode.
		/// </summary>
		/// <param name="originalData">The origianal data value.</param>
		/// <returns>The actual data value that is encoded as barcode symbols.</returns>
		protected virtual string GetDataToEncode(string originalData)
		{
			return originalData;
		}
		#endregion --- protected methods ---
	}
}
