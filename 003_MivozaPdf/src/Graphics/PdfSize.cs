/*
 * Holds a mutable width and height in doubles, with no range checks, so negative values are kept.
 * It defaults to 0 by 0.
 */
namespace Mivoza.Pdf.Graphics
{
	public class PdfSize
	{
		#region Fields
		private double width;
		private double height;
		#endregion // Fields

		#region Constructors
		public PdfSize()
		{
			width = 0;
			height = 0;
		}


		public PdfSize(double width, double height)
		{
			this.width = width;
			this.height = height;
		}
		#endregion // Constructors

		#region Properties
		public double Width
		{
			get
			{
				return width;
			}
			set
			{
				width = value;
			}
		}


		public double Height
		{
			get
			{
				return height;
			}
			set
			{
				height = value;
			}
		}
		#endregion // Properties

		#region Methods
		public override string ToString()
		{
			// Uses the current culture, so the decimal separator can differ between machines.
			return string.Format("[{0:0.########}, {1:0.########}]", width, height );
		}
		#endregion // Methods
	}
}
