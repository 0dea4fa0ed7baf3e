using System;

using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.PdfFunctions;

namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents a function-based shading pattern.
	/// </summary>
	public class PdfFunctionShading : PdfShading
	{
		#region Public Constructors

		/// <summary>
		/// Initializes new instance of PdfFunctionShading class.
		/// </summary>
		public PdfFunctionShading()
		{
			// No function is assigned here, so Function stays null until it is set.
			m_Dictionary[PdfNames.ShadingType] = new PdfCosNumber((int)PdfShadingType.Function);
		}

		internal PdfFunctionShading(PdfCosDictionaryContainer dictionary)
			: base(dictionary)
		{
			PdfCosDictionary functionDictionary = dictionary[PdfNames.Function] as PdfCosDictionary;

			if ((functionDictionary != null))
			{
				m_Function = PdfFunction.CreateFromCosFunction(functionDictionary);
			}
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// The 2-Input function.
		/// </summary>
		public PdfFunction Function
		{
			get
			{
				return m_Function;
			}

			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("Function", "Function cannot be null.");
				}

				m_Function = value;
				m_Dictionary[PdfNames.Function] = m_Function.GenerateBitmap;
			}
		}

		/// <summary>
		/// An array of four numbers specifying the limiting values of a regular 2D grid over the unit square domain.
		/// </summary>
		public double[] Domain
		{
			get
			{
				double[] result = null;

				PdfCosArray domain = m_Dictionary[PdfNames.Domain] as PdfCosArray;

				if (domain != null)
				{
					result = domain.LoadConfig();
				}

				return result;
			}

			set
			{

				// Each of the four bounds is clamped into [0, 1] in the caller's array. For
				// example, { -1, 2, 0.5, 0.5 } becomes { 0, 1, 0.5, 0.5 }. A null value removes
				// the entry.
				if (value != null)
				{
					if (value.Length != 4)
					{
						throw new ArgumentOutOfRangeException("Domain", "Domain array must have 4 elements.");
					}

					if (value[0] < 0.0)
					{
						value[0] = 0.0;
					}

					if (value[0] > 1.0)
					{
						value[0] = 1.0;
					}

					if (value[1] < 0.0)
					{
						value[1] = 0.0;
					}

					if (value[1] > 1.0)
					{
						value[1] = 1.0;
					}

					if (value[2] < 0.0)
					{
						value[2] = 0.0;
					}

					if (value[2] > 1.0)
					{
						value[2] = 1.0;
					}

					if (value[3] < 0.0)
					{
						value[3] = 0.0;
					}

					if (value[3] > 1.0)
					{
						value[3] = 1.0;
					}

					m_Dictionary[PdfNames.Domain] = new PdfCosArray(value);
				}
				else
				{
					m_Dictionary[PdfNames.Domain] = null;
				}
			}
		}

		/// <summary>
		/// A transformation matrix mapping the domain specified by Domain into the coordinate space of the pattern's Matrix entry.
		/// </summary>
		public double[] Matrix
		{
			get
			{
				double[] result = null;

				PdfCosArray matrix = m_Dictionary[PdfNames.Matrix] as PdfCosArray;

				if (matrix != null)
				{
					result = matrix.LoadConfig();
				}

				return result;
			}

			set
			{
				if (value != null)
				{
					// There are six entries because an affine matrix is stored as [a b c d e f].
					// The values themselves are not checked.
					if (value.Length != 6)
					{
						throw new ArgumentOutOfRangeException("Matrix", "Matrix array must have 6 elements.");
					}


					m_Dictionary[PdfNames.Matrix] = new PdfCosArray(value);
				}
				else
				{
					m_Dictionary[PdfNames.Matrix] = null;
				}
			}
		}

		#endregion

		#region Private and Internal Fields

		private PdfFunction m_Function;

		#endregion
	}
}
