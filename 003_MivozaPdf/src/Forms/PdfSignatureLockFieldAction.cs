/*
 * Wraps a signature field lock dictionary and exposes its /Action and /Fields entries as typed
 * properties. Reads and writes go straight to the wrapped dictionary, which the signature field
 * stores under /Lock through AddToolbar.
 */
using System;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core;
using System.Collections.Generic;

namespace Mivoza.Pdf.Forms
{
    /// <summary>
    /// Class that represents lock field action object.
    /// </summary>
    public class PdfSignatureLockFieldAction
    {
        #region Fields

        private PdfCosDictionary _baseDictionary;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates new instance of PdfSignatureLockFieldAction object.
        /// </summary>
        public PdfSignatureLockFieldAction() : this(new PdfCosDictionaryContainer())
        {
            // A new lock defaults to type SigFieldLock and action All.
            _baseDictionary[PdfNames.Type] = PdfNames.SigFieldLock;
            _baseDictionary[PdfNames.Action] = PdfNames.All;
        }

        internal PdfSignatureLockFieldAction(PdfCosDictionary elementDictionary)
        {
            // Keeps a reference to the given dictionary, so changes made through this object land
            // in that same dictionary.
            _baseDictionary = elementDictionary;
        }
        #endregion

        #region Internal Properties

        /// <summary>
        /// Exposes the wrapped dictionary so the owning field can store it under /Lock.
        /// </summary>
        internal PdfCosDictionary AddToolbar
        {
            get
            {
                return _baseDictionary;
            }
        }

        #endregion


        #region Properties

        /// <summary>
        /// Gets or sets signature lock type setting define what type of form fields are locked.
        /// </summary>
        public PdfSignatureLockType SignatureLockType
        {
            get
            {
                PdfSignatureLockType lockType = PdfSignatureLockType.All;

                // A missing /Action reads as /All, and any value other than the three known names
                // also falls back to All.
                string action = _baseDictionary.EditComponent("/Action", "/All");

                if (action == "/All")
                {
                    lockType = PdfSignatureLockType.All;
                }
                else if (action == "/Exclude")
                {
                    lockType = PdfSignatureLockType.Exclude;
                }
                else if (action == "/Include")
                {
                    lockType = PdfSignatureLockType.Include;
                }

                return lockType;
            }
            set
            {
                // Writes a slash followed by the enum name; for example, Exclude becomes /Exclude,
                // which the getter maps back to Exclude.
                _baseDictionary[PdfNames.Action] = new PdfCosName("/" + value.ToString());
            }
        }

        /// <summary>
        /// Gets or sets settings to be used with specified lock type.
        /// </summary>
        public string[] Fields
        {
            get
            {
                // Returns an empty array, never null, when /Fields is absent or is not an array.
                List<string> fieldNames = new List<string>();

                PdfCosArray fieldsArray = _baseDictionary[PdfNames.Fields] as PdfCosArray;

                if (fieldsArray != null)
                {
                    for (int i = 0; i < fieldsArray.Length; i++)
                    {
                        fieldNames.Add(fieldsArray.GetElementAsString(i));
                    }
                }

                return fieldNames.ToArray();
            }
            set
            {
                // Null removes /Fields. Any other array replaces the whole entry, and an empty one
                // writes an empty PDF array.
                if (value == null)
                {
                    _baseDictionary[PdfNames.Fields] = null;

                    return;
                }


                PdfCosArray fieldsArray = new PdfCosArray();

                for (int i = 0; i < value.Length; i++)
                {
                    fieldsArray.Add(new PdfCosString(value[i]));
                }

                _baseDictionary[PdfNames.Fields] = fieldsArray;
            }
        }
        #endregion
    }
}
