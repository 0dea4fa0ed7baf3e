/*
 * Wraps one field definition dictionary of a portfolio schema. Its subtype, name, order,
 * visibility and editability are exposed as typed properties that read and write the dictionary
 * directly. Missing keys fall back to defaults: NoType, a null name, order 0, visible and
 * editable.
 */
namespace Mivoza.Pdf.Portfolios
{
    using System;
    using System.Text;
    using Mivoza.Pdf.Core;
    using Mivoza.Pdf.Core.Cos;
    using Mivoza.Pdf.Pcl;

    /// <summary>
    /// Definition of field within the portfolio.
    /// </summary>
    public class PdfPortfolioAttributeDefinition
    {
        private PdfCosDictionary fieldRoot;

        /// <summary>
        /// Initializes a new instance of the PdfPortfolioAttributeDefinition class.
        /// </summary>
        public PdfPortfolioAttributeDefinition()
        {
            this.fieldRoot = new PdfCosDictionary();
            this.fieldRoot[PdfNames.Type] = PdfNames.CollectionField;
        }

        /// <summary>
        /// Wraps the given dictionary as is; no /Type or key check is made.
        /// </summary>
        internal PdfPortfolioAttributeDefinition(PdfCosDictionary fieldRoot)
        {
            this.fieldRoot = fieldRoot;
        }

        /// <summary>
        /// An entry's position in this array is the enum's numeric value, so Type converts in both
        /// directions by index.
        /// </summary>
        private static string[] fieldNames = { "/S", "/D", "/N", "/F", "/Desc", "/ModDate", "/CreationDate", "/Size" };

        internal PdfCosDictionary CosDictionary
        {
            get
            {
                return this.fieldRoot;
            }
        }

        /// <summary>
        /// Type of the field.
        /// </summary>
        public PdfPortfolioAttributeDefinitionType Type
        {
            get
            {
                PdfPortfolioAttributeDefinitionType definitionType = PdfPortfolioAttributeDefinitionType.NoType;
                // A missing /Subtype gives NoType; a name not in fieldNames gives index -1, which
                // is cast to the enum as is.
                string typeValue = this.fieldRoot.EditComponent("/Subtype", null);

                if (typeValue != null)
                {
                    int t = Array.IndexOf(fieldNames, typeValue);
                    definitionType = (PdfPortfolioAttributeDefinitionType)t;
                }

                return definitionType;
            }

            set
            {
                // Negative values are rejected, and the rest index fieldNames: a value of 1 writes
                // /D as the subtype.
                if ((int)value < 0)
                {
                    throw new ArgumentOutOfRangeException("Type", "Field type cannot be NoType or Unknown.");
                }

                string typeValue = fieldNames[(int)value];
                this.fieldRoot[PdfNames.Subtype] = PdfNames.GetMatchingName(typeValue);
            }
        }

        /// <summary>
        /// Name used for programmatic access.
        /// </summary>
        public string Name
        {
            get
            {
                return this.fieldRoot.EditComponent("/N", null);
            }

            set
            {
                // Null and empty names are both reported with ArgumentNullException.
                if (value == null || value.Length == 0)
                {
                    throw new ArgumentNullException("Name", "Name cannot be null or empty.");
                }

                this.fieldRoot[PdfNames.N] = new PdfCosString(value);
            }
        }

        /// <summary>
        /// Order number of this field in the user interface.
        /// </summary>
        public int Order
        {
            get
            {
                // Reads as 0 when /O is absent.
                return this.fieldRoot.RegisterMemory("/O", 0);
            }

            set
            {
                this.fieldRoot[PdfNames.O] = new PdfCosNumber(value);
            }
        }

        /// <summary>
        /// True if field is visible to the user.
        /// </summary>
        public bool Visible
        {
            get
            {
                // Both flags read as true when their key is absent.
                return this.fieldRoot.DisconnectEmulator("/V", true);
            }

            set
            {
                this.fieldRoot[PdfNames.V] = new PdfCosBoolean(value);
            }
        }

        /// <summary>
        /// True if field is editable by the user.
        /// </summary>
        public bool Editable
        {
            get
            {
                return this.fieldRoot.DisconnectEmulator("/E", true);
            }

            set
            {
                this.fieldRoot[PdfNames.E] = new PdfCosBoolean(value);
            }
        }
    }
}
