/*
 * Turns a PDF image stream into a PdfVisualImage. It reads Width, Height, BitsPerComponent,
 * ImageMask and ColorSpace from the dictionary, builds a decode vector and a chroma-key mask, then
 * takes one of two paths. In the first, a rendering context with a plain 8-bit RGB or CMYK DCT
 * image is decoded straight to ARGB. In the second, the filter chain runs through GetData and the
 * raw samples are post-processed. In post-processing, JPX output may get a color space inferred
 * from its byte count and a fourth channel split off as alpha. Raw samples are copied if they
 * share blocks with the source, padded, inverted for masks and remapped through the decode vector.
 * PdfImageDecoderContext lets a caller reuse one byte buffer across calls.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Graphics;
using System.ComponentModel;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Imaging
{
   [EditorBrowsable(EditorBrowsableState.Never)]
   public class PdfImageDecoderContext
   {
      /// <summary>
      /// Starts as an empty array; Decode replaces it with a larger array whenever the decoded data
      /// does not fit, so it grows and is then reused.
      /// </summary>
      private byte[] buffer;
      private bool useBuffer;
      private bool decodeForRendering;
      private bool isNativeJpegSupportAvailable;

      [EditorBrowsable(EditorBrowsableState.Never)]
      public PdfImageDecoderContext()
      {
         this.buffer = new byte[0];
         decodeForRendering = false;
         isNativeJpegSupportAvailable = false;
      }

      [EditorBrowsable(EditorBrowsableState.Never)]
      public byte[] Buffer
      {
         get { return this.buffer; }
         set { this.buffer = value; }
      }

      [EditorBrowsable(EditorBrowsableState.Never)]
      public bool UseBuffer
      {
         get { return this.useBuffer; }
         set { this.useBuffer = value; }
      }

      [EditorBrowsable(EditorBrowsableState.Never)]
      public bool DecodeForRendering
      {
         get { return this.decodeForRendering; }
         set { this.decodeForRendering = value; }
      }

      [EditorBrowsable(EditorBrowsableState.Never)]
      public bool IsNativeJpegSupportAvailable
      {
         get { return this.isNativeJpegSupportAvailable; }
         set { this.isNativeJpegSupportAvailable = value; }
      }
   }

   [EditorBrowsable(EditorBrowsableState.Never)]
   public class PdfImageDecoder
   {
      public PdfImageDecoder()
      {}

      internal static PdfVisualImage Decode(PdfCosStream imageStream, bool forceJpegDecoding)
      {
         // Uses no context and skips Mask and SMask decoding.
         return Decode(imageStream, forceJpegDecoding, false, null);
      }

      [EditorBrowsable(EditorBrowsableState.Never)]
      public static PdfVisualImage Decode(PdfCosStream imageObject, bool forceJpegDecoding, bool decodeMask,
                                          PdfImageDecoderContext context)
      {
         var width = imageObject.RegisterMemory(PdfNames.Width, 0);
         var height = imageObject.RegisterMemory(PdfNames.Height, 0);
         // Width and Height default to 0 when absent, and bits per component defaults to 8.
         var bpc = imageObject.RegisterMemory(PdfNames.BitsPerComponent, 8);
         var numComps = 1;
         bool isMask = imageObject.GetKeyValueAsBool(PdfNames.ImageMask, false);
         // Image masks are forced to 1 bit and skip the ColorSpace entry, so cs stays null and
         // numComps stays 1.
         if (isMask)
            bpc = 1;
         PdfColorSpace cs = null;
         if ((imageObject[PdfNames.ColorSpace] != null) && (isMask == false))
         {
            cs = PdfColorSpace.CreateFromCosColorSpace(imageObject[PdfNames.ColorSpace]);
            numComps = cs.ColorComponentCount;
         }
         
         double[] decodeArray = GetDecodeVector(imageObject, cs, numComps, bpc);
         int[] maskArray = GetChromaKeyMask(imageObject, numComps);

         var format = PdfVisualImageFormat.Raw;
         PdfBlockStream imageData = null;
         PdfArgbStream argbImageData = null;
         PdfBlockStream alphaImageData = null;

         // The product is computed in double so an oversized header cannot wrap around. For
         // example, width 1000, 3 components and 8 bits give (24000 + 7) / 8 = 3000 bytes per row.
         var validDimensions = (width >= 0) && (height >= 0) && (numComps >= 0) && (bpc >= 0) &&
                               (((double)width*numComps*bpc) + 7 < int.MaxValue);
         // Rounds bits up to whole bytes: width 10, 1 component and 1 bit give (10 + 7) / 8 = 2
         // bytes.
         var scanLineWidth = validDimensions ? ((width*numComps*bpc) + 7)/8 : 0;

         // When this fails, imageData stays null and the returned image carries only the
         // dictionary values.
         if (validDimensions && ((long)scanLineWidth*height < int.MaxValue))
         {
            // The ARGB path leaves imageData null, so none of the raw post-processing below runs.
            if ((null != context) && (context.DecodeForRendering == true) && (CanUseArgbData(imageObject)))
            {
               argbImageData = DecodeArgbStream(imageObject, width, height);
            }
            else
            {
               imageData = GetData(imageObject, forceJpegDecoding, ref format, ref width, ref height);
               // Zero-length output is treated as no data.
               if (((null != imageData) && (imageData.Length == 0L)))
               {
                  imageData = null;
               }
               // JPX is detected by substring search in the string EditComponent returns for
               // /Filter.
               if (((null != imageData) && (imageObject.EditComponent("/Filter", "").IndexOf("/JPX") != -1)))
               {
                  if (null == cs)
                  {
                     // The color space is inferred from the byte count: for a 100x50 image, 15000
                     // bytes means RGB and 20000 means CMYK; any other count leaves cs null.
                     if (imageData.Length == ((long)width*height*3))
                     {
                        cs = new PdfRgbColorSpace();
                     }
                     if (imageData.Length == ((long)width*height*4))
                     {
                        cs = new PdfCmykColorSpace();
                     }
                  }
                  else if (cs.Type == PdfColorSpaceType.Indexed)
                  {
                     // An Indexed space is replaced by the same byte-count rule, so the samples
                     // are then treated as direct color.
                     if (imageData.Length == ((long)width*height*3))
                     {
                        cs = new PdfRgbColorSpace();
                     }
                     if (imageData.Length == ((long)width*height*4))
                     {
                        cs = new PdfCmykColorSpace();
                     }
                  }
                  else if ((cs.Type == PdfColorSpaceType.IccBased) || (cs.Type == PdfColorSpaceType.Rgb))
                  {
                     // Applies to a plain RGB space, or to an ICC space whose alternate is RGB; an
                     // ICC space with any other alternate leaves the data untouched.
                     var alternateIsRgb = true;
                     var iccColorSpace = cs as PdfIccColorSpace;
                     if (null != iccColorSpace)
                     {
                        alternateIsRgb = (iccColorSpace.AlternateColorSpace.Type == PdfColorSpaceType.Rgb);
                     }
                     if (alternateIsRgb)
                     {
                        var length = (long)width*height*4;
                        if (imageData.Length == length)
                        {
                           var rgbData = new PdfBlockStream();
                           alphaImageData = new PdfBlockStream();
                           var bytes = new byte[4];
                           // Each 4-byte pixel is split: the first three bytes go to rgbData and
                           // the fourth to alphaImageData.
                           for (var i = 0; i < length; i += 4)
                           {
                              imageData.Read(bytes, 0, 4);
                              rgbData.Write(bytes, 0, 3);
                              alphaImageData.WriteByte(bytes[3]);
                           }
                           alphaImageData.Position = 0L;
                           rgbData.Position = 0L;
                           imageData = rgbData;

                           // The stripped RGB data is kept either way; the alpha channel survives
                           // only when /SMaskInData is 1.
                           var useSMaskInData = imageObject.RegisterMemory("/SMaskInData", 0);
                           if (useSMaskInData != 1)
                           {
                              alphaImageData = null;
                           }
                        }
                     }
                  }
                  // Rebuilt because cs may have changed, using the numComps found earlier; an
                  // Indexed space replaced at 8 bits moves the default range from [0, 255] to [0,
                  // 1].
                  decodeArray = GetDecodeVector(imageObject, cs, numComps, bpc);
               }
               // Only Raw output is post-processed; Jpeg and Jpeg2000 bytes pass through
               // unchanged.
               if ((PdfVisualImageFormat.Raw == format) && (null != imageData))
               {

                  //the undecoded stream and decoded stream will share the same block collection - a very bad thing.
                  if (imageData.Blocks == (imageObject.InternalStream as PdfBlockStream).Blocks)
                  {
                     // Only height * scanLineWidth bytes are copied, so data past that size is
                     // dropped; the steps below then modify the copy, not the source blocks.
                     var tempImageData = new PdfBlockStream();
                     var tempBuffer = new byte[(long)height*scanLineWidth];
                     imageData.Read(tempBuffer, 0, tempBuffer.Length);
                     tempImageData.Write(tempBuffer, 0, tempBuffer.Length);
                     imageData = tempImageData;
                     imageData.Position = 0L;
                  }

                  // Data three times the expected size with a Gray space is averaged down: the
                  // bytes 30, 60 and 90 become 60.
                  if (imageData.Length == ((long)height*scanLineWidth*3))
                  {
                     if ((null != cs) && (cs.Type == PdfColorSpaceType.Gray))
                     {
                        imageData.Position = 0L;
                        var grayImageData = new PdfBlockStream();
                        var bytes = new byte[3];
                        while (imageData.Read(bytes, 0, 3) == 3)
                        {
                           grayImageData.WriteByte((byte) ((bytes[0] + bytes[1] + bytes[2])/3));
                        }
                        imageData = grayImageData;
                        imageData.Position = 0L;
                     }
                  }

                  //ensure minimum image size
                  if (imageData.Length < ((long)height*scanLineWidth))
                  {
                     // Longer data is not truncated; only short data grows.
                     imageData.SetLength((long)height*scanLineWidth);
                  }

                  if (isMask)
                  {
                     // Inverts every byte in place through Blocks, swapping 0 and 1 bits of the
                     // stencil; this bypasses the stream position.
                     for (var i = 0; i < imageData.Blocks.Count; i++)
                     {
                        for (var k = 0; k < imageData.Blocks[i].Length; k++)
                           imageData.Blocks[i][k] = (byte) ~imageData.Blocks[i][k];
                     }
                  }

                  if ((null != cs) && (cs.Type == PdfColorSpaceType.Indexed))
                  {
                     // maxIndex is the largest index for the bit depth: 255 for 8 bits, 15 for 4
                     // bits.
                     ApplyDecodeVectorOnIndexed(imageData, decodeArray, (1 << bpc) - 1);
                  }
                  else
                  {
                     // Every non-Indexed case goes here, including a null cs such as an image
                     // mask's.
                     ApplyDecodeVectorOnUniversalColorSpaces(imageData, decodeArray, numComps);
                  }
               }
            }
         }
         var image = new PdfVisualImage {BatchBuildView = imageObject, ImageFormat = format};
         if (null != imageData)
         {
            // Data of int.MaxValue bytes or more gets no ImageStream.
            if (imageData.Length < int.MaxValue)
            {
               // With UseBuffer set, the context buffer is filled through CopyToBuffer when large
               // enough; otherwise a new array is made and stored back into the context. Without
               // UseBuffer, ToArray already has the exact length, so the replacement branch that
               // touches context is never taken.
               var useBuffer = (null != context) && context.UseBuffer;
               var buffer = useBuffer ? context.Buffer : imageData.ToArray();
               if (buffer.Length < imageData.Length)
               {
                  buffer = imageData.ToArray();
                  context.Buffer = buffer;
               }
               else if (true == useBuffer)
               {
                  imageData.CopyToBuffer(buffer);
               }

               image.ImageStream = new PdfMemoryStream(buffer);
            }
         }
         // These fields are set even when no sample data was produced.
         image.BitsPerComponent = bpc;
         image.ColorSpace = cs;
         image.Width = width;
         image.Height = height;
         image.IsImageMask = isMask;
         image.ChromaKeyMask = maskArray;

         if (null != argbImageData)
         {
            // The ARGB stream replaces any ImageStream and forces an RGB color space, even for a
            // CMYK source.
            image.ImageStream = argbImageData;
            image.ColorSpace = new PdfRgbColorSpace();
         }

         if (decodeMask)
         {
            // A Mask stream is preferred; a Mask array (chroma key) is not a stream, so it falls
            // through to SMask.
            PdfCosStream maskCosObject = imageObject[PdfNames.Mask] as PdfCosStream;

            if (maskCosObject == null)
            {
               maskCosObject = imageObject[PdfNames.SMask] as PdfCosStream;
            }

            if (maskCosObject != null)
            {
               // Recursion forces JPEG decoding to raw and uses no context, so a mask's own Mask
               // or SMask is not decoded.
               image.Mask = Decode(maskCosObject, true, false, null);
            }
         }

         // The JPX alpha channel replaces any mask decoded above.
         if (alphaImageData != null)
         {
            var alpha = new PdfVisualImage
                           {
                              BatchBuildView = imageObject,
                              ImageStream = alphaImageData,
                              BitsPerComponent = 8,
                              ColorSpace = new PdfGrayColorSpace(),
                              Width = width,
                              Height = height
                           };
            image.Mask = alpha;
         }

         return image;

      }

      /// <summary>
      /// Runs the filter chain on a clone of the stream. It reports the result format through
      /// imageFormat and lets the filter decoder update the width and height.
      /// </summary>
      private static PdfBlockStream GetData(PdfCosStream imageObject, bool forceJpegDecoding, ref PdfVisualImageFormat imageFormat, 
                                              ref int actualWidth, ref int actualHeight)
      {
         PdfStream imgStream = imageObject.InternalStream.Clone();
         
         // Without ToggleForm, decoding starts at 0. With it, the clone takes the source's current
         // position before decoding, and the source then takes the clone's position afterward.
         if (!imageObject.ToggleForm)
         {
            imgStream.Position = 0;
         }

         // Filter may be a single name or an array; both become an array, and a missing entry
         // becomes an empty one.
         PdfCosArray filters = imageObject[PdfNames.Filter] as PdfCosArray;

         if (filters == null)
         {
            filters = new PdfCosArray();
            PdfCosName f1 = imageObject[PdfNames.Filter] as PdfCosName;

            if (f1 != null)
            {
               filters.Add(f1);
            }
         }

         PdfCosArray decodes = imageObject[PdfNames.DecodeParms] as PdfCosArray;

         if (decodes == null)
         {
            PdfCosDictionary decode = imageObject[PdfNames.DecodeParms] as PdfCosDictionary;
            if (decode != null)
            {
               decodes = new PdfCosArray();
               decodes.Add(decode);
            }
         }
         else
         {
            // The array is copied so that entries assigned below do not change the source array;
            // the dictionaries inside are still shared.
            PdfCosArray clone = new PdfCosArray();

            for (int i = 0; i < decodes.Length; i++)
            {
               clone.Add(decodes[i]);
            }

            decodes = clone;
         }

         if (decodes == null)
         {
            decodes = new PdfCosArray();
         }

         // Pads with nulls so decodes[i] exists for every filter: 2 filters and 1 parameter
         // dictionary give [dict, null, null].
         for (int i = 0; i < filters.Length; i++)
         {
            decodes.Add(PdfCosNull.EnableComponent);
         }

         for (int i = 0; i < filters.Length; ++i)
         {
            string filterName = (filters[i] as PdfCosName).Value;
            if (filterName == "/DCTDecode" || filterName == "/DCT")
            {
               // DCT filters receive the image stream itself as their parameter.
               decodes[i] = imageObject;
               // The format reflects the last JPEG-family filter in the chain; forceJpegDecoding
               // keeps it Raw.
               imageFormat = forceJpegDecoding ? PdfVisualImageFormat.Raw : PdfVisualImageFormat.Jpeg;
            }
            else
            if (filterName == "/JPXDecode" || filterName == "/JPX")
            {
               imageFormat = forceJpegDecoding ? PdfVisualImageFormat.Raw : PdfVisualImageFormat.Jpeg2000;
            }
            else
            if (filterName == "/CCITTFaxDecode" || filterName == "/CCF")
            {
               PdfCosDictionary decodeParms = decodes[i] as PdfCosDictionary;
               if (decodeParms != null)
               {
                  // Copies the image Height into the CCITT parameter dictionary, which changes
                  // that shared dictionary.
                  decodeParms[PdfNames.Height] = imageObject[PdfNames.Height];
               }
            }
         }

         if (imageObject.ToggleForm)
         {
            imgStream.Position = imageObject.InternalStream.Position;
         }

         PdfBlockStream imageData = new PdfBlockStream();

         PdfFilterDecoder.DecodeStream(imgStream, filters, decodes, forceJpegDecoding,
                                       imageObject.ToggleForm, ref imageData, ref actualWidth, ref actualHeight);

         if (imageObject.ToggleForm)
         {
            imageObject.InternalStream.Position = imgStream.Position;
         }

         return imageData;
      }

      private static double[] GetDecodeVector(PdfCosStream imageObject, PdfColorSpace cs, int numComps, int bpc)
      {
         // Two slots per component for up to 32 components; unused slots stay 0.
         double[] decodeArray = new double[2 * 32]; // 32 comps max
         PdfCosArray decodeCos = imageObject[PdfNames.Decode] as PdfCosArray;
         if (null != decodeCos)
         {
            double[] userDecodeArray = decodeCos.LoadConfig();
            // A user Decode array is cut to 2 * numComps values, and a shorter one leaves zeros
            // after it.
            int length = Math.Min(numComps * 2, userDecodeArray.Length);

            for (int i = 0; i < length; ++i)
            {
               decodeArray[i] = userDecodeArray[i];
            }
         }
         else
         {
            // The default range is [0, 1] per component, or [0, 2^bpc - 1] for Indexed, so 8 bits
            // give [0, 255].
            double decodeStepCoef = (null != cs && cs.Type == PdfColorSpaceType.Indexed) ? (1 << bpc) - 1 : 1;
            for (int i = 0; i < numComps * 2; ++i)
            {
               decodeArray[i] = (((i & 1) == 1)) ? decodeStepCoef : 0;
            }
         }

         return decodeArray;
      }

      private static int[] GetChromaKeyMask(PdfCosStream imageObject, int numComps)
      {
         int[] maskArray = null;
         // Returns null when Mask is absent or is a stream rather than an array.
         PdfCosArray /*of numbers*/ maskCos = imageObject[PdfNames.Mask] as PdfCosArray;
         if (null != maskCos)
         {
            int[] userMaskArray = maskCos.DisableClient();
            int length = Math.Min(userMaskArray.Length, numComps * 2);
            // The result always has 2 * numComps entries: 3 components with [10, 20] give [10, 20,
            // 0, 0, 0, 0].
            maskArray = new int[numComps * 2];
            for (int i = 0; i < length; ++i)
            {
               maskArray[i] = userMaskArray[i];
            }
         }
         return maskArray;
      }

      private static void ApplyDecodeVectorOnIndexed(PdfBlockStream imageData, double[] decodeArray, int maxIndex)
      {
         int offset = 0;
         int scale = 0;
         // Fixed point with 8 fraction bits; the cast truncates each bound before scaling.
         int decodeMin = (int)decodeArray[0] * 256;
         int decodeMax = (int)decodeArray[1] * 256;
         offset = decodeMin;
         // With Decode [255, 0] and maxIndex 255, scale = -65280 / 255 = -256, so byte 10 maps to
         // (65280 - 2560) >> 8 = 245.
         scale = (decodeMax - decodeMin) / maxIndex;

         // The default [0, maxIndex] range is the identity, so the loop is skipped.
         if (decodeMin != 0 || decodeMax != maxIndex * 256)
         {
            for (int i = 0; i < imageData.Blocks.Count; i++)
            {
               for (int k = 0; k < imageData.Blocks[i].Length; k++)
               {
                  imageData.Blocks[i][k] = (byte)((offset + (((imageData.Blocks[i][k] << 8) * scale) >> 8)) >> 8);
               }
            }
         }
      }

      private static void ApplyDecodeVectorOnUniversalColorSpaces(PdfBlockStream imageData,
                                                                  double[] decodeArray, int numComps)
      {
         // decodeHigh holds each component's scaled minimum and decodeLow its span; 32 slots match
         // the decode vector's limit.
         int[] decodeHigh = new int[32];
         int[] decodeLow = new int[32];
         bool toTransform = false;

         // prepare arrays
         for (int i = 0; i < numComps; ++i)
         {
            // Decode [0, 1] gives 0 and 255 (identity), while [1, 0] gives a minimum of 255 and a
            // span of -255.
            int decodeMin = (int)(decodeArray[i * 2] * 255);
            int decodeMax = (int)(decodeArray[i * 2 + 1] * 255);

            decodeHigh[i] = decodeMin;
            decodeLow[i] = decodeMax - decodeMin;

            toTransform = toTransform || !(decodeMin == 0 && decodeMax == 255);
         }

         if (toTransform)
         {
            int color = 0;

            long oldPos = imageData.Position;
            // Each byte is read with Peek and replaced through WriteByte; components cycle 0 to
            // numComps - 1 across consecutive bytes.
            while (imageData.Peek() != -1)
            {
               for (int i = 0; i < numComps; ++i)
               {
                  color = imageData.Peek();
                  color = decodeHigh[i] + PdfColorMath.Multiply(color, decodeLow[i]);
                  // Only results above 255 are clamped.
                  if (color > 255)
                  {
                     color = 255;
                  }

                  imageData.WriteByte((byte)color);
               }
            }

            // Restores the position the walk started from.
            imageData.Position = oldPos;
         }
      }

      private static PdfArgbStream DecodeArgbStream(PdfCosStream imageObject, int width, int height)
      {
         // Sized for width * height pixels.
         PdfArgbStream stream = new PdfArgbStream(width * height);

         // Rewinds the source stream itself, not a clone, so its position changes for later
         // readers.
         imageObject.InternalStream.Position = 0;

         PdfJpegDecoder encoder = new PdfJpegDecoder(imageObject);
         encoder.ApplyTransform = false;
         encoder.Decode(imageObject.InternalStream, stream, true, false);

         return stream;
      }

      private static bool CanUseArgbData(PdfCosStream imageObject)
      {
         // Bits per component defaults to 0 here, so a missing entry rules out the ARGB path.
         int bpc = imageObject.RegisterMemory(PdfNames.BitsPerComponent, 0);
         string cs = imageObject.GetKeyValueAsString(PdfNames.ColorSpace, "");
         PdfCosArray filters = imageObject[PdfNames.Filter] as PdfCosArray;
         PdfCosArray decodes = imageObject[PdfNames.Decode] as PdfCosArray;


         bool jpegFilter = false;
         if (filters == null)
         {
            PdfCosName f1 = imageObject[PdfNames.Filter] as PdfCosName;

            if (f1 != null)
            {
               filters = new PdfCosArray();
               filters.Add(f1);
            }
         }

         // Exactly one filter is required, and it must be named /DCTDecode; the /DCT abbreviation
         // is not accepted.
         if ((null != filters) && (filters.Length == 1))
         {
            PdfCosName filter = filters[0] as PdfCosName;
            jpegFilter = (filter.Value == "/DCTDecode");
         }

         bool decodeValues = (decodes == null);
         // True only for 8-bit DeviceRGB or DeviceCMYK named spaces with a DCT filter and no
         // Decode array.
         if ((bpc == 8) && (cs == "/DeviceRGB" || cs == "/DeviceCMYK") && (jpegFilter))
         {
            return decodeValues;
         }

         return false;
      }
   }
}
