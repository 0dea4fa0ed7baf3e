namespace Mivoza.Pdf.Graphics
{
    /// <summary>
	/// Represents a color in PdfSeparationColorSpace.
	/// </summary>
	public class PdfSeparationColor : PdfColor
	{
		/// <summary>
		/// A new separation color starts at full tint.
		/// </summary>
		private double tint = 1.0;

		/// <summary>
		/// Creates new instance of <see cref="PdfSeparationColor"/> class.
		/// </summary>
		/// <param name="colorSpace">The separation colorspace.</param>
		public PdfSeparationColor(PdfSeparationColorSpace colorSpace)
			: base(colorSpace)
		{
		}

		/// <summary>
		/// Gets or sets value of the tint. This value must be between 0.0 and 1.0.
		/// </summary>
		public double Tint
		{
			get
			{
				return tint;
			}
			set
			{
				tint = value;

				// Out-of-range values are clamped instead of rejected. For example, 1.5 becomes
				// 1.0 and -0.2 becomes 0.0.
				if (tint < 0)
				{
					tint = 0.0;
				}

				if (tint > 1.0)
				{
					tint = 1.0;
				}
			}
		}

		public override bool Equals(object obj)
		{
			var separationColor = obj as PdfSeparationColor;
			if (separationColor == null)
			{
				return false;
			}

			// Compares the colorspace by reference, not with Equals as the other color types do.
			if (ColorSpace != separationColor.ColorSpace)
			{
				return false;
			}

			return separationColor.Tint == Tint;
		}

		public override int GetHashCode()
		{
			return tint.GetHashCode();
		}

		internal override int BuildDatabase(double[] currentUserData, int nameID)
		{
			currentUserData[nameID] = tint;
			return 1;
		}

		/// <summary>
		/// Creates new copy of this instance.
		/// </summary>
		/// <returns>The copy of the instance</returns>
		public override PdfColor Copy()
		{
			var separationColor = new PdfSeparationColor(ColorSpace as PdfSeparationColorSpace);
			separationColor.Tint = Tint;

			return separationColor;
		}
    }
}
