using System.ComponentModel;

namespace Mivoza.Pdf.Core
{
	/// <summary>
	/// Hidden from editor member lists while still being public.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public abstract class PdfStream : System.IO.Stream
	{
		public PdfStream()
		{
		}

		/// <summary>Writes the content of the stream to the target stream.</summary>
		/// <param name="stream">Target stream.</param>
		public virtual void WriteTo(System.IO.Stream stream)
		{
		}

		/// <summary>
		/// A copy of the whole content in a new block stream; the position of this stream is kept.
		/// </summary>
		public virtual PdfStream Clone()
		{
			long position = this.Position;
			this.Position = 0;
			PdfBlockStream copy = new PdfBlockStream(this);
			this.Position = position;
			return copy;
		}

		public virtual int Peek()
		{
			// Returns -1 unless a derived stream overrides it.
			return -1;
		}
	}
}
