using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf
{
    using Mivoza.Pdf.Core;

    /// <summary>
    /// Represents a viewer preference for the PDF Viewer application.
    /// </summary>
    /// <example>
    /// <code>
    /// // Opening PDF document.
    /// PdfFixedDocument document = new PdfFixedDocument("Sample.pdf");
    /// 
    /// // Displaying that the Document Title must be displayed in the title bar.
    /// document.ViewerPreferences.DisplayDocumentTitle = true;
    /// 
    /// // Saving the document.
    /// document.Save("SampleWithViewerPreferences.pdf");
    /// </code>
    /// </example>
    public class PdfViewerPreferences
    {
        private PdfCosDictionary cosDictionary;

        /// <summary>
        /// Creates a new instance of the viewer preferences.
        /// </summary>
        public PdfViewerPreferences()
            : this(new PdfCosDictionary())
        {
        }

        /// <summary>
        /// The wrapper reads and writes this dictionary directly; it holds no cached state, so
        /// changes made through CosDictionary show up in the boolean properties.
        /// </summary>
        internal PdfViewerPreferences(PdfCosDictionary cosDictionary)
        {
            this.cosDictionary = cosDictionary;
        }

        /// <summary>
        /// Gets lower level interface containing details about current viewer preferences.
        /// </summary>
        /// <remarks>Low level changes may not be reflected correctly via ViewerPreferences object.</remarks>
        public PdfCosDictionary CosDictionary
        {
            get { return this.cosDictionary; }
        }

        /// <summary>
        /// Gets or sets a System.Boolean value specifying whether to hide viewer application's tool bar.
        // true: hide tool bar; false: display tool bar
        /// </summary>
        /// <remarks>
        /// If set to true, the PDF document is opened in the Viewer application without Toolbar.
        /// </remarks>
        /// <example>
        /// <code>
        /// // Creating new fixed document.
        /// PdfFixedDocument document = new PdfFixedDocument();
        /// 
        /// // Adding the page.
        /// document.Pages.Add();
        /// 
        /// // Hiding the toolbar.
        /// document.ViewerPreferences.HideToolbar = true;
        /// 
        /// // Saving the document.
        /// document.Save("Sample.pdf");
        /// </code>
        /// </example>
        public bool HideToolbar
        {
            get
            {
                // Every boolean preference reads as false when its entry is missing; setters
                // always write an explicit entry, even for false.
                return this.cosDictionary.GetKeyValueAsBool(PdfNames.HideToolbar, false);
            }

            set
            {
                this.cosDictionary[PdfNames.HideToolbar] = new PdfCosBoolean(value);
            }
        }

        /// <summary>
        /// Gets or sets a System.Boolean value specifying whether to hide viewer application's Menu bar.
        // true: hide Menu bar; false: display Menu bar
        /// </summary>
        /// <example>
        /// <code>
        /// // Creating new fixed document.
        /// PdfFixedDocument document = new PdfFixedDocument();
        /// 
        /// // Adding the page.
        /// document.Pages.Add();
        /// 
        /// // Hiding the Menu bar.
        /// document.ViewerPreferences.HideMenubar = true;
        /// 
        /// // Saving the document.
        /// document.Save("Sample.pdf");
        /// </code>
        /// </example>
        public bool HideMenubar
        {
            get
            {
                return this.cosDictionary.GetKeyValueAsBool(PdfNames.HideMenubar, false);
            }

            set
            {
                this.cosDictionary[PdfNames.HideMenubar] = new PdfCosBoolean(value);
            }
        }

        /// <summary>
        /// Gets or sets a System.Boolean value specifying whether to hide viewer application's window UI elements except its page content.
        // such as scroll bars and navigation controls
        // true: hide UI elements; false: display UI elements
        /// </summary>
        /// <example>
        /// <code>
        /// // Creating new fixed document.
        /// PdfFixedDocument document = new PdfFixedDocument();
        /// 
        /// // Adding the page.
        /// document.Pages.Add();
        /// 
        /// // Hiding the UI elements.
        /// document.ViewerPreferences.HideWindowUI = true;
        /// 
        /// // Saving the document.
        /// document.Save("Sample.pdf");
        /// </code>
        /// </example>
        public bool HideWindowUI
        {
            get
            {
                return this.cosDictionary.GetKeyValueAsBool(PdfNames.HideWindowUI, false);
            }

            set
            {
                this.cosDictionary[PdfNames.HideWindowUI] = new PdfCosBoolean(value);
            }
        }

        /// <summary>
        /// Gets or sets a System.Boolean value which enables or disables a viewer setting to resize document window's to fit the size of first displayed page.
        /// true: resize Document's window, false: no attempt to resize window
        /// </summary>
        public bool FitWindow
        {
            get
            {
                return this.cosDictionary.GetKeyValueAsBool(PdfNames.FitWindow, false);
            }

            set
            {
                this.cosDictionary[PdfNames.FitWindow] = new PdfCosBoolean(value);
            }
        }

        /// <summary>
        /// Gets or sets a System.Boolean value, which enables or disables a viewer setting. If set to true, position the document's window in the center of the screen.
        /// true: position window in center of screen, false: no attempt to position window in center of screen
        /// </summary>
        /// <remarks>
        /// <para>
        /// <b>Property Priority:</b>
        /// </para>
        /// <para>
        /// Table below describes the property priority in viewer application. (NA means that the containing PDF Viewer 
        /// application does not support that property.)
        /// </para>
        /// <list type="table">
        /// <listheader>
        /// <description>Viewer</description>
        /// <description>Acrobat Reader 7 and higher.</description>
        /// <description>Foxit Reader 1.2 and higher.</description>
        /// <description>Chrome 7 and higher.</description>
        /// <description>Opera 9.5 and higher.(prior to version 12.14)</description>
        /// <description>Safari 5.0.1 and higher (Mac OS X only).</description>
        /// </listheader>
        /// <item>
        /// <term>CenterWindow</term>
        /// <description>ApplicationDefined else False</description>
        /// <description>Yes</description>
        /// <description>Yes</description>
        /// <description>No</description>
        /// <description>Yes</description>
        /// <description>ApplicationDefined else False</description>
        /// </item>
        /// </list>
        /// <para>ApplicationDefined: It means depends on Application Setting, else False: defined CenterWindow to False</para>
        /// </remarks>
        public bool CenterWindow
        {
            get
            {
                return this.cosDictionary.GetKeyValueAsBool(PdfNames.CenterWindow, false);
            }

            set
            {
                this.cosDictionary[PdfNames.CenterWindow] = new PdfCosBoolean(value);
            }
        }

        /// <summary>
        /// Gets or sets a System.Boolean value specifying whether the window title should display the document title taken from the Title entry
        /// of the document information dictionary. 
        /// </summary>
        /// <remarks>If false, the Viewer application displays the PDF file name in its title bar.</remarks>
        public bool DisplayDocumentTitle
        {
            get
            {
                return this.cosDictionary.GetKeyValueAsBool(PdfNames.DisplayDocTitle, false);
            }

            set
            {
                this.cosDictionary[PdfNames.DisplayDocTitle] = new PdfCosBoolean(value);
            }
        }

        /// <summary>
        /// Gets or sets certain document display mode, Specifies the document display mode we'd like Viewer to adopt. If not specified, Viewer uses the current user preference.  
        /// </summary>
        public PdfDisplayMode NonFullScreenPageMode
        {
            get
            {
                PdfDisplayMode retval = PdfDisplayMode.UseNone;
                // A missing entry reads as UseNone, and so does an unrecognised name.
                string name = this.cosDictionary.GetKeyValueAsString(PdfNames.NonFullScreenPageMode, "/UseNone");

                if (name == "/UseNone")
                {
                    retval = PdfDisplayMode.UseNone;
                }
                else if (name == "/UseOutlines")
                {
                    retval = PdfDisplayMode.UseOutlines;
                }
                else if (name == "/UseThumbs")
                {
                    retval = PdfDisplayMode.UseThumbs;
                }
                else if (name == "/FullScreen")
                {
                    retval = PdfDisplayMode.FullScreen;
                }
                else if (name == "/UseOC")
                {
                    retval = PdfDisplayMode.UseOC;
                }
                else if (name == "/UseAttachments")
                {
                    retval = PdfDisplayMode.UseAttachments;
                }

                return retval;
            }

            set
            {
                // The name is written only when it differs from the current value, so setting
                // UseNone on a dictionary without the entry writes nothing.
                if (NonFullScreenPageMode != value)
                {
                    // The written name is the enum member name with a leading slash, so member
                    // names must match the PDF names read back above.
                    this.cosDictionary[PdfNames.NonFullScreenPageMode] = new PdfCosName("/" + value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the page scaling option to be selected when the print dialog is displayed. 
        /// </summary>
        public PdfPrintScaling PrintScaling
        {
            get
            {
                PdfPrintScaling retval = PdfPrintScaling.AppDefault;
                // A missing or unrecognised name reads as AppDefault.
                string name = this.cosDictionary.GetKeyValueAsString(PdfNames.PrintScaling, "/AppDefault");

                if (name == "/AppDefault")
                {
                    retval = PdfPrintScaling.AppDefault;
                }
                else if (name == "/None")
                {
                    retval = PdfPrintScaling.None;
                }

                return retval;
            }

            set
            {
                if (PrintScaling != value)
                {
                    this.cosDictionary[PdfNames.PrintScaling] = new PdfCosName("/" + value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the paper handling option to be selected when the print dialog is displayed.
        /// </summary>
        public PdfDuplexPrinting DuplexPrinting
        {
            get
            {
                PdfDuplexPrinting retval = PdfDuplexPrinting.None;
                // A missing entry reads as None; None is not a PDF name here and is represented
                // only by the absence of Duplex.
                string name = this.cosDictionary.GetKeyValueAsString(PdfNames.Duplex, "/None");

                if (name == "/None")
                {
                    retval = PdfDuplexPrinting.None;
                }
                else if (name == "/Simplex")
                {
                    retval = PdfDuplexPrinting.Simplex;
                }
                else if (name == "/DuplexFlipLongEdge")
                {
                    retval = PdfDuplexPrinting.DuplexFlipLongEdge;
                }
                else if (name == "/DuplexFlipShortEdge")
                {
                    retval = PdfDuplexPrinting.DuplexFlipShortEdge;
                }

                return retval;
            }

            set
            {
                if (DuplexPrinting != value)
                {
                    if (value == PdfDuplexPrinting.None)
                    {
                        // Setting None removes the Duplex entry instead of writing a /None name.
                        this.cosDictionary[PdfNames.Duplex] = null;
                        return;
                    }

                    this.cosDictionary[PdfNames.Duplex] = new PdfCosName("/" + value);
                }
            }
        }

        /// <summary>
        /// Gets or sets a System.Boolean value, which enables or disables a viewer setting. If set to true, PDF Viewer application selects the input tray based on the PageSize.
        /// </summary>
        public bool PickTrayByPdfSize
        {
            get
            {
                return this.cosDictionary.GetKeyValueAsBool(PdfNames.PickTrayByPDFSize, false);
            }

            set
            {
                this.cosDictionary[PdfNames.PickTrayByPDFSize] = new PdfCosBoolean(value);
            }
        }

        /// <summary>
        /// Gets or sets an integer array containing the default page ranges to be displayed when the print dialog is opened.
        /// </summary>
        public int[] PrintPageRange
        {
            get
            {
                int[] retval = null;

                PdfCosArray pageRanges = this.cosDictionary[PdfNames.PrintPageRange] as PdfCosArray;

                if (pageRanges != null)
                {
                    // Returns a new integer array built from the stored entries, or null when no
                    // PrintPageRange entry exists.
                    retval = pageRanges.DisableClient();
                }

                return retval;
            }

            set
            {
                // Null removes the entry, so the getter returns null again.
                if (value == null)
                {
                    this.cosDictionary[PdfNames.PrintPageRange] = null;
                }
                else
                {
                    // Values are pairs of first and last page, so the length must be even: {1, 3,
                    // 5, 5} is two ranges, while a 3-element array throws.
                    if (value.Length % 2 == 1)
                    {
                        throw new System.ArgumentException("PrintPageRange array must have an even number of elements.");
                    }

                    this.cosDictionary[PdfNames.PrintPageRange] = new PdfCosArray(value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the number to be displayed in the print dialog as the default number of copies to be printed.
        /// </summary>
        public int NumberOfCopies
        {
            get
            {
                // Reads NumCopies with 1 when the entry is missing; the setter writes any value,
                // including zero or negatives, unchecked.
                return this.cosDictionary.RegisterMemory("/NumCopies", 1);
            }

            set
            {
                this.cosDictionary[PdfNames.NumCopies] = new PdfCosNumber(value);
            }
        }
    }
}
