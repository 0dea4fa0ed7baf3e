using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Base class for all image masks.
	/// </summary>
	public abstract class PdfImageMask
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PdfImageMask"/> class.
		/// </summary>
		public PdfImageMask()
		{

		}
		/// <summary>
		/// Returns the object stored in the image's mask entry. Null means the image gets no mask
		/// entry at all.
		/// </summary>
		internal abstract PdfCosObject DisconnectServer();
	}
}
