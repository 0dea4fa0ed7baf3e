using System;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics.Operators
{
    /// <summary>
    /// Represent 'Tf' PDF content stream operator.
    /// </summary>
    public class PdfSetTextFontAndSizeOperator : PdfContentStreamOperator
    {
		#region Fields

		private PdfCosName m_FontID;
		private double m_FontSize;
		/// <summary>
		/// True only after Font is assigned a different reference. The internal constructor leaves
		/// it false, so such fonts are not added to resources.
		/// </summary>
		private bool m_FontSet;
		private PdfFont m_Font;

		#endregion
		#region .ctors

		/// <summary>
		/// Initializes new instance of the <see cref="PdfSetTextFontAndSizeOperator"/> class.
		/// </summary>
		public PdfSetTextFontAndSizeOperator() : base(PdfContentStreamOperatorType.SetTextFontAndSize) { }

		/// <summary>
		/// Initializes new instance of the <see cref="PdfSetTextFontAndSizeOperator"/> class with font ID and font size.
		/// </summary>
		public PdfSetTextFontAndSizeOperator(PdfCosName fontID, double fontSize)
			: base(PdfContentStreamOperatorType.SetTextFontAndSize)
        {
			m_FontID = fontID;
			m_FontSize = fontSize;
		}

		/// <summary>
		/// The font is stored without setting the flag, so this path never writes a font resource
		/// entry.
		/// </summary>
		internal PdfSetTextFontAndSizeOperator(PdfCosName fontID, double fontSize, PdfFont font) : this(fontID, fontSize)
        {
			m_Font = font;
		}

		#endregion
		#region Properties

		/// <summary>
		/// Gets or sets font ID.
		/// </summary>
		/// <exception cref="ArgumentNullException"><paramref name="value"/> is null.</exception>
		public PdfCosName FontID
        {
			get => m_FontID;
            set
			{
				if (value == null) { throw new ArgumentNullException("FontID"); }

				m_FontID = value;
			}
		}

		/// <summary>
		/// Gets or sets font size.
		/// </summary>
		public double FontSize { get => m_FontSize;
            // Not clamped, so zero or negative sizes are written as given.
            set => m_FontSize = value;
        }

		/// <summary>
		/// Gets or sets PDF font info.
		/// </summary>
		public PdfFont Font {
			get => m_Font;
            set
			{
				// Reassigning the same instance keeps the flag as it was.
				m_FontSet = m_FontSet || !ReferenceEquals(value, m_Font);
				m_Font = value;
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Writes the name, a space and the size, then the operator. The font is registered in
		/// resources only if it changed and a context exists.
		/// </summary>
		internal override void RegisterConnection(Stream stream)
		{
			if (m_FontID != null)
			{
				ControlSerializer.AddToolbar(stream, m_FontID.Value);
				stream.WriteByte((byte)' ');
				// The size follows the name because 'Tf' takes the font name first and then the
				// size.
				ControlSerializer.DetachAspect(stream, m_FontSize);
				base.RegisterConnection(stream);
				if (m_FontSet && m_Font != null && Context != null)
				{
					// A missing Resources dictionary, or one of the wrong type, is replaced by a
					// new one. The Font subdictionary below is handled the same way.
					var resourcesDictionary = Context.ContentStreamContainer[PdfNames.Resources] as PdfCosDictionary;
					if (resourcesDictionary == null)
					{
						resourcesDictionary = new PdfCosDictionary();
						Context.ContentStreamContainer[PdfNames.Resources] = resourcesDictionary;
					}

					var fontDictionary = resourcesDictionary[PdfNames.Font] as PdfCosDictionary;
					if (fontDictionary == null)
					{
						fontDictionary = new PdfCosDictionary();
						resourcesDictionary[PdfNames.Font] = fontDictionary;
					}

					// An existing entry under the same font ID is overwritten.
					fontDictionary[m_FontID] = m_Font.ChangeResource;
				}
			}
		}

        #endregion
    }
}
