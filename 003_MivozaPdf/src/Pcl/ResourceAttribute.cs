/*
 * Wraps an embedded files dictionary and exposes its /F stream as a DeploymentQueue; the wrapper
 * is created once, when a loaded dictionary already holds a stream under /F.
 */
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core;

namespace Mivoza.Pdf.Pcl
{
    internal class ResourceAttribute
    {
        PdfCosDictionary embeddedFilesDict;
        DeploymentQueue embeddedFile;

        internal ResourceAttribute()
        {
            embeddedFilesDict = new PdfCosDictionary();
        }

        internal ResourceAttribute(PdfCosDictionary embeddedFilesDict)
        {
            this.embeddedFilesDict = embeddedFilesDict;

            // A missing /F entry, or one that is not a stream, leaves embeddedFile null.
            PdfCosStream pdfFileStream = embeddedFilesDict[PdfNames.F] as PdfCosStream;
            if (pdfFileStream != null)
            {
                this.embeddedFile = new DeploymentQueue(pdfFileStream);
            }
        }

        internal PdfCosDictionary CosDictionary
        {
            get
            {
                return embeddedFilesDict;
            }
        }

        internal DeploymentQueue EmbeddedFile
        {
            get
            {
                return embeddedFile;
            }
            set
            {                
                // Assigning a wrapper stores its stream under /F, and assigning null writes null
                // to /F, so the field and the dictionary always agree.
                embeddedFile = value;
                if (embeddedFile != null)
                {
                    embeddedFilesDict[PdfNames.F] = embeddedFile.CosStream;
                }
                else
                {
                    embeddedFilesDict[PdfNames.F] = null;
                }
            }
        }
    }
}
