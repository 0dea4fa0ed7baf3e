using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Portfolios
{
    /// <summary>
    /// Represents a collection item.  Can contain a separate document and a set of attributes (file data). A collection item is not limited to referring to an entire document, it may refer to individual components such as images. 
    /// </summary>
    public class PdfPortfolioItem
    {
        private ConditionSet m_embeddedFile;
        private PdfCosString m_fileName;
        private PdfPortfolioItemAttributes m_attributes;
        private PdfPortfolioFolder m_folder;
        /// <summary>
        /// Initialize a new instance of the PdfPortfolioItem class. 
        /// </summary>
        public PdfPortfolioItem()
        {
            DeploymentQueue parameters = new DeploymentQueue();
            ResourceAttribute fileData = new ResourceAttribute();
            fileData.EmbeddedFile = parameters;
            // A new item always starts with the full chain of specification, embedded file and
            // parameters, so the getters below have something to read.
            this.m_embeddedFile = new ConditionSet();
            this.m_embeddedFile.EmbeddedFiles = fileData;

            this.m_fileName = new PdfCosString();
            DateTime now = DateTime.Now;
            this.CreationDate = now;
            this.ModifyDate = now;
        }

        /// <summary>
        /// Wraps an existing file specification. Creation and modification dates are set to now
        /// only when the embedded parameters do not already hold them.
        /// </summary>
        internal PdfPortfolioItem(PdfCosDictionary itemData)
        {
            this.m_fileName = new PdfCosString();
            this.m_embeddedFile = new ConditionSet(itemData);

            // Attributes are read only from the /CI entry of the specification dictionary that is
            // passed in.
            PdfCosDictionary attributesData = itemData[PdfNames.CI] as PdfCosDictionary;
            if (attributesData != null)
            {
                m_attributes = new PdfPortfolioItemAttributes(attributesData);
            }

            DateTime now = DateTime.Now;
            if (this.CreationDate == DateTime.MinValue)
            {
                this.CreationDate = now;
            }
            if (this.ModifyDate == DateTime.MinValue)
            {
                this.ModifyDate = now;
            }
        }

        /// <summary>
        /// The parameterless constructor runs first, so Payload assigns into a structure that is
        /// already built.
        /// </summary>
        internal PdfPortfolioItem(byte[] data)
            : this()
        {
            this.Payload = data;
        }

        internal ConditionSet DetachAspect
        {
            get
            {
                return this.m_embeddedFile;
            }
            set
            {
                this.m_embeddedFile = value;
            }
        }

        internal PdfCosString GenerateBitmap
        {
            get
            {
                return this.m_fileName;
            }
            set
            {
                this.m_fileName = value;
            }
        }

        /// <summary>
        /// Gets the file data.
        /// </summary>
        public byte[] Payload
        {
            get
            {
                byte[] data = null;
                // Returns null when any link in the chain is missing, instead of throwing.
                if (this.m_embeddedFile != null && this.m_embeddedFile.EmbeddedFiles != null && this.m_embeddedFile.EmbeddedFiles.EmbeddedFile != null)
                {
                    data = this.m_embeddedFile.EmbeddedFiles.EmbeddedFile.FileData;
                }
                return data;
            }

            set
            {
                // An empty array is accepted; only null is rejected.
                if (value == null)
                {
                    throw new ArgumentNullException("Data");
                }
                // Missing parts of the chain are created in order from the outside in, so each
                // step has a parent object to attach to.
                if (this.m_embeddedFile == null)
                {
                    this.m_embeddedFile = new ConditionSet();
                }
                if (this.m_embeddedFile.EmbeddedFiles == null)
                {
                    this.m_embeddedFile.EmbeddedFiles = new ResourceAttribute();
                }
                if (this.m_embeddedFile.EmbeddedFiles.EmbeddedFile == null)
                {
                    this.m_embeddedFile.EmbeddedFiles.EmbeddedFile = new DeploymentQueue();
                }

                this.m_embeddedFile.EmbeddedFiles.EmbeddedFile.FileData = value;

                // Setting the data also resets both embedded dates to now, replacing any
                // CreationDate set earlier.
                this.m_embeddedFile.EmbeddedFiles.EmbeddedFile.CreationDate = DateTime.Now;
                this.m_embeddedFile.EmbeddedFiles.EmbeddedFile.ModifyDate = DateTime.Now;
            }
        }

        /// <summary>
        /// Gets and sets a text string representing the name of the file.
        /// </summary>
        public string FileName
        {
            get
            {
                return this.m_embeddedFile.FileName;
            }

            set
            {
                // The new name is written to both the specification and the separate m_fileName
                // string, so the two stay equal.
                if (value != this.FileName)
                {
                    this.m_embeddedFile.FileName = value;
                    this.m_fileName.Value = value;
                }
            }
        }

        /// <summary>
        /// Gets and sets a string representing the MIME type of the resource.
        /// </summary>
        public string MimeType
        {
            get
            {
                string mimeType = null;
                if (this.m_embeddedFile != null && this.m_embeddedFile.EmbeddedFiles != null && this.m_embeddedFile.EmbeddedFiles.EmbeddedFile != null)
                {
                    mimeType = this.m_embeddedFile.EmbeddedFiles.EmbeddedFile.FileType;
                }
                return mimeType;
            }

            set
            {
                if (this.m_embeddedFile == null)
                {
                    this.m_embeddedFile = new ConditionSet();
                }
                if (this.m_embeddedFile.EmbeddedFiles == null)
                {
                    this.m_embeddedFile.EmbeddedFiles = new ResourceAttribute();
                }
                if (this.m_embeddedFile.EmbeddedFiles.EmbeddedFile == null)
                {
                    this.m_embeddedFile.EmbeddedFiles.EmbeddedFile = new DeploymentQueue();
                }
                // A null MIME type is passed through unchanged; the modify date still updates.
                this.m_embeddedFile.EmbeddedFiles.EmbeddedFile.FileType = value;
                this.m_embeddedFile.EmbeddedFiles.EmbeddedFile.ModifyDate = DateTime.Now;
            }
        }
        /// <summary>
        /// Gets and sets a text string representing the description of the collection item.
        /// </summary>
        public string Description
        {
            get
            {
                // Unlike the getters above, this one does not check m_embeddedFile for null.
                return this.m_embeddedFile.Description;
            }

            set
            {
                this.m_embeddedFile.Description = value;
                // A description change counts as a modification, so the embedded ModifyDate is set
                // to now.
                this.ModifyDate = DateTime.Now;
            }
        }

        /// <summary>
        /// Gets or sets the date and time the resource was created. If not set returns DateTime.MinValue.
        /// </summary>
        public DateTime CreationDate
        {
            get
            {
                // DateTime.MinValue means no embedded parameters exist, not that the date is
                // known.
                DateTime creationDate = DateTime.MinValue;
                if (this.m_embeddedFile != null && this.m_embeddedFile.EmbeddedFiles != null && this.m_embeddedFile.EmbeddedFiles.EmbeddedFile != null)
                {
                    creationDate = this.m_embeddedFile.EmbeddedFiles.EmbeddedFile.CreationDate;
                }
                return creationDate;
            }

            set
            {
                if (this.m_embeddedFile == null)
                {
                    this.m_embeddedFile = new ConditionSet();
                }
                if (this.m_embeddedFile.EmbeddedFiles == null)
                {
                    this.m_embeddedFile.EmbeddedFiles = new ResourceAttribute();
                }
                if (this.m_embeddedFile.EmbeddedFiles.EmbeddedFile == null)
                {
                    this.m_embeddedFile.EmbeddedFiles.EmbeddedFile = new DeploymentQueue();
                }
                this.m_embeddedFile.EmbeddedFiles.EmbeddedFile.CreationDate = value;
            }
        }

        /// <summary>
        /// Gets or sets the date and time the resource was last modified. If not set returns DateTime.MinValue.
        /// </summary>
        public DateTime ModifyDate
        {
            get
            {
                DateTime modifyDate = DateTime.MinValue;
                if (this.m_embeddedFile != null && this.m_embeddedFile.EmbeddedFiles != null && this.m_embeddedFile.EmbeddedFiles.EmbeddedFile != null)
                {
                    modifyDate = this.m_embeddedFile.EmbeddedFiles.EmbeddedFile.ModifyDate;
                }
                return modifyDate;
            }

            set
            {
                if (this.m_embeddedFile == null)
                {
                    this.m_embeddedFile = new ConditionSet();
                }
                if (this.m_embeddedFile.EmbeddedFiles == null)
                {
                    this.m_embeddedFile.EmbeddedFiles = new ResourceAttribute();
                }
                if (this.m_embeddedFile.EmbeddedFiles.EmbeddedFile == null)
                {
                    this.m_embeddedFile.EmbeddedFiles.EmbeddedFile = new DeploymentQueue();
                }
                this.m_embeddedFile.EmbeddedFiles.EmbeddedFile.ModifyDate = value;
            }
        }
        /// <summary>
        /// Gets and sets the item information and provides an interface to applications to display that information in a meaningful way.
        /// </summary>
        public PdfPortfolioItemAttributes Attributes
        {
            get
            {
                return this.m_attributes;
            }
            set
            {
                if (m_attributes != value)
                {
                    this.m_attributes = value;
                    if (m_attributes != null)
                    {
                        // The attribute dictionary is placed under /CI of the specification
                        // dictionary, the same key the loading constructor reads.
                        this.m_embeddedFile.CosDictionary[PdfNames.CI] = this.m_attributes.ContainerElement;
                    }
                    else
                    {
                        this.m_embeddedFile.CosDictionary[PdfNames.CI] = null;
                    }
                }
            }
        }
        /// <summary>
        /// Gets or sets the folder this item belongs to.
        /// </summary>
        public PdfPortfolioFolder Folder
        {
            get
            {
                return this.m_folder;
            }
            set
            {
                // This is kept only in memory; no link to the folder is written to the PDF
                // dictionaries.
                this.m_folder = value;
            }
        }
    }
}
