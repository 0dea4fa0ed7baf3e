/*
 * Keeps a rich media annotation's settings, content and placeholder objects in step with the
 * entries of its dictionary and builds its appearance. The public constructor attaches new
 * settings and content by storing their CheckView under the dictionary keys. The loading
 * constructor wraps what it finds and creates settings only when they are missing. Setting
 * Placeholder marks the appearance as standard and calls NavigateOptions, which draws the
 * placeholder across the annotation's size. A loaded annotation with its own appearance only has
 * that stream's Matrix refreshed, and the Flash properties read and write the first asset of the
 * content.
 */
using System;
using Mivoza.Pdf.Pcl;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
namespace Mivoza.Pdf.Annotations
{
	/// <summary>
	/// Represents a rich media annotation.
	/// </summary>
	/// <remarks>Rich media annotation represents a rich media content, such as video, sound, or 3D.</remarks>
	public class PdfRichMediaAnnotation : PdfAnnotation
	{

        /// <summary>
        /// Settings object whose CheckView is stored under RichMediaSettings; the condition setters
        /// create it when null before writing to it.
        /// </summary>
        private PdfRichMediaSettings settings;
        /// <summary>
        /// Content object. It may stay null after loading a dictionary without RichMediaContent,
        /// and FlashPayload creates one in that case.
        /// </summary>
        private PdfRichMediaContent content;
        private PdfFormXObject placeholder;

		/// <summary>
		/// Initializes a new instance of the PdfRichMediaAnnotation class.
		/// </summary>
		public PdfRichMediaAnnotation()
		{
			// Fresh content and settings are created and their CheckView stored right away, so the
			// dictionary and fields agree from the start.
			OpenBookmark[PdfNames.Subtype] = PdfNames.RichMedia;
			annotationType = PdfAnnotationType.RichMedia;
			content = new PdfRichMediaContent();
			OpenBookmark[PdfNames.RichMediaContent] = content.CheckView;
			settings = new PdfRichMediaSettings();
			OpenBookmark[PdfNames.RichMediaSettings] = settings.CheckView;
		}

