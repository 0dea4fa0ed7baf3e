/*
 * Describes one page label range: the page index where it starts, the label number counting begins
 * from, a prefix and a numbering style. The start index lives in a separate number object, and the
 * other three values live in the label dictionary. DocumentPageNumber reads and writes the Value
 * of whatever number object PageNumberKey holds, so replacing that object changes what
 * DocumentPageNumber reports.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf
{
	
	/// <summary>
	/// Page label range. The starting page index is not a dictionary entry but the key in the number
	/// tree, so the wrapper holds the key's number object, which the collection puts in the tree.
	/// </summary>
	public class PdfPageLabelingRange
	{
		
		private PdfCosDictionary cosDictionary;
		/// <summary>
		/// Each instance gets a fresh number, including instances built from an existing
		/// dictionary, until PageNumberKey replaces it.
		/// </summary>
		private PdfCosNumber documentPageNumber = new PdfCosNumber();
		
		public PdfPageLabelingRange()
		{
			// Defaults describe a range that starts at page index 0 with labels 1, 2, 3 and no
			// prefix.
			cosDictionary = new PdfCosDictionary(); 
			DocumentPageNumber = 0;
			LabelPageNumber = 1;
			Prefix = "";
			PageLabelNumberStyle = PdfPageLabelNumberStyle.Arabic;
		}
		
		internal PdfPageLabelingRange(PdfCosDictionary cosDictionary)
		{
			this.cosDictionary = cosDictionary;
		}
		
		internal PdfCosDictionary DisconnectServer
		{
			get { return cosDictionary; }
			set { cosDictionary = value; }
		}
		
		public int DocumentPageNumber
		{
			get { return (int)documentPageNumber.Value; }
			set { documentPageNumber.Value = value; }
		}
		
		internal PdfCosNumber PageNumberKey
		{
			get { return documentPageNumber; }
			set { documentPageNumber = value; }
		}
		
		public int LabelPageNumber
		{
			get
			{
				// 1 is passed as the fallback for /St, the label number of the range's first page.
				return cosDictionary.RegisterMemory("/St", 1);
			}
			
			set
			{
				cosDictionary[PdfNames.St] = new PdfCosNumber(value);
			}
		}
		
		public string Prefix
		{
			get
			{
				return cosDictionary.EditComponent("/P", "");

			}
			set
			{
				cosDictionary[PdfNames.P] = new PdfCosString(value);
			}
		}
		
		public PdfPageLabelNumberStyle PageLabelNumberStyle
		{
			get
			{
                PdfPageLabelNumberStyle type = PdfPageLabelNumberStyle.None;

                // Names are compared with their leading slash, and a missing or unmatched /S reads
                // as None.
                string outputIntentType = cosDictionary.EditComponent("/S", "");
				
				switch (outputIntentType)
				{
					case "/D":
						type = PdfPageLabelNumberStyle.Arabic;
						break;
					case "/R":
						type = PdfPageLabelNumberStyle.UppercaseRoman;
						break;
					case "/r":
                        type = PdfPageLabelNumberStyle.LowercaseRoman;
						break;
					case "/A":
                        type = PdfPageLabelNumberStyle.UppercaseLetter;
						break;
                    case "/a":
                        type = PdfPageLabelNumberStyle.LowercaseLetter;
						break;
				}
				
				return type;
			}
			set
			{
				string pageLabelNumbeStyle = "";
				
				// Each listed style writes the same name the getter reads back, so those styles
				// survive a round trip.
				switch ( value )
				{
					case PdfPageLabelNumberStyle.Arabic:
						pageLabelNumbeStyle = "/D";
						break;
					case PdfPageLabelNumberStyle.UppercaseRoman:
						pageLabelNumbeStyle = "/R";
						break;
					case PdfPageLabelNumberStyle.LowercaseRoman:
						pageLabelNumbeStyle = "/r";
						break;
					case PdfPageLabelNumberStyle.UppercaseLetter:
						pageLabelNumbeStyle = "/A";
						break;
					case PdfPageLabelNumberStyle.LowercaseLetter:
						pageLabelNumbeStyle = "/a";
						break;
				}
				
				cosDictionary[PdfNames.S] = new PdfCosName(pageLabelNumbeStyle);
			}
		}
	}
}
