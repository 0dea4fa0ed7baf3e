/*
 * Wraps a rich media configuration dictionary and exposes its Subtype as an enum and its instances
 * as a collection. A new configuration builds its own dictionary with Type RichMediaConfiguration
 * and Subtype Flash. A loaded one wraps an existing dictionary and gets its asset collection from
 * the caller. Either way the instance collection is built once in the constructor from this object
 * and that asset collection. MediaType reads and writes the dictionary on every call, so nothing
 * is cached.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Annotations
{
    public class PdfRichMediaConfiguration
    {
		private PdfCosDictionary cosDictionary = null;
        private PdfRichMediaInstanceCollection instances = null;

        public PdfRichMediaConfiguration()
        {
			cosDictionary = new PdfCosDictionaryContainer();
			cosDictionary[PdfNames.Type] = PdfNames.RichMediaConfiguration;
			cosDictionary[PdfNames.Subtype] = PdfNames.Flash;

			// The asset collection made here is new and empty, and no content dictionary holds it.
			instances = new PdfRichMediaInstanceCollection(this, new PdfRichMediaAssetCollection());
        }

		internal PdfRichMediaConfiguration(PdfCosDictionary cosDictionary, PdfRichMediaAssetCollection assets)
        {
			this.cosDictionary = cosDictionary;
            // The caller's asset collection is passed on by reference, not copied.
            this.instances = new PdfRichMediaInstanceCollection(this, assets);
        }

        internal PdfCosDictionary DisconnectServer
        {
            get
            {
				return cosDictionary;
            }

			// Replacing the dictionary does not rebuild Instances, which was built when the object
			// was constructed.
			set 
			{ 
				cosDictionary = value; 
			}
        }

        public PdfRichMediaType MediaType
        {
            get
            {
                PdfRichMediaType richMediaType = PdfRichMediaType.Unknown;
				PdfCosName subtypeName = cosDictionary[PdfNames.Subtype] as PdfCosName;

                if (subtypeName != null)
                {
                    // Names are compared with their leading slash, so a Subtype of /Video maps to
                    // Video. Any other name, or a missing or non-name entry, leaves Unknown.
                    switch (subtypeName.Value)
                    {
                        case "/3D":
                            richMediaType = PdfRichMediaType.ThreeD;
                            break;
                        case "/Flash":
                            richMediaType = PdfRichMediaType.Flash;
                            break;
                        case "/Sound":
                            richMediaType = PdfRichMediaType.Sound;
                            break;
                        case "/Video":
                            richMediaType = PdfRichMediaType.Video;
                            break;
                    }
                }

                return richMediaType;
            }

            set
            {
                if (value == PdfRichMediaType.Unknown)
                {
					// Unknown is stored as a null Subtype entry rather than as a name.
					cosDictionary[PdfNames.Subtype] = null;
                    return;
                }

                // An enum value not listed here leaves the current Subtype unchanged.
                switch (value)
                {
                    case PdfRichMediaType.ThreeD:
						cosDictionary[PdfNames.Subtype] = PdfNames._3D;
                        break;
                    case PdfRichMediaType.Flash:
						cosDictionary[PdfNames.Subtype] = PdfNames.Flash;
                        break;
                    case PdfRichMediaType.Sound:
						cosDictionary[PdfNames.Subtype] = PdfNames.Sound;
                        break;
                    case PdfRichMediaType.Video:
						cosDictionary[PdfNames.Subtype] = PdfNames.Video;
                        break;
                }
            }
        }

        public PdfRichMediaInstanceCollection Instances
        {
            get
            {
                return instances;
            }
        }
    }
}
