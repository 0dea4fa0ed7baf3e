/*
 * Rewrites a page's content so its colours and images are expressed in DeviceRGB.
 * TransformOperator keeps two stacks, one for stroking and one for filling, that record the colour
 * space the incoming operands are in. The q operator copies the top of each stack, Q pops it, and
 * the colour space and colour operators work on the top entry. Colour operands are converted
 * through that space into workBuffer and reissued as RGB operators, and named colour spaces are
 * resolved once per content container and cached. Inline images and image XObjects in other spaces
 * go to ConvertImageToRgb, which renames a calibrated space, rewrites an indexed palette, or
 * decodes the image and rebuilds it with BuildRgbImage.
 */
using System;
using System.Collections.Generic;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Operators;
using Mivoza.Pdf.Imaging;

// ReSharper disable CheckNamespace
namespace Mivoza.Pdf.Transforms
// ReSharper restore CheckNamespace
{
	public class PdfConvertToRgbTransform : PdfPageTransform
	{
		/// <summary>
		/// Stroking colour space in force at each q nesting level. It starts with DeviceGray, the
		/// PDF initial colour space, and is never popped below one entry.
		/// </summary>
		private List<PdfColorSpace> strokeColorSpaces;
		/// <summary>
		/// Filling counterpart of the stroking stack, kept in step with it by q and Q.
		/// </summary>
		private List<PdfColorSpace> fillColorSpaces;
		/// <summary>
		/// Resolved colour spaces for each content container, keyed by the name used in its CS/cs
		/// operators. The same name can refer to different spaces in different resource
		/// dictionaries.
		/// </summary>
		private Dictionary<PdfContentStreamContainer, Dictionary<PdfCosName, PdfColorSpace>> colorSpaceCache;
		/// <summary>
		/// Set only by the constructor and cleared after the first operator, so an instance emits
		/// the RGB preamble once in its lifetime.
		/// </summary>
		private bool isFirstOperator;

		public PdfConvertToRgbTransform()
		{
			strokeColorSpaces = new List<PdfColorSpace>();
			strokeColorSpaces.Add(new PdfGrayColorSpace());

			fillColorSpaces = new List<PdfColorSpace>();
			fillColorSpaces.Add(new PdfGrayColorSpace());

			colorSpaceCache = new Dictionary<PdfContentStreamContainer, Dictionary<PdfCosName, PdfColorSpace>>();

			isFirstOperator = true;
		}

		protected override void TransformOperator(PdfContentStreamOperator input, List<PdfContentStreamOperator> output)
		{
			// Before the first operator, both spaces are set to DeviceRGB with components 0 0 0,
			// because a new double[3] is all zeros. This is black, as the initial DeviceGray
			// colour is, and it makes the three-component SC operators emitted later valid even
			// when the content never issues cs or CS.
			if (isFirstOperator)
			{
				var strokeColorSpaceOperator = new PdfSetStrokeColorSpaceOperator(PdfNames.DeviceRGB);
				output.Add(strokeColorSpaceOperator);
				var strokeColorOperator = new PdfSetStrokeColorOperator(new double[3]);
				output.Add(strokeColorOperator);
				var fillColorSpaceOperator = new PdfSetFillColorSpaceOperator(PdfNames.DeviceRGB);
				output.Add(fillColorSpaceOperator);
				var fillColorOperator = new PdfSetFillColorOperator(new double[3]);
				output.Add(fillColorOperator);

				isFirstOperator = false;
			}

			if (input.Type == PdfContentStreamOperatorType.SaveGraphicsState)
			{
				// q pushes a copy of the current entry, so a space set inside the saved state is
				// undone by the matching Q.
				strokeColorSpaces.Add(strokeColorSpaces[strokeColorSpaces.Count - 1]);
				fillColorSpaces.Add(fillColorSpaces[fillColorSpaces.Count - 1]);
			}
			else if (input.Type == PdfContentStreamOperatorType.RestoreGraphicsState)
			{
				// Q never removes the last entry. An unbalanced Q therefore leaves the outer space
				// in place instead of emptying the stacks that the colour operators index with
				// Count - 1.
				if (strokeColorSpaces.Count > 1)
				{
					strokeColorSpaces.RemoveAt(strokeColorSpaces.Count - 1);
				}
				if (fillColorSpaces.Count > 1)
				{
					fillColorSpaces.RemoveAt(fillColorSpaces.Count - 1);
				}
			}
			else if (input.Type == PdfContentStreamOperatorType.SetStrokeColorSpace ||
					 input.Type == PdfContentStreamOperatorType.SetFillColorSpace)
			{
				PdfColorSpace colorSpace = null;
				PdfCosName colorSpaceName = null;

				// The operator is either CS or cs, and whichever cast succeeds supplies the name.
				var strokeOp = input as PdfSetStrokeColorSpaceOperator;
				if (strokeOp != null)
				{
					colorSpaceName = strokeOp.ColorSpaceID;
				}
				else
				{
					var fillOp = input as PdfSetFillColorSpaceOperator;
					colorSpaceName = fillOp.ColorSpaceID;
				}

				if (!colorSpaceCache.ContainsKey(Context))
				{
					colorSpaceCache[Context] = new Dictionary<PdfCosName, PdfColorSpace>();
				}
				var dictionary = colorSpaceCache[Context];
				// A name already resolved in this container reuses the same object, including an
				// indexed space that is already initialised.
				if (dictionary.ContainsKey(colorSpaceName))
				{
					colorSpace = dictionary[colorSpaceName];
				}
				else if (colorSpaceName.Value == "/DeviceRGB" ||
						 colorSpaceName.Value == "/DeviceCMYK" ||
						 colorSpaceName.Value == "/DeviceGray")
				{
					// Device names need no resource lookup. The name's Value holds the leading
					// slash, as in "/DeviceCMYK".
					colorSpace = PdfColorSpace.CreateFromCosColorSpace(colorSpaceName);
				}
				else
				{
					// Other names are looked up under /Resources /ColorSpace of the current
					// container. If any level is missing, colorSpace stays null, the operator is
					// emitted unchanged, the stacks are untouched, and nothing is cached, so the
					// name is looked up again next time.
					var resources = Context.ContentStreamContainer[PdfNames.Resources] as PdfCosDictionary;
					if (resources != null)
					{
						var colorSpaceDictionary = resources[PdfNames.ColorSpace] as PdfCosDictionary;
						if (colorSpaceDictionary != null)
						{
							PdfCosObject colorSpaceObject = colorSpaceDictionary[colorSpaceName];
							if (colorSpaceObject != null)
							{
								colorSpace = PdfColorSpace.CreateFromCosColorSpace(colorSpaceObject);
							}
						}
					}
				}

				if (colorSpace != null)
				{
					if (colorSpace.Type == PdfColorSpaceType.Indexed)
					{
						colorSpace.Init();
					}

					if (input.Type == PdfContentStreamOperatorType.SetStrokeColorSpace)
					{
						// The stack keeps the original space because the operands of later SC/SCN
						// operators are still expressed in it. Only the emitted operator changes
						// to DeviceRGB.
						strokeColorSpaces[strokeColorSpaces.Count - 1] = colorSpace;
						// A Pattern space keeps its own CS/cs operator so that pattern names in
						// later SCN/scn operators stay valid. The SCN and scn branches skip
						// Pattern for the same reason.
						if (colorSpace.Type != PdfColorSpaceType.Pattern)
						{
							input = new PdfSetStrokeColorSpaceOperator(PdfNames.DeviceRGB);
						}
					}
					else
					{
						fillColorSpaces[fillColorSpaces.Count - 1] = colorSpace;
						if (colorSpace.Type != PdfColorSpaceType.Pattern)
						{
							input = new PdfSetFillColorSpaceOperator(PdfNames.DeviceRGB);
						}
					}
					dictionary[colorSpaceName] = colorSpace;
				}
			}
			else if (input.Type == PdfContentStreamOperatorType.SetStrokeColor)
			{
				// Operands already in RGB pass through. Otherwise, ConvertToRgb leaving 255, 128,
				// 0 in workBuffer gives operands 1.0, about 0.502 and 0.0 after dividing by 255.
				if (strokeColorSpaces[strokeColorSpaces.Count - 1].Type != PdfColorSpaceType.Rgb)
				{
					var colorsops = input as PdfSetStrokeColorOperator;

					strokeColorSpaces[strokeColorSpaces.Count - 1].ConvertToRgb(colorsops.ColorComponents, 0, workBuffer, 0);

					var tmp = new double[3];
					for (int i = 0; i < 3; i++)
					{
						tmp[i] = workBuffer[i] / 255.0;
					}

					input = new PdfSetStrokeColorOperator(tmp);
				}
			}
			else if (input.Type == PdfContentStreamOperatorType.SetFillColor)
			{
				if (fillColorSpaces[fillColorSpaces.Count - 1].Type != PdfColorSpaceType.Rgb)
				{
					var colorsops = input as PdfSetFillColorOperator;

					fillColorSpaces[fillColorSpaces.Count - 1].ConvertToRgb(colorsops.ColorComponents, 0, workBuffer, 0);

					var tmp = new double[3];
					for (int i = 0; i < 3; i++)
					{
						tmp[i] = workBuffer[i] / 255.0;
					}

					input = new PdfSetFillColorOperator(tmp);
				}
			}
			else if (input.Type == PdfContentStreamOperatorType.SetStrokeColorN)
			{
				// SCN may carry operands of any non-pattern space. Its converted result has
				// exactly three components, so a plain SC operator is emitted in its place.
				if (strokeColorSpaces[strokeColorSpaces.Count - 1].Type != PdfColorSpaceType.Rgb &&
					strokeColorSpaces[strokeColorSpaces.Count - 1].Type != PdfColorSpaceType.Pattern)
				{
					var colorsops = input as PdfSetStrokeColorNOperator;

					strokeColorSpaces[strokeColorSpaces.Count - 1].ConvertToRgb(colorsops.ColorComponents, 0, workBuffer, 0);

					var tmp = new double[3];
					for (int i = 0; i < 3; i++)
					{
						tmp[i] = workBuffer[i] / 255.0;
					}

					input = new PdfSetStrokeColorOperator(tmp);
				}
			}
			else if (input.Type == PdfContentStreamOperatorType.SetFillColorN)
			{
				// Mirrors the SCN branch for scn, with the two type checks in the other order.
				if (fillColorSpaces[fillColorSpaces.Count - 1].Type != PdfColorSpaceType.Pattern &&
					fillColorSpaces[fillColorSpaces.Count - 1].Type != PdfColorSpaceType.Rgb)
				{
					var colorsops = input as PdfSetFillColorNOperator;

					fillColorSpaces[fillColorSpaces.Count - 1].ConvertToRgb(colorsops.ColorComponents, 0, workBuffer, 0);

					var tmp = new double[3];
					for (int i = 0; i < 3; i++)
					{
						tmp[i] = workBuffer[i] / 255.0;
					}

					input = new PdfSetFillColorOperator(tmp);
				}
			}
			else if (input.Type == PdfContentStreamOperatorType.SetGrayStroke)
			{
				var gray = input as PdfSetGrayStrokeOperator;
				// Gray maps to RGB exactly by repeating the level, so 0.5 gray becomes 0.5 0.5
				// 0.5. G also sets the stroke space to DeviceGray for later SC operands.
				strokeColorSpaces[strokeColorSpaces.Count - 1] = new PdfGrayColorSpace();
				input = new PdfSetRgbStrokeOperator(gray.G, gray.G, gray.G);
			}
			else if (input.Type == PdfContentStreamOperatorType.SetGrayFill)
			{
				var gray = input as PdfSetGrayFillOperator;
				// Mirrors the G branch: the fill space becomes DeviceGray and the level is
				// repeated as r, g and b.
				fillColorSpaces[fillColorSpaces.Count - 1] = new PdfGrayColorSpace();
				input = new PdfSetRgbFillOperator(gray.G, gray.G, gray.G);
			}
			else if (input.Type == PdfContentStreamOperatorType.SetCmykStroke)
			{
				var cmyk = input as PdfSetCmykStrokeOperator;

				// Components are placed in C, M, Y, K order, which ConvertToRgb reads from offset
				// 0.
				var colorComponents = new double[] { cmyk.C, cmyk.M, cmyk.Y, cmyk.K };

				var colorSpace = new PdfCmykColorSpace();
				colorSpace.ConvertToRgb(colorComponents, 0, workBuffer, 0);
				// The stack records CMYK so that later SC operands are read as four components.
				// The operator itself becomes RG with the converted values.
				strokeColorSpaces[strokeColorSpaces.Count - 1] = colorSpace;

				var rgb = new double[3];
				for (int i = 0; i < 3; i++)
				{
					rgb[i] = workBuffer[i] / 255.0;
				}

				input = new PdfSetRgbStrokeOperator(rgb[0], rgb[1], rgb[2]);
			}
			else if (input.Type == PdfContentStreamOperatorType.SetCmykFill)
			{
				var cmyk = input as PdfSetCmykFillOperator;

				var colorComponents = new double[] { cmyk.C, cmyk.M, cmyk.Y, cmyk.K };

				var colorSpace = new PdfCmykColorSpace();
				colorSpace.ConvertToRgb(colorComponents, 0, workBuffer, 0);
				fillColorSpaces[fillColorSpaces.Count - 1] = colorSpace;

				var rgb = new double[3];
				for (int i = 0; i < 3; i++)
				{
					rgb[i] = workBuffer[i] / 255.0;
				}

				input = new PdfSetRgbFillOperator(rgb[0], rgb[1], rgb[2]);
			}
			else if (input.Type == PdfContentStreamOperatorType.SetRgbStroke)
			{
				// RG is emitted unchanged, and recording RGB on the stack lets the following SC
				// operators pass through unconverted.
				strokeColorSpaces[strokeColorSpaces.Count - 1] = new PdfRgbColorSpace();
			}
			else if (input.Type == PdfContentStreamOperatorType.SetRgbFill)
			{
				fillColorSpaces[fillColorSpaces.Count - 1] = new PdfRgbColorSpace();
			}
			else if (input.Type == PdfContentStreamOperatorType.BeginImageData)
			{
				var imageOperator = input as PdfBeginImageDataOperator;
				PdfColorSpace colorSpace =
					PdfColorSpace.CreateFromCosColorSpace(imageOperator.ImageDictionary[PdfNames.ColorSpace]);
				// Gray and RGB inline images are left as they are; other spaces are rebuilt from a copy
				// so that the operator's bytes are not consumed by decoding.
				if (colorSpace != null && colorSpace.Type != PdfColorSpaceType.Gray && colorSpace.Type != PdfColorSpaceType.Rgb && imageOperator.ImageData != null)
				{
					// replicate image as image will be decoded and conversion won't be redoced for every repeatation
					var imageStreamCopy = new PdfCosStream(imageOperator.ImageDictionary.ReduceNode);
					// The copy's data is a new PdfBlockStream filled with the inline image bytes.
					// ConvertImageToRgb then works on this copy, not on the operator's own array.
					imageStreamCopy.InternalStream = new PdfBlockStream();
					imageStreamCopy.InternalStream.Write(imageOperator.ImageData, 0, imageOperator.ImageData.Length);
					// end replicate image as image will be decoded and conversion won't be reduced for every repeatation

					PdfCosStream imageStream = ConvertImageToRgb(imageStreamCopy, colorSpace, false);
					// The converted data, its new color space, bit depth and Decode replace the inline
					// image's data, /ColorSpace, /BitsPerComponent and /Decode in place on the same
					// operator; rebuilt data has the Decode applied already and carries none.
					imageOperator.ImageData = (imageStream.DecodedStream as PdfBlockStream).BuildDatabase();
					// The new bytes come from DecodedStream, so no filter is left to apply to
					// them.
					imageOperator.ImageDictionary[PdfNames.Filter] = null;
					imageOperator.ImageDictionary[PdfNames.BitsPerComponent] = imageStream[PdfNames.BitsPerComponent];

					imageOperator.ImageDictionary[PdfNames.ColorSpace] = imageStream[PdfNames.ColorSpace];
					imageOperator.ImageDictionary[PdfNames.Decode] = imageStream[PdfNames.Decode];
				}
			}
			else if (input.Type == PdfContentStreamOperatorType.DisplayXObject)
			{
				// Only image XObject display operators are handled. Any other Do operator reaches
				// the final Add unchanged.
				var displayOperation = input as PdfDisplayImageXObjectOperator;
				if (displayOperation != null)
				{
					var resources = Context.ContentStreamContainer[PdfNames.Resources] as PdfCosDictionary;
					if (resources != null)
					{
						var xObjects = resources[PdfNames.XObject] as PdfCosDictionary;
						if (xObjects != null)
						{
							// A missing entry, or one that is not a stream, is left alone.
							var imageObject = xObjects[displayOperation.ImageID] as PdfCosStream;
							if (imageObject != null)
							{
								PdfColorSpace colorSpace = PdfColorSpace.CreateFromCosColorSpace(imageObject[PdfNames.ColorSpace]);
								if (colorSpace != null && colorSpace.Type != PdfColorSpaceType.Gray && colorSpace.Type != PdfColorSpaceType.Rgb)
								{
									PdfCosStream imageStream = ConvertImageToRgb(imageObject, colorSpace, false);
									// The result is stored under the same name in the shared
									// XObject dictionary, so every Do of that name in this
									// container draws it. Once an image reads as DeviceRGB or
									// DeviceGray, a later Do of it is not converted again.
									xObjects[displayOperation.ImageID] = imageStream;
								}
							}
						}
					}
				}
			}

			// Every operator is emitted exactly once, whether it was replaced or not.
			output.Add(input);
		}

		protected override void CleanUp()
		{
			var resources = Context.ContentStreamContainer[PdfNames.Resources] as PdfCosDictionary;
		}

		/// <summary>
		/// The CalGray, CalRgb and indexed branches change only the colour space description and
		/// return the same stream with its samples untouched. Any other space is decoded and
		/// rebuilt into a new stream. Both callers pass compress as false.
		/// </summary>
		private PdfCosStream ConvertImageToRgb(PdfCosStream imageStream, PdfColorSpace colorSpace, bool compress)
		{
			// Calibrated spaces are renamed to their device equivalents without recomputing any
			// sample.
			if (colorSpace.Type == PdfColorSpaceType.CalGray)
			{
				imageStream[PdfNames.ColorSpace] = PdfNames.DeviceGray;
			}
			else if (colorSpace.Type == PdfColorSpaceType.CalRgb)
			{
				imageStream[PdfNames.ColorSpace] = PdfNames.DeviceRGB;
			}
			else if (colorSpace.Type == PdfColorSpaceType.Indexed)
			{
				var indexedColorSpace = colorSpace as PdfIndexedColorSpace;
				// An indexed space whose base is already gray or RGB is left alone. Otherwise its
				// palette is replaced by the RGB table and its base by DeviceRGB, so the image's
				// index samples stay valid while each entry becomes RGB.
				if (indexedColorSpace.BaseColorSpace.Type != PdfColorSpaceType.Gray &&
					indexedColorSpace.BaseColorSpace.Type != PdfColorSpaceType.Rgb)
				{
					indexedColorSpace.Init();
					var tmp = indexedColorSpace.RgbColorTable;
					indexedColorSpace.BaseColorSpace = new PdfRgbColorSpace();
					indexedColorSpace.ColorTable = tmp;
				}
			}
			else
			{
				PdfVisualImage image = PdfImageDecoder.Decode(imageStream, true);
				imageStream = BuildRgbImage(image, compress);
			}

			return imageStream;
		}

		/// <summary>
		/// Builds an 8-bit DeviceRGB image XObject from sources of 1, 2, 4, 8 or 16 bits per
		/// component; any other depth yields an empty stream with the original size.
		/// </summary>
		private PdfCosStream BuildRgbImage(PdfVisualImage image, bool compress)
		{
			// Collects three bytes per pixel, so a Width by Height image yields Width * Height * 3
			// bytes.
			var result = new PdfBlockStream();

			int componentCount = image.ColorSpace.ColorComponentCount;

			double[] colorComponents;

			int bitsPerComponent = image.BitsPerComponent;
			if (bitsPerComponent == 1 || bitsPerComponent == 2 || bitsPerComponent == 4 || bitsPerComponent == 8 || bitsPerComponent == 16)
			{
				// This is the largest sample value at this depth. At 4 bits it is 15, so a sample
				// of 12 becomes 0.8 before conversion.
				double maxValue = (1 << bitsPerComponent) - 1;
				colorComponents = new double[componentCount];
				// One source row is read at a time, because rows of fewer than 8 bits per component
				// are padded to a whole byte.
				byte[] row = new byte[checked((image.Width * componentCount * bitsPerComponent + 7) / 8)];
				// Each row is (Width * components * bits + 7) / 8 bytes. For example, 10 pixels of
				// 3 components at 4 bits give (120 + 7) / 8 = 15 bytes. The checked block makes an
				// overflowing size throw OverflowException.
				for (int y = 0; y < image.Height; y++)
				{
					image.ImageStream.Read(row, 0, row.Length);
					for (int x = 0; x < image.Width; x++)
					{
						for (int i = 0; i < componentCount; i++)
						{
							// The index counts samples within the row, not bytes, and ReadSample
							// is given the bit depth to locate each one.
							colorComponents[i] = PdfConvertToGrayTransform.ReadSample(row, x * componentCount + i, bitsPerComponent) / maxValue;
						}
						// The three values ConvertToRgb leaves in workBuffer are written as one
						// 8-bit RGB pixel.
						image.ColorSpace.ConvertToRgb(colorComponents, 0, workBuffer, 0);
						result.Write(workBuffer, 0, 3);
					}
				}
			}

			// The stream is rewound so that whoever reads it starts at the first pixel.
			result.Position = 0;

			var imageStream = new PdfCosStream();
			imageStream[PdfNames.Type] = PdfNames.XObject;
			imageStream[PdfNames.Subtype] = PdfNames.Image;
			imageStream[PdfNames.Width] = new PdfCosNumber(image.Width);
			imageStream[PdfNames.Height] = new PdfCosNumber(image.Height);
			imageStream[PdfNames.ColorSpace] = PdfNames.DeviceRGB;
			// The output is always 8 bits per component, whatever the source depth.
			imageStream[PdfNames.BitsPerComponent] = new PdfCosNumber(8);
			// A soft mask or stencil mask still fits the new samples; a colour key Mask, in the
			// source's components, becomes a stencil mask, and the Decode is applied already.
			imageStream[PdfNames.SMask] = image.BatchBuildView[PdfNames.SMask];
			imageStream[PdfNames.Mask] = image.BatchBuildView[PdfNames.Mask] as PdfCosStream ?? PdfConvertToGrayTransform.CreateColorKeyMask(image);
			if (compress)
			{
				// With compress set, the dictionary declares FlateDecode and the stream data is
				// whatever SymbolInvoker.CopyMenuItem returns for the built samples.
				imageStream[PdfNames.Filter] = PdfNames.FlateDecode;
				imageStream.InternalStream = Mivoza.Pdf.Pcl.SymbolInvoker.CopyMenuItem(result);
			}
			else
			{
				imageStream.InternalStream = result;
			}

			return imageStream;
		}
	}
}
