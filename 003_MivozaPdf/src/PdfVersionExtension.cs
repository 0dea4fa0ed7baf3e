using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf
{
    using Mivoza.Pdf.Core;

    /// <summary>
    /// Represents the extension to the used PDF version.
    /// </summary>
    /// <example>
    /// <code>
    /// // Creating PDF document.
    /// PdfFixedDocument document = new PdfFixedDocument("Sample.pdf");
    /// 
    /// // Creating a new Extension
    /// PdfVersionExtension ex = new PdfVersionExtension("FileFormatDeveloperID", 3, PdfVersion.Version17);
    /// 
    /// // Setting Extension to PdfFixedDocument
    /// document.VersionExtension = ex;
    /// 
    /// // Saving the document.
    /// document.Save("SampleWithExtension.pdf");
    /// </code>
    /// </example>
    public class PdfVersionExtension
    {
        private PdfCosDictionary cosDictionary;

        private PdfCosName nameID;

        /// <summary>
        /// Creating PdfVersionExtension.
        /// </summary>
        public PdfVersionExtension()
            : this(new PdfCosDictionary())
        {
            // The parameterless constructor defaults to level 3 on base version 1.7.
            this.Level = 3;
            this.PdfVersion = PdfVersion.Version17;
        }

        /// <summary>
        /// Creating PdfVersionExtension
        /// </summary>
        /// <param name="extensionDeveloperID">Extension Developer ID, represented a the company's name. (Example: ADBE)</param>
        /// <param name="level">The extension level.</param>
        /// <param name="version">The PDF version that the extension adds to.</param>
        public PdfVersionExtension(string extensionDeveloperID, int level, PdfVersion version)
            : this()
        {
            // The three-argument constructor runs the parameterless one first, so its defaults are
            // overwritten here.
            this.ExtensionDeveloperID = extensionDeveloperID;
            this.Level = level;
            this.PdfVersion = version;
        }

        /// <summary>
        /// The developer ID is kept in a separate name object, not in the dictionary, and starts as
        /// /ADBE for every instance, including ones built over an existing dictionary.
        /// </summary>
        internal PdfVersionExtension(PdfCosDictionary cosDictionary)
        {
            this.cosDictionary = cosDictionary;
            this.nameID = new PdfCosName("/ADBE");
        }

        internal PdfCosDictionary DisconnectServer
        {
            get { return this.cosDictionary; }
            set { this.cosDictionary = value; }
        }

        /// <summary>
        /// The ExtensionDeveloperID.
        /// </summary>
        public string ExtensionDeveloperID
        {
            get
            {
                return this.nameID.Value;
            }

            set
            {
                this.nameID.Value = value;
            }
        }

        /// <summary>
        /// Gets or sets the extension level.
        /// </summary>
        public int Level
        {
            get
            {
                // Reads ExtensionLevel with 0 when the entry is missing.
                return this.cosDictionary.RegisterMemory("/ExtensionLevel", 0);
            }

            set
            {
                // Negative levels are clamped to 0 instead of rejected, so setting -5 stores 0.
                if (value < 0)
                {
                    value = 0;
                }

                this.cosDictionary[PdfNames.ExtensionLevel] = new PdfCosNumber(value);
            }
        }

        /// <summary>
        /// Gets or sets the version of pdf the extension adds to.
        /// </summary>
        public PdfVersion PdfVersion
        {
            get
            {
                PdfVersion version = PdfVersion.Unknown;
                // BaseVersion is read with an empty default; a missing entry or any name outside
                // /1.0 to /1.7 and /2.0 yields Unknown.
                string baseVersion = this.cosDictionary.EditComponent("/BaseVersion", "");

                switch (baseVersion)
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
                // Unknown is rejected because it has no BaseVersion name to write.
                if (value == PdfVersion.Unknown)
                {
                    throw new System.ArgumentOutOfRangeException("PdfVersion", "PdfVersion cannot be set to unknown.");
                }

                // An enum value not listed below falls back to /1.4.
                string baseVersion = "/1.4";
                switch (value)
                {
                    case PdfVersion.Version10:
                        baseVersion = "/1.0";
                        break;
                    case PdfVersion.Version11:
                        baseVersion = "/1.1";
                        break;
                    case PdfVersion.Version12:
                        baseVersion = "/1.2";
                        break;
                    case PdfVersion.Version13:
                        baseVersion = "/1.3";
                        break;
                    case PdfVersion.Version14:
                        baseVersion = "/1.4";
                        break;
                    case PdfVersion.Version15:
                        baseVersion = "/1.5";
                        break;
                    case PdfVersion.Version16:
                        baseVersion = "/1.6";
                        break;
                    case PdfVersion.Version17:
                        baseVersion = "/1.7";
                        break;
                    case PdfVersion.Version20:
                        baseVersion = "/2.0";
                        break;
                }

                this.cosDictionary[PdfNames.BaseVersion] = new PdfCosName(baseVersion);
            }
        }
    }
}
