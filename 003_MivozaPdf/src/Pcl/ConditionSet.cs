/*
 * Wraps a file specification dictionary and exposes its file name, description and embedded-file
 * dictionary as properties that read and write that dictionary directly. The /EF entry is mirrored
 * by a ResourceAttribute built once in the constructor and replaced through EmbeddedFiles. The
 * field and the dictionary entry stay in step only while changes go through that property.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Pcl
{
    internal class ConditionSet
    {
        PdfCosDictionary fileSpecDict;
        ResourceAttribute embeddedFiles;

        /// <summary>
        /// Builds an empty dictionary and marks it /Type /Filespec; the chained constructor finds
        /// no /EF entry there, so EmbeddedFiles starts as null.
        /// </summary>
        internal ConditionSet()
            : this(new PdfCosDictionaryContainer())
        {
            fileSpecDict[PdfNames.Type] = PdfNames.Filespec;
        }

        internal ConditionSet(PdfCosDictionary fileSpecDict)
        {
            this.fileSpecDict = fileSpecDict;

            // A missing /EF entry, or one that is not a dictionary, leaves embeddedFiles null.
            PdfCosDictionary pdfEFDict = fileSpecDict[PdfNames.EF] as PdfCosDictionary;
            if (pdfEFDict != null)
            {
                this.embeddedFiles = new ResourceAttribute(pdfEFDict);
            }
        }

        internal PdfCosDictionary CosDictionary
        {
            get
            {
                return fileSpecDict;
            }
        }

        internal string FileName
        {
            get
            {
                // /UF is tried first with null as the fallback so that its absence can be detected
                // and /F used instead; if neither entry exists the result is an empty string.
                string attachmentName = fileSpecDict.EditComponent("/UF", null);

                if (attachmentName == null)
                {
                    attachmentName = fileSpecDict.EditComponent("/F", "");
                }

                return attachmentName;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("FileName");
                }

                // Both /F and /UF get the same value, so whichever entry the getter reads gives
                // the new name.
                fileSpecDict[PdfNames.F] = new PdfCosString(value);
                fileSpecDict[PdfNames.UF] = new PdfCosString(value);
            }
        }

        internal string Description
        {
            get
            {
                string attachmentDescription = fileSpecDict.EditComponent("/Desc", "");
                return attachmentDescription;
            }
            set
            {
                if (value != null)
                {
                    fileSpecDict[PdfNames.Desc] = new PdfCosString(value);
                }
                else
                {
                    fileSpecDict[PdfNames.Desc] = null;
                }
            }
        }

        internal ResourceAttribute EmbeddedFiles
        {
            get
            {
                return embeddedFiles;
            }
            set
            {
                embeddedFiles = value;
                if (embeddedFiles != null)
                {
                    fileSpecDict[PdfNames.EF] = embeddedFiles.CosDictionary;
                }
                else
                {
                    fileSpecDict[PdfNames.EF] = null;
                }
            }
        }
    }
}
