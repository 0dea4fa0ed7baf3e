using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Base for two-dimensional barcodes, which take either text through Data or raw bytes through
	/// BinaryData.
	/// </summary>
	public abstract class Pdf2DBarcode : PdfBarcode
	{
		protected byte[] binaryData;
		//----------------------------------------------
		/// <summary>
		/// Initializes a new instance of the <see cref="Pdf2DBarcode"/> class.
		/// </summary>
		public Pdf2DBarcode()
		{
			this.data = null;
			//default X dimension
			this.xDimension = 0.8640000224113464d;
			this.yDimension = 9d;
		}
		//----------------------------------------------
		/// <summary>
		/// Gets or sets the binary data for the barcode.
		/// </summary>
		public byte[] BinaryData {
			get
			{
				return this.binaryData;
			}
			set
			{
				this.binaryData = value;
			}
		}
		//--
		protected byte[] GetData()
		{
			// Raw bytes win over text when both are set; null comes back when neither is set.
			if (null != this.binaryData)
				return this.binaryData;
			if (null != this.data)
				return ReferenceService.BatchBuildView.QuoteIcon (this.data);
			return null;
		}
		//----------------------------------------------
		protected internal override bool ValidateData(string rawData)
		{
			// Any text is accepted, since the encoding for the symbol is handled when bytes are
			// produced.
			return true;
		}
	}
}
