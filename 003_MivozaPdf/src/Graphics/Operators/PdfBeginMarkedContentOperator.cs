using System;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics.Operators
{
	/// <summary>
	/// Represents a PDF begin marked content operator.
	/// </summary>
	public class PdfBeginMarkedContentOperator : PdfContentStreamOperator
	{
		private PdfCosName tag;

		/// <summary>
		/// Creates a new instnace of the type.
		/// </summary>
		public
			PdfBeginMarkedContentOperator()
			:
			base(PdfContentStreamOperatorType.BeginMarkedContent)
		{
		}

		/// <summary>
		/// Creates a new instance of the type.
		/// </summary>
		/// <param name="tag">Tag.</param>
		public
			PdfBeginMarkedContentOperator(
			PdfCosName tag)
			:
			base(PdfContentStreamOperatorType.BeginMarkedContent)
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

		internal
			override
			void RegisterConnection(
			System.IO.Stream stream)
		{
			// A null tag leaves only the operator text, which a reader cannot parse as valid
			// marked content. Setters reject null, but the parameterless constructor leaves the
			// tag unset.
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
