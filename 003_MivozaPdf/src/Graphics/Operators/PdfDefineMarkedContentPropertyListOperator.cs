using System;
using System.Collections.Generic;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics.Operators
{
	/// <summary>
	/// Represents a PDF define marked content property list operator.
	/// </summary>
	public class PdfDefineMarkedContentPropertyListOperator : PdfContentStreamOperator
	{
		private PdfCosName tag;

		private PdfCosObject properties;

		/// <summary>
		/// Creates a new instance of the type.
		/// </summary>
		public
			PdfDefineMarkedContentPropertyListOperator()
			:
			base(PdfContentStreamOperatorType.DefineMarkedContentPropertyList)
		{
		}

		/// <summary>
		/// Creates a new instance of the type.
		/// </summary>
		/// <param name="tag">Tag.</param>
		/// <param name="properties">Property list.</param>
		public
			PdfDefineMarkedContentPropertyListOperator(
			PdfCosName tag,
			PdfCosObject properties)
			:
			base(PdfContentStreamOperatorType.DefineMarkedContentPropertyList)
		{
			this.tag = tag;

			this.properties = properties;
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
		/// Gets or sets the property list.
		/// </summary>
		public
			PdfCosObject Properties
		{
			get { return properties; }
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("Properties");
				}

				// Same rule as the begin form: the properties must be a name or a dictionary.
				if (value.Type != PdfCosObjectType.Name
					&& value.Type != PdfCosObjectType.Dictionary)
				{
					throw new ArgumentOutOfRangeException("Properties", "Properties must be either a COS name or a COS dictionary.");
				}

				properties = value;
			}
		}

		internal
			override
			void RegisterConnection(
			System.IO.Stream stream)
		{
			if (tag != null)
			{
				ControlSerializer.AddToolbar(stream, tag.Value);

				stream.WriteByte((byte)' ');
			}

			if (properties != null)
			{
				var currentLinkedPanes = new DockingPaneHelper(0, stream, new PathInvoker(), false);

				properties.ChangeToolbox(currentLinkedPanes, 0);

				stream.WriteByte((byte)' ');
			}

			base.RegisterConnection(stream);
		}
	}
}
