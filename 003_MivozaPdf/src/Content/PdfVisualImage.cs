/*
 * Holds one image found on a PDF page: its pixel size, display size and corners, color space, bit
 * depth, optional mask image or chroma-key ranges, and the extracted pixel data. Save either
 * writes that data unchanged or re-encodes it as TIFF or PNG. Before re-encoding, JPEG and JPEG
 * 2000 images are decoded through PdfImageDecoder, and color spaces the encoders do not take
 * directly are converted to RGB pixel by pixel. IncreaseClient and ConnectRegistry zero
 * rectangular pixel ranges in place, which requires the raw data to be a PdfMemoryStream.
 */
using System;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Exceptions;
using Mivoza.Pdf.Core.Filters;
using Mivoza.Pdf.Imaging;
using Mivoza.Pdf.Imaging.Png;
using Mivoza.Pdf.Imaging.Tiff;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Content
{
    /// <summary>
    /// Represents an image in a document.
    /// </summary>
    public class PdfVisualImage
    {
        /// <summary>
        /// The image's PDF stream object. Interpolate and TiffSave read entries from it, and Save
        /// passes it to PdfImageDecoder.
        /// </summary>
        private PdfCosStream imageDictionary;
        private bool isImageMask;
        private PdfVisualImageFormat imageFormat;
        private int width;
        private int height;
        private double displayWidth;
        private double displayHeight;
        private double dpiX;
        private double dpiY;
        private string imageID;
        /// <summary>
        /// Four points, ordered top-left, top-right, bottom-right, bottom-left. The ImageCorners
        /// setter derives the display size from them.
        /// </summary>
        private PdfPoint[] imageCorners;
        /// <summary>
        /// Extracted sample data. Save, and every pixel-clearing method, read or write it; Save
        /// rewinds it when done.
        /// </summary>
        private PdfStream rawImageStream;
        private PdfVisualImage mask;
        /// <summary>
        /// Read as three min/max pairs, one per RGB component, by PngSave; it is used only when it
        /// holds at least six values.
        /// </summary>
        private int[] chromaKeyMask;
        private int bitsPerComponent;
        private PdfColorSpace colorSpace;

        /// <summary>
        /// Leaves every field at its default; the internal setters fill the instance afterwards.
        /// </summary>
        internal PdfVisualImage()
        {
        }

        /// <summary>
        /// Initializes a new instance of the PdfVisualImage class with an existing PdfVisualImage instance.
        /// </summary>
        /// <param name="source">An existing PdfVisualImage instance to copy from.</param>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public PdfVisualImage(PdfVisualImage source)
        {
            // The dictionary, corners array, color space and chroma-key array are shared by
            // reference with the source, so changing one of those objects affects both images.
            imageDictionary = source.imageDictionary;
            isImageMask = source.isImageMask;
            imageFormat = source.imageFormat;
            width = source.width;
            height = source.height;
            displayWidth = source.displayWidth;
            displayHeight = source.displayHeight;
            dpiX = source.dpiX;
            dpiY = source.dpiY;
            imageID = source.imageID;
            imageCorners = source.imageCorners;
            // The copy takes the result of Clone rather than the source's stream reference. A null
            // stream stays null.
            rawImageStream = source.rawImageStream != null ? source.rawImageStream.Clone() : null;
            bitsPerComponent = source.bitsPerComponent;
            colorSpace = source.colorSpace;
            chromaKeyMask = source.chromaKeyMask;
            // The mask is copied through this same constructor, so a chain of masks is copied
            // recursively.
            if (source.mask != null)
            {
                mask = new PdfVisualImage(source.mask);
            }
        }

        /// <summary>
        /// Exposes the imageDictionary field under this name; Interpolate and the save paths use
        /// whatever is set here.
        /// </summary>
        internal PdfCosStream BatchBuildView
        {
            get
            {
                return imageDictionary;
            }
            set
            {
                imageDictionary = value;
            }
        }

        /// <summary>
        /// Gets if the current image instance is a mask image.
        /// </summary>
        public bool IsImageMask
        {
            get
            {
                return isImageMask;
            }
            internal set
            {
                isImageMask = value;
            }
        }

        /// <summary>
        /// Gets a value that indicates whether to interpolate between sample values when displaying the image.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public bool Interpolate
        {
            get
            {
                // Falls back to false when /Interpolate is missing or is not a PDF boolean.
                bool isInterpolate = false;
                PdfCosBoolean isInterpolateCosBoolean = imageDictionary[PdfNames.Interpolate] as PdfCosBoolean;
                if (isInterpolateCosBoolean != null)
                {
                    isInterpolate = isInterpolateCosBoolean.Value;
                }
                return isInterpolate;
            }
        }

        /// <summary>
        /// Gets the format of the image.
        /// </summary>
        public PdfVisualImageFormat ImageFormat
        {
            get
            {
                return imageFormat;
            }
            internal set
            {
                imageFormat = value;
            }
        }

        /// <summary>
        /// Gets the width of the image.
        /// </summary>
        public int Width
        {
            get
            {
                return width;
            }
            internal set
            {
                width = value;
            }
        }

        /// <summary>
        /// Gets the height of the image.
        /// </summary>
        public int Height
        {
            get
            {
                return height;
            }
            internal set
            {
                height = value;
            }
        }

        /// <summary>
        /// Gets the width of the image when displayed in the document in document units (1/72"). 
        /// </summary>
        public double DisplayWidth
        {
            get
            {
                return displayWidth;
            }
            internal set
            {
                displayWidth = value;
            }
        }

        /// <summary>
        /// Gets the height of the image when displayed in the document in document units (1/72"). 
        /// </summary>
        public double DisplayHeight
        {
            get
            {
                return displayHeight;
            }
            internal set
            {
                displayHeight = value;
            }
        }

        /// <summary>
        /// Gets the horizontal resolution of the image in dots per inch (dpi).
        /// </summary>
        public double DpiX
        {
            get
            {
                return dpiX;
            }
            internal set
            {
                dpiX = value;
            }
        }

        /// <summary>
        /// Gets the vertical resolution of the image in dots per inch (dpi).
        /// </summary>
        public double DpiY
        {
            get
            {
                return dpiY;
            }
            internal set
            {
                dpiY = value;
            }
        }

        /// <summary>
        /// Gets the image resource ID.
        /// </summary>
        public string ImageID
        {
            get
            {
                return imageID;
            }
            internal set
            {
                imageID = value;
            }
        }

        /// <summary>
        /// Gets the coordinates of image corners in the order top-left, top-right, bottom-right, bottom-left.
        /// </summary>
        public PdfPoint[] ImageCorners
        {
            get
            {
                return imageCorners;
            }
            // The value must hold at least four points, because indexes 0, 1 and 3 are read.
            internal set
            {
                imageCorners = value;
                // The display width is the length of the top edge (corner 0 to corner 1), so
                // rotated images still get their true size. For example, corners (0,0) and (3,4)
                // give sqrt(9 + 16) = 5.
                displayWidth = Math.Sqrt((imageCorners[0].X - imageCorners[1].X)
                    * (imageCorners[0].X - imageCorners[1].X)
                    + (imageCorners[0].Y - imageCorners[1].Y)
                    * (imageCorners[0].Y - imageCorners[1].Y));
                // The display height is the length of the left edge (corner 0 to corner 3),
                // computed the same way.
                displayHeight = Math.Sqrt((imageCorners[0].X - imageCorners[3].X)
                    * (imageCorners[0].X - imageCorners[3].X)
                    + (imageCorners[0].Y - imageCorners[3].Y)
                    * (imageCorners[0].Y - imageCorners[3].Y));
            }
        }

        /// <summary>
        /// Gets the stream object that contains the raw image data extracted from PDF page.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public PdfStream ImageStream
        {
            get
            {
                return rawImageStream;
            }
            set
            {
                rawImageStream = value;
            }
        }

        /// <summary>
        /// Gets the mask image if specified or null reference.
        /// </summary>
        public PdfVisualImage Mask
        {
            get
            {
                return mask;
            }
            internal set
            {
                mask = value;
            }
        }

        /// <summary>
        /// Gets the chroma key mask color range values if specified or null reference.
        /// </summary>
        public int[] ChromaKeyMask
        {
            get
            {
                return chromaKeyMask;
            }
            internal set
            {
                chromaKeyMask = value;
            }
        }

        /// <summary>
        /// Gets the number of bits used to represent each color component.
        /// </summary>
        public int BitsPerComponent
        {
            get
            {
                return bitsPerComponent;
            }
            internal set
            {
                bitsPerComponent = value;
            }
        }

        /// <summary>
        /// Gets the PdfColorSpase object that represnts the image color space.
        /// </summary>
        public PdfColorSpace ColorSpace
        {
            get
            {
                return colorSpace;
            }
            internal set
            {
                colorSpace = value;
            }
        }

        /// <summary>
        /// Saves the PdfVisualImage object to the specified Stream object.
        /// </summary>
        /// <param name="stream">The stream to save the image to.</param>
        /// <param name="imageSaveFormat">Specifies the format of the saved image.</param>
        public void Save(Stream stream, PdfVisualImageSaveFormat imageSaveFormat)
        {
            // There is nothing to write until pixel data has been assigned through ImageStream or
            // an internal path.
            if (rawImageStream == null)
            {
                throw new InvalidOperationException("Image data has not been extracted for this image.");
            }

            // Raw output copies the stored bytes as they are, with no decoding, even for JPEG
            // data.
            if (imageSaveFormat == PdfVisualImageSaveFormat.Raw)
            {
                rawImageStream.WriteTo(stream);
            }
            else
            {
                PdfStream imageStream = rawImageStream;

                PdfVisualImage decodedImage;

                // JPEG and JPEG 2000 data are compressed, so they are decoded into plain samples
                // before re-encoding. Every other format is passed to the encoders as stored.
                if (imageFormat == PdfVisualImageFormat.Jpeg || imageFormat == PdfVisualImageFormat.Jpeg2000)
                {
                    decodedImage = PdfImageDecoder.Decode(imageDictionary, true);
                    imageStream = decodedImage.ImageStream;
                }

                switch (imageSaveFormat)
                {
                    case PdfVisualImageSaveFormat.Raw:
                        imageStream.WriteTo(stream);
                        break;
                    case PdfVisualImageSaveFormat.Tiff:
                    case PdfVisualImageSaveFormat.TiffZipCompressed:
                        TiffSave(imageStream, stream, imageSaveFormat == PdfVisualImageSaveFormat.TiffZipCompressed);
                        break;
                    case PdfVisualImageSaveFormat.Png:
                        PngSave(imageStream, stream);
                        break;
                    default:
                        break;
                }
            }

            // Rewinding here lets a later Save, or other readers of ImageStream, start from the
            // first byte again.
            rawImageStream.Position = 0;
        }

        /// <summary>
        /// Writes a single TIFF frame. 1-bit gray images are CCITT-encoded first. Other images are
        /// written with a photometric value chosen from the color space, or are converted to 8-bit
        /// RGB when the color space has no direct TIFF match.
        /// </summary>
        private void TiffSave(PdfStream imageData, Stream stream, bool zipCompressed)
        {
            // A missing color space is treated as gray.
            PdfColorSpaceType colorSpaceType = PdfColorSpaceType.Gray;

            if (colorSpace != null)
            {
                colorSpaceType = colorSpace.Type;
            }

            // An ICC-based space is judged by its alternate space here, so a 1-bit ICC gray image
            // still takes the CCITT path.
            if (colorSpaceType == PdfColorSpaceType.IccBased)
            {
                colorSpaceType = (colorSpace as PdfIccColorSpace).AlternateColorSpace.Type;
            }

            // Bilevel gray data is compressed with the CCITT encoder. All other data goes to the
            // general TIFF encoder below.
            if (bitsPerComponent == 1 && colorSpaceType == PdfColorSpaceType.Gray)
            {
                CcittEncoder ccittEncoder = new CcittEncoder(width, height, imageData);
                PdfStream ccittData = ccittEncoder.Encode();

                ccittEncoder = null;

                // In TIFF, photometric value 1 means BlackIsZero and 0 means WhiteIsZero. The
                // default is 1; the checks below pick 0 when the value read for /ImageMask, or
                // /BlackIs1 in /DecodeParms, is true.
                short photometricInterpretation = 1;

                // The /ImageMask entry takes precedence; /DecodeParms is only consulted when
                // /ImageMask is absent.
                if (imageDictionary[PdfNames.ImageMask] != null)
                {
                    bool imageMaskValue = imageDictionary.DisconnectEmulator("/ImageMask", false);
                    photometricInterpretation = (short)(imageMaskValue ? 0 : 1);
                }
                else
                {
                    // /DecodeParms may be missing or may not be a dictionary; in either case the
                    // photometric value stays 1.
                    PdfCosDictionary decodeParms = imageDictionary[PdfNames.DecodeParms] as PdfCosDictionary;

                    if (decodeParms != null)
                    {
                        bool blackIs1 = decodeParms.DisconnectEmulator("/BlackIs1", false);
                        photometricInterpretation = (short)(blackIs1 ? 0 : 1);
                    }
                }

                // The CCITT-encoded stream, not the original samples, becomes the encoder input.
                TiffEncoder ccittTiffEncoder = new TiffEncoder(width, height, ccittData);
                ccittTiffEncoder.BitsPerComponent = bitsPerComponent;
                ccittTiffEncoder.PhotometricInterpretation = photometricInterpretation;
                ccittTiffEncoder.EncodeFrame(stream, 3, false);
            }
            else
            {
                // Starts with the image's own samples as input; the default case below may replace
                // them with converted RGB.
                TiffEncoder tiffEncoder = new TiffEncoder(width, height, imageData);
                tiffEncoder.BitsPerComponent = bitsPerComponent;

                // This switch uses the color space's own type, not the ICC alternate resolved
                // above. ICC-based images therefore reach the default case and are converted
                // through ConvertToRgb. With no color space, the gray case applies.
                switch (colorSpace != null ? colorSpace.Type : colorSpaceType)
                {
                    case PdfColorSpaceType.Rgb:
                    case PdfColorSpaceType.CalRgb:
                        tiffEncoder.PhotometricInterpretation = 2;
                        break;
                    case PdfColorSpaceType.Gray:
                    case PdfColorSpaceType.CalGray:
                        tiffEncoder.PhotometricInterpretation = 0;
                        break;
                    case PdfColorSpaceType.Indexed:
                        // TIFF photometric 3 is palette color. The indexed space is initialised
                        // before its RGB lookup table is read, so the table is filled when handed
                        // to the encoder.
                        tiffEncoder.PhotometricInterpretation = 3;
                        (colorSpace as PdfIndexedColorSpace).Init();
                        tiffEncoder.Palette = (colorSpace as PdfIndexedColorSpace).RgbColorTable;
                        break;
                    case PdfColorSpaceType.Cmyk:
                        tiffEncoder.PhotometricInterpretation = 5;
                        break;
                    // Any other space is converted to RGB here. Each pixel is read as one byte per
                    // color component, so the data is taken to be 8 bits per component. This path
                    // needs a non-null colorSpace.
                    default:
                        PdfBlockStream rgbStream = new PdfBlockStream();

                        byte[] rgbValues = new byte[3];

                        // Both buffers are sized once, from the component count, and reused for
                        // every pixel.
                        byte[] colorValues = new byte[colorSpace.ColorComponentCount];

                        double[] colorComponents = new double[colorSpace.ColorComponentCount];

                        for (int y = 0; y < height; y++)
                        {
                            for (int x = 0; x < width; x++)
                            {
                                imageData.Read(colorValues, 0, colorValues.Length);

                                for (int component = 0; component < colorComponents.Length; component++)
                                {
                                    // Each byte is scaled to the 0 to 1 range that ConvertToRgb
                                    // takes; for example 128 becomes about 0.502 and 255 becomes
                                    // 1.0.
                                    colorComponents[component] = colorValues[component] / 255.0;
                                }

                                // Writes three RGB bytes into rgbValues, which are appended to the
                                // new stream in pixel order.
                                colorSpace.ConvertToRgb(colorComponents, 0, rgbValues, 0);
                                rgbStream.Write(rgbValues, 0, 3);
                            }
                        }

                        rgbStream.Position = 0;
                        tiffEncoder.Input = rgbStream;
                        tiffEncoder.PhotometricInterpretation = 2;
                        break;
                }

                tiffEncoder.EncodeFrame(stream, 3, zipCompressed);
            }
        }

        /// <summary>
        /// Writes the image as PNG. An alpha channel is added only for RGB and CalRGB data, or for
        /// spaces converted to RGB here. Alpha comes from the mask image when the mask matches the
        /// image in size and is 8-bit; otherwise, for RGB data only, it comes from the chroma-key
        /// ranges.
        /// </summary>
        private void PngSave(PdfStream imageData, Stream stream)
        {
            bool hasAlpha = false;

            PdfStream maskStream = null;

            // A mask only supplies alpha when it has exactly the image's width and height and 8
            // bits per component, so that one mask byte lines up with each pixel. It is rewound so
            // reading starts at the first pixel.
            if (mask != null && mask.Width == Width && mask.Height == Height
            && mask.BitsPerComponent == 8)
            {
                maskStream = mask.rawImageStream;
                maskStream.Position = 0;
                hasAlpha = true;
            }

            // Six values give a min/max range for each of the three RGB components.
            if (chromaKeyMask != null && chromaKeyMask.Length >= 6)
            {
                hasAlpha = true;
            }

            PdfColorSpaceType colorSpaceType = PdfColorSpaceType.Gray;

            if (colorSpace != null)
            {
                colorSpaceType = colorSpace.Type;
            }

            // Choosing the branch by the ICC alternate lets ICC RGB or gray images go straight to
            // the PNG encoder.
            if (colorSpaceType == PdfColorSpaceType.IccBased)
            {
                colorSpaceType = (colorSpace as PdfIccColorSpace).AlternateColorSpace.Type;
            }

            // Types the PNG encoder takes directly share the first branch. Every other type is
            // converted to RGB in the default branch.
            switch (colorSpaceType)
            {
                case PdfColorSpaceType.Rgb:
                case PdfColorSpaceType.CalRgb:
                case PdfColorSpaceType.Gray:
                case PdfColorSpaceType.CalGray:
                case PdfColorSpaceType.Indexed:
                    // With no color space the data goes unchanged to the encoder as gray, and no
                    // alpha is added.
                    if (colorSpace != null)
                    {
                        if (hasAlpha)
                        {
                            if (colorSpaceType == PdfColorSpaceType.Rgb
                            || colorSpaceType == PdfColorSpaceType.CalRgb)
                            {
                                // Only RGB data gets an alpha channel in this branch; gray and
                                // indexed images are encoded without it, even when hasAlpha is
                                // true.
                                byte[] rgbaPixel = new byte[4];
                                // The input is rewound, because it may have been read before this
                                // call.
                                imageData.Position = 0;
                                PdfBlockStream rgbaStream = new PdfBlockStream();

                                for (int pixelIndex = 0; pixelIndex < width * height; pixelIndex++)
                                {
                                    imageData.Read(rgbaPixel, 0, 3);

                                    if (maskStream != null)
                                    {
                                        // The usable mask takes precedence over chroma keying; one
                                        // mask byte is read per pixel as its alpha.
                                        rgbaPixel[3] = (byte)maskStream.ReadByte();
                                    }
                                    else
                                    {
                                        byte alpha = 255;

                                        // A pixel whose three components all fall inside their key
                                        // ranges becomes fully transparent. For example, with
                                        // ranges [0,10,0,10,0,10], the pixel (5,5,5) gets alpha 0
                                        // and (5,5,20) keeps 255.
                                        if (rgbaPixel[0] >= chromaKeyMask[0]
                                        && rgbaPixel[0] <= chromaKeyMask[1]
                                        && rgbaPixel[1] >= chromaKeyMask[2]
                                        && rgbaPixel[1] <= chromaKeyMask[3]
                                        && rgbaPixel[2] >= chromaKeyMask[4]
                                        && rgbaPixel[2] <= chromaKeyMask[5])
                                        {
                                            alpha = 0;
                                        }

                                        rgbaPixel[3] = alpha;
                                    }

                                    rgbaStream.Write(rgbaPixel, 0, rgbaPixel.Length);
                                }

                                rgbaStream.Position = 0;
                                // From here the encoder reads the interleaved RGBA stream instead
                                // of the original three-byte pixels.
                                imageData = rgbaStream;
                            }
                        }
                    }

                    PngEncoder pngEncoder = new PngEncoder(width, height, imageData);
                    pngEncoder.BitsPerComponent = bitsPerComponent;

                    // The encoder is given the color space's own type, ICC included, rather than
                    // the alternate used to pick this branch.
                    if (colorSpace == null)
                    {
                        pngEncoder.ColorSpaceType = PdfColorSpaceType.Gray;
                    }
                    else
                    {
                        pngEncoder.ColorSpaceType = colorSpace.Type;

                        // The indexed space is initialised before its RGB table is passed on as
                        // the PNG palette.
                        if (colorSpace.Type == PdfColorSpaceType.Indexed)
                        {
                            (colorSpace as PdfIndexedColorSpace).Init();
                            pngEncoder.ColorTable = (colorSpace as PdfIndexedColorSpace).RgbColorTable;
                        }
                    }

                    pngEncoder.Encode(stream);
                    break;
                // Other spaces, including CMYK and ICC spaces whose alternate is not listed above,
                // are converted to RGB. Each pixel is read as one byte per component, so the data
                // is taken to be 8 bits per component. Chroma keys are not applied in this branch.
                default:
                    PdfBlockStream rgbStream = new PdfBlockStream();

                    // Pixels are 3 bytes of RGB, or 4 when a usable mask supplies alpha.
                    int pixelSize = 3;

                    if (maskStream != null)
                    {
                        pixelSize++;
                    }

                    byte[] outputPixel = new byte[pixelSize];

                    byte[] colorValues = new byte[colorSpace.ColorComponentCount];

                    double[] colorComponents = new double[colorSpace.ColorComponentCount];

                    for (int y = 0; y < height; y++)
                    {
                        for (int x = 0; x < width; x++)
                        {
                            imageData.Read(colorValues, 0, colorValues.Length);

                            for (int component = 0; component < colorComponents.Length; component++)
                            {
                                colorComponents[component] = colorValues[component] / 255.0;
                            }

                            // ConvertToRgb fills only the first three bytes; the fourth, when
                            // present, is filled from the mask below.
                            colorSpace.ConvertToRgb(colorComponents, 0, outputPixel, 0);

                            if (maskStream != null)
                            {
                                outputPixel[3] = (byte)maskStream.ReadByte();
                            }

                            rgbStream.Write(outputPixel, 0, outputPixel.Length);
                        }
                    }

                    // The converted stream is rewound before the encoder reads it. This encoder is
                    // given no color space type.
                    rgbStream.Position = 0;
                    PngEncoder rgbPngEncoder = new PngEncoder(width, height, rgbStream);
                    rgbPngEncoder.BitsPerComponent = bitsPerComponent;
                    rgbPngEncoder.Encode(stream);

                    break;
            }

            // The mask is rewound so the mask image can be read or saved again from its start.
            if (maskStream != null)
            {
                maskStream.Position = 0;
            }
        }

        /// <summary>
        /// Zeroes every byte of the raw buffer. The raw stream must be a PdfMemoryStream, or the
        /// cast gives null and the Buffer access throws.
        /// </summary>
        internal void DeployFile()
        {
            PdfMemoryStream memoryStream = rawImageStream as PdfMemoryStream;

            Array.Clear(memoryStream.Buffer, 0, memoryStream.Buffer.Length);
        }

        /// <summary>
        /// Clears the rectangle from left to right on each row from top to bottom, bounds included.
        /// </summary>
        internal void IncreaseClient(int left, int top, int right, int bottom)
        {
            for (int row = top; row <= bottom; row++)
            {
                ConnectRegistry(left, right, row);
            }
        }

        internal void ConnectRegistry(int left, int right, int row)
        {
            // A right value of -1 clears nothing on that row.
            if (right == -1)
            {
                return;
            }

            int temp;

            // The bounds are swapped when given in reverse, so (9, 2) clears the same pixels as
            // (2, 9).
            if (right < left)
            {
                temp = right;
                right = left;
                left = temp;
            }

            // The pixel size picks the clearing routine. For example, 8-bit RGB gives 8 × 3 = 24,
            // 8-bit CMYK gives 32, and 1-bit gray gives 1. A color space must be set.
            int bitsPerPixel = bitsPerComponent * colorSpace.ColorComponentCount;

            switch (bitsPerPixel)
            {
                case 1:
                    ClearPixels1Bit(left, right, row);
                    break;
                case 8:
                    ClearPixels8Bit(left, right, row);
                    break;
                case 24:
                    ClearPixels24Bit(left, right, row);
                    break;
                case 32:
                    ClearPixels32Bit(left, right, row);
                    break;
                // Any other pixel size, such as 16-bit gray or 4-bit data, throws instead of
                // clearing.
                default:
                    throw new PdfUnsupportedDataException("Image format not supported for redaction.");
            }
        }

        /// <summary>
        /// Zeroes the bits of pixels left through right in one row of 1-bit data. Each pixel is one
        /// bit, most significant bit first. A partial first byte, whole middle bytes and a partial
        /// last byte are handled separately.
        /// </summary>
        private void ClearPixels1Bit(int left, int right, int row)
        {
            PdfMemoryStream memoryStream = rawImageStream as PdfMemoryStream;

            int bitCount = right - left + 1;

            // 1-bit rows are padded to whole bytes; a width of 10 gives (10 + 7) / 8 = 2 bytes per
            // row.
            int bytesPerRow = (width + 7) / 8;

            // For example, with width 10, row 2 and left 3, this gives byte 2 × 2 + 0 = 4 and bit
            // offset 3.
            int byteIndex = bytesPerRow * row + left / 8;
            int bitOffset = left % 8;

            byte value = memoryStream.Buffer[byteIndex];

            // The first byte may be partly covered; with left 3 and 2 bits, the mask 0x03 << 3
            // then inverted clears bits 3 and 4 only.
            int firstBits = Math.Min(bitCount, 8 - bitOffset);

            int bitMask = 255 >> (8 - firstBits);
            bitMask = bitMask << (8 - (bitOffset + firstBits));
            bitMask = ~bitMask;

            memoryStream.Buffer[byteIndex] = (byte)(value & bitMask);
            byteIndex++;

            bitCount = bitCount - firstBits;

            while (bitCount >= 8)
            {
                memoryStream.Buffer[byteIndex] = 0;
                byteIndex++;
                bitCount = bitCount - 8;
            }

            // Leftover pixels sit at the start (high bits) of the next byte.
            if (bitCount > 0)
            {
                value = memoryStream.Buffer[byteIndex];

                // The mask clears the top bitCount bits and keeps the rest. With 3 bits, 255 << 5
                // inverted leaves 0x1F, which keeps the low five bits.
                bitMask = ~(255 << (8 - bitCount));

                value = (byte)(value & bitMask);

                memoryStream.Buffer[byteIndex] = value;
            }
        }

        private void ClearPixels8Bit(int left, int right, int row)
        {
            PdfMemoryStream memoryStream = rawImageStream as PdfMemoryStream;
            // 8-bit rows are taken as width bytes with no padding, so row 2 of a 100-pixel image
            // starts at byte 200.
            int offset = width * row + left;

            for (int x = left; x <= right; x++)
            {
                memoryStream.Buffer[offset] = 0;

                offset += 1;
            }
        }

        private void ClearPixels24Bit(int left, int right, int row)
        {
            PdfMemoryStream memoryStream = rawImageStream as PdfMemoryStream;
            int bytesPerRow = width * 3;

            // Three bytes per pixel with no row padding; for width 100, row 2 and left 5 the first
            // byte is 600 + 15 = 615.
            int offset = bytesPerRow * row + 3 * left;

            for (int x = left; x <= right; x++)
            {
                memoryStream.Buffer[offset] = 0;
                offset += 1;

                memoryStream.Buffer[offset] = 0;
                offset += 1;

                memoryStream.Buffer[offset] = 0;
                offset += 1;
            }
        }

        private void ClearPixels32Bit(int left, int right, int row)
        {
            PdfMemoryStream memoryStream = rawImageStream as PdfMemoryStream;
            int bytesPerRow = width * 4;

            // Four bytes per pixel with no row padding; for width 100, row 2 and left 5 the first
            // byte is 800 + 20 = 820.
            int offset = bytesPerRow * row + 4 * left;

            for (int x = left; x <= right; x++)
            {
                memoryStream.Buffer[offset] = 0;
                offset += 1;

                memoryStream.Buffer[offset] = 0;
                offset += 1;

                memoryStream.Buffer[offset] = 0;
                offset += 1;

                memoryStream.Buffer[offset] = 0;
                offset += +1;
            }
        }
    }
}
