/*
 * Wraps a PdfFile as an editable PDF document. On construction, InitDocument reads pages, outline,
 * form, destinations, scripts, attachments, actions, optional content and metadata from the file's
 * FormatClient dictionary into typed collections and properties. Most property setters write their
 * object straight back into FormatClient. JavaScriptBlocks, NamedDestinations and FileAttachments
 * reach the Names dictionary only through the preparation steps that Save, EndSave and
 * PrepareForValidation run before output. InsertFile and AppendFile pull content from a second
 * stream and rebind its destinations to this document's pages, and BeginSave and EndSave share the
 * saveSession field.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

using Mivoza.Pdf.Destinations;
using Mivoza.Pdf.Actions;
using Mivoza.Pdf.Annotations;

using Mivoza.Pdf.Forms;

using Mivoza.Pdf.Graphics.OptionalContent;

using Mivoza.Pdf.Core.Security;

using Mivoza.Pdf.LogicalStructure;
using Mivoza.Pdf.DigitalSignatures;
using Mivoza.Pdf.Standards;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf
{
	/// <summary>
	/// Represents Portable Document Format (PDF) document.
	/// 可表示 便携文档格式 (PDF) 文档.
	/// </summary>
    public class PdfFixedDocument : PdfDocument
    {
        #region Fields

        /// <summary>
        /// Session returned by pdfFile.DisconnectGroup in BeginSave. EndSave reads its Formatter
        /// and InputStream and hands it to ExitAssembly, so it stays null until a BeginSave
        /// overload has run, and EndSave needs one to have run first.
        /// </summary>
        private DockingPaneHelper saveSession;
        /// <summary>
        /// Feature set given to a loading constructor. It stays null for a new document and for
        /// loads without features. InitDocument then falls back to new PdfDocumentFeatures(true),
        /// and Save uses it to choose between DeployFile and TestSymbol.
        /// </summary>
        private PdfDocumentFeatures loadFeatures;
        /// <summary>
        /// Set in InitDocument to 1 when loadFeatures is null, and otherwise to
        /// pdfFile.IncreaseDeployment.ConnectAspect. Save passes it to TestSymbol and both
        /// BeginSave overloads pass it to DisconnectGroup.
        /// </summary>
        private long writerFlags;
        /// <summary>
        /// Filled once, at the end of InitDocument, with the Target of each ProcessActivator slot
        /// of pdfFile.IncreaseDeployment at the same index. Slots that were null stay null, and
        /// objects created later are not added; GetCosObjectCount and GetCosObjectByNumber read it.
        /// </summary>
        private PdfCosObject[] cosObjects;
        /// <summary>
        /// Created empty by InitDocument and handed out through ToggleForm; nothing in this class
        /// adds entries to it.
        /// </summary>
        private Dictionary<PdfCosDictionary, PdfStructureElement> structureElements;
        private PdfVersionExtension versionExtension;
        /// <summary>
        /// The fields from here down back the public properties. Those that InitDocument leaves
        /// null, such as pages when EnablePages is off or outlineItems when EnableDocumentOutline
        /// is off, make their property return null.
        /// </summary>
        private PdfPageCollection pages;
        private PdfOutlineItemCollection outlineItems;
        private PdfForm form;
        private PdfNamedDestinationCollection namedDestinations;
        private PdfJavaScriptBlockCollection javaScriptBlocks;
        private PdfDocumentFileAttachmentCollection fileAttachments;
        private PdfOutputIntentCollection outputIntents;
        private PdfPageLabelingRangeCollection pageLabelingRanges;
        private PdfOptionalContentProperties optionalContentProperties;
        private PdfXmpMetadata xmpMetadata;
        private PdfAction openAction;
        private PdfJavaScriptAction beforeCloseAction;
        private PdfJavaScriptAction beforeSaveAction;
        private PdfJavaScriptAction afterSaveAction;
        private PdfJavaScriptAction beforePrintAction;
        private PdfJavaScriptAction afterPrintAction;
        private PdfDocumentInformation documentInformation;
        private PdfViewerPreferences viewerPreferences;
        private PdfStructureTree structureTree;
        private PdfMarkInformation markInformation;

        #endregion Fields

        #region ctor

        /// <summary>
        /// Creates a new instance of PdfFixedDocument class.
        /// </summary>
        public PdfFixedDocument()
        {
            // A new document starts from an empty PdfFile. loadFeatures stays null, so
            // InitDocument uses the full default feature set, writerFlags becomes 1, and Save
            // later writes through DeployFile.
            pdfFile = new PdfFile();
            InitDocument(pdfFile);
        }

        /// <summary>
        /// Create a new instance of PdfDocument class and loads document from specified stream.
        /// 创建pdfdocument类的新实例，并从指定的流中加载文档。 <see cref="PdfDocument" />
        /// </summary>
        /// <param name="stream">Input document stream.输入文档流。</param>
        public PdfFixedDocument(Stream stream)
            : this(stream, null, null)
        {
        }

        /// <summary>
        /// Create a new instance of PdfDocument class and loads document from specified stream with specified feature set.
        /// 创建PDF文档类的新实例，并从具有指定功能集的指定流加载文档。
        /// </summary>
        /// <param name="stream">Input document stream.输入文档流。</param>
        /// <param name="documentFeatures">Document features.文档特性。</param>
        public PdfFixedDocument(Stream stream, PdfDocumentFeatures documentFeatures)
            : this(stream, null, documentFeatures)
        {
        }

        /// <summary>
        /// Create a new instance of PdfDocument class and loads document from specified stream using specified password.
        /// 创建pdfdocument类的新实例，并使用指定的密码从指定的流加载文档。
        /// </summary>
        /// <param name="stream">Input document stream.输入文档流。</param>
        /// <param name="password">User or Owner password.用户或所有者密码。</param>
        public PdfFixedDocument(Stream stream, string password)
            : this(stream, password, null)
        {
        }

        /// <summary>
        /// Create a new instance of PdfDocument class and loads document from specified stream using specified password with specified feature set.
        /// 创建PDF文档类的新实例，并使用具有指定功能集的指定密码从指定的流加载文档。
        /// </summary>
        /// <param name="stream">Input document stream.输入文档流。</param>
        /// <param name="password">User or Owner password.用户或所有者密码。</param>
        /// <param name="documentFeatures">Document features.文档特性。</param>
        public PdfFixedDocument(Stream stream, string password, PdfDocumentFeatures documentFeatures)
        {
            this.pdfFile = new PdfFile(stream, password, documentFeatures);
            // loadFeatures has to be assigned before InitDocument runs, because InitDocument reads
            // it to pick the feature set and writerFlags; the password is only handed to PdfFile
            // here.
            this.loadFeatures = documentFeatures;
            InitDocument(this.pdfFile);
        }

        #endregion ctor

        #region Methods

        /// <summary>
        /// Appends pages from specified stream.
        /// 从指定的流追加页面。
        /// </summary>
        /// <param name="stream">Input file stream.输入文件流。</param>
        public void AppendFile(Stream stream)
        {
            // Inserting at Pages.Count and Outline.Count places the new pages after the last page
            // and the new top-level outline items after the last item. Outline has to be non-null
            // for this call, which needs the outline feature to have been loaded.
            InsertFile(this.Pages.Count, Outline.Count, stream);
        }

        /// <summary>
        /// Insert pages from the specified stream in this document.
        /// 在此文档中指定流中插入页。
        /// </summary>
        /// <param name="pageIndex">Page index at which to insert the first page of the specified file.   pageindex:指定文件的第一页应插入的页位置</param>
        /// <param name="outlineIndex">Outline index at which to insert first outline of the specified file.   轮廓索引：指定文件中第一个轮廓要插入的轮廓索引</param>
        /// <param name="stream">Input file stream.输入文件流。</param>
        public void InsertFile(int pageIndex, int outlineIndex, Stream stream)
        {
            // The imported file is opened without password or feature set, and its pages are
            // inserted one at a time so the k-th page lands at pageIndex + k. Inserting a 3-page
            // file at pageIndex 2 puts it at 2, 3 and 4 and moves the old page 2 to 5.
            PdfFile importFile = new PdfFile(stream);
            PdfPage currentPage = null;
            int i;
            for (i = 0; i < importFile.PageCount; i++)
            {
                currentPage = importFile.ListAspect(i, true);
                Pages.Insert(pageIndex + i, currentPage);
            }

            // These named destinations are used only to resolve links and outline items below. The
            // local name hides the namedDestinations field, and none of the imported entries is
            // added to this document's NamedDestinations.
            PdfOutlineItemCollection outlines = importFile.ExtractOutlines();
            PdfNamedDestinationCollection namedDestinations = importFile.ExtractNamedDestinations(true);

            // Page-number destinations count from the imported file's first page, so each one is
            // shifted by pageIndex: with pageIndex 5, a destination to page 1 becomes page 6. This
            // runs before the two updates, so a link or outline item that takes over a named
            // destination already gets the shifted number.
            for (i = 0; i < namedDestinations.Count; i++)
            {
                PdfPageNumberDestination destNumber = namedDestinations[i].Destination as PdfPageNumberDestination;
                if (destNumber != null)
                {
                    destNumber.PageNumber = destNumber.PageNumber + pageIndex;
                }
            }

            // The pages are already inserted at this point. UpdateAnnotationDestinations therefore
            // walks the imported pages at their new positions, pageIndex to pageIndex + PageCount
            // - 1, and checks targets against the enlarged Pages.Count. Outline destinations are
            // rewritten before the items are put into Outline.
            this.UpdateAnnotationDestinations(this, pageIndex, importFile.PageCount, namedDestinations);
            this.UpdateOutlineDestinations(this, pageIndex, outlines, namedDestinations);

            // Imported top-level items keep their order starting at outlineIndex, and their
            // children travel with them in Items.
            for (i = 0; i < outlines.Count; i++)
            {
                Outline.Insert(i + outlineIndex, outlines[i]);
            }

            // A script whose name already exists gets a suffix, and each further clash appends
            // another suffix to the already changed name instead of replacing it. A taken "init"
            // tries "init_0", then "init_0_1", then "init_0_1_2", until JavaScriptBlocks has no
            // entry of that name; j restarts at 0 for every script.
            PdfJavaScriptBlockCollection javascripts = importFile.ExtractJavaScriptFragments();
            int j = 0;
            for (i = 0; i < javascripts.Count; i++)
            {
                j = 0;
                if (JavaScriptBlocks[javascripts[i].Name] != null)
                {
                    javascripts[i].Name = javascripts[i].Name + "_" + j.ToString();
                    while (JavaScriptBlocks[javascripts[i].Name] != null)
                    {
                        j++;
                        javascripts[i].Name = javascripts[i].Name + "_" + j.ToString();
                    }
                }

                JavaScriptBlocks.Add(javascripts[i]);
            }

            // Attachments are renamed the same way as scripts, with CheckView.Value as the key
            // looked up in FileAttachments, so "a.txt" can become "a.txt_0" or "a.txt_0_1".
            PdfDocumentFileAttachmentCollection fileAttachments = importFile.ExtractFileAttachments();

            for (int k = 0; k < fileAttachments.Count; k++)
            {
                j = 0;
                if (FileAttachments[fileAttachments[k].CheckView.Value] != null)
                {
                    fileAttachments[k].CheckView.Value = fileAttachments[k].CheckView.Value + "_" + j.ToString();
                    while (FileAttachments[fileAttachments[k].CheckView.Value] != null)
                    {
                        j++;
                        fileAttachments[k].CheckView.Value = fileAttachments[k].CheckView.Value + "_" + j.ToString();
                    }
                }

                FileAttachments.Add(fileAttachments[k]);
            }

            // Optional content order is merged only when this document already has
            // OptionalContentProperties and the imported file has a DisconnectEmulator dictionary.
            // The Order array of its D entry is rebuilt as display nodes under a throwaway root
            // named "dummy", and the root's children are then appended to this document's
            // DisplayTree.
            if (optionalContentProperties != null && ((importFile.IncreaseDeployment.DisconnectEmulator) != null))
            {
                PdfCosDictionary d = importFile.IncreaseDeployment.DisconnectEmulator[PdfNames.D] as PdfCosDictionary;
                if (d != null)
                {
                    PdfCosArray ocordering = d[PdfNames.Order] as PdfCosArray;
                    if (ocordering != null)
                    {
                        PdfOptionalContentDisplayTreeNode rootnode = new PdfOptionalContentDisplayTreeNode("dummy");

                        BuildDisplayTree(rootnode, ocordering);

                        for (int l = 0; l < rootnode.Nodes.Count; l++)
                        {
                            optionalContentProperties.DisplayTree.Nodes.Add(rootnode.Nodes[l]);
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Turns an Order array into display nodes under parentNode. A ContextStack entry adds a
		/// node for each group of this document's CopyMenuItem list whose OriginalObjectNumber
		/// equals the entry's DisposeDatabase, so entries with no matching group are dropped. A
		/// string adds a label node, and a nested array is recursed into with the last added node
		/// as parent. Example: [G1, [G2, G3]] gives G1 with children G2 and G3. A nested array that
		/// comes first still has node equal to parentNode, so its items become siblings.
		/// </summary>
		private void BuildDisplayTree(PdfOptionalContentDisplayTreeNode parentNode, PdfCosArray orderArray)
        {
            PdfOptionalContentDisplayTreeNode node = parentNode;
            for (int i = 0; i < orderArray.Length; i++)
            {
                ContextStack container = orderArray[i] as ContextStack;
                if (container != null)
                {
                    for (int j = 0; j < optionalContentProperties.CopyMenuItem.Count; j++)
                    {
                        // Matching compares object numbers rather than references, so a group of
                        // this document can stand for an entry read from the imported file. When
                        // several groups match, each gets a node, and node ends on the last one.
                        if ((optionalContentProperties.CopyMenuItem[j].DetachAspect as PdfCosDictionaryContainer).OriginalObjectNumber == container.DisposeDatabase)
                        {
                            node = new PdfOptionalContentDisplayTreeNode(optionalContentProperties.CopyMenuItem[j]);
                            parentNode.Nodes.Add(node);
                        }
                    }
                }
                else
                {
                    PdfCosString st = orderArray[i] as PdfCosString;
                    if (st != null)
                    {
                        node = new PdfOptionalContentDisplayTreeNode(st.Value);
                        parentNode.Nodes.Add(node);
                    }
                    else
                    {
                        PdfCosArray array = orderArray[i] as PdfCosArray;
                        if (array != null)
                        {
                            this.BuildDisplayTree(node, array);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites link destinations on the pageCount pages starting at pageIndex in this
        /// document. A link's own Destination is used when present, and only when it is null is a
        /// PdfGoToAction in Action looked at. A named destination is swapped for the entry of the
        /// same name in namedDestinations and left as it is when no entry matches. Page-number
        /// destinations become direct destinations on document.Pages[pageIndex + PageNumber].
        /// </summary>
        void UpdateAnnotationDestinations(PdfFixedDocument document, int pageIndex, int pageCount, PdfNamedDestinationCollection namedDestinations)
        {
            for (int i = 0; i < pageCount; i++)
            {
                PdfAnnotationCollection annotations = this.Pages[i + pageIndex].Annotations;
                for (int j = 0; j < annotations.Count; j++)
                {
                    PdfLinkAnnotation linkAnnotation = annotations[j] as PdfLinkAnnotation;
                    if (linkAnnotation != null)
                    {
                        if (linkAnnotation.Destination != null)
                        {
                            if (linkAnnotation.Destination.Type == PdfDestinationType.NamedDestination)
                            {
                                PdfNamedDestination namedDestination = namedDestinations[(linkAnnotation.Destination as PdfNamedDestination).Name];
                                if (namedDestination != null)
                                {
                                    linkAnnotation.Destination = namedDestination.Destination;
                                }
                            }
                            else if (linkAnnotation.Destination.Type == PdfDestinationType.PageNumberDestination)
                            {
                                PdfPageNumberDestination pageNumberDestination = linkAnnotation.Destination as PdfPageNumberDestination;

                                // Link page numbers were not shifted in InsertFile, so pageIndex
                                // is added here. Every entry of GenerateBitmap is copied into a
                                // fresh PdfCosArray for the new PdfPageDirectDestination. Example:
                                // pageIndex 5 and PageNumber 2 target page 7 when Pages.Count is
                                // above 7; otherwise the link's Destination becomes null.
                                PdfCosArray pageDestinationArray = new PdfCosArray();
                                for (int k = 0; k < pageNumberDestination.GenerateBitmap.Length; k++)
                                {
                                    pageDestinationArray.Add(pageNumberDestination.GenerateBitmap[k]);
                                }

                                PdfPageDirectDestination pageDirectDestination = null;
                                if ((pageIndex + pageNumberDestination.PageNumber) < document.Pages.Count)
                                {
                                    pageDirectDestination = new PdfPageDirectDestination(pageDestinationArray);
                                    pageDirectDestination.Page = document.Pages[pageIndex + pageNumberDestination.PageNumber];
                                }
                                linkAnnotation.Destination = pageDirectDestination;
                            }
                        }
                        else
                        {
                            // With no Destination, a PdfGoToAction's destination is rewritten by
                            // the same rules, including the null result for an out-of-range page.
                            // Links with other action types are left unchanged.
                            PdfGoToAction goToAction = linkAnnotation.Action as PdfGoToAction;
                            if (goToAction != null)
                            {
                                if (goToAction.Destination != null)
                                {
                                    if (goToAction.Destination.Type == PdfDestinationType.NamedDestination)
                                    {
                                        PdfNamedDestination namedDestination = namedDestinations[(goToAction.Destination as PdfNamedDestination).Name];
                                        if (namedDestination != null)
                                        {
                                            goToAction.Destination = namedDestination.Destination;
                                        }
                                    }
                                    else if (goToAction.Destination.Type == PdfDestinationType.PageNumberDestination)
                                    {
                                        PdfPageNumberDestination pageNumberDestination = (goToAction.Destination as PdfPageNumberDestination);

                                        PdfCosArray pageDestinationArray = new PdfCosArray();
                                        for (int k = 0; k < pageNumberDestination.GenerateBitmap.Length; k++)
                                        {
                                            pageDestinationArray.Add(pageNumberDestination.GenerateBitmap[k]);
                                        }

                                        PdfPageDirectDestination pageDirectDestination = null;
                                        if ((pageIndex + pageNumberDestination.PageNumber) < document.Pages.Count)
                                        {
                                            pageDirectDestination = new PdfPageDirectDestination(pageDestinationArray);
                                            pageDirectDestination.Page = document.Pages[pageIndex + pageNumberDestination.PageNumber];
                                        }
                                        goToAction.Destination = pageDirectDestination;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same rewriting to an outline tree and recurses into each item's Items, so
        /// nested entries at any depth are handled. As with links, an item's Destination takes
        /// precedence over its Action.
        /// </summary>
        void UpdateOutlineDestinations(PdfFixedDocument document, int pageIndex, PdfOutlineItemCollection outlines, PdfNamedDestinationCollection namedDestinations)
        {
            for (int i = 0; i < outlines.Count; i++)
            {
                if (outlines[i].Destination != null)
                {
                    if (outlines[i].Destination.Type == PdfDestinationType.NamedDestination)
                    {
                        PdfNamedDestination namedDestination = namedDestinations[(outlines[i].Destination as PdfNamedDestination).Name];
                        if (namedDestination != null)
                        {
                            outlines[i].Destination = namedDestination.Destination;
                        }
                    }
                    else if (outlines[i].Destination.Type == PdfDestinationType.PageNumberDestination)
                    {
                        PdfPageNumberDestination pageNumberDestination = outlines[i].Destination as PdfPageNumberDestination;

                        PdfCosArray pageDestinationArray = new PdfCosArray();
                        for (int j = 0; j < pageNumberDestination.GenerateBitmap.Length; j++)
                        {
                            pageDestinationArray.Add(pageNumberDestination.GenerateBitmap[j]);
                        }

                        // Outline targets are not compared with Pages.Count: pageIndex +
                        // PageNumber is used directly as an index, so it has to name an existing
                        // page when this runs.
                        PdfPageDirectDestination destination = new PdfPageDirectDestination(pageDestinationArray);
                        destination.Page = document.Pages[pageIndex + pageNumberDestination.PageNumber];
                        outlines[i].Destination = destination;
                    }
                }
                else
                {
                    PdfGoToAction goToAction = outlines[i].Action as PdfGoToAction;
                    if (goToAction != null)
                    {
                        if (goToAction.Destination != null)
                        {
                            if (goToAction.Destination.Type == PdfDestinationType.NamedDestination)
                            {
                                PdfNamedDestination namedDestination = namedDestinations[(goToAction.Destination as PdfNamedDestination).Name];
                                if (namedDestination != null)
                                {
                                    goToAction.Destination = namedDestination.Destination;
                                }
                            }
                            else if (goToAction.Destination.Type == PdfDestinationType.PageNumberDestination)
                            {
                                PdfPageNumberDestination pageNumberDestination = (goToAction.Destination as PdfPageNumberDestination);

                                PdfCosArray pageDestinationArray = new PdfCosArray();
                                for (int j = 0; j < pageNumberDestination.GenerateBitmap.Length; j++)
                                {
                                    pageDestinationArray.Add(pageNumberDestination.GenerateBitmap[j]);
                                }

                                PdfPageDirectDestination destination = new PdfPageDirectDestination(pageDestinationArray);
                                destination.Page = document.Pages[pageIndex + pageNumberDestination.PageNumber];
                                goToAction.Destination = destination;
                            }
                        }
                    }
                }

                if (outlines[i].Items.Count > 0)
                {
                    UpdateOutlineDestinations(document, pageIndex, outlines[i].Items, namedDestinations);
                }
            }
        }

        #endregion Methods

        #region Internal members

        /// <summary>
        /// Used internally. Not intended to be used directly in your code.在内部使用。不打算直接在代码中使用。
        /// </summary>
        internal DockingPaneHelper ShowActivator
        {
            // Returns the session stored by the latest BeginSave call, or null before any.
            get { return saveSession; }
        }

        /// <summary>
        /// Used internally. Not intended to be used directly in your code.
        /// 在内部使用。
        /// </summary>
        internal Dictionary<PdfCosDictionary, PdfStructureElement> ToggleForm
        {
            // The same map instance is returned on every call, so all callers share it.
            get { return structureElements; }
        }

        #endregion Internal members

        #region Public properties

        /// <summary>
        /// PDF 文档的版本
        /// Gets or sets PDF document version.获取或设置PDF文档版本。
        /// </summary>
        public PdfVersion PdfVersion
        {
            // The Version entry of FormatClient is read as a name string with its leading slash.
            // If it comes back empty, pdfFile.IncreaseDeployment.TestPciture is used with a slash
            // put in front, so both sources match the same labels: a TestPciture of "1.6" becomes
            // "/1.6" and maps to Version16. Any string without a case below, such as "/1.8", gives
            // PdfVersion.Unknown.
            get
            {
                PdfVersion version = PdfVersion.Unknown;
                string ver = InternalPdfFile.FormatClient.GetKeyValueAsString(PdfNames.Version, "");

                if (ver == "")
                {
                    ver = "/" + pdfFile.IncreaseDeployment.TestPciture;
                }

                string strVer = ver;
                switch (strVer)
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
                    default:
                        break;
                }

                return version;
            }
            // Unknown is refused with ArgumentOutOfRangeException. Every other value is written as
            // a name into the Version entry of FormatClient, and a value without a case below
            // falls back to "/1.4". Example: Version17 stores the name "/1.7", which the getter
            // maps back to Version17.
            set
            {
                if (value == PdfVersion.Unknown)
                {
                    throw new ArgumentOutOfRangeException("PdfVersion", "PdfVersion cannot be set to unknown.");
                }

                string ver = "/1.4";
                switch (value)
                {
                    case PdfVersion.Version10:
                        ver = "/1.0";
                        break;
                    case PdfVersion.Version11:
                        ver = "/1.1";
                        break;
                    case PdfVersion.Version12:
                        ver = "/1.2";
                        break;
                    case PdfVersion.Version13:
                        ver = "/1.3";
                        break;
                    case PdfVersion.Version14:
                        ver = "/1.4";
                        break;
                    case PdfVersion.Version15:
                        ver = "/1.5";
                        break;
                    case PdfVersion.Version16:
                        ver = "/1.6";
                        break;
                    case PdfVersion.Version17:
                        ver = "/1.7";
                        break;
                    case PdfVersion.Version20:
                        ver = "/2.0";
                        break;
                    default:
                        break;
                }

                InternalPdfFile.FormatClient[PdfNames.Version] = new PdfCosName(ver);
            }
        }

        /// <summary>
        /// PDF 文档的版本扩展。
        /// Gets or sets PDF document version extension.获取或设置PDF文档版本扩展。
        /// </summary>
        public PdfVersionExtension VersionExtension
        {
            get 
            {
                return versionExtension; 
            }
            // Assigning the same object again does nothing. For a new extension, the Extensions
            // dictionary of FormatClient is created if absent and looked up under its
            // ExtensionDeveloperID. When that key holds nothing, the extension's DisconnectServer
            // dictionary is stored as it is; otherwise only its ExtensionLevel and BaseVersion
            // values are copied into the existing dictionary.
            set
            {
                if (!object.ReferenceEquals(versionExtension, value))
                {
                    versionExtension = value;
                    if (versionExtension != null)
                    {
                        PdfCosDictionary extensions = InternalPdfFile.FormatClient[PdfNames.Extensions] as PdfCosDictionary;
                        if (extensions == null)
                        {
                            extensions = new PdfCosDictionary();
                            InternalPdfFile.FormatClient[PdfNames.Extensions] = extensions;
                        }

                        PdfCosDictionary adobeext = extensions[versionExtension.ExtensionDeveloperID] as PdfCosDictionary;
                        if (adobeext == null)
                        {
                            extensions[versionExtension.ExtensionDeveloperID] = versionExtension.DisconnectServer;
                        }
                        else
                        {
                            adobeext[PdfNames.ExtensionLevel] = versionExtension.DisconnectServer[PdfNames.ExtensionLevel];
                            adobeext[PdfNames.BaseVersion] = versionExtension.DisconnectServer[PdfNames.BaseVersion];
                        }
                    }
                    else
                    {
                        // Clearing touches only the PdfNames.ADBE entry, the one
                        // LoadVersionExtension reads. Its ExtensionLevel and BaseVersion keys are
                        // set to null, while the entry itself and the Extensions dictionary stay
                        // in FormatClient.
                        PdfCosDictionary extensions = InternalPdfFile.FormatClient[PdfNames.Extensions] as PdfCosDictionary;
                        if (extensions != null)
                        {
                            PdfCosDictionary adobeext = extensions[PdfNames.ADBE] as PdfCosDictionary;
                            if (adobeext != null)
                            {
                                adobeext[PdfNames.ExtensionLevel] = null;
                                adobeext[PdfNames.BaseVersion] = null;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// PDF 文档的页面集合。
        /// Gets the page collection of PDF document.获取PDF文档的页面集合。
        /// </summary>
        public PdfPageCollection Pages
        {
            // Null when the document was loaded with EnablePages switched off.
            get { return pages; }
        }

        /// <summary>
        /// PDF 文档的大纲集合。
        /// Gets the outline collection of PDF document.获取PDF文档的大纲集合。
        /// </summary>
        public PdfOutlineItemCollection Outline
        {
            // Null when EnableDocumentOutline was off at load. Otherwise it is the root collection
            // built by LoadOutline, with this document as its DetachAspect.
            get { return outlineItems; }
        }

        /// <summary>
        /// PDF 文档的交互式表单。
        /// Gets the interactive form of PDF document.获取PDF文档的交互式表单。
        /// </summary>
        public PdfForm Form
        {
            // Set only when both EnablePages and EnableDocumentFormFields were on at load, and
            // null otherwise.
            get { return form; }
        }

        /// <summary>
        /// PDF 文档的命名目标集合。
        /// Gets the named destination collection of PDF document.获取PDF文档的命名目标集合。
        /// </summary>
        public PdfNamedDestinationCollection NamedDestinations
        {
            // Filled from FormatClient when EnableDocumentNamedDestinations is on. It goes back
            // into the Names dictionary only when a save runs SaveNamedDestinations.
            get { return namedDestinations; }
        }

        /// <summary>
        /// PDF 文档的 JavaScript 集合。
        /// Gets the java script collection of PDF document.获取PDF文档的java脚本集合。
        /// </summary>
        public PdfJavaScriptBlockCollection JavaScriptBlocks
        {
            // Filled from FormatClient when EnableDocumentJavaScriptFragments is on. Changes reach
            // the file only through SaveJavaScriptBlocks during a save, and InsertFile adds its
            // renamed blocks here.
            get { return javaScriptBlocks; }
        }

        /// <summary>
        /// PDF 文档的文件附件集合。
        /// Gets the file attachment collection of PDF document.获取PDF文档的文件附件集合。
        /// </summary>
        public PdfDocumentFileAttachmentCollection FileAttachments
        {
            // Filled when EnableDocumentFileAttachments is on, and written into the EmbeddedFiles
            // name tree by UpdateFileAttachments during a save.
            get { return fileAttachments; }
        }

        /// <summary>
        /// PDF 文档的输出意图集合。
        /// Gets or sets the output intent collection of PDF document.获取或设置PDF文档的输出意图集合。
        /// </summary>
        public PdfOutputIntentCollection OutputIntents
        {
            get {
                return outputIntents; 
            }
            // Unlike the collections above, assigning here updates FormatClient at once: the
            // collection's AddToolbar object goes under OutputIntents, and null is stored there
            // when the value is null.
            set
            {
                outputIntents = value;
                if (outputIntents != null)
                {
                    pdfFile.FormatClient[PdfNames.OutputIntents] = outputIntents.AddToolbar;
                }
                else
                {
                    pdfFile.FormatClient[PdfNames.OutputIntents] = null;
                }
            }
        }

        /// <summary>
        /// PDF 文档的页面标签范围集合。
        /// Gets the page labeling ranges collection of PDF document.获取PDF文档的页面标签范围集合。
        /// </summary>
        public PdfPageLabelingRangeCollection PageLabelingRanges
        {
            // Always created by InitDocument. When it is empty at save time, CleanupPageLabels
            // sets the PageLabels entry to null.
            get { return pageLabelingRanges; }
        }

        /// <summary>
        /// PDF 文档的可选内容属性。
        /// Gets or sets optional content properties of PDF document.获取或设置PDF文档的可选内容属性。
        /// </summary>
        public PdfOptionalContentProperties OptionalContentProperties
        {
            get { return optionalContentProperties; }
            set
            {
                // Writes AllocateDrive under OCProperties at once. With null, InsertFile skips its
                // optional content merge, and SaveOptionalContent sets OCProperties to null.
                optionalContentProperties = value;
                if (optionalContentProperties != null)
                {
                    pdfFile.FormatClient[PdfNames.OCProperties] = optionalContentProperties.AllocateDrive;
                }
                else
                {
                    pdfFile.FormatClient[PdfNames.OCProperties] = null;
                }
            }
        }

        /// <summary>
        /// PDF 文档的 XMP 元数据。
        /// Gets or sets PDF document XMP metadata.获取或设置PDF文档XMP元数据。
        /// </summary>
        public PdfXmpMetadata XmpMetadata
        {
            get { return xmpMetadata; }
            set
            {
                // Stores the object's OpenStream under Metadata at once. UpdateXmpMetadata later
                // calls ResolveReference with DocumentInformation when both are set.
                xmpMetadata = value;
                if (xmpMetadata != null)
                {
                    pdfFile.FormatClient[PdfNames.Metadata] = xmpMetadata.OpenStream;
                }
                else
                {
                    pdfFile.FormatClient[PdfNames.Metadata] = null;
                }
            }
        }

        /// <summary>
        /// PDF 文档打开操作。
        /// Gets or sets open action of PDF document.获取或设置PDF文档的打开操作。    
        /// </summary>
        public PdfAction OpenAction
        {
            get { return openAction; }
            set
            {
                // Takes any PdfAction, unlike the five properties below, and stores its CosAction
                // under OpenAction, or null.
                openAction = value;
                if (openAction != null)
                {
                    InternalPdfFile.FormatClient[PdfNames.OpenAction] = openAction.CosAction;
                }
                else
                {
                    InternalPdfFile.FormatClient[PdfNames.OpenAction] = null;
                }
            }
        }

        /// <summary>
        /// 关闭PDF文档之前的操作。
        /// Gets or sets operation of PDF document before close.获取或设置PDF文档关闭前的操作。
        /// </summary>
        public PdfJavaScriptAction BeforeCloseAction
        {
            get { return beforeCloseAction; }
            set
            {
                // Each of these five properties keeps the object in its own field and passes a key
                // to SetAdditionalAction, which keeps the shared PdfNames.AA dictionary in step;
                // this one uses PdfNames.WC.
                beforeCloseAction = value;
                this.SetAdditionalAction(PdfNames.WC, beforeCloseAction);
            }
        }

        /// <summary>
        /// 保存PDF文档之前的操作。
        /// Gets or sets operation of PDF document before save.获取或设置PDF文档保存前的操作。
        /// </summary>
        public PdfJavaScriptAction BeforeSaveAction
        {
            get { return beforeSaveAction; }
            set
            {
                // Stored under PdfNames.WS in the PdfNames.AA dictionary, the key LoadActions
                // reads it back from.
                beforeSaveAction = value;
                this.SetAdditionalAction(PdfNames.WS, beforeSaveAction);
            }
        }

        /// <summary>
        /// 保存PDF文档后的操作。
        /// Gets or sets operation of PDF document after save.获取或设置保存后的PDF文档操作。
        /// </summary>
        public PdfJavaScriptAction AfterSaveAction
        {
            get { return afterSaveAction; }
            set
            {
                // Stored under PdfNames.DS in the PdfNames.AA dictionary, the key LoadActions
                // reads it back from.
                afterSaveAction = value;
                this.SetAdditionalAction(PdfNames.DS, afterSaveAction);
            }
        }

        /// <summary>
        /// 打印PDF文件之前的操作。
        /// Gets or sets operation of PDF document before print.获取或设置打印PDF文档前的操作。
        /// </summary>
        public PdfJavaScriptAction BeforePrintAction
        {
            get { return beforePrintAction; }
            set
            {
                // Stored under PdfNames.WP in the PdfNames.AA dictionary, the key LoadActions
                // reads it back from.
                beforePrintAction = value;
                this.SetAdditionalAction(PdfNames.WP, beforePrintAction);
            }
        }

        /// <summary>
        /// 打印PDF文档后的操作。
        /// Gets or sets operation of PDF document after print.获取或设置打印PDF文档后的操作。
        /// </summary>
        public PdfJavaScriptAction AfterPrintAction
        {
            get { return afterPrintAction; }
            set
            {
                // Stored under PdfNames.DP in the PdfNames.AA dictionary, the key LoadActions
                // reads it back from.
                afterPrintAction = value;
                this.SetAdditionalAction(PdfNames.DP, afterPrintAction);
            }
        }

        /// <summary>
        /// PDF 文档信息字典。
        /// Gets or sets document information dictionary.获取或设置文档信息字典。
        /// </summary>
        public PdfDocumentInformation DocumentInformation
        {
            get { return documentInformation; }
            set
            {
                // Assigning the same object again changes nothing. A new object's
                // DictionaryContainer becomes InternalPdfFile.NavigateQueue, which
                // LoadDocumentInformation reads at load. Null clears NavigateQueue and also sets
                // the Metadata entry of FormatClient to null, while the xmpMetadata field is left
                // as it is, so XmpMetadata still returns the earlier object.
                if (!object.ReferenceEquals(documentInformation, value))
                {
                    documentInformation = value;
                    if (documentInformation != null)
                    {
                        InternalPdfFile.NavigateQueue = documentInformation.DictionaryContainer;
                    }
                    else
                    {
                        InternalPdfFile.NavigateQueue = null;
                        InternalPdfFile.FormatClient[PdfNames.Metadata] = null;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the viewer preferences of PDF document.获取或设置PDF文档的查看器首选项
        /// </summary>
        public PdfViewerPreferences ViewerPreferences
        {
            get { return viewerPreferences; }
            set
            {
                // A repeated assignment is skipped. Otherwise the object's CosDictionary is stored
                // under ViewerPreferences, or null is stored there.
                if (!object.ReferenceEquals(viewerPreferences, value))
                {
                    viewerPreferences = value;
                    if (viewerPreferences != null)
                    {
                        InternalPdfFile.FormatClient[PdfNames.ViewerPreferences] = viewerPreferences.CosDictionary;
                    }
                    else
                    {
                        InternalPdfFile.FormatClient[PdfNames.ViewerPreferences] = null;
                    }
                }
            }
        }

        /// <summary>
        /// PDF 文档的显示方式。
        /// Gets or sets display method of PDF document.获取或设置PDF文档的显示方法。
        /// </summary>
        public PdfDisplayMode DisplayMode
        {
            get 
            {
                // Reads the PageMode name, defaulting to "/UseNone". A missing entry or any name
                // outside the six handled here gives UseNone.
                PdfDisplayMode disMode = PdfDisplayMode.UseNone;
                string strDisMode = InternalPdfFile.FormatClient.GetKeyValueAsString(PdfNames.PageMode, "/UseNone");
                if (strDisMode == "/UseNone") disMode = PdfDisplayMode.UseNone;
                else if (strDisMode == "/UseOutlines") disMode = PdfDisplayMode.UseOutlines;
                else if (strDisMode == "/UseThumbs") disMode = PdfDisplayMode.UseThumbs;
                else if (strDisMode == "/FullScreen") disMode = PdfDisplayMode.FullScreen;
                else if (strDisMode == "/UseOC") disMode = PdfDisplayMode.UseOC;
                else if (strDisMode == "/UseAttachments") disMode = PdfDisplayMode.UseAttachments;

                return disMode;
            }
            set
            {
                // The entry is written only when the value differs from what the getter reports,
                // so setting UseNone on a document without PageMode adds nothing. The name comes
                // from the enum member: UseOutlines is written as "/UseOutlines", so member names
                // have to match the names the getter compares.
                if (this.DisplayMode != value)
                {
                    InternalPdfFile.FormatClient[PdfNames.PageMode] = new PdfCosName("/" + value.ToString());
                }
            }
        }

        /// <summary>
        /// PDF 文档的页面布局。
        /// Gets or sets page layout of PDF document. // 获取或设置PDF文档的页面布局。
        /// </summary>
        public PdfPageLayout PageLayout
        {
            get
            {
                // Reads the PageLayout entry through EditComponent, defaulting to "/SinglePage",
                // and unmatched names give SinglePage.
                PdfPageLayout layout = PdfPageLayout.SinglePage;
                string strLayout = InternalPdfFile.FormatClient.EditComponent("/PageLayout", "/SinglePage");
                if (strLayout == "/SinglePage") layout = PdfPageLayout.SinglePage;
                else if (strLayout == "/OneColumn") layout = PdfPageLayout.OneColumn;
                else if (strLayout == "/TwoColumnLeft") layout = PdfPageLayout.TwoColumnLeft;
                else if (strLayout == "/TwoColumnRight") layout = PdfPageLayout.TwoColumnRight;
                else if (strLayout == "/TwoPageLeft") layout = PdfPageLayout.TwoPageLeft;
                else if (strLayout == "/TwoPageRight") layout = PdfPageLayout.TwoPageRight;

                return layout;
            }
            set
            {
                // Writes "/" plus the enum name, for example "/TwoPageLeft", only when the getter
                // reports a different value, so setting SinglePage with nothing stored leaves the
                // entry absent.
                if (this.PageLayout != value)
                {
                    InternalPdfFile.FormatClient[PdfNames.PageLayout] = new PdfCosName("/" + value.ToString());
                }
            }
        }
		
		/// <summary>
		/// 获取或设置PDF文档的结构树。
        /// Gets or sets structure tree of PDF document. 
        /// </summary>
        public PdfStructureTree StructureTree
        {
            get { return structureTree; }
            set
            {
                // Besides storing the tree's CosDictionary under StructTreeRoot, a non-null tree
                // gets this document as its PdfDocument. InitDocument goes through this setter, so
                // a loaded tree gets the same link.
                structureTree = value;
                if (structureTree != null)
                {
                    InternalPdfFile.FormatClient[PdfNames.StructTreeRoot] = structureTree.CosDictionary;
                    structureTree.PdfDocument = this;
                }
                else
                {
                    InternalPdfFile.FormatClient[PdfNames.StructTreeRoot] = null;
                }
            }
        }

        /// <summary>
        /// PDF 文档的标记信息。
        /// Gets or sets PDF document's mark information.获取或设置PDF文档的标记信息。
        /// </summary>
        public PdfMarkInformation MarkInformation
        {
            get { return markInformation; }
            set
            {
                // Stores the AddToolbar object under MarkInfo, or null. InitDocument also goes
                // through this setter when the file has a MarkInfo dictionary.
                markInformation = value;
                if (markInformation != null)
                {
                    InternalPdfFile.FormatClient[PdfNames.MarkInfo] = markInformation.AddToolbar;
                }
                else
                {
                    InternalPdfFile.FormatClient[PdfNames.MarkInfo] = null;
                }
            }
        }

        #region Additional actions

        /// <summary>
        /// Keeps the PdfNames.AA dictionary of FormatClient in step with one action property. A
        /// non-null action creates the dictionary when it is absent and stores CosAction under
        /// actionName. A null action sets that key to null, and if the dictionary then has no
        /// entries it is removed from FormatClient, so an empty one is not written. Example:
        /// clearing BeforePrintAction when it is the only entry removes the whole dictionary.
        /// </summary>
        void SetAdditionalAction(PdfCosName actionName, PdfAction action)
        {
            PdfCosDictionary aa;

            if (action != null)
            {
                aa = InternalPdfFile.FormatClient[PdfNames.AA] as PdfCosDictionary;
                if (aa == null)
                {
                    aa = new PdfCosDictionary();
                    InternalPdfFile.FormatClient[PdfNames.AA] = aa;
                }
                aa[actionName] = action.CosAction;
            }
            else
            {
                aa = InternalPdfFile.FormatClient[PdfNames.AA] as PdfCosDictionary;
                if (aa != null)
                {
                    aa[actionName] = null;
                    if (aa.Count == 0)
                    {
                        InternalPdfFile.FormatClient[PdfNames.AA] = null;
                    }
                }
            }
        }

        #endregion // Additional actions

        #endregion Public properties

        #region Private methods

        internal void DeleteEmulator()
        {
            // Calls CheckLine on every page and does nothing when pages is null. Every save path
            // and PrepareForValidation run it after UpdateXmpMetadata and before output.
            if (pages != null)
            {
                for (int i = 0; i < Pages.Count; i++)
                {
                    Pages[i].CheckLine();
                }
            }
        }

        /// <summary>
        /// Split processors in cloned dictionaries with different references.
        /// 使用不同的引用拆分克隆词典中的处理器。
        /// </summary>
        private void MergeFieldResources()
        {
            // Works on the form's Fields array. Each top-level field loses its Parent entry, with
            // OrderDisk read before and written back after so that the removal leaves the flag as
            // it was. Each field's DR dictionary is merged into the form-level DR through
            // FileCollection.GenerateBitmap, every call taking the previous result, and the final
            // value is stored as the form's DR even when no field had one.
            if (Form != null)
            {
                PdfCosDictionary dr = Form.ListAspect[PdfNames.DR] as PdfCosDictionary;
                if (Form != null)
                {
                    PdfCosArray fields = Form.ListAspect[PdfNames.Fields] as PdfCosArray;
                    if (fields != null)
                    {
                        for (int i = 0; i < fields.Length; i++)
                        {
                            PdfCosDictionary currentField = fields[i] as PdfCosDictionary;

                            if (currentField != null)
                            {
                                bool isDataModified = currentField.OrderDisk;
                                currentField[PdfNames.Parent] = null;
                                currentField.OrderDisk = isDataModified;

                                PdfCosDictionary fieldDR = currentField[PdfNames.DR] as PdfCosDictionary;
                                if (fieldDR != null)
                                {
                                    dr = FileCollection.GenerateBitmap(dr, fieldDR);
                                }
                            }
                        }
                    }

                    Form.ListAspect[PdfNames.DR] = dr;
                }
            }
        }

        private void SaveJavaScriptBlocks()
        {
            // Runs only when there is at least one block, so an empty collection leaves any
            // JavaScript tree already in the file untouched. Names and its JavaScript entry are
            // created when absent, the new tree node being a PdfCosDictionaryContainer.
            if ((javaScriptBlocks != null) && (javaScriptBlocks.Count > 0))
            {
                PdfCosDictionary names = pdfFile.FormatClient[PdfNames.Names] as PdfCosDictionary;
                if (names == null)
                {
                    names = new PdfCosDictionary();
                    pdfFile.FormatClient[PdfNames.Names] = names;
                }

                PdfCosDictionary javaScriptNameTree = names[PdfNames.JavaScript] as PdfCosDictionary;
                if (javaScriptNameTree == null)
                {
                    javaScriptNameTree = new PdfCosDictionaryContainer();
                    names[PdfNames.JavaScript] = javaScriptNameTree;
                }

                // The collection is sorted before its Names array is stored, because entries in a
                // PDF name tree have to appear in sorted key order.
                javaScriptBlocks.Sort();
                javaScriptNameTree[PdfNames.Names] = javaScriptBlocks.Names;
            }
        }

        private void SaveNamedDestinations()
        {
            // Follows the same pattern for the Dests tree: the collection's GenerateBitmap runs
            // first, then its DisconnectServer array becomes the Names entry. An empty collection
            // leaves the existing tree as it is.
            if ((namedDestinations != null) && (namedDestinations.Count > 0))
            {
                PdfCosDictionary names = pdfFile.FormatClient[PdfNames.Names] as PdfCosDictionary;
                if (names == null)
                {
                    names = new PdfCosDictionary();
                    pdfFile.FormatClient[PdfNames.Names] = names;
                }

                PdfCosDictionary destsNameTree = names[PdfNames.Dests] as PdfCosDictionary;
                if (destsNameTree == null)
                {
                    destsNameTree = new PdfCosDictionaryContainer();
                    names[PdfNames.Dests] = destsNameTree;
                }

                namedDestinations.GenerateBitmap();

                destsNameTree[PdfNames.Names] = namedDestinations.DisconnectServer;
                // Kids is set to null so the single Names array written here is the whole tree;
                // otherwise a loaded tree split over Kids nodes would carry both keys.
                destsNameTree[PdfNames.Kids] = null;
            }
        }

        protected override void UpdateFileAttachments()
        {
            // Overrides the base hook with the same pattern as the two methods above for the
            // EmbeddedFiles tree: the collection is sorted before storing, and the method is
            // skipped when there are no attachments.
            if ((fileAttachments != null) && (fileAttachments.Count > 0))
            {
                PdfCosDictionary names = InternalPdfFile.FormatClient[PdfNames.Names] as PdfCosDictionary;
                if (names == null)
                {
                    names = new PdfCosDictionary();
                    InternalPdfFile.FormatClient[PdfNames.Names] = names;
                }

                PdfCosDictionary embeddedFilesNameTree = names[PdfNames.EmbeddedFiles] as PdfCosDictionary;
                if (embeddedFilesNameTree == null)
                {
                    embeddedFilesNameTree = new PdfCosDictionaryContainer();
                    names[PdfNames.EmbeddedFiles] = embeddedFilesNameTree;
                }

                fileAttachments.Sort();

                embeddedFilesNameTree[PdfNames.Names] = fileAttachments.Names;
            }
        }

        private void CleanupOutline()
        {
            // Undoes the placeholder that LoadOutline creates when the file has no outline. Only a
            // dictionary still carrying LoadOutline's marker key is touched: it is removed from
            // FormatClient when Outline is empty, the marker is cleared in either case, and
            // OrderDisk of FormatClient is restored afterwards. An outline read from the file has
            // no marker and is left alone.
            PdfCosDictionary documentOutlines = pdfFile.FormatClient[PdfNames.Outlines] as PdfCosDictionary;
            if (documentOutlines != null && (documentOutlines["/Source:MIVOZA.Pdf"] != null))
            {
                bool isModified = pdfFile.FormatClient.OrderDisk;
                if (Outline.Count == 0)
                {
                    pdfFile.FormatClient[PdfNames.Outlines] = null;
                }
                documentOutlines["/Source:MIVOZA.Pdf"] = null;
                pdfFile.FormatClient.OrderDisk = isModified;
            }
        }

        private void CleanupPageLabels()
        {
            // With no ranges, PageLabels is set to null and OrderDisk of FormatClient is kept as
            // it was. A non-empty collection is not written here.
            if (pageLabelingRanges.Count == 0)
            {
                bool isModified = pdfFile.FormatClient.OrderDisk;
                InternalPdfFile.FormatClient[PdfNames.PageLabels] = null;
                pdfFile.FormatClient.OrderDisk = isModified;
            }
        }

        private void UpdateXmpMetadata()
        {
            // Runs only when both objects exist, just before DeleteEmulator in every save path.
            if (xmpMetadata != null && documentInformation != null)
            {
                xmpMetadata.ResolveReference(documentInformation);
            }
        }

        private void SaveOptionalContent()
        {
            // The flag is captured before any change but restored only in the branch that removes
            // OCProperties.
            bool isModified = pdfFile.FormatClient.OrderDisk;

            // Builds the default-configuration data from the group list. Each group joins
            // ListAspect when its DefaultState is On, QuoteIcon when it is Off, and OpenStream
            // when it is Locked. Separately, it goes into the View, Print and Export arrays unless
            // it is NeverVisible, NeverPrint or NeverExport. Example: groups A and B, with B set
            // to NeverPrint, give View [A, B], Print [A] and Export [A, B].
            if (optionalContentProperties != null && optionalContentProperties.CopyMenuItem.Count > 0)
            {
                PdfCosArray onArray = new PdfCosArray();
                PdfCosArray onPrintArray = new PdfCosArray();
                PdfCosArray onExportArray = new PdfCosArray();
                int i;
                for (i = 0; i < optionalContentProperties.CopyMenuItem.Count; i++)
                {
                    if (optionalContentProperties.CopyMenuItem[i].DefaultState == PdfOptionalContentGroupDefaultState.On)
                    {
                        optionalContentProperties.ListAspect.Add(optionalContentProperties.CopyMenuItem[i]);
                    }
                    else if (optionalContentProperties.CopyMenuItem[i].DefaultState == PdfOptionalContentGroupDefaultState.Off)
                    {
                        optionalContentProperties.QuoteIcon.Add(optionalContentProperties.CopyMenuItem[i]);
                    }

                    if (optionalContentProperties.CopyMenuItem[i].Locked)
                    {
                        optionalContentProperties.OpenStream.Add(optionalContentProperties.CopyMenuItem[i]);
                    }

                    if (optionalContentProperties.CopyMenuItem[i].VisibilityState != PdfOptionalContentGroupVisibilityState.NeverVisible)
                    {
                        onArray.Add(optionalContentProperties.CopyMenuItem[i].DetachAspect);
                    }

                    if (optionalContentProperties.CopyMenuItem[i].PrintState != PdfOptionalContentGroupPrintState.NeverPrint)
                    {
                        onPrintArray.Add(optionalContentProperties.CopyMenuItem[i].DetachAspect);
                    }

                    if (optionalContentProperties.CopyMenuItem[i].ExportState != PdfOptionalContentGroupExportState.NeverExport)
                    {
                        onExportArray.Add(optionalContentProperties.CopyMenuItem[i].DetachAspect);
                    }

                }

                // Order is replaced by the current DisplayTree, so nodes added by InsertFile are
                // written here. The AS array is created and stored only when at least one of the
                // three arrays has entries. Each non-empty array then becomes one dictionary that
                // names the same event in Event and Category and lists its groups in OCGs.
                PdfCosDictionary d = optionalContentProperties.AllocateDrive[PdfNames.D] as PdfCosDictionary;
                d[PdfNames.Order] = optionalContentProperties.DisplayTree.Nodes.ToArray();

                PdfCosArray applicationArray = null;

                if (onArray.Length > 0 || onPrintArray.Length > 0 || onExportArray.Length > 0)
                {
                    applicationArray = new PdfCosArray();
                    d[PdfNames.AS] = applicationArray;
                }

                if (onArray.Length > 0)
                {
                    PdfCosArray categoryArray = new PdfCosArray();
                    categoryArray.Add(PdfNames.View);

                    PdfCosDictionary applicationDictionary = new PdfCosDictionary();
                    applicationDictionary[PdfNames.Event] = PdfNames.View;
                    applicationDictionary[PdfNames.OCGs] = onArray;
                    applicationDictionary[PdfNames.Category] = categoryArray;
                    applicationArray.Add(applicationDictionary);
                }

                if (onPrintArray.Length > 0)
                {
                    PdfCosArray categoryArray = new PdfCosArray();
                    categoryArray.Add(PdfNames.Print);

                    PdfCosDictionary applicationDictionary = new PdfCosDictionary();
                    applicationDictionary[PdfNames.Event] = PdfNames.Print;
                    applicationDictionary[PdfNames.OCGs] = onPrintArray;
                    applicationDictionary[PdfNames.Category] = categoryArray;
                    applicationArray.Add(applicationDictionary);
                }

                if (onExportArray.Length > 0)
                {
                    PdfCosArray categoryArray = new PdfCosArray();
                    categoryArray.Add(PdfNames.Export);

                    PdfCosDictionary applicationDictionary = new PdfCosDictionary();
                    applicationDictionary[PdfNames.Event] = PdfNames.Export;
                    applicationDictionary[PdfNames.OCGs] = onExportArray;
                    applicationDictionary[PdfNames.Category] = categoryArray;
                    applicationArray.Add(applicationDictionary);
                }
            }
            else
            {
                // With no properties or no groups, OCProperties is set to null and OrderDisk of
                // FormatClient goes back to its earlier value.
                pdfFile.FormatClient[PdfNames.OCProperties] = null;
                pdfFile.FormatClient.OrderDisk = isModified;
            }
        }

        /// <summary>
        /// Saves PDF document to specified stream.
        /// 将PDF文档保存到指定的流。
        /// </summary>
        /// <param name="stream">Stream to save document to.流将文档保存到。</param>
        /// <param name="securityHandler">Security handler applied to document.安全处理程序应用于文档。</param>
        /// <param name="enableObjectCompression">true to enable object compression; otherwise, false.true启用对象压缩；否则为假。</param>
        public override void Save(Stream stream, PdfSecurityHandler securityHandler, bool enableObjectCompression)
        {
            // The steps run in a fixed order: ClearDirectory on each page, structureTree.Complete,
            // the preparation steps that write collections into FormatClient, DeleteEmulator, and
            // only then the output call, so the writer sees the final dictionaries.
            for (int i = 0; pages != null && i < pages.Count; i++)
            {
                pages[i].ClearDirectory();
            }

            if (structureTree != null)
                structureTree.Complete();

            MergeFieldResources();

            CleanupOutline();

            CleanupPageLabels();

            SaveJavaScriptBlocks();

            SaveNamedDestinations();

            UpdateFileAttachments();

            SaveOptionalContent();

            UpdateXmpMetadata();

            DeleteEmulator();

            FinalizeOutline();

            if (securityHandler != null)
            {
                // The handler gets ReplaceActivity set to id and its DisconnectGroup called before
                // anything is written; with null, the document is written without a handler.
                securityHandler.ReplaceActivity = id;
                securityHandler.DisconnectGroup();
            }

            // New documents and loads without a feature set go through DeployFile, which receives
            // enableObjectCompression. Documents loaded with a feature set go through TestSymbol
            // with writerFlags, and enableObjectCompression is not passed on.
            if (this.loadFeatures == null)
            {
                pdfFile.DeployFile(stream, id, securityHandler, enableObjectCompression);
            }
            else
            {
                pdfFile.TestSymbol(stream, id, securityHandler, writerFlags);
            }

            OnSaved(stream);
        }

        /// <summary>
        /// Runs the preparation steps of a save, so that a standard formatter checks the document
        /// as it will be written.
        /// </summary>
        internal void PrepareForValidation()
        {
            // Repeats the preparation steps of Save in the same order, without ClearDirectory on
            // pages, structureTree.Complete or any output, so nothing is written to a stream.
            MergeFieldResources();

            CleanupOutline();

            CleanupPageLabels();

            SaveJavaScriptBlocks();

            SaveNamedDestinations();

            UpdateFileAttachments();

            SaveOptionalContent();

            UpdateXmpMetadata();

            // The fonts are embedded (subset) here, so the check sees their font programs.
            DeleteEmulator();
        }

        /// <summary>
        /// Used in conjunction with EndSave() method to take part in document saving.与endsave（）方法一起使用参与保存文档。
        /// </summary>
        /// <param name="stream">Stream to save document into.将文档保存到流中。</param>
        public void BeginSave(Stream stream)
        {
            // The typed null selects the PdfSecurityHandler overload rather than the
            // PdfStandardFormatter one.
            BeginSave(stream, (PdfSecurityHandler)null);
        }

        /// <summary>
        /// Used in conjunction with EndSave() method to take part in document saving.与endsave（）方法一起使用参与保存文档。
        /// </summary>
        /// <param name="stream">Stream to save document into.将文档保存到流中。</param>
        /// <param name="securityHandler">Security handler applied to document.安全处理程序应用于文档。</param>
        public void BeginSave(Stream stream, PdfSecurityHandler securityHandler)
        {
            // The handler is set up as in Save before the session opens, and the returned session
            // is kept in saveSession for EndSave.
            if (securityHandler != null)
            {
                securityHandler.ReplaceActivity = id;
                securityHandler.DisconnectGroup();
            }

            saveSession = pdfFile.DisconnectGroup(stream, securityHandler, writerFlags);
        }

        /// <summary>
        /// Used in conjunction with EndSave() method to take part in document saving.与endsave（）方法一起使用参与保存文档。
        /// </summary>
        /// <param name="stream">Stream to save document into.将文档保存到流中。</param>
        /// <param name="standardFormatter">Standard compliance formatter.标准符合格式化程序。 <see cref="PdfStandardFormatter"/></param>
        public void BeginSave(Stream stream, PdfStandardFormatter standardFormatter)
        {
            // No security handler is used on this path. The formatter is attached to the session
            // so EndSave can call it.
            saveSession = pdfFile.DisconnectGroup(stream, null, writerFlags);
            saveSession.Formatter = standardFormatter;
        }

        /// <summary>
        /// Used in conjunction with BeginSave() method to take part in document saving.与beginsave（）方法一起使用参与保存文档。
        /// </summary>
        public void EndSave()
        {
            // Needs a prior BeginSave, since it reads saveSession.Formatter and passes saveSession
            // to ExitAssembly. It runs the same preparation as Save but without ClearDirectory on
            // pages or structureTree.Complete. A formatter, if present, gets ListAspect after
            // optional content is saved, then CopyMenuItem(this, true) and a second ListAspect
            // after DeleteEmulator, all before ExitAssembly writes.
            MergeFieldResources();

            CleanupOutline();

            CleanupPageLabels();

            SaveJavaScriptBlocks();

            SaveNamedDestinations();

            UpdateFileAttachments();

            SaveOptionalContent();

            if (saveSession.Formatter != null)
            {
                saveSession.Formatter.ListAspect(this);
            }

            UpdateXmpMetadata();

            DeleteEmulator();

            FinalizeOutline();

            if (saveSession.Formatter != null)
            {
                saveSession.Formatter.CopyMenuItem(this, true);
                saveSession.Formatter.ListAspect(this);
            }

            pdfFile.ExitAssembly(saveSession, id);

            this.OnSaved(saveSession.InputStream);
        }

        /// <summary>
        /// Gets number of PDF objects in PDF document.获取PDF文档中的PDF对象数
        /// </summary>
        /// <returns>Number of PDF objects in PDF document.PDF文档中的PDF对象数。
        /// </returns>
        public int GetCosObjectCount()
        {
            // Reports the size of the table built in InitDocument, or 0 when none was built;
            // objects created later are not counted.
            int result = 0;

            if (cosObjects != null)
            {
                result = cosObjects.Length;
            }

            return result;
        }

        /// <summary>
        /// Gets PDF object with specific PDF object number.获取具有特定PDF对象编号的PDF对象
        /// </summary>
        /// <param name="objectNumber">PDF object number.PDF对象编号。</param>
        /// <returns>PdfCosObject with specific PDF object number.PDF编码对象具有特定的PDF对象编号
        /// <see cref="PdfCosObject"/>
        /// </returns>
        public PdfCosObject GetCosObjectByNumber(uint objectNumber)
        {
            // The object number is used as the array index. Numbers at or past the end give null,
            // and so does a slot whose ProcessActivator entry was null at load.
            PdfCosObject result = null;

            if (objectNumber < cosObjects.Length)
            {
                result = cosObjects[objectNumber];
            }

            return result;
        }

        /// <summary>
        /// Initializes document.初始化文档
        /// </summary>
        /// <param name="file">Instance of PdfFile object. PDF文件对象的实例。
        /// <see cref="PdfFile"/>
        /// </param>
        protected override void InitDocument(PdfFile file)
        {
            // base.InitDocument has to run first, and securityHandler is then taken from file.
            // Loader order matters: pages are built first because outline, form, link and named
            // destination loading look pages up, and link destinations are resolved only when both
            // pages and page annotations are enabled.
            base.InitDocument(file);
            this.securityHandler = file.SecurityHandler;

            this.structureElements = new Dictionary<PdfCosDictionary, PdfStructureElement>();

            PdfDocumentFeatures documentFeatures;

            // Without a feature set every feature is on, through new PdfDocumentFeatures(true).
            if (this.loadFeatures == null)
            {
                documentFeatures = new PdfDocumentFeatures(true);
            }
            else
            {
                documentFeatures = this.loadFeatures;
            }

            file.FormatClient[PdfNames.Perms] = null; //clear Perms after PdfFile loaded.

            // With EnablePages off, pages stays null, and so does everything gated on it below,
            // including Form and StructureTree.
            if (documentFeatures.EnablePages)
            {
                pages = new PdfPageCollection(this, documentFeatures.EnablePageGraphics, documentFeatures.EnablePageAnnotations, documentFeatures.EnableDocumentFormFields);
            }

            LoadVersionExtension();

            if (documentFeatures.EnableDocumentOutline)
                LoadOutline();

            if (documentFeatures.EnablePages && documentFeatures.EnableDocumentFormFields)
                LoadForm(file.FormatClient);

            if (documentFeatures.EnablePages && documentFeatures.EnablePageAnnotations)
            {
                LoadLinkDestinations();
            }

            if (documentFeatures.EnableDocumentFileAttachments)
                LoadFileAttachments();

            if (documentFeatures.EnableDocumentNamedDestinations)
                LoadNamedDestinations();

            if (documentFeatures.EnableDocumentJavaScriptFragments)
                LoadJavaScriptBlocks();

            LoadPageLabelingRanges();
            LoadActions();
            LoadOutputIntents();
            LoadOptionalContent();
            LoadDocumentInformation();

            // A DSS dictionary, when present, is wrapped into documentSecurityStore.
            PdfCosDictionary dss = pdfFile.FormatClient[PdfNames.DSS] as PdfCosDictionary;
            if (dss != null)
            {
                documentSecurityStore = new PdfDocumentSecurityStore(dss);
            }

            // The logical structure is read with its pages, whose marked content it refers to.
            PdfCosDictionary markInfo = pdfFile.FormatClient[PdfNames.MarkInfo] as PdfCosDictionary;
            if (markInfo != null)
            {
                // MarkInformation and StructureTree are assigned through their setters, which also
                // write into FormatClient and, for the tree, set its PdfDocument to this.
                MarkInformation = new PdfMarkInformation(markInfo);
            }

            PdfCosDictionary structTreeRoot = pdfFile.FormatClient[PdfNames.StructTreeRoot] as PdfCosDictionary;
            if (structTreeRoot != null && documentFeatures.EnablePages)
            {
                StructureTree = new PdfStructureTree(structTreeRoot, this);
            }
            
            // Runs after every loader and setter above has written into FormatClient, so OrderDisk
            // ends false whatever those writes did.
            pdfFile.FormatClient.OrderDisk = false;

            this.writerFlags = 1L;

            // writerFlags stays 1 unless a feature set was given. In that case it is taken from
            // pdfFile.IncreaseDeployment.ConnectAspect and later used by TestSymbol and
            // DisconnectGroup.
            if (this.loadFeatures != null)
            {
                this.writerFlags = pdfFile.IncreaseDeployment.ConnectAspect;
            }

            if (pdfFile.IncreaseDeployment != null)
            {
                // Each slot holds the Target of the ProcessActivator entry at the same index,
                // which is the index GetCosObjectByNumber is given as an object number.
                cosObjects = new PdfCosObject[pdfFile.IncreaseDeployment.ProcessActivator.Length];
                for (int i = 0; i < cosObjects.Length; i++)
                {
                    if (pdfFile.IncreaseDeployment.ProcessActivator[i] != null)
                    {
                        cosObjects[i] = pdfFile.IncreaseDeployment.ProcessActivator[i].Target;
                    }
                }
            }
        }

        private void LoadVersionExtension()
        {
            // Only the PdfNames.ADBE entry of Extensions is read, so other developer entries give
            // no VersionExtension.
            PdfCosDictionary extensions = InternalPdfFile.FormatClient[PdfNames.Extensions] as PdfCosDictionary;
            if (extensions != null)
            {
                PdfCosDictionary adobeext = extensions[PdfNames.ADBE] as PdfCosDictionary;
                if (adobeext != null)
                {
                    versionExtension = new PdfVersionExtension(adobeext);
                }
            }
        }

        private void LoadLinkDestinations()
        {
            // For every page, AllocateReference is called first. Each link annotation then has its
            // target page dictionary, the first entry of the destination's GenerateBitmap, looked
            // up with IndexOfPageDictionary and bound to the matching PdfPage. A GoTo action with
            // a destination that is not named is used; otherwise the link's own Destination is
            // used when it is a PdfPageDirectDestination. A result of -1 or out of range leaves
            // the destination unbound.
            for (int i = 0; i < pages.Count; i++)
            {
                this.pages[i].AllocateReference();
                PdfAnnotationCollection annotations = pages[i].Annotations;
                for (int j = 0; j < annotations.Count; j++)
                {
                    PdfLinkAnnotation linkAnnotation = annotations[j] as PdfLinkAnnotation;
                    if (linkAnnotation != null)
                    {
                        PdfGoToAction goToAction = linkAnnotation.Action as PdfGoToAction;
                        if (goToAction != null && (goToAction.Destination != null) && (goToAction.Destination.Type != PdfDestinationType.NamedDestination))
                        {
                            PdfCosDictionary page = goToAction.Destination.GenerateBitmap[0] as PdfCosDictionary;
                            if (page != null)
                            {
                                int pageIndex = this.Pages.IndexOfPageDictionary(page);
                                if (pageIndex != -1 && pageIndex < this.Pages.Count)
                                {
                                    (goToAction.Destination as PdfPageDirectDestination).Page = this.Pages[pageIndex];
                                }
                            }
                        }
                        else
                        {
                            PdfPageDirectDestination destination = linkAnnotation.Destination as PdfPageDirectDestination;
                            if (destination != null)
                            {
                                PdfCosDictionary page = destination.GenerateBitmap[0] as PdfCosDictionary;
                                if (page != null)
                                {
                                    int pageIndex = this.Pages.IndexOfPageDictionary(page);
                                    if (pageIndex != -1 && pageIndex < this.Pages.Count)
                                    {
                                        destination.Page = this.Pages[pageIndex];
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private void LoadOutline()
        {
            // The root collection is created even for a file without an outline. In that case a
            // placeholder Outlines dictionary with Type Outlines, Count 0 and a marker key is
            // stored in FormatClient, and CleanupOutline removes it at save if it is still unused.
            // OrderDisk is set to false on both paths.
            outlineItems = new PdfOutlineItemCollection(null);
            outlineItems.DetachAspect = this;

            PdfCosDictionary outline = InternalPdfFile.FormatClient[PdfNames.Outlines] as PdfCosDictionary;
            if (outline != null)
            {
                PdfCosDictionary first = outline[PdfNames.First] as PdfCosDictionary;
                LoadOutline(first, outlineItems);
                outline.OrderDisk = false;
            }
            else
            {
                outline = new PdfCosDictionaryContainer();
                outline[PdfNames.Type] = PdfNames.Outlines;
                outline[PdfNames.Count] = new PdfCosNumber(0.0);
                outline["/Source:MIVOZA.Pdf"] = new PdfCosBoolean(true);
                outline.OrderDisk = false;

                InternalPdfFile.FormatClient[PdfNames.Outlines] = outline;
            }
        }

        private void LoadOutline(PdfCosDictionary outlineDictionary, PdfOutlineItemCollection items)
        {
            // Walks one sibling chain through Next and recurses into First for each item's
            // children, so the whole tree is read depth first. items.GenerateBitmap is true for
            // the whole walk and reset to false at the end. Each item's page-direct target, taken
            // from its Destination or else from a GoTo action, is bound to the first PdfPage whose
            // ContentStreamContainer is the same object as the first GenerateBitmap entry.
            items.GenerateBitmap = true;

            while (outlineDictionary != null)
            {
                // Next is read before the item is built and its children are loaded, and the loop
                // moves to it only at the end of the iteration.
                PdfCosDictionary next = outlineDictionary[PdfNames.Next] as PdfCosDictionary;
                PdfOutlineItem outlineItem = new PdfOutlineItem(outlineDictionary);
                items.Add(outlineItem);

                if (items.CheckView != null)
                {
                    items.CheckView.GenerateBitmap.OrderDisk = false;
                }

                PdfPageDirectDestination pageDirectDestination = outlineItem.Destination as PdfPageDirectDestination;
                if (pageDirectDestination != null)
                {
                    PdfCosDictionary pageDictionary = pageDirectDestination.GenerateBitmap[0] as PdfCosDictionary;
                    if (pageDictionary != null)
                    {
                        for (int j = 0; j < Pages.Count; j++)
                        {
                            if (object.ReferenceEquals(pageDictionary, Pages[j].ContentStreamContainer))
                            {
                                pageDirectDestination.Page = Pages[j];
                                break;
                            }
                        }
                    }
                }
                else
                {
                    PdfGoToAction goToAction = outlineItem.Action as PdfGoToAction;
                    if (goToAction != null)
                    {
                        pageDirectDestination = goToAction.Destination as PdfPageDirectDestination;
                        if (pageDirectDestination != null)
                        {
                            PdfCosDictionary pageDictionary = pageDirectDestination.GenerateBitmap[0] as PdfCosDictionary;
                            if (pageDictionary != null)
                            {
                                for (int j = 0; j < Pages.Count; j++)
                                {
                                    if (object.ReferenceEquals(pageDictionary, Pages[j].ContentStreamContainer))
                                    {
                                        pageDirectDestination.Page = Pages[j];
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                LoadOutline(outlineDictionary[PdfNames.First] as PdfCosDictionary, outlineItem.Items);

                outlineDictionary = next;

                // Cleared only after the item's children are loaded, so the flag ends false
                // whatever the subtree loading did to it.
                outlineItem.GenerateBitmap.OrderDisk = false;
            }

            items.GenerateBitmap = false;
        }

        private void LoadForm(PdfCosDictionary catalog)
        {
            // The form is built over the given dictionary, and NavigateQueue runs right after
            // construction.
            this.form = new PdfForm(this, catalog);
            this.form.NavigateQueue();
        }

        private void LoadActions()
        {
            // Get document level actions
            PdfCosDictionary oa = InternalPdfFile.FormatClient[PdfNames.OpenAction] as PdfCosDictionary;
            // OpenAction accepts any action type CreateAction returns. The five entries under
            // PdfNames.AA are cast with as, so an action there that is not a PdfJavaScriptAction
            // leaves its property null, while the entry itself stays in the file.
            if (oa != null)
            {
                openAction = PdfAction.CreateAction(oa);
            }

            PdfCosDictionary aa = InternalPdfFile.FormatClient[PdfNames.AA] as PdfCosDictionary;
            if (aa != null)
            {
                PdfCosDictionary wc = aa[PdfNames.WC] as PdfCosDictionary;
                if (wc != null)
                {
                    beforeCloseAction = PdfAction.CreateAction(wc) as PdfJavaScriptAction;
                }

                PdfCosDictionary ws = aa[PdfNames.WS] as PdfCosDictionary;
                if (ws != null)
                {
                    beforeSaveAction = PdfAction.CreateAction(ws) as PdfJavaScriptAction;
                }

                PdfCosDictionary ds = aa[PdfNames.DS] as PdfCosDictionary;
                if (ds != null)
                {
                    afterSaveAction = PdfAction.CreateAction(ds) as PdfJavaScriptAction;
                }

                PdfCosDictionary wp = aa[PdfNames.WP] as PdfCosDictionary;
                if (wp != null)
                {
                    beforePrintAction = PdfAction.CreateAction(wp) as PdfJavaScriptAction;
                }

                PdfCosDictionary dp = aa[PdfNames.DP] as PdfCosDictionary;
                if (dp != null)
                {
                    afterPrintAction = PdfAction.CreateAction(dp) as PdfJavaScriptAction;
                }
            }
        }

        private void LoadDocumentInformation()
        {
            // Load document information dictionary
            if (InternalPdfFile.NavigateQueue != null)
            {
                documentInformation = new PdfDocumentInformation(InternalPdfFile.NavigateQueue);
            }

            // Load viewer preferences
            PdfCosDictionary viewerPrefs = InternalPdfFile.FormatClient[PdfNames.ViewerPreferences] as PdfCosDictionary;
            if (viewerPrefs != null)
            {
                viewerPreferences = new PdfViewerPreferences(viewerPrefs);
            }

            // Prepare XMP Metadata
            PdfCosStream metadata = InternalPdfFile.FormatClient[PdfNames.Metadata] as PdfCosStream;
            if (metadata != null)
            {
                xmpMetadata = new PdfXmpMetadata(metadata);
            }
        }

        private void LoadJavaScriptBlocks()
        {
            // Created over FormatClient; SaveJavaScriptBlocks writes it back into the Names
            // dictionary at save.
            javaScriptBlocks = new PdfJavaScriptBlockCollection(pdfFile.FormatClient);
        }

        private void LoadNamedDestinations()
        {
            // Each direct destination whose first GenerateBitmap entry is a
            // PdfCosDictionaryContainer is bound to a page: SortOutline on
            // pdfFile.IncreaseDeployment maps the container's UpdateSymbol to a page index, and a
            // negative result leaves the destination unbound. Pages has to be loaded already,
            // since the result indexes it.
            namedDestinations = new PdfNamedDestinationCollection(pdfFile.FormatClient, false);
            for (int i = 0; i < namedDestinations.Count; i++)
            {
                PdfPageDirectDestination pageDestination = namedDestinations[i].Destination as PdfPageDirectDestination;
                if (pageDestination != null)
                {
                    PdfCosDictionaryContainer cosDestDict = pageDestination.GenerateBitmap[0] as PdfCosDictionaryContainer;
                    if (cosDestDict != null)
                    {
                        int pageIndex = pdfFile.IncreaseDeployment.SortOutline(cosDestDict.UpdateSymbol);
                        if (pageIndex >= 0)
                        {
                            pageDestination.Page = Pages[pageIndex];
                        }
                    }
                }
            }
        }

        private void LoadFileAttachments()
        {
            // Any /AF array already in FormatClient is replaced by a new empty one before the
            // collection is built from FormatClient.
            pdfFile.FormatClient["/AF"] = new PdfCosArray();
            fileAttachments = new PdfDocumentFileAttachmentCollection(pdfFile.FormatClient);
        }

        private void LoadOutputIntents()
        {
            // Left null when there is no OutputIntents array; the OutputIntents setter can add one
            // later.
            PdfCosArray oi = InternalPdfFile.FormatClient[PdfNames.OutputIntents] as PdfCosArray;
            if (oi != null)
            {
                outputIntents = new PdfOutputIntentCollection(oi);
            }
        }

        private void LoadOptionalContent()
        {
            // After OCProperties is wrapped, each page's Properties resource dictionary is
            // scanned. Every entry with Type /OCG that GetOptionalContentGroupForCosObject
            // resolves is added to that page's OptionalContentGroups, and entries of any other
            // Type or unresolved ones are skipped. AddToolbar is true on the page collection while
            // it is filled and false afterwards, and pages without Resources or Properties are
            // passed over.
            PdfCosDictionary optionalContentPropertiesDictionary = pdfFile.FormatClient[PdfNames.OCProperties] as PdfCosDictionary;
            if (optionalContentPropertiesDictionary != null)
            {
                optionalContentProperties = new PdfOptionalContentProperties(optionalContentPropertiesDictionary);

                for (int i = 0; pages != null && i < pages.Count; i++)
                {
                    PdfCosDictionary resources = pages[i].CosDictionary[PdfNames.Resources] as PdfCosDictionary;
                    if (resources != null)
                    {
                        PdfCosDictionary properties = resources[PdfNames.Properties] as PdfCosDictionary;
                        if (properties != null)
                        {
                            pages[i].OptionalContentGroups.AddToolbar = true;

                            string[] props = properties.Keys;
                            foreach (string p in props)
                            {
                                PdfCosDictionary ocg = properties[p] as PdfCosDictionary;
                                if (ocg != null)
                                {
                                    string ocgType = ocg.GetKeyValueAsString(PdfNames.Type, "");
                                    if (ocgType == "/OCG")
                                    {
                                        PdfOptionalContentGroup pdfOCG = optionalContentProperties.CopyMenuItem.GetOptionalContentGroupForCosObject(ocg);
                                        if (pdfOCG != null)
                                            pages[i].OptionalContentGroups.Add(pdfOCG);
                                    }
                                }
                            }

                            pages[i].OptionalContentGroups.AddToolbar = false;
                        }
                    }
                }
            }
        }

        private void LoadPageLabelingRanges()
        {
            // Always created, even when the file has no PageLabels, which CleanupPageLabels relies
            // on when it reads Count at save.
            pageLabelingRanges = new PdfPageLabelingRangeCollection(pdfFile.FormatClient);
        }

        private void FinalizeOutline()
        {
        }

        private void OnSaved(Stream stream)
        {
        }

        #endregion Private methods
    }
}
