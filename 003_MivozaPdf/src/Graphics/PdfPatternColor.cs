using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Describes PDF pattern color.
	/// </summary>
	public class PdfPatternColor : PdfColor
	{
		/// <summary>
		/// Constructs new instance of the PdfPatternColor class.
		/// </summary>
		/// <param name="colorSpace">Color space of the pattern color.</param>
		public PdfPatternColor(PdfPatternColorSpace colorSpace) 
			: base (colorSpace)
		{
		}

		/// <summary>
		/// Determines whether the specified object is equal to the current object.
		/// </summary>
		/// <returns>
		/// true if the specified object  is equal to the current object; otherwise, false.
		/// </returns>
		/// <param name="obj">The object to compare with the current object. </param>
		public override bool Equals(object obj)
		{
			var other = obj as PdfPatternColor;
			if (other == null)
			{
				return false;
			}

			// Colors are equal only when they share the same color space instance, unless the
			// space type overloads equality; the pattern itself is not compared separately.
			if (this.ColorSpace != other.ColorSpace)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Serves as hash function for a particular type.
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="T:System.Object"/>.
		/// </returns>
		public override int GetHashCode()
		{
			// Uses the base hash; equal colors share a space, so this stays consistent only if the
			// base hash depends on nothing beyond the space.
			return base.GetHashCode();
		}

		internal override int BuildDatabase(double[] currentUserData, int nameID)
		{
			// A pattern color carries no numeric components, so this writes no user data and
			// reports zero.
			return 0;
		}

		/// <summary>
		/// Creates copy of the current color.
		/// </summary>
		/// <returns>PdfColor</returns>
		public override PdfColor Copy()
		{
			// The copy shares the same color space object rather than duplicating it, so the copy
			// is equal to the original.
			var deviceColorСontainer = new PdfPatternColor(this.ColorSpace as PdfPatternColorSpace);
			return deviceColorСontainer;
		}
	}
}
