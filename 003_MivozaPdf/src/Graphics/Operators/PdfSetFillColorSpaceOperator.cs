using System;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics.Operators
{
    /// <summary>
    /// Represent 'cs' PDF content stream operator.
    /// </summary>
    public class PdfSetFillColorSpaceOperator : PdfContentStreamOperator
    {
		#region Fields

		/// <summary>
		/// Names the colour space entry in the resources dictionary and is also the operand written
		/// to the stream.
		/// </summary>
		private PdfCosName m_ColorSpaceID;
		/// <summary>
		/// Set only when ColorSpace is assigned a different reference, so resources are written
		/// only after a real change. The internal constructor leaves this false.
		/// </summary>
		private bool m_ColorSpaceSet;
		private PdfColorSpace m_ColorSpace;

		#endregion
		#region .ctors

		/// <summary>
		/// Initializes new instance of the <see cref="PdfSetFillColorSpaceOperator"/> class.
		/// </summary>
		public PdfSetFillColorSpaceOperator() : base(PdfContentStreamOperatorType.SetFillColorSpace) { }

		/// <summary>
		/// Initializes new instance of the <see cref="PdfSetFillColorSpaceOperator"/> class with color space ID.
		/// </summary>
		public PdfSetFillColorSpaceOperator(PdfCosName colorSpaceID) : base(PdfContentStreamOperatorType.SetFillColorSpace)
        {
			m_ColorSpaceID = colorSpaceID;
		}

		internal PdfSetFillColorSpaceOperator(PdfCosName colorSpaceID, PdfColorSpace colorSpace) : this(colorSpaceID)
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
		public PdfColorSpace ColorSpace
        {
			get => m_ColorSpace;
            set
			{
				// Assigning the same instance again clears the flag, so that object is not
				// registered a second time.
				m_ColorSpaceSet = !ReferenceEquals(value, m_ColorSpace);
				m_ColorSpace = value;
			}
		}

		#endregion
		#region Methods

		/// <summary>
		/// Nothing at all is written when there is no ID. Otherwise the name, a space and the
		/// operator are written, and then the colour space may be registered.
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
					// A missing or non-dictionary Resources entry is replaced with a new
					// dictionary so the ColorSpace entry has somewhere to live.
					var resourcesDictionary = Context.ContentStreamContainer[PdfNames.Resources] as PdfCosDictionary;
					if (resourcesDictionary == null)
					{
						resourcesDictionary = new PdfCosDictionary();
						Context.ContentStreamContainer[PdfNames.Resources] = resourcesDictionary;
					}

					// The ColorSpace subdictionary is created on the same terms. An existing entry
					// under the same ID is overwritten.
					var colorSpaceDictionary = resourcesDictionary[PdfNames.ColorSpace] as PdfCosDictionary;
					if (colorSpaceDictionary == null)
					{
						colorSpaceDictionary = new PdfCosDictionary();
						resourcesDictionary[PdfNames.ColorSpace] = colorSpaceDictionary;
					}

					colorSpaceDictionary[m_ColorSpaceID] = m_ColorSpace.DeployFile;
				}
			}
		}

        #endregion
    }
}
