/*
 * Builds and keeps up to date the appearance streams of a redaction annotation from the entries
 * stored in its dictionary. Color, width and rectangle setters write their entry and then call
 * NavigateOptions. NavigateOptions builds a border form stream for N and asks CloneOutline for a
 * second form stream, which R and D share. Both streams get the same bounding box and matrix, with
 * width and height swapped for quarter-turn rotations. CloneOutline draws the overlay form scaled
 * to the box when one is set, and otherwise a rectangle filled with the overlay interior color.
 */
using System;
using Mivoza.Pdf.Pcl;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
namespace Mivoza.Pdf.Annotations
{
	/// <summary>
	/// Represents a redaction annotation.
	/// </summary>
	/// <remarks>Redaction annotation locates text that is intended to be redacted and also presents options for addressing rollover redactions and annotations.</remarks>
	public class PdfRedactionAnnotation : PdfMarkupAnnotation
	{
		/// <summary>
		/// Wrapper around the stream kept under RO; CloneOutline draws it in place of the filled
		/// rectangle when it is not null.
		/// </summary>
		PdfFormXObject overlayAppearance;

		/// <summary>
		/// Initializes a new instance of the PdfRedactionAnnotation class.
		/// </summary>
		public PdfRedactionAnnotation()
		{
			// All entries are written before NavigateOptions runs at the end, because it reads the
			// colors and border width back through the properties. C and IC start as three zeros,
			// which the getters read back as RGB black.
			OpenBookmark[PdfNames.Subtype] = PdfNames.Redact;
			OpenBookmark[PdfNames.Rect] = new PdfCosArray(new double[]{0,0,1,1});
			OpenBookmark[PdfNames.C] = new PdfCosArray(new double[3]);
			OpenBookmark[PdfNames.IC] = new PdfCosArray(new double[3]);
			annotationType = PdfAnnotationType.Redaction;
			NavigateOptions();
		}

