/*
 * Wraps a rich media instance dictionary, exposing its Subtype as an enum, its Params entry as a
 * parameters object and its Asset entry as an asset. A new instance starts as Flash with fresh
 * parameters. A loaded one resolves its asset against the asset collection it is given. The
 * Parameters and Asset setters write the wrapped dictionary as well as the field, so the object
 * and its dictionary stay in step.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Annotations
{
    public class PdfRichMediaInstance
    {
		private PdfCosDictionary cosDictionary = null;
		private PdfRichMediaParameters parameters = null;
		private PdfRichMediaAsset asset = null;

        public PdfRichMediaInstance()
        {
			cosDictionary = new PdfCosDictionaryContainer();
			cosDictionary[PdfNames.Type] = PdfNames.RichMediaInstance;
			cosDictionary[PdfNames.Subtype] = PdfNames.Flash;

            Parameters = new PdfRichMediaParameters();
        }

		internal PdfRichMediaInstance(PdfCosDictionary cosDictionary, PdfRichMediaAssetCollection assets)
		{
			this.cosDictionary = cosDictionary;

			// parameters dictionary
			PdfCosDictionary parametersDictionary = cosDictionary[PdfNames.Params] as PdfCosDictionary;

			// A missing or non-dictionary Params entry leaves Parameters null. Unlike the default
			// constructor, this path creates none.
			if (parametersDictionary != null)
			{
				this.parameters = new PdfRichMediaParameters(parametersDictionary);
			}

			// asset dictionary
			PdfCosDictionary assetDictionary = cosDictionary[PdfNames.Asset] as PdfCosDictionary;

			// The loop does not stop at a match, so when several assets compare equal under == to
			// the Asset entry, the last one wins. The assets argument must not be null.
			for (int i = 0; i < assets.Count; i++)
			{
				if (assets[i].AddToolbar.CosDictionary == assetDictionary)
				{
					asset = assets[i];
				}
			}

			// An Asset dictionary not found in the collection gets a standalone asset named
			// RichMediaAsset, which is not added to the collection. A missing entry leaves Asset
			// null.
			if (asset == null && assetDictionary != null)
			{
				asset = new PdfRichMediaAsset("RichMediaAsset", assetDictionary);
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

        public PdfRichMediaType MediaType
        {
            get
            {
                PdfRichMediaType richMediaType = PdfRichMediaType.Unknown;
				PdfCosName subtypeName = cosDictionary[PdfNames.Subtype] as PdfCosName;

                if (subtypeName != null)
                {
                    // The mapping is the same as the configuration's: the slash is part of the
                    // compared name, and unlisted names give Unknown.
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
					cosDictionary[PdfNames.Subtype] = null;
                    return;
                }

                // Values outside these four cases leave Subtype as it was.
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

        public PdfRichMediaParameters Parameters 
        { 
            get 
            { 
                return parameters; 
            } 

            set 
            { 
                parameters = value;

                if (parameters != null)
                {
					cosDictionary[PdfNames.Params] = parameters.AddToolbar;
                }
                else
                {
					cosDictionary[PdfNames.Params] = null;
                }
            } 
        }

        public PdfRichMediaAsset Asset 
        { 
            get 
            { 
				return asset; 
            } 

            set 
			{
				asset = value;
                
                if (asset != null)
                {
					// Only the asset's dictionary is stored here, so the asset's name is not
					// written and the asset joins no asset collection.
					cosDictionary[PdfNames.Asset] = asset.AddToolbar.CosDictionary;
                }
                else
                {
					cosDictionary[PdfNames.Asset] = null;
                }
            } 
        }
    }
}
