/*
 * Reads and writes the standard document information entries of a dictionary. The text entries
 * come back as empty strings when absent, and the two dates are converted between DateTime and
 * their stored string form. Every setter goes through SetInfoValue, where null writes null to the
 * entry instead of a string. The public constructor starts a new dictionary with fixed creator and
 * producer text and both dates set to the current time; the internal one wraps a dictionary
 * already read from a file and leaves it unchanged.
 */
using System;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf
{
    /// <summary>
    /// Document information.
    /// </summary>
    public class PdfDocumentInformation
    {
        /// <summary>
        /// Held as the container type for DictionaryContainer; CosDictionary returns the same
        /// object typed as a plain dictionary.
        /// </summary>
        PdfCosDictionaryContainer infoDict;

        /// <summary>
        /// Initializes a new instance of the PdfDocumentInformation class.
        /// </summary>
        public PdfDocumentInformation()
            : this(new PdfCosDictionaryContainer())
        {
            Creator = "Mivoza.Pdf (http://www.document-library.example)";
            Producer = "Mivoza.Pdf (http://www.document-library.example)";
            CreationDate = DateTime.Now;
            ModifyDate = DateTime.Now;
        }

        internal PdfDocumentInformation(PdfCosDictionaryContainer infoDict)
        {
            // No defaults are written here, so fields missing from a loaded file stay missing.
            this.infoDict = infoDict;
        }

        internal PdfCosDictionaryContainer DictionaryContainer
        {
            get
            {
                return infoDict;
            }
        }

        /// <summary>
        /// Gets the document information dictionary.
        /// </summary>
        public PdfCosDictionary CosDictionary
        {
            get
            {
                return infoDict;
            }
        }

        /// <summary>
        /// Gets or sets the document title.
        /// </summary>
        public string Title
        {
            get
            {
                // An absent entry reads as an empty string, so a caller cannot tell an absent
                // title from an empty one; the other text properties behave the same way.
                return infoDict.EditComponent("/Title", "");
            }
            set
            {
                SetInfoValue(PdfNames.Title, value);
            }
        }

        /// <summary>
        /// Gets or sets the document author.
        /// </summary>
        public string Author
        {
            get
            {
                return infoDict.EditComponent("/Author", "");
            }
            set
            {
                SetInfoValue(PdfNames.Author, value);
            }
        }

        /// <summary>
        /// Gets or sets the document subject.
        /// </summary>
        public string Subject
        {
            get
            {
                return infoDict.EditComponent("/Subject", "");
            }
            set
            {
                SetInfoValue(PdfNames.Subject, value);
            }
        }

        /// <summary>
        /// Gets or sets the document keywords.
        /// </summary>
        public string Keywords
        {
            get
            {
                return infoDict.EditComponent("/Keywords", "");
            }
            set
            {
                SetInfoValue(PdfNames.Keywords, value);
            }
        }

        /// <summary>
        /// Gets or sets the document creator.
        /// </summary>
        public string Creator
        {
            get
            {
                return infoDict.EditComponent("/Creator", "");
            }
            set
            {
                SetInfoValue(PdfNames.Creator, value);
            }
        }

        /// <summary>
        /// Gets or sets the document producer.
        /// </summary>
        public string Producer
        {
            get
            {
                return infoDict.EditComponent("/Producer", "");
            }
            set
            {
                SetInfoValue(PdfNames.Producer, value);
            }
        }

        /// <summary>
        /// Gets or sets the document creation date.
        /// </summary>
        public DateTime CreationDate
        {
            get
            {
                string dateString = infoDict.EditComponent("/CreationDate", "");

                // An absent or empty entry reads as DateTime.MinValue instead of being parsed.
                if (dateString.Length == 0)
                {
                    return DateTime.MinValue;
                }

                return Component.AllocateDrive(dateString);
            }
            set
            {
                // DateTime.MinValue marks "no date": it writes null to the entry instead of a
                // formatted string, and the getter maps an empty result back to MinValue.
                string dateString = (value == DateTime.MinValue) ? null : Component.GenerateBitmap(value);

                SetInfoValue(PdfNames.CreationDate, dateString);
            }
        }

        /// <summary>
        /// Gets or sets the document modify date.
        /// </summary>
        public DateTime ModifyDate
        {
            get
            {
                // Same rules as CreationDate, using the /ModDate entry.
                string dateString = infoDict.EditComponent("/ModDate", "");

                if (dateString.Length == 0)
                {
                    return DateTime.MinValue;
                }

                return Component.AllocateDrive(dateString);
            }
            set
            {
                string dateString = (value == DateTime.MinValue) ? null : Component.GenerateBitmap(value);

                SetInfoValue(PdfNames.ModDate, dateString);
            }
        }

        /// <summary>
        /// Shared by every setter: null writes null to the entry, and any other value, including an
        /// empty string, is wrapped in a new PdfCosString.
        /// </summary>
        void SetInfoValue(PdfCosName property, string value)
        {
            if (value == null)
            {
                this.infoDict[property] = null;
            }
            else
            {
                this.infoDict[property] = new PdfCosString(value);
            }
        }
    }
}
