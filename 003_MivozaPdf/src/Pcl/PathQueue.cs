/*
 * A rendition action that attaches a media rendition under /R, targets a screen annotation through
 * /AN and stores an operation number in /OP. The parameterless constructor builds a fresh
 * dictionary with a new MediaRendition, operation 0 and no /Next chain. The dictionary constructor
 * wraps an existing /R rendition if one is present.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Actions;
using Mivoza.Pdf.Annotations;

namespace Mivoza.Pdf.Pcl
{
    internal class PathQueue : PdfAction
    {
        internal PathQueue()
            : this(new PdfCosDictionaryContainer())
        {
            CosAction[PdfNames.Type] = PdfNames.Action;
            CosAction[PdfNames.S] = PdfNames.Rendition;
            ListAspect = new MediaRendition();

            OpenStream = 0;

            CosAction[PdfNames.Next] = null;
        }

        internal PathQueue(PdfCosDictionary cosAction)
            : base(cosAction)
        {
            // /R is wrapped only when it is a container dictionary; otherwise ListAspect stays
            // null.
            var r = cosAction[PdfNames.R] as PdfCosDictionaryContainer;
            if (r != null)
            {
                this.cancelInstance = new MediaRendition(r);
            }
        }

        protected MediaRendition cancelInstance;

        internal MediaRendition ListAspect
        {
            get
            {
                return this.cancelInstance;
            }
            set
            {
                this.cancelInstance = value;
                if (this.cancelInstance != null)
                {
                    CosAction[PdfNames.R] = this.cancelInstance.CosDictionary;
                }
                else
                {
                    CosAction[PdfNames.R] = null;
                }
            }
        }

        internal PdfScreenAnnotation QuoteIcon
        {
            set
            {
                // There is no getter, and a null value throws because OpenBookmark is read from
                // it.
                CosAction[PdfNames.AN] = value.OpenBookmark;
            }
        }

        internal int OpenStream
        {
            get
            {
                // /OP defaults to 0 when absent, the same value the parameterless constructor
                // writes.
                return CosAction.RegisterMemory(@"/OP", 0);
            }
            set
            {
                CosAction[PdfNames.OP] = new PdfCosNumber(value);
            }
        }
    }

}