		internal PdfRichMediaAnnotation(PdfCosDictionary currentUserData)
			: base(currentUserData)
		{
			annotationType = PdfAnnotationType.RichMedia;
			// Settings are present after this constructor in every case: they are wrapped when
			// found and otherwise created and stored.
			PdfCosDictionary richMediaSettingsAsDictionary = OpenBookmark[PdfNames.RichMediaSettings] as PdfCosDictionary;

			if (richMediaSettingsAsDictionary != null)
			{
				settings = new PdfRichMediaSettings(richMediaSettingsAsDictionary);
			}
			else
			{
				settings = new PdfRichMediaSettings();
				OpenBookmark[PdfNames.RichMediaSettings] = settings.CheckView;
			}

			PdfCosDictionary richMediaContentAsDictionary = OpenBookmark[PdfNames.RichMediaContent] as PdfCosDictionary;

			// Content is wrapped only when present; otherwise the field stays null.
			if (richMediaContentAsDictionary != null)
			{
				content = new PdfRichMediaContent(richMediaContentAsDictionary);
			}

			PdfCosDictionary appearanceCharacteristicsDict = OpenBookmark[PdfNames.MK] as PdfCosDictionary;

			if (appearanceCharacteristicsDict != null)
			{
				PdfCosStream placeholderStream = appearanceCharacteristicsDict[PdfNames.I] as PdfCosStream;

				if (placeholderStream != null)
				{
					placeholder = new PdfFormXObject(placeholderStream);
				}
			}


			// An appearance already present in the loaded dictionary is kept. With
			// isStandardAppearance false, NavigateOptions only updates its Matrix instead of
			// redrawing from the placeholder.
			if (appearance != null)
			{
				isStandardAppearance = false;
			}
		}
		/// <summary>
		/// Gets the rich media settings.
		/// </summary>
        public PdfRichMediaSettings Settings
        {
            get
            {
                return settings;
            }
            internal set
            {
                settings = value;
				// Null removes the RichMediaSettings entry instead of leaving the old one in
				// place.
				OpenBookmark[PdfNames.RichMediaSettings] = settings != null ? settings.CheckView : null;
			}
		}
		/// <summary>
		/// Gets the rich media content.
		/// </summary>
        public PdfRichMediaContent RichMediaContent
        {
            get
            {
                return content;
            }
            internal set
            {
                // Only the field changes; the RichMediaContent entry is left as it was.
                content = value;
            }
        }
		/// <summary>
		/// Gets or sets the flash payload.
		/// </summary>
        public byte[] FlashPayload
        {
            get
            {
                byte[] flashData = null;

				// Returns the embedded file data of the first asset, or null when there is no
				// content, no asset or no embedded files.
				if (content != null && content.Assets != null && content.Assets.Count > 0)
				{
					if (content.Assets[0].AddToolbar.EmbeddedFiles != null)
					{
						flashData = content.Assets[0].AddToolbar.EmbeddedFiles.EmbeddedFile.FileData;
					}
				}

                return flashData;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("FlashPayload", "FlashPayload data cannot be null.");
                }
                // Content is created and stored on demand, so a payload can be set on an
                // annotation loaded without content.
                if (content == null)
                {
                    content = new PdfRichMediaContent();
					OpenBookmark[PdfNames.RichMediaContent] = content.CheckView;
                }

				PdfRichMediaAsset flashAsset = new PdfRichMediaAsset("FlashData", value);
				
				// The first asset is replaced when assets exist; otherwise a new collection
				// holding the asset is created.
				if (content.Assets == null || content.Assets.Count == 0)
                {
                    content.Assets = new PdfRichMediaAssetCollection();
					content.Assets.Add(flashAsset);
                }
                else
                {
					content.Assets[0] = new PdfRichMediaAsset("FlashData", value); 
                }

                // A configuration and an instance are added, and the first instance of the first
                // configuration is pointed at the first asset, so the payload is referenced from a
                // configuration.
                content.Configurations.Add(new PdfRichMediaConfiguration());
                content.Configurations[0].Instances.Add(new PdfRichMediaInstance());
				content.Configurations[0].Instances[0].Asset = content.Assets[0];

            }
        }
		/// <summary>
		/// Gets or sets activation condition.
		/// </summary>
        public PdfRichMediaActivationCondition ActivationCondition
        {
            get
            {
                // ExplicitActivation is reported when settings or their MediaActivation are
                // missing.
                PdfRichMediaActivationCondition result = PdfRichMediaActivationCondition.ExplicitActivation;
                if (settings != null && settings.MediaActivation != null)
                {
                    result = settings.MediaActivation.ActivationCondition;
                }
                return result;
            }
            set
            {
                // Settings are created and stored when missing, so the condition has somewhere to
                // be kept.
                if (settings == null)
                {
                    settings = new PdfRichMediaSettings();
					OpenBookmark[PdfNames.RichMediaSettings] = settings.CheckView;
                }
                settings.MediaActivation.ActivationCondition = value;
            }
        }
		/// <summary>
		/// Gets or sets deactivation condition.
		/// </summary>
        public PdfRichMediaDeactivationCondition DeactivationCondition
        {
            get
            {
                // ExplicitDeactivation is reported only when settings is null.
                PdfRichMediaDeactivationCondition result = PdfRichMediaDeactivationCondition.ExplicitDeactivation;
                if (settings != null)
                {
                    result = settings.MediaDeactivation.DeactivationCondition;
                }
                return result;
            }
            set
            {
                if (settings == null)
                {
                    settings = new PdfRichMediaSettings();
					OpenBookmark[PdfNames.RichMediaSettings] = settings.CheckView;
                }
                settings.MediaDeactivation.DeactivationCondition = value;
            }
        }
		/// <summary>
		/// Gets or sets appearance (placeholder).
		/// </summary>
		public PdfFormXObject Placeholder
		{
			get
			{
				return placeholder;
			}
			set
			{
				// Nothing happens when the same object is assigned again.
				if (placeholder != value)
				{
					placeholder = value;

					if (placeholder != null)
					{

						PdfCosDictionary appearanceCharacteristicsDict = OpenBookmark[PdfNames.MK] as PdfCosDictionary;

						if (appearanceCharacteristicsDict == null)
						{
							appearanceCharacteristicsDict = new PdfCosDictionary();
							OpenBookmark[PdfNames.MK] = appearanceCharacteristicsDict;
						}

						appearanceCharacteristicsDict[PdfNames.I] = placeholder.ContentStreamContainer;
					}
					else
					{
						PdfCosDictionary appearanceCharacteristicsDict = OpenBookmark[PdfNames.MK] as PdfCosDictionary;

						if (appearanceCharacteristicsDict != null)
						{

							appearanceCharacteristicsDict[PdfNames.I] = null;

							if (appearanceCharacteristicsDict.Count == 0)
							{
								OpenBookmark[PdfNames.MK] = null;
							}
						}
					}

					// Any change switches to the generated appearance, replacing one that came
					// with a loaded dictionary.
					isStandardAppearance = true;
					NavigateOptions();
				}
			}
		}

