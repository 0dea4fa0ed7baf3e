using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// Represents a file attachment annotation: an icon on the page holding an embedded file (/FS).
    /// </summary>
    public class PdfFileAttachmentAnnotation : PdfMarkupAnnotation
    {
        private ConditionSet fileSpecification;

        /// <summary>
        /// Initializes a new instance of the PdfFileAttachmentAnnotation class.
        /// </summary>
        public PdfFileAttachmentAnnotation()
        {
            OpenBookmark[PdfNames.Subtype] = new PdfCosName("/FileAttachment");
            annotationType = PdfAnnotationType.FileAttachment;
        }

        internal PdfFileAttachmentAnnotation(PdfCosDictionary dictionary)
            : base(dictionary)
        {
            annotationType = PdfAnnotationType.FileAttachment;

            PdfCosDictionary fileDictionary = dictionary[PdfNames.FS] as PdfCosDictionary;
            if (fileDictionary != null)
            {
                fileSpecification = new ConditionSet(fileDictionary);
            }
        }

        /// <summary>
        /// Gets or sets the icon name (/Name): PushPin, Paperclip, Graph or Tag.
        /// </summary>
        public string IconName
        {
            get
            {
                return AspectContext.GenerateBitmap(OpenBookmark.EditComponent("/Name", "/PushPin").Substring(1));
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("IconName");
                }

                OpenBookmark[PdfNames.Name] = new PdfCosName(AspectContext.DetachAspect("/" + value, true));
            }
        }

        /// <summary>
        /// Gets or sets the name of the attached file.
        /// </summary>
        public string FileName
        {
            get { return fileSpecification != null ? fileSpecification.FileName : null; }
            set { FileSpecification.FileName = value; }
        }

        /// <summary>
        /// Gets or sets the content of the attached file.
        /// </summary>
        public byte[] Payload
        {
            get
            {
                return fileSpecification != null && fileSpecification.EmbeddedFiles != null && fileSpecification.EmbeddedFiles.EmbeddedFile != null
                    ? fileSpecification.EmbeddedFiles.EmbeddedFile.FileData : null;
            }
            set
            {
                ConditionSet specification = FileSpecification;
                if (specification.EmbeddedFiles == null)
                {
                    specification.EmbeddedFiles = new ResourceAttribute();
                }

                if (specification.EmbeddedFiles.EmbeddedFile == null)
                {
                    specification.EmbeddedFiles.EmbeddedFile = new DeploymentQueue();
                }

                specification.EmbeddedFiles.EmbeddedFile.FileData = value;
            }
        }

        /// <summary>
        /// Gets or sets the icon color (/C).
        /// </summary>
        public PdfColor Color
        {
            get { return AnnotationColor.Read(OpenBookmark[PdfNames.C] as PdfCosArray); }
            set { OpenBookmark[PdfNames.C] = AnnotationColor.Write(value, "Color"); }
        }

        private ConditionSet FileSpecification
        {
            get
            {
                if (fileSpecification == null)
                {
                    fileSpecification = new ConditionSet();
                    OpenBookmark[PdfNames.FS] = fileSpecification.CosDictionary;
                }

                return fileSpecification;
            }
        }
    }
}
