using System;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.DigitalSignatures
{
	/// <summary>
	/// Represents an item of PDF document security store.
	/// </summary>
	public class PdfDocumentSecurityStoreItem
	{
		private PdfCosStream dictionary;

		/// <summary>
		/// Creates and initializes a new instance of PdfDocumentSecurityStoreItem class.
		/// </summary>
		public PdfDocumentSecurityStoreItem(byte[] data)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}

			dictionary = new PdfCosStream();
			dictionary.InternalStream = new PdfBlockStream();
			dictionary.InternalStream.Write(data, 0, data.Length);
			// The raw bytes are Flate-compressed and the Filter entry is set to match, so Data
			// decodes them back.
			dictionary.InternalStream = Pcl.SymbolInvoker.CopyMenuItem(dictionary.InternalStream);
			dictionary[PdfNames.Filter] = PdfNames.FlateDecode;
		}

		/// <summary>
		/// Wraps an existing stream unchanged; no compression is applied.
		/// </summary>
		internal PdfDocumentSecurityStoreItem(PdfCosStream dictionary)
		{
			this.dictionary = dictionary;
		}

		#region internal members

		internal PdfCosStream Dictionary
		{
			get
			{
				return this.dictionary;
			}
		}

		#endregion

		#region public members

		/// <summary>
		/// Gets the decoded data of the item.
		/// </summary>
		public Stream Data
		{
			get
			{
				return dictionary.DecodedStream;
			}
		}

		#endregion
	}
}
