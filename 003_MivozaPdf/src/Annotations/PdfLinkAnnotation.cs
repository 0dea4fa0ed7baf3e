using System;
using Mivoza.Pdf.Actions;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Destinations;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Annotations
{
    /// <summary>
    /// Represents a link annotation: a rectangle that goes to a destination or runs an action when clicked.
    /// </summary>
    public class PdfLinkAnnotation : PdfAnnotation
    {
        private PdfDestination destination;
        private PdfAction action;

        /// <summary>
        /// Initializes a new instance of the PdfLinkAnnotation class.
        /// </summary>
        public PdfLinkAnnotation()
        {
            OpenBookmark[PdfNames.Subtype] = new PdfCosName("/Link");
            annotationType = PdfAnnotationType.Link;
        }

        internal PdfLinkAnnotation(PdfCosDictionary dictionary)
            : base(dictionary)
        {
            annotationType = PdfAnnotationType.Link;

            // /Dest is read like the /D entry of a go-to action: an array whose first element is a
            // number is a page number destination, another array a page destination, a string or
            // name a named destination.
            PdfCosArray destinationArray = dictionary[PdfNames.Dest] as PdfCosArray;
            if (destinationArray != null && destinationArray.Length > 0)
            {
                if (destinationArray[0] is PdfCosNumber)
                {
                    destination = new PdfPageNumberDestination(destinationArray);
                }
                else
                {
                    destination = new PdfPageDirectDestination(destinationArray);
                }
            }
            else if (dictionary[PdfNames.Dest] is PdfCosString || dictionary[PdfNames.Dest] is PdfCosName)
            {
                PdfNamedDestination namedDestination = new PdfNamedDestination();
                namedDestination.CopyMenuItem = dictionary[PdfNames.Dest];
                destination = namedDestination;
            }

            PdfCosDictionary actionDictionary = dictionary[PdfNames.A] as PdfCosDictionary;
            if (actionDictionary != null)
            {
                action = PdfAction.CreateAction(actionDictionary);
            }
        }

        /// <summary>
        /// Gets or sets the destination to go to when the link is clicked.
        /// </summary>
        public PdfDestination Destination
        {
            get
            {
                return destination;
            }
            set
            {
                destination = value;
                if (value == null)
                {
                    OpenBookmark[PdfNames.Dest] = null;
                }
                else if (value is PdfNamedDestination)
                {
                    OpenBookmark[PdfNames.Dest] = (value as PdfNamedDestination).CopyMenuItem;
                }
                else
                {
                    OpenBookmark[PdfNames.Dest] = value.GenerateBitmap;
                }
            }
        }

        /// <summary>
        /// Gets or sets the action run when the link is clicked.
        /// </summary>
        public PdfAction Action
        {
            get
            {
                return action;
            }
            set
            {
                action = value;
                OpenBookmark[PdfNames.A] = value == null ? null : value.CosAction;
            }
        }

        /// <summary>
        /// Gets or sets how the link is highlighted while it is clicked (/H).
        /// </summary>
        public PdfLinkAnnotationHighlightStyle HighlightStyle
        {
            get
            {
                switch (OpenBookmark.EditComponent("/H", "/I"))
                {
                    case "/N": return PdfLinkAnnotationHighlightStyle.None;
                    case "/O": return PdfLinkAnnotationHighlightStyle.Outline;
                    case "/P": return PdfLinkAnnotationHighlightStyle.Push;
                    default: return PdfLinkAnnotationHighlightStyle.Invert;
                }
            }
            set
            {
                string style = value == PdfLinkAnnotationHighlightStyle.None ? "/N" :
                    (value == PdfLinkAnnotationHighlightStyle.Outline ? "/O" : (value == PdfLinkAnnotationHighlightStyle.Push ? "/P" : "/I"));
                OpenBookmark[PdfNames.H] = new PdfCosName(style);
            }
        }

        /// <summary>
        /// Gets or sets the width of the link border; 0 draws no border (/Border [0 0 width]).
        /// </summary>
        public double BorderWidth
        {
            get
            {
                PdfCosArray border = OpenBookmark["/Border"] as PdfCosArray;
                PdfCosNumber width = border != null && border.Length > 2 ? border[2] as PdfCosNumber : null;
                return width != null ? width.Value : 1;
            }
            set
            {
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("BorderWidth");
                }

                OpenBookmark["/Border"] = new PdfCosArray(new double[] { 0, 0, value });
            }
        }

        /// <summary>
        /// Gets or sets the color of the link border (/C); null means no color.
        /// </summary>
        public PdfColor BorderColor
        {
            get
            {
                return AnnotationColor.Read(OpenBookmark[PdfNames.C] as PdfCosArray);
            }
            set
            {
                OpenBookmark[PdfNames.C] = AnnotationColor.Write(value, "BorderColor");
            }
        }
    }

    /// <summary>
    /// Reads and writes the annotation colour arrays (/C, /IC): 1 component gray, 3 RGB, 4 CMYK.
    /// </summary>
    internal static class AnnotationColor
    {
        internal static PdfColor Read(PdfCosArray colorArray)
        {
            if (colorArray == null)
            {
                return null;
            }

            double[] values = colorArray.LoadConfig();
            switch (values.Length)
            {
                case 1:
                    return new PdfGrayColor(values[0]);
                case 3:
                    return new PdfRgbColor((byte)(255 * values[0] + 0.5), (byte)(255 * values[1] + 0.5), (byte)(255 * values[2] + 0.5));
                case 4:
                    return new PdfCmykColor(values[0], values[1], values[2], values[3]);
                default:
                    return null;
            }
        }

        internal static PdfCosArray Write(PdfColor color, string propertyName)
        {
            if (color == null)
            {
                return null;
            }

            if (color.ColorSpace.Type != PdfColorSpaceType.Gray && color.ColorSpace.Type != PdfColorSpaceType.Rgb && color.ColorSpace.Type != PdfColorSpaceType.Cmyk)
            {
                throw new ArgumentOutOfRangeException(propertyName, propertyName + " must be Gray, RGB or CMYK.");
            }

            return new PdfCosArray(color.ResolveReference);
        }
    }
}
