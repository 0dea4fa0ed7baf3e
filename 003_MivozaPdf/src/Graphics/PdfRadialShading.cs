using System;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.PdfFunctions;
using Mivoza.Pdf.Core;

namespace Mivoza.Pdf.Graphics
{
	/// <summary>
	/// Represents the radial shading type data model.
	/// </summary>
	public class PdfRadialShading : PdfShading
	{
		private PdfFunction function;
		private PdfColor startColor;
		private PdfColor endColor;

		#region Constructors
		/// <summary>
		/// Creates a new PdfRadialShading object with default parameters.
		/// </summary>
		public PdfRadialShading()
		{
			// Shading type 3 marks this dictionary as radial; the coordinate layout used by every
			// property below depends on it.
			m_Dictionary[PdfNames.ShadingType] = new PdfCosNumber(3);

			PdfExponentialFunction function = new PdfExponentialFunction();
			function.Domain = new double[] { 0, 1 };
			// An exponent of 1 blends linearly, so halfway through the domain each component is
			// the average of the start and end values.
			function.Exponent = 1;
			// The Function must be assigned before StartColor and EndColor, whose setters throw
			// unless it is a PdfExponentialFunction.
			this.Function = function;

			// Setting the colour also sets the shading's colour space and writes the function's C0
			// entry.
			this.StartColor = new PdfRgbColor(0, 0, 0);
			this.EndColor = new PdfRgbColor(1, 1, 1);

			// Six zeros give both circles a zero radius at the origin until the caller sets the
			// coordinates.
			m_Dictionary[PdfNames.Coords] = new PdfCosArray(new double[6]);
		}

		internal PdfRadialShading(PdfCosDictionaryContainer currentUserData)
			: base(currentUserData)
		{
			PdfCosDictionary funcitonDictionary = currentUserData[PdfNames.Function] as PdfCosDictionary;

            if (funcitonDictionary != null)
			{
				function = PdfFunction.CreateFromCosFunction(funcitonDictionary);
			}

			// Start and end colours are recovered only for an exponential function with a known
			// colour space; otherwise both stay null.
			if (ColorSpace != null && function != null)
			{
				PdfExponentialFunction exponentialFunction = function as PdfExponentialFunction;

				if (exponentialFunction != null)
				{
					startColor = ColorSpace.BatchBuildView(exponentialFunction.C0);
					endColor = ColorSpace.BatchBuildView(exponentialFunction.C1);
				}
			}
		}
		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets the function.
		/// </summary>
		/// <value>
		/// The function.
		/// </value>
		public PdfFunction Function
		{
			get
			{
				return this.function;
			}

			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("Function", "Function cannot be null.");
				}

