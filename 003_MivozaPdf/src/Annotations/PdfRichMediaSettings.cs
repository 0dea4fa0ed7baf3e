/*
 * Wraps a rich media settings dictionary holding an activation dictionary and a deactivation
 * dictionary. After either constructor both objects exist. Loaded ones are wrapped as found.
 * Missing ones are created through the setters, so their new dictionaries are also written into
 * the settings dictionary.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Annotations
{
    public class PdfRichMediaSettings
    {
		private PdfCosDictionary cosDictionary = null;
		private PdfRichMediaActivation activation = null;
		private PdfRichMediaDeactivation deactivation = null;

		public PdfRichMediaSettings()
        {
			cosDictionary = new PdfCosDictionaryContainer();
			cosDictionary[PdfNames.Type] = PdfNames.RichMediaSettings;

			MediaActivation = new PdfRichMediaActivation();
			MediaDeactivation = new PdfRichMediaDeactivation();
        }

		internal PdfRichMediaSettings(PdfCosDictionary cosDictionary)
        {
			this.cosDictionary = cosDictionary;

			// activation dictionary
			PdfCosDictionary ActivationDictionary = cosDictionary[PdfNames.Activation] as PdfCosDictionary;

			// A present dictionary is assigned to the field alone, since the settings dictionary
			// already holds it.
			if (ActivationDictionary != null)
            {
				activation = new PdfRichMediaActivation(ActivationDictionary);
			}
            else
            {
				MediaActivation = new PdfRichMediaActivation();
			}

			// deactivation dictionary
			PdfCosDictionary DeactivationDictionary = cosDictionary[PdfNames.Deactivation] as PdfCosDictionary;

			if (DeactivationDictionary != null)
            {
				deactivation = new PdfRichMediaDeactivation(DeactivationDictionary);
			}
            else
            {
				MediaDeactivation = new PdfRichMediaDeactivation();
			}
        }

		internal PdfCosDictionary CheckView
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

        public PdfRichMediaActivation MediaActivation 
        { 
            get 
            { 
                return activation; 
            } 

            internal set 
			{ 
				activation = value;
				// A null value stores null under Activation, and the ?. keeps the setter from
				// throwing.
				cosDictionary[PdfNames.Activation] = activation?.DisconnectServer;
            } 
        }

        public PdfRichMediaDeactivation MediaDeactivation 
        { 
            get 
            { 
                return deactivation; 
            } 

            internal set 
			{
				deactivation = value;
				// Deactivation is stored through AddToolbar, while activation uses
				// DisconnectServer.
				cosDictionary[PdfNames.Deactivation] = deactivation?.AddToolbar;
            } 
        }
    }
}
