/*
 * Wraps one PDF outline (bookmark) dictionary and exposes its entries as typed properties that
 * read and write that dictionary directly. The internal constructor decodes an existing
 * dictionary's /A and /Dest entries into cached action and destination objects once. After that,
 * the Action and Destination setters keep each cached object and its dictionary entry in step, and
 * a non-null value in either one clears the other. Children live in a PdfOutlineItemCollection
 * built with this item as owner, and that collection sets Parent and the sibling links as items
 * come and go. The sign of /Count decides whether the item reads as expanded.
 */
using System;
using Mivoza.Pdf.Actions;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Destinations;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf
{
   
    public class PdfOutlineItem
    {
       
        /// <summary>
        /// Every property reads or writes this dictionary. GenerateBitmap and CosDictionary both
        /// return it, and the collection uses it to write /Prev, /Next, /First and /Last links.
        /// </summary>
        private PdfCosDictionary  cosDictionary;
        /// <summary>
        /// Changed only through the Parent setter, which the collection calls. It stays null for
        /// top-level items, whose /Parent the collection points at the outlines dictionary instead.
        /// </summary>
        private PdfOutlineItem parentItem;
        private readonly PdfOutlineItemCollection childItems;
        /// <summary>
        /// Cached wrappers for /A and /Dest. After a non-null assignment through either setter, the
        /// other one is null.
        /// </summary>
        private PdfAction outlineAction;
        private PdfDestination outlineDestination;
       
        /// <summary>
        /// The chained constructor runs first, so /Count 0 is written after the child collection
        /// exists. A new item therefore starts with no children and reads as Expanded.
        /// </summary>
        public PdfOutlineItem() : this(new PdfCosDictionaryContainer())
        {
           
            cosDictionary[PdfNames.Count] = new PdfCosNumber(0);
        }
       
        /// <summary>
        /// Builds the wrapper around an existing dictionary. /A is decoded with
        /// PdfAction.CreateAction and /Dest by its object type; a /Dest of any other type leaves
        /// the destination null.
        /// </summary>
        internal PdfOutlineItem(PdfCosDictionary  cosDictionary)
        {
            childItems = new PdfOutlineItemCollection(this);
           
            this.cosDictionary = cosDictionary;
           
            if (cosDictionary[PdfNames.A] != null)
            {
                outlineAction = PdfAction.CreateAction(cosDictionary[PdfNames.A] as PdfCosDictionary);
            }
           
            if (cosDictionary[PdfNames.Dest] != null)
            {
                PdfCosArray destination = cosDictionary[PdfNames.Dest] as PdfCosArray;
               
                if (destination != null)
                {
                   
                    // An array whose first element is a number becomes a page-number destination,
                    // and any other first element gives a PdfPageDirectDestination.
                    if (destination[0] is PdfCosNumber)
                    {
                        outlineDestination = new PdfPageNumberDestination(destination);
                       
                    }
                    else
                    {
                        outlineDestination = new PdfPageDirectDestination(destination);
                    }
                   
                }
                else
                {
                    // A string destination becomes a PdfNamedDestination whose CopyMenuItem holds
                    // that same string object.
                    PdfCosString namedDestination = cosDictionary[PdfNames.Dest] as PdfCosString;
                   
                    if (namedDestination != null)
                    {
                        outlineDestination = new PdfNamedDestination();
                        (outlineDestination as PdfNamedDestination).CopyMenuItem = namedDestination;
                       
                    }
                    else
                    {
                        // A name object is accepted too. It is turned into a string from its
                        // Value, so both forms end up as the same kind of named destination.
                        PdfCosName namedDestinationName = cosDictionary[PdfNames.Dest] as PdfCosName;
                       
                        if (namedDestinationName != null)
                        {
                            outlineDestination = new PdfNamedDestination();
                            (outlineDestination as PdfNamedDestination).CopyMenuItem = new PdfCosString(namedDestinationName.Value);
                        }
                    }
                }
            }
        }
       
        /// <summary>
        /// Internal access to the same dictionary as CosDictionary, but this one can also replace
        /// it.
        /// </summary>
        internal PdfCosDictionary  GenerateBitmap
        {
            get { return cosDictionary; }
            set { cosDictionary = value; }
        }
       
        public PdfCosDictionary  CosDictionary
        {
            get { return cosDictionary; }
        }
       
        public string Title
        {
            get
            {
                return cosDictionary.EditComponent("/Title", (string)null);
            }
           
            set
            {
                // Null removes /Title instead of storing an empty string.
                if (value == null)
                {
                    cosDictionary[PdfNames.Title] = null;
                }
                else
                {
                    cosDictionary[PdfNames.Title] = new PdfCosString(value);
                }
            }
        }
       
        public PdfOutlineItem Parent
        {
            get { return parentItem; }
            internal set
            {
                // The reference check skips rewriting /Parent when the same parent is assigned
                // again.
                if (!ReferenceEquals(value, parentItem))
                {
                    parentItem = value;
                    if (parentItem != null)
                    {
                        // /Parent holds the parent item's own dictionary object, so the child
                        // links straight to it.
                        cosDictionary[PdfNames.Parent] = parentItem.GenerateBitmap;
                    }
                    else
                    {
                        cosDictionary[PdfNames.Parent] = null;
                    }
                }
            }
        }
       
        public PdfOutlineItemCollection Items
        {
            get { return childItems; }
        }
       
        public PdfRgbColor Color
        {
            get
            {
                // /C must hold exactly three components. A missing entry or any other length falls
                // through to black.
                PdfCosArray colorArray = cosDictionary[PdfNames.C] as PdfCosArray;
               
                if (colorArray != null && colorArray.Length == 3)
                {
                    double[] components = colorArray.LoadConfig();
                    // Each component in 0–1 is scaled and rounded to the nearest byte. For
                    // example, 0.5 gives 255*0.5+0.5 = 128.0, so 128, and 1.0 gives 255.5, which
                    // the cast truncates to 255.
                    return new PdfRgbColor((byte)(255 * components[0] + 0.5),
                        (byte)(255 * components[1] + 0.5),
                        (byte)(255 * components[2] + 0.5)
                    );
                }
               
                return new PdfRgbColor(0, 0, 0);
            }
           
            set
            {
                if (value != null)
                {
                    cosDictionary[PdfNames.C] = new PdfCosArray(value.ResolveReference);
                }
                else
                {
                    // Null removes /C, and the getter then reports black.
                    cosDictionary[PdfNames.C] = null;
                }
            }
        }
       
        public PdfOutlineItemVisualStyle VisualStyle
        {
            get
            {
                // Values of /F above 3 are reported as 0, so /F 5 reads as style 0.
                int visualStyle = cosDictionary.RegisterMemory("/F", 0);
               
                if (visualStyle > 3)
                {
                    visualStyle = 0;
                }
               
                return (PdfOutlineItemVisualStyle)visualStyle;
            }
           
            set
            {
                // Writes only when the style differs, so assigning the current style leaves /F as
                // it was, even when it is absent.
                if (value != VisualStyle)
                {
                    int visualStyle = (int) value;
                   
                    // Enum values outside 0–3 are stored as 0.
                    if (visualStyle < 0 || visualStyle > 3)
                    {
                        visualStyle = 0;
                    }
                   
                    cosDictionary[PdfNames.F] = new PdfCosNumber(visualStyle);
                }
            }
        }
       
        public PdfAction Action
        {
            get { return outlineAction; }
           
            set
            {
                if (!ReferenceEquals(outlineAction, value))
                {
                   
                    outlineAction = value;
                   
                    // Null clears only /A. A non-null action also removes /Dest and drops the
                    // cached destination, so the item keeps just one of the two.
                    if (outlineAction == null)
                    {
                        cosDictionary[PdfNames.A] = null;
                    }
                    else
                    {
                        cosDictionary[PdfNames.A] = outlineAction.CosAction;
                        cosDictionary[PdfNames.Dest] = null;
                        outlineDestination = null;
                    }
                }
            }
        }
       
        public PdfDestination Destination
        {
            get { return outlineDestination; }
            set
            {
                if (!ReferenceEquals(outlineDestination, value))
                {
                    outlineDestination = value;
                   
                    if (outlineDestination == null)
                    {
                        cosDictionary[PdfNames.Dest] = null;
                    }
                    else
                    {
                        // A named destination is stored as its CopyMenuItem string. Any other
                        // destination stores the object returned by its GenerateBitmap.
                        PdfNamedDestination namedDestination = value as PdfNamedDestination;
                       
                        if (namedDestination != null)
                        {
                            cosDictionary[PdfNames.Dest] = namedDestination.CopyMenuItem;
                        }
                        else
                        {
                            cosDictionary[PdfNames.Dest] = outlineDestination.GenerateBitmap;
                        }
                       
                        // Mirrors the Action setter: setting a non-null destination removes /A and
                        // the cached action.
                        cosDictionary[PdfNames.A] = null;
                        outlineAction = null;
                    }
                }
            }
        }
       
        public bool Expanded
        {
            get
            {
                // A count of zero or more reads as expanded and a negative count as collapsed, so
                // a fresh item with count 0 is expanded.
                return AllocateDrive >= 0;
            }
           
            set
            {
                if (value != Expanded)
                {
                    // Flips the sign and keeps the size: a count of 3 becomes -3 when collapsing,
                    // and -3 becomes 3 when expanding.
                    AllocateDrive = (-1) * AllocateDrive;
                }
            }
        }
       
        internal int AllocateDrive
        {
            get { return cosDictionary.RegisterMemory("/Count", 0); }
            set
            {
                // /Count is rewritten only when the new value differs from the current one.
                if (value != AllocateDrive)
                {
                    cosDictionary[PdfNames.Count] = new PdfCosNumber(value);
                }
            }
        }
       
        public override string ToString()
        {
            // Returns Title, so list and debugger displays show the bookmark text.
            return Title;
        }
    }
}
