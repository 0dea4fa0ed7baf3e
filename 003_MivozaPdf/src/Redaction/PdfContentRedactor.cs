/*
 * Removes page content inside given rectangles and can paint filled rectangles over them, one area
 * at a time or as a batch. Four parallel lists hold the pending areas, colors, content types and
 * partial-character flags, with one entry per area at the same index. Without BeginRedaction, each
 * RedactArea call clears the lists and redacts its single area at once; after BeginRedaction,
 * areas pile up until ApplyRedaction processes them in one pass. Every path ends in RedactContent,
 * which rewrites the page's content streams through a parser and then fills the areas that have a
 * color. Redaction annotations build the same lists from their own areas, and each annotation's
 * appearance is then drawn on the page.
 */
using System;
using System.Collections.Generic;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Annotations;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Redaction
{
    public class PdfContentRedactor
    {
        public PdfContentRedactor(PdfPage page)
        {
            redactedPage = page;
            isRedactionStarted = false;
            pendingAreas = new List<PdfStandardRectangle>();
            pendingColors = new List<PdfColor>();
            pendingRedactTypes = new List<PdfContentRedactType>();
            pendingPartialFlags = new List<bool>();
        }

        private PdfPage redactedPage;
        /// <summary>
        /// The four pending lists are parallel: the entry at index i in each of them describes the
        /// same area.
        /// </summary>
        private List<PdfStandardRectangle> pendingAreas;
        private List<PdfColor> pendingColors;
        private List<PdfContentRedactType> pendingRedactTypes;
        private List<bool> pendingPartialFlags;
        /// <summary>
        /// This is true between BeginRedaction and ApplyRedaction, and while it is set RedactArea
        /// only queues areas.
        /// </summary>
        private bool isRedactionStarted;

        public void BeginRedaction()
        {
            isRedactionStarted = true;
        }

        /// <summary>
        /// Throws unless BeginRedaction was called and at least one area was queued. The flag is
        /// cleared afterwards but the lists are kept; the next RedactArea call made outside batch
        /// mode clears them.
        /// </summary>
        public void ApplyRedaction()
        {
            if (!isRedactionStarted || pendingAreas.Count == 0)
            {
                throw new InvalidOperationException("Redaction has not been initialized or no redaction areas have been created.");
            }

            RedactContent(pendingAreas, pendingColors, pendingRedactTypes, pendingPartialFlags);
            isRedactionStarted = false;
        }

        /// <summary>
        /// The color defaults to null, so no fill rectangle is drawn, and the content type defaults
        /// to Text|Image through the next overload.
        /// </summary>
        public void RedactArea(PdfVisualRectangle redactionArea)
        {
            this.RedactArea(redactionArea, (PdfColor)null);
        }

        public void RedactArea(PdfVisualRectangle redactionArea, PdfColor redactionColor)
        {
            this.RedactArea(redactionArea, redactionColor, PdfContentRedactType.Text | PdfContentRedactType.Image);
        }

        public void RedactArea(PdfVisualRectangle redactionArea, PdfColor redactionColor, PdfContentRedactType contentRedactType)
        {   
            PdfContentRedactionOptions redactionOptions = new PdfContentRedactionOptions();
            redactionOptions.RedactionColor = redactionColor;
            redactionOptions.ContentRedactType = contentRedactType;
            this.RedactArea(redactionArea, redactionOptions);
        }

        /// <summary>
        /// Before it is queued, the area is converted with FileCollection.CheckView for this page.
        /// Outside batch mode the lists are cleared first, so the immediate RedactContent call sees
        /// only this one area.
        /// </summary>
        public void RedactArea(PdfVisualRectangle redactionArea, PdfContentRedactionOptions redactionOptions)
        {   
            if (redactionOptions == null)
            {
                throw new ArgumentNullException("redactionOptions cannot be null.");
            }

            if (!isRedactionStarted)
            {
                pendingAreas.Clear();
                pendingColors.Clear();
                pendingRedactTypes.Clear();
                pendingPartialFlags.Clear();
            }
            
            PdfStandardRectangle standardRectangle = FileCollection.CheckView(redactionArea, redactedPage);
            pendingAreas.Add(standardRectangle);
            pendingColors.Add(redactionOptions.RedactionColor);
            pendingRedactTypes.Add(redactionOptions.ContentRedactType);
            pendingPartialFlags.Add(redactionOptions.IncludePartialCharacters);
            if (!isRedactionStarted)
            {
                //Extract and redact content.
                RedactContent(pendingAreas, pendingColors, pendingRedactTypes, pendingPartialFlags);
            }
        }

        /// <summary>
        /// Each redaction annotation on the page adds its SplitConnection area with a null color,
        /// Text|Image and partial characters included. All of them are handled in one content pass,
        /// and no fill is drawn there. After that pass, each annotation's CloneOutline stream is
        /// drawn as a form XObject at its VisualRectangle. With no redaction annotations,
        /// RedactContent still runs with empty lists.
        /// </summary>
        public void RedactAnnotations()
        {
            List<PdfStandardRectangle> redactionAreas = new List<PdfStandardRectangle>();
            List<PdfColor> redactionColors = new List<PdfColor>();
            List<PdfContentRedactType> contentRedactTypes = new List<PdfContentRedactType>();
            List<bool> includePartialCharactersFlags = new List<bool>();
            List<PdfRedactionAnnotation> redactionAnnotations = new List<PdfRedactionAnnotation>();
  
            for (int i = 0; i < redactedPage.Annotations.Count; i++)
            {
                PdfRedactionAnnotation annotation = redactedPage.Annotations[i] as PdfRedactionAnnotation;
                if (annotation != null)
                {
                    redactionAreas.Add(annotation.SplitConnection);
                    redactionColors.Add(null);
                    contentRedactTypes.Add(PdfContentRedactType.Text | PdfContentRedactType.Image);
                    includePartialCharactersFlags.Add(true);
                    redactionAnnotations.Add(annotation);
                }
            }

            RedactContent(redactionAreas, redactionColors, contentRedactTypes, includePartialCharactersFlags);

            for (int i = 0; i < redactionAnnotations.Count; i++)
            {
                PdfCosStream cloneStream = redactionAnnotations[i].CloneOutline();
                PdfFormXObject formXObject = new PdfFormXObject(cloneStream);
                PdfVisualRectangle bbox = redactionAnnotations[i].VisualRectangle;
                redactedPage.Graphics.DrawFormXObject(formXObject, bbox.Left, bbox.Top, bbox.Width, bbox.Height);
            }
        }

        /// <summary>
        /// Does the same as RedactAnnotations for one annotation, after checking that it is
        /// non-null and belongs to this page.
        /// </summary>
        public void RedactAnnotation(PdfRedactionAnnotation redactionAnnotation)
        {
            if (redactionAnnotation == null)
            {
                throw new ArgumentNullException("redactionAnnotation");
            }

            if (redactionAnnotation.Page != redactedPage)
            {
                throw new ArgumentException("The redaction annotation does not belong to current page.");
            }

            List<PdfStandardRectangle> redactionAreas = new List<PdfStandardRectangle>();
            redactionAreas.Add(redactionAnnotation.SplitConnection);
            List<PdfColor> redactionColors = new List<PdfColor>();
            redactionColors.Add(null as PdfColor);
            List<PdfContentRedactType> contentRedactTypes = new List<PdfContentRedactType>();
            contentRedactTypes.Add(PdfContentRedactType.Text | PdfContentRedactType.Image);
            List<bool> includePartialCharactersFlags = new List<bool>();
            includePartialCharactersFlags.Add(true);

            RedactContent(redactionAreas, redactionColors, contentRedactTypes, includePartialCharactersFlags);
            
            PdfCosStream cloneStream = redactionAnnotation.CloneOutline();
            PdfFormXObject formXObject = new PdfFormXObject(cloneStream);
            PdfVisualRectangle bbox = redactionAnnotation.VisualRectangle;
            redactedPage.Graphics.DrawFormXObject(formXObject, bbox.Left, bbox.Top, bbox.Width, bbox.Height);
        }

        /// <summary>
        /// Content is rewritten only when Contents is an array. With a single stream or none, only
        /// the color fills at the end are drawn. Colors are not given to the parser and serve only
        /// for those fills.
        /// </summary>
        private void RedactContent(List<PdfStandardRectangle> areas, List<PdfColor> colors, List<PdfContentRedactType> redactTypes, List<bool> partialFlags)
        {
            PdfCosArray contentArray = this.redactedPage.ContentStreamContainer[PdfNames.Contents] as PdfCosArray;
            if (contentArray != null)
            {
                ServerInvoker parser = new ServerInvoker();
                ProjectHelper collection = new ProjectHelper(this.redactedPage.ContentStreamContainer);
                // The parser context receives areas, types and flags in the same order, so one
                // index refers to one area across all three.
                collection.BuildDatabase.AddRange(areas);
                collection.ResolveReference.AddRange(redactTypes);
                collection.DeployFile.AddRange(partialFlags);
                parser.Context = collection;
                PdfBlockStream dynamicStream = new PdfBlockStream();
                // index walks the array. originalStreamIndex is the first position of the current
                // run of streams whose ShowActivator is false, or -1 when no run is open, and
                // mergedCount is how many streams that run holds.
                int index = 0, originalStreamIndex = -1, mergedCount = 0;
                do
                {
                    PdfCosStream stream = contentArray[index] as PdfCosStream;
                    if (stream != null)
                    {
                        // Streams with ShowActivator false are not parsed on their own. Their
                        // decoded bytes are appended to dynamicStream so the whole run is parsed
                        // as one sequence.
                        if (!stream.ShowActivator)
                        {
                            if (originalStreamIndex == -1)
                            {
                                originalStreamIndex = index;
                            }

                            stream.DecodedStream.WriteTo(dynamicStream);
                            mergedCount++;
                        }
                        else if (dynamicStream.Position > 0)
                        {
                            // A stream whose ShowActivator is true closes an open run. The
                            // buffered bytes are parsed from the start, and the output becomes one
                            // new FlateDecode stream that replaces the whole run.
                            dynamicStream.Position = 0;
                            parser.RegisterFile = new PdfBlockStream();
                            parser.ParseContent(dynamicStream, true, true);
                            parser.RegisterFile.Position = 0;
                            stream = new PdfCosStream();
                            stream[PdfNames.Filter] = PdfNames.FlateDecode;
                            stream.InternalStream = SymbolInvoker.CopyMenuItem(parser.RegisterFile);
                            // Example: if the run starts at index 2 with mergedCount 3,
                            // RemoveAt(2) runs three times and the merged stream is inserted at 2.
                            // The flagged stream is then at index 3; index is set back to 2 so
                            // that index++ moves on to it and it is parsed on the next pass.
                            for (; mergedCount > 0; mergedCount--)
                            {
                                contentArray.RemoveAt(originalStreamIndex);
                            }

                            contentArray.Insert(originalStreamIndex, stream);
                            index = originalStreamIndex;
                            originalStreamIndex = -1;
                            dynamicStream.SetLength(0);
                        }
                        else
                        {
                            // A stream whose ShowActivator is true, with no open run, is parsed by
                            // itself and keeps its object. Its output goes through
                            // SymbolInvoker.CopyMenuItem only when the stream has a Filter entry;
                            // otherwise it is stored as the parser wrote it.
                            parser.RegisterFile = new PdfBlockStream();
                            parser.ParseContent(stream.DecodedStream, true, true);
                            parser.RegisterFile.Position = 0;
                            if (stream[PdfNames.Filter] != null)
                            {
                                stream.InternalStream = SymbolInvoker.CopyMenuItem(parser.RegisterFile);
                            }
                            else
                            {
                                stream.InternalStream = parser.RegisterFile;
                            }
                        }
                    }

                    // Entries that are not PdfCosStream are skipped and stay in place.
                    index++;
                }
                while (index < contentArray.Length);

                // A run still open when the array ends is merged in the same way, and index is not
                // reset because the loop is over.
                if (dynamicStream.Position > 0)
                {
                    dynamicStream.Position = 0;
                    parser.RegisterFile = new PdfBlockStream();
                    parser.ParseContent(dynamicStream, true, true);
                    parser.RegisterFile.Position = 0;
                    PdfCosStream mergedStream = new PdfCosStream();
                    mergedStream[PdfNames.Filter] = PdfNames.FlateDecode;
                    mergedStream.InternalStream = SymbolInvoker.CopyMenuItem(parser.RegisterFile);
                    for (; mergedCount > 0; mergedCount--)
                    {
                        contentArray.RemoveAt(originalStreamIndex);
                    }

                    contentArray.Insert(originalStreamIndex, mergedStream);
                    dynamicStream.SetLength(0);
                }
            }

            // One brush is reused with its color set per area. Each area with a non-null color is
            // converted back with FileCollection.DisconnectServer and filled on the page graphics,
            // in list order.
            PdfBrush redactionBrush = new PdfBrush();
            for (int i = 0; i < areas.Count; i++)
            {
                if (colors[i] != null)
                {
                    PdfVisualRectangle redactArea = FileCollection.DisconnectServer(areas[i], this.redactedPage);
                    redactionBrush.Color = colors[i];
                    this.redactedPage.Graphics.DrawRectangle(redactionBrush, redactArea.Left, redactArea.Top, redactArea.Width, redactArea.Height);
                }
            }
        }
    }
}
