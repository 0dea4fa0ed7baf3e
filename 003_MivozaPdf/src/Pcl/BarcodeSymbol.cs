namespace Mivoza.Pdf.Pcl
{
	/// <summary>
	/// Represents a single barcode character with its checksum value and its bar and space widths.
	/// </summary>
	internal class BarcodeSymbol
	{
		#region --- fields ---

		/// <summary>
		/// The character represented by the symbol.
		/// </summary>
		protected char character;
		/// <summary>
		/// The value of the symbol used in checksum calculation.
		/// </summary>
		protected int checkValue;
		/// <summary>
		/// The alternating bar and space widths of the symbol.
		/// </summary>
		protected byte[] bars;
		#endregion --- fields ---

		#region --- constructors ---
		internal BarcodeSymbol()
		{
		}

		internal BarcodeSymbol(char character, int checkValue, byte[] bars)
		{
			this.character = character;
			this.checkValue = checkValue;
			this.bars = bars;
		}
		#endregion --- constructors ---

		#region --- properties ---
		internal char Character
		{
			get
			{
				return character;
			}
			set
			{
				character = value;
			}
		}

		internal int CheckValue
		{
			get
			{
				return checkValue;
			}
			set
			{
				checkValue = value;
			}
		}

		internal byte[] Bars
		{
			get
			{
				return bars;
			}
			set
			{
				bars = value;
			}
		}
		#endregion --- properties ---

		/// <summary>
		/// Returns the width of the symbol in barcode units.
		/// </summary>
		/// <param name="wideRatio">The width of a wide element. When 1, the stored widths are summed up.</param>
		/// <returns>The width of the symbol.</returns>
		internal virtual double GetWidth(double wideRatio)
		{
			double width = 0;

			if (bars != null)
			{
				// Exact comparison: only a ratio of exactly 1 sums the stored widths; any other
				// value counts each wide element (width > 1) as wideRatio and each narrow one as
				// 1.
				if (wideRatio == 1)
				{
					for (int i = 0; i < bars.Length; ++i)
					{
						width += bars[i];
					}
				}
				else
				{
					for (int i = 0; i < bars.Length; ++i)
					{
						width += bars[i] > 1 ? wideRatio : 1;
					}
				}
			}

			return width;
		}
	}

	/// <summary>
	/// Represents a barcode symbol made of unit width bars separated by unit width spaces.
	/// </summary>
	internal class UniformBarcodeSymbol : BarcodeSymbol
	{
		internal UniformBarcodeSymbol()
		{
		}

		internal UniformBarcodeSymbol(char character, int checkValue, byte[] bars)
			: base(character, checkValue, bars)
		{
		}

		/// <summary>
		/// Returns the width of the symbol in barcode units.
		/// </summary>
		/// <param name="wideRatio">Not used by this symbol type.</param>
		/// <returns>The width of the symbol.</returns>
		internal override double GetWidth(double wideRatio)
		{
			double width = 0;

			if (bars != null)
			{
				// n unit bars separated by n − 1 unit spaces; e.g. 3 bars give width 5, whatever
				// the stored values.
				width = 2 * bars.Length - 1;
			}

			return width;
		}
	}
}
