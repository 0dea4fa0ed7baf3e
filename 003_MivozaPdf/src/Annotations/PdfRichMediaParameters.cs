/*
 * Wraps a rich media parameters dictionary and exposes its FlashVars entry as a string. A new
 * object starts with Type RichMediaParams, Binding Background and an empty FlashVars string. A
 * loaded one wraps the given dictionary unchanged.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Annotations
{
    public class PdfRichMediaParameters
    {
        private PdfCosDictionary cosDictionary = null;

        public PdfRichMediaParameters()
        {
			cosDictionary = new PdfCosDictionaryContainer();
			cosDictionary[PdfNames.Type] = PdfNames.RichMediaParams;
			cosDictionary[PdfNames.Binding] = PdfNames.Background;
			cosDictionary[PdfNames.FlashVars] = new PdfCosString("");
        }

		internal PdfRichMediaParameters(PdfCosDictionary cosDictionary)
		{
			this.cosDictionary = cosDictionary;
		}

		internal PdfCosDictionary AddToolbar 
        { 
            get 
            { 
				return cosDictionary; 
            } 
			
			set 
			{ 
				cosDictionary = value; 
			} 
        }

        public string Variables 
        { 
            get 
            { 
				return cosDictionary.EditComponent("/FlashVars", ""); 
            } 
            
            set
            { 
                // Null is stored as an empty string, so FlashVars always holds a string entry
                // after a set.
                value = value != null ? value : "";
				cosDictionary[PdfNames.FlashVars] = new PdfCosString(value);
            }
        }
    }
}
