using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents Cooperative two of five barcode.
	/// </summary>
	public class PdfCoop25Barcode : PdfCode25Barcode
	{
		/// <summary>
		/// Initializes new instance of <see cref="Mivoza.Pdf.Graphics.PdfCoop25Barcode"/> class.
		/// </summary>
		public PdfCoop25Barcode()
		{
			
		}

		/// <summary>
		/// Initializes new instance of <see cref="Mivoza.Pdf.Graphics.PdfCoop25Barcode"/> class with specified data.
		/// </summary>
		/// <param name="data">Barcode data.</param>
		public PdfCoop25Barcode(string data) : base(data)
		{
			
		}

		/// <summary>
		/// Sets up the digit set, the width ratio and the bar patterns used to draw each symbol.
		/// The start and stop symbols are entries in the same barcodeSymbolsMap table as the digits.
		/// </summary>
		protected override void Initialize()
		{
			// These two symbols are drawn only at the ends and are not in allowedSymbols, so data
			// containing them is not accepted as digits.
			this.startSymbol = 'þ';
			this.stopSymbol = 'ÿ';

			this.allowedSymbols = "0123456789";
			// A 2 in a pattern marks a wide element, drawn twice as wide as a 1, which marks a
			// narrow element.
			this.wideToNarrowRatio = 2;
			
			// Each digit uses five elements, exactly two of them wide. For example 0 is wide,
			// wide, narrow, narrow, narrow. Patterns must stay distinct so that each digit can be
			// read back.
			barcodeSymbolsMap['0'] = new BarcodeSymbol('0', 0, new byte[] { (byte)2, (byte)2, (byte)1, (byte)1, (byte)1 });
			barcodeSymbolsMap['1'] = new BarcodeSymbol('1', 1, new byte[] { (byte)1, (byte)1, (byte)1, (byte)2, (byte)2 });
			barcodeSymbolsMap['2'] = new BarcodeSymbol('2', 2, new byte[] { (byte)1, (byte)1, (byte)2, (byte)1, (byte)2 });
			barcodeSymbolsMap['3'] = new BarcodeSymbol('3', 3, new byte[] { (byte)1, (byte)1, (byte)2, (byte)2, (byte)1 });
			barcodeSymbolsMap['4'] = new BarcodeSymbol('4', 4, new byte[] { (byte)1, (byte)2, (byte)1, (byte)1, (byte)2 });
			barcodeSymbolsMap['5'] = new BarcodeSymbol('5', 5, new byte[] { (byte)1, (byte)2, (byte)1, (byte)2, (byte)1 });
			barcodeSymbolsMap['6'] = new BarcodeSymbol('6', 6, new byte[] { (byte)1, (byte)2, (byte)2, (byte)1, (byte)1 });
			barcodeSymbolsMap['7'] = new BarcodeSymbol('7', 7, new byte[] { (byte)2, (byte)1, (byte)1, (byte)1, (byte)2 });
			barcodeSymbolsMap['8'] = new BarcodeSymbol('8', 8, new byte[] { (byte)2, (byte)1, (byte)1, (byte)2, (byte)1 });
			barcodeSymbolsMap['9'] = new BarcodeSymbol('9', 9, new byte[] { (byte)2, (byte)1, (byte)2, (byte)1, (byte)1 });
			// Start and stop use three elements each with value 0. Their patterns are mirror
			// images: 2,1,2 for start and 1,2,2 for stop.
			barcodeSymbolsMap['þ'] = new BarcodeSymbol('þ', 0, new byte[] { (byte)2, (byte)1, (byte)2 });
			barcodeSymbolsMap['ÿ'] = new BarcodeSymbol('ÿ', 0, new byte[] { (byte)1, (byte)2, (byte)2 });
		}
	}
}
