/*
 * Wraps one output intent dictionary and maps its /S subtype, output condition strings and
 * destination ICC profile to properties that read and write it. A new intent gets /Type
 * /OutputIntent and the identifier "Custom", because OutputConditionIdentifier rejects null or
 * empty values. For an existing dictionary, the constructor builds a PdfIccColorSpace once from
 * /DestOutputProfile, and DestinationOutputProfile writes a replacement profile back into that
 * entry.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf
{
   
    public class PdfOutputIntent
    {
       
        private PdfCosDictionary cosDictionary;
        /// <summary>
        /// Cached color space for /DestOutputProfile. It is null when that entry is missing or is
        /// not a dictionary.
        /// </summary>
        private PdfIccColorSpace destinationProfile;
       
        public PdfOutputIntent()
            : this(new PdfCosDictionaryContainer())
        {
            cosDictionary[PdfNames.Type] = PdfNames.OutputIntent;
            OutputConditionIdentifier = "Custom";
        }
       
        internal PdfOutputIntent(PdfCosDictionary cosDictionary)
        {
            this.cosDictionary = cosDictionary;
           
            PdfCosDictionary destinationDictionary = cosDictionary[PdfNames.DestOutputProfile] as PdfCosDictionary;
           
            if (destinationDictionary != null)
            {
                // The profile dictionary is wrapped as [/ICCBased profile], the array form of an
                // ICC-based color space, so the profile sits at index 1.
                PdfCosArray colorSpaceSettings = new PdfCosArray();
                colorSpaceSettings.Add(PdfNames.ICCBased);
                colorSpaceSettings.Add(destinationDictionary);
               
                destinationProfile = new PdfIccColorSpace(colorSpaceSettings);
            }
        }
       
        internal PdfCosDictionary DisconnectServer
        {
            get { return cosDictionary; }
            set { cosDictionary = value; }
        }
       
        public PdfOutputIntentType Type
        {
            get
            {
                PdfOutputIntentType type = PdfOutputIntentType.Unknown;
                // The stored name is compared with its leading slash. Any other subtype, or none,
                // reads as Unknown.
                string outputIntentType = cosDictionary.EditComponent("/S", "");
               
                switch (outputIntentType)
                {
                    case "/GTS_PDFX":
                        type = PdfOutputIntentType.PdfX;
                        break;
                    case "/GTS_PDFA1":
                        type = PdfOutputIntentType.PdfA1;
                        break;
                }
               
                return type;
            }
           
            set
            {
                // Unknown is rejected because it has no /S name to write.
                if (value == PdfOutputIntentType.Unknown)
                {
                    throw new System.ArgumentOutOfRangeException("Type", "Output intent type cannot be unknown.");
                }
               
                switch ( value )
                {
                    case PdfOutputIntentType.PdfA1:
                        cosDictionary[PdfNames.S] = PdfNames.GTS_PDFA1;
                        break;
                    case PdfOutputIntentType.PdfX:
                        cosDictionary[PdfNames.S] = PdfNames.GTS_PDFX;
                        break;
                }
            }
        }
       
        public string OutputCondition
        {
            get
            {
                return cosDictionary.EditComponent("/OutputCondition", (string)null);
            }
           
            set
            {
                // Null removes /OutputCondition instead of storing an empty string; RegistryName
                // and Info follow the same rule.
                if (value == null)
                {
                    cosDictionary[PdfNames.OutputCondition] = null;
                }
                else
                {
                    cosDictionary[PdfNames.OutputCondition] = new PdfCosString(value);
                }
            }
        }

        public string OutputConditionIdentifier
        {
            get
            {
                return cosDictionary.EditComponent("/OutputConditionIdentifier", (string) null);
            }
            set
            {
                // Null and empty are both rejected, so this property can never remove the
                // identifier entry.
                if (string.IsNullOrEmpty(value))
                {
                    throw new System.ArgumentNullException("OutputConditionIdentified");
                } 
                  
                cosDictionary[PdfNames.OutputConditionIdentifier] = new PdfCosString(value);
            }
        }
       
        public string RegistryName
        {
            get
            {
                return cosDictionary.EditComponent("/RegistryName", (string) null);
            }
           
            set
            {
                if (value == null)
                {
                    cosDictionary[PdfNames.RegistryName] = null;
                }
                else
                {
                    cosDictionary[PdfNames.RegistryName] = new PdfCosString(value);
                }
            }
        }
       
        public string Info
        {
            get
            {
                return cosDictionary.EditComponent("/Info", (string) null);
            }
           
            set
            {
                if (value == null)
                {
                    cosDictionary[PdfNames.Info] = null;
                }
                else
                {
                    cosDictionary[PdfNames.Info] = new PdfCosString(value);
                }
            }
        }
       
        public PdfIccColorSpace  DestinationOutputProfile
        {
            get { return destinationProfile; }
            set
            {
               
                destinationProfile = value;
               
                if (destinationProfile == null)
                {
                    cosDictionary[PdfNames.DestOutputProfile] = null;
                }
                else
                {
                    // Stores element 1 of RemoveFunction, the position where the constructor
                    // places the profile dictionary.
                    cosDictionary[PdfNames.DestOutputProfile] = destinationProfile.RemoveFunction[1];
                }
            }
        }
    }
}
