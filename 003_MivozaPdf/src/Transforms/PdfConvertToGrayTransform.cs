/*
 * Rewrites a page's content stream operators so that colours come out as gray. Colour-space and
 * colour operators are replaced with DeviceGray equivalents, and inline and XObject images are
 * either converted to 8-bit gray samples or given a gray palette. TransformOperator is called once
 * per operator and appends exactly one operator to the output list: the original or its
 * replacement. Two stacks track the current stroke and fill colour spaces across q/Q, so colour
 * operands are still read in the space they were written for after the space operator itself was
 * rewritten. Resolved named colour spaces are cached per content stream container, and a single
 * scratch component buffer is shared by operator and image conversion, so every conversion
 * overwrites it.
 */
using System;
using System.Collections.Generic;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Operators;
using Mivoza.Pdf.Imaging;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Transforms
{
	public class PdfConvertToGrayTransform : PdfPageTransform
	{
        /// <summary>
        /// The current stroke colour space is the last entry. q pushes a copy of it and Q pops, so
        /// each saved graphics state keeps its own space. The stack starts with one DeviceGray
        /// entry, the initial space, and never drops below one entry.
        /// </summary>
        private List<PdfColorSpace> _strokeColorSpaceStack;
        /// <summary>
        /// Fill-side counterpart of the stroke stack, kept in step by the same q/Q handling.
        /// </summary>
        private List<PdfColorSpace> _fillColorSpaceStack;
        /// <summary>
        /// Scratch output of ToggleSelection, read by the luminance formulas right after each call.
        /// Its eight slots are reused by operator conversion and image conversion alike.
        /// </summary>
        private double[] _colorComponents;
        /// <summary>
        /// Named colour spaces already resolved, kept per content stream container, because the
        /// same name can map to different spaces in different Resources dictionaries.
        /// </summary>
        private Dictionary<PdfContentStreamContainer, Dictionary<PdfCosName, PdfColorSpace>> _streamResolvedColorSpaces;

		public PdfConvertToGrayTransform()
		{
            _strokeColorSpaceStack = new List<PdfColorSpace>();
            _strokeColorSpaceStack.Add(new PdfGrayColorSpace());
            _fillColorSpaceStack = new List<PdfColorSpace>();
            _fillColorSpaceStack.Add(new PdfGrayColorSpace());
            _streamResolvedColorSpaces = new Dictionary<PdfContentStreamContainer, Dictionary<PdfCosName, PdfColorSpace>>();
            _colorComponents = new double[8];
		}

		protected override void TransformOperator(PdfContentStreamOperator input, List<PdfContentStreamOperator> output)
        {
            if (input.Type == PdfContentStreamOperatorType.SaveGraphicsState)
            {
                // q duplicates the top entry, so that any change made inside the saved state is
                // undone by the matching Q.
                _strokeColorSpaceStack.Add(_strokeColorSpaceStack[_strokeColorSpaceStack.Count - 1]);
                _fillColorSpaceStack.Add(_fillColorSpaceStack[_fillColorSpaceStack.Count - 1]);
            }
            else if (input.Type == PdfContentStreamOperatorType.RestoreGraphicsState)
            {
                // Q pops but keeps the bottom entry, so an unbalanced Q cannot empty a stack and
                // later top-of-stack reads stay valid.
                if (_strokeColorSpaceStack.Count > 1)
                {
                    _strokeColorSpaceStack.RemoveAt(_strokeColorSpaceStack.Count - 1);
                }
                if (_fillColorSpaceStack.Count > 1)
                {
                    _fillColorSpaceStack.RemoveAt(_fillColorSpaceStack.Count - 1);
                }
            }
            else if (input.Type == PdfContentStreamOperatorType.SetStrokeColorSpace || input.Type == PdfContentStreamOperatorType.SetFillColorSpace)
            {
                PdfColorSpace colorSpace = null;
                PdfCosName colorSpaceID = null;
                // The operator is one of the two types, so fill is assumed when the stroke cast
                // fails.
                PdfSetStrokeColorSpaceOperator strokeOperator = input as PdfSetStrokeColorSpaceOperator;
                if (strokeOperator != null)
                {
                    colorSpaceID = strokeOperator.ColorSpaceID;
                }
                else
                {
                    PdfSetFillColorSpaceOperator fillOperator = input as PdfSetFillColorSpaceOperator;
                    colorSpaceID = fillOperator.ColorSpaceID;
                }

                // Each container gets its own cache the first time one of its cs/CS operators is
                // seen.
                if (_streamResolvedColorSpaces.ContainsKey(Context) == false)
                {
                    _streamResolvedColorSpaces[Context] = new Dictionary<PdfCosName, PdfColorSpace>();
                }

                Dictionary<PdfCosName, PdfColorSpace> resolvedColorSpaces = _streamResolvedColorSpaces[Context];

                // A cached entry is reused. Device names are built directly, as they need no
                // resource lookup. Any other name is looked up in the container's Resources
                // ColorSpace dictionary.
                if (resolvedColorSpaces.ContainsKey(colorSpaceID) == true)
                {
                    colorSpace = resolvedColorSpaces[colorSpaceID];
                }
                else if (colorSpaceID.Value == "/DeviceRGB" || colorSpaceID.Value == "/DeviceCMYK" || colorSpaceID.Value == "/DeviceGray")
                {
                    colorSpace = PdfColorSpace.CreateFromCosColorSpace(colorSpaceID);
                }
                else
                {
                    PdfCosDictionary resources = Context.ContentStreamContainer[PdfNames.Resources] as PdfCosDictionary;
                    if (resources != null)
                    {
                        PdfCosDictionary colorSpaces = resources[PdfNames.ColorSpace] as PdfCosDictionary;
                        if (colorSpaces != null)
                        {
                            PdfCosObject colorSpaceReference = colorSpaces[colorSpaceID];
                            if (colorSpaceReference != null)
                            {
                                colorSpace = PdfColorSpace.CreateFromCosColorSpace(colorSpaceReference);
                            }
                        }
                    }
                }

                // An unresolved name leaves colorSpace null, so the operator is emitted unchanged
                // and neither stack moves.
                if (colorSpace != null)
                {
                    // Indexed spaces are initialised on every use, including when they are taken
                    // from the cache.
                    if (colorSpace.Type == PdfColorSpaceType.Indexed)
                    {
                        colorSpace.Init();
                    }

                    // The original space goes on the stack so that later SC/SCN operands are still
                    // read in it, while the emitted operator switches to DeviceGray. Pattern
                    // spaces keep their original operator, so pattern names given to SCN/scn keep
                    // their meaning.
                    if (input.Type == PdfContentStreamOperatorType.SetStrokeColorSpace)
                    {
                        _strokeColorSpaceStack[_strokeColorSpaceStack.Count - 1] = colorSpace;
                        if (colorSpace.Type != PdfColorSpaceType.Pattern)
                        {
                            input = new PdfSetStrokeColorSpaceOperator(PdfNames.DeviceGray);
                        }
                    }
                    else
                    {
                        _fillColorSpaceStack[_fillColorSpaceStack.Count - 1] = colorSpace;
                        if (colorSpace.Type != PdfColorSpaceType.Pattern)
                        {
                            input = new PdfSetFillColorSpaceOperator(PdfNames.DeviceGray);
                        }
                    }

                    // Cached under the original name, device names included.
                    resolvedColorSpaces[colorSpaceID] = colorSpace;
                }
            }
            else if (input.Type == PdfContentStreamOperatorType.SetStrokeColor)
            {
                PdfSetStrokeColorOperator setFillOperator = input as PdfSetStrokeColorOperator;
                // Operands are read in the space on top of the stroke stack, not in the DeviceGray
                // that was emitted in its place.
                PdfColorSpace colorSpace = _strokeColorSpaceStack[_strokeColorSpaceStack.Count - 1];
                colorSpace.ToggleSelection(setFillOperator.ColorComponents, 0, _colorComponents, 0);

                // The gray starts at zero, so if SplitMenu is none of the three handled types the
                // emitted gray stays 0. For example, Rgb components 1, 0.5 and 0 give 0.21 + 0.36
                // + 0 = 0.57.
                double[] colorComponents = new double[1];
                if (colorSpace.SplitMenu == PdfColorSpaceType.Rgb)
                {
                    colorComponents[0] = 0.21 * _colorComponents[0] + 0.72 * _colorComponents[1] + 0.07 * _colorComponents[2];
                }
                else if (colorSpace.SplitMenu == PdfColorSpaceType.Cmyk)
                {
                    double red = 0;
                    double green = 0;
                    double blue = 0;
                    PdfColorUtility.ConvertCmykToRgb(_colorComponents, 0, ref red, ref green, ref blue);

                    colorComponents[0] = 0.21 * red + 0.72 * green + 0.07 * blue;
                }
                else if (colorSpace.SplitMenu == PdfColorSpaceType.Gray)
                {
                    colorComponents[0] = _colorComponents[0];
                }

                // One gray component replaces the original operands, matching the DeviceGray space
                // emitted for CS.
                input = new PdfSetStrokeColorOperator(colorComponents);
            }
            else if (input.Type == PdfContentStreamOperatorType.SetFillColor)
            {
                PdfSetFillColorOperator setFillOperator = input as PdfSetFillColorOperator;
                // Same conversion as SC, read in the current fill space.
                PdfColorSpace colorSpace = _fillColorSpaceStack[_fillColorSpaceStack.Count - 1];
                colorSpace.ToggleSelection(setFillOperator.ColorComponents, 0, _colorComponents, 0);

                double[] colorComponents = new double[1];
                if (colorSpace.SplitMenu == PdfColorSpaceType.Rgb)
                {
                    colorComponents[0] = 0.21 * _colorComponents[0] + 0.72 * _colorComponents[1] + 0.07 * _colorComponents[2];
                }
                else if (colorSpace.SplitMenu == PdfColorSpaceType.Cmyk)
                {
                    double red = 0;
                    double green = 0;
                    double blue = 0;
                    PdfColorUtility.ConvertCmykToRgb(_colorComponents, 0, ref red, ref green, ref blue);

                    colorComponents[0] = 0.21 * red + 0.72 * green + 0.07 * blue;
                }
                else if (colorSpace.SplitMenu == PdfColorSpaceType.Gray)
                {
                    colorComponents[0] = _colorComponents[0];
                }

                input = new PdfSetFillColorOperator(colorComponents);
            }
            else if (input.Type == PdfContentStreamOperatorType.SetStrokeColorN)
            {
                PdfSetStrokeColorNOperator setColorNOperator = input as PdfSetStrokeColorNOperator;
                PdfColorSpace colorSpace = _strokeColorSpaceStack[_strokeColorSpaceStack.Count - 1];
                // Pattern operands pass through unchanged. Any other space converts like SC and is
                // emitted as SC with one gray component, since the space in effect is now
                // DeviceGray.
                if (colorSpace.Type != PdfColorSpaceType.Pattern)
                {
                    colorSpace.ToggleSelection(setColorNOperator.ColorComponents, 0, _colorComponents, 0);

                    double[] colorComponents = new double[1];
                    if (colorSpace.SplitMenu == PdfColorSpaceType.Rgb)
                    {
                        colorComponents[0] = 0.21 * _colorComponents[0] + 0.72 * _colorComponents[1] + 0.07 * _colorComponents[2];
                    }
                    else if (colorSpace.SplitMenu == PdfColorSpaceType.Cmyk)
                    {
                        double red = 0;
                        double green = 0;
                        double blue = 0;
                        PdfColorUtility.ConvertCmykToRgb(_colorComponents, 0, ref red, ref green, ref blue);

                        colorComponents[0] = 0.21 * red + 0.72 * green + 0.07 * blue;
                    }
                    else if (colorSpace.SplitMenu == PdfColorSpaceType.Gray)
                    {
                        colorComponents[0] = _colorComponents[0];
                    }

                    input = new PdfSetStrokeColorOperator(colorComponents);
                }
            }
            else if (input.Type == PdfContentStreamOperatorType.SetFillColorN)
            {
                PdfSetFillColorNOperator setColorNOperator = input as PdfSetFillColorNOperator;
                PdfColorSpace colorSpace = _fillColorSpaceStack[_fillColorSpaceStack.Count - 1];
                // Same as SCN on the fill side, emitted as sc.
                if (colorSpace.Type != PdfColorSpaceType.Pattern)
                {
                    colorSpace.ToggleSelection(setColorNOperator.ColorComponents, 0, _colorComponents, 0);

                    double[] colorComponents = new double[1];
                    if (colorSpace.SplitMenu == PdfColorSpaceType.Rgb)
                    {
                        colorComponents[0] = 0.21 * _colorComponents[0] + 0.72 * _colorComponents[1] + 0.07 * _colorComponents[2];
                    }
                    else if (colorSpace.SplitMenu == PdfColorSpaceType.Cmyk)
                    {
                        double red = 0;
                        double green = 0;
                        double blue = 0;
                        PdfColorUtility.ConvertCmykToRgb(_colorComponents, 0, ref red, ref green, ref blue);

                        colorComponents[0] = 0.21 * red + 0.72 * green + 0.07 * blue;
                    }
                    else if (colorSpace.SplitMenu == PdfColorSpaceType.Gray)
                    {
                        colorComponents[0] = _colorComponents[0];
                    }

                    input = new PdfSetFillColorOperator(colorComponents);
                }
            }
            else if (input.Type == PdfContentStreamOperatorType.SetGrayStroke)
            {
                // G/g are already gray and pass through; only the tracked space is updated.
                _strokeColorSpaceStack[_strokeColorSpaceStack.Count - 1] = new PdfGrayColorSpace();
            }
            else if (input.Type == PdfContentStreamOperatorType.SetGrayFill)
            {
                _fillColorSpaceStack[_fillColorSpaceStack.Count - 1] = new PdfGrayColorSpace();
            }
            else if (input.Type == PdfContentStreamOperatorType.SetCmykStroke)
            {
                PdfSetCmykStrokeOperator setOperator = input as PdfSetCmykStrokeOperator;

                // Packed into an array because ConvertCmykToRgb reads from an array and an offset.
                double[] commonArray = new double[4] { setOperator.C, setOperator.M, setOperator.Y, setOperator.K };
                double red = 0;
                double green = 0;
                double blue = 0;
                PdfColorUtility.ConvertCmykToRgb(commonArray, 0, ref red, ref green, ref blue);

                // The weights sum to 1.0, so gray stays within 0..1 when the RGB values do. For
                // example, red 1, green 1 and blue 0 give 0.93.
                double g = 0.21 * red + 0.72 * green + 0.07 * blue;

                // The k/K and rg/RG operators are replaced by g/G. Each also sets its side's
                // space, so later SC/sc operands are read in that space.
                _strokeColorSpaceStack[_strokeColorSpaceStack.Count - 1] = new PdfCmykColorSpace();
                input = new PdfSetGrayStrokeOperator(g);
            }
            else if (input.Type == PdfContentStreamOperatorType.SetCmykFill)
            {
                PdfSetCmykFillOperator setOperator = input as PdfSetCmykFillOperator;

                double[] commonArray = new double[4] { setOperator.C, setOperator.M, setOperator.Y, setOperator.K };
                double red = 0;
                double green = 0;
                double blue = 0;
                PdfColorUtility.ConvertCmykToRgb(commonArray, 0, ref red, ref green, ref blue);

                double g = 0.21 * red + 0.72 * green + 0.07 * blue;

                // Fill side of the k handling: the space is tracked as CMYK and g is emitted.
                _fillColorSpaceStack[_fillColorSpaceStack.Count - 1] = new PdfCmykColorSpace();
                input = new PdfSetGrayFillOperator(g);
            }
            else if (input.Type == PdfContentStreamOperatorType.SetRgbStroke)
            {
                PdfSetRgbStrokeOperator setOperator = input as PdfSetRgbStrokeOperator;

                // RG operands are already RGB, so the weights apply directly: 0.2, 0.4 and 0.6
                // give 0.042 + 0.288 + 0.042 = 0.372.
                double g = 0.21 * setOperator.R + 0.72 * setOperator.G + 0.07 * setOperator.B;

                _strokeColorSpaceStack[_strokeColorSpaceStack.Count - 1] = new PdfRgbColorSpace();
                input = new PdfSetGrayStrokeOperator(g);
            }
            else if (input.Type == PdfContentStreamOperatorType.SetRgbFill)
            {
                PdfSetRgbFillOperator setOperator = input as PdfSetRgbFillOperator;

                double g = 0.21 * setOperator.R + 0.72 * setOperator.G + 0.07 * setOperator.B;

                _fillColorSpaceStack[_fillColorSpaceStack.Count - 1] = new PdfRgbColorSpace();
                input = new PdfSetGrayFillOperator(g);
            }
            else if (input.Type == PdfContentStreamOperatorType.BeginImageData)
            {
                PdfBeginImageDataOperator beginOperation = input as PdfBeginImageDataOperator;
                // Only non-gray inline images that carry data are rewritten; a null colour space
                // leaves the image unchanged.
                PdfColorSpace colorSpace = PdfColorSpace.CreateFromCosColorSpace(beginOperation.ImageDictionary[PdfNames.ColorSpace]);
                if (colorSpace != null && colorSpace.Type != PdfColorSpaceType.Gray && beginOperation.ImageData != null)
                {
                    // The inline data is wrapped in a stream built from the image dictionary, so
                    // it goes through the same conversion as XObjects.
                    PdfCosStream imageStream = new PdfCosStream(beginOperation.ImageDictionary.ReduceNode);
                    imageStream.InternalStream = new PdfBlockStream();
                    imageStream.InternalStream.Write(beginOperation.ImageData, 0, beginOperation.ImageData.Length);

                    // false means no FlateDecode, since the samples are stored back inline and
                    // Filter is cleared below.
                    var resultImage = ConvertImageToGray(imageStream, colorSpace, false);

                    beginOperation.ImageData = (resultImage.DecodedStream as PdfBlockStream).BuildDatabase();
                    // The ColorSpace entry is replaced together with the data, so the dictionary
                    // keeps describing the new samples; rebuilt data has the Decode applied already
                    // and carries none.
                    beginOperation.ImageDictionary[PdfNames.ColorSpace] = resultImage[PdfNames.ColorSpace];
                    beginOperation.ImageDictionary[PdfNames.BitsPerComponent] = resultImage[PdfNames.BitsPerComponent];
                    beginOperation.ImageDictionary[PdfNames.Decode] = resultImage[PdfNames.Decode];
                    beginOperation.ImageDictionary[PdfNames.Filter] = null;
                }
            }
            else if (input.Type == PdfContentStreamOperatorType.DisplayXObject)
            {
                // Only image XObjects are handled; other Do targets fail the cast and pass
                // through.
                PdfDisplayImageXObjectOperator imageOperator = input as PdfDisplayImageXObjectOperator;
                if (imageOperator != null)
                {
                    PdfCosDictionary resources = Context.ContentStreamContainer[PdfNames.Resources] as PdfCosDictionary;
                    if (resources != null)
                    {
                        PdfCosDictionary xobjects = resources[PdfNames.XObject] as PdfCosDictionary;
                        if (xobjects != null)
                        {
                            // The image is found by its name in the container's Resources XObject
                            // dictionary. A missing entry or a non-stream object is left alone.
                            PdfCosStream image = xobjects[imageOperator.ImageID] as PdfCosStream;
                            if (image != null)
                            {
                                PdfColorSpace colorSpace = PdfColorSpace.CreateFromCosColorSpace(image[PdfNames.ColorSpace]);
                                // After conversion the entry holds a DeviceGray image, so a later
                                // Do of the same name skips it.
                                if (colorSpace != null && colorSpace.Type != PdfColorSpaceType.Gray)
                                {
                                    PdfCosStream resultImage = ConvertImageToGray(image, colorSpace, true);

                                    // The new stream replaces the old one under the same name, so
                                    // the Do operator itself needs no change.
                                    xobjects[imageOperator.ImageID] = resultImage;
                                }
                            }
                        }
                    }
                }
            }

            output.Add(input);
		}

        protected override void CleanUp()
        {
            PdfCosDictionary resources = Context.ContentStreamContainer[PdfNames.Resources] as PdfCosDictionary;
        }

        private PdfCosStream ConvertImageToGray(PdfCosStream sourceImage, PdfColorSpace workingColorSpace, bool flateDecode)
        {
            // Indexed images keep their index samples and only the palette is turned gray; nothing
            // is done when the base is already gray.
            if (workingColorSpace.Type == PdfColorSpaceType.Indexed)
            {
                PdfIndexedColorSpace indexedColorSpace = workingColorSpace as PdfIndexedColorSpace;
                if (indexedColorSpace.BaseColorSpace.SplitMenu != PdfColorSpaceType.Gray)
                {
                    indexedColorSpace.Init();

                    byte[] rgbColorTable = indexedColorSpace.RgbColorTable;
                    // Each palette entry is three bytes. For example, entry 255, 0, 0 gives 53.55
                    // + 0.5 = 54.05, which the cast truncates to 54; adding 0.5 makes the cast
                    // round to nearest.
                    int colorCount = rgbColorTable.Length / 3;
                    byte[] grayColorTable = new byte[colorCount];

                    for (int i = 0; i < colorCount; i++)
                    {
                        grayColorTable[i] = (byte)(0.21 * rgbColorTable[3 * i + 0] + 0.72 * rgbColorTable[3 * i + 1] + 0.07 * rgbColorTable[3 * i + 2] + 0.5);
                    }

                    // The same colour space object is changed, and sourceImage is returned as it
                    // was.
                    indexedColorSpace.BaseColorSpace = new PdfGrayColorSpace();
                    indexedColorSpace.ColorTable = grayColorTable;
                }
            }
            else
            {
                // Every other space is decoded and its samples are rebuilt as a new stream.
                PdfVisualImage image = PdfImageDecoder.Decode(sourceImage, true);
                sourceImage = CreateGrayImage(image, flateDecode);
            }

            return sourceImage;
        }

        internal static int ReadSample(byte[] data, int index, int bitsPerComponent)
        {
            // A 16-bit sample is two bytes, high byte first. Other depths are read from within one
            // byte, counting bits from the most significant end; this holds for 1, 2, 4 and 8
            // bits, whose samples never straddle a byte. For example, 2 bits at index 1 gives bit
            // offset 2, shift 8 - 2 - 2 = 4 and mask 3, so the sample is bits 5 and 4 of byte 0.
            if (bitsPerComponent == 16)
            {
                return (data[2 * index] << 8) | data[2 * index + 1];
            }
            int bitOffset = index * bitsPerComponent;
            int shift = 8 - bitsPerComponent - (bitOffset % 8);
            return (data[bitOffset / 8] >> shift) & ((1 << bitsPerComponent) - 1);
        }

        /// <summary>
        /// Builds a stencil mask in place of the source's colour key Mask, whose ranges are in the
        /// source's components and so no longer fit a rebuilt image: a bit is 1, masking the pixel
        /// out, where every source sample lies within its range. Returns null without a colour key.
        /// </summary>
        internal static PdfCosStream CreateColorKeyMask(PdfVisualImage image)
        {
            if (image.ChromaKeyMask == null)
            {
                return null;
            }
            int componentCount = image.ColorSpace.ColorComponentCount;
            int bitsPerComponent = image.BitsPerComponent;
            // The row buffer matches one source row: width times components times bits, rounded up
            // to whole bytes. checked makes an overflowing size throw instead of wrapping. For
            // example, 5 pixels with 3 components at 4 bits is 60 bits, so 8 bytes.
            byte[] row = new byte[checked((image.Width * componentCount * bitsPerComponent + 7) / 8)];
            PdfBlockStream maskData = new PdfBlockStream();
            // The builders have read the samples already, so they are read again from the start.
            image.ImageStream.Position = 0;
            for (int y = 0; y < image.Height; y++)
            {
                image.ImageStream.Read(row, 0, row.Length);
                // Each mask row is padded to a whole byte.
                byte[] maskRow = new byte[(image.Width + 7) / 8];
                for (int x = 0; x < image.Width; x++)
                {
                    // A pixel is keyed only when every component falls within its pair, which
                    // ChromaKeyMask holds as two entries per component. Raw samples are compared,
                    // without scaling.
                    bool keyed = true;
                    for (int i = 0; i < componentCount; i++)
                    {
                        int sample = ReadSample(row, x * componentCount + i, bitsPerComponent);
                        keyed &= image.ChromaKeyMask[2 * i] <= sample && sample <= image.ChromaKeyMask[2 * i + 1];
                    }
                    if (keyed)
                    {
                        // Bits are set from the most significant end: pixel 10 sets 0x80 >> 2 =
                        // 0x20 in byte 1.
                        maskRow[x / 8] |= (byte)(0x80 >> (x % 8));
                    }
                }
                maskData.Write(maskRow, 0, maskRow.Length);
            }
            // Rewound so the new stream is read from its start.
            maskData.Position = 0;

            PdfCosStream mask = new PdfCosStream();
            mask[PdfNames.Type] = PdfNames.XObject;
            mask[PdfNames.Subtype] = PdfNames.Image;
            mask[PdfNames.Width] = new PdfCosNumber(image.Width);
            mask[PdfNames.Height] = new PdfCosNumber(image.Height);
            // ImageMask true marks a one-bit stencil, so no ColorSpace entry is given.
            mask[PdfNames.ImageMask] = new PdfCosBoolean(true);
            mask.InternalStream = maskData;
            return mask;
        }

        private PdfCosStream CreateGrayImage(PdfVisualImage image, bool flateDecode)
        {
            PdfBlockStream imageStream = new PdfBlockStream();

            int componentCount = image.ColorSpace.ColorComponentCount;
            int width = image.Width;
            int height = image.Height;
            // RGB at 8 bits takes a direct path over the bytes; everything else goes through the
            // colour space.
            bool rgb = image.ColorSpace.Type == PdfColorSpaceType.Rgb;

            // Depths of 1, 2, 4, 8 and 16 bits per component are converted to 8-bit DeviceGray.
            int bitsPerComponent = image.BitsPerComponent;
            if (bitsPerComponent == 1 || bitsPerComponent == 2 || bitsPerComponent == 4 || bitsPerComponent == 8 || bitsPerComponent == 16)
            {
                // The largest sample value for the depth, used to scale samples to 0..1: 15 for 4
                // bits, 65535 for 16.
                double maxValue = (1 << bitsPerComponent) - 1;
                double[] components = new double[componentCount];
                double red = 0;
                double green = 0;
                double blue = 0;
                double gray = 0;
                // Holds one source row, padded to whole bytes as each row is; ReadSample indexes
                // within it.
                byte[] container = new byte[checked((width * componentCount * bitsPerComponent + 7) / 8)];

                // Rows are read in order from image.ImageStream, which is left at its end;
                // CreateColorKeyMask rewinds it.
                for (int row = 0; row < height; row++)
                {
                    image.ImageStream.Read(container, 0, container.Length);
                    for (int column = 0; column < width; column++)
                    {
                        if (rgb && bitsPerComponent == 8)
                        {
                            // The bytes are already 0..255, so no scaling is needed. White 255,
                            // 255, 255 gives 255 + 0.5, and the cast yields 255.
                            gray = 0.21 * container[column * 3] + 0.72 * container[column * 3 + 1] + 0.07 * container[column * 3 + 2];
                            imageStream.WriteByte((byte)(gray + 0.5));
                        }
                        else
                        {
                            for (int i = 0; i < componentCount; i++)
                            {
                                components[i] = ReadSample(container, column * componentCount + i, bitsPerComponent) / maxValue;
                            }
                            // The normalised components are converted by the space into
                            // _colorComponents before the same luminance weights apply.
                            image.ColorSpace.ToggleSelection(components, 0, _colorComponents, 0);

                            if (image.ColorSpace.SplitMenu == PdfColorSpaceType.Rgb)
                            {
                                gray = 0.21 * _colorComponents[0] + 0.72 * _colorComponents[1] + 0.07 * _colorComponents[2];
                            }
                            else if (image.ColorSpace.SplitMenu == PdfColorSpaceType.Cmyk)
                            {
                                PdfColorUtility.ConvertCmykToRgb(_colorComponents, 0, ref red, ref green, ref blue);

                                gray = 0.21 * red + 0.72 * green + 0.07 * blue;
                            }
                            else if (image.ColorSpace.SplitMenu == PdfColorSpaceType.Gray)
                            {
                                gray = _colorComponents[0];
                            }

                            // Gray in 0..1 is scaled to a byte and rounded: 0.5 gives 127.5 + 0.5
                            // = 128.
                            imageStream.WriteByte((byte)(gray * 0xff + 0.5));
                        }
                    }
                }
            }

            // Rewound so the stream, or its FlateDecode copy, is read from the start.
            imageStream.Position = 0;

            PdfCosStream outImage = new PdfCosStream();
            outImage[PdfNames.Type] = PdfNames.XObject;
            outImage[PdfNames.Subtype] = PdfNames.Image;
            outImage[PdfNames.Width] = new PdfCosNumber(image.Width);
            outImage[PdfNames.Height] = new PdfCosNumber(image.Height);
            outImage[PdfNames.ColorSpace] = PdfNames.DeviceGray;
            outImage[PdfNames.BitsPerComponent] = new PdfCosNumber(8);
            // A soft mask or stencil mask still fits the new samples; a colour key Mask, in the
            // source's components, becomes a stencil mask, and the Decode is applied already.
            outImage[PdfNames.SMask] = image.BatchBuildView[PdfNames.SMask];
            // A stream Mask is kept. An array or a missing Mask falls through to
            // CreateColorKeyMask, which gives null when there is no colour key.
            outImage[PdfNames.Mask] = image.BatchBuildView[PdfNames.Mask] as PdfCosStream ?? CreateColorKeyMask(image);

            // For XObjects the Filter names FlateDecode and the content comes from
            // SymbolInvoker.CopyMenuItem over the gray samples. Inline callers pass false and get
            // the raw samples unfiltered.
            if (flateDecode)
            {
                outImage[PdfNames.Filter] = PdfNames.FlateDecode;
                outImage.InternalStream = SymbolInvoker.CopyMenuItem(imageStream);
            }
            else
            {
                outImage.InternalStream = imageStream;
            }

            return outImage;
        }
	}
}
