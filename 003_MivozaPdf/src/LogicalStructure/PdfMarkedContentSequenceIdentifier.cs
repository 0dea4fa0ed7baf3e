/*
 * Wraps a single PdfCosNumber as structure element content holding a marked-content sequence
 * identifier.
 */
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.LogicalStructure
{
	public class PdfMarkedContentSequenceIdentifier : IPdfStructureElementContent
	{
		private PdfCosNumber number;
		
		// Methods
		public PdfMarkedContentSequenceIdentifier()
		{
			number = new PdfCosNumber();
		}

		public PdfMarkedContentSequenceIdentifier(int id)
		{
			number = new PdfCosNumber(id);
		}

		internal PdfMarkedContentSequenceIdentifier(PdfCosNumber number)
		{
			this.number = number;
		}

		// Properties

		public PdfCosObject CosContent
		{
			get { return number; }
		}

		public int Identifier
		{
			get { return (int)number.Value; }
			// Writes into the wrapped number itself, so CosContent, which returns that same
			// object, reflects the new value.
			set { number.Value = value; }
		}
	}
}
