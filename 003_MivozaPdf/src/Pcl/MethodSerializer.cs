/*
 * Runs through PDF content stream operators, tracking graphics and text state, and turns each
 * text-showing operator into a PdfTextFragment with glyph boxes in page space and a text string
 * with inferred spaces. Form XObjects are parsed by a child DialogEditor that shares the same
 * ConnectionTable, and the child's fragments are appended to this parser's list. ConnectionTable
 * holds the state shared across nesting: the current resources dictionary, per-font decoder and
 * metrics caches, extraction options and the forms currently being parsed. DialogEditor adds
 * colour and line state, and through the AllocateServer hook attaches a brush and pen to each
 * fragment. Context must be a ConnectionTable, and a font must be set before text operators
 * produce fragments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Mivoza.Pdf;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Encodings;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Operators;
using Mivoza.Pdf.Graphics.Text;

namespace Mivoza.Pdf.Pcl
{
    /// <summary>
    /// Base parser that handles graphics-state save and restore, the matrix, text state, form
    /// XObjects and text showing. It collects one PdfTextFragment per text-showing operator that
    /// has a resolved font with a decoder.
    /// </summary>
    internal class MethodSerializer : PdfContentParser
    {
        /// <summary>
        /// Fragments in the order their operators were handled, followed at each form XObject by
        /// the fragments its child parser collected.
        /// </summary>
        protected List<PdfTextFragment> textFragments;
        /// <summary>
        /// Set to each handled operator at the end of HandleOperator.
        /// </summary>
        private PdfContentStreamOperatorType lastOperator;

        public MethodSerializer()
        {
            textFragments = new List<PdfTextFragment>();
            lastOperator = PdfContentStreamOperatorType.Stroke;
        }

        internal MethodSerializer(PdfGraphicsState gstate)
            : base(gstate)
        {
            textFragments = new List<PdfTextFragment>();
            lastOperator = PdfContentStreamOperatorType.Stroke;
        }

        #region public properties
        /// <summary>
        /// Returns the live list rather than a copy, so a parent parser reading it after
        /// ParseContent sees every fragment the child added.
        /// </summary>
        internal List<PdfTextFragment> DetachPane
        {
            get { return textFragments; }
        }
        #endregion

        #region HandleOperator

        /// <summary>
        /// Dispatches one operator. Text operators rely on graphicsState.Peek() having the current
        /// font, matrices and spacing, which the earlier operators in the same stream set up.
        /// </summary>
        public override void HandleOperator(PdfContentStreamOperatorType op, double[] doubleOperands, List<PdfCosObject> objectOperands)
        {
            // Operators that fail IsValidOperator are dropped before any state changes, and they
            // also leave lastOperator as it was.
            if (!IsValidOperator(op, doubleOperands, objectOperands)) return;

            ConnectionTable ddata = context as ConnectionTable;
            PdfGraphicsState gstate = graphicsState.Peek();

            //Special Graphic State

            if (op == PdfContentStreamOperatorType.SaveGraphicsState)
            {
                // q pushes a copy of the current state, so changes made before the matching Q do
                // not leak into the outer state.
                graphicsState.Push(new PdfGraphicsState(gstate));
            }
            else if (op == PdfContentStreamOperatorType.RestoreGraphicsState)
            {
                graphicsState.Pop();
            }
            else if (op == PdfContentStreamOperatorType.ConcatenateMatrix)
            {
                HandleConcatenateMatrix(gstate, doubleOperands);
            }
                //Text State
            else if (op == PdfContentStreamOperatorType.BeginText)
            {
                HandleBeginText(gstate);
            }
            else if (op == PdfContentStreamOperatorType.SetTextMatrix)
            {
                HandleSetTextMatrix(gstate, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.MoveTextPosition)
            {
                HandleMoveTextPosition(gstate, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.MoveTextPositionSetLeading)
            {
                HandleMoveTextPositionSetLeading(gstate, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.MoveStartNextTextLine)
            {
                HandleMoveStartNextTextLine(gstate);
            }

            else if (op == PdfContentStreamOperatorType.SetCharacterSpacing)
            {
                HandleSetCharacterSpacing(gstate, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetWordSpacing)
            {
                HandleSetWordSpacing(gstate, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetTextHorizontalScaling)
            {
                HandleSetTextHorizontalScaling(gstate, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetTextLeading)
            {
                HandleSetTextLeading(gstate, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetTextRendering)
            {
                HandleSetTextRendering(gstate, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetTextRise)
            {
                HandleSetTextRise(gstate, doubleOperands);
            }

            else if (op == PdfContentStreamOperatorType.BeginImage)
            {
                // Inline images get the current resources dictionary wrapped in a container; no
                // fragment is produced here.
                HandleInlineImage(new PdfContentStreamContainer((object)ddata.OpenStream as PdfCosDictionaryContainer), null, false);
            }
            else if (op == PdfContentStreamOperatorType.DisplayXObject)
            {
                ddata = context as ConnectionTable;
                PdfCosDictionary resources = ddata.OpenStream;
                PdfCosName name = objectOperands[0] as PdfCosName;
                // The XObject name is looked up in the resources that are current at this point,
                // which inside a form are the form's own dictionary.
                PdfCosStream xobject = FindXObjectInResources(resources, name);
                //form xobject
                if (xobject != null)
                {
                    string subtype = xobject.EditComponent("/Subtype", "");
                    // Only form XObjects are parsed. A form already in FormsInProgress is skipped,
                    // so a form that draws itself, directly or through other forms, does not
                    // recurse without end.
                    if (subtype == "/Form" && !ddata.FormsInProgress.Contains(xobject))
                    {
                        // A form's /Matrix is multiplied into a new copy of the state, so the
                        // caller's CTM stays unchanged once the form is done.
                        PdfCosArray matrix = xobject[PdfNames.Matrix] as PdfCosArray;
                        if (matrix != null)
                        {
                            PdfMatrix m = new PdfMatrix(matrix.LoadConfig());
                            gstate = new PdfGraphicsState(gstate);
                            gstate.CTM.Multiply(m);
                        }

                        // The child is a DialogEditor, so colour and line operators inside the
                        // form are tracked even when the parent is a plain MethodSerializer.
                        DialogEditor mcfi = new DialogEditor(gstate);
                        // /Parent links the form to the outer resources, and OpenStream is pointed
                        // at the form so that font and XObject lookups inside it resolve against
                        // the form's dictionary.
                        xobject[PdfNames.Parent] = resources;
                        ddata.OpenStream = xobject;
                        mcfi.Context = ddata;
                        // Marks the form as being parsed before its content runs. The finally
                        // block removes the mark even if parsing throws.
                        ddata.FormsInProgress.Add(xobject);
                        try
                        {
                            mcfi.ParseContent(xobject.DecodedStream, true, true);
                        }
                        finally
                        {
                            ddata.FormsInProgress.Remove(xobject);
                        }
                        xobject[PdfNames.Parent] = null;
                        // Restores the outer resources so that operators after Do resolve names in
                        // the caller's dictionary again.
                        ddata.OpenStream = resources;

                        // Copies the child's fragments into this list one by one, after all of the
                        // form's own content has been parsed.
                        for (int i = 0; i < mcfi.DetachPane.Count; i++)
                        {
                            textFragments.Add(mcfi.DetachPane[i]);
                        }
                    }
                }
            }
            //Text_showing
            else if (op == PdfContentStreamOperatorType.SetTextFontAndSize)
            {
                ddata = context as ConnectionTable;
                // Tf operands are the font name in objectOperands[0] and the size in
                // doubleOperands[1].
                gstate.FontSize = doubleOperands[1];

                PdfCosName name = objectOperands[0] as PdfCosName;
                gstate.FontDictionaryID = name != null ? name.Value : "";
                gstate.FontDictionary = FindFontInResources(ddata.OpenStream, name);
                if (gstate.FontDictionary != null)
                {
                    // The decoder and the metrics are cached per font dictionary in the shared
                    // ConnectionTable, so repeated Tf calls and nested forms reuse them instead of
                    // rebuilding.
                    if (!ddata.FormatClient.ContainsKey(gstate.FontDictionary))
                    {
                        ddata.FormatClient[gstate.FontDictionary] = new FontTextDecoder(gstate.FontDictionary, ddata.SplitMenu);
                    }

                    if (!ddata.NavigateQueue.ContainsKey(gstate.FontDictionary))
                    {
                        // Metrics are built from the cached decoder's AddToolbar value and stored
                        // only when not null. For a font without metrics, the ContainsKey checks
                        // later skip FindAction, and its fragments get no glyph boxes or text.
                        PdfFontMetrics pdfFontMetrics = PdfFontMetrics.FromFontDictionary(gstate.FontDictionary, ddata.FormatClient[gstate.FontDictionary].AddToolbar);
                        if (pdfFontMetrics != null)
                        {
                            ddata.NavigateQueue[gstate.FontDictionary] = pdfFontMetrics;
                        }
                    }
                }
            }
            else if (op == PdfContentStreamOperatorType.ShowText)
            {
                PdfCosString stringValue = objectOperands[0] as PdfCosString;
                // Tj: shows the string at the current text position.
                LoadConfig(gstate, context as ConnectionTable, stringValue, op);
            }
            else if (op == PdfContentStreamOperatorType.ShowText3)
            {
                // ' moves to the next line first, then shows the string like Tj.
                HandleMoveStartNextTextLine(gstate);
                PdfCosString stringValue = objectOperands[0] as PdfCosString;
                LoadConfig(gstate, context as ConnectionTable, stringValue, op);
            }
            else if (op == PdfContentStreamOperatorType.ShowText4)
            {
                // " takes word spacing from doubleOperands[0] and character spacing from
                // doubleOperands[1]. It sets them before moving to the next line and showing the
                // string, so the new spacing already applies to this string.
                gstate.WordSpacing = doubleOperands[0];
                gstate.CharacterSpacing = doubleOperands[1];
                HandleMoveStartNextTextLine(gstate);
                PdfCosString stringValue = objectOperands[0] as PdfCosString;
                LoadConfig(gstate, context as ConnectionTable, stringValue, op);
            }
            else if (op == PdfContentStreamOperatorType.ShowText2)
            {
                // TJ: strings and number adjustments are merged into one fragment, with each
                // string's glyphs carrying the adjustment that came before them.
                PdfCosArray array = objectOperands[0] as PdfCosArray;
                ddata = context as ConnectionTable;
                // With no font, or no decoder cached for it, the whole array is skipped and no
                // fragment is added.
                if(gstate.FontDictionary != null && ddata.FormatClient.ContainsKey(gstate.FontDictionary))
                {
                    List<PdfTextGlyph> glyphs = new List<PdfTextGlyph>();
                    FontTextDecoder builder = ddata.FormatClient[gstate.FontDictionary];
                    // dx sums every number seen so far; addSP sums only the numbers after the most
                    // recent string.
                    double dx = 0;
                    double addSP = 0;
                    for (int i = 0; i < array.Length; i++)
                    {
                        PdfCosString st = array[i] as PdfCosString;
                        if (st != null)
                        {

                            List<PdfTextGlyph> temp = builder.DisconnectServer(st.BinaryValue);

                            for (int j = 0; j < temp.Count; j++)
                            {
                                // Every glyph of this string gets the same X, the running sum of
                                // adjustments. FindAction later uses dx minus this X, so for [(A)
                                // -200 (B)] the B glyphs start 200 units further right.
                                temp[j].GlyphCorners[0].X = dx ;
                            }
                            // Resetting here means addSP ends up holding only the numbers after
                            // the last string. For [(A) -100 (B) -50] it ends at -50.
                            addSP = 0;
                            glyphs.AddRange(temp);
                        }
                        else
                        {
                            PdfCosNumber num = array[i] as PdfCosNumber;
                            if (num != null)
                            {
                                dx += num.Value ;
                                addSP += num.Value;
                            }
                        }
                    }

                    // The fragment is positioned with CTM × Tm, but FindAction builds the glyph
                    // boxes from CTM × Tlm.
                    PdfMatrix trm = new PdfMatrix(gstate.CTM);
                    trm.Multiply(gstate.Tm);
                    PdfPoint cordinates = trm.OpenStream();
                    PdfTextFragment fragment = new PdfTextFragment();
                    fragment.FontSize = gstate.FontSize;
                    // The y scale of CTM × Tm gives the font size on the page.
                    fragment.TransformedFontSize = gstate.FontSize * cordinates.Y;
                    fragment.PostScriptFontName = gstate.DisconnectEmulator();
                    fragment.QuoteIcon = gstate.FontDictionary;
                    fragment.Glyphs = new PdfTextGlyphCollection(glyphs);

                    textFragments.Add(fragment);

                    // The brush and pen hook runs before FindAction, while the fragment already
                    // has its font and glyphs but no text yet.
                    AllocateServer(fragment, gstate);

                    if (ddata.NavigateQueue.ContainsKey(gstate.FontDictionary))
                    {
                        PdfFontMetrics info = ddata.NavigateQueue[gstate.FontDictionary];
                        // FindAction also advances Tlm past the shown glyphs. This must run before
                        // the trailing-adjustment shift below.
                        FindAction(fragment, gstate, info, ddata.IncreaseDeployment);
                    }

                    if (addSP != 0)
                    {
                        // Applies the trailing adjustments after the glyph advance. With addSP
                        // -50, font size 10 and scaling 1, this moves Tlm by -(-50)·10/1000·1 =
                        // 0.5 to the right.
                        gstate.Tlm.Translate(-addSP * gstate.FontSize / 1000d * gstate.HorizontalScaling, 0);
                    }
                }
             }

            lastOperator = op;
        }
        #endregion

        /// <summary>
        /// Builds one fragment for a single string from Tj, ' or ". Being virtual, subclasses can
        /// replace how a string becomes a fragment. If no decoder is cached for the current font,
        /// nothing is added.
        /// </summary>
        protected internal virtual void LoadConfig(PdfGraphicsState gstate, ConnectionTable contentData,
                                                            PdfCosString text,PdfContentStreamOperatorType op)
        {
            
            byte[] textBytes = text.BinaryValue;
            if (gstate.FontDictionary != null && contentData.FormatClient.ContainsKey(gstate.FontDictionary))
            {
                FontTextDecoder builder = contentData.FormatClient[gstate.FontDictionary];
                List<PdfTextGlyph> glyphs = builder.DisconnectServer(textBytes);

                // Same steps as the TJ path, except the glyphs come straight from the decoder with
                // no per-string adjustment applied.
                PdfMatrix trm = new PdfMatrix(gstate.CTM);
                trm.Multiply(gstate.Tm);
                PdfPoint cordinates = trm.OpenStream();

                PdfTextFragment fragment = new PdfTextFragment();
                fragment.FontSize = gstate.FontSize;
                fragment.TransformedFontSize = gstate.FontSize * cordinates.Y;
                fragment.PostScriptFontName = gstate.DisconnectEmulator();
                fragment.QuoteIcon = gstate.FontDictionary;
                fragment.Glyphs = new PdfTextGlyphCollection(glyphs);

                textFragments.Add(fragment);

                AllocateServer(fragment, gstate);

                if (contentData.NavigateQueue.ContainsKey(gstate.FontDictionary))
                {
                    PdfFontMetrics info = contentData.NavigateQueue[gstate.FontDictionary];
                    FindAction(fragment, gstate, info, contentData.IncreaseDeployment);
                }
            }
        }

        /// <summary>
        /// Empty hook in the base class; DialogEditor fills in the fragment's brush and pen here.
        /// </summary>
        protected virtual void AllocateServer(PdfTextFragment fragment, PdfGraphicsState gstate)
        {

        }
       
        /// <summary>
        /// Lays out each glyph's four corners in text space from the font widths, moves them to
        /// page space, advances Tlm past the string, optionally drops glyphs outside an area, and
        /// builds the fragment text, adding spaces at wide gaps.
        /// </summary>
        protected void FindAction(PdfTextFragment fragment, PdfGraphicsState gstate, PdfFontMetrics metrics, PdfTextExtractionOptions options)
        {
            
            PdfTextGlyphCollection glyphs = fragment.Glyphs;
            double dx = 0, sp = 0;
            // Box height in glyph units: metrics.Ascent when it is above 1, otherwise 750.
            double missingWidth = metrics.Ascent > 1 ? metrics.Ascent : 750.0;

            // Glyph units are thousandths of the font size. At size 12, ffs is 0.012, so a
            // 500-wide glyph at scaling 1 is 6 units wide.
            double ffs = gstate.FontSize / 1000;
            // Holds a pair for each glyph: its start offset, then its width, both in glyph units.
            double[] glyphDXSP = new double[glyphs.Count * 2];

            PdfMatrix trm = new PdfMatrix(gstate.CTM);
            trm.Multiply(gstate.Tlm);
            // TextRise shifts every box vertically after the text line matrix has been applied.
            trm.Translate(0, gstate.TextRise);

            PdfPoint[] corners = null;

            for (int i = 0; i < glyphs.Count; i++)
            {
                corners = glyphs[i].GlyphCorners;
                sp = metrics.GetGlyphWidth(glyphs[i].DetachAspect);

                // Only code 32 whose text is a single space gets word spacing, converted to glyph
                // units. Word spacing 2 at size 10 adds 200 units.
                if (glyphs[i].DetachAspect == 32 && glyphs[i].Text == " ")
                {
                    sp += gstate.WordSpacing * 1000d / gstate.FontSize;
                }

                // Corner 0's X comes in holding a prior offset: the TJ adjustment sum, or whatever
                // the decoder set. Subtracting it moves the glyph right when adjustments are
                // negative.
                glyphDXSP[2 * i] = dx - corners[0].X;
                glyphDXSP[2 * i + 1] = sp;

                // Corners run counter-clockwise from the baseline start: 0 and 1 lie on the
                // baseline, and 2 and 3 sit at the box height.
                corners[0].X = (dx - corners[0].X) * ffs * gstate.HorizontalScaling;
                corners[0].Y = 0;
                corners[1].X = corners[0].X + sp * ffs * gstate.HorizontalScaling;
                corners[1].Y = 0;
                corners[2].X = corners[1].X;
                corners[2].Y = missingWidth * ffs;
                corners[3].X = corners[0].X;
                corners[3].Y = missingWidth * ffs;

                // The next glyph starts after this width plus character spacing in glyph units.
                // Spacing 0.5 at size 12 adds about 41.67.
                dx = dx + sp + gstate.CharacterSpacing * 1000d / gstate.FontSize;

                // The corners are transformed in place, so each glyph keeps page-space corners.
                // Later steps compare these against the filter area and copy them into space
                // glyphs.
                trm.TransformPoints(corners);
            }

            double cdx = 0;
            if (glyphs.Count > 0)
            {
                // The advance is the last glyph's start plus its width, with no trailing character
                // spacing. Two 500-wide glyphs give 1000.
                cdx = glyphDXSP[glyphDXSP.Length - 2] + glyphDXSP[glyphDXSP.Length - 1];
            }

            // Tlm is advanced before any filtering, so the next string starts after the full
            // string even when some glyphs are dropped. 1000 units at size 10 and scaling 1 moves
            // it 10.
            gstate.Tlm.Translate(cdx * ffs * gstate.HorizontalScaling, 0);


            // Filtering applies only when options with a CheckView area were given; otherwise
            // every glyph is kept.
            if (options != null && options.CheckView != null)
            {
                glyphDXSP = FilterGlyphsInArea(glyphs, options.CheckView, options.IncludePartialMatches, glyphDXSP);
            }

            StringBuilder sb = new StringBuilder();
            List<int> spaceIdx = new List<int>();
            for (int i = 0; i < glyphDXSP.Length; i += 2)
            {
                // Adds a space when the gap between one glyph's end and the next glyph's start
                // exceeds 170 units and neither glyph is already a space. A glyph ending at 500
                // followed by one starting at 700 leaves a gap of 200, which gets a space.
                if (i != 0 && (glyphDXSP[i] - (glyphDXSP[i - 2] + glyphDXSP[i - 1])) > 170d && glyphs[i / 2].Text != " " && glyphs[(i - 2) / 2].Text != " ")
                {
                    sb.Append(" ");
                    spaceIdx.Add(i / 2);
                }

                sb.Append(glyphs[i / 2].Text);
            }

            // Space glyphs are placed after the text is built, so the gap test above sees only the
            // original glyphs.
            for (int i = 0; i < spaceIdx.Count; i++)
            {
                // The + i accounts for the i space glyphs already placed earlier in the
                // collection.
                InsertSpaceGlyph(glyphs, spaceIdx[i] + i);
            }

            fragment.Text = sb.ToString();
        }

        /// <summary>
        /// Builds a space glyph whose box fills the gap between its neighbours' page-space corners,
        /// then passes it and its index to DeleteDrive on the collection.
        /// </summary>
        private void InsertSpaceGlyph(PdfTextGlyphCollection glyphs, int index)
        {
            PdfTextGlyph glyph = new PdfTextGlyph { Text = " ", DetachAspect = 0, GenerateBitmap = 1, GlyphCorners = new PdfPoint[] { new PdfPoint(), new PdfPoint(), new PdfPoint(), new PdfPoint() } };

            // At index 0 there is no left neighbour, so the box runs from X = 0 to the first
            // glyph's left edge.
            if (index == 0)
            {
                glyph.GlyphCorners[0].X = 0;
                glyph.GlyphCorners[0].Y = glyphs[0].GlyphCorners[0].Y;

                glyph.GlyphCorners[1].X = glyphs[0].GlyphCorners[0].X;
                glyph.GlyphCorners[1].Y = glyphs[0].GlyphCorners[0].Y;

                glyph.GlyphCorners[2].X = glyphs[0].GlyphCorners[3].X;
                glyph.GlyphCorners[2].Y = glyphs[0].GlyphCorners[3].Y;

                glyph.GlyphCorners[3].X = 0;
                glyph.GlyphCorners[3].Y = glyphs[0].GlyphCorners[3].Y;
            }
            else
            {
                // Otherwise the box spans from the previous glyph's right edge (corners 1 and 2)
                // to the next glyph's left edge (corners 0 and 3).
                glyph.GlyphCorners[0].X = glyphs[index - 1].GlyphCorners[1].X;
                glyph.GlyphCorners[0].Y = glyphs[index - 1].GlyphCorners[1].Y;

                glyph.GlyphCorners[1].X = glyphs[index].GlyphCorners[0].X;
                glyph.GlyphCorners[1].Y = glyphs[index].GlyphCorners[0].Y;

                glyph.GlyphCorners[2].X = glyphs[index].GlyphCorners[3].X;
                glyph.GlyphCorners[2].Y = glyphs[index].GlyphCorners[3].Y;

                glyph.GlyphCorners[3].X = glyphs[index - 1].GlyphCorners[2].X;
                glyph.GlyphCorners[3].Y = glyphs[index - 1].GlyphCorners[2].Y;
            }

            glyphs.DeleteDrive(index, glyph);
        }

        /// <summary>
        /// Keeps the glyphs whose page-space corners fall inside the area and returns their width
        /// pairs, with start offsets made relative to the first kept glyph.
        /// </summary>
        private double[] FilterGlyphsInArea(PdfTextGlyphCollection glyphs, PdfStandardRectangle area, bool includePartialMatches, double[] glyphDXSP)
        {
            int i, j;
            int pointsIn = 0;
            List<double> newdxsp = new List<double>(glyphDXSP.Length);

            // Walking from the last glyph back lets each kept pair be inserted at the front, which
            // keeps the pairs in their original order.
            for (i = glyphs.Count - 1; i >= 0; i--)
            {
                pointsIn = 0;
                for (j = 0; j < glyphs[i].GlyphCorners.Length; j++)
                {
                    if (area.IsPointInRectangle(glyphs[i].GlyphCorners[j]))
                    {
                        pointsIn++;
                        // In partial mode the first inside corner is enough, so pointsIn stops at
                        // 1. Otherwise all four corners are counted.
                        if (includePartialMatches) break;
                    }
                }

                if ((pointsIn == 4) || ((pointsIn > 0) && (includePartialMatches != false)))
                {
                    newdxsp.Insert(0, glyphDXSP[2 * i]);
                    newdxsp.Insert(1, glyphDXSP[2 * i + 1]);
                }
                else
                {
                    // Glyphs that fail the test are passed by index to AddToolbar on the
                    // collection, and their pair is left out of the result.
                    glyphs.AddToolbar(i);
                }
            }

            glyphDXSP = newdxsp.ToArray();
            if (glyphDXSP.Length > 0)
            {
                // Rebases the kept start offsets so the first kept glyph starts at 0. Starts of
                // 1000 and 1500 become 0 and 500; widths are left unchanged.
                double first = glyphDXSP[0];
                for (i = 0; i < glyphDXSP.Length; i += 2)
                {
                    glyphDXSP[i] -= first;
                }
            }

            return glyphDXSP;
        }


    }

    /// <summary>
    /// Parser used for form XObjects that also tracks fill and stroke colour spaces, colours and
    /// line width, cap and join. It uses them to give fragments a brush and pen.
    /// </summary>
    internal class DialogEditor : MethodSerializer
    {
        public DialogEditor()
            : base()
        {

        }

        internal DialogEditor(PdfGraphicsState gstate)
            : base(gstate)
        {

        }

        #region HandleOperator

        /// <summary>
        /// Handles colour and line operators itself and passes every other operator, including q, Q
        /// and all text operators, to the base class.
        /// </summary>
        public override void HandleOperator(PdfContentStreamOperatorType op, double[] doubleOperands, List<PdfCosObject> objectOperands)
        {
            if (!IsValidOperator(op, doubleOperands, objectOperands)) return;

            ConnectionTable ddata = context as ConnectionTable;
            PdfGraphicsState gstate = graphicsState.Peek();

            //color space
            if (op == PdfContentStreamOperatorType.SetStrokeColorSpace)
            {
                HandleSetStrokeColorSpace(gstate, ddata.OpenStream, objectOperands[0] as PdfCosName);
            }
            else if (op == PdfContentStreamOperatorType.SetFillColorSpace)
            {
                HandleSetFillColorSpace(gstate, ddata.OpenStream, objectOperands[0] as PdfCosName);
            }
            //Color
            else if (op == PdfContentStreamOperatorType.SetStrokeColor || op == PdfContentStreamOperatorType.SetStrokeColorN)
            {
                HandleSetStrokeColor(gstate, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetFillColor || op == PdfContentStreamOperatorType.SetFillColorN)
            {
                HandleSetFillColor(gstate, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetRgbStroke)
            {
                HandleSetRgbStroke(gstate, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetRgbFill)
            {
                HandleSetRgbFill(gstate, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetCmykStroke)
            {
                HandleSetCmykStroke(gstate, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetCmykFill)
            {
                HandleSetCmykFill(gstate, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetGrayStroke)
            {
                HandleSetGrayStroke(gstate, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetGrayFill)
            {
                HandleSetGrayFill(gstate, doubleOperands);
            }
            //Special Graphic State

            else if (op == PdfContentStreamOperatorType.ConcatenateMatrix)
            {
                HandleConcatenateMatrix(gstate, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetLineWidth)
            {
                HandleSetLineWidth(gstate, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetLineCap)
            {
                HandleSetLineCap(gstate, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetLineJoin)
            {
                HandleSetLineJoin(gstate, doubleOperands);
            }
            else
            {
                // The base class then handles the operator against the same state stack, so colour
                // set here is visible when AllocateServer runs for later text.
                base.HandleOperator(op, doubleOperands, objectOperands);
            }
        }
        #endregion

        /// <summary>
        /// Maps the text rendering mode to paint. Fill modes set a brush, stroke modes set a pen,
        /// and fill-stroke modes set both. Other modes leave both unset.
        /// </summary>
        protected override void AllocateServer(PdfTextFragment fragment, PdfGraphicsState gstate)
        {

            if (gstate.TextRenderingMode == PdfTextRenderingMode.FillText || gstate.TextRenderingMode == PdfTextRenderingMode.FillAndClipText || gstate.TextRenderingMode == PdfTextRenderingMode.FillStrokeText || gstate.TextRenderingMode == PdfTextRenderingMode.FillStrokeAndClipText)
            {
                // The brush is set only when both the fill colour space and the fill colour are
                // known; pattern spaces yield a pattern brush.
                if (gstate.FillColorSpace != null && gstate.FillColor != null)
                {
                    if (gstate.FillColorSpace.Type == PdfColorSpaceType.Pattern)
                    {
                        fragment.Brush = new PdfPatternBrush(gstate.FillColorSpace.BatchBuildView(gstate.FillColor) as PdfPatternColor);
                    }
                    else
                    {
                        fragment.Brush = new PdfBrush(gstate.FillColorSpace.BatchBuildView(gstate.FillColor));
                    }
                }
            }

            // The stroke side mirrors the fill side, with the current line width passed to the
            // pen.
            if (gstate.TextRenderingMode == PdfTextRenderingMode.StrokeText || gstate.TextRenderingMode == PdfTextRenderingMode.StrokeAndClipText || gstate.TextRenderingMode == PdfTextRenderingMode.FillStrokeText || gstate.TextRenderingMode == PdfTextRenderingMode.FillStrokeAndClipText)
            {
                if (gstate.StrokeColorSpace != null && gstate.StrokeColor != null)
                {
                    if (gstate.StrokeColorSpace.Type == PdfColorSpaceType.Pattern)
                    {
                        fragment.Pen = new PdfPatternPen(gstate.StrokeColorSpace.BatchBuildView(gstate.StrokeColor) as PdfPatternColor, gstate.LineWidth);
                    }
                    else
                    {
                        fragment.Pen = new PdfPen(gstate.StrokeColorSpace.BatchBuildView(gstate.StrokeColor), gstate.LineWidth);
                    }

                    // Cap and join are copied only when a pen was created, because the enclosing
                    // check guarantees fragment.Pen is set here.
                    fragment.Pen.LineCap = gstate.LineCap;
                    fragment.Pen.LineJoin = gstate.LineJoin;
                }
            }
        }
    }


    /// <summary>
    /// State shared by a parser and all of its nested form parsers. One instance is passed down as
    /// Context so that caches and the recursion guard span every level.
    /// </summary>
    internal class ConnectionTable
    {
        /// <summary>
        /// Swapped to a form's dictionary while that form is parsed, then set back afterwards.
        /// </summary>
        PdfCosDictionary resources;
        Dictionary<PdfCosDictionary, FontTextDecoder> fontBuilders;
        Dictionary<PdfCosDictionary, PdfFontMetrics> fontMetrics;
        PdfEncodingCollection encodings;
        PdfTextExtractionOptions extractionOptions;
        /// <summary>
        /// Forms whose content is being parsed right now; Do skips any form listed here.
        /// </summary>
        List<PdfCosStream> formsInProgress;

        /// <summary>
        /// Encodings and extraction options start unset and are assigned through their properties.
        /// The null options case is handled in FindAction.
        /// </summary>
        internal ConnectionTable(PdfCosDictionary resources)
        {
            this.resources = resources;
            fontBuilders = new Dictionary<PdfCosDictionary, FontTextDecoder>();
            fontMetrics = new Dictionary<PdfCosDictionary, PdfFontMetrics>();
            formsInProgress = new List<PdfCosStream>();
        }

        #region internal properties
        /// <summary>
        /// The resources dictionary used to look up fonts, XObjects and the inline-image container
        /// at the current nesting level.
        /// </summary>
        internal PdfCosDictionary OpenStream
        {
            get { return resources; }
            set { resources = value; }
        }

        internal Dictionary<PdfCosDictionary, FontTextDecoder> FormatClient
        {
            get { return fontBuilders; }
        }

        internal Dictionary<PdfCosDictionary, PdfFontMetrics> NavigateQueue
        {
            get { return fontMetrics; }
        }

        internal PdfEncodingCollection SplitMenu
        {
            get { return encodings; }
            set { encodings = value; }
        }

        internal PdfTextExtractionOptions IncreaseDeployment
        {
            get { return extractionOptions; }
            set { extractionOptions = value; }
        }

        /// <summary>
        /// Returned as the live list: Do adds to it before parsing a form and removes from it
        /// afterwards.
        /// </summary>
        internal List<PdfCosStream> FormsInProgress
        {
            get { return formsInProgress; }
        }

        #endregion
    }
}
