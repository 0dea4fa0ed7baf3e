using System;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics.Operators
{
	/// <summary>
	/// Represents a PDF define marked content operator.
	/// </summary>
	public class PdfDefineMarkedContentOperator : PdfContentStreamOperator
	{
		private PdfCosName tag;

		/// <summary>
		/// Creates a new instance of the type.
		/// </summary>
		public
			PdfDefineMarkedContentOperator()
			:
			base(PdfContentStreamOperatorType.DefineMarkedContent)
		{
		}

		/// <summary>
		/// Creates a new instance of the type.
		/// </summary>
		/// <param name="tag">Tag.</param>
		public
			PdfDefineMarkedContentOperator(
			PdfCosName tag)
			:
			base(PdfContentStreamOperatorType.DefineMarkedContent)
		{
			this.tag = tag;
		}

		/// <summary>
		/// Gets or sets the tag.
		/// </summary>
		public
			PdfCosName Tag
		{
			get { return tag; }
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("Tag");
				}

				tag = value;
			}
		}

		/// <summary>
		/// Same layout as begin marked content: the tag, a space, then the operator text.
		/// </summary>
		internal
			override
			void RegisterConnection(
			System.IO.Stream stream)
		{
			if (tag != null)
			{
				ControlSerializer.AddToolbar(
					stream, tag.Value);

				stream.WriteByte((byte)' ');
			}

			base.RegisterConnection(stream);
		}
	}
}
