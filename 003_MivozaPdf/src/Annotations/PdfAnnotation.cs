/*
 * Wraps one PDF annotation dictionary and exposes its entries as typed properties, writing each
 * change straight back into that dictionary. An annotation is built in one of two ways: fresh,
 * with a minimal default dictionary, or from a loaded dictionary through EnableNode, which picks a
 * subclass by the /Subtype value. Loading then runs DisableClient, LoadConfig and PostLoad in that
 * order to pick up the appearance stream, the trigger actions and subclass data. The trigger
 * actions are cached in fields and mirrored into the /AA dictionary by RegisterAction. Flattening
 * draws the normal appearance into a tagged page content stream through EnableComponent and then
 * removes the annotation from its page.
 */
using System;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.LogicalStructure;
using Mivoza.Pdf.Actions;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// Represents a PDF annotation base.
    /// </summary>
    public class PdfAnnotation
    {
        #region Fields

        /// <summary>
        /// Scratch array that both constructors allocate with 32 elements; it is protected so
        /// derived annotations can use it.
        /// </summary>
        protected double [] doubleBuffer;
        protected PdfAnnotationType annotationType;
        /// <summary>
        /// The backing annotation dictionary. Every property reads and writes it directly, apart
        /// from the cached action fields and appearance below, which are filled from it only when
        /// the annotation is loaded.
        /// </summary>
        internal PdfCosDictionary cosDictionary;
        /// <summary>
        /// Cached trigger actions. Each is filled from /AA on load (mouse up also from /A) and
        /// written back into /AA by its property setter.
        /// </summary>
        private PdfAction pdfActionMouseEnter;
        private PdfAction pdfActionMouseLeave;
        private PdfAction pdfActionMouseDown;
        private PdfAction pdfActionMouseUp;
        private PdfAction pdfActionPageOpen;
        private PdfAction pdfActionPageClose;
        private PdfAction pdfActionPageVisible;
        private PdfAction pdfActionPageInvisible;
        protected PdfPage page;
        /// <summary>
        /// Rectangle held while no page is attached; once a page is set, it is converted into the
        /// /Rect entry.
        /// </summary>
        protected PdfVisualRectangle visualRectangle;
        protected PdfAnnotationAppearance appearance;
        /// <summary>
        /// Starts true and is cleared only when a non-null NormalAppearance is assigned.
        /// </summary>
        protected bool isStandardAppearance = true;

        #endregion

        #region .Ctor
        /// <summary>
        /// Initializes a new instance of PdfAnnotation. Protected.
        /// </summary>
        protected PdfAnnotation()
        {
            this.doubleBuffer = new double[32];
            this.cosDictionary = new PdfCosDictionaryContainer();

            // These defaults give a standalone annotation: type /Annot and flags 4, the bit the
            // Print property reads. It also gets a modification date, a /NM from a new GUID in
            // hyphenated "D" form, and a 1 by 1 rectangle at the origin until a real one is set.
            this.cosDictionary[PdfNames.Type] = PdfNames.Annot;
            this.cosDictionary[PdfNames.F] = new PdfCosNumber(4);
            // The text comes from Component.GenerateBitmap, the same helper the date setters use,
            // so ModifiedDate reads it back through Component.AllocateDrive.
            this.cosDictionary[PdfNames.M] = new PdfCosString(Component.GenerateBitmap(DateTime.Now));

            this.cosDictionary[PdfNames.NM] = new PdfCosString(Guid.NewGuid().ToString("D"));
            this.cosDictionary[PdfNames.Rect] = new PdfCosArray(new double[] { 0, 0, 1, 1 });

            // Kept equal to the default /Rect, so VisualRectangle returns a matching value before
            // any page is attached.
            this.visualRectangle = new PdfVisualRectangle(0, 0, 1, 1);
            this.annotationType = PdfAnnotationType.Unknown;
            // Goes through the setter, which writes /CreationDate only when the value differs from
            // what the getter currently parses.
            this.CreationDate = DateTime.Now;
        }

        /// <summary>
        /// Initializes a new instance of PdfAnnotation. Internal.
        /// </summary>
        /// <param name="cosDictionary">The annotation dictionary.</param>
        internal PdfAnnotation(PdfCosDictionary cosDictionary)
        {
            // The passed dictionary is kept by reference, so edits made through this object change
            // that same dictionary.
            this.cosDictionary = cosDictionary;
            this.annotationType = PdfAnnotationType.Unknown;
            this.doubleBuffer = new double[32];
            // These three virtual steps run inside the base constructor. A subclass override
            // therefore executes before that subclass's constructor body, so it can rely on field
            // initializers but not on anything the body sets. Appearance comes first, then
            // actions, then PostLoad.
            this.DisableClient();
            this.LoadConfig();
            this.PostLoad();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Get type of annotation.
        /// </summary>
        public PdfAnnotationType Type
        {
            get { return this.annotationType; }
        }

        /// <summary>
        /// Gets or sets the annotation dictionary.
        /// </summary>
        internal PdfCosDictionary OpenBookmark
        {
            // Swaps the backing dictionary without reloading actions or appearance, so the cached
            // fields keep describing the previous dictionary.
            get { return this.cosDictionary; }
            set { this.cosDictionary = value; }
        }

        /// <summary>
        /// Gets PdfCosDictionary of this annotation.
        /// </summary>
        public PdfCosDictionary CosDictionary
        {
            get { return this.cosDictionary; }
        }

        /// <summary>
        /// Get or set mouse enter action.
        /// </summary>
        public PdfAction MouseEnter
        {
            get
            {
                return this.pdfActionMouseEnter;
            }
            set
            {
                // A non-null action is stored under /E in /AA, and /AA is created if needed. Null
                // removes /E and drops /AA once it is empty; the other trigger setters follow the
                // same pattern with their own keys.
                this.pdfActionMouseEnter = value;
                this.RegisterAction("/E", this.pdfActionMouseEnter);
            }
        }

        /// <summary>
        /// Get or set mouse leave action.
        /// </summary>
        public PdfAction MouseLeave
        {
            get
            {
                return this.pdfActionMouseLeave;
            }
            set
            {
                this.pdfActionMouseLeave = value;
                this.RegisterAction("/X", this.pdfActionMouseLeave);
            }
        }

        /// <summary>
        /// Get or set mouse down action.
        /// </summary>
        public PdfAction MouseDown
        {
            get
            {
                return this.pdfActionMouseDown;
            }
            set
            {
                this.pdfActionMouseDown = value;
                this.RegisterAction("/D", this.pdfActionMouseDown);
            }
        }

        /// <summary>
        /// Get or set mouse up action.
        /// </summary>
        public PdfAction MouseUp
        {
            get
            {
                return this.pdfActionMouseUp;
            }
            set
            {
                this.pdfActionMouseUp = value;
                this.RegisterAction("/U", this.pdfActionMouseUp);
                // After the action is registered under /AA /U, the /A entry is removed. A mouse-up
                // action loaded from /A is therefore replaced rather than kept alongside, and
                // assigning null clears both.
                this.cosDictionary[PdfNames.A] = null;
            }
        }

        /// <summary>
        /// Get or set page open action.
        /// </summary>
        public PdfAction PageOpen
        {
            get
            {
                return this.pdfActionPageOpen;
            }
            set
            {
                this.pdfActionPageOpen = value;
                this.RegisterAction("/PO", this.pdfActionPageOpen);
            }
        }

        /// <summary>
        /// Get or set page close action.
        /// </summary>
        public PdfAction PageClose
        {
            get
            {
                return this.pdfActionPageClose;
            }
            set
            {
                this.pdfActionPageClose = value;
                this.RegisterAction("/PC", this.pdfActionPageClose);
            }
        }

        /// <summary>
        /// Get or set page visible action.
        /// </summary>
        public PdfAction PageVisible
        {
            get
            {
                return this.pdfActionPageVisible;
            }
            set
            {
                this.pdfActionPageVisible = value;
                this.RegisterAction("/PV", this.pdfActionPageVisible);
            }
        }

        /// <summary>
        /// Get or set page invisible action.
        /// </summary>
        public PdfAction PageInvisible
        {
            get
            {
                return this.pdfActionPageInvisible;
            }
            set
            {
                this.pdfActionPageInvisible = value;
                this.RegisterAction("/PI", this.pdfActionPageInvisible);
            }
        }

        /// <summary>
        /// Gets or sets page for this annotation.
        /// </summary>
        public PdfPage Page
        {
            get
            {
                return this.page;
            }
            internal set
            {
                this.page = value;
                if (this.page != null)
                {
                    if (this.visualRectangle != null)
                    {
                        // Converts the cached visual rectangle into page coordinates and writes
                        // /Rect, so a rectangle set before attaching is not lost.
                        this.SplitConnection = FileCollection.CheckView(this.visualRectangle, this.page);
                    }
                    // The page's rotation is copied only when the annotation's own rotation is 0,
                    // the page's is not, and the dictionary has no /P entry. An annotation with /P
                    // keeps rotation 0.
                    if (this.Rotation == 0 && this.page.Rotation != 0 && this.cosDictionary["/P"] == null)
                    {
                        this.Rotation = this.page.Rotation;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets annotation rotation.
        /// </summary>
        public virtual int Rotation
        {
            get
            {
                // A missing /Rotate reads as 0 through the default argument. Negative values are
                // shifted up by 360, so -90 gives 270 and -270 gives 90.
                int value =  this.cosDictionary.RegisterMemory("/Rotate", 0);
                if (value < 0)
                {
                    value = 360 + value;
                }
                return value;
            }
            set
            {
                // Only the four right angles are accepted, and 45 or -90 throws
                // ArgumentOutOfRangeException. An accepted angle is also handed to the
                // appearance's UpdateCondition so the two stay in step.
                switch (value)
                {
                    case 0:
                    case 90:
                    case 180:
                    case 270:
                    {
                        this.cosDictionary[PdfNames.Rotate] = new PdfCosNumber(value);
                        if (this.appearance != null)
                        {
                            this.appearance.UpdateCondition = value;
                        }
                    }
                    break;
                    default:
                        throw new ArgumentOutOfRangeException("Rotation");
                }
            }
        }

        /// <summary>
        /// Gets or sets annotation ID.
        /// </summary>
        public string ID
        {
            get
            {
                // A missing /NM reads as an empty string.
                return this.cosDictionary.GetKeyValueAsString(PdfNames.NM, "");
            }
            set
            {
                if (value != null)
                {
                    this.cosDictionary[PdfNames.NM] = new PdfCosString(value);
                }
                else
                {
                    // Assigning null removes /NM rather than storing an empty string.
                    this.cosDictionary[PdfNames.NM] = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets annotation contents.
        /// </summary>
        public virtual string Contents
        {
            get
            {
                // A missing /Contents reads as an empty string.
                return this.cosDictionary.EditComponent("/Contents", "");
            }
            set
            {
                // Comparing with the stored text first means assigning an unchanged value does not
                // rewrite the entry.
                if (value != this.Contents)
                {
                    this.cosDictionary[PdfNames.Contents] = new PdfCosString(value);
                }
            }
        }

        /// <summary>
        /// Gets or sets creation date of annotation.
        /// </summary>
        public DateTime CreationDate
        {
            get
            {
                // The stored text is parsed by Component.AllocateDrive; a missing entry passes it
                // an empty string.
                string dateString = this.cosDictionary.EditComponent("/CreationDate", "");
                return Component.AllocateDrive(dateString);
            }
            set
            {
                // The new date is compared with the parsed current one and written through
                // Component.GenerateBitmap only when they differ; ModifiedDate below follows the
                // same pattern for /M.
                if (value != this.CreationDate)
                {
                    this.cosDictionary[PdfNames.CreationDate] = new PdfCosString(Component.GenerateBitmap(value));
                }
            }
        }

        /// <summary>
        /// Gets or sets last modification date of the annotation.
        /// </summary>
        public DateTime ModifiedDate
        {
            get
            {
                string dateString = this.cosDictionary.EditComponent("/M", "");
                return Component.AllocateDrive(dateString);
            }
            set
            {
                if (value != this.ModifiedDate)
                {
                    this.cosDictionary[PdfNames.M] = new PdfCosString(Component.GenerateBitmap(value));
                }
            }
        }

        /// <summary>
        /// Gets or sets if annotation is invisible.
        /// </summary>
        public bool Invisible
        {
            get
            {
                // Each flag property tests or sets one bit of /F. This one uses value 1, and the
                // following properties use 2, 4, 8 and so on up to 512.
                return this.IsFlagSet(1);
            }
            set
            {
                this.SetFlag(1, value);
            }
        }

        /// <summary>
        /// Gets or sets if annotation is hidden.
        /// </summary>
        public bool Hidden
        {
            get
            {
                return this.IsFlagSet(2);
            }
            set
            {
                this.SetFlag(2, value);
            }
        }

        /// <summary>
        /// Gets or sets if annotation is printed.
        /// </summary>
        public bool Print
        {
            get
            {
                return this.IsFlagSet(4);
            }
            set
            {
                this.SetFlag(4, value);
            }
        }

        /// <summary>
        /// Gets or sets if annotation is not zoomable.
        /// </summary>
        public bool NoZoom
        {
            get
            {
                return this.IsFlagSet(8);
            }
            set
            {
                this.SetFlag(8, value);
            }
        }

        /// <summary>
        /// Gets or sets if annotation is not rotatable.
        /// </summary>
        public bool NoRotate
        {
            get
            {
                return this.IsFlagSet(16);
            }
            set
            {
                this.SetFlag(16, value);
            }
        }

        /// <summary>
        /// Gets or sets if annotation is not viewable.
        /// </summary>
        public bool NoView
        {
            get
            {
                return this.IsFlagSet(32);
            }
            set
            {
                this.SetFlag(32, value);
            }
        }

        /// <summary>
        /// Gets or sets if annotation is read only.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                return this.IsFlagSet(64);
            }
            set
            {
                this.SetFlag(64, value);
            }
        }

        /// <summary>
        /// Gets or sets if annotation is locked.
        /// </summary>
        public bool Locked
        {
            get
            {
                return this.IsFlagSet(128);
            }
            set
            {
                this.SetFlag(128, value);
            }
        }

        /// <summary>
        /// Gets or sets if annotation has ToggleNoView bit set.
        /// </summary>
        public bool ToggleNoView
        {
            get
            {
                return this.IsFlagSet(256);
            }
            set
            {
                this.SetFlag(256, value);
            }
        }

        /// <summary>
        /// Gets or sets if annotation contents are locked.
        /// </summary>
        public bool LockedContents
        {
            get
            {
                return this.IsFlagSet(512);
            }
            set
            {
                this.SetFlag(512, value);
            }
        }

        /// <summary>
        /// Gets or sets the position of annotation rectangle on page in standard coordinate space.
        /// </summary>
        internal virtual PdfStandardRectangle SplitConnection
        {
            get
            {
                // Returns null when /Rect is missing or is not an array.
                PdfStandardRectangle rectangle = null;
                PdfCosArray rect = this.cosDictionary[PdfNames.Rect] as PdfCosArray;
                if (rect != null)
                {
                    rectangle = new PdfStandardRectangle(rect);
                }

                return rectangle;
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("PdfRectangle", "The annotation rectangle cannot be null.");

                // The passed rectangle itself is reordered so the lower-left corner holds the
                // minimums. For example, LLX 10, LLY 50, URX 5, URY 20 becomes LLX 5, LLY 20, URX
                // 10, URY 50 before it is stored.
                if (value.LLX > value.URX)
                {
                    var temp = value.LLX;
                    value.LLX = value.URX;
                    value.URX = temp;
                }

                if (value.LLY > value.URY)
                {
                    var temp = value.LLY;
                    value.LLY = value.URY;
                    value.URY = temp;
                }

                // The rectangle's own COS array becomes /Rect.
                this.cosDictionary[PdfNames.Rect] = value.COSObject;
            }
        }

        /// <summary>
        /// Gets or sets the position of annotation rectangle on page in visual coordinate space (on PDF viewer).
        /// </summary>
        public virtual PdfVisualRectangle VisualRectangle
        {
            get
            {
                // Without a page there is nothing to convert against, so the cached value is
                // returned. With a page, /Rect is the source and FileCollection.DisconnectServer
                // converts it.
                if (this.page == null)
                {
                    return this.visualRectangle;
                }
                return FileCollection.DisconnectServer(this.SplitConnection, this.Page);
            }
            set
            {
                // The cache is always updated, so the value survives until a page is attached;
                // with a page attached, /Rect is rewritten at once.
                this.visualRectangle = value;
                if (this.page != null)
                {
                    this.SplitConnection = FileCollection.CheckView(value, this.page);
                }
            }
        }

        /// <summary>
        /// Gets or sets normal annotation appearance.
        /// </summary>
        public virtual PdfAnnotationAppearance NormalAppearance
        {
            get
            {
                return this.appearance;
            }
            set
            {
                // Assigning the same reference again does nothing.
                if (this.appearance != value)
                {
                    this.appearance = value;
                    if (this.appearance != null)
                    {
                        // A new /AP holding only /N replaces any existing one, so /R and /D
                        // entries and state sub-dictionaries are dropped.
                        PdfCosDictionary apDictionary = new PdfCosDictionary();
                        apDictionary[PdfNames.N] = this.appearance.ContentStreamContainer;
                        this.cosDictionary[PdfNames.AP] = apDictionary;
                        this.isStandardAppearance = false;
                    }
                    else
                    {
                        // Null removes /AP entirely and leaves isStandardAppearance unchanged.
                        this.cosDictionary[PdfNames.AP] = null;
                    }
                }
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Converts all dynamic aspects of this annotation to static part of the page.
        /// </summary>
        public void Flatten()
        {
            // Flattens with no structure element, so the drawing is not wrapped in a tagged
            // element.
            this.Flatten(null);
        }

        /// <summary>
        /// Converts all dynamic aspects of this annotation to static part of the page.
        /// </summary>
        /// <param name="structureElement">Parent element for flatten operation.</param>
        public virtual void Flatten(PdfStructureElement structureElement)
        {
            // contentStream ends up as the tagged stream that receives the drawing. drive records
            // whether that stream is new and must still be appended to /Contents.
            PdfCosStream contentStream = null;
            bool drive = true;

            // Flattening needs an attached page; a single Contents stream is wrapped in an array.
            PdfCosArray contents = this.Page.ContentStreamContainer[PdfNames.Contents] as PdfCosArray;
            if (contents == null)
            {
                // A page whose /Contents is a single stream, or is missing, gets an array holding
                // that stream or nothing, and the array is stored back on the page.
                PdfCosStream single = this.Page.ContentStreamContainer[PdfNames.Contents] as PdfCosStream;
                contents = new PdfCosArray();
                if (single != null)
                {
                    contents.Add(single);
                }
                this.Page.ContentStreamContainer[PdfNames.Contents] = contents;
            }
            
   
            // Looks for a stream tagged under IconEditor.nameID with IconEditor.timerCount's
            // value, so repeated flattens on one page share one stream. If several match, the last
            // one wins.
            for (int i = 0; i < contents.Length; i++)
            {
                PdfCosStream temp = contents[i] as PdfCosStream;
                if (temp.GetKeyValueAsString(IconEditor.nameID, "") == IconEditor.timerCount.Value)
                {
                    contentStream = temp;
                    drive = false;
                }
            }

            if (contentStream == null)
            {
                // No tagged stream exists yet, so a new one is tagged and given an empty
                // PdfBlockStream to append to.
                contentStream = new PdfCosStream();
                contentStream[IconEditor.nameID] = IconEditor.timerCount;
                contentStream.InternalStream = new PdfBlockStream();
            }

            if (structureElement != null)
            {
                // With a structure element, the appended drawing is opened and closed inside that
                // element on the page graphics.
                this.Page.Graphics.BeginStructureElement(structureElement);
            }
            this.EnableComponent(contentStream.InternalStream);
            if (structureElement != null)
            {
                this.Page.Graphics.EndStructureElement();
            }

            // Removal comes after drawing because EnableComponent still reads this annotation's
            // rectangle and page.
            this.Page.Annotations.Remove(this);
            // A reused stream is already in the array; adding it again would make the page draw it
            // twice.
            if (drive)
            {
                contents.Add(contentStream);
            }
        }

        /// <summary>
        /// Creates visual representation of this annotation.
        /// </summary>
        /// <param name="overrideExisting">Indicates if existing appearance should be overridden.</param>
        public void CreateAppearance(bool overrideExisting)
        {
            PdfCosDictionary cosAnnotationDictionary = this.cosDictionary[PdfNames.AP] as PdfCosDictionary;
            // Builds an appearance only when /AP is missing or an override is asked for. The base
            // NavigateOptions is empty, so on a plain annotation nothing is created.
            if (cosAnnotationDictionary == null || overrideExisting)
            {
                this.NavigateOptions();
            }
        }
        #endregion

        #region Internal

        /// <summary>
        ///  Creates PdfAnnotation object from PdfCosDictionary. Not for public use.
        /// </summary>
        /// <param name="cosDictionary">The annotation dictionary.</param>
        /// <returns>The annotation matching the dictionary subtype.</returns>
        internal static PdfAnnotation EnableNode(PdfCosDictionary cosDictionary)
        {
            PdfAnnotation annotation = null;

            // A missing /Subtype reads as an empty string and falls through to the plain base
            // class.
            string subtype = cosDictionary.GetKeyValueAsString(PdfNames.Subtype, "");

            if (subtype == "/Text")
            {
                annotation = new PdfTextAnnotation(cosDictionary);
            }
            else if (subtype == "/Stamp")
            {
                annotation = new PdfRubberStampAnnotation(cosDictionary);
            }
            else if (subtype == "/FileAttachment")
            {
                annotation = new PdfFileAttachmentAnnotation(cosDictionary);
            }
            else if (subtype == "/Circle")
            {
                annotation = new PdfCircleAnnotation(cosDictionary);
            }
            else if (subtype == "/Square")
            {
                annotation = new PdfSquareAnnotation(cosDictionary);
            }
            else if (subtype == "/Ink")
            {
                // FindAction runs after the constructor, so it sees the appearance and actions
                // already loaded.
                annotation = new PdfInkAnnotation(cosDictionary);
                (annotation as PdfInkAnnotation).FindAction();
            }
            else if (subtype == "/Line")
            {
                annotation = new PdfLineAnnotation(cosDictionary);
            }
            else if (subtype == "/Link")
            {
                annotation = new PdfLinkAnnotation(cosDictionary);
            }
            else if (subtype == "/Highlight")
            {
                // The four text markup subtypes (Highlight, Underline, StrikeOut, Squiggly) share
                // one class, which keeps the subtype in its dictionary.
                annotation = new PdfTextMarkupAnnotation(cosDictionary);
            }
            else if (subtype == "/Underline")
            {
                annotation = new PdfTextMarkupAnnotation(cosDictionary);
            }
            else if (subtype == "/StrikeOut")
            {
                annotation = new PdfTextMarkupAnnotation(cosDictionary);
            }
            else if (subtype == "/Squiggly")
            {
                annotation = new PdfTextMarkupAnnotation(cosDictionary);
            }
            else if (subtype == "/FreeText")
            {
                annotation = new PdfFreeTextAnnotation(cosDictionary);
            }
            else if (subtype == "/Screen")
            {
                annotation = new PdfScreenAnnotation(cosDictionary);
            }
            else if (subtype == "/Sound")
            {
                annotation = new PdfSoundAnnotation(cosDictionary);
            }
            else if (subtype == "/RichMedia")
            {
                annotation = new PdfRichMediaAnnotation(cosDictionary);
            }
            else if (subtype == "/Polygon")
            {
                annotation = new PdfPolygonAnnotation(cosDictionary);
            }
            else if (subtype == "/PolyLine")
            {
                annotation = new PdfPolylineAnnotation(cosDictionary);
            }
            else if (subtype == "/3D")
            {
                annotation = new Pdf3DAnnotation(cosDictionary);
            }
            else if (subtype == "/Redact")
            {
                annotation = new PdfRedactionAnnotation(cosDictionary);
            }
            else
            {
                // Unrecognized subtypes still load as a plain annotation, with their dictionary
                // kept unchanged.
                annotation = new PdfAnnotation(cosDictionary);
            }

            return annotation;
        }

        /// <summary>
        /// Returns the normal appearance stream to draw, or null. If /AP is missing it first asks
        /// NavigateOptions to build one, and when /AS names a state it picks that state's entry
        /// under /N.
        /// </summary>
        internal virtual PdfCosStream UpdateComponent()
        {
            PdfCosStream stream = null;
            PdfCosDictionary aps = this.cosDictionary[PdfNames.AP] as PdfCosDictionary;

            if (aps == null)
            {
                this.NavigateOptions();
                aps = this.cosDictionary[PdfNames.AP] as PdfCosDictionary;
            }
            if (aps != null)
            {
                PdfCosDictionary n = aps[PdfNames.N] as PdfCosDictionary;
                string AS = this.cosDictionary.GetKeyValueAsString(PdfNames.AS, "");

                // For example, /AS /On with /N as a dictionary of states selects /N /On. An empty
                // /AS keeps /N itself.
                if (AS != "" && n != null)
                {
                    n = n[AS] as PdfCosDictionary;
                }
                // Stays null when the chosen entry is not a stream, such as a state dictionary
                // with no /AS.
                stream = n as PdfCosStream;
            }
            return stream;
        }

        /// <summary>
        /// Hook for subclasses to build /AP; both CreateAppearance and UpdateComponent call it, and
        /// here it does nothing.
        /// </summary>
        internal virtual void NavigateOptions()
        {
        }

        /// <summary>
        /// Loading step that wraps an existing normal appearance stream in a
        /// PdfAnnotationAppearance so NormalAppearance returns it.
        /// </summary>
        internal virtual void DisableClient()
        {
            PdfCosDictionary aps = this.cosDictionary[PdfNames.AP] as PdfCosDictionary;

            if (aps != null)
            {
                // Only a direct /N stream is wrapped. When /N is a dictionary of states,
                // appearance stays null.
                PdfCosStream n = aps[PdfNames.N] as PdfCosStream;
                if (n != null)
                {
                    this.appearance = new PdfAnnotationAppearance(n);
                    n.OrderDisk = false;
                }
            }
        }

        /// <summary>
        /// Runs after the appearance and the actions of a loaded annotation are read; subclasses
        /// read their own entries here (a field widget reads its default font).
        /// </summary>
        internal virtual void PostLoad()
        {
        }

        internal virtual void LoadConfig()
        {
            // Each trigger key in /AA that holds a dictionary fills its matching cached field.
            PdfCosDictionary cosActionDictionary = this.cosDictionary[PdfNames.AA] as PdfCosDictionary;
            if (cosActionDictionary != null)
            { 
                this.InitAdditionalAction(cosActionDictionary, "/E", ref this.pdfActionMouseEnter);
                this.InitAdditionalAction(cosActionDictionary, "/X", ref this.pdfActionMouseLeave);
                this.InitAdditionalAction(cosActionDictionary, "/D", ref this.pdfActionMouseDown);
                this.InitAdditionalAction(cosActionDictionary, "/U", ref this.pdfActionMouseUp);
                this.InitAdditionalAction(cosActionDictionary, "/PO", ref this.pdfActionPageOpen);
                this.InitAdditionalAction(cosActionDictionary, "/PC", ref this.pdfActionPageClose);
                this.InitAdditionalAction(cosActionDictionary, "/PV", ref this.pdfActionPageVisible);
                this.InitAdditionalAction(cosActionDictionary, "/PI", ref this.pdfActionPageInvisible);
            }

            // /A is read after /AA, so when both exist the /A action overwrites the /AA /U action
            // in the mouse-up field.
            PdfCosDictionary cosUserActionDictionary = this.cosDictionary[PdfNames.A] as PdfCosDictionary;
            if (cosUserActionDictionary != null)
            {
                this.pdfActionMouseUp = PdfAction.CreateAction(cosUserActionDictionary);
            }
        }

        /// <summary>
        /// The ref parameter lets one helper fill any of the eight cached fields. The field is left
        /// unchanged when the key is missing or is not a dictionary.
        /// </summary>
        protected void InitAdditionalAction(PdfCosDictionary aaDictionary, string actionKey, ref PdfAction action)
        {
            PdfCosDictionary cosAction = aaDictionary[actionKey] as PdfCosDictionary;

            if (cosAction != null)
            {
                action = PdfAction.CreateAction(cosAction);
            }
        }

        internal void RegisterAction(string actionKey, PdfAction action)
        {
            // Non-null actions are stored by their COS dictionary under the key, and /AA is
            // created on first use.
            if (action != null)
            {
                PdfCosDictionary xd = this.cosDictionary[PdfNames.AA] as PdfCosDictionary;
                if (xd == null)
                {
                    xd = new PdfCosDictionary();
                    this.cosDictionary[PdfNames.AA] = xd;
                }
                
                xd[actionKey] = action.CosAction;
            }
            else
            {
                // With a null action, /AA is never created, only trimmed.
                PdfCosDictionary cosActionDictionary = this.cosDictionary[PdfNames.AA] as PdfCosDictionary;
                if (cosActionDictionary != null)
                {
                    cosActionDictionary[actionKey] = null;
                    // An empty /AA is removed so no bare dictionary is left behind.
                    if (cosActionDictionary.Count == 0)
                    {
                        this.cosDictionary[PdfNames.AA] = null;
                    }
                }
            }
        }

        /// <summary>
        /// Appends to the given stream the page operators that draw the normal appearance inside
        /// the annotation rectangle, and registers that appearance as an XObject in the page
        /// resources. Nothing is written when there is no appearance stream or the rectangle has
        /// zero width or height.
        /// </summary>
        internal void EnableComponent(Stream stream)
        {
            //Field names
            //L = Left X coord
            //R = Right X Coord
            //T = Top Y Coord
            //B = Bottom Y Coord
            //cW = Content Width
            //cH = Content Height
            //sX = X scale factor (for scaling extent to fit the bounding box specified in the rectangle)
            //sY = Y scale factor
            //X1 = X position of created stream content
            //Y1 = Y position of created stream content

            PdfStandardRectangle rect = this.SplitConnection;

            // Taking minimums keeps the left and bottom edges correct even if /Rect was stored
            // with swapped corners.
            double L = Math.Min(rect.LLX, rect.URX);
            double B = Math.Min(rect.LLY, rect.URY);

            double cW = rect.Width;
            double cH = rect.Height;

            PdfCosStream normal = this.UpdateComponent();

            if (normal != null &&  cW > 0 && cH > 0)
            {
                double[] _matrix = null;

                PdfMatrix transformMatrix = new PdfMatrix();

                PdfCosArray matrix = normal[PdfNames.Matrix] as PdfCosArray;
   
                if (matrix != null)
                {
                    // The form /Matrix supplies six numbers; without it the identity matrix from
                    // the previous line is used.
                    _matrix = matrix.LoadConfig();
                    transformMatrix = new PdfMatrix(_matrix[0], _matrix[1], _matrix[2], _matrix[3], _matrix[4], _matrix[5]);
                }

                PdfCosArray bBoxCosArray = normal[PdfNames.BBox] as PdfCosArray;

                // A missing /BBox gets a 1 by 1 default written into the appearance stream itself,
                // so the XObject then carries one.
                if (bBoxCosArray == null)
                {
                    bBoxCosArray = new PdfCosArray(new double[] { 0, 0, 1, 1 });
                    normal[PdfNames.BBox] = bBoxCosArray;
                }

                double[] _bbox = bBoxCosArray.LoadConfig();

                // The box is mapped through the form matrix first, so scaling fits the box as it
                // will actually be drawn.
                _bbox = transformMatrix.TransformRectangle(_bbox[0], _bbox[1], _bbox[2], _bbox[3]);

                // Scale factors fit the transformed box into the rectangle. For example, Rect 100
                // 200 300 250 gives cW 200 and cH 50; a BBox of 0 0 100 25 then gives sX 2 and sY
                // 2. A zero-width or zero-height box yields 0 instead of dividing.
                double sX = _bbox[2] == _bbox[0] ? 0 : cW / (_bbox[2] - _bbox[0]);
                double sY = _bbox[3] == _bbox[1] ? 0 : cH / (_bbox[3] - _bbox[1]);
                
                // Offsets move the box's lower-left corner onto L, B. In the example above, X1 is
                // 100 - 0 * 2 = 100 and Y1 is 200.
                double X1 = L - _bbox[0] * sX;
                double Y1 = B - _bbox[1] * sY;

                // Seeking to the end makes the operators append to what the stream already holds,
                // such as drawings from earlier flattens.
                stream.Seek(0, SeekOrigin.End);

                //Creates stream content
                //q
                ControlSerializer.AddToolbar(stream, " q\n");

                // The rectangle L B cW cH written here becomes a clip path through the following
                // "re W n", so the appearance cannot draw outside the annotation area.
                ControlSerializer.DetachAspect(stream, new double[] { L, B, cW, cH });

                //re
                ControlSerializer.AddToolbar(stream, " re W n\n");

                //If sX == 0 or sY == 0, writing content stream to bypass divide by zero exception.
                ControlSerializer.DetachAspect(stream, new double[] { sX, 0, 0, sY, X1, Y1 });

                ControlSerializer.AddToolbar(stream, " cm\n");

                // A fresh GUID name keeps this XObject from clashing with names already in the
                // page resources.
                string name = "/" + Guid.NewGuid().ToString().ToUpper();

                ControlSerializer.AddToolbar(stream, name + " Do\n");

                ControlSerializer.AddToolbar(stream, " Q\n");

                // Page /Resources and its /XObject dictionary are created if missing, so the Do
                // operator written above always has a target.
                PdfCosDictionary resources = this.Page.ContentStreamContainer[PdfNames.Resources] as PdfCosDictionary;
                if (resources == null)
                {
                    resources = new PdfCosDictionary();
                    this.Page.ContentStreamContainer[PdfNames.Resources] = resources;
                }

                PdfCosDictionary xObjects = resources[PdfNames.XObject] as PdfCosDictionary;
                if (xObjects == null)
                {
                    xObjects = new PdfCosDictionary();
                    resources[PdfNames.XObject] = xObjects;
                }

                // The name written after Do is bound here to the appearance stream.
                xObjects[name] = normal;
            }
        }

        /// <summary>
        /// Visits each entry of /AP (such as /N, /R or /D) that is a dictionary and passes it to
        /// DeployGroup.
        /// </summary>
        internal void RegisterConnection()
        {
            PdfCosDictionary aps = this.cosDictionary[PdfNames.AP] as PdfCosDictionary;
            if (aps != null)
            {
                foreach (string key in aps.Keys)
                {
                    PdfCosName fNK = PdfNames.GetMatchingName(key);
                    PdfCosDictionary fN = aps[fNK] as PdfCosDictionary;
                    if (fN != null)
                    {
                        this.DeployGroup(fN);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a form matrix that turns content by the annotation's rotation inside its
        /// rectangle. For example, rotation 90 with width 100 gives 0 1 -1 0 100 0, which maps
        /// point x, y to 100 - y, x. Other angles keep the identity.
        /// </summary>
        internal PdfCosArray ViewFile()
        {
            //Create form matrix
            PdfCosArray matrix = new PdfCosArray(new double[] { 1, 0, 0, 1, 0, 0 });
            int rotation = this.Rotation;
            switch (rotation)
            {
                // Negative cases pair with their positive equivalents, although the Rotation
                // getter already shifts negatives up by 360.
                case 90:
                case -270:
                {
                    matrix = new PdfCosArray(new double[] { 0, 1, -1, 0, this.SplitConnection.Width, 0 });
                }
                break;
                case 180:
                case -180:
                {
                    matrix = new PdfCosArray(new double[] { -1, 0, 0, -1, this.SplitConnection.Width, this.SplitConnection.Height });
                }
                break;
                case 270:
                case -90:
                {
                    matrix = new PdfCosArray(new double[] { 0, -1, 1, 0, 0, this.SplitConnection.Height });
                }
                break;
            }

            return matrix;
        }
        #endregion

        #region Private

        /// <summary>
        /// A form XObject passes its /Resources to FileCollection.DetachAspect. Any other
        /// dictionary is treated as a set of appearance states, and each state's /Resources is
        /// passed on instead.
        /// </summary>
        private void DeployGroup(PdfCosDictionary componentDictionary)
        {
            string type = componentDictionary.GetKeyValueAsString(PdfNames.Subtype, "");
            if (type == "/Form")
            {
                PdfCosDictionary resources = componentDictionary[PdfNames.Resources] as PdfCosDictionary;
                if (resources != null)
                {
                    FileCollection.DetachAspect(resources);
                }
            }
            else
            {
                string[] keys = componentDictionary.Keys;
                PdfCosName name = null;

                for (int i = 0; i < keys.Length; i++)
                {
                    name = PdfNames.GetMatchingName(keys[i]);
                    PdfCosDictionary sN = componentDictionary[name] as PdfCosDictionary;
                    if (sN != null)
                    {
                        PdfCosDictionary resources = sN[PdfNames.Resources] as PdfCosDictionary;
                        if (resources != null)
                        {
                            FileCollection.DetachAspect(resources);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A missing /F counts as 0, so every flag reads false. The test needs all bits of the mask
        /// set; with /F 6, bit 2 is true and bit 4 is true, but bit 1 is false.
        /// </summary>
        private bool IsFlagSet(int bit)
        {
            int f = 0;
            PdfCosNumber cosF = this.cosDictionary[PdfNames.F] as PdfCosNumber;
            if (cosF != null)
            {
                f = (int)cosF.Value;
            }
            return (f & bit) == bit;
        }

        /// <summary>
        /// Creates /F if it is missing, then sets or clears only the given bit. For example, /F 4
        /// with SetFlag(2, true) becomes 6, and SetFlag(4, false) then leaves 2.
        /// </summary>
        internal void SetFlag(int bit, bool value)
        {
            PdfCosNumber cosF = this.cosDictionary[PdfNames.F] as PdfCosNumber;
            if (cosF == null)
            {
                cosF = new PdfCosNumber();
                this.cosDictionary[PdfNames.F] = cosF;
            }

            int f = (int)cosF.Value;
            if (value)
            {
                f |= bit;
            }
            else
            {
                f &= ~bit;
            }
            
            cosF.Value = f;
        }
        #endregion
    }
}
