using Mivoza.Pdf.Core.Exceptions;

namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents barcode encoded to Code 11 specification.
	/// </summary>
	/// <seealso cref="PdfBarcode"/>
	/// <seealso cref="Pdf1DBarcode"/>
	public class PdfCode11Barcode : Pdf1DBarcode
	{
		#region --- constructors ---

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfCode11Barcode"/> class.
		/// </summary>
		public PdfCode11Barcode()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfCode11Barcode"/> class.
		/// </summary>
		/// <param name="data">The value to be encoded by the barcode.</param>
		public PdfCode11Barcode(string data)
			: base(data)
		{
		}
		#endregion --- constructors ---

		// Initializes the barcode.
		protected override void Initialize()
		{
			// Code 11 uses the same symbol for start and stop.
			startSymbol = '*';
			stopSymbol = '*';

			allowedSymbols = "0123456789" + "-";

			// Enabled by default for this type, unlike the base default of false.
			enableCheckSum = true;

			// cspell: disable


			barcodeSymbolsMap['0'] = new Pcl.BarcodeSymbol('0', 0, new byte[] { 1, 1, 1, 1, 2 });
			barcodeSymbolsMap['1'] = new Pcl.BarcodeSymbol('1', 1, new byte[] { 2, 1, 1, 1, 2 });
			barcodeSymbolsMap['2'] = new Pcl.BarcodeSymbol('2', 2, new byte[] { 1, 2, 1, 1, 2 });
			barcodeSymbolsMap['3'] = new Pcl.BarcodeSymbol('3', 3, new byte[] { 2, 2, 1, 1, 1 });
			barcodeSymbolsMap['4'] = new Pcl.BarcodeSymbol('4', 4, new byte[] { 1, 1, 2, 1, 2 });

			barcodeSymbolsMap['5'] = new Pcl.BarcodeSymbol('5', 5, new byte[] { 2, 1, 2, 1, 1 });
			barcodeSymbolsMap['6'] = new Pcl.BarcodeSymbol('6', 6, new byte[] { 1, 2, 2, 1, 1 });
			barcodeSymbolsMap['7'] = new Pcl.BarcodeSymbol('7', 7, new byte[] { 1, 1, 1, 2, 2 });
			barcodeSymbolsMap['8'] = new Pcl.BarcodeSymbol('8', 8, new byte[] { 2, 1, 1, 2, 1 });
			barcodeSymbolsMap['9'] = new Pcl.BarcodeSymbol('9', 9, new byte[] { 2, 1, 1, 1, 1 });

			barcodeSymbolsMap['-'] = new Pcl.BarcodeSymbol('-', 10, new byte[] { 1, 1, 2, 1, 1 });
			// A check value of 0 is shared with '0'; GetSymbolByValue scans in insertion order, so
			// value 0 maps to '0' because '0' is added first.
			barcodeSymbolsMap['*'] = new Pcl.BarcodeSymbol('*', 0, new byte[] { 1, 1, 2, 2, 1 });

			// cspell: enable
		}

		/// <summary>
		/// Returns a <see cref="char"/> array that represents checksum symbols that correspond to calculated checksum values.
		/// </summary>
		/// <returns>A <see cref="char"/> array that corresponds to calculated checksum values.</returns>
		protected internal override char[] GetCheckSumSymbols()
		{
			if (this.enableCheckSum)
			{
				char checksum1 = '\0';
				char checksum2 = '\0';
				int checksumValue = 0;

				string wdata = this.data;

				// Throws NullReferenceException when data is null.
				int wdataLength = wdata.Length;

				int position;
				int weight;
				Pcl.BarcodeSymbol barcodeSymbol;

				for (position = 0; position < wdataLength; ++position)
				{
					//compute weight
					weight = (wdataLength - position) % 10;
					if (weight == 0)
					{
						weight = 10;
					}

					barcodeSymbol = this.barcodeSymbolsMap[wdata[position]];
					if (barcodeSymbol != null)
					{
						checksumValue += barcodeSymbol.CheckValue * weight;
					}
				}

				checksumValue %= 11;
				// A result of 10 maps to '-'; every value from 0 to 10 has a symbol.
				checksum1 = this.GetSymbolByValue(checksumValue);

				if (checksum1 != '\0')
				{
					wdata += checksum1;
				}

				//add checksum to wdata and compute second checksum value
				int pos;
				int scale;
				Pcl.BarcodeSymbol symbol;

				// The second check character is added only when the data plus the first check
				// character reach 10 characters, using weights that wrap after 9.
				if (wdata.Length >= 10)
				{
					checksumValue = 0;
					wdataLength = wdata.Length;
					for (pos = 0; pos < wdataLength; ++pos)
					{
						//compute weight
						scale = (wdataLength - pos) % 9;
						if (scale == 0)
						{
							scale = 9;
						}

						symbol = this.barcodeSymbolsMap[wdata[pos]];
						if (symbol != null)
						{
							checksumValue += symbol.CheckValue * scale;
						}
					}

					checksumValue %= 11;
					checksum2 = this.GetSymbolByValue(checksumValue);
				}

				// Always at least one element, so the array is never empty while the checksum is
				// enabled.
				int checkDigitCount = 1;
				if (checksum2 != '\0')
				{
					++checkDigitCount;
				}

				char[] checkDigits = new char[checkDigitCount];
				checkDigits[0] = checksum1;
				if (checksum2 != '\0')
				{
					checkDigits[1] = checksum2;
				}

				return checkDigits;
			}

			return null;
		}
	}
}
