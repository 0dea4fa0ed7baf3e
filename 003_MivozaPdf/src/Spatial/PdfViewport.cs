/*
 * Wraps a viewport dictionary and caches typed wrappers for its bounding box, measure and point
 * data in fields. The public constructor builds a new dictionary, while the internal one reads an
 * existing dictionary. Every setter updates both the field and the matching dictionary entry, so
 * the wrapper and the COS object stay in step. PdfViewportCollection uses DetachAspect to place
 * this same dictionary in its COS array.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using System;

namespace Mivoza.Pdf.Spatial
{
    /// <summary>
    /// Represents viewport dictionary.
    /// </summary>
    public class PdfViewport
    {
      /// <summary>
      /// Backing dictionary, held by reference and shared with any collection array it is inserted
      /// into.
      /// </summary>
      private PdfCosDictionary viewportDictionary;

        /// <summary>
        /// Each cached wrapper is null when a read dictionary lacks the entry or holds a value of
        /// the wrong type.
        /// </summary>
        private PdfStandardRectangle bounds;
        private PdfMeasure measure;
        private PdfPointData pointData;

        /// <summary>
        /// Initializes a new instance of the PdfViewport class.
        /// </summary>
        public PdfViewport()
        {
            // Marks the new dictionary with /Type /Viewport before the zero bounding box is
            // written through the Bounds setter.
            viewportDictionary = new PdfCosDictionaryContainer();
            viewportDictionary[PdfNames.Type] = PdfNames.Viewport;

            // set bounding box with 0 values on all 4 sides
            Bounds = new PdfStandardRectangle(0, 0, 0, 0);
        }

        internal PdfViewport(PdfCosDictionary viewportDictionary)
        {
          this.viewportDictionary = viewportDictionary;

          // A missing or non-array BBox leaves bounds null, so Bounds can return null for a read
          // dictionary even though its setter rejects null.
          PdfCosArray boundingBox = viewportDictionary[PdfNames.BBox] as PdfCosArray;
          if (boundingBox != null)
          {
            bounds = new PdfStandardRectangle();
            bounds.COSObject = boundingBox;
          }

          // /Measure and /PtData follow the same pattern: a wrapper is built only when the entry
          // is a dictionary.
          PdfCosDictionary measureDictionary = viewportDictionary[PdfNames.Measure] as PdfCosDictionary;
          if (measureDictionary != null)
          {
            measure = PdfMeasure.CreateMeasureObject(measureDictionary);
          }

          PdfCosDictionary pointDataDictionary = viewportDictionary[PdfNames.PtData] as PdfCosDictionary;
          if (pointDataDictionary != null)
          {
            pointData = new PdfPointData(pointDataDictionary);
          }
        }

        /// <summary>
        /// Returns the backing dictionary itself; PdfViewportCollection finds it with IndexOf and
        /// inserts or removes it in its array.
        /// </summary>
        internal PdfCosDictionary DetachAspect
        {
          get { return viewportDictionary; }
        }

        /// <summary>
        /// Gets or sets the bounding box.
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="value" /> is null.</exception>
        public PdfStandardRectangle Bounds
        {
            get { return bounds; }
            set
            {
                // Rejecting null means every viewport made by the public constructor always keeps
                // a BBox entry.
                if (value == null)
                {
                    throw new ArgumentNullException("Bounds");
                }

                bounds = value;

                // Writes the rectangle's COS object under /BBox so the dictionary reflects the new
                // bounds.
                viewportDictionary[PdfNames.BBox] = bounds.COSObject;
            }
        }

        /// <summary>
        /// Gets or sets optional viewport name.
        /// </summary>
        public String Name
        {
            get
            {
                // Returns null when /Name is absent.
                return viewportDictionary.GetKeyValueAsString(PdfNames.Name, null);
            }
            set
            {
                // A null name stores null under /Name instead of a string.
                if (value != null)
                {
                    viewportDictionary[PdfNames.Name] = new PdfCosString(value);
                }
                else
                {
                    viewportDictionary[PdfNames.Name] = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets measure dictionary.
        /// </summary>
        public PdfMeasure Measure
        {
            get { return measure; }
            set
            {
                measure = value;

                // A null measure stores null under /Measure, keeping the entry consistent with the
                // field.
                if (measure != null)
                {
                    viewportDictionary[PdfNames.Measure] = measure.CosDictionary;
                }
                else
                {
                    viewportDictionary[PdfNames.Measure] = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets point data dictionary.
        /// </summary>
        public PdfPointData PointData
        {
            get { return pointData; }
            set
            {
                pointData = value;

                // A null value stores null under /PtData, mirroring the Measure setter.
                if (pointData != null)
                {
                    viewportDictionary[PdfNames.PtData] = pointData.CosDictionary;
                }
                else
                {
                    viewportDictionary[PdfNames.PtData] = null;
                }
            }
        }
    }
}
