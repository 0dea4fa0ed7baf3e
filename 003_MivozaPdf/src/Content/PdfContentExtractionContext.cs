/*
 * Holds two helper objects, each built with a null argument at construction, and exposes them
 * internally. Text extraction options are not stored here; they are read and written straight
 * through the first of those objects.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Content
{
	public class PdfContentExtractionContext
	{
		
		private ConnectionTable textContext;
		
		private TextFileProvider secondaryContext;
		
		public PdfContentExtractionContext()
		{
			this.textContext = new ConnectionTable(null);
			this.secondaryContext = new TextFileProvider(null);
		}
		
		internal ConnectionTable DisconnectServer
		{
			get
			{
				return this.textContext;
			}
		}
		
		public PdfTextExtractionOptions TextExtractionOptions
		{
			get
			{
				return this.textContext.IncreaseDeployment;
			}
			set
			{
				this.textContext.IncreaseDeployment = value;
			}
		}
		
		internal TextFileProvider CheckView
		{
			get
			{
				return this.secondaryContext;
			}
		}
	}
}
