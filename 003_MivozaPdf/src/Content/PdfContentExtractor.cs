using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Mivoza.Pdf;
using Mivoza.Pdf.Transforms;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Operators;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Encodings;
using Mivoza.Pdf.Content;

namespace Mivoza.Pdf.Content
{
    /// <summary>
    /// Provides methods and properties to extract content from a page.
    /// </summary>
    public class PdfContentExtractor
    {
        ///<summary>
        ///Page from which the content is extracted.
        ///</summary>
        private PdfPage currentPage;

        /// <summary>
        /// Character encodings used during the extraction of text.
        /// </summary>
        private Mivoza.Pdf.Core.Encodings.PdfEncodingCollection encodings;
        /// <summary>
        /// Line spacing factor used when detecting line breaks in text.
        /// </summary>
        private double lineSpacingFactor = 0.3;
        /// <summary>
        /// Word spacing factor used during text extraction.
        /// </summary>
        private double wordSpacingFactor = 0.128;
        /// <summary>
        /// Initializes a new instance of the <see cref="PdfContentExtractor"/> class.
        /// </summary>
        /// <param name="page">PDF page encapsulated by the content extractor object.</param>
        public PdfContentExtractor(PdfPage page)
        {
            currentPage = page;
            // Each extractor starts with its own empty encoding collection, which callers can fill
            // through Encodings before extracting.
            encodings = new PdfEncodingCollection();
        }
        /// <summary>
        /// Gets the character encodings used by the content extractor during the extraction of text from a page.
        /// </summary>
        public PdfEncodingCollection Encodings
        {
            get { return encodings; }
        }

        /// <summary>
        /// Parses the content streams of the page.
        /// </summary>
        internal void DetachAspect()
        {
            // Only a Contents array is handled; when Contents is not an array nothing is parsed.
            PdfCosArray array = currentPage.ContentStreamContainer[PdfNames.Contents] as PdfCosArray;

            if (array != null)
            {
                PdfContentParser processor = new PdfContentParser();

                for (int i = 0; i < array.Length; i++)
                {
                    PdfCosStream stream = array[i] as PdfCosStream;

                    if (stream != null)
                    {
                        processor.ParseContent(stream.DecodedStream, false, false);
                    }
                }

                // HandleEndParsing runs once after all streams, so state carried across streams is
                // finished only at the end.
                processor.HandleEndParsing();

            }
        }

        /// <summary>
        /// Extracts PDF visual objects (text blocks, images, graphic paths, etc.) from the page.
        /// </summary>
        /// <param name="includeImageData"><b>true</b> include extracted images in the output. If you set the parameter to <b>false</b> visual images will not include original image data in PdfImage type objects.</param>
        /// <returns>Collection of <see cref="PdfVisualObject"/> objects that represent main page visual objects.</returns>
        public PdfVisualObjectCollection ExtractVisualObjects(bool includeImageData)
        {
            return ExtractVisualObjects(includeImageData, false);
        }

        /// <summary>
        /// Extracts PDF visual objects (text blocks, images, graphic paths, etc.) from the page.
        /// </summary>
        /// <param name="includeImageData"><b>true</b> include extracted images in the output. If you set the parameter to <b>false</b> visual images will not include original image data in PdfImage type objects.</param>
        /// <param name="keepGraphicContainers">You should set the parameter to <b>true</b> if you want to keep the graphics container classes (PdfGroupVisualObject, PdfBatchVisualObject).</param>
        /// <returns>Collection of <see cref="PdfVisualObject"/> objects that represent main page visual objects.</returns>
        public PdfVisualObjectCollection ExtractVisualObjects(bool includeImageData, bool keepGraphicContainers)
        {
            return ExtractVisualObjects(includeImageData, keepGraphicContainers, new PdfContentExtractionContext());
        }

