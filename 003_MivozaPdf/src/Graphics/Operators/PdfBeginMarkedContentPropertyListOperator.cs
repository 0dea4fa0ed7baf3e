using System;
using System.Collections.Generic;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics.Operators
{
	/// <summary>
	/// Represents a PDF begin marked content property list operator.
	/// </summary>
	public class PdfBeginMarkedContentPropertyListOperator : PdfContentStreamOperator
	{
		private PdfCosName tag;

		private PdfCosObject properties;

		/// <summary>
		/// Creates a new instance of the type.
		/// </summary>
		public
			PdfBeginMarkedContentPropertyListOperator()
			:
			base(PdfContentStreamOperatorType.BeginMarkedContentPropertyList)
		{
		}

		/// <summary>
		/// Creates a new instance of the type.
		/// </summary>
		/// <param name="tag">Tag.</param>
		/// <param name="properties">Property list.</param>
		public
			PdfBeginMarkedContentPropertyListOperator(
			PdfCosName tag,
			PdfCosObject properties)
			:
			base(PdfContentStreamOperatorType.BeginMarkedContentPropertyList)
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

				// The property list may only be a name that refers into the resources, or an
				// inline dictionary. The constructor skips this check, so it applies only when the
				// property is set.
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
			// Operands are written in the order tag, then properties, then operator, each followed
			// by a space.
			if (tag != null)
			{
				ControlSerializer.AddToolbar(
					stream, tag.Value);

				stream.WriteByte((byte)' ');
			}

			if (properties != null)
			{
				// The properties object writes itself through this writer at nesting level 0.
				var currentLinkedPanes = new DockingPaneHelper(0, stream, new PathInvoker(), false);

				properties.ChangeToolbox(currentLinkedPanes, 0);

				stream.WriteByte((byte)' ');
			}

			base.RegisterConnection(stream);
		}
	}
}
