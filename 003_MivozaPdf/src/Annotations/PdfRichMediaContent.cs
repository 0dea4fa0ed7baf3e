/*
 * Wraps a rich media content dictionary and keeps its Assets entry pointing at the dictionary held
 * by the asset collection. Both constructors settle the asset collection first. They then build
 * the configuration collection from this object and that same collection, so the configurations
 * receive the content's own asset list.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Annotations
{
    public class PdfRichMediaContent
    {
		private PdfCosDictionary cosDictionary = null;
		private PdfRichMediaConfigurationCollection configurations = null;
		private PdfRichMediaAssetCollection assets = null;

		public PdfRichMediaContent()
        {
			cosDictionary = new PdfCosDictionaryContainer();
			cosDictionary[PdfNames.Type] = PdfNames.RichMediaContent;

			// Going through the setter also stores the collection's dictionary under Assets.
			Assets = new PdfRichMediaAssetCollection();

			configurations = new PdfRichMediaConfigurationCollection(this, assets);
        }

		internal PdfRichMediaContent(PdfCosDictionary cosDictionary)
        {
			this.cosDictionary = cosDictionary;
            // asset dictionary
			PdfCosDictionary AssetsListDictionary = cosDictionary[PdfNames.Assets] as PdfCosDictionary;

            if (AssetsListDictionary != null)
            {
				// The field is set directly because the dictionary already holds this Assets
				// entry. A missing or non-dictionary entry takes the else path, where the setter
				// writes a new one.
				assets = new PdfRichMediaAssetCollection(AssetsListDictionary);
            }
            else
            {
				Assets = new PdfRichMediaAssetCollection();
            }

			configurations = new PdfRichMediaConfigurationCollection(this, assets);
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

        public PdfRichMediaConfigurationCollection Configurations
        {
            get
            {
                return configurations;
            }
        }

        public PdfRichMediaAssetCollection Assets 
        { 
            get 
            { 
				return assets; 
            }

            internal set 
			{
				assets = value;

                if (assets != null)
                {
					// A null collection stores null under Assets, so the entry and the field
					// agree.
					cosDictionary[PdfNames.Assets] = assets.AddToolbar;
                }
                else
                {
					cosDictionary[PdfNames.Assets] = null;
                }
            }
        }
    }
}
