/*
 * Holds the redaction areas that content rewriting tests against, as three parallel lists read
 * together by index: the area, the content kinds it redacts, and whether partial overlap counts as
 * a hit. The lists are handed out directly, so callers fill and copy them in lockstep.
 */
using System.Collections.Generic;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Encodings;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Imaging;
using Mivoza.Pdf.Redaction;

namespace Mivoza.Pdf.Pcl
{
    internal class ProjectHelper : ConnectionTable
    {
        /// <summary>
        /// Entry i of each list describes the same area, so the three lists must stay equal in
        /// length.
        /// </summary>
        private List<PdfStandardRectangle> rectangles;
        private List<PdfContentRedactType> redactTypes;
        private List<bool> partialFlags;

        internal ProjectHelper(PdfCosDictionary dictionary)
            : base(dictionary)
        {
            rectangles = new List<PdfStandardRectangle>();
            SplitMenu = new PdfEncodingCollection();
            redactTypes = new List<PdfContentRedactType>();
            partialFlags = new List<bool>();
        }

        internal List<PdfStandardRectangle> BuildDatabase
        {
            get
            {
                return rectangles;
            }
        }

        internal List<PdfContentRedactType> ResolveReference
        {
            get
            {
                return redactTypes;
            }
        }

        internal List<bool> DeployFile
        {
            get
            {
                return partialFlags;
            }
        }
    }
}