        /// <summary>
        /// Extracts PDF visual objects (text blocks, images, graphic paths, etc.) from the page.
        /// </summary>
        /// <param name="includeImageData"><b>true</b> include extracted images in the output. If you set the parameter to <b>false</b> visual images will not include original image data in PdfImage type objects.</param>
        /// <param name="keepGraphicContainers">You should set the parameter to <b>true</b> if you want to keep the graphics container classes (PdfGroupVisualObject, PdfBatchVisualObject).</param>
        /// <param name="context">Context that encapsulates the optional extraction parameters and objects to control the progress of the content extraction.</param>
        /// <returns>Collection of <see cref="PdfVisualObject"/> objects that represent main page visual objects.</returns>
        public PdfVisualObjectCollection ExtractVisualObjects(bool includeImageData, bool keepGraphicContainers, PdfContentExtractionContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            PdfVisualObjectCollection result = new PdfVisualObjectCollection(new List<PdfVisualObject>());

            // When Contents is not an array the result is an empty collection, not null.
            PdfCosArray array = currentPage.ContentStreamContainer[PdfNames.Contents] as PdfCosArray;

            if (array != null)
            {
                Mivoza.Pdf.Pcl.ActionEditor processor = new Mivoza.Pdf.Pcl.ActionEditor(currentPage, -1);

                // The caller's context is filled with the page, encodings and flags, so these
                // values overwrite any set on it before.
                context.CheckView.OpenStream = currentPage.ContentStreamContainer;
                context.CheckView.SplitMenu = encodings;
                context.CheckView.ToggleSelection = includeImageData;
                context.CheckView.BatchBuildView = keepGraphicContainers;

                processor.Context = context.CheckView;

                PdfBlockStream tempStream = new PdfBlockStream();

                for (int i = 0; i < array.Length; i++)
                {
                    PdfCosStream stream = array[i] as PdfCosStream;

                    if (stream != null)
                    {
                        // The decoded stream is read without disturbing the raw stream, so the
                        // position of the underlying stream is saved and put back after copying.
                        long pos = stream.InternalStream.Position;
                        // Each stream is copied in page order; order matters because later
                        // operators depend on the state set by earlier ones.
                        stream.DecodedStream.WriteTo(tempStream);
                        stream.InternalStream.Position = pos;

                        // A newline separates the joined streams so that an operator at the end of
                        // one stream does not fuse with the first token of the next.
                        tempStream.WriteByte((byte)'\n');
                    }
                }

                // All content streams are parsed as one block, so graphics state and text objects
                // that span stream boundaries stay intact.
                tempStream.Position = 0;
                processor.ParseContent(tempStream, true, true);


                // Coordinates produced by the parser are mapped to page space in place before the
                // list is wrapped in the result collection.
                MapVisualObjectsToPage(processor.ReplaceIcon);

                result = new PdfVisualObjectCollection(processor.ReplaceIcon);

            }

            return result;
        }

