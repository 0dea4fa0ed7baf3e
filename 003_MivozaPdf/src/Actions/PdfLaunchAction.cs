using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Actions
{
    /// <summary>
    /// Represents an PDF action, which launches an application or opens a document.
    /// </summary>
    public class PdfLaunchAction : PdfAction
    {
        /// <summary>
        /// Initializes new instance of the PdfLaunchAction class.
        /// </summary>
        public PdfLaunchAction():base()
        {
            this.CosAction[PdfNames.S] = PdfNames.Launch;
        }

        internal PdfLaunchAction(PdfCosDictionary cosAction) : base(cosAction)
        {
        }

        /// <summary>
        /// Gets or sets the file name of the launched document.
        /// </summary>
        public string FileName
        {
            get
            {
                var fileName = @"";
                // The Windows-specific /Win /F is read first, then a file-spec dictionary /F, then
                // a plain /F string.
                var win = CosAction[PdfNames.Win] as PdfCosDictionary;
                if (win != null)
                {
                    fileName = win.EditComponent(@"/F", @"");
                }

                if (fileName == @"")
                {
                    var cosdictF = CosAction[PdfNames.F] as PdfCosDictionary;
                    if (cosdictF != null)
                    {
                        fileName = cosdictF.EditComponent(@"/F", @"");
                    }
                    else
                    {
                        fileName = CosAction.EditComponent(@"/F", @"");
                    }
                }

                return fileName;
            }
            set
            {
                // The setter writes both the file-spec dictionary and /Win so every reader path
                // sees the same name.
                var cosdictF = CosAction[PdfNames.F] as PdfCosDictionary;
                if (cosdictF == null)
                {
                    cosdictF = new PdfCosDictionary();
                    cosdictF[PdfNames.Type] = PdfNames.Filespec;
                    CosAction[PdfNames.F] = cosdictF;
                }

                cosdictF[PdfNames.F] = new PdfCosString(value);

                var win = CosAction[PdfNames.Win] as PdfCosDictionary;
                if (win == null)
                {
                    win = new PdfCosDictionary();
                    CosAction[PdfNames.Win] = win;
                }

                win[PdfNames.F] = new PdfCosString(value);
            }
        }

        /// <summary>
        /// Gets or sets the launch parameters to the launched document.
        /// </summary>
        public string Parameters
        {
            get
            {
                var parameters = @"";
                var win = CosAction[PdfNames.Win] as PdfCosDictionary;
                if (win != null)
                {
                    // Parameters are read from /Win only; missing gives "".
                    parameters = win.EditComponent(@"/P", @"");
                }

                return parameters;
            }
            set
            {
                var win = CosAction[PdfNames.Win] as PdfCosDictionary;
                if (win == null)
                {
                    win = new PdfCosDictionary();
                    CosAction[PdfNames.Win] = win;
                }

                win[PdfNames.P] = new PdfCosString(value);
            }
        }
        
        /// <summary>
        /// Gets or sets a value indicating whether new window should be opened for the launched document.
        /// </summary>
        public bool NewWindow
        {
            get
            {
                // A missing /NewWindow reads as false.
                return this.CosAction.DisconnectEmulator(@"/NewWindow", false);
            }
            set
            {
                this.CosAction[PdfNames.NewWindow] = new PdfCosBoolean(value);
            }
        }
    }
}
