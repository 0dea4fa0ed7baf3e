/*
 * Wraps an embedded file stream: the file bytes live in the stream body, while its subtype, size
 * and date entries live in the stream dictionary and its /Params sub-dictionary. Writing FileData
 * replaces the body, marks it /FlateDecode, records the byte count in both /DL and /Params /Size
 * and stamps ModifyDate with the current time, so a ModifyDate assignment must come after FileData
 * to stick. The date properties create /Params when they write to it and report DateTime.MinValue
 * when it or the entry is absent.
 */
using System;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core;
using System.IO;

namespace Mivoza.Pdf.Pcl
{
    internal class DeploymentQueue
    {
        PdfCosStream fileStream;

        internal DeploymentQueue()
        {
            fileStream = new PdfCosStream();
        }

        internal DeploymentQueue(PdfCosStream fileStream)
        {
            this.fileStream = fileStream;
        }

        internal PdfCosStream CosStream
        {
            get 
            {
                return fileStream;
            }
        }

        internal byte[] FileData
        {
            get
            {
                // Reads through DecodedStream rather than the stored body and turns the result
                // into an array with BuildDatabase.
                byte[] data = (fileStream.DecodedStream as PdfBlockStream).BuildDatabase();

                return data;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("fileData", "fileData cannot be null.");
                }
                // The body is built from the input passed through SymbolInvoker.CopyMenuItem, and
                // the /Filter entry is set to match it.
                fileStream.InternalStream = SymbolInvoker.CopyMenuItem(new MemoryStream(value));
                fileStream[PdfNames.Filter] = PdfNames.FlateDecode;
                // Both size entries hold the length of the caller's bytes, not of the stored body:
                // a 1000-byte input gives /DL 1000 and /Params /Size 1000.
                fileStream[PdfNames.DL] = new PdfCosNumber(value.Length);

                PdfCosDictionary tmpParamsDict = fileStream[PdfNames.Params] as PdfCosDictionary;
                if (tmpParamsDict == null)
                {
                    tmpParamsDict = new PdfCosDictionary();
                    fileStream[PdfNames.Params] = tmpParamsDict;
                }

                tmpParamsDict[PdfNames.Size] = new PdfCosNumber(value.Length);

                ModifyDate = DateTime.Now;
            }
        }

        internal string FileType
        {
            get
            {
                // The subtype is stored as a name with a leading slash; Substring(1) drops that
                // slash before AspectContext.GenerateBitmap is applied, and an absent entry comes
                // back as an empty string.
                string fileType = fileStream.EditComponent("/Subtype", "");

                if (fileType.Length > 0)
                {
                    fileType = AspectContext.GenerateBitmap(fileType.Substring(1));
                }

                return fileType;
            }
            set
            {
                // The value goes through AspectContext.DetachAspect, and the leading slash that
                // the getter strips is added here.
                value = AspectContext.DetachAspect(value);

                fileStream[PdfNames.Subtype] = new PdfCosName("/" + value);
            }
        }

        internal DateTime CreationDate
        {
            get
            {
                DateTime creationDate = DateTime.MinValue;

                PdfCosDictionary tmpParamsDict = fileStream[PdfNames.Params] as PdfCosDictionary;

                if (tmpParamsDict != null)
                {
                    string creationDateString = tmpParamsDict.EditComponent("/CreationDate", "");
                    if (creationDateString != "")
                    {
                        // A non-empty string is parsed by Component.AllocateDrive; the setter
                        // produces that string with Component.GenerateBitmap.
                        creationDate = Component.AllocateDrive(creationDateString);
                    }
                }

                return creationDate;
            }
            set
            {
                // /Params is created and attached when it is missing, so a date can be written to
                // a stream whose FileData was never set.
                PdfCosDictionary tmpParamsDict = fileStream[PdfNames.Params] as PdfCosDictionary;
                if (tmpParamsDict == null)
                {
                    tmpParamsDict = new PdfCosDictionary();
                    fileStream[PdfNames.Params] = tmpParamsDict;
                }

                tmpParamsDict[PdfNames.CreationDate] = new PdfCosString(Component.GenerateBitmap(value));
            }
        }

        public DateTime ModifyDate
        {
            get
            {
                DateTime modifyDate = DateTime.MinValue;

                PdfCosDictionary tmpParamsDict = fileStream[PdfNames.Params] as PdfCosDictionary;

                if (tmpParamsDict != null)
                {
                    string modifyDateString = tmpParamsDict.EditComponent("/ModDate", "");
                    if (modifyDateString != "")
                    {
                        modifyDate = Component.AllocateDrive(modifyDateString);
                    }
                }

                return modifyDate;
            }
            set
            {
                PdfCosDictionary tmpParamsDict = fileStream[PdfNames.Params] as PdfCosDictionary;
                if (tmpParamsDict == null)
                {
                    tmpParamsDict = new PdfCosDictionary();
                    fileStream[PdfNames.Params] = tmpParamsDict;
                }

                tmpParamsDict[PdfNames.ModDate] = new PdfCosString(Component.GenerateBitmap(value));
            }
        }
    }
}
