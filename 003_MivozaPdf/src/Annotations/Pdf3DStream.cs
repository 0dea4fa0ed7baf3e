/*
 * Wraps a 3D stream object: a PDF stream whose dictionary holds the content format in Subtype, the
 * views in VA, the animation in AN, the default view in DV and an OnInstantiate script, while the
 * stream data holds the model bytes. The public constructor builds a new U3D stream with an empty
 * VA array, and the internal one adopts a loaded dictionary. Views is bound to the VA array, so
 * adding or removing views edits the dictionary directly. Setting Animation, DefaultView or
 * OnInstantiate stores the other object's dictionary, so this object and that one then share it.
 */
using System;
using System.IO;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// 3D stream.
    /// </summary>
    public class Pdf3DStream
    {
        /// <summary>
        /// Content casts this to PdfCosStream, so it must be a stream for Content to work.
        /// </summary>
        private PdfCosDictionary cosDictionary;
        /// <summary>
        /// Only the setter fills this, so it returns the object last assigned, while the dictionary
        /// keeps just that object's JS entry.
        /// </summary>
        private PdfJavaScriptBlock onInstantiate;
        private Pdf3DViewCollection views;
        private Pdf3DView defaultView;
        private Pdf3DAnimation animation;

        /// <summary>
        /// Creates new instance of 3D stream dictionary.
        /// </summary>
        public Pdf3DStream()
        {
            // A stream rather than a plain dictionary is created, so that Content has somewhere to
            // store the bytes.
            cosDictionary = new PdfCosStream();
            cosDictionary[PdfNames.Type] = PdfNames._3D;
            cosDictionary[PdfNames.Subtype] = PdfNames.U3D;
            // VA is stored in the dictionary before the collection is built on it, so views added
            // through Views end up in the written stream.
            PdfCosArray cosExistingViews = new PdfCosArray();
            cosDictionary[PdfNames.VA] = cosExistingViews;
            views = new Pdf3DViewCollection(cosExistingViews);
        }

        internal Pdf3DStream(PdfCosDictionary cosDictionary)
        {
            this.cosDictionary = cosDictionary;
            PdfCosArray cosExistingViews = cosDictionary[PdfNames.VA] as PdfCosArray;
            // A loaded stream without VA gets an empty array written in, so Views is never null
            // and is always tied to the dictionary.
            if (cosExistingViews == null)
            {
                cosExistingViews = new PdfCosArray();
                cosDictionary[PdfNames.VA] = cosExistingViews;
            }
            views = new Pdf3DViewCollection(cosExistingViews);
            PdfCosDictionary cosDefaultViedAnimtion = cosDictionary[PdfNames.AN] as PdfCosDictionary;
            // AN is wrapped only when it is a dictionary; otherwise Animation stays null.
            if (cosDefaultViedAnimtion != null)
            {
                animation = new Pdf3DAnimation(cosDefaultViedAnimtion);
            }
        }

        /// <summary>
        /// Gives internal code the raw dictionary; setting it swaps the store but leaves the
        /// existing Views collection bound to the old VA array.
        /// </summary>
        internal PdfCosDictionary GenerateBitmap
        {
            get { return cosDictionary; }
            set { cosDictionary = value; }
        }

        /// <summary>
        /// Gets or sets content type.
        /// </summary>
        public Pdf3DStreamFormat Format
        {
            get
            {
                Pdf3DStreamFormat contentFormat = Pdf3DStreamFormat.Unknown;
                // Subtype is read with its leading slash; a missing entry arrives as "" and falls
                // to the default case.
                string subType = cosDictionary.GetKeyValueAsString(PdfNames.Subtype, "");
                switch (subType)
                {
                    case "/U3D":
                        contentFormat = Pdf3DStreamFormat.U3D;
                        break;
                    case "/PRC":
                        contentFormat = Pdf3DStreamFormat.PRC;
                        break;
                    // Any other subtype reads as Unknown.
                    default:
                        break;
                }
                return contentFormat;
            }
            set
            {
                switch (value)
                {
                    case Pdf3DStreamFormat.U3D:
                        cosDictionary[PdfNames.Subtype] = new PdfCosName("/U3D");
                        break;
                    case Pdf3DStreamFormat.PRC:
                        cosDictionary[PdfNames.Subtype] = new PdfCosName("/PRC");
                        break;
                    default:
                        // Unknown, or any other value, throws before Subtype is touched.
                        throw new ArgumentException("Type must be U3D or PRC.");
                }
            }
        }

        /// <summary>
        /// Gets or sets 3D stream content.
        /// </summary>
        public byte[] Content
        {
            get
            {
                // The decoded stream is cast to PdfBlockStream, and BuildDatabase turns it into
                // the returned bytes.
                PdfBlockStream cosContent = (cosDictionary as PdfCosStream).DecodedStream as PdfBlockStream;
                return cosContent.BuildDatabase();
            }
            set
            {
                if (value == null)
                {
                    // The check runs before the stream is replaced, so a rejected value leaves the
                    // old content in place.
                    throw new ArgumentNullException("Content", "Content canot be null.");
                }
                (cosDictionary as PdfCosStream).InternalStream = SymbolInvoker.CopyMenuItem(new MemoryStream(value));
                // Declares FlateDecode as the filter under the PDF stream rules; it is set only
                // after the new internal stream is in place.
                cosDictionary[PdfNames.Filter] = PdfNames.FlateDecode;
            }
        }

        /// <summary>
        /// Gets or sets 3D stream OnInstantiate JavaScript action.
        /// </summary>
        public PdfJavaScriptBlock OnInstantiate
        {
            get { return onInstantiate; }
            set
            {
                onInstantiate = value;
                if (onInstantiate != null)
                {
                    // Only the action's JS entry is stored, and only when it is a dictionary; any
                    // other kind of entry becomes null through the as cast.
                    PdfCosDictionary cosJavaScrptAction = onInstantiate.CosDictionary[PdfNames.JS] as PdfCosDictionary;
                    cosDictionary[PdfNames.OnInstantiate] = cosJavaScrptAction;
                }
                else
                {
                    cosDictionary[PdfNames.OnInstantiate] = null;
                }
            }
        }

        /// <summary>
        /// Gets existing views.
        /// </summary>
        public Pdf3DViewCollection Views
        {
            get { return views; }
        }

        /// <summary>
        /// Gets or sets default view.
        /// </summary>
        public Pdf3DView DefaultView
        {
            get { return defaultView; }
            set
            {
                defaultView = value;
                if (defaultView != null)
                {
                    // DV is shared with DefaultViewIndex and DefaultViewName, so whichever of the
                    // three setters runs last decides DV; this one stores the view's own
                    // dictionary.
                    cosDictionary[PdfNames.DV] = defaultView.CopyMenuItem;
                }
                else
                {
                    cosDictionary[PdfNames.DV] = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the index of the view to use as default. The index is a reference to one of the members of Views. Default value is -1 which defaults to Views[0].
        /// </summary>
        public int DefaultViewIndex
        {
            // Reads DV as an int, passing -1 as the second argument, the value that the summary
            // says stands for Views[0].
            get { return cosDictionary.RegisterMemory("/DV", -1); }
            set
            {
                cosDictionary[PdfNames.DV] = new PdfCosNumber(value);
            }
        }

        /// <summary>
        /// Gets or sets the name of the default view.
        /// </summary>
        public string DefaultViewName
        {
            // Reads DV as a string, passing null as the second argument.
            get { return cosDictionary.EditComponent("/DV", null); }
            set
            {
                if (value != null)
                {
                    cosDictionary[PdfNames.DV] = new PdfCosString(value);
                }
                else
                {
                    cosDictionary[PdfNames.DV] = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the animation dictionary specifying the initial animation settings for this 3D artwork.
        /// </summary>
        public Pdf3DAnimation Animation
        {
            get { return animation; }
            set
            {
                animation = value;
                if (animation != null)
                {
                    // The animation's dictionary is shared, so later changes to the animation show
                    // up in this stream.
                    cosDictionary[PdfNames.AN] = animation.AddToolbar;
                }
                else
                {
                    cosDictionary[PdfNames.AN] = null;
                }
            }
        }
    }
}