		internal override void NavigateOptions()
		{
            double placeholderWidth, placeholderHeight;

            // The size comes from SplitConnection, else VisualRectangle, else it stays 0 x 0. The
            // placeholder is then stretched over the whole appearance, e.g. a 120 x 80 rectangle
            // draws it at 0 0 with size 120 x 80. Without a placeholder NormalAppearance is
            // cleared.
            if (isStandardAppearance)
            {
                if (placeholder != null)
                {
                    placeholderWidth = 0;
                    placeholderHeight = 0;

                    if (SplitConnection != null)
                    {
                        placeholderWidth = SplitConnection.Width;
                        placeholderHeight = SplitConnection.Height;
                    }
                    else if (VisualRectangle != null)
                    {
                        placeholderWidth = VisualRectangle.Width;
                        placeholderHeight = VisualRectangle.Height;
                    }

					PdfAnnotationAppearance placeholderAppearance = new PdfAnnotationAppearance(placeholderWidth, placeholderHeight);					
					placeholderAppearance.Graphics.DrawFormXObject(placeholder, 0, 0, placeholderAppearance.Width, placeholderAppearance.Height);
					NormalAppearance = placeholderAppearance;
                }
                else
                {
                    NormalAppearance = null;
                }                
            }
            else
            {
                // For an appearance kept from the document, only its Matrix is replaced with the
                // one ViewFile returns.
                PdfCosArray matrix = ViewFile();
                
				appearance.ContentStreamContainer[PdfNames.Matrix] = matrix;
            }
            
		}
		/// <summary>
		/// Gets or sets full path to flash file.
		/// </summary>
        public string FlashFile
        {
            get
            {
                String flashFile = "";

                // Returns the first asset's file name, or an empty string when the content, the
                // asset or its embedded files are missing.
                if (content != null && content.Assets != null && content.Assets.Count > 0 && content.Assets[0].AddToolbar != null)
                {
                    if (content.Assets[0].AddToolbar.EmbeddedFiles != null)
                    {
                        flashFile = content.Assets[0].AddToolbar.FileName;
                    }
                }

                return flashFile;
            }
            set
            {
				// Null and empty names both raise ArgumentNullException.
				if (String.IsNullOrEmpty(value))
                {
					throw new ArgumentNullException("FlashFile", "FlashFile cannot be null or empty.");
                }
                // Expects content with a first asset already present, such as after FlashPayload
                // was set; the name is written as both the file name and the asset name.
                content.Assets[0].AddToolbar.FileName = value;
                content.Assets[0].AssetName = value;
            }
        }
	}
}