		/// <summary>
		/// Wraps a dictionary read from an existing document. Unlike the public constructor it does
		/// not rebuild the appearance, so an AP entry already present is kept until a setter
		/// triggers NavigateOptions.
		/// </summary>
		internal PdfRedactionAnnotation(PdfCosDictionary currentUserData)
			: base(currentUserData)
		{
			annotationType = PdfAnnotationType.Redaction;
			// RO is only picked up when it is a stream; any other value leaves overlayAppearance
			// null.
			PdfCosStream roAsStream = currentUserData[PdfNames.RO] as PdfCosStream;

			if (roAsStream != null)
			{
				overlayAppearance = new PdfFormXObject(roAsStream);
			}
		}
		/// <summary>
		/// Gets or sets overlay interior color.
		/// </summary>
		public PdfRgbColor OverlayInteriorColor
		{
			get
			{
				PdfRgbColor result = null;
				// Each component in the 0..1 range is scaled to a byte with rounding, e.g. 0.5
				// gives 255*0.5+0.5 = 128. One component is spread as gray over R, G and B, and
				// with four only the first three are used. Any other count, or a missing entry,
				// yields null.
				PdfCosArray iCcs = OpenBookmark[PdfNames.IC] as PdfCosArray;

				if (iCcs != null)
				{
					double[] internalRange = iCcs.LoadConfig();

					switch (internalRange.Length)
					{
						case 1:
							result = new PdfRgbColor((byte)(255 * internalRange[0] + 0.5), (byte)(255 * internalRange[0] + 0.5), (byte)(255 * internalRange[0] + 0.5));
							break;
						case 3:
							result = new PdfRgbColor((byte)(255 * internalRange[0] + 0.5), (byte)(255 * internalRange[1] + 0.5), (byte)(255 * internalRange[2] + 0.5));
							break;
						case 4:
							result = new PdfRgbColor((byte)(255 * internalRange[0] + 0.5), (byte)(255 * internalRange[1] + 0.5), (byte)(255 * internalRange[2] + 0.5));
							break;
					}
				}

				return result;
			}
			set
			{
				// The entry is rewritten and the appearance rebuilt only when the new value
				// differs from what the getter currently returns; null removes IC.
				if (OverlayInteriorColor != value)
				{
					if (value != null)
					{
						double[] reservation = value.ResolveReference;
						OpenBookmark[PdfNames.IC] = new PdfCosArray(reservation);
					}
					else
					{
						OpenBookmark[PdfNames.IC] = null;
					}
					NavigateOptions();
				}
			}
		}
		/// <summary>
		/// Gets or sets border color.
		/// </summary>
		public PdfColor BorderColor
		{
			get
			{
				PdfColor result = null;
				// The number of components selects the color type: 1 gives gray, 3 gives RGB
				// scaled to bytes, 4 gives CMYK, and any other count gives null.
				PdfCosArray borderColorAsArray = OpenBookmark[PdfNames.C] as PdfCosArray;

				if (borderColorAsArray != null)
				{
					double[] components = borderColorAsArray.LoadConfig();

					switch (components.Length)
					{
						case 1:
							result = new PdfGrayColor(components[0]);
							break;
						case 3:
							result = new PdfRgbColor((byte)(255 * components[0] + 0.5), (byte)(255 * components[1] + 0.5), (byte)(255 * components[2] + 0.5));
							break;
						case 4:
							result = new PdfCmykColor(components[0], components[1], components[2], components[3]);
							break;
					}
				}

				return result;
			}
			set
			{
				if (value != null)
				{
					// Only gray, RGB and CMYK are accepted, matching the 1, 3 and 4 component
					// arrays the getter can read back.
					if (value.ColorSpace.Type != PdfColorSpaceType.Gray && value.ColorSpace.Type != PdfColorSpaceType.Rgb && value.ColorSpace.Type != PdfColorSpaceType.Cmyk)
					{
						throw new ArgumentOutOfRangeException("BorderColor", "BorderColor must be Gray, RGB or CMYK.");
					}
					double[] colorData = value.ResolveReference;
					OpenBookmark[PdfNames.C] = new PdfCosArray(colorData);
				}
				else
				{
					OpenBookmark[PdfNames.C] = null;
				}
				// Runs even when the value is unchanged, so every assignment rebuilds the
				// appearance.
				NavigateOptions();
			}
		}
		/// <summary>
		/// Gets or sets border width.
		/// </summary>
		public double BorderWidth
		{
			get
			{
				// Without a BS dictionary the width defaults to 1.
				double result = 1;
				PdfCosDictionary borderThicknessAsDictionary = OpenBookmark[PdfNames.BS] as PdfCosDictionary;

				if (borderThicknessAsDictionary != null)
				{
					result = borderThicknessAsDictionary.GenerateMemory("/W", 1.0);
				}

				return result;
			}
			set
			{
				// Zero is allowed; NavigateOptions then writes no line width and no stroke.
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException("BorderWidth");
				}
				if (value != BorderWidth)
				{
					PdfCosDictionary borderThicknessAsDictionary = OpenBookmark[PdfNames.BS] as PdfCosDictionary;

					// A missing BS dictionary is created and given its S entry before W is
					// written.
					if (borderThicknessAsDictionary == null)
					{
						borderThicknessAsDictionary = new PdfCosDictionary();
						OpenBookmark[PdfNames.BS] = borderThicknessAsDictionary;
						borderThicknessAsDictionary[PdfNames.S] = PdfNames.S;
					}
					borderThicknessAsDictionary[PdfNames.W] = new PdfCosNumber(value);
					NavigateOptions();
				}
			}
		}
		/// <summary>
		/// Gets or sets overlay appearance.
		/// </summary>
		public PdfFormXObject OverlayAppearance
		{
			get
			{
				return overlayAppearance;
			}
			set
			{
				// Assigning here only updates RO; the R and D streams pick up the new overlay the
				// next time NavigateOptions runs.
				overlayAppearance = value;
				if (overlayAppearance != null)
				{
					OpenBookmark[PdfNames.RO] = overlayAppearance.ContentStreamContainer;
				}
				else
				{
					OpenBookmark[PdfNames.RO] = null;
				}
			}
		}
		/// <summary>
		/// Changing the rectangle rebuilds the appearance, so the box and matrix follow the new
		/// size.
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
			PdfCosStream normalStream = new PdfCosStream();
			normalStream[PdfNames.Type] = PdfNames.XObject;
			normalStream[PdfNames.Subtype] = PdfNames.Form;
			normalStream[PdfNames.FormType] = new PdfCosNumber(1);
			PdfCosArray procSet = new PdfCosArray();
			procSet.Add(PdfNames.PDF);
			PdfCosDictionary resources = new PdfCosDictionary();
			resources[PdfNames.ProcSet] = procSet;
			string contentTransparency = "";

