using System;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics.Operators
{
	/// <summary>
	/// Represent 'CS' PDF content stream operator.
	/// </summary>
	public class PdfSetStrokeColorSpaceOperator : PdfContentStreamOperator
    {
		#region Fields

		/// <summary>
		/// Names the colour space entry in the resources dictionary and is also the operand written
		/// to the stream.
		/// </summary>
		private PdfCosName m_ColorSpaceID;
		/// <summary>
		/// True only after ColorSpace is assigned a different reference. The internal constructor
		/// leaves it false.
		/// </summary>
		private bool m_ColorSpaceSet;
		private PdfColorSpace m_ColorSpace;

		#endregion
		#region .ctors

		/// <summary>
		/// Initializes new instance of the <see cref="PdfSetStrokeColorSpaceOperator"/> class.
		/// </summary>
		public PdfSetStrokeColorSpaceOperator() : base(PdfContentStreamOperatorType.SetStrokeColorSpace) { }

		/// <summary>
		/// Initializes new instance of the <see cref="PdfSetStrokeColorSpaceOperator"/> class with color space ID.
		/// </summary>
		public PdfSetStrokeColorSpaceOperator(PdfCosName colorSpaceID) : base(PdfContentStreamOperatorType.SetStrokeColorSpace)
        {
			m_ColorSpaceID = colorSpaceID;
		}

		internal PdfSetStrokeColorSpaceOperator(PdfCosName colorSpaceID, PdfColorSpace colorSpace) : this(colorSpaceID)
        {
			m_ColorSpace = colorSpace;
		}

		#endregion
		#region Properties

		/// <summary>
		/// Gets or sets color space ID.
		/// </summary>
		/// <exception cref="ArgumentNullException"><paramref name="value"/> is null.</exception>
		public PdfCosName ColorSpaceID
        {
			get => m_ColorSpaceID;
            set
			{
				if (value == null) { throw new ArgumentNullException("ColorSpaceID"); }

				m_ColorSpaceID = value;
			}
		}

		/// <summary>
		/// Gets or sets PDF color space.
		/// </summary>
		public PdfColorSpace ColorSpace {
			get => m_ColorSpace;
			set
			{
				// Reassigning the same instance clears the flag, so resources are not rewritten.
				m_ColorSpaceSet = !ReferenceEquals(value, m_ColorSpace);
				m_ColorSpace = value;
			}
		}

		#endregion
		#region Methods

		/// <summary>
		/// The name, a space and the operator are written first. Registration in the resources
		/// dictionary follows only for a changed, non-null colour space with a context.
		/// </summary>
		internal override void RegisterConnection(Stream stream)
		{
			if (m_ColorSpaceID != null)
			{
				ControlSerializer.AddToolbar(stream, m_ColorSpaceID.Value);
				stream.WriteByte((byte)' ');
				base.RegisterConnection(stream);
				if (m_ColorSpaceSet && m_ColorSpace != null && Context != null)
				{
					// A missing Resources dictionary, or one of the wrong type, is replaced by a
					// new one. The ColorSpace subdictionary below is handled the same way.
					var rd = Context.ContentStreamContainer[PdfNames.Resources] as PdfCosDictionary;
					if (rd == null)
					{
						rd = new PdfCosDictionary();
						Context.ContentStreamContainer[PdfNames.Resources] = rd;
					}

					var csd = rd[PdfNames.ColorSpace] as PdfCosDictionary;
					if (csd == null)
					{
						csd = new PdfCosDictionary();
						rd[PdfNames.ColorSpace] = csd;
					}

					// An existing entry with the same ID is overwritten.
					csd[m_ColorSpaceID] = m_ColorSpace.DeployFile;
				}
			}
		}

        #endregion
    }
}
