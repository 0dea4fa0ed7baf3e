using System;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Destinations
{
	/// <summary>
	/// Represents a direct page destination by page number.
	/// </summary>
	public class PdfPageNumberDestination : PdfPageDestination
	{
		/// <summary>
		/// Creates and initializes a new instance of PdfPageNumberDestination class.
		/// </summary>
		public PdfPageNumberDestination()
		{
			this.type = PdfDestinationType.PageNumberDestination;
		}

		#region internal members

		internal PdfPageNumberDestination(Core.Cos.PdfCosArray data)
		{
			this.data = data;
			this.type = PdfDestinationType.PageNumberDestination;
		}

		#endregion

		#region public members

		/// <summary>
		/// Gets or sets page number of the destination.
		/// </summary>
		public int PageNumber
		{
			get
			{
				PdfCosNumber pageNumber = this.data[0] as PdfCosNumber;
				// Throws if element 0 is not a number.
				return (int)pageNumber.Value;
			}
			set
			{
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException("PageNumber", "PageNumber cannot be less than 0.");
				}

				// A non-number in element 0 is replaced by a fresh number before the value is
				// stored.
				PdfCosNumber pageNumber = this.data[0] as PdfCosNumber;
				if (pageNumber == null)
				{
					pageNumber = new PdfCosNumber();
					this.data[0] = pageNumber;
				}
				pageNumber.Value = value;
			}
		}

		#endregion
	}
}