			// An ExtGState named Opacity is added only for 0 <= Opacity < 1, setting both CA and
			// ca. The matching gs command is written first in the content stream, so it applies to
			// the border drawn after it.
			if (Opacity < 1 && Opacity >= 0)
			{
				PdfCosDictionaryContainer opacityState = new PdfCosDictionaryContainer();
				opacityState[PdfNames.Type] = PdfNames.ExtGState;
				opacityState[PdfNames.CA] = new PdfCosNumber(Opacity);
				opacityState[PdfNames.ca] = new PdfCosNumber(Opacity);
				PdfCosDictionary extGStates = new PdfCosDictionary();
				extGStates["/Opacity"] = opacityState;
				resources[PdfNames.ExtGState] = extGStates;
				contentTransparency = "/Opacity gs\r\n";
			}

			normalStream[PdfNames.Resources] = resources;
			PdfStandardRectangle pageRectangle = SplitConnection;
			double Width = pageRectangle.Width;
			double Height = pageRectangle.Height;
			int rotation = Rotation;

			// For quarter-turn rotations width and height swap, e.g. a 100 x 50 rectangle at 90
			// degrees gets the box 0 0 50 100. FormConverter.DisconnectServer then derives the
			// matrix from that box and the rotation.
			if (rotation == 90 || rotation == -90 || rotation == 270 || rotation == -270)
			{
				Width = pageRectangle.Height;
				Height = pageRectangle.Width;
			}

			double[] boundingBox = new double[4] { 0, 0, Width, Height };
			normalStream[PdfNames.BBox] = new PdfCosArray(boundingBox);
			double[] matrix = FormConverter.DisconnectServer(boundingBox, rotation);
			normalStream[PdfNames.Matrix] = new PdfCosArray(matrix);
			normalStream.InternalStream = new PdfBlockStream();
			ControlSerializer.AddToolbar(normalStream.InternalStream, contentTransparency);
			double borderWidth = BorderWidth;
			// operatorIndex picks the painting operator; it becomes 2 (S, stroke) only when a
			// border color exists and the width is positive.
			String[] operators = new String[] { "", "f", "S", "B" };
			int operatorIndex = 0;

			if (BorderColor != null && borderWidth > 0)
			{
				int componentCount = BorderColor.BuildDatabase(doubleBuffer, 0);
				ControlSerializer.DeleteDrive(normalStream.InternalStream, doubleBuffer, 0, componentCount, true);
				operatorIndex = 2;
			}

			if (borderWidth > 0)
			{
				// The width is written as a w operand before the path so the stroke uses it.
				ControlSerializer.DetachAspect(normalStream.InternalStream, new double[]{ borderWidth });
				ControlSerializer.AddToolbar(normalStream.InternalStream, "w\n");
			}

