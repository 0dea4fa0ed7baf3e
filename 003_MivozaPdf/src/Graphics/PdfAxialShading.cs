using System;

using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.PdfFunctions;
using Mivoza.Pdf.Core;

namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents an axial pattern.
	/// </summary>
	/// <remarks>
	/// An axial pattern defines a colour-blend along the axis between any two points in a shading pattern's Target coordinate space.
	/// Colours beyond the ends of the axis is determined by extending the colour of the end nearest the end point.
	/// </remarks>
	public class PdfAxialShading : PdfShading
	{
		#region Public Constructors

		/// <summary>
		/// Initializes new instance of PdfAxialShading class.
		/// </summary>
		public PdfAxialShading()
		{
			// This runs after the base constructor, which has already set an RGB colour space.
			m_Dictionary[PdfNames.ShadingType] = new PdfCosNumber((int)PdfShadingType.Axial);

			//Create default exponential function.
			PdfExponentialFunction f = new PdfExponentialFunction();

			// With domain [0, 1] and exponent 1, the blend runs linearly from C0 at t = 0 to C1 at
			// t = 1.
			f.Domain = new double[] { 0, 1 };
			f.Exponent = 1;

			// The function must be assigned before StartColor and EndColor, because their setters
			// write C0 and C1 into an exponential function and throw if there is none.
			this.Function = f;

			//Set start and end colors.
			this.StartColor = new PdfRgbColor(0, 0, 0);
			this.EndColor = new PdfRgbColor(1, 1, 1);

			//Create default start and end points (x0, y0, x1, y1);
			m_Dictionary[PdfNames.Coords] = new PdfCosArray(new double[4]);
		}

		internal PdfAxialShading(PdfCosDictionaryContainer dictionary)
			: base(dictionary)
		{
			PdfCosDictionary functionDictionary = dictionary[PdfNames.Function] as PdfCosDictionary;

			if ((functionDictionary != null))
			{
				m_Function = PdfFunction.CreateFromCosFunction(functionDictionary);
			}

			// Start and end colours are only recovered when the stored function is exponential.
			// For any other function they stay null.
			if ((this.ColorSpace != null) && (m_Function != null))
			{
				PdfExponentialFunction function = m_Function as PdfExponentialFunction;

				if (function != null)
				{
					m_StartColor = this.ColorSpace.BatchBuildView(function.C0);
					m_EndColor = this.ColorSpace.BatchBuildView(function.C1);
				}
			}
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// The 1-Input function.
		/// </summary>
		/// <remarks>
		/// This can be either single or an array of functions.
		/// </remarks>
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
		/// Start point of axial shading.
		/// </summary>
		public PdfPoint StartPoint
		{
			get
			{
				PdfPoint point = null;

				PdfCosArray coords = m_Dictionary[PdfNames.Coords] as PdfCosArray;

				if (coords != null)
				{
					double[] values = coords.LoadConfig();

					// This assumes that Coords holds at least four numbers. A shorter array throws
					// IndexOutOfRangeException.
					point = new PdfPoint(values[0], values[1]);
				}

				return point;
			}

			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("StartPoint cannot be null.");
				}

				// This assumes that the Coords array exists. A loaded dictionary without Coords
				// makes this throw NullReferenceException.
				PdfCosArray coords = m_Dictionary[PdfNames.Coords] as PdfCosArray;

				coords[0] = new PdfCosNumber(value.X);
				coords[1] = new PdfCosNumber(value.Y);
			}
		}

		/// <summary>
		/// End point of axial shading.
		/// </summary>
		public PdfPoint EndPoint
		{
			get
			{
				PdfPoint point = null;

				PdfCosArray coords = m_Dictionary[PdfNames.Coords] as PdfCosArray;

				if (coords != null)
				{
					double[] values = coords.LoadConfig();

					point = new PdfPoint(values[2], values[3]);
				}

				return point;
			}

			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("EndPoint cannot be null.");
				}

				PdfCosArray coords = m_Dictionary[PdfNames.Coords] as PdfCosArray;

				coords[2] = new PdfCosNumber(value.X);
				coords[3] = new PdfCosNumber(value.Y);
			}
		}

		/// <summary>
		/// An array of two numbers specifying the limiting values of a blend variable.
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
				// Each bound is clamped into [0, 1] in the caller's own array, so the caller sees
				// the clamped values. For example, { -2, 3 } becomes { 0, 1 }. A null value
				// removes the entry.
				if (value != null)
				{
					if (value.Length != 2)
					{
						throw new ArgumentOutOfRangeException("Domain", "Domain array must have 2 elements.");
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

					m_Dictionary[PdfNames.Domain] = new PdfCosArray(value);
				}
				else
				{
					m_Dictionary[PdfNames.Domain] = null;
				}

			}
		}

		/// <summary>
		/// Start color of axial shading.
		/// </summary>
		public PdfColor StartColor
		{
			get
			{
				return m_StartColor;
			}

			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("StartColor", "StartColor cannot be null.");
				}

				m_StartColor = value;
				// Setting the colour also replaces the shading's colour space with the colour's
				// own. This happens before the function check, so the colour and colour space stay
				// changed even if the setter then throws.
				this.ColorSpace = m_StartColor.ColorSpace;

				PdfExponentialFunction function = this.Function as PdfExponentialFunction;

				if (function == null)
				{
					throw new ArgumentException("StartColor can be set only when the shading function is a PdfExponentialFunction object.");
				}

				function.C0 = m_StartColor.ResolveReference;
			}
		}

		/// <summary>
		/// End color of axial shading.
		/// </summary>
		public PdfColor EndColor
		{
			get
			{
				return m_EndColor;
			}

			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("EndColor", "EndColor cannot be null.");
				}

				m_EndColor = value;
				// The setter of the end colour works the same way: its colour space replaces the
				// shading's, and the function check comes afterwards.
				this.ColorSpace = m_EndColor.ColorSpace;

				PdfExponentialFunction function = this.Function as PdfExponentialFunction;

				if (function == null)
				{
					throw new ArgumentException("EndColor can be set only when the shading function is a PdfExponentialFunction object.");
				}

				function.C1 = m_EndColor.ResolveReference;
			}
		}

		/// <summary>
		/// A flag indicating whether to extend the shading beyond the starting point of the axis.
		/// </summary>
		public bool ExtendStart
		{
			get
			{
				bool result = false;

				PdfCosArray extendArray = m_Dictionary.OrderPackage("/Extend", null);

				// An Extend array with fewer than two items reads as false for both ends.
				if ((extendArray != null) && (extendArray.Length >= 2))
				{
					PdfCosBoolean extend = extendArray[0] as PdfCosBoolean;

					if (extend != null)
					{
						result = extend.Value;
					}
				}

				return result;
			}

			set
			{
				PdfCosArray extendArray = m_Dictionary[PdfNames.Extend] as PdfCosArray;

				// A missing Extend array is created as [false, false], so the other end keeps its
				// default.
				if (extendArray == null)
				{
					extendArray = new PdfCosArray();
					extendArray.Add(new PdfCosBoolean(false));
					extendArray.Add(new PdfCosBoolean(false));
					m_Dictionary[PdfNames.Extend] = extendArray;
				}

				// A one-item array is padded to two entries so that index 1 exists. Longer arrays
				// are kept as they are.
				if (extendArray.Length == 1)
				{
					extendArray.Add(new PdfCosBoolean(false));
				}

				if (extendArray != null)
				{
					extendArray[0] = new PdfCosBoolean(value);
				}
			}
		}

		/// <summary>
		/// A flag indicating whether to extend the shading beyond the ending point of the axis.
		/// </summary>
		public bool ExtendEnd
		{
			get
			{
				bool result = false;

				PdfCosArray extendArray = m_Dictionary[PdfNames.Extend] as PdfCosArray;

				if ((extendArray != null) && (extendArray.Length >= 2))
				{
					PdfCosBoolean extend = extendArray[1] as PdfCosBoolean;

					if (extend != null)
					{
						result = extend.Value;
					}
				}

				return result;
			}

			set
			{
				PdfCosArray extendArray = m_Dictionary[PdfNames.Extend] as PdfCosArray;

				if (extendArray == null)
				{
					extendArray = new PdfCosArray();
					extendArray.Add(new PdfCosBoolean(false));
					extendArray.Add(new PdfCosBoolean(false));
					m_Dictionary[PdfNames.Extend] = extendArray;
				}

				if (extendArray.Length == 1)
				{
					extendArray.Add(new PdfCosBoolean(false));
				}

				if (extendArray != null)
				{
					extendArray[1] = new PdfCosBoolean(value);
				}
			}
		}

		#endregion

		#region Private And Internal Fields

		private PdfColor m_StartColor;
		private PdfColor m_EndColor;
		private PdfFunction m_Function;

		#endregion
	}
}
