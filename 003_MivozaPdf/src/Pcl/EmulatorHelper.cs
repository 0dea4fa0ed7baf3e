/*
 * Prepares and runs a JPEG decode for one image. The constructor reads the image dictionary once.
 * It decides whether the colour space is CMYK and takes /Height, which defaults to -1.
 * AllocateDrive later passes both values to a JpegHeaderReader over the encoded stream, and that
 * reader writes the decoded result to the destination.
 */
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Pcl
{
    internal class EmulatorHelper
    {
        private PdfCosDictionary currentUserData;
        private bool nameID;
        private int keywordsCount;
        private bool timerCount;

        internal EmulatorHelper(PdfCosDictionary currentUserData)
        {
            this.currentUserData = currentUserData;
            // With no dictionary the CMYK flag stays false and the height stays 0.
            if (this.currentUserData != null)
            {
                this.nameID = GenerateBitmap(this.currentUserData);
                this.keywordsCount = this.currentUserData.RegisterMemory(PdfNames.Height, -1);
            }
        }

        internal bool DetachAspect
        {
            get
            {
                return timerCount;
            }
            set
            {
                timerCount = value;
            }
        }

        private bool GenerateBitmap(PdfCosDictionary currentUserData)
        {
            bool useCMYK = false;
            PdfCosName currentColorSpace = currentUserData[PdfNames.ColorSpace] as PdfCosName;
            if (currentColorSpace != null)
            {
                // Both the device name and the short inline-image name count as CMYK.
                useCMYK = currentColorSpace.Value == "/DeviceCMYK" || currentColorSpace.Value == "/CMYK";
            }
            else
            {
                PdfCosArray colorSpaceArray = currentUserData[PdfNames.ColorSpace] as PdfCosArray;
                if (colorSpaceArray != null && colorSpaceArray.Length > 0)
                {
                    currentColorSpace = colorSpaceArray[0] as PdfCosName;
                    if (currentColorSpace != null && currentColorSpace.Value == "/ICCBased")
                    {
                        PdfCosStream iccProfile = colorSpaceArray[1] as PdfCosStream;

                        if (iccProfile != null)
                        {
                            // An ICC profile counts as CMYK only when its /N is 4; a missing /N
                            // reads as 0, so it does not.
                            useCMYK = iccProfile.RegisterMemory(PdfNames.N, 0) == 4;
                        }
                    }
                }
            }
            return useCMYK;
        }

        internal void AllocateDrive(Stream currentUserData, PdfStream nameID, bool keywordsCount, bool timerCount)
        {
            JpegHeaderReader element = new JpegHeaderReader(currentUserData);
            // The header reader is given the CMYK flag and height before it decodes into nameID.
            element.ClonePciture(this.nameID, this.keywordsCount);
            element.DeleteEmulator(nameID, keywordsCount);
        }
    }
}
