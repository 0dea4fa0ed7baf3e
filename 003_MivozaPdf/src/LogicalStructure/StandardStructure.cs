using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.LogicalStructure
{
    /// <summary>
    /// Represents attribute object that specifies formating of form fields.
    /// </summary>
    public class PdfStandardPrintFieldAttribute : PdfStructureElementAttribute
    {
        /// <summary>
        /// Initializes new instance of PdfStandardPrintFieldAttribute class.
        /// </summary>
        public PdfStandardPrintFieldAttribute()
        {
            // /O identifies the attribute owner, and PrintField marks the dictionary as the
            // standard printed form field attribute set.
            CosDictionary[PdfNames.O] = PdfNames.PrintField;
        }

        /// <summary>
        /// Gets or sets the description of the field.
        /// </summary>
        public string Description
        {
            get
            {
                return CosDictionary.GetKeyValueAsString(PdfNames.Desc, "");
            }
            set
            {
                CosDictionary[PdfNames.Desc] = value != null ? new PdfCosString(value) : null;
            }
        }

        /// <summary>
        /// Gets or sets the form field type.
        /// </summary>
        public PdfStandardPrintFieldRole Role
        {
            get
            {
                PdfStandardPrintFieldRole retVal = PdfStandardPrintFieldRole.NotSet;
                // Role names are compared with their leading slash and are case-sensitive. An
                // unknown or missing role reads as NotSet.
                switch (CosDictionary.GetKeyValueAsString(PdfNames.Role, ""))
                {
                    case "/rb":
                        retVal = PdfStandardPrintFieldRole.Radiobutton;
                        break;
                    case "/cb":
                        retVal = PdfStandardPrintFieldRole.Checkbox;
                        break;
                    case "/pb":
                        retVal = PdfStandardPrintFieldRole.Pushbutton;
                        break;
                    case "/tv":
                        retVal = PdfStandardPrintFieldRole.Textbox;
                        break;
                    case "/lb":
                        retVal = PdfStandardPrintFieldRole.Listbox;
                        break;
                }
                return retVal;
            }
            set
            {
                // NotSet, or any value not listed, leaves roleName null, and that removes /Role.
                string roleName = null;
                switch (value)
                {
                    case PdfStandardPrintFieldRole.Radiobutton:
                        roleName = "/rb";
                        break;
                    case PdfStandardPrintFieldRole.Checkbox:
                        roleName = "/cb";
                        break;
                    case PdfStandardPrintFieldRole.Pushbutton:
                        roleName = "/pb";
                        break;
                    case PdfStandardPrintFieldRole.Textbox:
                        roleName = "/tv";
                        break;
                    case PdfStandardPrintFieldRole.Listbox:
                        roleName = "/lb";
                        break;
                }
                CosDictionary[PdfNames.Role] = roleName != null ? new PdfCosName(roleName) : null;
            }
        }

        /// <summary>
        /// Indicates state of checkbox or radibutton form fields.
        /// </summary>
        public PdfStandardPrintFieldChecked Checked
        {
            get
            {
                PdfStandardPrintFieldChecked retVal = PdfStandardPrintFieldChecked.Off;
                // A missing or unrecognised /Checked reads as Off.
                switch (CosDictionary.GetKeyValueAsString(PdfNames.Checked, ""))
                {
                    case "/off":
                        retVal = PdfStandardPrintFieldChecked.Off;
                        break;
                    case "/on":
                        retVal = PdfStandardPrintFieldChecked.On;
                        break;
                    case "/neutral":
                        retVal = PdfStandardPrintFieldChecked.Neutral;
                        break;
                }
                return retVal;
            }
            set
            {
                // The name is built from the enum member's name in lower case, so On is written as
                // /on, matching what the getter expects. Renaming an enum member changes the
                // stored name.
                CosDictionary[PdfNames.Checked] = new PdfCosName("/" + value.ToString().ToLower());
            }
        }
    }

    /// <summary>
    /// Represents document structure types defined in ISO-32000 standard.
    /// </summary>
    public class PdfStandardStructureTypes
    {
        /// <summary>
        /// A generic illustration, such as any diagram, graph, map, or simple drawing, whose representation in PDF requires use of the graphics operators.
        /// </summary>
        public const string Figure = "Figure";

        /// <summary>
        /// A mathematical formula.
        /// </summary>
        public const string Formula = "Formula";

        /// <summary>
        /// A container for the children of a mapped container
        /// </summary>
        public const string NonStructuralElement = "NonStruct";

        /// <summary>
        /// Defines an artifact
        /// </summary>
        public const string Artifact = "Artifact";

        /// <summary>
        /// A subordinate part of a document
        /// </summary>
        public const string Part = "Part";

        /// <summary>
        /// A relatively self-contained body of text constituting a single narrative or exposition.
        /// </summary>
        public const string Article = "Art";

        /// <summary>
        /// A section of a larger document.
        /// </summary>
        public const string Section = "Sect";

        /// <summary>
        /// A container for grouping related content elements
        /// </summary>
        public const string Div = "Div";

        /// <summary>
        /// An organized collection of TOC items and/or other TOCs.
        /// </summary>
        public const string TableOfContents = "TOC";

        /// <summary>
        /// An item in a table of contents (TOC), which may include a title and a page number.
        /// </summary>
        public const string TableOfContentsItem = "TOCI";

        /// <summary>
        /// Sequence of document or section title.
        /// </summary>
        public const string Title = "Title";

        /// <summary>
        /// A prose paragraph
        /// </summary>
        public const string Paragraph = "P";

        /// <summary>
        /// Heading level 1.
        /// </summary>
        public const string Heading1 = "H1";

        /// <summary>
        /// Heading level 2.
        /// </summary>
        public const string Heading2 = "H2";

        /// <summary>
        /// Heading level 3.
        /// </summary>
        public const string Heading3 = "H3";

        /// <summary>
        /// Heading level 4.
        /// </summary>
        public const string Heading4 = "H4";

        /// <summary>
        /// Heading level 5.
        /// </summary>
        public const string Heading5 = "H5";

        /// <summary>
        /// Heading level 6.
        /// </summary>
        public const string Heading6 = "H6";

        /// <summary>
        /// Generic heading element.
        /// </summary>
        public const string Heading = "H";

        /// <summary>
        /// A short inline note, such as a footnote, endnote, or sidebar note.
        /// </summary>
        public const string FENote = "FENote";

        /// <summary>
        /// Emphasized inline text.
        /// </summary>
        public const string Emphasis = "Em";

        /// <summary>
        /// Strongly emphasized inline text.
        /// </summary>
        public const string Strong = "Strong";

        /// <summary>
        /// An inline portion of text having different text properties from the surrounding text.
        /// </summary>
        public const string Span = "Span";

        /// <summary>
        /// A subsection of a larger, multipart, work, such as a subsection of a book, chapter, or article.
        /// </summary>
        public const string Subdivision = "Sub";

        /// <summary>
        /// The label portion of a list item, containing such content as a bullet character or a number.
        /// </summary>
        public const string Label = "Lbl";

        /// <summary>
        /// A block-level container for one or more contiguous blocks of block-level content.
        /// </summary>
        public const string BlockQuote = "BlockQuote";

        /// <summary>
        ///  A brief portion of text attributed to someone other than the text's author.
        /// </summary>
        public const string Quote = "Quote";

        /// <summary>
        /// A note or reference that is optionally included as part of a column layout, page layout, rubric, box, or listing.
        /// </summary>
        public const string Note = "Note";

        /// <summary>
        /// Defines verbatim source code.
        /// </summary>
        public const string Code = "Code";

        /// <summary>
        /// Defines location that identifies source of a document.
        /// </summary>
        public const string Reference = "Reference";

        /// <summary>
        /// Container for sequence of words and phrases (with text paragraphs), seldom used.
        /// </summary>
        public const string Index = "Index";

        /// <summary>
        /// A hypertext link.
        /// </summary>
        public const string Link = "Link";

        /// <summary>
        /// Annotation.
        /// </summary>
        public const string Annotation = "Annot";

        /// <summary>
        ///  Identifies form field.
        /// </summary>
        public const string Form = "Form";

        /// <summary>
        /// Text run with explanatory notation to indicate the proper sounds for the main text.
        /// </summary>
        public const string Ruby = "Ruby";

        /// <summary>
        /// Element of Ruby annotation.
        /// </summary>
        public const string RubyBaseText = "RB";

        /// <summary>
        /// Element of Ruby annotation.
        /// </summary>
        public const string RubyAnnotationText = "RT";

        /// <summary>
        /// Element of Ruby annotation.
        /// </summary>
        public const string RubyPunctuation = "RP";

        /// <summary>
        /// A vertical Japanese text annotation.
        /// </summary>
        public const string Warichu = "Warichu";

        /// <summary>
        /// element of Warichu annotation.
        /// </summary>
        public const string WarichuText = "WT";

        /// <summary>
        /// Element of Warichu annotation.
        /// </summary>
        public const string WarichuPunctuation = "WP";

        /// <summary>
        /// list, such as a bulleted list
        /// </summary>
        public const string List = "L";

        /// <summary>
        /// list item
        /// </summary>
        public const string ListItem = "LI";

        /// <summary>
        /// body of a list item
        /// </summary>
        public const string ListItemBody = "LBody";

        /// <summary>
        /// Table element.
        /// </summary>
        public const string Table = "Table";

        /// <summary>
        /// Table row element.
        /// </summary>
        public const string TableRow = "TR";

        /// <summary>
        /// Table header cell element.
        /// </summary>
        public const string TableHeaderCell = "TH";

        /// <summary>
        /// Table data cell element.
        /// </summary>
        public const string TableDataCell = "TD";

        /// <summary>
        /// Table out of row sections.
        /// </summary>
        public const string TableHeader = "THead";

        /// <summary>
        /// Table out of row sections.
        /// </summary>
        public const string TableBody = "TBody";

        /// <summary>
        /// Table out of row sections.
        /// </summary>
        public const string TableFooter = "TFoot";

        /// <summary>
        /// A label for a figure, a formula, or a table. Caption text may accompany other content items, such as tables, lists, and figures.
        /// </summary>
        public const string Caption = "Caption";

        /// <summary>
        /// Represents a document.
        /// </summary>
        public const string Document = "Document";

        /// <summary>
        /// Specifies a subset of documnet.
        /// </summary>
        public const string DocumentFragment = "DocumentFragment";

        /// <summary>
        /// An item of generic significance in a document
        /// </summary>
        public const string Aside = "Aside";
    }

    /// <summary>
    /// Represents attribute object that determines attributes shared by one or more cells in a table structure element.
    /// </summary>
    public class PdfStandardTableAttribute : PdfStructureElementAttribute
    {
        /// <summary>
        /// Initializes new instance of PdfStandardTableAttribute class.
        /// </summary>
        public PdfStandardTableAttribute()
        {
            CosDictionary[PdfNames.O] = PdfNames.Table;
            headers = new PdfStringCollection();
            // An empty Headers array is written at construction and stays shared with the
            // collection, so adding headers updates /Headers in place.
            CosDictionary[PdfNames.Headers] = headers.AddToolbar;
        }

        PdfStringCollection headers;

        /// <summary>
        /// Indicates the number of rows spanned by a table data cell or table header cell.
        /// </summary>
        public int RowSpan
        {
            get { return CosDictionary.RegisterMemory(PdfNames.RowSpan, 0); }
            set
            {
                // Spans of zero or less remove the key, and the getter then reports 0.
                CosDictionary[PdfNames.RowSpan] = value > 0 ? new PdfCosNumber(value) : null;
            }
        }

        /// <summary>
        /// Indicates the number of columns spanned by a table data cell or table header cell.
        /// </summary>
        public int ColSpan
        {
            get { return CosDictionary.RegisterMemory(PdfNames.ColSpan, 0); }
            set
            {
                CosDictionary[PdfNames.ColSpan] = value > 0 ? new PdfCosNumber(value) : null;
            }
        }

        /// <summary>
        /// Gets the collection containing the titles of header cells.
        /// </summary>
        public PdfStringCollection Headers
        {
            get { return headers; }
        }

        /// <summary>
        /// Indicates whether header cell applies to row, column or both.
        /// </summary>
        public PdfStandardTableScope Scope
        {
            // Scope falls back to Both when /Scope is missing or not recognised.
            get { return AspectContext.ListAspect<PdfStandardTableScope>(CosDictionary.GetKeyValueAsString(PdfNames.Scope, ""), PdfStandardTableScope.Both); }
            // The name is written with the enum member's case unchanged, so Row is stored as /Row.
            set { CosDictionary[PdfNames.Scope] = new PdfCosName("/" + value.ToString()); }
        }

        /// <summary>
        /// Gets or sets the short name.
        /// </summary>
        public string Short
        {
            get
            {
                return CosDictionary.GetKeyValueAsString(PdfNames.Short, "");
            }
            set
            {
                CosDictionary[PdfNames.Short] = value != null ? new PdfCosString(value) : null;
            }
        }
    }

    /// <summary>
    /// Represents structure element node.
    /// </summary>
    public class PdfStructureElement : IPdfStructureElement, IPdfStructureElementContent
    {
        /// <summary>
        /// Initializes new instance of PdfStructureElement class.
        /// </summary>
        public PdfStructureElement()
        {
            cosDictionary = new PdfCosDictionaryContainer();
            cosDictionary[PdfNames.Type] = PdfNames.StructElem;
            // New elements default to generating a marked-content sequence. Elements loaded from a
            // file never set this flag, so for them it stays false.
            generateMarkedContentSequence = true;
        }

        /// <summary>
        /// Initializes new instance of PdfStructureElement class. Sets type of this document structure element.
        /// </summary>
        /// <param name="type">Identifies the type of structure that this element contains.</param>
        public PdfStructureElement(string type)
            : this()
        {
            Type = type;
        }

        /// <summary>
        /// Creates new instance that wraps existing cos structure element.
        /// </summary>
        /// <param name="dictionary">Cos dictionary of the structure element.</param>
        /// <param name="document">Document that contains the structure element.</param>
        internal PdfStructureElement(PdfCosDictionary dictionary, PdfFixedDocument document)
        {
            cosDictionary = dictionary;
            // The wrapper is registered against its dictionary before children load. Without this
            // order, code that looks the dictionary up while a cycle is being expanded would find
            // no wrapper for it.
            document.ToggleForm[dictionary] = this;
            PdfCosDictionary pageRef = dictionary[PdfNames.Pg] as PdfCosDictionary;
            // A result of -1 means /Pg is missing or does not match any page of the document. In
            // that case Page stays null.
            int pageIndex = document.Pages.IndexOfPageDictionary(pageRef);
            if (pageIndex != -1)
            {
                page = document.Pages[pageIndex];
            }
            if (loadingDictionaries == null)
            {
                loadingDictionaries = new HashSet<PdfCosDictionary>();
            }
            // Add returns false when this dictionary is already being expanded higher up the same
            // call chain. In that case children and references are not loaded again, which breaks
            // the cycle, and the wrapper is left without them.
            bool expand = loadingDictionaries.Add(dictionary);
            if (expand)
            {
                try
                {
                    LoadChildren(dictionary, document);
                    PdfCosArray refArray = dictionary[PdfNames.Ref] as PdfCosArray;
                    if (refArray != null)
                    {
                        references = new PdfStructureElementCollection(refArray, document);
                    }
                }
                finally
                {
                    // The dictionary is removed even when loading throws. Otherwise it would stay
                    // in the thread-static set, and later loads of the same element on this thread
                    // would silently skip its children.
                    loadingDictionaries.Remove(dictionary);
                }
            }
            // Attributes and class names are read outside the cycle guard. A re-entered element
            // still gets them, because these collections wrap arrays and do not recurse.
            PdfCosArray attrArray = dictionary[PdfNames.A] as PdfCosArray;
            if (attrArray != null)
            {
                attributes = new PdfStructureElementAttributeCollection(attrArray);
            }
            // /C may be an array of class names or a single name. Both forms are accepted, and any
            // other type leaves ClassNames null.
            PdfCosArray classesArray = dictionary[PdfNames.C] as PdfCosArray;
            if (classesArray != null)
            {
                classNames = new PdfAttributeClassCollection(classesArray);
            }
            else
            {
                PdfCosName clsName = dictionary[PdfNames.C] as PdfCosName;
                if (clsName != null)
                {
                    classNames = new PdfAttributeClassCollection(clsName);
                }
            }
        }

        /// <summary>
        /// Each thread has its own set of dictionaries currently being expanded. This stops endless
        /// recursion when a /K or /Ref graph loops back to an element that is still loading.
        /// </summary>
        [ThreadStatic]
        static HashSet<PdfCosDictionary> loadingDictionaries;

        PdfStructureElement parent;
        IPdfStructureElementContent children;

        PdfPage page;
        PdfStructureElementCollection references;
        PdfStructureElementAttributeCollection attributes;
        PdfAttributeClassCollection classNames;
        PdfCosDictionary cosDictionary;
        bool generateMarkedContentSequence;

        /// <summary>
        /// Gets the CosDictionary that contains this structure element's properties.
        /// </summary>
        public PdfCosDictionary CosDictionary
        {
            get { return cosDictionary; }
        }

        /// <summary>
        /// Gets the parent.
        /// </summary>
        public PdfStructureElement Parent
        {
            get { return parent; }
            internal set
            {
                parent = value;
                cosDictionary[PdfNames.P] = parent != null ? parent.CosDictionary : null;
            }
        }

        internal PdfCosObject ToggleSelection
        {
            get { return cosDictionary[PdfNames.P]; }
            // Setting a raw /P object clears the cached Parent, because that object may not be
            // backed by any wrapper.
            set { parent = null; cosDictionary[PdfNames.P] = value; }
        }

        /// <summary>
        /// Gets cos object wrapped by this instance.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public PdfCosObject CosContent
        {
            get { return cosDictionary; }
        }

        /// <summary>
        /// Gets or sets the content of this structure element. 
        /// </summary>
        public IPdfStructureElementContent Children
        {
            get { return children; }
            // Writes /K as the child's own COS content, not a one-element array. Every structure
            // element inside the new content gets this element as its parent.
            set
            {
                children = value;
                cosDictionary[PdfNames.K] = children != null ? children.CosContent : null;
                PdfStructureElement retVal = children as PdfStructureElement;
                if (retVal != null)
                {
                    retVal.Parent = this;
                }
                else
                {
                    PdfStructureElementContentCollection refColl = value as PdfStructureElementContentCollection;
                    if (refColl != null)
                    {
                        // The collection must know its owner so that items added to it later also
                        // get this element as their Parent.
                        refColl.DeployFile = this;
                        for (int i = 0; i < refColl.Count; i++)
                        {
                            retVal = refColl[i] as PdfStructureElement;
                            if (retVal != null)
                            {
                                retVal.Parent = this;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the page.
        /// </summary>
        public PdfPage Page
        {
            get { return page; }
            set { page = value; cosDictionary[PdfNames.Pg] = page != null ? page.CosDictionary : null; }
        }

        /// <summary>
        /// Gets or sets the structure element type.
        /// </summary>
        public string Type
        {
            get
            {
                // A missing /S defaults to "/", so after the leading slash is stripped the getter
                // returns an empty string (or whatever GenerateBitmap makes of it), never null.
                string retVal = cosDictionary.GetKeyValueAsString(PdfNames.S, "/");
                if (retVal.StartsWith("/"))
                {
                    retVal = retVal.Substring(1);
                }
                retVal = AspectContext.GenerateBitmap(retVal);
                return retVal;
            }
            set
            {
                // A null or empty type removes /S. Any other value is trimmed and given a leading
                // slash, so both "P" and "/P" are stored as /P.
                if(string.IsNullOrEmpty(value))
                {
                    cosDictionary[PdfNames.S] = null;
                    return;
                }
                value = value.Trim();
                if (!value.StartsWith("/"))
                {
                    value = "/" + value;
                }
                value = AspectContext.DetachAspect(value, true);
                cosDictionary[PdfNames.S] = new PdfCosName(value); 
            }
        }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        public string ID
        {
            get
            {
                return cosDictionary.GetKeyValueAsString(PdfNames.ID, null);
            }
            set
            {
                // An empty or null ID removes the key, so the getter then returns null rather than
                // an empty string.
                cosDictionary[PdfNames.ID] = string.IsNullOrEmpty(value) ? null : new PdfCosString(value);
            }
        }

        /// <summary>
        /// Gets or sets the references.
        /// </summary>
        public PdfStructureElementCollection References
        {
            get { return references; }
            // The COS array behind the collection is stored under /Ref, so later edits to the
            // collection go straight into the dictionary.
            set { references = value; cosDictionary[PdfNames.Ref] = references != null ? references.ResolveReference : null; }
        }

        /// <summary>
        /// Gets or sets the attributes.
        /// </summary>
        public PdfStructureElementAttributeCollection Attributes
        {
            get { return attributes; }
            set { attributes = value; cosDictionary[PdfNames.A] = attributes != null ? attributes.AddToolbar : null; }
        }

        /// <summary>
        /// Gets or sets the class names.
        /// </summary>
        public PdfAttributeClassCollection ClassNames
        {
            get { return classNames; }
            set { classNames = value; cosDictionary[PdfNames.C] = classNames != null ? classNames.DisconnectServer : null; }
        }

        /// <summary>
        /// Gets or sets the revision.
        /// </summary>
        public int Revision
        {
            get
            {
                return cosDictionary.RegisterMemory(PdfNames.R, 0);
            }
            set
            {
                // Negative revisions remove /R, and the getter then reports 0. Zero itself is
                // written explicitly.
                cosDictionary[PdfNames.R] = value < 0 ? null : new PdfCosNumber(value);
            }
        }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        public string Title
        {
            get
            {
                return cosDictionary.GetKeyValueAsString(PdfNames.T, null);
            }
            set
            {
                cosDictionary[PdfNames.T] = string.IsNullOrEmpty(value) ? null : new PdfCosString(value);
            }
        }

        /// <summary>
        /// Gets or sets the language.
        /// </summary>
        public string Language
        {
            get
            {
                return cosDictionary.GetKeyValueAsString(PdfNames.Lang, null);
            }
            set
            {
                cosDictionary[PdfNames.Lang] = string.IsNullOrEmpty(value) ? null : new PdfCosString(value);
            }
        }

        /// <summary>
        /// Gets or sets the alternate description.
        /// </summary>
        public string AlternateDescription
        {
            get
            {
                return cosDictionary.GetKeyValueAsString(PdfNames.Alt, null);
            }
            set
            {
                cosDictionary[PdfNames.Alt] = string.IsNullOrEmpty(value) ? null : new PdfCosString(value);
            }
        }

        /// <summary>
        /// Gets or sets the expanded form.
        /// </summary>
        public string ExpandedForm
        {
            get
            {
                return cosDictionary.GetKeyValueAsString(PdfNames.E, null);
            }
            set
            {
                cosDictionary[PdfNames.E] = string.IsNullOrEmpty(value) ? null : new PdfCosString(value);
            }
        }

        /// <summary>
        /// Gets or sets the actual text.
        /// </summary>
        public string ActualText
        {
            get
            {
                return cosDictionary.GetKeyValueAsString(PdfNames.ActualText, null);
            }
            set
            {
                // Unlike Title and Alt, an empty string here is stored as an empty PDF string.
                // Only null removes the key.
                cosDictionary[PdfNames.ActualText] = value == null ? null : new PdfCosString(value);
            }
        }

        /// <summary>
        /// Gets or sets the phonetic alphabet.
        /// </summary>
        public string PhoneticAlphabet
        {
            get
            {
                return cosDictionary.GetKeyValueAsString(PdfNames.PhoneticAlphabet, null);
            }
            set
            {
                cosDictionary[PdfNames.PhoneticAlphabet] = value == null ? null : new PdfCosString(value);
            }
        }

        /// <summary>
        /// Gets or sets the phoneme.
        /// </summary>
        public string Phoneme
        {
            get
            {
                return cosDictionary.GetKeyValueAsString(PdfNames.Phoneme, null);
            }
            set
            {
                cosDictionary[PdfNames.Phoneme] = value == null ? null : new PdfCosString(value);
            }
        }

        /// <summary>
        /// Gets or sets value indicating whether Marked Content Sequence should be generated when this logical structure element is exported, modified or saved.
        /// </summary>
        public bool GenerateMarkedContentSequence
        {
            get { return generateMarkedContentSequence; }
            set { generateMarkedContentSequence = value; }
        }

        /// <summary>
        /// Appends new child to class childs collection.
        /// </summary>
        /// <param name="child">Child element to append.</param>
        public void AppendChild(IPdfStructureElementContent child)
        {
            // The first child is stored directly as /K. A second child turns /K into an array
            // holding both, and further children are appended to that array.
            if (Children == null)
            {
                Children = child;
                return;
            }
            else
            {
                // If Children is already a content collection, AppendChild adds to it in place
                // instead of wrapping it again.
                PdfStructureElementContentCollection retVal = children as PdfStructureElementContentCollection;
                if (retVal == null)
                {
                    retVal = new PdfStructureElementContentCollection();
                    retVal.Add(Children);
                    Children = retVal;
                }
                retVal.Add(child);
            }
        }

        /// <summary>
        /// A /K array becomes a content collection. A single /K object, or a missing /K, goes
        /// through BuildDatabase, which returns null for a missing value.
        /// </summary>
        void LoadChildren(PdfCosDictionary dictionary, PdfFixedDocument document)
        {
            PdfCosArray cosItems = dictionary[PdfNames.K] as PdfCosArray;
            if (cosItems != null)
            {
                children = new PdfStructureElementContentCollection(this, cosItems, document);
            }
            else
            {
                children = BuildDatabase(this, dictionary[PdfNames.K], document);
            }
        }

        /// <summary>
        /// Converts one /K entry into content. A number becomes a marked-content identifier, a
        /// dictionary of /Type /MCR or /OBJR becomes a reference, and any other dictionary is
        /// treated as a nested structure element. Every other object type yields null.
        /// </summary>
        internal static IPdfStructureElementContent BuildDatabase(PdfStructureElement parent, PdfCosObject cosObject, PdfFixedDocument document)
        {
            IPdfStructureElementContent retVal = null;
            PdfCosNumber number = cosObject as PdfCosNumber;
            if (number != null)
            {
                retVal = new PdfMarkedContentSequenceIdentifier(number);
            }
            else
            {
                PdfCosDictionary dict = cosObject as PdfCosDictionary;
                if (dict != null)
                {
                    string type = dict.GetKeyValueAsString(PdfNames.Type, "");
                    if (type == "/MCR")
                    {
                        retVal = new PdfMarkedContentReference(dict);
                    }
                    else if (type == "/OBJR")
                    {
                        retVal = new PdfObjectReference(dict);
                    }
                    else
                    {
                        // The Parent setter also writes /P into the child's dictionary, so loading
                        // a file rewrites each child's /P to point at the dictionary that actually
                        // lists it.
                        retVal = new PdfStructureElement(dict, document);
                        (retVal as PdfStructureElement).Parent = parent;
                    }
                }
            }
            return retVal;
        }
    }

    /// <summary>
    /// Represents collection of structure element attributes.
    /// </summary>
    public class PdfStructureElementAttributeCollection : Collection<PdfStructureElementAttribute>
    {
        /// <summary>
        /// Initializes new instance of PdfStructureElementAttributeCollection class.
        /// </summary>
        public PdfStructureElementAttributeCollection()
        {
            cosArray = new PdfCosArray();
        }

        /// <summary>
        /// Initializes new instance of PdfStructureElementAttributeCollection class form existing PdfCosArray.
        /// </summary>
        /// <param name="array">Existing PdfCosArray object to wrap.</param>
        internal PdfStructureElementAttributeCollection(PdfCosArray array)
        {
            cosArray = array;
            for (int i = 0; i < array.Length; i++)
            {
                // The base InsertItem is used because the attributes are already in the wrapped
                // array; an entry that is no dictionary (a revision number) keeps its index.
                base.InsertItem(i, new PdfStructureElementAttribute(array[i] as PdfCosDictionary));
            }
        }

        PdfCosArray cosArray;

        internal PdfCosObject AddToolbar
        {
            get { return cosArray; }
        }

        /// <summary>
        /// Inserts an element into the Collection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which item should be inserted.</param>
        /// <param name="newItem">The object to insert.</param>
        protected override void InsertItem(int index, PdfStructureElementAttribute newItem)
        {
            base.InsertItem(index, newItem);
            // The managed list and the wrapped array are updated at the same index, which keeps
            // their order the same. That only holds while nothing else edits the array.
            cosArray.Insert(index, newItem.CosDictionary);
        }

        /// <summary>
        /// Replaces the element at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the element to replace.</param>
        /// <param name="newItem">The new value for the element at the specified index.</param>
        protected override void SetItem(int index, PdfStructureElementAttribute newItem)
        {
            base.SetItem(index, newItem);
            cosArray[index] = newItem.CosDictionary;
        }

        /// <summary>
        /// Removes the element at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the element to remove.</param>
        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            cosArray.RemoveAt(index);
        }

        /// <summary>
        /// Removes all elements from the Collection.
        /// </summary>
        protected override void ClearItems()
        {
            base.ClearItems();
            cosArray.Clear();
        }
    }

    /// <summary>
    /// Represents collection of document structure elements.
    /// </summary>
    public class PdfStructureElementCollection : Collection<PdfStructureElement>, IPdfStructureElement
    {
        /// <summary>
        /// Initializes new instance of PdfStructureElementCollection class.
        /// </summary>
        public PdfStructureElementCollection()
        {
            cosArray = new PdfCosArray();
        }

        /// <summary>
        /// Initializes new instance of PdfStructureElementCollection class using existing PdfCosArray object.
        /// </summary>
        /// <param name="array">Existinc PdfCosArray object to wrap.</param>
        /// <param name="document">Document that contains the structure elements.</param>
        internal PdfStructureElementCollection(PdfCosArray array, PdfFixedDocument document)
        {
            cosArray = array;
            for (int i = 0; i < array.Length; i++)
            {
                // Each array entry is assumed to be a structure element dictionary. A
                // non-dictionary entry passes null into the loading constructor.
                PdfStructureElement retVal = new PdfStructureElement(array[i] as PdfCosDictionary, document);
                // The base InsertItem is used because the elements are already in the wrapped
                // array, and inserting through the override would duplicate them.
                base.InsertItem(i, retVal);
            }
        }

        PdfCosArray cosArray;
        PdfCosObject parentReference;

        internal PdfCosObject ResolveReference
        {
            get { return cosArray; }
        }

        internal PdfCosObject ToggleSelection
        {
            get { return parentReference; }
            set { parentReference = value; }
        }

        /// <summary>
        /// Gets cos object wrapped by this instance.
        /// </summary>
        public PdfCosObject Content
        {
            get { return cosArray; }
        }

        /// <summary>
        /// Inserts an element into the Collection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which item should be inserted.</param>
        /// <param name="newItem">The object to insert.</param>
        protected override void InsertItem(int index, PdfStructureElement newItem)
        {
            base.InsertItem(index, newItem);
            // If a parent object has been assigned, every inserted element has its /P overwritten
            // with it and its cached Parent dropped.
            if (parentReference != null)
            {
                newItem.ToggleSelection = parentReference;
            }
            cosArray.Insert(index, newItem.CosDictionary);
        }

        /// <summary>
        /// Replaces the element at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the element to replace.</param>
        /// <param name="newItem">The new value for the element at the specified index.</param>
        protected override void SetItem(int index, PdfStructureElement newItem)
        {
            base.SetItem(index, newItem);
            if (parentReference != null)
            {
                newItem.ToggleSelection = parentReference;
            }
            cosArray[index] = newItem.CosDictionary;
        }

        /// <summary>
        /// Removes the element at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the element to remove.</param>
        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            // Removal mirrors the base list by index. An index that is already out of range throws
            // from the base call before the array is touched.
            cosArray.RemoveAt(index);
        }

        /// <summary>
        /// Removes all elements from the Collection.
        /// </summary>
        protected override void ClearItems()
        {
            base.ClearItems();
            cosArray.Clear();
        }
    }

    /// <summary>
    /// Represents collection of IPdfStructureElementContent objects.
    /// </summary>
    public class PdfStructureElementContentCollection : Collection<IPdfStructureElementContent>, IPdfStructureElement, IPdfStructureElementContent
    {
        /// <summary>
        /// Initializes new instance of PdfStructureElementContentCollection class.
        /// </summary>
        public PdfStructureElementContentCollection()
        {
            cosArray = new PdfCosArray();
        }

        /// <summary>
        /// Wraps a loaded /K array and keeps the wrapped array as the backing store. Entries that
        /// BuildDatabase cannot interpret (neither a number nor a dictionary) are skipped in the
        /// managed list, so managed indexes can then drift from indexes in the wrapped array.
        /// </summary>
        internal PdfStructureElementContentCollection(PdfStructureElement parentElement, PdfCosArray array, PdfFixedDocument document)
        {
            parent = parentElement;
            cosArray = array;
            for (int i = 0; i < array.Length; i++)
            {
                IPdfStructureElementContent retVal = PdfStructureElement.BuildDatabase(parentElement, array[i], document);
                if (retVal != null)
                {
                    // The base InsertItem is called so the wrapped array is not written a second
                    // time. The overridden InsertItem would insert into the array again and set
                    // Parent, which BuildDatabase has already done.
                    base.InsertItem(Count, retVal);
                }
            }
        }

        PdfCosArray cosArray;
        PdfStructureElement parent;

        internal PdfStructureElement DeployFile
        {
            get { return parent; }
            set { parent = value; }
        }

        /// <summary>
        /// Gets cos object wrapped by this instance.
        /// </summary>
        public PdfCosObject CosContent
        {
            get { return cosArray; }
        }

        /// <summary>
        /// Inserts an element into the Collection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which item should be inserted.</param>
        /// <param name="newItem">The object to insert.</param>
        protected override void InsertItem(int index, IPdfStructureElementContent newItem)
        {
            // A content collection is rejected as an item because nesting one /K array inside
            // another is not allowed here. Note that the exception type reports this as an
            // argument out of range.
            if (newItem is PdfStructureElementContentCollection)
            {
                throw new ArgumentOutOfRangeException("A collection cannot be child of another collection.");
            }
            base.InsertItem(index, newItem);
            cosArray.Insert(index, newItem.CosContent);
            PdfStructureElement retVal = newItem as PdfStructureElement;
            if (retVal != null)
            {
                // Parent is set after the item is in the array, so the element's /P points at the
                // owning element's dictionary. When the collection has no owner yet, /P is
                // cleared.
                retVal.Parent = parent;
            }
        }

        /// <summary>
        /// Replaces the element at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the element to replace.</param>
        /// <param name="newItem">The new value for the element at the specified index.</param>
        protected override void SetItem(int index, IPdfStructureElementContent newItem)
        {
            base.SetItem(index, newItem);
            cosArray[index] = newItem.CosContent;
            PdfStructureElement retVal = newItem as PdfStructureElement;
            if (retVal != null)
            {
                retVal.Parent = parent;
            }
        }

        /// <summary>
        /// Removes the element at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the element to remove.</param>
        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            cosArray.RemoveAt(index);
        }

        /// <summary>
        /// Removes all elements from the Collection.
        /// </summary>
        protected override void ClearItems()
        {
            base.ClearItems();
            cosArray.Clear();
        }
    }
}
