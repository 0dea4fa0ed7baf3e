namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents bardcode encoded to Codabar specification.
	/// </summary>
	/// <seealso cref="PdfCodabarBarcode"/>
	public class PdfCodabarBarcode : Pdf1DBarcode
	{
		#region --- constructors ---

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfCodabarBarcode"/> class.
		/// </summary>
		public PdfCodabarBarcode()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PdfCodabarBarcode"/> class.
		/// </summary>
		/// <param name="data">The value to encode by the barcode.</param>
		public PdfCodabarBarcode(string data)
		{
			// This constructor runs the base default constructor, so Initialize has already run
			// before the data is set.
			Data = data;
		}
		#endregion --- constructors ---

		// Initializes the barcode.
		protected override void Initialize()
		{
			// Only A and B are mapped as start and stop symbols; changing these requires matching
			// map entries.
			startSymbol = 'A';
			stopSymbol = 'B';

			// A–D are left out on purpose, so start and stop letters cannot appear inside the
			// data.
			allowedSymbols = "0123456789-$:/.+";

			// cspell: disable

			//                             barcode value , checksum value, alternating bar and space widths

			barcodeSymbolsMap['0'] = new Pcl.BarcodeSymbol('0' /* barcode value */, 0 /* checksum value */,  new byte[] { 1, 1, 1, 1, 1, 2, 2 });
			// Seven elements per symbol, bars at even indexes and spaces at odd ones; all check
			// values are 0 and no checksum is produced, because GetCheckSumSymbols is not
			// overridden.
			barcodeSymbolsMap['1'] = new Pcl.BarcodeSymbol('1' /* barcode value */, 0 /* checksum value */,  new byte[] { 1, 1, 1, 1, 2, 2, 1 });
			barcodeSymbolsMap['2'] = new Pcl.BarcodeSymbol('2' /* barcode value */, 0 /* checksum value */,  new byte[] { 1, 1, 1, 2, 1, 1, 2 });
			barcodeSymbolsMap['3'] = new Pcl.BarcodeSymbol('3' /* barcode value */, 0 /* checksum value */,  new byte[] { 2, 2, 1, 1, 1, 1, 1 });
			barcodeSymbolsMap['4'] = new Pcl.BarcodeSymbol('4' /* barcode value */, 0 /* checksum value */,  new byte[] { 1, 1, 2, 1, 1, 2, 1 });
			barcodeSymbolsMap['5'] = new Pcl.BarcodeSymbol('5' /* barcode value */, 0 /* checksum value */,  new byte[] { 2, 1, 1, 1, 1, 2, 1 });
			barcodeSymbolsMap['6'] = new Pcl.BarcodeSymbol('6' /* barcode value */, 0 /* checksum value */,  new byte[] { 1, 2, 1, 1, 1, 1, 2 });
			barcodeSymbolsMap['7'] = new Pcl.BarcodeSymbol('7' /* barcode value */, 0 /* checksum value */,  new byte[] { 1, 2, 1, 1, 2, 1, 1 });
			barcodeSymbolsMap['8'] = new Pcl.BarcodeSymbol('8' /* barcode value */, 0 /* checksum value */,  new byte[] { 1, 2, 2, 1, 1, 1, 1 });
			barcodeSymbolsMap['9'] = new Pcl.BarcodeSymbol('9' /* barcode value */, 0 /* checksum value */,  new byte[] { 2, 1, 1, 2, 1, 1, 1 });
			barcodeSymbolsMap['-'] = new Pcl.BarcodeSymbol('-' /* barcode value */, 0 /* checksum value */,  new byte[] { 1, 1, 1, 2, 2, 1, 1 });
			barcodeSymbolsMap['$'] = new Pcl.BarcodeSymbol('$' /* barcode value */, 0 /* checksum value */,  new byte[] { 1, 1, 2, 2, 1, 1, 1 });
			barcodeSymbolsMap[':'] = new Pcl.BarcodeSymbol(':' /* barcode value */, 0 /* checksum value */,  new byte[] { 2, 1, 1, 1, 2, 1, 2 });
			barcodeSymbolsMap['/'] = new Pcl.BarcodeSymbol('/' /* barcode value */, 0 /* checksum value */,  new byte[] { 2, 1, 2, 1, 1, 1, 2 });
			barcodeSymbolsMap['.'] = new Pcl.BarcodeSymbol('.' /* barcode value */, 0 /* checksum value */,  new byte[] { 2, 1, 2, 1, 2, 1, 1 });
			barcodeSymbolsMap['+'] = new Pcl.BarcodeSymbol('+' /* barcode value */, 0 /* checksum value */,  new byte[] { 1, 1, 2, 1, 2, 1, 2 });

			// Start/stop symbols
			barcodeSymbolsMap['A'] = new Pcl.BarcodeSymbol('A' /* barcode value */, 0 /* checksum value */,  new byte[] { 1, 1, 2, 2, 1, 2, 1 });
			// The start symbol A and the stop symbol B (1-2-1-2-1-1-2) are each 10 units wide.
			barcodeSymbolsMap['B'] = new Pcl.BarcodeSymbol('B' /* barcode value */, 0 /* checksum value */,  new byte[] { 1, 2, 1, 2, 1, 1, 2 });
			
			// cspell: enable
		}
	}
}
