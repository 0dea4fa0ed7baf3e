/*
 * Rewrites a content stream so its colours are given in DeviceCMYK. Each operator passed to
 * TransformOperator is either forwarded or replaced by a CMYK equivalent in the output list, and
 * images drawn inline or through XObjects are recoded when their space is neither gray nor CMYK.
 * Two parallel stacks follow the current stroke and fill colour space across q and Q, so later SC
 * and SCN operands are read in the space they were written for. A cache per container avoids
 * resolving the same named space twice. Images go through ConvertImageToCmyk, which either
 * rewrites an indexed palette in place or decodes the pixels and hands them to
 * CreateCmykImageStream, then converts any soft-mask Matte with ConvertMatteToCmyk.
 */
using System;
using System.Collections.Generic;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Operators;
using Mivoza.Pdf.Imaging;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Transforms
{
    public class PdfConvertToCmykTransform : PdfPageTransform
    {
        /// <summary>
        /// Stack of stroke colour spaces, one entry per open q level. The top entry is the space in
        /// which incoming stroke operands are read, not the one written to the output, which is
        /// DeviceCMYK apart from Pattern spaces.
        /// </summary>
        private List<PdfColorSpace> strokeColorSpaces;
        /// <summary>
        /// Fill counterpart of strokeColorSpaces. Both lists are pushed and popped together, so
        /// they always have the same length.
        /// </summary>
        private List<PdfColorSpace> fillColorSpaces;
        /// <summary>
        /// Scratch array handed to ToggleSelection and read back right after. Operator, pixel and
        /// Matte conversions all share it, so its contents last only until the next conversion.
        /// </summary>
        private double[] colorBuffer;
        /// <summary>
        /// Resolved colour spaces, keyed first by the container in Context and then by resource
        /// name. A name used repeatedly in one container is looked up in its Resources only once,
        /// and names in different containers can map to different spaces.
        /// </summary>
        private Dictionary<PdfContentStreamContainer, Dictionary<PdfCosName, PdfColorSpace>> colorSpaceCache;
        /// <summary>
        /// True until the first operator is handled. Only the constructor sets it, so the CMYK
        /// prelude is written once per instance.
        /// </summary>
        private bool isFirstOperator;

        /// <summary>
        /// Both stacks start with one DeviceGray entry, the PDF initial colour space, so SC or sc
        /// operands that come before any cs or CS are read as one gray value. For example, sc 0.2
        /// gives K 0.8.
        /// </summary>
        public PdfConvertToCmykTransform()
        {
            strokeColorSpaces = new List<PdfColorSpace>();
            strokeColorSpaces.Add(new PdfGrayColorSpace());
            fillColorSpaces = new List<PdfColorSpace>();
            fillColorSpaces.Add(new PdfGrayColorSpace());
            colorSpaceCache = new Dictionary<PdfContentStreamContainer, Dictionary<PdfCosName, PdfColorSpace>>();
            colorBuffer = new double[8];
            isFirstOperator = true;
        }

        /// <summary>
        /// Handles one content stream operator. The branch picked by input.Type may swap input for
        /// a CMYK equivalent, update the colour space stacks, or rewrite image data, and the last
        /// line appends input to output. Operators of other types pass through untouched, so each
        /// call adds the incoming operator or its replacement, plus the four prelude operators on
        /// the first call.
        /// </summary>
        protected override void TransformOperator(PdfContentStreamOperator input, List<PdfContentStreamOperator> output)
        {
            PdfSetStrokeColorSpaceOperator initialStrokeSpace;
            PdfSetStrokeColorOperator initialStrokeColor;
            PdfSetFillColorSpaceOperator initialFillSpace;
            PdfSetFillColorOperator initialFillColor;
            PdfColorSpace colorSpace;
            PdfCosName colorSpaceName;
            PdfSetStrokeColorSpaceOperator strokeSpaceOperator;
            PdfSetFillColorSpaceOperator fillSpaceOperator;
            Dictionary<PdfCosName, PdfColorSpace> cachedSpaces;
            PdfCosDictionary resources;
            PdfCosDictionary colorSpaces;
            PdfCosObject colorSpaceObject;
            double[] strokeCmyk;
            PdfSetStrokeColorOperator strokeColorOperator;
            int strokeIndex;
            double[] fillCmyk;
            PdfSetFillColorOperator fillColorOperator;
            int fillIndex;
            double[] strokeNCmyk;
            PdfSetStrokeColorNOperator strokeColorNOperator;
            int strokeNIndex;
            double[] fillNCmyk;
            PdfSetFillColorNOperator fillColorNOperator;
            int fillNIndex;
            PdfSetGrayStrokeOperator grayStroke;
            PdfSetGrayFillOperator grayFill;
            PdfSetRgbStrokeOperator rgbStroke;
            double[] rgbStrokeValues, cmykStrokeValues;
            PdfSetRgbFillOperator rgbFill;
            double[] rgbFillValues, cmykFillValues;
            PdfBeginImageDataOperator inlineImage;
            PdfColorSpace inlineColorSpace;
            PdfCosStream inlineStream, convertedInlineStream;
            PdfDisplayImageXObjectOperator displayImage;
            PdfCosDictionary pageResources, xobjects;
            PdfCosStream imageStream;
            PdfColorSpace imageColorSpace;
            PdfCosStream convertedImageStream;

            // Sets both stroke and fill to DeviceCMYK black (0 0 0 1) before anything else, to
            // match the PDF initial black. Gray operands met later are emitted as K values in a
            // CMYK space, so the output space must be CMYK from the start.
            if (isFirstOperator)
            {
                initialStrokeSpace = new PdfSetStrokeColorSpaceOperator(PdfNames.DeviceCMYK);
                output.Add(initialStrokeSpace);
                initialStrokeColor = new PdfSetStrokeColorOperator(new double[] { 0, 0, 0, 1 });
                output.Add(initialStrokeColor);
                initialFillSpace = new PdfSetFillColorSpaceOperator(PdfNames.DeviceCMYK);
                output.Add(initialFillSpace);
                initialFillColor = new PdfSetFillColorOperator(new double[] { 0, 0, 0, 1 });
                output.Add(initialFillColor);
                isFirstOperator = false;
            }

            if (input.Type == PdfContentStreamOperatorType.SaveGraphicsState)
            {
                // q pushes a copy of each top reference, so a colour space set inside the q block
                // replaces only the new top, and the one below comes back at Q.
                strokeColorSpaces.Add(strokeColorSpaces[strokeColorSpaces.Count - 1]);
                fillColorSpaces.Add(fillColorSpaces[fillColorSpaces.Count - 1]);
            }
            else if (input.Type == PdfContentStreamOperatorType.RestoreGraphicsState)
            {
                // The base entry is never popped, so an unmatched Q leaves the stacks usable
                // instead of emptying them.
                if (strokeColorSpaces.Count > 1 && fillColorSpaces.Count > 1)
                {
                    strokeColorSpaces.RemoveAt(strokeColorSpaces.Count - 1);
                    fillColorSpaces.RemoveAt(fillColorSpaces.Count - 1);
                }
            }
            else if (input.Type == PdfContentStreamOperatorType.SetStrokeColorSpace || input.Type == PdfContentStreamOperatorType.SetFillColorSpace)
            {
                // cs and CS: the name is resolved to a PdfColorSpace through the cache, then the
                // three device names, then the container's ColorSpace resources, in that order. If
                // none of these gives a space, colorSpace stays null, the operator is emitted
                // unchanged and the stacks keep their current space.
                colorSpace = null;
                colorSpaceName = null;
                strokeSpaceOperator = input as PdfSetStrokeColorSpaceOperator;
                if (strokeSpaceOperator != null)
                {
                    colorSpaceName = strokeSpaceOperator.ColorSpaceID;
                }
                else
                {
                    fillSpaceOperator = input as PdfSetFillColorSpaceOperator;
                    colorSpaceName = fillSpaceOperator.ColorSpaceID;
                }
                // Creates the name map for this container the first time one of its cs or CS
                // operators is seen.
                if (!colorSpaceCache.ContainsKey(Context))
                {
                    colorSpaceCache[Context] = new Dictionary<PdfCosName, PdfColorSpace>();
                }
                cachedSpaces = colorSpaceCache[Context];
                if (cachedSpaces.ContainsKey(colorSpaceName))
                {
                    colorSpace = cachedSpaces[colorSpaceName];
                }
                else if (colorSpaceName.Value == "/DeviceRGB" || colorSpaceName.Value == "/DeviceCMYK" || colorSpaceName.Value == "/DeviceGray")
                {
                    colorSpace = PdfColorSpace.CreateFromCosColorSpace(colorSpaceName);
                }
                else
                {
                    // Resources are read from the container in Context, so named spaces resolve
                    // against the container whose stream is being transformed.
                    resources = Context.ContentStreamContainer[PdfNames.Resources] as PdfCosDictionary;
                    if (resources != null)
                    {
                        colorSpaces = resources[PdfNames.ColorSpace] as PdfCosDictionary;
                        if (colorSpaces != null)
                        {
                            colorSpaceObject = colorSpaces[colorSpaceName];
                            if (colorSpaceObject != null)
                            {
                                colorSpace = PdfColorSpace.CreateFromCosColorSpace(colorSpaceObject);
                            }
                        }
                    }
                }
                if (colorSpace != null)
                {
                    // Indexed spaces are initialised here, before they are cached and before SC or
                    // sc operands are passed through them.
                    if (colorSpace.Type == PdfColorSpaceType.Indexed)
                    {
                        colorSpace.Init();
                    }
                    if (input.Type == PdfContentStreamOperatorType.SetStrokeColorSpace)
                    {
                        strokeColorSpaces[strokeColorSpaces.Count - 1] = colorSpace;
                        // A Pattern space keeps its original operator, so the output still names
                        // the pattern resource; SCN and scn against it pass through untouched
                        // further down.
                        if (colorSpace.Type != PdfColorSpaceType.Pattern)
                        {
                            input = new PdfSetStrokeColorSpaceOperator(PdfNames.DeviceCMYK);
                        }
                    }
                    else
                    {
                        fillColorSpaces[fillColorSpaces.Count - 1] = colorSpace;
                        if (colorSpace.Type != PdfColorSpaceType.Pattern)
                        {
                            input = new PdfSetFillColorSpaceOperator(PdfNames.DeviceCMYK);
                        }
                    }
                    // Stored under the original name, device names too, so the next lookup of this
                    // name in the same container finds it in the cache.
                    cachedSpaces[colorSpaceName] = colorSpace;
                }
            }
            else if (input.Type == PdfContentStreamOperatorType.SetStrokeColor)
            {
                // SC: the operands are read in the stroke space at the top of the stack and
                // emitted as four CMYK values, which fit the DeviceCMYK space the output has set.
                // SplitMenu picks the conversion: RGB goes through ConvertRgbToCmyk, CMYK is
                // copied, and gray is mapped to K alone.
                strokeCmyk = new double[4];
                strokeColorOperator = input as PdfSetStrokeColorOperator;
                strokeColorSpaces[strokeColorSpaces.Count - 1].ToggleSelection(strokeColorOperator.ColorComponents, 0, colorBuffer, 0);
                if (strokeColorSpaces[strokeColorSpaces.Count - 1].SplitMenu == PdfColorSpaceType.Rgb)
                {
                    PdfColorUtility.ConvertRgbToCmyk(colorBuffer[0], colorBuffer[1], colorBuffer[2], out strokeCmyk[0], out strokeCmyk[1], out strokeCmyk[2], out strokeCmyk[3]);
                }
                else if (strokeColorSpaces[strokeColorSpaces.Count - 1].SplitMenu == PdfColorSpaceType.Cmyk)
                {
                    for (strokeIndex = 0; strokeIndex < strokeCmyk.Length; strokeIndex++)
                    {
                        strokeCmyk[strokeIndex] = colorBuffer[strokeIndex];
                    }
                }
                else if (strokeColorSpaces[strokeColorSpaces.Count - 1].SplitMenu == PdfColorSpaceType.Gray)
                {
                    // C, M and Y stay at the array's initial zero, so gray 0.3 gives 0 0 0 0.7.
                    strokeCmyk[3] = 1 - colorBuffer[0];
                }
                input = new PdfSetStrokeColorOperator(strokeCmyk);
            }
            else if (input.Type == PdfContentStreamOperatorType.SetFillColor)
            {
                // Same conversion as the SC branch, for the fill side.
                fillCmyk = new double[4];
                fillColorOperator = input as PdfSetFillColorOperator;
                fillColorSpaces[fillColorSpaces.Count - 1].ToggleSelection(fillColorOperator.ColorComponents, 0, colorBuffer, 0);
                if (fillColorSpaces[fillColorSpaces.Count - 1].SplitMenu == PdfColorSpaceType.Rgb)
                {
                    PdfColorUtility.ConvertRgbToCmyk(colorBuffer[0], colorBuffer[1], colorBuffer[2], out fillCmyk[0], out fillCmyk[1], out fillCmyk[2], out fillCmyk[3]);
                }
                else if (fillColorSpaces[fillColorSpaces.Count - 1].SplitMenu == PdfColorSpaceType.Cmyk)
                {
                    for (fillIndex = 0; fillIndex < fillCmyk.Length; fillIndex++)
                    {
                        fillCmyk[fillIndex] = colorBuffer[fillIndex];
                    }
                }
                else if (fillColorSpaces[fillColorSpaces.Count - 1].SplitMenu == PdfColorSpaceType.Gray)
                {
                    fillCmyk[3] = 1 - colorBuffer[0];
                }
                input = new PdfSetFillColorOperator(fillCmyk);
            }
            else if (input.Type == PdfContentStreamOperatorType.SetStrokeColorN)
            {
                // SCN: same conversion as SC, but only when the top stroke space is not Pattern.
                // Pattern operands, which can include a pattern name, are left as they are.
                strokeNCmyk = new double[4];
                strokeColorNOperator = input as PdfSetStrokeColorNOperator;
                if (strokeColorSpaces[strokeColorSpaces.Count - 1].Type != PdfColorSpaceType.Pattern)
                {
                    strokeColorSpaces[strokeColorSpaces.Count - 1].ToggleSelection(strokeColorNOperator.ColorComponents, 0, colorBuffer, 0);
                    if (strokeColorSpaces[strokeColorSpaces.Count - 1].SplitMenu == PdfColorSpaceType.Rgb)
                    {
                        PdfColorUtility.ConvertRgbToCmyk(colorBuffer[0], colorBuffer[1], colorBuffer[2], out strokeNCmyk[0], out strokeNCmyk[1], out strokeNCmyk[2], out strokeNCmyk[3]);
                    }
                    else if (strokeColorSpaces[strokeColorSpaces.Count - 1].SplitMenu == PdfColorSpaceType.Cmyk)
                    {
                        for (strokeNIndex = 0; strokeNIndex < strokeNCmyk.Length; strokeNIndex++)
                        {
                            strokeNCmyk[strokeNIndex] = colorBuffer[strokeNIndex];
                        }
                    }
                    else if (strokeColorSpaces[strokeColorSpaces.Count - 1].SplitMenu == PdfColorSpaceType.Gray)
                    {
                        strokeNCmyk[3] = 1 - colorBuffer[0];
                    }
                    // Emitted as SC rather than SCN; with DeviceCMYK as the output space, four
                    // numeric operands are all the operator needs.
                    input = new PdfSetStrokeColorOperator(strokeNCmyk);
                }
            }
            else if (input.Type == PdfContentStreamOperatorType.SetFillColorN)
            {
                fillNCmyk = new double[4];
                fillColorNOperator = input as PdfSetFillColorNOperator;
                // Fill counterpart of the SCN branch; scn in a Pattern space is passed through.
                if (fillColorSpaces[fillColorSpaces.Count - 1].Type != PdfColorSpaceType.Pattern)
                {
                    fillColorSpaces[fillColorSpaces.Count - 1].ToggleSelection(fillColorNOperator.ColorComponents, 0, colorBuffer, 0);
                    if (fillColorSpaces[fillColorSpaces.Count - 1].SplitMenu == PdfColorSpaceType.Rgb)
                    {
                        PdfColorUtility.ConvertRgbToCmyk(colorBuffer[0], colorBuffer[1], colorBuffer[2], out fillNCmyk[0], out fillNCmyk[1], out fillNCmyk[2], out fillNCmyk[3]);
                    }
                    else if (fillColorSpaces[fillColorSpaces.Count - 1].SplitMenu == PdfColorSpaceType.Cmyk)
                    {
                        for (fillNIndex = 0; fillNIndex < fillNCmyk.Length; fillNIndex++)
                        {
                            fillNCmyk[fillNIndex] = colorBuffer[fillNIndex];
                        }
                    }
                    else if (fillColorSpaces[fillColorSpaces.Count - 1].SplitMenu == PdfColorSpaceType.Gray)
                    {
                        fillNCmyk[3] = 1 - colorBuffer[0];
                    }
                    input = new PdfSetFillColorOperator(fillNCmyk);
                }
            }
            else if (input.Type == PdfContentStreamOperatorType.SetGrayStroke)
            {
                grayStroke = input as PdfSetGrayStrokeOperator;
                // A g or G operator becomes k or K with K equal to 1 minus the gray level. For
                // example, gray 1, which is white, becomes 0 0 0 0. Like k/K and rg/RG, it also
                // sets its side's space, so later SC/sc operands are read in that space.
                strokeColorSpaces[strokeColorSpaces.Count - 1] = new PdfGrayColorSpace();
                input = new PdfSetCmykStrokeOperator(0, 0, 0, 1 - grayStroke.G);
            }
            else if (input.Type == PdfContentStreamOperatorType.SetGrayFill)
            {
                grayFill = input as PdfSetGrayFillOperator;
                fillColorSpaces[fillColorSpaces.Count - 1] = new PdfGrayColorSpace();
                input = new PdfSetCmykFillOperator(0, 0, 0, 1 - grayFill.G);
            }
            else if (input.Type == PdfContentStreamOperatorType.SetCmykStroke)
            {
                // k and K operands are already CMYK and pass unchanged. Only the stack is updated,
                // so later SC and sc operands are read as four values.
                strokeColorSpaces[strokeColorSpaces.Count - 1] = new PdfCmykColorSpace();
            }
            else if (input.Type == PdfContentStreamOperatorType.SetCmykFill)
            {
                fillColorSpaces[fillColorSpaces.Count - 1] = new PdfCmykColorSpace();
            }
            else if (input.Type == PdfContentStreamOperatorType.SetRgbStroke)
            {
                rgbStroke = input as PdfSetRgbStrokeOperator;
                // rg and RG are converted with ConvertRgbToCmyk and emitted as k and K. The stack
                // records an RGB space, so a later SC with three operands is still read as RGB.
                rgbStrokeValues = new double[] { rgbStroke.R, rgbStroke.G, rgbStroke.B };
                cmykStrokeValues = new double[4];
                PdfColorUtility.ConvertRgbToCmyk(rgbStrokeValues[0], rgbStrokeValues[1], rgbStrokeValues[2], out cmykStrokeValues[0], out cmykStrokeValues[1], out cmykStrokeValues[2], out cmykStrokeValues[3]);
                strokeColorSpaces[strokeColorSpaces.Count - 1] = new PdfRgbColorSpace();
                input = new PdfSetCmykStrokeOperator(cmykStrokeValues[0], cmykStrokeValues[1], cmykStrokeValues[2], cmykStrokeValues[3]);
            }
            else if (input.Type == PdfContentStreamOperatorType.SetRgbFill)
            {
                rgbFill = input as PdfSetRgbFillOperator;
                rgbFillValues = new double[] { rgbFill.R, rgbFill.G, rgbFill.B };
                cmykFillValues = new double[4];
                PdfColorUtility.ConvertRgbToCmyk(rgbFillValues[0], rgbFillValues[1], rgbFillValues[2], out cmykFillValues[0], out cmykFillValues[1], out cmykFillValues[2], out cmykFillValues[3]);
                fillColorSpaces[fillColorSpaces.Count - 1] = new PdfRgbColorSpace();
                input = new PdfSetCmykFillOperator(cmykFillValues[0], cmykFillValues[1], cmykFillValues[2], cmykFillValues[3]);
            }
            else if (input.Type == PdfContentStreamOperatorType.BeginImageData)
            {
                // Inline image: the colour space is read from the inline dictionary. Images that
                // need converting go through the same path as XObjects, by way of a temporary
                // stream.
                inlineImage = input as PdfBeginImageDataOperator;
                inlineColorSpace = PdfColorSpace.CreateFromCosColorSpace(inlineImage.ImageDictionary[PdfNames.ColorSpace]);
                // Gray and CMYK inline images, as XObjects, and inline images without data are left
                // as they are.
                if (inlineColorSpace != null && inlineColorSpace.Type != PdfColorSpaceType.Gray && inlineColorSpace.Type != PdfColorSpaceType.Cmyk && inlineImage.ImageData != null)
                {
                    // A temporary stream is built over ReduceNode of the inline dictionary and
                    // filled with the raw image bytes, so ConvertImageToCmyk can decode it like an
                    // XObject.
                    inlineStream = new PdfCosStream(inlineImage.ImageDictionary.ReduceNode);
                    inlineStream.InternalStream = new PdfBlockStream();
                    inlineStream.InternalStream.Write(inlineImage.ImageData, 0, inlineImage.ImageData.Length);
                    // Compression is off for inline images. The converted bytes are written back
                    // into the operator, and any Filter entry is removed from the inline dictionary.
                    convertedInlineStream = ConvertImageToCmyk(inlineStream, inlineColorSpace, false);
                    // The bytes are taken from DecodedStream of the converted stream through
                    // BuildDatabase. For a non-indexed image, this is the uncompressed CMYK data
                    // built by CreateCmykImageStream.
                    inlineImage.ImageData = (convertedInlineStream.DecodedStream as PdfBlockStream).BuildDatabase();
                    inlineImage.ImageDictionary[PdfNames.Filter] = null;
                    // The color space, bit depth and Decode are taken from the converted stream. For
                    // an indexed image, this is the rewritten indexed space. Otherwise it is 8-bit
                    // DeviceCMYK with no Decode, which the decoding has applied.
                    inlineImage.ImageDictionary[PdfNames.ColorSpace] = convertedInlineStream[PdfNames.ColorSpace];
                    inlineImage.ImageDictionary[PdfNames.BitsPerComponent] = convertedInlineStream[PdfNames.BitsPerComponent];
                    inlineImage.ImageDictionary[PdfNames.Decode] = convertedInlineStream[PdfNames.Decode];
                }
            }
            else if (input.Type == PdfContentStreamOperatorType.DisplayXObject)
            {
                // Do: only image XObjects found in the container's XObject resources are
                // converted. If any lookup along the way fails, the operator is emitted without
                // touching the resources.
                displayImage = input as PdfDisplayImageXObjectOperator;
                if (displayImage != null)
                {
                    pageResources = Context.ContentStreamContainer[PdfNames.Resources] as PdfCosDictionary;
                    if (pageResources != null)
                    {
                        xobjects = pageResources[PdfNames.XObject] as PdfCosDictionary;
                        if (xobjects != null)
                        {
                            imageStream = xobjects[displayImage.ImageID] as PdfCosStream;
                            if (imageStream != null)
                            {
                                // Images already in DeviceGray or DeviceCMYK, and images whose
                                // colour space does not resolve, keep their stream.
                                imageColorSpace = PdfColorSpace.CreateFromCosColorSpace(imageStream[PdfNames.ColorSpace]);
                                if (imageColorSpace != null && imageColorSpace.Type != PdfColorSpaceType.Gray && imageColorSpace.Type != PdfColorSpaceType.Cmyk)
                                {
                                    convertedImageStream = ConvertImageToCmyk(imageStream, imageColorSpace, true);
                                    // The resource entry is replaced, so the Do operator stays
                                    // unchanged and draws the converted stream under the same
                                    // name. A later Do of the same name reads that stream's
                                    // ColorSpace.
                                    xobjects[displayImage.ImageID] = convertedImageStream;
                                }
                            }
                        }
                    }
                }
            }
            output.Add(input);
        }

        /// <summary>
        /// Nothing is released here; the stacks, the cache and the prelude flag stay as they are
        /// after a stream is finished.
        /// </summary>
        protected override void CleanUp()
        {
        }

        /// <summary>
        /// Converts one image to CMYK and returns the stream to use. An indexed image keeps its
        /// stream and only has its palette rewritten. Any other image is decoded and rebuilt,
        /// compressed with Flate when compress is true. In both cases a soft mask's Matte is
        /// converted afterwards.
        /// </summary>
        private PdfCosStream ConvertImageToCmyk(PdfCosStream image, PdfColorSpace colorSpace, bool compress)
        {
            // Read before image is reassigned below, so the soft mask can be attached to the
            // rebuilt stream.
            PdfCosDictionary softMask = image[PdfNames.SMask] as PdfCosDictionary;
            if (colorSpace.Type == PdfColorSpaceType.Indexed)
            {
                PdfIndexedColorSpace indexedSpace = colorSpace as PdfIndexedColorSpace;
                // Indexed images with a gray or CMYK base are left as they are. For the others,
                // the palette is read as three values per entry.
                if (indexedSpace.BaseColorSpace.SplitMenu != PdfColorSpaceType.Gray && indexedSpace.BaseColorSpace.SplitMenu != PdfColorSpaceType.Cmyk)
                {
                    indexedSpace.Init();
                    double[] palette = indexedSpace.IndexedColorTable;
                    // For example, an IndexedColorTable of 768 values gives 256 entries and a CMYK
                    // table of 1024 bytes.
                    int paletteSize = palette.Length / 3;
                    double[] cmyk = new double[4];
                    byte[] colorTable = new byte[paletteSize * 4];
                    for (int index = 0; index < paletteSize; index++)
                    {
                        PdfColorUtility.ConvertRgbToCmyk(palette[3 * index], palette[3 * index + 1], palette[3 * index + 2], out cmyk[0], out cmyk[1], out cmyk[2], out cmyk[3]);
                        // Each channel in 0 to 1 is scaled to a byte and rounded by adding 0.5
                        // before the cast truncates: 0.2 gives 51.5, stored as 51, and 0.5 gives
                        // 128.
                        colorTable[4 * index] = (byte)(cmyk[0] * 255.0d + 0.5d);
                        colorTable[4 * index + 1] = (byte)(cmyk[1] * 255.0d + 0.5d);
                        colorTable[4 * index + 2] = (byte)(cmyk[2] * 255.0d + 0.5d);
                        colorTable[4 * index + 3] = (byte)(cmyk[3] * 255.0d + 0.5d);
                    }
                    // The indexed space object is changed in place: its base becomes DeviceCMYK
                    // and its table holds four bytes per entry. The image samples are palette
                    // indices, so they stay the same.
                    indexedSpace.BaseColorSpace = new PdfCmykColorSpace();
                    indexedSpace.ColorTable = colorTable;
                }
            }
            else
            {
                // Non-indexed images are decoded to pixels and rebuilt as a new 8-bit DeviceCMYK
                // stream.
                PdfVisualImage visualImage = PdfImageDecoder.Decode(image, true);
                image = CreateCmykImageStream(visualImage, compress);
                // The rebuilt stream copies no entries from the source, so the soft mask captured
                // earlier is set on it here.
                image[PdfNames.SMask] = softMask;
            }
            // Matte holds colour components in the image's colour space, so it must become four
            // CMYK values to match the converted samples.
            if (softMask != null)
            {
                PdfCosArray matte = softMask[PdfNames.Matte] as PdfCosArray;
                if (matte != null)
                {
                    softMask[PdfNames.Matte] = ConvertMatteToCmyk(matte, colorSpace);
                }
            }
            return image;
        }

        /// <summary>
        /// Builds an 8-bit DeviceCMYK image XObject from decoded pixels. Rows are read one at a
        /// time, and input of 1, 2, 4, 8 or 16 bits per component is converted. For other depths
        /// the data stays empty, but Width and Height are still set.
        /// </summary>
        private PdfCosStream CreateCmykImageStream(PdfVisualImage image, bool compress)
        {
            // For each pixel, the first four bytes of buffer are filled and written.
            byte[] buffer = workBuffer;
            PdfBlockStream cmykData = new PdfBlockStream();
            // componentCount and bitsPerComponent describe the decoded source samples, not the
            // output, which is always four 8-bit components per pixel.
            int componentCount = image.ColorSpace.ColorComponentCount;
            double[] components, cmyk;
            int componentIndex, cmykIndex;
            int bitsPerComponent = image.BitsPerComponent;
            if (bitsPerComponent == 1 || bitsPerComponent == 2 || bitsPerComponent == 4 || bitsPerComponent == 8 || bitsPerComponent == 16)
            {
                // Each sample is divided by the largest value its depth allows. At 4 bits this is
                // 15, so sample 12 becomes 0.8; at 16 bits it is 65535.
                double maxValue = (1 << bitsPerComponent) - 1;
                components = new double[componentCount];
                cmyk = new double[4];
                // Rows of fewer than 8 bits per component are padded to a whole byte, so whole
                // rows are read.
                byte[] row = new byte[checked((image.Width * componentCount * bitsPerComponent + 7) / 8)];
                // Pixels are walked in row order, and a new row is read whenever the column, pixel
                // modulo Width, is back at zero. For example, width 5 with 3 components at 4 bits
                // is 60 bits, so each row is (60 + 7) / 8 = 8 bytes. If Width or Height is 0, the
                // loop body never runs, so no modulo by zero happens.
                for (int pixel = 0; pixel < image.Width * image.Height; pixel++)
                {
                    if (pixel % image.Width == 0)
                    {
                        image.ImageStream.Read(row, 0, row.Length);
                    }
                    for (componentIndex = 0; componentIndex < componentCount; componentIndex++)
                    {
                        // The sample index is the column times componentCount plus the component
                        // number, so the components of each pixel sit next to each other in the
                        // row.
                        components[componentIndex] = PdfConvertToGrayTransform.ReadSample(row, pixel % image.Width * componentCount + componentIndex, bitsPerComponent) / maxValue;
                    }
                    // The normalised components are passed through ToggleSelection into
                    // colorBuffer, and SplitMenu then picks the conversion, as in the operator
                    // branches.
                    image.ColorSpace.ToggleSelection(components, 0, colorBuffer, 0);
                    if (image.ColorSpace.SplitMenu == PdfColorSpaceType.Rgb)
                    {
                        PdfColorUtility.ConvertRgbToCmyk(colorBuffer[0], colorBuffer[1], colorBuffer[2], out cmyk[0], out cmyk[1], out cmyk[2], out cmyk[3]);
                    }
                    else if (image.ColorSpace.SplitMenu == PdfColorSpaceType.Cmyk)
                    {
                        for (cmykIndex = 0; cmykIndex < cmyk.Length; cmykIndex++)
                        {
                            cmyk[cmykIndex] = colorBuffer[cmykIndex];
                        }
                    }
                    else if (image.ColorSpace.SplitMenu == PdfColorSpaceType.Gray)
                    {
                        // Unlike in the operator branches, cmyk is reused for every pixel, so C, M
                        // and Y are cleared here. For example, gray 0.25 gives K 0.75, stored as
                        // 191.
                        cmyk[0] = cmyk[1] = cmyk[2] = 0;
                        cmyk[3] = 1 - colorBuffer[0];
                    }
                    buffer[0] = (byte)(cmyk[0] * 255.0d + 0.5d);
                    buffer[1] = (byte)(cmyk[1] * 255.0d + 0.5d);
                    buffer[2] = (byte)(cmyk[2] * 255.0d + 0.5d);
                    buffer[3] = (byte)(cmyk[3] * 255.0d + 0.5d);
                    cmykData.Write(buffer, 0, 4);
                }
            }
            // Writing left the position at the end; rewinding lets the data be read from the
            // start.
            cmykData.Position = 0;
            // A fresh dictionary: only the entries set below are present, so nothing else from the
            // source dictionary carries over.
            PdfCosStream cmykImage = new PdfCosStream();
            cmykImage[PdfNames.Type] = PdfNames.XObject;
            cmykImage[PdfNames.Subtype] = PdfNames.Image;
            cmykImage[PdfNames.Width] = new PdfCosNumber(image.Width);
            cmykImage[PdfNames.Height] = new PdfCosNumber(image.Height);
            cmykImage[PdfNames.ColorSpace] = PdfNames.DeviceCMYK;
            cmykImage[PdfNames.BitsPerComponent] = new PdfCosNumber(8);
            // A stencil mask still fits the new samples, as the soft mask carried over by the
            // caller does; a colour key Mask, in the source's components, becomes a stencil mask.
            cmykImage[PdfNames.Mask] = image.BatchBuildView[PdfNames.Mask] as PdfCosStream ?? PdfConvertToGrayTransform.CreateColorKeyMask(image);
            // For XObjects, the data gets a FlateDecode Filter and is passed through
            // SymbolInvoker.CopyMenuItem. Inline images take the uncompressed branch, because the
            // caller clears their Filter entry.
            if (compress)
            {
                cmykImage[PdfNames.Filter] = PdfNames.FlateDecode;
                cmykImage.InternalStream = SymbolInvoker.CopyMenuItem(cmykData);
            }
            else
            {
                cmykImage.InternalStream = cmykData;
            }
            return cmykImage;
        }

        /// <summary>
        /// Converts a Matte array to four CMYK values with the same SplitMenu rules as the colour
        /// operators, reading the result from colorBuffer.
        /// </summary>
        private PdfCosArray ConvertMatteToCmyk(PdfCosArray matte, PdfColorSpace colorSpace)
        {
            double[] cmyk = new double[4];
            // The array's values, taken through LoadConfig, are the operands passed to
            // ToggleSelection.
            double[] matteColor = matte.LoadConfig();
            colorSpace.ToggleSelection(matteColor, 0, colorBuffer, 0);
            if (colorSpace.SplitMenu == PdfColorSpaceType.Rgb)
            {
                PdfColorUtility.ConvertRgbToCmyk(colorBuffer[0], colorBuffer[1], colorBuffer[2], out cmyk[0], out cmyk[1], out cmyk[2], out cmyk[3]);
            }
            else if (colorSpace.SplitMenu == PdfColorSpaceType.Cmyk)
            {
                for (int index = 0; index < cmyk.Length; index++)
                {
                    cmyk[index] = colorBuffer[index];
                }
            }
            else if (colorSpace.SplitMenu == PdfColorSpaceType.Gray)
            {
                cmyk[0] = cmyk[1] = cmyk[2] = 0;
                cmyk[3] = 1 - colorBuffer[0];
            }
            // The returned array always has four entries, matching the DeviceCMYK samples.
            return new PdfCosArray(cmyk);
        }
    }
}
