using System;
using System.Linq;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.LogicalStructure
{
    /// <summary>
    /// Represents a single user property in structure element attribute.
    /// </summary>
    public class PdfUserProperty
    {
        //===================================
        // private fields
        PdfCosDictionary cosDictionary;

        /// <summary>
        /// Initializes a new instance of the PdfUserProperty class.
        /// </summary>
        public PdfUserProperty()
        {
            this.cosDictionary = new PdfCosDictionary();
            // A new property starts with name and value filled in, because both are required and
            // the setters reject empty input.
            this.cosDictionary[PdfNames.N] = new PdfCosString("NoName");
            this.cosDictionary[PdfNames.V] = new PdfCosString("No Value");
        }


        internal PdfUserProperty(PdfCosDictionary cosDictionary)
        {
            this.cosDictionary = cosDictionary;
        }

        #region internal properties

        internal PdfCosDictionary CosDictionary
        {
            get
            {
                return this.cosDictionary;
            }
        }
        #endregion internal properties


        #region public properties

        /// <summary>
        /// Gets or sets the name of this user property.
        /// </summary>
        public string Name
        {
            get
            {
                return this.cosDictionary.GetKeyValueAsString(PdfNames.N, null);
            }
            set
            {
                // An empty string is rejected as well as null.
                if (string.IsNullOrEmpty(value))
                {
                    throw new System.ArgumentNullException("Name cannot be null.");
                }

                this.cosDictionary[PdfNames.N] = new PdfCosString(value);
            }
        }


        /// <summary>
        /// Gets or sets the value of this user property.
        /// </summary>
        public PdfCosObject Value
        {
            get
            {
                return this.cosDictionary[PdfNames.V];
            }
            set
            {
                if (value == null)
                {
                    throw new System.ArgumentNullException("Value cannot be null.");
                }

                this.cosDictionary[PdfNames.V] = value;
            }
        }


        /// <summary>
        /// Gets or sets the formatted value to be displayed by the conforming reader to the end user.
        /// </summary>
        public string FormattedValue
        {
            get
            {
                return this.cosDictionary.GetKeyValueAsString(PdfNames.F, null);
            }
            set
            {
                // Null removes F, so no empty formatted value is written.
                this.cosDictionary[PdfNames.F] = (value != null) ? new PdfCosString(value) : null;
            }
        }


        /// <summary>
        /// Gets or sets the flag specifying whether the property shall be hidden from the end user.
        /// </summary>
        public bool Hidden
        {
            get
            {
                // Reads false when H is absent.
                return this.cosDictionary.GetKeyValueAsBool(PdfNames.H, false);
            }
            set
            {
                this.cosDictionary[PdfNames.H] = new PdfCosBoolean(value);
            }
        }
        #endregion public properties
    }
}