        private void MapVisualObjectsToPage(IList<PdfVisualObject> bounds)
        {
            for (int i = 0; i < bounds.Count; i++)
            {
                if (bounds[i].Type == PdfVisualObjectType.Image)
                {
                    PdfImageVisualObject imageVO = bounds[i] as PdfImageVisualObject;

                    for (int j = 0; j < imageVO.Image.ImageCorners.Length; j++)
                    {
                        imageVO.Image.ImageCorners[j] = Mivoza.Pdf.Pcl.FileCollection.DeleteDrive(imageVO.Image.ImageCorners[j], this.currentPage);
                    }
                }
                else if (bounds[i].Type == PdfVisualObjectType.FormXObject)
                {
                    PdfFormXObjectVisualObject frm = bounds[i] as PdfFormXObjectVisualObject;

                    for (int j = 0; j < frm.FormXObjectCorners.Length; j++)
                    {
                        frm.FormXObjectCorners[j] = Mivoza.Pdf.Pcl.FileCollection.DeleteDrive(frm.FormXObjectCorners[j], this.currentPage);
                    }

                    // Form XObjects hold their own nested visual objects, which are mapped by
                    // recursion.
                    MapVisualObjectsToPage(frm.VisualObjects);
                }
                else if (bounds[i].Type == PdfVisualObjectType.Text)
                {
                    PdfTextVisualObject textvo = bounds[i] as PdfTextVisualObject;
                    PdfTextFragment frag = textvo.TextFragment;
                    for (int j = 0; j < frag.Glyphs.Count; j++)
                    {
                        PdfTextGlyph glyph = frag.Glyphs[j];
                        for (int k = 0; k < glyph.GlyphCorners.Length; k++)
                        {
                            glyph.GlyphCorners[k] = Mivoza.Pdf.Pcl.FileCollection.DeleteDrive(glyph.GlyphCorners[k], this.currentPage);
                        }
                    }

                    // Fragment corners are rebuilt from the mapped glyphs: the first glyph gives
                    // corners 0 and 3, and the last glyph gives corners 1 and 2. An empty fragment
                    // keeps its old corners.
                    if (frag.Glyphs.Count > 0)
                    {
                        frag.FragmentCorners[0] = frag.Glyphs[0].GlyphCorners[0];
                        frag.FragmentCorners[1] = frag.Glyphs[frag.Glyphs.Count - 1].GlyphCorners[1];
                        frag.FragmentCorners[2] = frag.Glyphs[frag.Glyphs.Count - 1].GlyphCorners[2];
                        frag.FragmentCorners[3] = frag.Glyphs[0].GlyphCorners[3];
                    }
                }
                else if (bounds[i].Type == PdfVisualObjectType.Path)
                {
                    PdfPathVisualObject pathvo = bounds[i] as PdfPathVisualObject;

                    for (int j = 0; j < pathvo.PathItems.Count; j++)
                    {
                        // Path items without points are skipped for mapping, but a rectangle item
                        // is still expected to have two points below.
                        if (pathvo.PathItems[j].Points != null)
                        {
                            for (int k = 0; k < pathvo.PathItems[j].Points.Length; k++)
                            {
                                pathvo.PathItems[j].Points[k] = Mivoza.Pdf.Pcl.FileCollection.DeleteDrive(pathvo.PathItems[j].Points[k], this.currentPage);
                            }
                        }

                        // After mapping (which may include rotation) the two rectangle points can
                        // be in any order, so they are normalized to lower left and upper right.
                        // Example: (10,50) and (40,20) become (10,20) and (40,50).
                        if (pathvo.PathItems[j].Type == PdfPathItemType.Rectangle)
                        {
                            double llx = Math.Min(pathvo.PathItems[j].Points[0].X, pathvo.PathItems[j].Points[1].X);
                            double lly = Math.Min(pathvo.PathItems[j].Points[0].Y, pathvo.PathItems[j].Points[1].Y);
                            double urx = Math.Max(pathvo.PathItems[j].Points[0].X, pathvo.PathItems[j].Points[1].X);
                            double ury = Math.Max(pathvo.PathItems[j].Points[0].Y, pathvo.PathItems[j].Points[1].Y);

                            PdfPoint p1 = new PdfPoint(llx, lly);
                            PdfPoint p3 = new PdfPoint(urx, ury);

                            pathvo.PathItems[j].Points[0] = p1;
                            pathvo.PathItems[j].Points[1] = p3;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Extracts images from the page and returns collection of the visual images.
        /// </summary>
        /// <param name="includeImageData">True if you want to include the extracted image data in the <see cref="PdfVisualImage"/> object; otherwise, false. If you set the parameter to false visual images will not include original image data in <see cref="PdfVisualImage"/> type objects.</param>
        /// <returns>Collection of <see cref="PdfVisualImage"/> objects.</returns>
        public PdfVisualImageCollection ExtractImages(bool includeImageData)
        {
            PdfVisualImageCollection result = new PdfVisualImageCollection(new List<PdfVisualImage>());

            PdfCosArray array = currentPage.ContentStreamContainer[PdfNames.Contents] as PdfCosArray;

            if (array != null)
            {
                Mivoza.Pdf.Pcl.ReferenceTree processor = new Mivoza.Pdf.Pcl.ReferenceTree();
                processor.RegisterConnection = includeImageData;
                processor.Context = currentPage.ContentStreamContainer;

                for (int i = 0; i < array.Length; i++)
                {
                    PdfCosStream stream = array[i] as PdfCosStream;

                    if (stream != null)
                    {
                        // The stream position is saved and restored around the parse because
                        // reading the decoded stream can move it.
                        long pos = stream.InternalStream.Position;
                        processor.ParseContent(stream.DecodedStream, false, false);
                        stream.InternalStream.Position = pos;
                    }
                }

                processor.HandleEndParsing();

                // Image corners are mapped to page space after all streams are parsed.
                for (int i = 0; i < processor.ViewFile.Count; i++)
                {
                    for (int j = 0; j < processor.ViewFile[i].ImageCorners.Length; j++)
                    {
                        processor.ViewFile[i].ImageCorners[j] = Mivoza.Pdf.Pcl.FileCollection.DeleteDrive(processor.ViewFile[i].ImageCorners[j], currentPage);
                    }
                }

                result = new PdfVisualImageCollection(processor.ViewFile);
            }

            return result;
        }

        /// <summary>
        /// Extracts optional content groups from the page by the name.
        /// </summary>
        /// <param name="ocgName">Name of the optional content group.</param>
        /// <returns><see cref="PdfPageOptionalContent"/> object.</returns>
        public PdfPageOptionalContent ExtractOptionalContentGroup(string ocgName)
        {
            PdfPageOptionalContent result = null;

            PdfCosArray array = currentPage.ContentStreamContainer[PdfNames.Contents] as PdfCosArray;

            if (array != null)
            {
                Mivoza.Pdf.Pcl.ActionCollection processor = new Mivoza.Pdf.Pcl.ActionCollection();
                processor.DeployGroup = ocgName;
                processor.Context = currentPage.ContentStreamContainer;

                for (int i = 0; i < array.Length; i++)
                {
                    PdfCosStream stream = array[i] as PdfCosStream;

                    if (stream != null)
                    {
                        long pos = stream.InternalStream.Position;
                        processor.ParseContent(stream.DecodedStream, false, false);
                        stream.InternalStream.Position = pos;
                    }
                }

                processor.HandleEndParsing();

                // Null is returned when the group produced no content, or when Contents is not an
                // array.
                if (processor.ExitLine.Length > 0)
                {
                    // The buffer is rewound before copying so that the whole captured content ends
                    // up in the new stream.
                    processor.ExitLine.Position = 0;

                    PdfCosStream stream = new PdfCosStream();
                    stream.InternalStream = Mivoza.Pdf.Pcl.SymbolInvoker.CopyMenuItem(processor.ExitLine);
                    // The Filter entry declares FlateDecode for the copied content.
                    stream[PdfNames.Filter] = PdfNames.FlateDecode;

                    // A standalone page dictionary is built with the page geometry and rotation
                    // copied, so the extracted content keeps the page's layout.
                    PdfCosDictionary page = new PdfCosDictionary();
                    page[PdfNames.Contents] = stream;
                    page[PdfNames.Resources] = processor.ResolveDevice;
                    page[PdfNames.MediaBox] = currentPage.ContentStreamContainer[PdfNames.MediaBox];
                    page[PdfNames.CropBox] = currentPage.ContentStreamContainer[PdfNames.CropBox];
                    page[PdfNames.Rotate] = currentPage.ContentStreamContainer[PdfNames.Rotate];

                    result = new PdfPageOptionalContent(page);
                }
            }

            return result;
        }

        /// <summary>
        /// Extracts all <see cref="PdfTextFragment"/> objects from the page.
        /// </summary>
        /// <returns>Text fragments collection.</returns>
        public PdfTextFragmentCollection ExtractTextFragments()
        {
            return ExtractTextFragments(new PdfContentExtractionContext());
        }

        /// <summary>
        /// Extracts all <see cref="PdfTextFragment"/> objects from the page.
        /// </summary>
        /// <param name="context">Context that encapsulates the optional extraction parameters and objects to control the progress of the content extraction.</param>
        /// <returns>Text fragments collection.</returns>
        public PdfTextFragmentCollection ExtractTextFragments(PdfContentExtractionContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            return ExtractFragments<Mivoza.Pdf.Pcl.DialogEditor>(context);
        }

        private PdfTextFragmentCollection ExtractFragments<T>(PdfContentExtractionContext context) where T : Mivoza.Pdf.Pcl.MethodSerializer, new()
        {
            PdfTextFragmentCollection result = new PdfTextFragmentCollection(new List<PdfTextFragment>());

            PdfCosArray array = currentPage.ContentStreamContainer[PdfNames.Contents] as PdfCosArray;

            if (array != null)
            {
                // Visual extraction bounds are converted to the page's internal coordinates before
                // parsing, so the filter compares like with like.
                if (context.DisconnectServer.IncreaseDeployment != null && context.DisconnectServer.IncreaseDeployment.VisualExtractionBounds != null)
                {
                    context.DisconnectServer.IncreaseDeployment.CheckView = Mivoza.Pdf.Pcl.FileCollection.CheckView(context.DisconnectServer.IncreaseDeployment.VisualExtractionBounds,
                        this.currentPage);
                }

                T processor = new T();
                context.DisconnectServer.OpenStream = this.currentPage.ContentStreamContainer;
                context.DisconnectServer.SplitMenu = encodings;
                processor.Context = context.DisconnectServer;

                PdfBlockStream tempStream = new PdfBlockStream();

                for (int i = 0; i < array.Length; i++)
                {
                    PdfCosStream stream = array[i] as PdfCosStream;

                    if (stream != null)
                    {
                        long pos = stream.InternalStream.Position;
                        stream.DecodedStream.WriteTo(tempStream);
                        stream.InternalStream.Position = pos;

                        tempStream.WriteByte((byte)'\n');
                    }
                }

                tempStream.Position = 0;
                processor.ParseContent(tempStream, true, true);

                // Clipping to the bounds can empty fragments; they are removed from the end
                // backwards so that indexes stay valid during RemoveAt.
                if (context.DisconnectServer.IncreaseDeployment != null && context.DisconnectServer.IncreaseDeployment.VisualExtractionBounds != null)
                {
                    for (int i = processor.DetachPane.Count - 1; i >= 0; i--)
                    {
                        if (processor.DetachPane[i].Glyphs.Count == 0)
                        {
                            processor.DetachPane.RemoveAt(i);
                        }
                    }
                }

                result = new PdfTextFragmentCollection(processor.DetachPane);

                #region evaluation version stuff
                DateTime d = DateTime.Now;
                if (d.Ticks % 2 == 1)
                {
                    string evalText = "MIVOZAPDFEVALUATIONVERSION";
                    int right = 0;
                    int n = 0;
                    Random rand = new Random();
                    int repl = rand.Next(10) + 10;
                    while (n < result.Count)
                    {
                        while (n < result.Count && repl >= result[n].Glyphs.Count)
                        {
                            result[n].Glyphs = result[n].Glyphs;
                            repl -= result[n].Glyphs.Count;
                            n++;
                        }

                        if (n == result.Count)
                            break;

                        result[n].Glyphs[repl].Text = evalText.Substring(right % evalText.Length, 1);
                        right++;
                        repl += rand.Next(10) + 10;

                    }
                }
                #endregion

                PdfStandardRectangle cropBox = currentPage.CropBox;

                // Pages without a crop box fall back to the media box for the coordinate mapping.
                if (cropBox == null)
                {
                    cropBox = currentPage.MediaBox;
                }

                int rotate = currentPage.Rotation;

                double llx = cropBox.LLX;
                double lly = cropBox.LLY;
                double urx = cropBox.URX;
                double ury = cropBox.URY;

                for (int i = 0; i < result.Count; i++)
                {
                    PdfTextFragment textFragment = result[i];

                    for (int j = 0; j < textFragment.Glyphs.Count; j++)
                    {
                        PdfTextGlyph glyph = textFragment.Glyphs[j];

                        for (int k = 0; k < glyph.GlyphCorners.Length; k++)
                        {
                            // Glyph corners are mapped against the crop box and page rotation;
                            // FormatClient then runs on each fragment after its glyphs are mapped.
                            Mivoza.Pdf.Pcl.FileCollection.DeleteDrive(glyph.GlyphCorners[k], llx, lly, urx, ury, rotate);
                        }
                    }

                    textFragment.FormatClient();
                }

            }

            return result;
        }


        /// <summary>
        /// Extracts text from the page.
        /// </summary>
        /// <returns>String that contains the page text.</returns>
        public string ExtractText()
        {
            return ExtractText(new PdfContentExtractionContext());
        }

        /// <summary>
        /// Extracts text from the page.
        /// </summary>
        /// <param name="context">Context that encapsulates the optional extraction parameters and objects to control the progress of the content extraction.</param>
        /// <returns>String that contains the page text.</returns>
        public string ExtractText(PdfContentExtractionContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            StringBuilder pageText = new StringBuilder();

            PdfTextFragmentCollection fragments = ExtractFragments<Mivoza.Pdf.Pcl.MethodSerializer>(context);

            for (int i = 0; i < fragments.Count; i++)
            {
                if (i > 0)
                {
                    // A vertical jump of the first corner larger than lineSpacingFactor times the
                    // font size counts as a new line. Example: with size 10 and factor 0.3, a jump
                    // above 3 units adds a line break.
                    if (Math.Abs(fragments[i - 1].FragmentCorners[0].Y - fragments[i].FragmentCorners[0].Y) > fragments[i].TransformedFontSize * lineSpacingFactor)
                    {
                        pageText.Append("\r\n");
                    }
                    else if (Math.Abs(fragments[i].FragmentCorners[0].X - fragments[i - 1].FragmentCorners[2].X) > fragments[i].TransformedFontSize * wordSpacingFactor)
                    {
                        if (fragments[i].Text.Length == 0 || fragments[i].Text[0] != ' ')
                        {
                            pageText.Append(" ");
                        }
                    }
                }

                pageText.Append(fragments[i].Text);
            }

            return pageText.ToString();
        }


        /// <summary>
        /// Extracts text words from the page.
        /// </summary>
        /// <returns>Collection of text words.</returns>
        public PdfTextWordCollection ExtractWords()
        {
            return ExtractWords(new PdfContentExtractionContext());
        }

        /// <summary>
        /// Extracts text words from the page.
        /// </summary>
        /// <param name="context">Context that encapsulates the optional extraction parameters and objects to control the progress of the content extraction.</param>
        /// <returns>Collection of text words.</returns>
        public PdfTextWordCollection ExtractWords(PdfContentExtractionContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            // The options are cleared for the search so that it sees all page text, and they are
            // put back afterwards so that the word filter below applies to whole words instead of
            // to fragments.
            PdfTextExtractionOptions originalOptions = context.TextExtractionOptions;
            context.TextExtractionOptions = null;
            // A word is any run of non-whitespace that starts and ends at a regex word boundary.
            PdfTextSearchResultCollection searchResult = SearchText("(\\b[^\\s]+\\b)", PdfTextSearchOptions.RegExSearch, context);
            context.TextExtractionOptions = originalOptions;
            List<PdfTextWord> words = new List<PdfTextWord>();

            for (int i = 0; i < searchResult.Count; i++)
            {
                PdfTextWord word = new PdfTextWord(searchResult[i].Text);
                word.TextFragments = searchResult[i].TextFragments;
                words.Add(word);
            }

            if (context.TextExtractionOptions != null && context.TextExtractionOptions.VisualExtractionBounds != null)
            {
                PdfVisualRectangle bounds = context.TextExtractionOptions.VisualExtractionBounds;

                // Walks backwards so that RemoveAt does not shift words still to be checked.
                for (int w = words.Count - 1; w >= 0; w--)
                {
                    int pis = 0;

                    for (int i = 0; i < words[w].WordCorners.Length; i++)
                    {
                        if (bounds.IsPointInRectangle(words[w].WordCorners[i]))
                        {
                            pis++;

                            // With partial matches a single corner inside the bounds keeps the
                            // word; otherwise all four corners must lie inside.
                            if (context.TextExtractionOptions.IncludePartialMatches)
                                break;
                        }
                    }

                    if (pis > 0 && context.TextExtractionOptions.IncludePartialMatches)
                        continue;
                    else if (pis != 4)
                        words.RemoveAt(w);

                }
            }

            return new PdfTextWordCollection(words);
        }

        /// <summary>
        /// Extracts PDF content stream operators from the page.
        /// </summary>
        /// <returns>Collection of PDF operators.</returns>
        public PdfContentStreamOperatorCollection ExtractContentStreamOperators()
        {
            Mivoza.Pdf.Pcl.PartitionType converter = new Mivoza.Pdf.Pcl.PartitionType();
            PdfPageTransformer transformer = new PdfPageTransformer(currentPage);
            transformer.ApplyTransform(converter);
            return converter.ConnectRegistry;
        }

        /// <summary>
        /// Searches text in page content.
        /// </summary>
        /// <param name="text">text to be searched.</param>
        /// <returns>Collection of text search results.</returns>
        public PdfTextSearchResultCollection SearchText(string text)
        {
            return SearchText(text, PdfTextSearchOptions.CaseInsensitiveSearch);
        }

        /// <summary>
        /// Searches text in page content.
        /// </summary>
        /// <param name="text">text to be searched.</param>
        /// <param name="searchOptions">Specifies search options.</param>
        /// <returns>Collection of text search results.</returns>
        public PdfTextSearchResultCollection SearchText(string text, PdfTextSearchOptions searchOptions)
        {
            return SearchText(text, searchOptions, new PdfContentExtractionContext());
        }

        /// <summary>
        /// Searches text in page content.
        /// </summary>
        /// <param name="text">text to be searched.</param>
        /// <param name="searchOptions">Specifies search options.</param>
        /// <param name="context">Context that encapsulates the optional extraction parameters and objects to control the progress of the content extraction.</param>
        /// <returns>Collection of text search results.</returns>
        public PdfTextSearchResultCollection SearchText(string text, PdfTextSearchOptions searchOptions, PdfContentExtractionContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            List<PdfTextSearchResult> list = new List<PdfTextSearchResult>();

            StringBuilder pageText = new StringBuilder();
            PdfTextFragmentCollection fragments = ExtractTextFragments(context);
            int[] indexes = new int[fragments.Count + 1];

            int curFragIndex = 0;

            for (curFragIndex = 0; curFragIndex < fragments.Count; curFragIndex++)
            {
                if (curFragIndex > 0)
                {
                    // Same line and word break rules as ExtractText, except that a line break
                    // becomes a single space (or nothing with IgnoreNewLineSpace), so the offsets
                    // here differ from the ExtractText output.
                    if (Math.Abs(fragments[curFragIndex - 1].FragmentCorners[0].Y - fragments[curFragIndex].FragmentCorners[0].Y) > fragments[curFragIndex].TransformedFontSize * lineSpacingFactor)
                    {
                        // With IgnoreNewLineSpace a phrase split over two lines is searched as if
                        // the lines were joined with no gap.
                        if ((searchOptions & PdfTextSearchOptions.IgnoreNewLineSpace) == 0)
                        {
                            pageText.Append(" ");
                        }
                    }
                    else if (Math.Abs(fragments[curFragIndex].FragmentCorners[0].X - fragments[curFragIndex - 1].FragmentCorners[2].X) > fragments[curFragIndex].TransformedFontSize * wordSpacingFactor)
                    {
                        if (fragments[curFragIndex].Text.Length == 0 || fragments[curFragIndex].Text[0] != ' ')
                        {
                            pageText.Append(" ");
                        }
                    }
                }

                // Records where each fragment's text begins in the joined page text; match offsets
                // are mapped back to fragments through these starts.
                indexes[curFragIndex] = pageText.Length;
                pageText.Append(fragments[curFragIndex].Text);
            }

            // Sentinel bound past any real text offset, so the lookup loop that scans indexes
            // always stops at the last fragment for any match start inside the page text.
            indexes[curFragIndex] = 999999999;

            string pageTextString = pageText.ToString();

            List<string> keywordsToSearch = new List<string>();
            List<int> startIndexes = new List<int>();

            FindKeywords(pageTextString, text, searchOptions, keywordsToSearch, startIndexes);

            int startIndex = 0;
            string keywordToLower = "";

            for (int k = 0; k < keywordsToSearch.Count; k++)
            {
                startIndex = startIndexes[k];
                text = keywordsToSearch[k];
                // Lowercased once per keyword so that glyph texts can be matched regardless of
                // case.
                keywordToLower = text.ToLower();

                // Advances to the first fragment whose start offset is beyond the match start; the
                // fragment holding the match is the one before it. Example: starts 0, 5 and 12
                // with a match at 7 stop at index 2, so frIndex is 1 and the offset inside it is
                // 2.
                for (curFragIndex = 0; startIndex >= indexes[curFragIndex]; curFragIndex++) ;

                int frIndex = curFragIndex - 1;
                int startLinearIndex = startIndex - indexes[frIndex];

                int startGlyphIndex = 0;

                // When glyph count and text length differ, a glyph can carry several characters,
                // so the character offset is turned into a glyph index by summing glyph texts
                // until they reach it. When they match, or the match starts the fragment, the
                // offset is used directly as the glyph index.
                if (fragments[frIndex].Glyphs.Count != fragments[frIndex].Text.Length && startLinearIndex > 0)
                {
                    StringBuilder temp = new StringBuilder();
                    PdfTextGlyphCollection tempGlyphs = fragments[frIndex].Glyphs;

                    for (startGlyphIndex = 0; startGlyphIndex < tempGlyphs.Count; startGlyphIndex++)
                    {
                        if (startLinearIndex == temp.Length)
                            break;
                        temp.Append(tempGlyphs[startGlyphIndex].Text);
                    }
                }
                else
                {
                    startGlyphIndex = startLinearIndex;
                }

                int startIndexGlyph = startGlyphIndex;

                int textFound = 0;
                List<PdfTextFragment> textFragments = new List<PdfTextFragment>();

                // Walks glyphs, moving textFound past each glyph's lowercased text inside the
                // lowercased keyword, until the whole keyword is covered. This keeps matches
                // across fragment boundaries, because the walk spills into following fragments.
                while (textFound < text.Length)
                {
                    string localText = fragments[frIndex].Glyphs[startGlyphIndex].Text.ToLower();
                    // IndexOf starts at textFound, so each glyph is searched only in the part of
                    // the keyword not yet matched, and its text length is added to give the new
                    // covered length.
                    textFound = keywordToLower.IndexOf(localText, textFound) + localText.Length;
                    startGlyphIndex++;

                    // Reaching the end of a fragment closes the part taken from it and moves on to
                    // glyph 0 of the next fragment, so one result may span several fragments.
                    if (startGlyphIndex >= fragments[frIndex].Glyphs.Count)
                    {
                        PdfTextFragment tFrag = fragments[frIndex].OpenStream(startIndexGlyph, startGlyphIndex - startIndexGlyph);
                        textFragments.Add(tFrag);
                        frIndex++;
                        startIndexGlyph = 0;
                        startGlyphIndex = 0;
                    }
                }

                // Adds the trailing partial fragment; when the keyword ended exactly at a fragment
                // end it was already added inside the loop, and the two indexes are equal.
                if (startIndexGlyph != startGlyphIndex)
                {
                    PdfTextFragment endFrag = fragments[frIndex].OpenStream(startIndexGlyph, startGlyphIndex - startIndexGlyph);
                    textFragments.Add(endFrag);
                }

                PdfTextSearchResult tsr = new PdfTextSearchResult(text);
                tsr.TextFragments = new PdfTextFragmentCollection(textFragments);
                list.Add(tsr);
            }
            return new PdfTextSearchResultCollection(list);
        }

        private void FindKeywords(string pageText, string textToFind, PdfTextSearchOptions searchOptions, List<string> keywordsToSearch, List<int> startIndexes)
        {
            if ((searchOptions & PdfTextSearchOptions.RegExSearch) == PdfTextSearchOptions.RegExSearch)
            {
                // The pattern is used as given; CaseSensitiveSearch and WholeWordSearch do not
                // apply in regex mode.
                System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(textToFind);
                System.Text.RegularExpressions.MatchCollection mc = r.Matches(pageText);

                for (int i = 0; i < mc.Count; i++)
                {
                    keywordsToSearch.Add(mc[i].Value);
                    startIndexes.Add(mc[i].Index);
                }
            }
            else
            {
                // Case-insensitive search lowers both strings; the keyword stored is then the
                // lowered form, not the page spelling.
                if ((searchOptions & PdfTextSearchOptions.CaseSensitiveSearch) == 0)
                {
                    pageText = pageText.ToLower();
                    textToFind = textToFind.ToLower();
                }

                int foundIndex = pageText.IndexOf(textToFind);
                bool isIt = true;

                while (foundIndex != -1)
                {
                    isIt = true;

                    // A whole-word match needs no letter or digit right before or after it; the
                    // page start and end count as boundaries.
                    if ((searchOptions & PdfTextSearchOptions.WholeWordSearch) == PdfTextSearchOptions.WholeWordSearch)
                    {
                        if (foundIndex > 0)
                            isIt &= !Char.IsLetterOrDigit(pageText[foundIndex - 1]);

                        if (foundIndex + textToFind.Length < pageText.Length)
                            isIt &= !Char.IsLetterOrDigit(pageText[foundIndex + textToFind.Length]);
                    }

                    if (isIt)
                    {
                        keywordsToSearch.Add(textToFind);
                        startIndexes.Add(foundIndex);
                    }

                    // The search resumes after the whole match, so overlapping matches are not
                    // reported. Example: "aa" in "aaa" is found only at 0.
                    foundIndex = pageText.IndexOf(textToFind, foundIndex + textToFind.Length);
                }
            }
        }
    }
}
