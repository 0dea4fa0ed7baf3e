/*
 * Builds a PDF portfolio: a document whose FormatClient dictionary carries a /Collection
 * dictionary and an embedded-files name tree listing its items. Both constructors run
 * InitDocument. It assigns a random 16-byte ID, sets the ADBE version extension to level 3 on base
 * 1.7, sets /PageMode to /UseAttachments and drops /Perms. It then makes sure the page tree has a
 * page and loads or creates the collection state held in portfolioArchive and portfolioItems. The
 * display, startup, sort, schema and folder properties all go through portfolioArchive. Save first
 * runs UpdateFileAttachments, which rebuilds item names from their folders and writes the names
 * array back, then passes the file and ID to DeployFile.
 */
namespace Mivoza.Pdf.Portfolios
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using Mivoza.Pdf.Core;
    using Mivoza.Pdf.Core.Cos;
    using Mivoza.Pdf.Core.Security;
    using Mivoza.Pdf.Pcl;

    /// <summary>
    /// PDF Portfolio
    /// </summary>
    public class PdfPortfolio : PdfDocument
    {
        /// <summary>
        /// Collection dictionary wrapper, set by InitCollection during construction either around
        /// the file's /Collection or as a new one.
        /// </summary>
        private StreamContext portfolioArchive;
        /// <summary>
        /// Holds only the value last assigned; the getter never reads the file.
        /// </summary>
        private PdfVersionExtension versionExtension;
        /// <summary>
        /// Items built from the embedded-files names; its AddToolbar array holds name/value pairs,
        /// so item k sits at positions 2k and 2k + 1.
        /// </summary>
        private PdfPortfolioItemCollection portfolioItems;

        /// <summary>
        /// Initializes a new instance of the PdfPortfolio class.
        /// </summary>
        public PdfPortfolio() : base()
        {
            // Starts from an empty PdfFile; InitDocument then supplies the page tree and
            // collection.
            this.pdfFile = new PdfFile();
            this.InitDocument(this.pdfFile);
        }

        /// <summary>
        /// Initializes a new instance of the PdfPortfolio class from an existing stream.
        /// </summary>
        /// <param name="stream">Existing PDF document stream.</param>
        public PdfPortfolio(Stream stream) : this(stream, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the PdfPortfolio class from an existing stream.
        /// </summary>
        /// <param name="stream">Existing PDF document stream.</param>
        /// <param name="password">Existing PDF document password.</param>
        public PdfPortfolio(Stream stream, string password)
        {
            this.pdfFile = new PdfFile(stream, password, null);
            this.InitDocument(this.pdfFile);
        }

        /// <summary>
        /// Base PDF specification version of the portfolio document.
        /// </summary>
        public PdfVersion PdfVersion
        {
            get
            {
                // Any /Version value other than the nine listed, including a missing one, reads as
                // Unknown.
                PdfVersion version = PdfVersion.Unknown;

                string versionValue = this.pdfFile.FormatClient.EditComponent("/Version", "");

                switch (versionValue)
                {
                    case "/1.0":
                        version = PdfVersion.Version10;
                        break;
                    case "/1.1":
                        version = PdfVersion.Version11;
                        break;
                    case "/1.2":
                        version = PdfVersion.Version12;
                        break;
                    case "/1.3":
                        version = PdfVersion.Version13;
                        break;
                    case "/1.4":
                        version = PdfVersion.Version14;
                        break;
                    case "/1.5":
                        version = PdfVersion.Version15;
                        break;
                    case "/1.6":
                        version = PdfVersion.Version16;
                        break;
                    case "/1.7":
                        version = PdfVersion.Version17;
                        break;
                    case "/2.0":
                        version = PdfVersion.Version20;
                        break;
                }

                return version;
            }

            set
            {
                // Unknown has no text form and is rejected; any other value without a case below
                // falls back to "/1.4".
                if (value == PdfVersion.Unknown)
                {
                    throw new ArgumentOutOfRangeException("PdfVersion", "PdfVersion cannot be set to unknown.");
                }

                string versionString = "/1.4";

                switch (value)
                {
                    case PdfVersion.Version10:
                        versionString = "/1.0";
                        break;
                    case PdfVersion.Version11:
                        versionString = "/1.1";
                        break;
                    case PdfVersion.Version12:
                        versionString = "/1.2";
                        break;
                    case PdfVersion.Version13:
                        versionString = "/1.3";
                        break;
                    case PdfVersion.Version14:
                        versionString = "/1.4";
                        break;
                    case PdfVersion.Version15:
                        versionString = "/1.5";
                        break;
                    case PdfVersion.Version16:
                        versionString = "/1.6";
                        break;
                    case PdfVersion.Version17:
                        versionString = "/1.7";
                        break;
                    case PdfVersion.Version20:
                        versionString = "/2.0";
                        break;
                }

                // Written as a name: Version17 becomes /1.7, which the getter maps back to
                // Version17.
                this.pdfFile.FormatClient[PdfNames.Version] = new PdfCosName(versionString);
            }
        }

        /// <summary>
        /// The version extension of the given base version that is being used.
        /// </summary>
        public PdfVersionExtension VersionExtension
        {
            get
            {
                return this.versionExtension;
            }

            set
            {
                // Assigning the same instance again does nothing; a different instance rewrites
                // the /Extensions entry even if its contents match.
                if (this.versionExtension != value)
                {
                    this.versionExtension = value;

                    PdfCosDictionary extensionsRoot;
                    PdfCosDictionary rootExtension;

                    if (this.versionExtension != null)
                    {
                        extensionsRoot = this.pdfFile.FormatClient[PdfNames.Extensions] as PdfCosDictionary;

                        if (extensionsRoot == null)
                        {
                            extensionsRoot = new PdfCosDictionary();
                            this.pdfFile.FormatClient[PdfNames.Extensions] = extensionsRoot;
                        }

                        rootExtension = extensionsRoot[PdfNames.ADBE] as PdfCosDictionary;

                        // With no /ADBE entry, the extension's DisconnectServer dictionary is
                        // stored there. Otherwise only /ExtensionLevel and /BaseVersion are copied
                        // into the existing entry.
                        if (rootExtension == null)
                        {
                            extensionsRoot[PdfNames.ADBE] = this.versionExtension.DisconnectServer;
                        }
                        else
                        {
                            rootExtension[PdfNames.ExtensionLevel] = this.versionExtension.DisconnectServer[PdfNames.ExtensionLevel];
                            rootExtension[PdfNames.BaseVersion] = this.versionExtension.DisconnectServer[PdfNames.BaseVersion];
                        }
                    }
                    else
                    {
                        // Clearing sets both keys to null but leaves the /ADBE and /Extensions
                        // dictionaries in place.
                        extensionsRoot = this.pdfFile.FormatClient[PdfNames.Extensions] as PdfCosDictionary;
                        if (extensionsRoot != null)
                        {
                            rootExtension = extensionsRoot[PdfNames.ADBE] as PdfCosDictionary;
                            if (rootExtension != null)
                            {
                                rootExtension[PdfNames.ExtensionLevel] = null;
                                rootExtension[PdfNames.BaseVersion] = null;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Items in the collection.
        /// </summary>
        public PdfPortfolioItemCollection Items
        {
            get
            {
                return this.portfolioItems;
            }
        }

        /// <summary>
        /// View mode when the collection is first opened in conforming browser applications.
        /// </summary>
        public PdfPortfolioDisplayMode DisplayMode
        {
            get
            {
                // This property and the three after it pass straight through to portfolioArchive.
                return this.portfolioArchive.ComponentDisplayMode;
            }

            set
            {
                this.portfolioArchive.ComponentDisplayMode = value;
            }
        }

        /// <summary>
        /// The document to be opened when the collection is first opened in conforming browser applications.
        /// </summary>
        public PdfPortfolioItem StartupDocument
        {
            get
            {
                return this.portfolioArchive.DefaultDocument;
            }

            set
            {
                this.portfolioArchive.DefaultDocument = value;
            }
        }

        /// <summary>
        /// Portfolio sorting information for display.
        /// </summary>
        public PdfPortfolioSortInformation SortInformation
        {
            get
            {
                return this.portfolioArchive.Sort;
            }

            set
            {
                this.portfolioArchive.Sort = value;
            }
        }

        /// <summary>
        /// A collection of field definition dictionaries.
        /// </summary>
        public PdfPortfolioAttributeDefinitions AttributeDefinitions
        {
            get
            {
                return this.portfolioArchive.Schema;
            }

            set
            {
                this.portfolioArchive.Schema = value;
            }
        }

        /// <summary>
        /// Folders in the collection.
        /// </summary>
        public PdfPortfolioFolderCollection Folders
        {
            get
            {
                return this.portfolioArchive.Folders.Folders;
            }
        }

        /// <summary>
        /// Update file attachments in the document cache.
        /// </summary>
        protected override void UpdateFileAttachments()
        {
            // Folder IDs are reassigned from a counter starting at 0 before any names are built,
            // so the GlobalID prefixes below use the new numbering.
            if (this.portfolioArchive.Folders != null)
            {
                int fileIndex = 0;
                this.portfolioArchive.Folders.AssignNewID(ref fileIndex);
            }

            // With no items, the existing embedded-files names are left as they are.
            if (this.portfolioItems != null && this.portfolioItems.Count > 0)
            {
                PdfCosDictionary namesRoot = this.pdfFile.FormatClient[PdfNames.Names] as PdfCosDictionary;

                if (namesRoot == null)
                {
                    namesRoot = new PdfCosDictionary();
                    this.pdfFile.FormatClient[PdfNames.Names] = namesRoot;
                }

                PdfCosDictionary createFilesRoot = namesRoot[PdfNames.EmbeddedFiles] as PdfCosDictionary;

                if (createFilesRoot == null)
                {
                    createFilesRoot = new PdfCosDictionaryContainer();
                    namesRoot[PdfNames.EmbeddedFiles] = createFilesRoot;
                }

                // Steps over name/value pairs, with pair i/2 belonging to item i/2. Each name is
                // the file name, prefixed with "<GlobalID>" when the item has a folder; GlobalID 3
                // and "a.txt" give "<3>a.txt", the form InitCollection parses back.
                for (int i = 0; i < this.portfolioItems.AddToolbar.Length; i = i + 2)
                {
                    string folderName = "";
                    if (this.portfolioItems[i / 2].Folder != null)
                    {
                        folderName = "<" + this.portfolioItems[i / 2].Folder.GlobalID + ">";
                    }

                    PdfCosString fileName = new PdfCosString(folderName + this.portfolioItems[i / 2].FileName);
                    // The new name is stored on the item and in the pair's key slot.
                    this.portfolioItems[i / 2].GenerateBitmap = fileName;

                    this.portfolioItems.AddToolbar[i] = fileName;

                    // When the pair's value is the startup document's dictionary, /D in the
                    // collection dictionary is rewritten to the new name, so the startup reference
                    // matches the renamed entry.
                    if (this.portfolioArchive != null && this.portfolioArchive.DefaultDocument != null && this.portfolioItems.AddToolbar[i + 1] == this.portfolioArchive.DefaultDocument.DetachAspect.CosDictionary)
                    {
                        this.portfolioArchive.ContainerElement[PdfNames.D] = fileName;
                    }
                }

                // DetachAspect is called on the item collection before its array is assigned as
                // /Names of the EmbeddedFiles node.
                this.portfolioItems.DetachAspect();
                createFilesRoot[PdfNames.Names] = this.portfolioItems.AddToolbar;
            }
        }

        /// <summary>
        /// Save the document to the given stream.
        /// </summary>
        /// <param name="stream">Stream.</param>
        /// <param name="securityHandler">Security handler to be used for the document.</param>
        /// <param name="enableObjectCompression">True if object streams should be used otherwise false.</param>
        public override void Save(Stream stream, PdfSecurityHandler securityHandler, bool enableObjectCompression)
        {
            // Names are rebuilt before DeployFile, so the written file carries the current folders
            // and startup document.
            this.UpdateFileAttachments();
            this.pdfFile.DeployFile(stream, this.id, securityHandler, enableObjectCompression);
        }

        /// <summary>
        /// Initialize a new document with with defaults.
        /// </summary>
        /// <param name="file">PDF file with document content.</param>
        protected override void InitDocument(PdfFile file)
        {
            base.InitDocument(file);

            // A new 16-byte ID is made on every construction, loaded files included, and Save
            // passes it to DeployFile.
            Random random = new Random();

            this.id = new byte[16];

            int i;
            for (i = 0; i < this.id.Length; i++)
            {
                this.id[i] = (byte)random.Next(256);
            }

            //Initial document version extension.
            PdfVersionExtension extension = new PdfVersionExtension();
            // This also runs for loaded files, so an existing ADBE level and base version are
            // overwritten with level 3 on 1.7.
            extension.Level = 3;
            extension.PdfVersion = PdfVersion.Version17;
            this.VersionExtension = extension;

            //Initial document page mode.
            file.FormatClient[PdfNames.PageMode] = PdfNames.UseAttachments;

            //Initial document permissions.
            file.FormatClient[PdfNames.Perms] = null;

            // The page tree and the collection are both set up before IncreaseDeployment is
            // cleared at the end.
            this.InitPageTree();

            this.InitCollection();

            this.pdfFile.IncreaseDeployment = null;
        }

        /// <summary>
        /// Makes sure a /Pages node exists and holds a page. When /Count is 0 or absent, /Count
        /// becomes 1 and a new /Kids array gets one empty page of 612 by 792 points, replacing any
        /// /Kids that was there.
        /// </summary>
        private void InitPageTree()
        {
            PdfCosDictionary pagesRoot = this.pdfFile.FormatClient[PdfNames.Pages] as PdfCosDictionary;
            if (pagesRoot == null)
            {
                pagesRoot = new PdfCosDictionaryContainer();
                pagesRoot[PdfNames.Type] = PdfNames.Pages;
                this.pdfFile.FormatClient[PdfNames.Pages] = pagesRoot;
            }

            int pageCount = pagesRoot.RegisterMemory("/Count", 0);

            if (pageCount == 0)
            {
                pagesRoot[PdfNames.Count] = new PdfCosNumber(1);
                PdfCosArray pagesArray = new PdfCosArray();
                pagesRoot[PdfNames.Kids] = pagesArray;
                var newPageRoot = new PdfCosDictionaryContainer();
                newPageRoot[PdfNames.Type] = PdfNames.Page;
                newPageRoot[PdfNames.MediaBox] = new PdfCosArray(new double[] { 0, 0, 612, 792 });
                newPageRoot[PdfNames.Resources] = new PdfCosDictionary();
                newPageRoot[PdfNames.Parent] = pagesRoot;
                pagesArray.Add(newPageRoot);
            }
        }

        /// <summary>
        /// Builds the item list from the FormatClient dictionary, then wraps the existing
        /// /Collection or creates one in Details mode and stores it. For an existing collection,
        /// the startup document is restored from /D and each item's folder from its name prefix.
        /// </summary>
        private void InitCollection()
        {
            this.portfolioItems = new PdfPortfolioItemCollection(this.pdfFile.FormatClient);
            PdfCosDictionary collectionItems = this.pdfFile.FormatClient[PdfNames.Collection] as PdfCosDictionary;
            if (collectionItems != null)
            {
                this.portfolioArchive = new StreamContext(collectionItems);

                var defaultFile = this.portfolioArchive.ContainerElement.EditComponent("/D", "");
                // An empty or missing /D leaves no startup document. Names are compared with the
                // pair keys, and when several match, the last one wins.
                if (defaultFile != "")
                {
                    for (int i = 0; i < this.portfolioItems.AddToolbar.Length; i = i + 2)
                    {
                        if (this.portfolioItems.AddToolbar[i] is PdfCosString && ((PdfCosString)this.portfolioItems.AddToolbar[i]).Value == defaultFile)
                        {
                            this.portfolioArchive.DefaultDocument = this.portfolioItems[i / 2];
                        }
                    }
                }

                if (this.portfolioArchive.Folders != null)
                {
                    for (int i = 0; i < this.portfolioItems.AddToolbar.Length; i = i + 2)
                    {
                        if (this.portfolioItems.AddToolbar[i] is PdfCosString)
                        {
                            string fileName = ((PdfCosString)this.portfolioItems.AddToolbar[i]).Value;
                            // Only the first "<" and the first ">" count, and at least one
                            // character must lie between them: "<3>a.txt" yields "3", while
                            // "<>a.txt" is skipped.
                            int folderTagStart = fileName.IndexOf("<");
                            int folderTagEnd = fileName.IndexOf(">");

                            if (folderTagStart != -1 && folderTagEnd != -1 && folderTagStart < folderTagEnd - 1)
                            {
                                string folderName = fileName.Substring(folderTagStart + 1, folderTagEnd - folderTagStart - 1);
                                int folderIndex = -1;
                                bool parseResult = int.TryParse(folderName, NumberStyles.Integer, CultureInfo.InvariantCulture, out folderIndex);

                                // A tag that is not an integer is ignored; an integer is resolved
                                // through GetFolderById and its result is assigned as is.
                                if (parseResult)
                                {
                                    this.portfolioItems[i / 2].Folder = this.portfolioArchive.Folders.GetFolderById(folderIndex);
                                } 
                            }
                        }
                    }
                }
            }
            else
            {
                // New collections default to Details display mode.
                this.portfolioArchive = new StreamContext();
                this.portfolioArchive.ComponentDisplayMode = PdfPortfolioDisplayMode.Details;
                this.pdfFile.FormatClient[PdfNames.Collection] = this.portfolioArchive.ContainerElement;
            }
        }
    }
}
