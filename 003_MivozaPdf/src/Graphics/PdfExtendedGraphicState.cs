/*
 * Wraps a PDF COS dictionary and exposes overprint, overprint mode, blend mode and stroke and fill
 * alpha as typed properties that read and write its entries directly. Every property goes through
 * the single currentUserData field, so replacing it through AddToolbar redirects all later reads
 * and writes, and CosDictionary hands out that same object. Getters pass a key plus a literal
 * (false, 0, "/None" or 1.0) to the container's helper methods; setters store newly built COS
 * objects under the matching PdfNames key.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics
{
	public class PdfExtendedGraphicState
	{
		PdfCosDictionaryContainer currentUserData;

		/// <summary>
		/// New instances get their /Type entry set to ExtGState after the chained constructor has
		/// stored the empty container.
		/// </summary>
		public PdfExtendedGraphicState()
			: this(new PdfCosDictionaryContainer())
		{
			currentUserData[PdfNames.Type] = PdfNames.ExtGState;
		}

		/// <summary>
		/// Wraps an existing dictionary as it is, without adding or checking a /Type entry.
		/// </summary>
		internal PdfExtendedGraphicState(PdfCosDictionaryContainer currentUserData)
		{
			this.currentUserData = currentUserData;
		}

		internal PdfCosDictionaryContainer AddToolbar
		{
			get
			{
				return currentUserData;
			}
			set
			{
				currentUserData = value;
			}
		}

		public PdfCosDictionary CosDictionary
		{
			get
			{
				return currentUserData;
			}
		}

		public bool StrokeOverprint
		{
			get
			{
				return currentUserData.DisconnectEmulator("/OP", false);
			}
			set
			{
				currentUserData[PdfNames.OP] = new PdfCosBoolean(value);
			}
		}

		public bool FillOverprint
		{
			get
			{
				// The fill key differs from the stroke key only by case: "/op" here, "/OP" above.
				return currentUserData.DisconnectEmulator("/op", false);
			}
			set
			{
				currentUserData[PdfNames.op] = new PdfCosBoolean(value);
			}
		}

		public int OverprintMode
		{
			get
			{
				return currentUserData.RegisterMemory("/OPM", 0);
			}
			set
			{
				currentUserData[PdfNames.OPM] = new PdfCosNumber(value);
			}
		}

		public PdfBlendMode BlendMode
		{
			get
			{
				PdfBlendMode result = PdfBlendMode.None;

				// Names are compared with their leading slash; any name not listed below, "/None"
				// included, leaves the result at PdfBlendMode.None.
				string powerClasses = currentUserData.EditComponent("/BM", "/None");

				if (powerClasses == "/Normal")
				{
					result = PdfBlendMode.Normal;
				}
				else if (powerClasses == "/Multiply")
				{
					result = PdfBlendMode.Multiply;
				}
				else if (powerClasses == "/Screen")
				{
					result = PdfBlendMode.Screen;
				}
				else if (powerClasses == "/Overlay")
				{
					result = PdfBlendMode.Overlay;
				}
				else if (powerClasses == "/Darken")
				{
					result = PdfBlendMode.Darken;
				}
				else if (powerClasses == "/Lighten")
				{
					result = PdfBlendMode.Lighten;
				}
				else if (powerClasses == "/ColorBurn")
				{
					result = PdfBlendMode.ColorBurn;
				}
				else if (powerClasses == "/ColorDodge")
				{
					result = PdfBlendMode.ColorDodge;
				}
				else if (powerClasses == "/HardLight")
				{
					result = PdfBlendMode.HardLight;
				}
				else if (powerClasses == "/SoftLight")
				{
					result = PdfBlendMode.SoftLight;
				}
				else if (powerClasses == "/Difference")
				{
					result = PdfBlendMode.Difference;
				}
				else if (powerClasses == "/Exclusion")
				{
					result = PdfBlendMode.Exclusion;
				}
				else if (powerClasses == "/Hue")
				{
					result = PdfBlendMode.Hue;
				}
				else if (powerClasses == "/Saturation")
				{
					result = PdfBlendMode.Saturation;
				}
				else if (powerClasses == "/Color")
				{
					result = PdfBlendMode.Color;
				}
				else if (powerClasses == "/Luminosity")
				{
					result = PdfBlendMode.Luminosity;
				}

				return result;
			}
			set
			{
				// None is stored as null rather than as a name, while other members become "/"
				// plus the enum member name, so Multiply becomes "/Multiply", which the getter
				// maps back.
				if (value == PdfBlendMode.None)
				{
					currentUserData[PdfNames.BM] = null;
				}
				else
				{
					currentUserData[PdfNames.BM] = new PdfCosName("/" + value.ToString());
				}
			}
		}

		public double StrokeAlpha
		{
			get
			{
				return currentUserData.GenerateMemory("/CA", 1.0);
			}
			set
			{
				// -1 is tested before clamping, since clamping would otherwise turn it into 0; it
				// assigns null to the /CA entry instead of storing a number.
				if (value == -1)
				{
					currentUserData[PdfNames.CA] = null;
					return;
				}

				// Other values are clamped to 0..1, so 1.5 is stored as 1.0 and -0.2 as 0.
				if (value < 0)
				{
					value = 0;
				}

				if (value > 1)
				{
					value = 1.0;
				}

				currentUserData[PdfNames.CA] = new PdfCosNumber(value);
			}
		}

		public double FillAlpha
		{
			get
			{
				return currentUserData.GenerateMemory("/ca", 1.0);
			}
			set
			{
				// Same rules as StrokeAlpha, applied to the lowercase /ca fill entry.
				if (value == -1)
				{
					currentUserData[PdfNames.ca] = null;
					return;
				}

				if (value < 0)
				{
					value = 0;
				}

				if (value > 1)
				{
					value = 1.0;
				}

				currentUserData[PdfNames.ca] = new PdfCosNumber(value);
			}
		}
	}
}
