using System;
using System.Collections.Generic;

using Mivoza.Pdf;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core;

namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents PDF shading pattern dictionary.
	/// </summary>
	/// <remarks>
	/// See the PdfFunctionShading, PdfAxialShading and PdfRadialShading classes.
	/// </remarks>
	public class PdfShading
	{
		#region Public Constructors

		internal PdfShading()
		{
			m_Dictionary = new PdfCosDictionaryContainer();
			// The setter is used instead of the field so that the /ColorSpace entry is written
			// into the new dictionary.
			this.ColorSpace = new PdfRgbColorSpace();
		}

		internal PdfShading(PdfCosDictionaryContainer dictionary)
		{
			m_Dictionary = dictionary;

			// When the stored dictionary has no ColorSpace entry, m_ColorSpace stays null.
			// Subclasses must allow for that before they use it.
			PdfCosObject cosColorSpace = dictionary[PdfNames.ColorSpace];

			if (cosColorSpace != null)
			{
				m_ColorSpace = PdfColorSpace.CreateFromCosColorSpace(cosColorSpace);
			}
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// The color space in which color values are expressed.
		/// </summary>
		/// <remarks>
		/// Default value is RGB color space.
		/// </remarks>
		public PdfColorSpace ColorSpace
		{
			get
			{
				return m_ColorSpace;
			}

			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("ColorSpace", "ColorSpace cannot be null.");
				}

				m_ColorSpace = value;

				// The field and the dictionary entry are updated together, so that the written
				// object matches the property.
				m_Dictionary["/ColorSpace"] = m_ColorSpace.CosObject;
			}
		}

		/// <summary>
		/// A flag indicating whether to filter the shading function to prevent aliasing artifacts.
		/// </summary>
		/// <remarks>
		/// The shading operators sample shading functions at a rate determined the resolution of the output device.
		/// Aliasing can occur if the function is not smoothly varying or is undersampled by the output device.
		/// This problem can be mitigated by enabling smoothing (anti-aliasing) in the shading dictionary.
		/// When this flag is set to true, Portable Document Format conforming reader will interpolate shading function data to
		/// avoid aliasing effects when rendering this shading.
		/// Default value is false.
		/// </remarks>
		public bool AntiAlias
		{
			get
			{
				// A missing /AntiAlias entry reads as false.
				return m_Dictionary.GetKeyValueAsBool(PdfNames.AntiAlias, false);
			}

			set
			{
				m_Dictionary[PdfNames.AntiAlias] = new PdfCosBoolean(value);
			}
		}


		#endregion

		#region Public And Internal Properties
		internal PdfCosDictionaryContainer Dictionary
		{
			get { return m_Dictionary; }
		}
		#endregion

		#region Internal Methods

		internal static PdfShading CreateShading(PdfCosDictionaryContainer dictionary)
		{
			PdfShading shading = null;

			// A missing ShadingType reads as 0, which falls through to the plain base class.
			int shadingType = (int)dictionary.GetKeyValueAsNumber(PdfNames.ShadingType, 0);

			switch (shadingType)
			{
				case 1:
					shading = new PdfFunctionShading(dictionary);
					break;
				case 2:
					shading = new PdfAxialShading(dictionary);
					break;
				case 3:
					shading = new PdfRadialShading(dictionary);
					break;
				// Unrecognised types keep the raw dictionary, so their entries survive unchanged
				// even though no typed properties are offered.
				default:
					shading = new PdfShading(dictionary);
					break;
			}

			return shading;
		}
		#endregion

		#region Private And Internal Fields

		internal PdfCosDictionaryContainer m_Dictionary;
		PdfColorSpace m_ColorSpace;

		#endregion
	}
}
