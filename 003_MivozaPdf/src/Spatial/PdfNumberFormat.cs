using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Spatial
{
    /// <summary>
    /// Defines a number format used to display measurement or coordinate values.
    /// </summary>
	public class PdfNumberFormat
	{
		/// <summary>
		/// Holds the backing dictionary; every property reads and writes it directly instead of
		/// caching values.
		/// </summary>
		private PdfCosDictionary cosNumberFormat;

        /// <summary>
        /// Initializes new instance of PdfNumberFormat class.
        /// </summary>
		public PdfNumberFormat()
		{
			cosNumberFormat = new PdfCosDictionaryContainer();
			cosNumberFormat[Core.PdfNames.Type] = Core.PdfNames.NumberFormat;
		}

		/// <summary>
		/// Uses the given dictionary as is; no /Type is added when reading an existing format.
		/// </summary>
		internal PdfNumberFormat(PdfCosDictionary cosDictionary)
		{
			cosNumberFormat = cosDictionary;
		}

        internal PdfCosDictionary CosDictionary
		{
			get
			{
				return cosNumberFormat;
			}
		}

		/// <summary>
		/// Gets or sets the label that specifies the unit that will be concatenated after the converted value.
		/// </summary>
		public string MeasureUnit
		{
			get
			{
				return cosNumberFormat.EditComponent("/U", null);
			}
			set
			{
				if (value == null)
				{
					throw new System.ArgumentNullException("MeasureUnit");
				}

				cosNumberFormat[Core.PdfNames.U] = new PdfCosString(value);
			}
		}

		/// <summary>
		/// Gets or sets the conversion factor to be applied to the unit before formatting it into a string.
		/// </summary>
		public double ConversionFactor
		{
			get
			{
				// A missing /C reads as 0, which cannot be told apart from an explicit factor of
				// 0.
				return cosNumberFormat.GenerateMemory("/C", 0);
			}
			set
			{
				cosNumberFormat[Core.PdfNames.C] = new PdfCosNumber(value);
			}
		}

		/// <summary>
		/// Gets or sets the fraction format.
		/// </summary>
		public PdfFractionDisplay FractionDisplay
		{
			get
			{
				PdfFractionDisplay display = PdfFractionDisplay.Decimal;
				// A missing /F, or any name not listed, reads as Decimal.
				string fractionDisplayName = cosNumberFormat.EditComponent("/F", "/D");
				switch (fractionDisplayName)
				{
					case "/F":
						display = PdfFractionDisplay.Fraction;
						break;
					case "/R":
						display = PdfFractionDisplay.Round;
						break;
					case "/T":
						display = PdfFractionDisplay.Truncate;
						break;
				}

				return display;
			}
			set
			{
				switch (value)
				{
					case PdfFractionDisplay.Decimal:
						cosNumberFormat[Core.PdfNames.F] = Core.PdfNames.D;
						break;
					case PdfFractionDisplay.Fraction:
						cosNumberFormat[Core.PdfNames.F] = Core.PdfNames.F;
						break;
					case PdfFractionDisplay.Round:
						cosNumberFormat[Core.PdfNames.F] = Core.PdfNames.R;
						break;
					case PdfFractionDisplay.Truncate:
						cosNumberFormat[Core.PdfNames.F] = Core.PdfNames.T;
						break;
				}
			}
		}

		/// <summary>
		/// Gets or sets the precision, given as one of 0, 10, 100, ..., Objects are rounded to the nearest fraction of that denominator.
		/// </summary>
		public int Precision
		{
			get
			{
				// Precision and Denominator share the /D key, so setting one overwrites the other;
				// a missing /D reads as -1 for both.
				return cosNumberFormat.RegisterMemory("/D", -1);
			}
			set
			{
				// Only multiples of 10 pass this check, so 0, 10 and 100 are accepted but 1 is
				// rejected, and so are negative values that are not multiples of 10.
				if (value % 10 != 0)
				{
				    throw new System.ArgumentOutOfRangeException("Precision");
				}

				cosNumberFormat[Core.PdfNames.D] = new PdfCosNumber(value);
			}
		}

		/// <summary>
		/// Gets or sets the denominator to be used when FractionFormat is set to Fraction or FractionFormat is specified.
		/// </summary>
		public int Denominator
		{
			get
			{
			    return cosNumberFormat.RegisterMemory("/D", -1);
			}
			set
			{
				// Zero is the only value rejected; negative denominators are stored.
				if (value == 0)
				{
				    throw new System.ArgumentOutOfRangeException("Denominator");
				}

				cosNumberFormat[Core.PdfNames.D] = new PdfCosNumber(value);
			}
		}

		/// <summary>
		/// Gets or sets whether fractions should be reduced by extracting a common divisor.
		/// </summary>
		public bool ReduceFraction
		{
			get
			{
				// /FD true forbids reducing, so the property reads its opposite.
				return !cosNumberFormat.DisconnectEmulator("/FD", false);
			}
			set
			{
				cosNumberFormat[Core.PdfNames.FD] = value ? PdfCosBoolean.False : PdfCosBoolean.True;
			}
		}

		/// <summary>
		/// Gets or sets the thousands separator label.
		/// </summary>
		public string ThousandsSeparator
		{
			get
			{
				return cosNumberFormat.EditComponent("/RT", null);
			}
			set
			{
                if (value != null)
                {
                    cosNumberFormat[Core.PdfNames.RT] = new PdfCosString(value);
                }
                else
                {
                    cosNumberFormat[Core.PdfNames.RT] = null;
                }
			}
		}

		/// <summary>
		/// Gets or sets the decimal separator label.
		/// </summary>
		public string DecimalSeparator
		{
			get
			{
				return cosNumberFormat.EditComponent("/RD", null);
			}
			set
			{
                if (value != null)
                {
                    cosNumberFormat[Core.PdfNames.RD] = new PdfCosString(value);
                }
                else
                {
                    cosNumberFormat[Core.PdfNames.RD] = null;
                }
			}
		}

		/// <summary>
		/// Gets or sets the string to appear before the measurement value.
		/// </summary>
		public string Prefix
		{
			get
			{
				return cosNumberFormat.EditComponent("/PS", null);
			}
			set
			{
				if (value != null)
				{
				    cosNumberFormat[Core.PdfNames.PS] = new PdfCosString(value);
				}
				else
				{
				    cosNumberFormat[Core.PdfNames.PS] = null;
				}
			}
		}

		/// <summary>
		/// Gets or sets the string to appear after the measurement value.
		/// </summary>
		public string Suffix
		{
			get
			{
				return cosNumberFormat.EditComponent("/SS", null);
			}
			set
			{
				if (value != null)
				{
				    cosNumberFormat[Core.PdfNames.SS] = new PdfCosString(value);
				}
				else
				{
				    cosNumberFormat[Core.PdfNames.SS] = null;
				}
			}
		}

		/// <summary>
		/// Gets or sets whether the measurement suffix should appear before the measurement value.
		/// </summary>
		public bool DisplayMeasureUnitAsPrefix
		{
			get
			{
				// Any /O value other than /P, including a missing one, reads as suffix placement.
				return cosNumberFormat.EditComponent("/O", "/S") == "/P";
			}
			set
			{
				cosNumberFormat[Core.PdfNames.O] = value ? Core.PdfNames.P : Core.PdfNames.S;
			}
        }
    }
}
