/*
 * Wraps a screen annotation whose media settings live in a rendition action object held in
 * renditionAction. The public constructor builds that object's full nested chain. The dictionary
 * constructor wraps an existing /A dictionary if there is one, and otherwise leaves the field null
 * so the media properties return defaults and ignore writes. The placeholder image is kept both in
 * imageTemplate and under /MK /I. NavigateOptions either redraws a standard appearance that
 * stretches the placeholder over the annotation, or updates only the matrix of an appearance that
 * was loaded with the document.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// Represents screen annotation.
    /// </summary>
    public class PdfScreenAnnotation : PdfAnnotation
    {
        #region *** Fields ***

        /// <summary>
        /// Shared by every media property; when it is null those getters return their defaults and
        /// the setters do nothing.
        /// </summary>
        private PathQueue renditionAction;
        private PdfFormXObject imageTemplate;


        #endregion

        #region *** Constructors ***

        /// <summary>
        /// Initializes new instance of PdfScreenAnnotation class.
        /// </summary>
        public PdfScreenAnnotation()
        {
            cosDictionary[PdfNames.Subtype] = PdfNames.Screen;
            annotationType = PdfAnnotationType.Screen;

            // The action's COS dictionary is stored under /A right away, so later property writes
            // go through the same action object.
            renditionAction = CreateRenditionAction();
            cosDictionary[PdfNames.A] = renditionAction.CosAction;
        }

        internal PdfScreenAnnotation(PdfCosDictionary dictionary) : base(dictionary)
        {
            PdfCosDictionary actionDictionary = dictionary[PdfNames.A] as PdfCosDictionary;

            if (actionDictionary != null)
            {
                renditionAction = new PathQueue(actionDictionary);
                // Links the action back to this annotation, as CreateRenditionAction does for new
                // actions.
                renditionAction.QuoteIcon = this;
            }

            PdfCosDictionary mkDictionary = dictionary[PdfNames.MK] as PdfCosDictionary;

            if (mkDictionary != null)
            {
                PdfCosStream imageStream = mkDictionary[PdfNames.I] as PdfCosStream;

                if (imageStream != null)
                {
                    imageTemplate = new PdfFormXObject(imageStream);
                }
            }

            // A loaded appearance is marked non-standard, so NavigateOptions only updates its
            // matrix and does not redraw it.
            if (appearance != null)
            {
                isStandardAppearance = false;
            }
        }

        /// <summary>
        /// Creates every level of the nested media objects, so the property accessors can reach
        /// EmbeddedFile and MediaClip without intermediate null checks.
        /// </summary>
        PathQueue CreateRenditionAction()
        {
            var mediaRendition = new PathQueue();
            mediaRendition.QuoteIcon = this;
            mediaRendition.ListAspect = new MediaRendition();
            mediaRendition.ListAspect.MediaClip = new MediaClipData();
            mediaRendition.ListAspect.MediaClip.Data = new ConditionSet();
            mediaRendition.ListAspect.MediaClip.Data.EmbeddedFiles = new ResourceAttribute();
            mediaRendition.ListAspect.MediaClip.Data.EmbeddedFiles.EmbeddedFile = new DeploymentQueue();

            return mediaRendition;
        }

        #endregion

        #region *** Methods ***

        internal override void NavigateOptions()
        {
            if (isStandardAppearance)
            {
                // With a placeholder, its size comes from SplitConnection, then from
                // VisualRectangle, and otherwise stays 0 x 0. Without a placeholder, the normal
                // appearance is cleared.
                if (imageTemplate != null)
                {
                    double width = 0;
                    double height = 0;

                    if (SplitConnection != null)
                    {
                        width = SplitConnection.Width;
                        height = SplitConnection.Height;
                    }
                    else if (VisualRectangle != null)
                    {
                        width = VisualRectangle.Width;
                        height = VisualRectangle.Height;
                    }

                    // This local shadows the appearance field, which is why the non-standard
                    // branch writes through this.appearance.
                    var appearance = new PdfAnnotationAppearance(width, height);

                    // The template is stretched to fill the entire appearance, ignoring its own
                    // aspect ratio.
                    appearance.Graphics.DrawFormXObject(imageTemplate, 0, 0, appearance.Width, appearance.Height);
                    NormalAppearance = appearance;
                }
                else
                {
                    NormalAppearance = null;
                }
            }
            else
            {
                // Only the /Matrix of the existing appearance stream is replaced; its content
                // stays as it was.
                var matrix = ViewFile();

                this.appearance.ContentStreamContainer[PdfNames.Matrix] = matrix;
            }
        }

        #endregion

        #region *** Properties ***

        /// <summary>
        /// Gets or sets annotation title. Title exposes the name of the screen annotation so that the annotation can be referred to in generated markup.
        /// </summary>
        public string Title
        {
            get
            {
                // Returns an empty string when /T is missing; setting null assigns null to /T.
                return cosDictionary.EditComponent("/T", "");
            }
            set
            {
                if (value != null)
                {
                    cosDictionary[PdfNames.T] = new PdfCosString(value);
                }
                else
                {
                    cosDictionary[PdfNames.T] = null;
                }
            }
        }


        /// <summary>
        /// Gets or sets movie payload.
        /// </summary>
        public byte[] MoviePayload
        {
            get
            {
                byte[] data = null;
                if (renditionAction != null)
                {
                    data = renditionAction.ListAspect.MediaClip.Data.EmbeddedFiles.EmbeddedFile.FileData;
                }
                return data;
            }
            set
            {
                if (value == null)
                {
                    // Null is rejected even when there is no rendition action and the value would
                    // be ignored anyway.
                    throw new System.ArgumentNullException("MoviePayload", "MoviePayload cannot be null.");
                }
                if (renditionAction != null)
                {
                    renditionAction.ListAspect.MediaClip.Data.EmbeddedFiles.EmbeddedFile.FileData = value;
                }
            }
        }
        
        /// <summary>
        /// Gets or sets movie mime type.
        /// </summary>
        /// <exception cref="System.ArgumentNullException">Thrown when trying to set MimeType to null or empty.</exception>
        public string MimeType
        {
            get
            {
                string mimeType = null;
                if (renditionAction != null)
                {
                    mimeType = renditionAction.ListAspect.MediaClip.Data.EmbeddedFiles.EmbeddedFile.FileType;
                }
                return mimeType;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new System.ArgumentNullException("MimeType", "MimeType cannot be null or empty.");
                }

                if (renditionAction != null)
                {
                    // The same value goes to the media clip's content type and to the embedded
                    // file's type; the getter reads only the latter.
                    renditionAction.ListAspect.MediaClip.ContentType = value;
                    renditionAction.ListAspect.MediaClip.Data.EmbeddedFiles.EmbeddedFile.FileType = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets annotation placeholder image. Placeholder is usually the first video frame or poster image the hard copy output device will use to reference the movie annotation. 
        /// </summary>
        public PdfFormXObject Placeholder
        {
            get
            {
                return imageTemplate;
            }
            set
            {
                // Assigning the current object again does nothing, so the appearance is not
                // rebuilt.
                if (imageTemplate != value)
                {
                    imageTemplate = value;

                    if (imageTemplate != null)
                    {
                        PdfCosDictionary mkDictionary = cosDictionary[PdfNames.MK] as PdfCosDictionary;

                        if (mkDictionary == null)
                        {
                            mkDictionary = new PdfCosDictionary();
                            cosDictionary[PdfNames.MK] = mkDictionary;
                        }

                        mkDictionary[PdfNames.I] = imageTemplate.ContentStreamContainer;
                    }
                    else
                    {
                        PdfCosDictionary mkDictionary = cosDictionary[PdfNames.MK] as PdfCosDictionary;

                        if (mkDictionary != null)
                        {
                            mkDictionary[PdfNames.I] = null;

                            //empty mk dictionary may cause problem
                            if (mkDictionary.Count == 0)//mkDictionary is empty
                            {
                                cosDictionary[PdfNames.MK] = null;
                            }
                        }
                    }

                    // Any placeholder change forces the standard appearance, so a custom
                    // appearance loaded with the document is replaced by this redraw.
                    isStandardAppearance = true;

                    NavigateOptions();
                }
            }
        }

        /// <summary>
        /// Gets or sets value indicationg if movie play visual controls should be shown.
        /// </summary>
        public bool ShowMoviePlayerUserInterface
        {
            get
            {
                bool value = false;

                if (renditionAction != null)
                {
                    // Reads and writes the rendition's Repeat value; returns false when there is
                    // no rendition action.
                    value = renditionAction.ListAspect.Repeat;
                }

                return value;
            }
            set
            {
                if (renditionAction != null)
                {
                    renditionAction.ListAspect.Repeat = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets movie duration, -1 = use video duration.
        /// </summary>
        public double Duration
        {
            get
            {
                // -1 is returned when there is no rendition action.
                double duration = -1;

                if (renditionAction != null)
                {
                    duration = renditionAction.ListAspect.Duration;
                }
                return duration;
            }
            set
            {
                if (renditionAction != null)
                {
                    renditionAction.ListAspect.Duration = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets movie file name.
        /// </summary>
        /// <exception cref="System.ArgumentNullException">Thrown when trying to set MovieFile to null or empty.</exception>
        public string MovieFile
        {
            get
            {
                string control = "";
                if (renditionAction != null)
                {
                    control = renditionAction.ListAspect.MediaClip.Data.FileName;
                }
                return control;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new System.ArgumentNullException("MovieFile", "MovieFile cannot be null or empty.");
                }

                if (renditionAction != null)
                {
                    // The file name goes to the clip data, the rendition name and the media clip
                    // name. The getter reads back only the clip data's FileName, and returns ""
                    // when there is no rendition action.
                    string file = value;
                    renditionAction.ListAspect.MediaClip.Data.FileName = file;
                    renditionAction.ListAspect.Name = file;
                    renditionAction.ListAspect.MediaClip.Name = file;
                }
            }
        }

        #endregion
    }
}
