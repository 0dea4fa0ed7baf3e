using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Mivoza.Pdf.Actions;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Security;
using Mivoza.Pdf.Destinations;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.FormattedContent;
using Mivoza.Pdf.LogicalStructure;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.FlowDocument
{
    /// <summary>
    /// Represents a PdfDocument object that views a PDF document as a sequence of <see cref="PdfFlowContent"></see> which flows from one page to
    /// the next. Content that flows from the bottom of one page continues at the top of the next page.
    /// Header and footer can be specified for the document.
    /// </summary>
    public class PdfFlowDocument : PdfDocument
    {
        #region private types

        /// <summary>
        /// The results returned by the content layout.
        /// </summary>
        private static class PdfFlowDrawState
        {
            /// <summary>
            /// The content was laid out on the page and continues on the next page.
            /// </summary>
            public const int ContentCompletedOnPage = 0;

            /// <summary>
            /// The content was laid out completely.
            /// </summary>
            public const int ContentCompleted = 1;

            /// <summary>
            /// The content did not fit on the page.
            /// </summary>
            public const int ContentDidNotFit = -1;
        }

        #endregion

        #region private fields
        /// <summary>
        /// The underlying fixed document where content is placed.
        /// </summary>
        private PdfFixedDocument fixedDocument;

        /// <summary>
        /// The parent structure element for the content - used if the document must be tagged.
        /// </summary>
        private PdfStructureElement parentStrucutreElement;

        /// <summary>
        /// The defaults for the document.
        /// </summary>
        private PdfFlowDocumentDefaults defaults;

        /// <summary>
        /// The defaults specifically for each page.
        /// </summary>
        private PdfFlowPageDefaults pageDefaults;

        /// <summary>
        /// The current page, where the next content will be placed.
        /// </summary>
        private PdfPage currentPage;

        /// <summary>
        /// Indicates whether the current page has been completed.
        /// </summary>
        private bool currentPageCompleted;

        /// <summary>
        /// The y position, where the next content should be placed for the current page.
        /// </summary>
        private double currentPageY;

        /// <summary>
        /// The headings list for this document.
        /// </summary>
        private List<PdfFlowHeadingContent> headingsList;

        /// <summary>
        /// The PageCreated event handler.
        /// </summary>
        private EventHandler<PdfFlowPageCreatedEventArgs> pageCreatedEventHandler;

        /// <summary>
        /// The PageCompleted event handler.
        /// </summary>
        private EventHandler<PdfFlowPageEventArgs> pageCompletedEventHandler;

        /// <summary>
        /// The BeforeContentDraw event handler.
        /// </summary>
        private EventHandler<PdfFlowContentDrawEventArgs> beforeContentDrawEventHandler;

        /// <summary>
        /// The AfterContentDraw event handler.
        /// </summary>
        private EventHandler<PdfFlowContentDrawEventArgs> afterContentDrawEventHandler;

        /// <summary>
        /// The headers and footers collection for this document.
        /// </summary>
        private PdfFlowDocumentHeadersFooters headersFooters;

        #endregion

        #region public properties

        /// <summary>
        /// Gets or sets the optional structure element under which the <see cref="PdfFlowContent"/> is tagged.
        /// </summary>
        public PdfStructureElement ParentStructureElementForContent
        {
            get
            {
                return parentStrucutreElement;
            }

            set
            {
                // Null is rejected, so once tagging has set up a parent element, that parent can
                // be replaced but never removed.
                if (value == null)
                {
                    throw new ArgumentNullException("ParentStructureElementForContent");
                }

                parentStrucutreElement = value;
            }
        }

        #endregion

        #region private properties

        /// <summary>
        /// Gets the content width where content can be placed starting with the left margin.
        /// </summary>
        private double ContentWidth
        {
            get
            {
                return currentPage.Width - pageDefaults.Margins.Left - pageDefaults.Margins.Right;
            }
        }

        /// <summary>
        /// Gets the content height, where content can be placed starting with the top margin.
        /// </summary>
        private double ContentHeight
        {
            get
            {
                return currentPage.Height - currentPageY - pageDefaults.Margins.Bottom;
            }
        }

        #endregion

        #region events

        /// <summary>
        /// Occurs when the <see cref="PdfFlowDocument"/> creates new <see cref="PdfPage"/>. This event can be used to override page defaults.
        /// </summary>
        public event EventHandler<PdfFlowPageCreatedEventArgs> PageCreated
        {
            add
            {
                EventHandler<PdfFlowPageCreatedEventArgs> oldHandler, newHandler;
                // Compare-and-swap loop that keeps retrying until no other thread has changed the
                // handler in between, so concurrent adds and removes are not lost.
                do
                {
                    oldHandler = this.pageCreatedEventHandler;
                    newHandler = (EventHandler<PdfFlowPageCreatedEventArgs>)Delegate.Combine(oldHandler, value);
                }
                while (Interlocked.CompareExchange(ref this.pageCreatedEventHandler, newHandler, oldHandler) != oldHandler);
            }

            remove
            {
                EventHandler<PdfFlowPageCreatedEventArgs> oldHandler, newHandler;
                do
                {
                    oldHandler = this.pageCreatedEventHandler;
                    newHandler = (EventHandler<PdfFlowPageCreatedEventArgs>)Delegate.Remove(oldHandler, value);
                }
                while (Interlocked.CompareExchange(ref this.pageCreatedEventHandler, newHandler, oldHandler) != oldHandler);
            }
        }

        /// <summary>
        /// Occurs after the page has been completed.
        /// </summary>
        public event EventHandler<PdfFlowPageEventArgs> PageCompleted
        {
            add
            {
                EventHandler<PdfFlowPageEventArgs> oldHandler, newHandler;
                do
                {
                    oldHandler = this.pageCompletedEventHandler;
                    newHandler = (EventHandler<PdfFlowPageEventArgs>)Delegate.Combine(oldHandler, value);
                }
                while (Interlocked.CompareExchange(ref this.pageCompletedEventHandler, newHandler, oldHandler) != oldHandler);
            }

            remove
            {
                EventHandler<PdfFlowPageEventArgs> oldHandler, newHandler;
                do
                {
                    oldHandler = this.pageCompletedEventHandler;
                    newHandler = (EventHandler<PdfFlowPageEventArgs>)Delegate.Remove(oldHandler, value);
                }
                while (Interlocked.CompareExchange(ref this.pageCompletedEventHandler, newHandler, oldHandler) != oldHandler);
            }
        }

        /// <summary>
        /// Occurs before the <see cref="PdfFlowContent"/> is drawn to the page. This event can be used to draw custom background on the page etc.
        /// </summary>
        public event EventHandler<PdfFlowContentDrawEventArgs> BeforeContentDraw
        {
            add
            {
                EventHandler<PdfFlowContentDrawEventArgs> oldHandler, newHandler;
                do
                {
                    oldHandler = this.beforeContentDrawEventHandler;
                    newHandler = (EventHandler<PdfFlowContentDrawEventArgs>)Delegate.Combine(oldHandler, value);
                }
                while (Interlocked.CompareExchange(ref this.beforeContentDrawEventHandler, newHandler, oldHandler) != oldHandler);
            }

            remove
            {
                EventHandler<PdfFlowContentDrawEventArgs> oldHandler, newHandler;
                do
                {
                    oldHandler = this.beforeContentDrawEventHandler;
                    newHandler = (EventHandler<PdfFlowContentDrawEventArgs>)Delegate.Remove(oldHandler, value);
                }
                while (Interlocked.CompareExchange(ref this.beforeContentDrawEventHandler, newHandler, oldHandler) != oldHandler);
            }
        }

        /// <summary>
        /// Occurs after the <see cref="PdfFlowContent"/> is drawn to the page. This event can be used to add annotations, links etc over the flow content.
        /// </summary>
        public event EventHandler<PdfFlowContentDrawEventArgs> AfterContentDraw
        {
            add
            {
                EventHandler<PdfFlowContentDrawEventArgs> oldHandler, newHandler;
                do
                {
                    oldHandler = this.afterContentDrawEventHandler;
                    newHandler = (EventHandler<PdfFlowContentDrawEventArgs>)Delegate.Combine(oldHandler, value);
                }
                while (Interlocked.CompareExchange(ref this.afterContentDrawEventHandler, newHandler, oldHandler) != oldHandler);
            }

            remove
            {
                EventHandler<PdfFlowContentDrawEventArgs> oldHandler, newHandler;
                do
                {
                    oldHandler = this.afterContentDrawEventHandler;
                    newHandler = (EventHandler<PdfFlowContentDrawEventArgs>)Delegate.Remove(oldHandler, value);
                }
                while (Interlocked.CompareExchange(ref this.afterContentDrawEventHandler, newHandler, oldHandler) != oldHandler);
            }
        }

        #endregion

        #region constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="Mivoza.Pdf.FlowDocument.PdfFlowDocument"/> class.
        /// </summary>
        public PdfFlowDocument()
            : this(new PdfFlowDocumentDefaults())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Mivoza.Pdf.FlowDocument.PdfFlowDocument"/> class.
        /// </summary>
        /// <param name="documentDefaults">The document defaults.</param>
        public PdfFlowDocument(PdfFlowDocumentDefaults documentDefaults)
        {
            if (documentDefaults == null)
            {
                throw new ArgumentNullException("documentDefaults cannot be null");
            }

            this.defaults = documentDefaults;

            fixedDocument = new PdfFixedDocument();

            // With tagging enabled, the structure tree is Document, then Part, and all tagged
            // content is placed under Part.
            if (documentDefaults.EnableAutomaticTagging == true)
            {
                fixedDocument.MarkInformation = new PdfMarkInformation();
                fixedDocument.MarkInformation.IsTaggedPdf = true;

                fixedDocument.StructureTree = new PdfStructureTree();
                fixedDocument.StructureTree.StructureElements = new PdfStructureElement("Document");

                parentStrucutreElement = new PdfStructureElement("Part");
                ((PdfStructureElement)fixedDocument.StructureTree.StructureElements).Children = parentStrucutreElement;
            }

            pageDefaults = new PdfFlowPageDefaults(documentDefaults.PageDefaults);

            headingsList = new List<PdfFlowHeadingContent>();

            headersFooters = new PdfFlowDocumentHeadersFooters();
        }

        #endregion

        #region PDF Document public properties

        /// <summary>
        /// Gets or sets the PDF version.
        /// </summary>
        /// <value>The Version of PDF generated for this document.</value>
        public PdfVersion PdfVersion
        {
            get
            {
                return fixedDocument.PdfVersion;
            }

            set
            {
                fixedDocument.PdfVersion = value;
            }
        }

        public PdfVersionExtension VersionExtension
        {
            get
            {
                return fixedDocument.VersionExtension;
            }

            set
            {
                fixedDocument.VersionExtension = value;
            }
        }

        /// <summary>
        /// Gets the document outline (bookmarks root).
        /// </summary>
        public PdfOutlineItemCollection Outline
        {
            get
            {
                return fixedDocument.Outline;
            }
        }

        /// <summary>
        /// Gets the collection of <see cref="PdfJavaScriptBlock"/> of the document.
        /// </summary>
        public PdfJavaScriptBlockCollection JavaScriptBlocks
        {
            get
            {
                return fixedDocument.JavaScriptBlocks;
            }
        }

        /// <summary>
        /// Gets the collection of <see cref="PdfDocumentFileAttachment"/>. Represents document wide attached files.
        /// </summary>
        public PdfDocumentFileAttachmentCollection FileAttachments
        {
            get
            {
                return fixedDocument.FileAttachments;
            }
        }

        /// <summary>
        /// Gets or sets the collection of <see cref="PdfOutputIntent"/>.
        /// </summary>
        public PdfOutputIntentCollection OutputIntents
        {
            get
            {
                return fixedDocument.OutputIntents;
            }

            set
            {
                fixedDocument.OutputIntents = value;
            }
        }

        /// <summary>
        /// Gets the collection of <see cref="PdfPageLabelingRange"/>.
        /// </summary>
        public PdfPageLabelingRangeCollection PageLabelingRanges
        {
            get
            {
                return fixedDocument.PageLabelingRanges;
            }
        }

        /// <summary>
        /// Object that allows adding Xmp metadata to the document.
        /// </summary>
        public PdfXmpMetadata XmpMetadata
        {
            get
            {
                return fixedDocument.XmpMetadata;
            }

            set
            {
                fixedDocument.XmpMetadata = value;
            }
        }

        /// <summary>
        /// Gets or sets a value specifying a <see cref="PdfAction"/> to be performed when the doument is opened.
        /// </summary>
        public PdfAction OpenAction
        {
            get
            {
                return fixedDocument.OpenAction;
            }

            set
            {
                fixedDocument.OpenAction = value;
            }
        }

        /// <summary>
        /// Gets or sets a JavaScript action taking place before closing the document.
        /// </summary>
        public PdfJavaScriptAction BeforeCloseAction
        {
            get
            {
                return fixedDocument.BeforeCloseAction;
            }

            set
            {
                fixedDocument.BeforeCloseAction = value;
            }
        }

        /// <summary>
        /// Gets or sets a JavaScript action taking place just before the document is saved.
        /// </summary>
        public PdfJavaScriptAction BeforeSaveAction
        {
            get
            {
                return fixedDocument.BeforeSaveAction;
            }

            set
            {
                fixedDocument.BeforeSaveAction = value;
            }
        }

        /// <summary>
        /// Gets or sets a JavaScript action tagking place after the document is saved.
        /// </summary>
        public PdfJavaScriptAction AfterSaveAction
        {
            get
            {
                return fixedDocument.AfterSaveAction;
            }

            set
            {
                fixedDocument.AfterSaveAction = value;
            }
        }

        /// <summary>
        /// Gets or sets a JavaScript action taking place before the doument is printed.
        /// </summary>
        public PdfJavaScriptAction BeforePrintAction
        {
            get
            {
                return fixedDocument.BeforePrintAction;
            }

            set
            {
                fixedDocument.BeforePrintAction = value;
            }
        }

        /// <summary>
        /// Gets or sets a JavaScript action taking place after the document is printed.
        /// </summary>
        public PdfJavaScriptAction AfterPrintAction
        {
            get
            {
                return fixedDocument.AfterPrintAction;
            }

            set
            {
                fixedDocument.AfterPrintAction = value;
            }
        }

        /// <summary>
        /// Gets or sets a document information dictionary.
        /// </summary>
        public PdfDocumentInformation DocumentInformation
        {
            get
            {
                return fixedDocument.DocumentInformation;
            }

            set
            {
                fixedDocument.DocumentInformation = value;
            }
        }

        /// <summary>
        /// Gets or sets the document viewer preferences.
        /// </summary>
        public PdfViewerPreferences ViewerPreferences
        {
            get
            {
                return fixedDocument.ViewerPreferences;
            }

            set
            {
                fixedDocument.ViewerPreferences = value;
            }
        }

        /// <summary>
        /// Gets or sets the optional document initial display mode.
        /// </summary>
        public PdfDisplayMode DisplayMode
        {
            get
            {
                return fixedDocument.DisplayMode;
            }

            set
            {
                fixedDocument.DisplayMode = value;
            }
        }

        /// <summary>
        /// Gets or sets the optional document initial page layout.
        /// </summary>
        public PdfPageLayout PageLayout
        {
            get
            {
                return fixedDocument.PageLayout;
            }

            set
            {
                fixedDocument.PageLayout = value;
            }
        }

        /// <summary>
        /// Gets the headers and footers collection for this document.
        /// </summary>
        public PdfFlowDocumentHeadersFooters HeadersFooters
        {
            get
            {
                return headersFooters;
            }
        }

        /// <summary>
        /// Gets or sets the document's language.
        /// </summary>
        public override string Language
        {
            get
            {
                return fixedDocument.Language;
            }

            set
            {
                fixedDocument.Language = value;
            }
        }

        /// <summary>
        /// Gets or sets the optional mark information dictionary, which contains general information abut the document conforming to the tagged PDF convention.
        /// </summary>
        public PdfMarkInformation MarkInformation
        {
            get
            {
                return fixedDocument.MarkInformation;
            }

            set
            {
                fixedDocument.MarkInformation = value;
            }
        }

        /// <summary>
        /// Gets or sets the optional structure tree, which contains semantical information about the document.
        /// </summary>
        public PdfStructureTree StructureTree
        {
            get
            {
                return fixedDocument.StructureTree;
            }

            set
            {
                fixedDocument.StructureTree = value;
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Creates a new page for the document.
        /// </summary>
        /// <param name="position">The index where the new page is inserted.</param>
        private void CreateNewPage(int position)
        {
            //add new page
            pageDefaults = new PdfFlowPageDefaults(defaults.PageDefaults);

            currentPage = new PdfPage();
            this.fixedDocument.Pages.Insert(position, currentPage);

            //set new page info
            currentPage.Width = pageDefaults.Width;
            currentPage.Height = pageDefaults.Height;
            currentPage.Rotation = pageDefaults.Rotation;

            if (defaults.EnableAutomaticTagging == true)
            {
                currentPage.TabOrder = PdfPageTabOrder.Structure;
            }

            //fire event
            if (pageCreatedEventHandler != null)
            {
                // Saved before the handler runs so that changes the handler makes to the page can
                // be told apart from unchanged values.
                double width = currentPage.Width;
                double height = currentPage.Height;
                int rotation = currentPage.Rotation;

                PdfFlowPageCreatedEventArgs evargs = new PdfFlowPageCreatedEventArgs(currentPage, pageDefaults);

                pageCreatedEventHandler(this, evargs);

                // Any dimension the handler left unchanged is taken from pageDefaults, so a
                // handler can change the page either directly or through the defaults in the event
                // args.
                if (width == currentPage.Width)
                {
                    currentPage.Width = pageDefaults.Width;
                }

                if (height == currentPage.Height)
                {
                    currentPage.Height = pageDefaults.Height;
                }

                if (rotation == currentPage.Rotation)
                {
                    currentPage.Rotation = pageDefaults.Rotation;
                }
            }

            // Body content starts at the top margin; DrawPageDecorators may move it lower if the
            // header is taller.
            currentPageY = pageDefaults.Margins.Top;
            currentPageCompleted = false;

            //draw header and footer
            DrawPageDecorators(currentPage);
        }

        /// <summary>
        /// Complete the current page by fiering completed event, and finilizing the page graphics.
        /// </summary>
        private void CompleteCurrentPage()
        {
            currentPageCompleted = true;

            if (pageCompletedEventHandler != null)
            {
                PdfFlowPageEventArgs evargs = new PdfFlowPageEventArgs(currentPage);

                pageCompletedEventHandler(this, evargs);
            }

            currentPage.Graphics.Compress();
        }

        /// <summary>
        /// Draws the page decorators (headers and footers).
        /// </summary>
        private void DrawPageDecorators(PdfPage page)
        {
            // Page parity uses the one-based page number, so index 1, which is the second page, counts
            // as even.
            bool isFirstPage = fixedDocument.Pages.IndexOf(page) == 0;
            bool isOddPage = fixedDocument.Pages.IndexOf(page) % 2 == 0;

            //footer
            // footer is artifact
            PdfCosDictionary footerArtifactProperties;
            if (defaults.EnableAutomaticTagging == true)
            {
                footerArtifactProperties = new PdfCosDictionary();
                footerArtifactProperties[PdfNames.Type] = PdfNames.Pagination;
                footerArtifactProperties[PdfNames.Subtype] = PdfNames.Footer;

                // Footer output is marked as a pagination artifact so that assistive tools skip
                // it; the matching EndMarkedContent is called only when tagging is on as well.
                page.Graphics.BeginMarkedContent("/Artifact", footerArtifactProperties);
            }

            PdfFlowDocumentFooter footer = headersFooters.GetFooter(isFirstPage, isOddPage);

            //draw footer
            if (footer != null)
            {
                double bottomMargin = pageDefaults.Margins.Bottom;
                // The footer is laid out with its own bottom margin; the page margin is restored
                // after it is drawn.
                pageDefaults.Margins.Bottom = footer.BottomMargin;

                double contentHeight = 0;
                for (int i = 0; i < footer.Content.Count; ++i)
                {
                    contentHeight += footer.Content[i].GetContentHeight(ContentWidth);
                }

                // Places the footer so that its total height ends at the footer bottom margin; the
                // extra 0.2 leaves a small gap so the content is not rejected for reaching the
                // edge exactly.
                currentPageY = page.Height - footer.BottomMargin - contentHeight - 0.2;

                for (int i = 0; i < footer.Content.Count; i++)
                {
                    CreateContent(footer.Content[i], false);
                }

                pageDefaults.Margins.Bottom = bottomMargin;
                currentPageY = pageDefaults.Margins.Top;
            }

            if (defaults.EnableAutomaticTagging == true)
            {
                page.Graphics.EndMarkedContent();
            }

            // headder is artifact.
            PdfCosDictionary headerArtifactProperties;
            if (defaults.EnableAutomaticTagging == true)
            {
                headerArtifactProperties = new PdfCosDictionary();
                headerArtifactProperties[PdfNames.Type] = PdfNames.Pagination;
                headerArtifactProperties[PdfNames.Subtype] = PdfNames.Header;

                page.Graphics.BeginMarkedContent("/Artifact", headerArtifactProperties);
            }

            PdfFlowDocumentHeader header = headersFooters.GetHeader(isFirstPage, isOddPage);
            //draw header
            if (header != null)
            {
                currentPageY = header.TopMargin;

                for (int i = 0; i < header.Content.Count; i++)
                {
                    CreateContent(header.Content[i], false);
                }

                // A header taller than the top margin pushes the body start down below it, but
                // body content never starts above the top margin.
                if (currentPageY < pageDefaults.Margins.Top)
                {
                    currentPageY = pageDefaults.Margins.Top;
                }
            }

            if (defaults.EnableAutomaticTagging == true)
            {
                page.Graphics.EndMarkedContent();
            }
        }

        /// <summary>
        /// Computes the outline numbering of the heading from the previous headings.
        /// The numbers are stored in the NumberingLevels array of the heading and the numbering text
        /// is inserted at the start of the heading content.
        /// </summary>
        /// <param name="headingContent">The heading to number.</param>
        private void ComputeOutlineNumbering(PdfFlowHeadingContent headingContent)
        {
            int i = 0;
            bool isSameHeadingLevelFound = false;
            bool isLowerHeadingLevelFound = false;

            // Starts at Count - 2 because the heading being numbered was already added as the last
            // list item.
            i = headingsList.Count - 2;
            while (i >= 0)
            {
                // Looks back for either the nearest earlier auto-numbered heading at the same
                // level, which is continued, or the nearest shallower heading, which becomes the
                // parent; whichever comes first wins.
                if (headingsList[i].Level == headingContent.Level &&
                    headingsList[i].AutoNumber == true)
                {
                    isSameHeadingLevelFound = true;
                    break;
                }
                else if (headingsList[i].Level < headingContent.Level)
                {
                    isLowerHeadingLevelFound = true;
                    break;
                }

                i--;
            }

            headingContent.NumberingLevels = new int[headingContent.Level];
            if (isLowerHeadingLevelFound || isSameHeadingLevelFound)
            {
                // Copies the found heading's numbers; if it is shallower, its array is shorter and
                // the remaining levels start at 1.
                Array.Copy(headingsList[i].NumberingLevels, headingContent.NumberingLevels, headingsList[i].NumberingLevels.Length);

                //1.3.2 and i found level 1.4.1
                if (isLowerHeadingLevelFound)
                {
                    // For example, a parent numbered 1.3 gives a new level-3 heading the numbers
                    // 1.3.1.
                    i = headingsList[i].NumberingLevels.Length;
                    while (i < headingContent.NumberingLevels.Length)
                    {
                        headingContent.NumberingLevels[i] = 1;
                        i++;
                    }
                }
                //1.3.2 and i found 1.3.5
                else
                {
                    // For example, a previous sibling numbered 1.3.2 gives 1.3.3.
                    headingContent.NumberingLevels[headingContent.Level - 1]++;
                }
            }
            else
            {
                // With no earlier same or shallower heading, every level starts at 1; for example,
                // a first level-2 heading is numbered 1.1.
                i = 0;
                while (i < headingContent.NumberingLevels.Length)
                {
                    headingContent.NumberingLevels[i] = 1;
                    i++;
                }
            }

            //modify the start of the heading that is showing on top the content
            PdfFormattedTextBlock showInstanceHeadingString = new PdfFormattedTextBlock(headingContent.HeadingContent.Paragraphs[0].Blocks[0] as PdfFormattedTextBlock);
            // Copies the first text block so the number prefix keeps its formatting; this needs at
            // least one paragraph whose first block is a PdfFormattedTextBlock.
            showInstanceHeadingString.Text = headingContent.NumberingString + " ";
            headingContent.HeadingContent.Paragraphs[0].Blocks.Insert(0, showInstanceHeadingString);
        }

        /// <summary>
        /// Make the actual placement of the generated outlines, using a data structure where the hierarchy is preserved
        /// - we need to know the parent outline to place underneath it.
        /// </summary>
        /// <param name="tocSettings">The toc settings.</param>
        private void GenerateOutlinesFromHeadings(PdfFlowDocumentTOCSettings tocSettings)
        {
            Dictionary<PdfFlowHeadingContent, PdfOutlineItem> headingsMap = new Dictionary<PdfFlowHeadingContent, PdfOutlineItem>();

            //combine all headings which should be visible in the document outline
            PdfOutlineItemCollection collection = null;
            for (int i = 0; i < headingsList.Count; i++)
            {
                // A limit of 0 means every heading level is included.
                if (headingsList[i].Level <= tocSettings.MaxHeadingLevelForDocumentOutline ||
                    tocSettings.MaxHeadingLevelForDocumentOutline == 0)
                {
                    collection = fixedDocument.Outline;

                    PdfOutlineItem outline = new PdfOutlineItem();
                    outline.Title = headingsList[i].ToString();

                    PdfNamedDestination namedDest = new PdfNamedDestination();
                    namedDest.Name = headingsList[i].HeadingDestinationName;

                    outline.Destination = namedDest;

                    if (headingsList[i].ParentHeading != null)
                    {
                        // A parent that is filtered out by the level limit is not in the map, so
                        // this lookup relies on parents passing the same limit as their children.
                        PdfOutlineItem parentOutline = headingsMap[headingsList[i].ParentHeading];
                        collection = parentOutline.Items;
                    }

                    collection.Add(outline);

                    headingsMap[headingsList[i]] = outline;
                }
            }

            headingsMap.Clear();
        }

        /// <summary>
        /// Generates the table of content for the document.
        /// </summary>
        /// <param name="tocSettings">The toc settings.</param>
        private void GenerateTOCContents(PdfFlowDocumentTOCSettings tocSettings)
        {
            // Saved here because building the contents creates and completes its own pages through
            // the shared page state.
            PdfPage originalCurrentPage = currentPage;
            PdfFlowPageDefaults originalPageDefaults = pageDefaults;
            double originalCurrentPageY = currentPageY;
            bool originalCurrentPageCompleted = currentPageCompleted;

            if (headingsList.Count > 0)
            {
                PdfStructureElement tocStructureElement = tocSettings.ParentStructureElementForTableOfContents;
                if (tocStructureElement == null)
                {
                    tocStructureElement = parentStrucutreElement;
                }

                // Remembers where the provisional contents begins so that exactly those pages can
                // be removed again.
                int pagePosition = fixedDocument.Pages.Count;
                //创建新页
                CreateNewPage(fixedDocument.Pages.Count);

                //create initial formatted content fo the table of entry
                PdfFormattedContent formattedContent = new PdfFormattedContent();

                //first pass: lay out a provisional table of contents at the end of the document to find out
                //how many pages it takes, then throw it away and build the final one with the corrected page numbers
                for (int i = 0; i < headingsList.Count; i++)
                {
                    if (headingsList[i].Level <= tocSettings.MaxHeadingLevelForContentsPage ||
                        tocSettings.MaxHeadingLevelForContentsPage == 0)
                    {
                        //prepare the content of the heading entry to be added to the contents page
                        PdfFormattedTextBlock heading = new PdfFormattedTextBlock(headingsList[i].HeadingContent.ToString(),
                            tocSettings.ContentsTextFont);
                        heading.TextColor = tocSettings.ContentsTextColor;

                        // Provisional page numbers only affect how much room each entry needs;
                        // they are discarded with the provisional pages.
                        string pageNumber = string.Format("{0}", fixedDocument.Pages.IndexOf(headingsList[i].HeadingPage) + 1);
                        if (tocSettings.ContentsPageNumbers != null && tocSettings.ContentsPageNumbers.ContainsKey(headingsList[i].HeadingPage))
                        {
                            pageNumber = tocSettings.ContentsPageNumbers[headingsList[i].HeadingPage];
                        }

                        MenuEditor pageNumberText =
                            new MenuEditor(pageNumber, tocSettings.ContentsTextFont);
                        pageNumberText.TextColor = tocSettings.ContentsTextColor;
                        pageNumberText.ExitAssembly = tocSettings.ContentsEntryFiller;

                        PdfFormattedParagraph p = new PdfFormattedParagraph();
                        p.Blocks.Add(heading);
                        p.Blocks.Add(pageNumberText);
                        p.LeftIndentation = (headingsList[i].Level - 1) * tocSettings.ContentsHeadingIndent;
                        p.SpacingAfter = 3;
                        formattedContent.Paragraphs.Add(p);
                    }
                }

                if (tocSettings.ContentsTitle != null)
                {
                    //this will throw in the optional title with the page break
                    CreateContent(tocSettings.ContentsTitle, false);
                }

                //add the table of entry content
                PdfFlowTextContent tocContent = new PdfFlowTextContent(formattedContent);

                CreateContent(tocContent, false);

                //close the page with the fake table of entry and remove it from the document
                CompleteCurrentPage();

                int realTOCsize = fixedDocument.Pages.Count;
                // Number of pages the provisional contents took; the final contents is assumed to
                // take the same number of pages.
                int realTOClines = realTOCsize - pagePosition;
                // Removes every page from pagePosition to the end, i.e. the provisional contents
                // pages; realTOClines keeps their count so the final page numbers can allow for
                // the pages the real contents will insert.
                while (pagePosition < fixedDocument.Pages.Count)
                {
                    fixedDocument.Pages.RemoveAt(pagePosition);
                }

                // A negative or out-of-range ContentsPagePosition places the contents after the
                // last page.
                int position = tocSettings.ContentsPagePosition;
                if (tocSettings.ContentsPagePosition < 0 || tocSettings.ContentsPagePosition >= fixedDocument.Pages.Count)
                {
                    position = fixedDocument.Pages.Count;
                }

                //create new page at the table of entry position
                CreateNewPage(position);

                PdfStructureElement headingStructureElement;

                //reset the contents of the fix table of entry to reflect the proper page positions
                PdfStructureElement tocElement = new PdfStructureElement("TOC");
                Stack<PdfStructureElement> tocStack = new Stack<PdfStructureElement>();
                tocStack.Push(tocElement);

                formattedContent = new PdfFormattedContent();

                string pageNumberString;
                int pageIndex;

                //this time we set up the page number to reflect the page offset
                for (int i = 0; i < headingsList.Count; i++)
                {
                    if (headingsList[i].Level <= tocSettings.MaxHeadingLevelForContentsPage ||
                        tocSettings.MaxHeadingLevelForContentsPage == 0)
                    {
                        headingStructureElement = null;
                        if (defaults.EnableAutomaticTagging == true)
                        {
                            // When a higher-level heading follows deeper ones, one TOC level is
                            // popped per level of difference so the entry lands under the right
                            // parent list.
                            if (i > 0 && headingsList[i].Level < headingsList[i - 1].Level)
                            {
                                for (int j = headingsList[i - 1].Level - headingsList[i].Level; j > 0; j--)
                                {
                                    tocStack.Pop();
                                }
                            }

                            PdfStructureElement peek = tocStack.Peek();
                            //we create new element for the toc entry
                            PdfStructureElement tocElementRoot = new PdfStructureElement("TOCI");
                            peek.AppendChild(tocElementRoot);

                            PdfStructureElement paragraphElement = new PdfStructureElement("P");
                            tocElementRoot.AppendChild(paragraphElement);

                            PdfStructureElement referenceElement = new PdfStructureElement("Reference");
                            paragraphElement.AppendChild(referenceElement);

                            //we want to link the page number (at least) the link structure element is needed
                            headingStructureElement = new PdfStructureElement("Link");
                            referenceElement.AppendChild(headingStructureElement);

                            // Opens a nested TOC list only when the next heading is deeper;
                            // entries at the same level share the current list.
                            if (i + 1 < headingsList.Count && headingsList[i + 1].Level > headingsList[i].Level)
                            {
                                PdfStructureElement newTocElement = new PdfStructureElement("TOC");
                                tocStack.Push(newTocElement);
                                tocElementRoot.AppendChild(newTocElement);
                            }
                        }

                        //the TOC entry link
                        PdfNamedDestination namedDest = new PdfNamedDestination();
                        namedDest.Name = headingsList[i].HeadingDestinationName;

                        PdfGoToAction goToAction = new PdfGoToAction();
                        goToAction.Destination = namedDest;

                        //heading goes on the left side
                        PdfFormattedTextBlock heading = new PdfFormattedTextBlock(headingsList[i].HeadingContent.ToString(),
                            tocSettings.ContentsTextFont);
                        heading.TextColor = tocSettings.ContentsTextColor;
                        heading.Action = goToAction;

                        heading.StructureElement = headingStructureElement;

                        //we can get the page index of the page which heading is in now
                        pageIndex = fixedDocument.Pages.IndexOf(headingsList[i].HeadingPage);

                        //if it is below TOC page, increments by diff
                        if (pageIndex > position)
                        {
                            // Headings after the insertion point are pushed back by the number of
                            // contents pages; for example, a heading at index 5 with contents
                            // inserted at position 2 and a provisional length of 2 pages shows
                            // page 7.
                            pageIndex += realTOClines;
                        }
                        else
                        {
                            //or keep it just increment by 1
                            pageIndex++;
                        }

                        //check if we have pageNumber in the collection, if so, use it.
                        pageNumberString = string.Format("{0}", pageIndex);
                        if (tocSettings.ContentsPageNumbers != null && tocSettings.ContentsPageNumbers.ContainsKey(headingsList[i].HeadingPage))
                        {
                            pageNumberString = tocSettings.ContentsPageNumbers[headingsList[i].HeadingPage];
                        }

                        MenuEditor pageNumber = new MenuEditor(pageNumberString,
                            tocSettings.ContentsTextFont);
                        pageNumber.TextColor = tocSettings.ContentsTextColor;
                        pageNumber.ExitAssembly = tocSettings.ContentsEntryFiller;
                        pageNumber.Action = goToAction;

                        pageNumber.StructureElement = headingStructureElement;

                        PdfFormattedParagraph p = new PdfFormattedParagraph();
                        p.Blocks.Add(heading);
                        p.Blocks.Add(pageNumber);
                        p.LeftIndentation = (headingsList[i].Level - 1) * tocSettings.ContentsHeadingIndent;
                        p.SpacingAfter = 3;
                        formattedContent.Paragraphs.Add(p);
                    }
                }

                if (tocSettings.ContentsTitle != null)
                {
                    if (defaults.EnableAutomaticTagging == true)
                    {
                        tocSettings.ContentsTitle.AssignStructureElement(tocStructureElement);

                        // Lays out the title once with its new structure element assigned; the
                        // large width keeps this measuring pass from wrapping.
                        tocSettings.ContentsTitle.GetContentHeight(999999.0, true);
                    }

                    CreateContent(tocSettings.ContentsTitle, false);
                }

                //add the table of entry structure element as a child of the TOC structure element passed.
                //The code can't be moved before since the structure elements
                //were constructed using a stack
                if (defaults.EnableAutomaticTagging == true)
                {
                    // Attached only after the whole tree is built on the stack, so the finished
                    // TOC element joins the parent in one piece.
                    tocStructureElement.AppendChild(tocElement);
                }

                //finally add the table of entry content
                tocContent = new PdfFlowTextContent(formattedContent);

                CreateContent(tocContent, false);

                CompleteCurrentPage();
            }

            //we restore the page context, and hope that nobody was using the TOC generation unwisely
            currentPage = originalCurrentPage;
            pageDefaults = originalPageDefaults;
            currentPageY = originalCurrentPageY;
            currentPageCompleted = originalCurrentPageCompleted;
        }

        #endregion

        #region public methods

        /// <summary>
        /// Gets the available space on the current page where the next content should be placed.
        /// </summary>
        /// <returns>The available size where the next content should fit (is guaranteed not to flow).</returns>
        public PdfSize GetAvailableSpace()
        {
            return new PdfSize(ContentWidth, ContentHeight);
        }

        /// <summary>
        /// Adds the content.
        /// </summary>
        /// <param name="flowContent">Content of the flow.</param>
        public void AddContent(PdfFlowContent flowContent)
        {
            CreateContent(flowContent, defaults.EnableAutomaticTagging);
        }

        /// <summary>
        /// Create the specified content, possibly marks it for automatic tagging.
        /// </summary>
        /// <param name="content">The content to be created.</param>
        /// <param name="useautomaticTagging">Whether to automatically tag the content.</param>
        private void CreateContent(PdfFlowContent content, bool useautomaticTagging)
        {
            if (content == null)
            {
                throw new ArgumentNullException("flowContent");
            }

            //if the document was not started, create new page
            if (currentPage == null)
            {
                CreateNewPage(fixedDocument.Pages.Count);
            }

            PdfFlowHeadingContent headingContent = content as PdfFlowHeadingContent;
            if (headingContent != null)
            {
                //we step down through the headingslist and stop once we find the first heading of smaller size (for the collection of same
                //headings we will get the upper one, since all these headings are descendants of the single item found)
                for (int j = headingsList.Count - 1; j >= 0; j--)
                {
                    // The nearest earlier heading with a smaller level becomes the parent;
                    // top-level headings keep a null parent.
                    if (headingsList[j].Level < headingContent.Level)
                    {
                        headingContent.ParentHeading = headingsList[j];
                        break;
                    }
                }

                headingsList.Add(headingContent);
                // Destination names are numbered in the order headings are added, starting at HC1,
                // so each heading gets a unique name.
                headingContent.HeadingDestinationName = string.Format("HC{0}", headingsList.Count);

                if (headingContent.AutoNumber == true)
                {
                    //creates the outiline numbering and stores it in heading instance, can be later used for
                    //TOC genration
                    ComputeOutlineNumbering(headingContent);
                }

                //create clone since we need to reset the structure element below
                content = new PdfFlowHeadingContent(headingContent);
            }

            if (useautomaticTagging == true)
            {
                //tag content
                content.AssignStructureElement(parentStrucutreElement);
            }

            bool pageSet = false;
            bool destinationSet = false;

            int position = 0;
            double heigh = 0;
            PdfVisualRectangle[] visualSpaces = new PdfVisualRectangle[] { new PdfVisualRectangle(), new PdfVisualRectangle(), new PdfVisualRectangle() };

            //prepare the content for layout
            content.ResetLayout();

            do
            {
                // Layout reports through heigh how much vertical space was used on this page;
                // currentPageY moves forward by that amount after drawing.
                position = content.Layout(pageDefaults.Margins.Left, currentPageY, ContentWidth, ContentHeight, visualSpaces, ref heigh);

                if (position == PdfFlowDrawState.ContentCompletedOnPage || position == PdfFlowDrawState.ContentCompleted)
                {
                    //arrange optional named destination on the page
                    if (destinationSet == false && content.DestinationName != null && content.DestinationName.Trim() != "")
                    {
                        destinationSet = true;
                        //create direct destination
                        PdfPageDirectDestination directDestination = new PdfPageDirectDestination();
                        directDestination.Page = currentPage;
                        directDestination.ZoomMode = PdfDestinationZoomMode.XYZ;
                        directDestination.Left = 0;
                        directDestination.Top = currentPageY;
                        directDestination.Zoom = 0;

                        PdfNamedDestination namedDest = new PdfNamedDestination();
                        namedDest.Name = content.DestinationName;
                        namedDest.Destination = directDestination;
                        fixedDocument.NamedDestinations.Add(namedDest);
                    }

                    //arrange named destination backing for the heading content
                    if (pageSet == false && headingContent != null)
                    {
                        pageSet = true;
                        headingContent.HeadingPage = currentPage;

                        PdfPageDirectDestination directDestination = new PdfPageDirectDestination();
                        directDestination.Page = currentPage;
                        directDestination.ZoomMode = PdfDestinationZoomMode.XYZ;
                        directDestination.Left = 0;
                        directDestination.Top = currentPageY;
                        directDestination.Zoom = 0;

                        PdfNamedDestination namedDest = new PdfNamedDestination();
                        namedDest.Name = headingContent.HeadingDestinationName;
                        namedDest.Destination = directDestination;
                        fixedDocument.NamedDestinations.Add(namedDest);
                    }

                    //fire the draw event
                    if (beforeContentDrawEventHandler != null)
                    {
                        PdfFlowContentDrawEventArgs evargs = new PdfFlowContentDrawEventArgs(currentPage, content);
                        // Before drawing, handlers get copies of the bounds; after drawing they
                        // get the arrays' own rectangles.
                        evargs.ContentBounds = new PdfVisualRectangle(visualSpaces[0]);
                        evargs.ContentInnerBounds = new PdfVisualRectangle(visualSpaces[1]);
                        evargs.ContentOuterBounds = new PdfVisualRectangle(visualSpaces[2]);

                        beforeContentDrawEventHandler(this, evargs);
                    }

                    content.Draw(currentPage.Graphics, pageDefaults.Margins.Left, currentPageY, ContentWidth, ContentHeight, visualSpaces);

                    if (afterContentDrawEventHandler != null)
                    {
                        PdfFlowContentDrawEventArgs evargs = new PdfFlowContentDrawEventArgs(currentPage, content);
                        evargs.ContentBounds = visualSpaces[0];
                        evargs.ContentInnerBounds = visualSpaces[1];
                        evargs.ContentOuterBounds = visualSpaces[2];

                        afterContentDrawEventHandler(this, evargs);
                    }
                    currentPageY += heigh;
                }

                // Both a partial fit and no fit at all move on to a new page inserted right after
                // the current one, which also keeps insertion order correct for contents pages
                // placed in the middle of the document.
                if (position == PdfFlowDrawState.ContentCompletedOnPage || position == PdfFlowDrawState.ContentDidNotFit)
                {
                    CompleteCurrentPage();
                    CreateNewPage(fixedDocument.Pages.IndexOf(currentPage) + 1);
                }
            }
            while (position != PdfFlowDrawState.ContentCompleted);
        }

        /// <summary>
        /// Closes the current page if binded.
        /// </summary>
        public void CloseCurrentPage()
        {
            //for binded pages move to the next one, it is safer (otherwise some issues with headings can arise with multiple cycles)
            if (currentPageCompleted == false && currentPage != null)
            {
                CompleteCurrentPage();
            }

            // The next AddContent call will start a fresh page at the end of the document.
            currentPage = null;
        }

        /// <summary>
        /// Starts a new page, completes current one.
        /// </summary>
        public void StartNewPage()
        {
            if (currentPageCompleted == false && currentPage != null)
            {
                CompleteCurrentPage();
            }

            CreateNewPage(fixedDocument.Pages.Count);
        }

        /// <summary>
        /// Gets the inner PdfFixedDocument instance.
        /// </summary>
        /// <returns>The inner PdfFixedDocument instance.</returns>
        public PdfFixedDocument GetFixedDocument()
        {
            return fixedDocument;
        }

        /// <summary>
        /// Generates the table of contents for this document.
        /// </summary>
        public void GenerateTableOfContents()
        {
            this.GenerateTableOfContents(new PdfFlowDocumentTOCSettings());
        }

        /// <summary>
        /// Generates the table of contents for this document.
        /// </summary>
        /// <param name="tocSettings">The toc settings.</param>
        public void GenerateTableOfContents(PdfFlowDocumentTOCSettings tocSettings)
        {
            if (tocSettings == null)
            {
                throw new ArgumentNullException("tocSettings");
            }

            if (tocSettings.GenerateDocumentOutline == true)
            {
                GenerateOutlinesFromHeadings(tocSettings);
            }

            if (tocSettings.GenerateContentsPage == true)
            {
                GenerateTOCContents(tocSettings);
            }
        }

        /// <summary>
        /// Saves document as stream.
        /// </summary>
        /// <param name="stream">Stream where to save the document. The stream must be writable.</param>
        /// <param name="securityHandler">The security handler used to protect the document.</param>
        /// <param name="enableObjectCompression">Indicates whether to compress PDF objects (this greatly reduces PDF file document size).</param>
        public override void Save(System.IO.Stream stream, PdfSecurityHandler securityHandler, bool enableObjectCompression)
        {
            // The last page is completed so the completed event fires and its graphics are
            // compressed before writing.
            if (currentPageCompleted == false && currentPage != null)
            {
                CompleteCurrentPage();
            }

            fixedDocument.Save(stream, securityHandler, enableObjectCompression);
        }

        #endregion
    }
}
