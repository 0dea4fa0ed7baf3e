/*
 * Keeps a rectangle annotation as a COS dictionary and rebuilds its normal-appearance form XObject
 * from the stored values. The public constructor fills in defaults and renders once; the internal
 * one wraps an existing dictionary as it is. Interior color lives under /IC, border color under
 * /C, and border width under /W of the /BS dictionary. The color, width and SplitConnection
 * setters store their value and then call NavigateOptions, which reads all of them back through
 * the getters and replaces /AP and the cached appearance.
 */
using System;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Pcl;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Annotations
{
	/// <summary>
	/// Represents an annotation that displays a rectangle on the page.
	/// </summary>
	public class PdfSquareAnnotation : PdfMarkupAnnotation
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PdfSquareAnnotation" /> class.
		/// </summary>
		public PdfSquareAnnotation()
		{
			OpenBookmark[PdfNames.Subtype] = PdfNames.Square;
			OpenBookmark[PdfNames.Rect] = new PdfCosArray(0, 0, 1, 1);
			OpenBookmark[PdfNames.C] = new PdfCosArray(1, 0, 0); // red
			annotationType = PdfAnnotationType.Square;
			// Rendering comes after /Rect and /C are set, so the first appearance is a red border
			// of width 1, the BorderWidth default when no /BS exists.
			NavigateOptions();
		}

		/// <summary>
		/// No NavigateOptions call here, so a loaded annotation keeps the /AP it already had until
		/// a property is changed.
		/// </summary>
		internal PdfSquareAnnotation(PdfCosDictionary annotationDictionary)
			: base(annotationDictionary)
		{
			annotationType = PdfAnnotationType.Square;
		}

		/// <summary>
		/// Gets or sets the color used to fill the interior of the rectangle.
		/// </summary>
		public PdfColor InteriorColor
		{
			get
			{
				PdfColor color = null;
				// Returns null when /IC is absent or holds a count other than 1, 3 or 4. RGB
				// components in 0..1 become bytes rounded by adding 0.5, e.g. 0.5 gives 128.
				var colorArray = OpenBookmark[PdfNames.IC] as PdfCosArray;

				if (colorArray != null)
				{
					double[] colorValues = colorArray.LoadConfig();

					switch (colorValues.Length)
					{
						case 1:
							color = new PdfGrayColor(colorValues[0]);
							break;

						case 3:
							color = new PdfRgbColor((byte)(255 * colorValues[0] + 0.5), (byte)(255 * colorValues[1] + 0.5), (byte)(255 * colorValues[2] + 0.5));
							break;

						case 4:
							color = new PdfCmykColor(colorValues[0], colorValues[1], colorValues[2], colorValues[3]);
							break;
					}
				}

				return color;
			}
			set
			{
				if (InteriorColor != value)
				{
					if (value != null)
					{
						// Only these spaces are accepted because the getter can decode only 1-, 3-
						// or 4-component arrays.
						if (value.ColorSpace.Type != PdfColorSpaceType.Gray && value.ColorSpace.Type != PdfColorSpaceType.Rgb && value.ColorSpace.Type != PdfColorSpaceType.Cmyk)
						{
							throw new ArgumentOutOfRangeException("InteriorColor", "InteriorColor must be Gray, RGB or CMYK."); 
						}

						double[] colorValues = value.ResolveReference;

						OpenBookmark[PdfNames.IC] = new PdfCosArray(colorValues);
					}
					else
					{
						// With /IC cleared, the getter returns null and NavigateOptions emits no
						// fill color.
						OpenBookmark[PdfNames.IC] = null;
					}

					NavigateOptions();
				}
			}
		}

		/// <summary>
		/// Gets or sets the color used for the border of the rectangle.
		/// </summary>
		public PdfColor BorderColor
		{
			get
			{
				PdfColor color = null;
				var colorArray = OpenBookmark[PdfNames.C] as PdfCosArray;

				if (colorArray != null)
				{
					double[] colorValues = colorArray.LoadConfig();

					switch (colorValues.Length)
					{
						case 1:
							color = new PdfGrayColor(colorValues[0]);
							break;

						case 3:
							color = new PdfRgbColor((byte)(255 * colorValues[0] + 0.5), (byte)(255 * colorValues[1] + 0.5), (byte)(255 * colorValues[2] + 0.5));
							break;

						case 4:
							color = new PdfCmykColor(colorValues[0], colorValues[1], colorValues[2], colorValues[3]);
							break;
					}
				}
				
				return color;
			}
			set
			{
				if (value != null)
				{
					if (value.ColorSpace.Type != PdfColorSpaceType.Gray && value.ColorSpace.Type != PdfColorSpaceType.Rgb && value.ColorSpace.Type != PdfColorSpaceType.Cmyk)
					{
						throw new ArgumentOutOfRangeException("BorderColor", "BorderColor must be Gray, RGB or CMYK.");
					}

					double[] colorValues = value.ResolveReference;

					OpenBookmark[PdfNames.C] = new PdfCosArray(colorValues);
				}
				else
				{
					OpenBookmark[PdfNames.C] = null;
				}
				
				NavigateOptions();
			}
		}
	
		/// <summary>
		/// Gets or sets the width in points, of the border.
		/// A BorderWidth value of 0 specifies no border.
		/// </summary>
		public double BorderWidth
		{
			get
			{
				// A width of 1 is used when there is no /BS dictionary, and also when /BS has no
				// /W.
				double borderWidth = 1;
				var borderStyle = OpenBookmark[PdfNames.BS] as PdfCosDictionary;

				if (borderStyle != null)
				{
					borderWidth = borderStyle.GenerateMemory("/W", 1);
				}

				return borderWidth;
			}
			set
			{
				// Negative widths are rejected; 0 is allowed and makes NavigateOptions skip the
				// "w" operator and stroke nothing.
				if (value < 0) throw new ArgumentOutOfRangeException("BorderWidth");

				if (value != BorderWidth)
				{
					var borderStyle = OpenBookmark[PdfNames.BS] as PdfCosDictionary;

					if (borderStyle == null)
					{
						borderStyle = new PdfCosDictionary();
						OpenBookmark[PdfNames.BS] = borderStyle;
						// A new /BS gets its style set to the name /S, the solid style.
						borderStyle[PdfNames.S] = PdfNames.S;
					}

					borderStyle[PdfNames.W] = new PdfCosNumber(value);
					NavigateOptions();
				}
			}
		}

		/// <summary>
		/// The rectangle's size feeds the BBox, so any change to it rebuilds the appearance.
		/// </summary>
		internal override PdfStandardRectangle SplitConnection
		{
			get
			{
				return base.SplitConnection;
			}
			set
			{
				base.SplitConnection = value;
				NavigateOptions();
			}
		}

		internal override void NavigateOptions()
		{
			// Xobject of annotation content stream container
			var contentStreamContainer = new PdfCosStream();
			contentStreamContainer[PdfNames.Type] = PdfNames.XObject;
			contentStreamContainer[PdfNames.Subtype] = PdfNames.Form;
			contentStreamContainer[PdfNames.FormType] = new PdfCosNumber(1);

			// resources
			var procSetArray = new PdfCosArray();
			procSetArray.Add(PdfNames.PDF);
			var resourcesDictionary = new PdfCosDictionary();
			resourcesDictionary[PdfNames.ProcSet] = procSetArray;

			// graphic state (opacity)
			string extGState = "";
		
			// An opacity in [0, 1) adds an ExtGState named /Opacity with the same value for
			// stroking (CA) and non-stroking (ca) alpha, plus a "gs" prefix for the stream.
			// Opacity 1 adds nothing.
			if (Opacity < 1 && Opacity >= 0)
			{
				var extGStateDictionary = new PdfCosDictionaryContainer();
				extGStateDictionary[PdfNames.Type] = PdfNames.ExtGState;
				extGStateDictionary[PdfNames.CA] = new PdfCosNumber(Opacity);
				extGStateDictionary[PdfNames.ca] = new PdfCosNumber(Opacity);
				var tempResources = new PdfCosDictionary();
				tempResources["/Opacity"] = extGStateDictionary;
				resourcesDictionary[PdfNames.ExtGState] = tempResources;
				extGState = "/Opacity gs\r\n";
			}

			contentStreamContainer[PdfNames.Resources] = resourcesDictionary;

			var splitConnenctionRectangle = SplitConnection;
			double width = splitConnenctionRectangle.Width;
			double height = splitConnenctionRectangle.Height;
			int rotation = Rotation;

			// For quarter-turn rotations the sides are swapped, so a 100x50 rectangle at 90
			// degrees gets BBox 0 0 50 100.
			if (rotation == 90 || rotation == -90 || rotation == 270 || rotation == -270)
			{
				width = splitConnenctionRectangle.Height;
				height = splitConnenctionRectangle.Width;
			}

			double[] rectangle = new[] {0, 0, width, height}; 
			contentStreamContainer[PdfNames.BBox] = new PdfCosArray(rectangle);
			double[] annotationMatrix = FormConverter.DisconnectServer(rectangle, rotation); 
			contentStreamContainer[PdfNames.Matrix] = new PdfCosArray(annotationMatrix);

			contentStreamContainer.InternalStream = new PdfBlockStream();
			ControlSerializer.AddToolbar(contentStreamContainer.InternalStream, extGState);

			double borderWidth = BorderWidth;
			// The index picks the painting operator: a border adds 2 and a fill adds 1. So border
			// only gives "S", fill only gives "f", both give "B", and neither gives the empty
			// no-op.
			var operators = new[] {"", "f", "S", "B"}; // no op, fill op, stroke op, fill and stroke op

			int operatorIndex = 0;

			if (BorderColor != null && borderWidth > 0)
			{
				// The border color goes through doubleBuffer with the flag true, and the interior
				// color below with false. It is written only when the width is positive.
				int colorLength = BorderColor.BuildDatabase(doubleBuffer, 0);
				ControlSerializer.DeleteDrive(contentStreamContainer.InternalStream, doubleBuffer, 0, colorLength, true);
				operatorIndex = 2; // stroke
			}

			if (InteriorColor != null)
			{
				int colorLength = InteriorColor.BuildDatabase(doubleBuffer, 0);
				ControlSerializer.DeleteDrive(contentStreamContainer.InternalStream, doubleBuffer, 0, colorLength, false);
				operatorIndex = operatorIndex + 1;
			}

			if (borderWidth > 0)
			{
				ControlSerializer.DetachAspect(contentStreamContainer.InternalStream, borderWidth);
				ControlSerializer.AddToolbar(contentStreamContainer.InternalStream, "w\n");
			}

			// The rectangle is inset by half the border width so the stroke stays inside the BBox.
			// For example, 100x50 with width 2 gives "1 1 98 48 re".
			ControlSerializer.DetachAspect(contentStreamContainer.InternalStream, borderWidth / 2, borderWidth / 2, width - borderWidth, height - borderWidth);
			ControlSerializer.AddToolbar(contentStreamContainer.InternalStream, "re\n");

			ControlSerializer.AddToolbar(contentStreamContainer.InternalStream, operators[operatorIndex] + "\n");

			contentStreamContainer.InternalStream = SymbolInvoker.CopyMenuItem(contentStreamContainer.InternalStream);
			contentStreamContainer[PdfNames.Filter] = PdfNames.FlateDecode; // compress to save space.

			// Normal appearance dictionary
			var tempAppearance = new PdfCosDictionary();
			tempAppearance[PdfNames.N] = contentStreamContainer;
			OpenBookmark[PdfNames.AP] = tempAppearance;

			// The cached appearance points at the new stream, so NormalAppearance returns what was
			// just generated.
			appearance = new PdfAnnotationAppearance(contentStreamContainer);
		}
	}
}
