/*
 * Wraps a media clip data dictionary, either new or read from a file, and writes its Name,
 * ContentType and Data wrappers through to that same dictionary.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Pcl
{
    class MediaClipData
    {
        PdfCosDictionaryContainer cosDictionary;
        ConditionSet data;

        /// <summary>
        /// A new clip has S set to MCD and gets a P subdictionary whose TF entry is the string
        /// TEMPACCESS.
        /// </summary>
        internal MediaClipData()
        {
            this.cosDictionary = new PdfCosDictionaryContainer();
            this.cosDictionary[PdfNames.S] = PdfNames.MCD;

            PdfCosDictionary subCosDictionary = new PdfCosDictionary();
            subCosDictionary[PdfNames.TF] = new PdfCosString("TEMPACCESS");
            this.cosDictionary[PdfNames.P] = subCosDictionary;
        }
        /// <summary>
        /// The D entry is wrapped as a ConditionSet only when it is a dictionary; otherwise Data
        /// stays null.
        /// </summary>
        internal MediaClipData(PdfCosDictionaryContainer cosDictionary)
        {
            this.cosDictionary = cosDictionary;

            PdfCosDictionary fileDictionary = cosDictionary[PdfNames.D] as PdfCosDictionary;
            if (fileDictionary != null)
            {
                this.data = new ConditionSet(fileDictionary);
            }
        }

        //===================================
        // properties

        #region internal properties

        internal PdfCosDictionaryContainer CosDictionary
        {
            get
            {
                return this.cosDictionary;
            }
            set
            {
                this.cosDictionary = value;
            }
        }


        internal string Name
        {
            get
            {
                // Read through EditComponent with an empty string as the second argument; the
                // setter stores the value as a PdfCosString.
                return cosDictionary.EditComponent("/N", "");
            }
            set
            {
                cosDictionary[PdfNames.N] = new PdfCosString(value);
            }
        }
        #endregion internal properties

        #region public properties
        public string ContentType
        {
            get
            {
                return cosDictionary.EditComponent("/CT", "");
            }
            set
            {
                cosDictionary[PdfNames.CT] = new PdfCosString(value);
            }
        }


        internal ConditionSet Data
        {
            get
            {
                return this.data;
            }
            // Keeps the wrapper and the D entry in step; null removes D.
            set
            {
                this.data = value;
                if (data != null)
                {
                    this.cosDictionary[PdfNames.D] = this.data.CosDictionary;
                }
                else
                {
                    this.cosDictionary[PdfNames.D] = null;
                }
            }
        }
        #endregion public properties
    }
}
