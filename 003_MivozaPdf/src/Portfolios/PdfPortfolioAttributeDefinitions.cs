/*
 * Keeps a schema dictionary and a map of PdfPortfolioAttributeDefinition wrappers in step. Loading
 * wraps each entry whose value is a dictionary. The indexer turns caller keys into slash-prefixed
 * name keys, and setting a null value removes the entry from both the map and the dictionary. Keys
 * turns the stored names back for callers.
 */
namespace Mivoza.Pdf.Portfolios
{
    using System;
    using System.Collections.Generic;
    using Mivoza.Pdf.Core;
    using Mivoza.Pdf.Core.Cos;
    using Mivoza.Pdf.Forms;
    using Mivoza.Pdf.Graphics.Fonts;
    using Mivoza.Pdf.Pcl;

    /// <summary>
    /// Collection of field definitions in the portfolio.
    /// </summary>
    public class PdfPortfolioAttributeDefinitions
    {
        private PdfCosDictionary fieldRoot;
        /// <summary>
        /// Keys here carry the leading "/", the same as the dictionary keys.
        /// </summary>
        private Dictionary<string, PdfPortfolioAttributeDefinition> fieldDictionary;

        /// <summary>
        /// Initializes a new instance of the PdfPortfolioAttributeDefinitions class.
        /// </summary>
        public PdfPortfolioAttributeDefinitions()
        {
            this.fieldRoot = new PdfCosDictionary();
            this.fieldRoot[PdfNames.Type] = PdfNames.CollectionSchema;
            this.fieldDictionary = new Dictionary<string, PdfPortfolioAttributeDefinition>();
        }

        internal PdfPortfolioAttributeDefinitions(PdfCosDictionary fieldRoot)
        {
            this.fieldRoot = fieldRoot;
            this.fieldDictionary = new Dictionary<string, PdfPortfolioAttributeDefinition>();

            // Entries whose value is not a dictionary, such as /Type, stay in the dictionary but
            // get no wrapper.
            string[] keys = fieldRoot.Keys;

            foreach (string key in keys)
            {
                PdfCosDictionary field = fieldRoot[key] as PdfCosDictionary;

                if (field != null)
                {
                    PdfPortfolioAttributeDefinition definition = new PdfPortfolioAttributeDefinition(field);
                    this.fieldDictionary[key] = definition;
                }
            }
        }

        internal PdfCosDictionary CosDictionary
        {
            get
            {
                return this.fieldRoot;
            }
        }

        /// <summary>
        /// Gets a field definition with the given key.
        /// </summary>
        /// <param name="key">Field definition key.</param>
        public PdfPortfolioAttributeDefinition this[string key]
        {
            get
            {
                // Null or empty keys throw; a key that is not present returns null.
                if (key == null || key.Length == 0)
                {
                    throw new ArgumentNullException("key", "key cannot be null or empty.");
                }

                // The setter uses the same conversion, so a key that was written can be read back.
                key = "/" + AspectContext.DetachAspect(key);

                if (this.fieldDictionary.ContainsKey(key))
                {
                    return this.fieldDictionary[key];
                }

                return null;
            }

            set
            {
                if (key == null || key.Length == 0)
                {
                    throw new ArgumentNullException("key", "key cannot be null or empty.");
                }

                // The reserved check compares the raw key before conversion, so only the exact
                // string "Type" is refused.
                if (key == "Type")
                {
                    throw new ArgumentException("'Type' is a reserved key.", "key");
                }

                key = "/" + AspectContext.DetachAspect(key);

                if (value != null)
                {
                    // A non-null value replaces any existing definition under the key in both
                    // stores.
                    this.fieldRoot[key] = value.CosDictionary;
                    this.fieldDictionary[key] = value;
                }
                else
                {
                    if (this.fieldDictionary.ContainsKey(key))
                    {
                        this.fieldDictionary.Remove(key);
                    }

                    // ReduceDirectory runs even when the map had no entry for the key.
                    this.fieldRoot.ReduceDirectory(key);
                }
            }
        }

        /// <summary>
        /// Gets a collection containing the Names of the field definitions.
        /// </summary>
        public string[] Keys
        {
            get
            {
                // The order follows the map's enumeration, which Dictionary does not define. Each
                // key loses its "/" and is passed through AspectContext.GenerateBitmap.
                string[] keys = new string[this.fieldDictionary.Count];
                this.fieldDictionary.Keys.CopyTo(keys, 0);

                for (int i = 0; i < keys.Length; i++)
                {
                    keys[i] = AspectContext.GenerateBitmap(keys[i].Substring(1));
                }

                return keys;
            }
        }
    }
}