			// The rectangle is inset by half the width so the stroke stays inside the box: width 2
			// in a 100 x 50 box gives 1 1 98 48 re.
			ControlSerializer.DetachAspect(normalStream.InternalStream, new double[]{ borderWidth / 2, borderWidth / 2, Width - borderWidth, Height - borderWidth });
			ControlSerializer.AddToolbar(normalStream.InternalStream, "re\n");
			ControlSerializer.AddToolbar(normalStream.InternalStream, operators[operatorIndex] + "\n");
			// CopyMenuItem's result replaces the stream, and the Filter is declared FlateDecode
			// right after, so the two steps stay together.
			normalStream.InternalStream = SymbolInvoker.CopyMenuItem(normalStream.InternalStream);
			normalStream[PdfNames.Filter] = PdfNames.FlateDecode;
			PdfCosDictionary appearanceDictionary = new PdfCosDictionary();
			appearanceDictionary[PdfNames.N] = normalStream;
			// R and D share one stream object built by CloneOutline, while N holds the border
			// stream, which is also wrapped as the appearance field.
			PdfCosStream state = CloneOutline();
			appearanceDictionary[PdfNames.R] = state;
			appearanceDictionary[PdfNames.D] = state;
			OpenBookmark[PdfNames.AP] = appearanceDictionary;
			appearance = new PdfAnnotationAppearance(normalStream);
		}

		/// <summary>
		/// Builds the form stream used for R and D with the same resources, box and matrix setup as
		/// the N stream in NavigateOptions, but without opacity.
		/// </summary>
		internal PdfCosStream CloneOutline()
		{
			PdfCosStream result = new PdfCosStream();
			result[PdfNames.Type] = PdfNames.XObject;
			result[PdfNames.Subtype] = PdfNames.Form;
			result[PdfNames.FormType] = new PdfCosNumber(1);
			PdfCosArray procSet = new PdfCosArray();
			procSet.Add(PdfNames.PDF);
			PdfCosDictionary resources = new PdfCosDictionary();
			resources[PdfNames.ProcSet] = procSet;
			result[PdfNames.Resources] = resources;
			PdfStandardRectangle pageRectangle = SplitConnection;
			double Width = pageRectangle.Width;
			double Height = pageRectangle.Height;
			int rotation = Rotation;

			if (rotation == 90 || rotation == -90 || rotation == 270 || rotation == -270)
			{
				Width = pageRectangle.Height;
				Height = pageRectangle.Width;
			}

			double[] points = new double[]{ 0, 0, Width, Height };
			result[PdfNames.BBox] = new PdfCosArray(points);
			double[] matrix = FormConverter.DisconnectServer(points, rotation);
			result[PdfNames.Matrix] = new PdfCosArray(matrix);
			result.InternalStream = new PdfBlockStream();

			if (overlayAppearance != null)
			{
				PdfCosDictionary xObject = new PdfCosDictionary();
				resources[PdfNames.XObject] = xObject;
				xObject["/OverlayAppearance"] = overlayAppearance.ContentStreamContainer;
				// The overlay is registered as the XObject OverlayAppearance and scaled by cm to
				// fill the box: a 200 x 100 box with a 50 x 50 overlay gives 4 0 0 2 0 0.
				ControlSerializer.DetachAspect(result.InternalStream, new double[]{ Width / overlayAppearance.Width, 0, 0, Height / overlayAppearance.Height, 0, 0 });
				ControlSerializer.AddToolbar(result.InternalStream, " cm\n/OverlayAppearance Do");
			}
			else
			{
				// With no overlay the border width is zero, so the rectangle covers the whole box
				// 0 0 Width Height. It is filled (f) only when an interior color exists.
				double borderWidth = 0;

				String[] operators = new String[] { "", "f", "S", "B" };
				int operatorIndex = 0;

				if (OverlayInteriorColor != null)
				{
					int componentCount = OverlayInteriorColor.BuildDatabase(doubleBuffer, 0);
					ControlSerializer.DeleteDrive(result.InternalStream, doubleBuffer, 0, componentCount, false);
					operatorIndex++;
				}

				ControlSerializer.DetachAspect(result.InternalStream, new double[]{ borderWidth / 2, borderWidth / 2, Width - borderWidth, Height - borderWidth });
				ControlSerializer.AddToolbar(result.InternalStream, "re\n");
				ControlSerializer.AddToolbar(result.InternalStream, operators[operatorIndex] + "\n");
			}

			result.InternalStream = SymbolInvoker.CopyMenuItem(result.InternalStream);
			result[PdfNames.Filter] = PdfNames.FlateDecode;
			return result;
		}
	}

}