				this.function = value;
				// The function's dictionary is stored under Function, so later changes to C0 and
				// C1 reach the written shading.
				this.Dictionary[PdfNames.Function] = this.function.GenerateBitmap;
			}
		}

		/// <summary>
		/// Gets or sets the center of the start circle.
		/// </summary>
		/// <value>
		/// The start circle center.
		/// </value>
		public PdfPoint StartCircleCenter
		{
			get
			{
				PdfPoint point = null;

				PdfCosArray coordsArray = m_Dictionary[PdfNames.Coords] as PdfCosArray;

                if (coordsArray != null)
				{
					// Coords hold six numbers: start centre x, y, start radius, end centre x, y,
					// end radius, so indices 0 and 1 are the start centre.
					double[] coords = coordsArray.LoadConfig();
					point = new PdfPoint(coords[0],
										 coords[1]);
				}

				return point;
			}

			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("StartCircleCenter cannot be null.");
				}
				
				// The Coords array is assumed to exist with six entries; the default constructor
				// creates one, but a wrapped shading without Coords fails here.
				PdfCosArray coords = m_Dictionary[PdfNames.Coords] as PdfCosArray;

				coords[0] = new PdfCosNumber(value.X);
				coords[1] = new PdfCosNumber(value.Y);
			}
		}

		/// <summary>
		/// Gets or sets the radius of the start circle.
		/// </summary>
		/// <value>
		/// The start circle radius.
		/// </value>
		public double StartCircleRadius
		{
			get
			{
				double radius = 0;

				PdfCosArray coordsArray = m_Dictionary[PdfNames.Coords] as PdfCosArray;

				if (coordsArray != null)
				{
					double[] coords = coordsArray.LoadConfig();
					radius = coords[2];
				}

				return radius;
			}

			set
			{
				// A negative radius is clamped to zero rather than rejected, so setting -5 stores
				// 0.
				if (value < 0)
				{
					value = 0;
				}

				PdfCosArray coords = m_Dictionary[PdfNames.Coords] as PdfCosArray;

				coords[2] = new PdfCosNumber(value);
			}
		}

		/// <summary>
		/// Gets or sets the center of the end circle.
		/// </summary>
		/// <value>
		/// The end circle center.
		/// </value>
		public PdfPoint EndCircleCenter
		{
			get
			{
				PdfPoint point = null;

				PdfCosArray coordsArray = m_Dictionary[PdfNames.Coords] as PdfCosArray;

                if (coordsArray != null)
				{
					double[] coords = coordsArray.LoadConfig();
					point = new PdfPoint(coords[3],
										 coords[4]);
				}

				return point;
			}

			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("EndCircleCenter cannot be null.");
				}

				PdfCosArray coords = m_Dictionary[PdfNames.Coords] as PdfCosArray;

				coords[3] = new PdfCosNumber(value.X);
				coords[4] = new PdfCosNumber(value.Y);
			}
		}

		/// <summary>
		/// Gets or sets the radius of the end circle.
		/// </summary>
		/// <value>
		/// The end circle radius.
		/// </value>
		public double EndCircleRadius
		{
			get
			{
				double radius = 0;

				PdfCosArray coordsArray = m_Dictionary[PdfNames.Coords] as PdfCosArray;

                if (coordsArray != null)
                {
					double[] coords = coordsArray.LoadConfig();
					radius = coords[5];
				}

				return radius;
			}

			set
			{
				if (value < 0)
				{
					value = 0;
				}

				PdfCosArray coords = m_Dictionary[PdfNames.Coords] as PdfCosArray;

				coords[5] = new PdfCosNumber(value);
			}
		}

		/// <summary>
		/// Gets or sets the domain.
		/// </summary>
		/// <value>
		/// The domain.
		/// </value>
		public double[] Domain
		{
			get
			{
				double[] domain = null;

				PdfCosArray domainArray = m_Dictionary[PdfNames.Domain] as PdfCosArray;

                if (domainArray != null)
				{
					domain = domainArray.LoadConfig();
				}

				return domain;
			}

			set
			{
				if (value != null)
				{
					if (value.Length != 2)
					{
						throw new ArgumentOutOfRangeException("Domain", "Domain array must have 2 elements.");
					}

					// Each bound is clamped into 0..1 in the caller's own array, so passing { -2,
					// 3 } leaves that array as { 0, 1 }.
					if (value[0] < 0)
					{
						value[0] = 0;
					}

					if (value[0] > 1)
					{
						value[0] = 1;
					}

					if (value[1] < 0)
					{
						value[1] = 0;
					}

					if (value[1] > 1)
					{
						value[1] = 1;
					}

					m_Dictionary[PdfNames.Domain] = new PdfCosArray(value);
				}
				else
				{
					// Assigning null clears the Domain entry; the getter then returns null.
					m_Dictionary[PdfNames.Domain] = null;
				}
			}
		}

		/// <summary>
		/// Gets or sets the start color.
		/// </summary>
		/// <value>
		/// The start color.
		/// </value>
		public PdfColor StartColor
		{
			get
			{
				return this.startColor;
			}

			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("StartColor", "StartColor cannot be null.");
				}

				this.startColor = value;
				// The colour space follows whichever colour was set last, so start and end colours
				// are expected to share one space.
				this.ColorSpace = this.startColor.ColorSpace;

				// startColor and ColorSpace are already updated when this check throws, so a
				// failed set still changes them.
				PdfExponentialFunction exponentialFunction = this.Function as PdfExponentialFunction;

				if (exponentialFunction == null)
				{
					throw new ArgumentException("StartColor can be set only when the shading function "
													+ "is a PdfExponentialFunction object.");
				}

				exponentialFunction.C0 = this.startColor.ResolveReference;
			}
		}

		/// <summary>
		/// Gets or sets the end color.
		/// </summary>
		/// <value>
		/// The end color.
		/// </value>
		public PdfColor EndColor
		{
			get
			{
				return this.endColor;
			}

			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("EndColor", "EndColor cannot be null.");
				}

				this.endColor = value;
				this.ColorSpace = this.endColor.ColorSpace;

				PdfExponentialFunction exponentialFunction = this.Function as PdfExponentialFunction;

				if (exponentialFunction == null)
				{
					throw new ArgumentException("EndColor can be set only when the shading function "
													+ "is a PdfExponentialFunction object.");
				}

				exponentialFunction.C1 = this.endColor.ResolveReference;
			}
		}

		/// <summary>
		/// Gets or sets the status of the extension of the start of the axis.
		/// </summary>
		/// <value>
		/// The extension status of the start of the axis; <see langword="true"/> if the shading is extended beyond the start 
		/// of the axis, otherwise <see langword="false"/>.
		/// </value>
		public bool ExtendStart
		{
			get
			{
				bool extendStart = false;

				PdfCosArray extendArray = m_Dictionary[PdfNames.Extend] as PdfCosArray;

                // A missing or short Extend array reads as false for both ends.
                if (extendArray != null && extendArray.Length >= 2)
				{
					PdfCosBoolean extendStartObj = extendArray[0] as PdfCosBoolean;

                    if (extendStartObj != null)
					{
						extendStart = extendStartObj.Value;
					}
				}

				return extendStart;
			}

			set
			{
				PdfCosArray extendArray = m_Dictionary[PdfNames.Extend] as PdfCosArray;

				// When Extend is absent it is created with both ends false, so setting one end
				// leaves the other unextended.
				if (extendArray == null)
				{
					extendArray = new PdfCosArray();
					extendArray.Add(new PdfCosBoolean(false));
					extendArray.Add(new PdfCosBoolean(false));

					m_Dictionary[PdfNames.Extend] = extendArray;
				}

                // A one-element array is padded so that index 1 exists for ExtendEnd.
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
		/// Gets or sets the status of the extension of the end of the axis.
		/// </summary>
		/// <value>
		/// The extension status of the end of the axis; <see langword="true"/> if the shading is extended beyond the end 
		/// of the axis, otherwise <see langword="false"/>. 
		/// </value>
		public bool ExtendEnd
		{
			get
			{
				bool extendEnd = false;

				PdfCosArray extendArray = m_Dictionary[PdfNames.Extend] as PdfCosArray;

				if (extendArray != null && extendArray.Length >= 2)
				{
					PdfCosBoolean extendEndObj = extendArray[1] as PdfCosBoolean;

					if (extendEndObj != null)
					{
						extendEnd = extendEndObj.Value;
					}
				}

				return extendEnd;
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

				// Same padding as ExtendStart, so index 1 is valid before it is written.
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
	}
}
