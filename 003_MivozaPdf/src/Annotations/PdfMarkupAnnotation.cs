/*
 * A base for markup annotations that stores opacity (/CA), author (/T), subject (/Subj), creation
 * date and reply linkage (/IRT, /RT) in the annotation dictionary. Changing opacity calls
 * NavigateOptions so subclasses can redraw their appearance.
 */
using System;

namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// Represents a base class for markup annotations.
    /// </summary>
    public class PdfMarkupAnnotation : PdfAnnotation
    {
        private PdfAnnotation inReplyTo = null;

        /// <summary>
        /// Initialize a new instance of the PdfMarkupAnnotation class.
        /// </summary>
        protected PdfMarkupAnnotation()
        {
            // New annotations get a creation date taken from the current local time.
            OpenBookmark[Core.PdfNames.CreationDate] = new Core.Cos.PdfCosString(Pcl.Component.GenerateBitmap(DateTime.Now));
            // The subject defaults to the runtime type name, such as "PdfCircleAnnotation" for a
            // circle.
            Subject = base.GetType().Name;
        }

        internal PdfMarkupAnnotation(Core.Cos.PdfCosDictionary dictionary)
            :
            base(dictionary)
        { }

        /// <summary>
        /// Gets or sets annotation constant alpha which controls the opacity of the markup annotation.
        /// </summary>
        public virtual double Opacity
        {
            get
            {
                // /CA defaults to 1 and is clamped to 0..1 on read, so a stored 1.5 reads as 1.
                double value = OpenBookmark.GenerateMemory("/CA", 1);
                if (value > 1) value = 1;
                if (value < 0) value = 0;
                return value;
            }
            set
            {
                // The raw value is compared before clamping. Setting 2 when the current value is 1
                // still passes, writes 1 and redraws.
                if (Opacity != value)
                {
                    if (value > 1) value = 1;
                    if (value < 0) value = 0;
                    OpenBookmark[Core.PdfNames.CA] = new Core.Cos.PdfCosNumber(value);
                    NavigateOptions();
                }
            }
        }

        /// <summary>
        /// Gets or sets annotation author name.
        /// </summary>
        public string Author
        {
            get
            {
                // Returns an empty string when /T is missing.
                return OpenBookmark.EditComponent("/T", "");
            }
            set
            {
                if (value != Author)
                {
                    OpenBookmark[Core.PdfNames.T] = new Core.Cos.PdfCosString(value);
                }
            }
        }

        /// <summary>
        /// Gets or sets markup annotation subject.
        /// </summary>
        public string Subject
        {
            get
            {
                return OpenBookmark.EditComponent("/Subj", "");
            }
            set
            {
                if (value != Subject)
                {
                    OpenBookmark[Core.PdfNames.Subj] = new Core.Cos.PdfCosString(value);
                }
            }
        }

        /// <summary>
        /// Gets or sets PdfAnnotation that is the target of reply.
        /// </summary>
        public PdfAnnotation InReplyTo
        {
            // This field is set only through the setter; the dictionary constructor leaves it
            // null.
            get { return inReplyTo; }
            set
            {
                if (value != InReplyTo)
                {
                    inReplyTo = value;

                    // Clearing the target removes both the reply link and the relation type.
                    if (inReplyTo == null)
                    {
                        OpenBookmark[Core.PdfNames.IRT] = null;
                        OpenBookmark[Core.PdfNames.RT] = null;
                        return;
                    }

                    OpenBookmark[Core.PdfNames.IRT] = value.OpenBookmark;
                    // A reply is marked hidden.
                    Hidden = true;

                    // /RT defaults to /R (reply) only when no relation type is already set.
                    if (OpenBookmark[Core.PdfNames.RT] == null)
                    {
                        OpenBookmark[Core.PdfNames.RT] = Core.PdfNames.R;
                    }

                    if (OpenBookmark[Core.PdfNames.Rect] == null)
                    {
                        // A reply without its own rectangle takes the target's /Rect entry.
                        OpenBookmark[Core.PdfNames.Rect] = inReplyTo.OpenBookmark[Core.PdfNames.Rect];
                    }
                }
            }
        }
    }
}
