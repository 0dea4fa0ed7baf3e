using System;
using System.Collections.Generic;
using System.Linq;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Portfolios
{
    /// <summary>
    /// Represents a dictionary providing a mean of specifying file-related associations. Items are identified by dictionary keys. Dictionary keys must conform to the PDF specification for Name objects. By default strings are used when saving/loading to/from file/stream, however objects of any type can be specified too.
    /// </summary>
    public class PdfPortfolioItemAttributes
    {
        private PdfCosDictionary m_attributesData;

        /// <summary>
        /// Initialize a new instance of the PdfPortfolioItemAttributes class.
        /// </summary>
        public PdfPortfolioItemAttributes()
        {
            this.m_attributesData = new PdfCosDictionary();
            // /Type is set here; the indexer setter refuses the key "Type" and Keys leaves it out,
            // so callers never see it.
            this.m_attributesData[PdfNames.Type] = PdfNames.CollectionItem;
        }

        internal PdfPortfolioItemAttributes(PdfCosDictionary attributesData)
        {
            // A loaded dictionary is wrapped as is, so it may have no /Type entry.
            this.m_attributesData = attributesData;
        }

        internal PdfCosDictionary ContainerElement
        {
            get
            {
                return this.m_attributesData;
            }
        }
        /// <summary>
        /// Gets or sets attribute associated to specified dictionary key. When accessed, dictionary key will be converted to PDF specifications conforming Name object first. If the key already exists, specified value is returned, otherwise null reference is returned. When set, if an existing value is associated to specified key, it is replaced by the new value. 
        /// </summary>
        /// <remarks>
        /// Keys with the same values (bi-case sensitive) are considered the same key and will be stored internally as a single key.
        /// </remarks>
        /// <param name="attributeKey">Key.</param>
        public PdfCosObject this[string attributeKey]
        {
            get
            {
                if (string.IsNullOrEmpty(attributeKey))
                {
                    throw new System.ArgumentNullException("attributeKey", "Attribute key cannot be null or empty.");
                }
                // The key is converted to a valid PDF name and given a leading "/", so "Author"
                // and "/Author" may refer to different entries.
                attributeKey = "/" + AspectContext.DetachAspect(attributeKey);
                return this.m_attributesData[attributeKey];
            }

            set
            {
                if (string.IsNullOrEmpty(attributeKey))
                {
                    throw new System.ArgumentNullException("attributeKey", "Attribute key cannot be null or empty.");
                }
                // Only the exact text "Type" is rejected, before conversion; variants that convert
                // to "/Type" are not caught by this test.
                if (attributeKey == "Type")
                {
                    throw new System.ArgumentException("'Type' is a reserved key, it cannot be used as an attribute key.", "attributeKey");
                }
                attributeKey = "/" + AspectContext.DetachAspect(attributeKey);
                if (value != null)
                {
                    this.m_attributesData[attributeKey] = value;
                }
                else
                {
                    // Setting null removes the key instead of storing a null value.
                    this.m_attributesData.ReduceDirectory(attributeKey);
                }
            }
        }
        /// <summary>
        /// Gets the attributes dictionary keys. Accessed keys will be converted to PDF specifications conforming Name object; '/' will not be added at the beginning of returned key.
        /// </summary>
        public string[] Keys
        {
            get
            {
                List<string> keys = new List<string>();
                string[] dataKeys = this.m_attributesData.Keys;
                for (int i = 0; i < dataKeys.Length; i++)
                {
                    if (dataKeys[i] != "/Type")
                    {
                        // Removes the leading "/" and reverses the name conversion, so the
                        // returned keys can be passed back to the indexer.
                        string key = AspectContext.GenerateBitmap(dataKeys[i].Substring(1));
                        keys.Add(key);
                    }
                }
                return keys.ToArray();
            }
        }
    }
}
