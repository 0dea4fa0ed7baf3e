using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Portfolios
{
    /// <summary>
    /// Provides a mean for grouping a set of collection items. A PdfPortfolioFolder can contain subfolder or collection items. Folder are not limited to a single level. 
    /// Folders contained within a given folder are referred to as subfolders of that folder. 
    /// </summary>
    public class PdfPortfolioFolder
    {
        /// <summary>
        /// Every property reads and writes this dictionary directly, so edits appear in the
        /// document without a separate save step.
        /// </summary>
        private PdfCosDictionary m_folderData;
        private PdfPortfolioFolder m_parent;
        private PdfPortfolioFolderCollection m_folders;
        private PdfPortfolioItemAttributes m_attributes;
        private PdfImage m_thumbnail;
        /// <summary>
        /// Initialize a new instance of the PdfPortfolioFolder class.
        /// </summary>
        public PdfPortfolioFolder()
            : this(new PdfCosDictionaryContainer())
        {
            // Type, CreationDate and ModDate are set only here, so a folder wrapped from existing
            // data keeps whatever its dictionary already holds.
            this.m_folderData[PdfNames.Type] = PdfNames.Folder;
            this.CreationDate = DateTime.Now;
            this.ModifyDate = DateTime.Now;
        }

        /// <summary>
        /// Initialize a new instance of the PdfPortfolioFolder class. 
        /// </summary>
        public PdfPortfolioFolder(string name)
            : this()
        {
            this.Name = name;
        }

        /// <summary>
        /// Used when loading: the dictionary is wrapped as is and its Child chain is read at once
        /// into the folder collection; its /CI and /Thumb entries are wrapped as its attributes and
        /// thumbnail.
        /// </summary>
        internal PdfPortfolioFolder(PdfCosDictionary folderData)
        {
            this.m_folderData = folderData;
            // The collection constructor reads the Child entry of m_folderData, so the dictionary
            // must be assigned before this line.
            this.m_folders = new PdfPortfolioFolderCollection(this);

            PdfCosDictionary attributesData = folderData[PdfNames.CI] as PdfCosDictionary;
            if (attributesData != null)
            {
                this.m_attributes = new PdfPortfolioItemAttributes(attributesData);
            }
            PdfCosStream thumbnailData = folderData[PdfNames.Thumb] as PdfCosStream;
            if (thumbnailData != null)
            {
                this.m_thumbnail = new PdfImage();
                this.m_thumbnail.FormatClient = thumbnailData;
            }
        }

        internal PdfCosDictionary ContainerElement
        {
            get
            {
                return this.m_folderData;
            }
            set
            {
                this.m_folderData = value;
            }
        }

        /// <summary>
        /// Returns -1 when the dictionary has no /ID entry; RegisterObject and GetFolderById depend
        /// on that value.
        /// </summary>
        internal int GlobalID
        {
            get
            {
                return this.m_folderData.RegisterMemory("/ID", -1);
            }
            set
            {
                this.m_folderData[PdfNames.ID] = new PdfCosNumber(value);
            }
        }
        /// <summary>
        /// Gets and sets a text string representing the name of the folder. 
        /// </summary>
        public string Name
        {
            get
            {
                return this.m_folderData.EditComponent("/Name", "");
            }

            set
            {
                // An empty string is rejected as well as null, so a folder never gets an empty
                // /Name through this setter.
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("Name");
                }
                this.m_folderData[PdfNames.Name] = new PdfCosString(value);
            }
        }
        /// <summary>
        /// Gets and sets a text string representing the description of the folder.  
        /// </summary>
        public string Description
        {
            get
            {
                return this.m_folderData.EditComponent("/Desc", "");
            }

            set
            {
                if (value != null)
                {
                    this.m_folderData[PdfNames.Desc] = new PdfCosString(value);
                }
                else
                {
                    // Assigning null to the key clears /Desc, the same way the other properties
                    // clear their entries.
                    this.m_folderData[PdfNames.Desc] = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the date and time the folder was created. If not set returns DateTime.MinValue.
        /// </summary>
        public DateTime CreationDate
        {
            get
            {
                DateTime modifyDate = DateTime.MinValue;
                // An empty /CreationDate text means the date is unset, and the getter returns
                // DateTime.MinValue.
                string date = this.m_folderData.EditComponent("/CreationDate", "");
                if (date != "")
                {
                    modifyDate = Component.AllocateDrive(date);
                }
                return modifyDate;
            }

            set
            {
                // Stored as a PDF date string converted from local time; the getter converts it
                // back to local time.
                this.m_folderData[PdfNames.CreationDate] = new PdfCosString(Component.GenerateBitmap(value));
            }
        }

        /// <summary>
        /// Gets or sets the date and time the folder was last modified. If not set returns DateTime.MinValue.
        /// </summary>
        public DateTime ModifyDate
        {
            get
            {
                DateTime modifyDate = DateTime.MinValue;
                // As with CreationDate, a missing /ModDate gives DateTime.MinValue.
                string date = this.m_folderData.EditComponent("/ModDate", "");
                if (date != "")
                {
                    modifyDate = Component.AllocateDrive(date);
                }
                return modifyDate;
            }

            set
            {
                this.m_folderData[PdfNames.ModDate] = new PdfCosString(Component.GenerateBitmap(value));
            }
        }
        /// <summary>
        /// Gets the parent folder. 
        /// </summary>
        public PdfPortfolioFolder Parent
        {
            get
            {
                return this.m_parent;
            }
            // Only the folder collection sets this, so the /Parent entry always refers to the
            // dictionary of the folder that holds this one in its list.
            internal set
            {
                // Nothing is written when the parent is unchanged.
                if (value != this.m_parent)
                {
                    this.m_parent = value;
                    if (m_parent != null)
                    {
                        this.m_folderData[PdfNames.Parent] = this.m_parent.ContainerElement;
                    }
                    else
                    {
                        this.m_folderData[PdfNames.Parent] = null;
                    }
                }
            }
        }
        /// <summary>
        /// Gets a collection containing child folders.
        /// </summary>
        public PdfPortfolioFolderCollection Folders
        {
            get
            {
                return this.m_folders;
            }
        }
        /// <summary>
        /// Gets and sets the schema describing the attributes that can be displayed for the items or individual files contained within the selected folder.
        /// </summary>
        public PdfPortfolioItemAttributes PortfolioAttributes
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
                        // Stores the attribute dictionary itself under /CI, so later edits to the
                        // attributes show up in this folder.
                        this.m_folderData[PdfNames.CI] = this.m_attributes.ContainerElement;
                    }
                    else
                    {
                        this.m_folderData[PdfNames.CI] = null;
                    }
                }
            }
        }
        /// <summary>
        /// Gets and sets the thumbnail image.
        /// </summary>
        public PdfImage Thumbnail
        {
            get
            {
                return this.m_thumbnail;
            }
            set
            {
                if (m_thumbnail != value)
                {
                    this.m_thumbnail = value;
                    if (m_thumbnail != null)
                    {
                        // Stores the image's resource element under /Thumb, not a copy.
                        this.m_folderData[PdfNames.Thumb] = this.m_thumbnail.FormatClient;
                    }
                    else
                    {
                        this.m_folderData[PdfNames.Thumb] = null;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the largest ID in this subtree, or -1 when no folder has one. Example: IDs 3, 7
        /// and none give 7.
        /// </summary>
        internal int RegisterObject()
        {
            int currentID = -1;
            if (currentID < this.GlobalID)
            {
                currentID = this.GlobalID;
            }

            for (int i = 0; i < this.m_folders.Count; i++)
            {
                int folderID = this.m_folders[i].RegisterObject();
                if (currentID < folderID)
                {
                    currentID = folderID;
                }
            }
            return currentID;
        }

        /// <summary>
        /// Numbers folders in depth-first order, this folder before its children. Starting at 5
        /// with two children, the IDs are 5, 6, 7 and currentID ends at 8.
        /// </summary>
        internal void AssignNewID(ref int currentID)
        {
            this.GlobalID = currentID;
            currentID++;
            for (int i = 0; i < this.m_folders.Count; i++)
            {
                this.m_folders[i].AssignNewID(ref currentID);
            }
        }

        /// <summary>
        /// Depth-first search that returns the first match, or null. Because IDs missing from the
        /// dictionary read as -1, searching for -1 can return a folder that has no ID.
        /// </summary>
        internal PdfPortfolioFolder GetFolderById(int id)
        {
            PdfPortfolioFolder folder = null;
            if (this.GlobalID == id)
            {
                folder = this;
            }
            else
            {
                for (int i = 0; i < this.m_folders.Count; i++)
                {
                    folder = this.m_folders[i].GetFolderById(id);
                    if (folder != null)
                    {
                        break;
                    }
                }
            }
            return folder;
        }
    }
}
