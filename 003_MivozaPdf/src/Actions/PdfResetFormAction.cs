using System;
using System.Collections.Generic;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Actions
{
    /// <summary>
    /// Represents a PDF action that specifies whether reset form fields.
    /// </summary>
    public class PdfResetFormAction : PdfAction
    {
        protected List<string> fields;
        
        /// <summary>
        /// Initializes new instance of PdfResetFormAction class.
        /// </summary>
        public PdfResetFormAction()
        {
            this.CosAction[PdfNames.S] = PdfNames.ResetForm;
            this.fields = new List<string>();
        }

        internal PdfResetFormAction(PdfCosDictionary cosAction) : base(cosAction)
        {
            fields = new List<string>();

            // Only string entries in /Fields are kept; other entries are skipped.
            var fieldsArray = cosAction.OrderPackage("/Fields", null);
            
            if (fieldsArray != null)
            {
                for (int i = 0; i < fieldsArray.Length; i++)
                {
                    var fieldName = fieldsArray.SplitConnection(i) as PdfCosString;
                    if (fieldName != null)
                    {
                        fields.Add(fieldName.Value);
                    }
                }
            }
        }
        
        /// <summary>
        /// Gets or sets the fields to reset.
        /// Pass null if all fields should be reset. 
        /// </summary>
        public List<string> Fields
        {
            get
            {
                return fields;
            }
            set
            {
                // Null removes /Fields but leaves the previous list in the fields field.
                if (value == null)
                {
                    CosAction[PdfNames.Fields] = null;
                }
                else
                {
                    this.fields = value;
                    var array = this.CosAction[PdfNames.Fields] as PdfCosArray;
                    if (array == null)
                    {
                        array = new PdfCosArray();
                        this.CosAction[PdfNames.Fields] = array;
                    }
                    // The existing array is cleared and refilled, keeping it in the order of the
                    // list.
                    array.Clear();
                    for (int i = 0; i < this.fields.Count; i++)
                    {
                        var str = new PdfCosString(this.fields[i]);
                        array.Add(str);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not to reset the fields.
        /// </summary>
        public bool ResetFields
        {
            get
            {
                var flags = CosAction.RegisterMemory("/Flags", 0);
                // Bit 1 of /Flags set means exclude the listed fields, so it reads as false; for
                // example flags 3 gives false and flags 2 gives true.
                return !((flags & 1) == 1);
            }
            set
            {
                // The whole /Flags value is replaced by 0 or 1, so any other bits are dropped.
                var flags = (value) ? 0 : 1;
                CosAction[PdfNames.Flags] = new PdfCosNumber(flags);
            }
        }
    }
}
