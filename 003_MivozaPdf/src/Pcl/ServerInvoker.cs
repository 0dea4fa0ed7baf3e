/*
 * Rewrites a page or form content stream with redaction areas applied, writing the result to a
 * block stream. Most operators are copied byte for byte from their source span. Text-showing
 * operators are written again as TJ arrays, in which glyphs inside a text area are replaced by
 * negative spacing of the same width. Image XObjects are decoded, have the covered pixels changed
 * through the image's own methods, and are re-encoded in place. Form XObjects are rewritten
 * recursively by a nested instance that gets the same areas. The context must be a ProjectHelper
 * whose lists hold the areas.
 */
using System;
using System.Collections.Generic;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Encodings;
using Mivoza.Pdf.Core.Filters;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Operators;
using Mivoza.Pdf.Imaging;
using Mivoza.Pdf.Redaction;

namespace Mivoza.Pdf.Pcl
{
    internal class ServerInvoker : DialogEditor
    {
        /// <summary>
        /// Records the operator most recently handled.
        /// </summary>
        private PdfContentStreamOperatorType lastOperator;
        /// <summary>
        /// Reusable 16 KB buffer for copying an operator's original bytes to the output in chunks.
        /// </summary>
        private byte[] copyBuffer;
        /// <summary>
        /// Destination of the rewritten content; RegisterFile replaces it when a form is rewritten
        /// into its own stream.
        /// </summary>
        private PdfBlockStream outputStream;

        internal ServerInvoker()
        {
            outputStream = new PdfBlockStream();
            copyBuffer = new byte[16384];
        }

        /// <summary>
        /// Used for form XObjects, so the nested pass starts from the graphics state in effect at
        /// the Do operator.
        /// </summary>
        internal ServerInvoker(PdfGraphicsState state)
            : base(state)
        {
            outputStream = new PdfBlockStream();
            copyBuffer = new byte[16384];
        }

        /// <summary>
        /// Lets RedactForm give a nested instance a fresh stream and read it back afterwards.
        /// </summary>
        internal PdfBlockStream RegisterFile
        {
            get
            {
                return outputStream;
            }
            set
            {
                outputStream = value;
            }
        }

        public override void HandleOperator(PdfContentStreamOperatorType op, double[] doubleOperands, List<PdfCosObject> objectOperands)
        {
            // Byte span of the current operator with its operands, taken before base handling
            // runs.
            long remaining = operatorEndIndex - operatorStartIndex;

            // For these text operators only the base handler runs; unlike the last branch, their
            // original bytes are not copied here.
            if (op == PdfContentStreamOperatorType.ShowText ||
                op == PdfContentStreamOperatorType.ShowText3 ||
                op == PdfContentStreamOperatorType.ShowText4)
            {
                base.HandleOperator(op, doubleOperands, objectOperands);
            }
            else if (op == PdfContentStreamOperatorType.ShowText2)
            {
                // The array form is rebuilt from its first operand rather than copied, so redacted
                // glyphs can be spliced out.
                WriteTextArray(graphicsState.Peek(), context as ConnectionTable, objectOperands[0] as PdfCosArray);
            }
            else if (op == PdfContentStreamOperatorType.DisplayXObject)
            {
                // The XObject name is resolved against the resources of the current context table.
                ConnectionTable table = context as ConnectionTable;
                PdfCosDictionary resources = table.OpenStream;

                PdfCosName xObjectName = objectOperands[0] as PdfCosName;
                PdfCosStream xObject = FindXObjectInResources(resources, xObjectName);

                // When the XObject is not found, or is neither an image nor a form, nothing is
                // written, so that Do is dropped from the output.
                if (xObject != null)
                {
                    string subtype = xObject.EditComponent("/Subtype", "");

                    if (subtype == "/Image")
                    {
                        // The image stream is changed in place, then the original Do is written
                        // back so the redacted image is still drawn.
                        RedactImage(graphicsState.Peek(), context as ProjectHelper, xObject);
                        ControlSerializer.AddToolbar(outputStream, xObjectName.Value + " Do\n");
                    }
                    else if (subtype == "/Form")
                    {
                        // The form's own content is rewritten before its Do is emitted.
                        RedactForm(graphicsState.Peek(), context as ProjectHelper, xObject);
                        ControlSerializer.AddToolbar(outputStream, xObjectName.Value + " Do\n");
                    }
                }
            }
            else
            {
                // Other operators update state in the base class, then the source view is moved to
                // the operator's start and its bytes are copied unchanged.
                base.HandleOperator(op, doubleOperands, objectOperands);

                currentUserData.CheckView.Position = operatorStartIndex;

                while (remaining > 0)
                {
                    // Copies in chunks of at most the buffer length; for example, a 40000-byte
                    // span goes out as 16384, 16384 and 7232 bytes.
                    int count = (int)Math.Min(remaining, copyBuffer.Length);
                    count = currentUserData.CheckView.Read(copyBuffer, 0, count);
                    outputStream.Write(copyBuffer, 0, count);
                    remaining -= count;
                }
            }

            lastOperator = op;
        }

        /// <summary>
        /// Handles a single text string. If any glyph falls in a text area, the string is replaced
        /// by an array of kept bytes and spacing. Otherwise the operator's original bytes are
        /// copied unchanged. The replacement is always written with TJ, whatever operatorType was,
        /// because an array operand is needed to carry the spacing.
        /// </summary>
        protected internal override void LoadConfig(PdfGraphicsState state, ConnectionTable table, PdfCosString text, PdfContentStreamOperatorType operatorType)
        {
            PdfCosArray redactedArray = RedactTextString(state, table, text, 0);

            if (redactedArray != null)
            {
                // Writes the array operand to the output ahead of the TJ operator.
                DockingPaneHelper writer = new DockingPaneHelper(0, outputStream, new PathInvoker(), false);
                redactedArray.ChangeToolbox(writer, 0);
                ControlSerializer.AddToolbar(outputStream, "TJ\n");
            }
            else
            {
                this.currentUserData.CheckView.Position = operatorStartIndex;

                long remaining = operatorEndIndex - operatorStartIndex;

                while (remaining > 0)
                {
                    int count = (int)Math.Min(remaining, copyBuffer.Length);
                    count = this.currentUserData.CheckView.Read(copyBuffer, 0, count);
                    outputStream.Write(copyBuffer, 0, count);
                    remaining -= count;
                }
            }
        }

        /// <summary>
        /// Rebuilds a TJ array. Each string is redacted on its own, numbers and other elements are
        /// kept as they are, and the last number seen is passed as the offset of the strings after
        /// it. A newline is written first so the rewritten operator starts on its own line.
        /// </summary>
        private void WriteTextArray(PdfGraphicsState state, ConnectionTable table, PdfCosArray textArray)
        {
            ControlSerializer.AddToolbar(outputStream, "\n");

            PdfCosArray newArray = new PdfCosArray();
            double adjustment = 0;

            for (int i = 0; i < textArray.Length; i++)
            {
                PdfCosString text = textArray[i] as PdfCosString;

                if (text != null)
                {
                    // For [(ab) -120 (cd)], the string cd is processed with offset -120. The value
                    // is not reset after a string, so later strings with no number before them get
                    // the same offset.
                    PdfCosArray redacted = RedactTextString(state, table, text, adjustment);

                    if (redacted != null)
                    {
                        for (int j = 0; j < redacted.Length; j++)
                        {
                            newArray.Add(redacted[j]);
                        }
                    }
                    else
                    {
                        // Strings with no redacted glyph keep their original object.
                        newArray.Add(text);
                    }
                }
                else
                {
                    newArray.Add(textArray[i]);

                    PdfCosNumber number = textArray[i] as PdfCosNumber;

                    if (number != null)
                    {
                        adjustment = number.Value;
                    }
                }
            }

            DockingPaneHelper writer = new DockingPaneHelper(0, outputStream, new PathInvoker(), false);
            newArray.ChangeToolbox(writer, 0);
            ControlSerializer.AddToolbar(outputStream, "TJ\n");
        }

        /// <summary>
        /// Returns a replacement array for one string, or null in three cases: the font has no
        /// decoder in the table, the font has no metrics in the table, or no glyph lies in a text
        /// area. Callers treat null as keeping the original.
        /// </summary>
        private PdfCosArray RedactTextString(PdfGraphicsState state, ConnectionTable table, PdfCosString text, double offset)
        {
            PdfCosArray result = null;

            byte[] bytes = text.BinaryValue;
            ProjectHelper redactionTable = table as ProjectHelper;

            if (table.FormatClient.ContainsKey(state.FontDictionary))
            {
                FontTextDecoder fontDecoder = table.FormatClient[state.FontDictionary];
                // Decodes the string bytes into glyphs; their codes and byte counts are used later
                // to rebuild the kept bytes.
                List<PdfTextGlyph> glyphs = fontDecoder.DisconnectServer(bytes);

                for (int i = 0; i < glyphs.Count; i++)
                {
                    // Each glyph's first corner X is set to the offset before positions are worked
                    // out.
                    glyphs[i].GlyphCorners[0].X = offset;
                }

                // Combines the CTM with the text matrix; the Y scale of the result turns the font
                // size into the transformed size used for spacing.
                PdfMatrix matrix = new PdfMatrix(state.CTM);
                matrix.Multiply(state.Tm);
                PdfPoint scale = matrix.OpenStream();
                PdfTextFragment fragment = new PdfTextFragment();
                fragment.FontSize = state.FontSize;
                fragment.TransformedFontSize = state.FontSize * scale.Y;
                fragment.Glyphs = new PdfTextGlyphCollection(glyphs);

                if (table.NavigateQueue.ContainsKey(state.FontDictionary))
                {
                    PdfFontMetrics fontMetrics = table.NavigateQueue[state.FontDictionary];
                    // Called before the area tests, which read each glyph's corners and width.
                    FindAction(fragment, state, fontMetrics, null);

                    // Glyphs with code 0 and text of one space are removed from the fragment. The
                    // loop walks backwards so removals do not shift indices still to be visited.
                    for (int k = (fragment.Glyphs.Count - 1); k >= 0; k--)
                    {
                        if (fragment.Glyphs[k].DetachAspect == 0 && fragment.Glyphs[k].Text == " ")
                        {
                            fragment.Glyphs.AddToolbar(k);
                        }
                    }

                    // Redacted glyphs are collected as flat pairs of start index and length; hits
                    // on glyphs 2, 3, 4 and 7 give [2, 3, 7, 1].
                    List<int> ranges = new List<int>();

                    for (int glyphIndex = 0; glyphIndex < glyphs.Count; glyphIndex++)
                    {
                        for (int rectIndex = 0; rectIndex < redactionTable.BuildDatabase.Count; rectIndex++)
                        {
                            // Only areas whose type includes Text are tested.
                            if ((redactionTable.ResolveReference[rectIndex] & PdfContentRedactType.Text) != 0)
                            {
                                // The partial flag chooses which of the two overlap tests decides
                                // a hit for this area.
                                bool isRedacted = (redactionTable.DeployFile[rectIndex] && FormConverter.DetachAspect(redactionTable.BuildDatabase[rectIndex], glyphs[glyphIndex].GlyphCorners)) ||
                                                  (!redactionTable.DeployFile[rectIndex] && FormConverter.CheckView(redactionTable.BuildDatabase[rectIndex], glyphs[glyphIndex].GlyphCorners));

                                if (isRedacted)
                                {
                                    // Each hit breaks out of the area loop, so a glyph counts once
                                    // even when several areas cover it.
                                    if (ranges.Count == 0)
                                    {
                                        ranges.Add(glyphIndex);
                                        ranges.Add(1);

                                        break;
                                    }

                                    int rangeCount = ranges.Count;

                                    // A hit directly after the last range extends that range;
                                    // otherwise a new pair starts.
                                    if ((ranges[rangeCount - 2] + ranges[rangeCount - 1]) == glyphIndex)
                                    {
                                        ranges[rangeCount - 1] = ranges[rangeCount - 1] + 1;

                                        break;
                                    }

                                    ranges.Add(glyphIndex);
                                    ranges.Add(1);

                                    break;
                                }
                            }
                        }
                    }

                    // The output alternates kept bytes and negative spacing. For each range it
                    // holds the glyphs kept since the previous range, then one number for the
                    // width removed.
                    if (ranges.Count > 0)
                    {
                        result = new PdfCosArray();

                        PdfCosString textString = null;
                        List<byte> byteList = new List<byte>();
                        double width = 0;
                        int start = 0;

                        for (int rangeIndex = 0; rangeIndex < ranges.Count; rangeIndex = rangeIndex + 2)
                        {
                            int rangeStart = ranges[rangeIndex];
                            int rangeLength = ranges[rangeIndex + 1];

                            byteList.Clear();

                            for (int g = start; g < rangeStart; g++)
                            {
                                // Rebuilds each glyph's bytes from its code, high byte first; a
                                // 2-byte code 0x4142 yields 0x41, then 0x42.
                                int shift = (glyphs[g].GenerateBitmap - 1) * 8;

                                for (int b = 0; b < glyphs[g].GenerateBitmap; b++)
                                {
                                    byteList.Add((byte)((glyphs[g].DetachAspect >> shift) & 0xFF));
                                    shift -= 8;
                                }
                            }

                            // No string is added when there is nothing to keep, for example when
                            // the first range starts at glyph 0.
                            if (byteList.Count > 0)
                            {
                                textString = new PdfCosString();
                                textString.BinaryValue = byteList.ToArray();
                                result.Add(textString);
                            }

                            width = 0;

                            for (int g = rangeStart; g < (rangeStart + rangeLength); g++)
                            {
                                width += glyphs[g].Width;
                            }

                            // A range whose total width is zero adds no number.
                            if (width > 0)
                            {
                                // In a TJ array a negative number moves the following text forward
                                // by thousandths of the font size, so later glyphs move past the
                                // gap the removed ones leave. For example, width 6 at transformed
                                // size 12 gives -500.
                                PdfCosNumber spacing = new PdfCosNumber((-width * 1000) / fragment.TransformedFontSize);
                                result.Add(spacing);
                            }

                            start = rangeStart + rangeLength;
                        }

                        width = 0;

                        byteList.Clear();

                        // Bytes of the glyphs after the last range form the closing string.
                        for (int g = start; g < glyphs.Count; g++)
                        {
                            int shift = (glyphs[g].GenerateBitmap - 1) * 8;

                            for (int b = 0; b < glyphs[g].GenerateBitmap; b++)
                            {
                                byteList.Add((byte)((glyphs[g].DetachAspect >> shift) & 0xFF));
                                shift -= 8;
                            }
                        }

                        if (byteList.Count > 0)
                        {
                            textString = new PdfCosString();
                            textString.BinaryValue = byteList.ToArray();
                            result.Add(textString);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Finds the part of the image covered by each Image-type area, changes those pixels in the
        /// decoded image and re-encodes the stream in place. The image is decoded at most once, on
        /// the first area that overlaps it.
        /// </summary>
        private void RedactImage(PdfGraphicsState state, ProjectHelper table, PdfCosStream imageStream)
        {
            // Corners of the unit square, which the CTM maps onto where the image sits on the
            // page.
            PdfPoint[] corners = new PdfPoint[]
            {
                new PdfPoint(0, 0),
                new PdfPoint(1, 0),
                new PdfPoint(1, 1),
                new PdfPoint(0, 1),
            };

            state.CTM.TransformPoints(corners);

            PdfVisualImage image = null;

            for (int rectIndex = 0; rectIndex < table.BuildDatabase.Count; rectIndex++)
            {
                if ((table.ResolveReference[rectIndex] & PdfContentRedactType.Image) != 0)
                {
                    // Clips the image outline against the area; a null or empty result means no
                    // overlap.
                    PdfPoint[] area = table.BuildDatabase[rectIndex].ConvertRectangleToPoly(corners);

                    if (area != null && area.Length > 0)
                    {
                        // Brings the overlap back to unit-square coordinates so it can be scaled
                        // to pixels.
                        state.CTM.InverseTransformPoints(area);

                        if (image == null)
                        {
                            image = PdfImageDecoder.Decode(imageStream, true);

                            // For JPEG 2000 images the method returns before any change, leaving
                            // the stream as it was.
                            if (image.ImageFormat == PdfVisualImageFormat.Jpeg2000)
                            {
                                return;
                            }
                        }

                        // Bounds start inverted so the first point sets them.
                        int minY = image.Height - 1;
                        int maxY = 0;
                        int minX = image.Width - 1;
                        int maxX = 0;

                        for (int i = 0; i < area.Length; i++)
                        {
                            // Scales to pixel indices with rounding and clamps to the image. Y is
                            // flipped because unit-square y grows upward while rows count from the
                            // top. With height 101, y 0.8 gives (0.2*100)+0.5, truncated to row
                            // 20.
                            area[i].X = (int)((area[i].X * (image.Width - 1)) + 0.5);
                            area[i].X = area[i].X < 0 ? 0 : area[i].X > (image.Width - 1) ? (image.Width - 1) : area[i].X;

                            area[i].Y = (int)(((1 - area[i].Y) * (image.Height - 1)) + 0.5);
                            area[i].Y = area[i].Y < 0 ? 0 : area[i].Y > (image.Height - 1) ? (image.Height - 1) : area[i].Y;

                            if (area[i].X < minX)
                            {
                                minX = (int)area[i].X;
                            }

                            if (area[i].X > maxX)
                            {
                                maxX = (int)area[i].X;
                            }

                            if (area[i].Y < minY)
                            {
                                minY = (int)area[i].Y;
                            }

                            if (area[i].Y > maxY)
                            {
                                maxY = (int)area[i].Y;
                            }
                        }

                        // Four points whose diagonals have equal X and Y extents are handled as a
                        // box through the bounding rectangle; a box covering every pixel uses the
                        // whole-image call.
                        if (area.Length == 4 &&
                            Math.Abs(area[0].X - area[2].X) == Math.Abs(area[1].X - area[3].X) &&
                            Math.Abs(area[0].Y - area[2].Y) == Math.Abs(area[1].Y - area[3].Y))
                        {
                            if (minX == 0 && maxX == (image.Width - 1) && minY == 0 && maxY == (image.Height - 1))
                            {
                                image.DeployFile();
                            }
                            else
                            {
                                image.IncreaseClient(minX, minY, maxX, maxY);
                            }
                        }
                        else
                        {
                            // Other polygons are filled by scanlines, with one slot per row of the
                            // bounding box, each holding the X values set by the edges that cross
                            // it.
                            int[][] rows = new int[maxY - minY + 1][];

                            for (int k = 0; k < area.Length - 1; k++)
                            {
                                ScanEdge((int)area[k].X, (int)area[k].Y, (int)area[k + 1].X, (int)area[k + 1].Y, rows, minY);
                            }

                            // The closing edge from the last point back to the first completes the
                            // outline.
                            ScanEdge((int)area[area.Length - 1].X, (int)area[area.Length - 1].Y, (int)area[0].X, (int)area[0].Y, rows, minY);

                            for (int row = 0; row < rows.Length; row++)
                            {
                                // Rows that no edge reached stay null and are skipped; a row
                                // reached only once keeps -1 as its second X.
                                if (rows[row] != null)
                                {
                                    image.ConnectRegistry(rows[row][0], rows[row][1], (row + minY));
                                }
                            }
                        }
                    }
                }
            }

            if (image != null)
            {
                // Re-encodes only when an image was decoded. One-bit-per-pixel images that used a
                // CCITT filter (CCF is the short inline-image name) are re-encoded as CCITT; all
                // others are re-encoded as Flate.
                if ((image.BitsPerComponent * image.ColorSpace.ColorComponentCount) == 1)
                {
                    string filter = imageStream.EditComponent("/Filter", "");

                    if (filter.IndexOf("CCITT") != -1 || filter.IndexOf("CCF") != -1)
                    {
                        CcittEncoder encoder = new CcittEncoder(image.Width, image.Height, image.ImageStream);
                        imageStream.InternalStream = encoder.Encode();
                        imageStream[PdfNames.Filter] = PdfNames.CCITTFaxDecode;
                        PdfCosDictionary decodeParms = imageStream[PdfNames.DecodeParms] as PdfCosDictionary;

                        if (decodeParms == null)
                        {
                            decodeParms = new PdfCosDictionary();
                            imageStream[PdfNames.DecodeParms] = decodeParms;
                        }

                        // BlackIs1 is set and any Predictor entry is cleared for the new encoding.
                        decodeParms[PdfNames.BlackIs1] = PdfCosBoolean.True;
                        decodeParms[PdfNames.Predictor] = null;
                    }
                    else
                    {
                        imageStream.InternalStream = SymbolInvoker.CopyMenuItem(image.ImageStream);
                        imageStream[PdfNames.Filter] = PdfNames.FlateDecode;
                        // The old decode parameters are cleared along with the filter change.
                        imageStream[PdfNames.DecodeParms] = null;
                    }
                }
                else
                {
                    imageStream.InternalStream = SymbolInvoker.CopyMenuItem(image.ImageStream);
                    imageStream[PdfNames.Filter] = PdfNames.FlateDecode;
                    imageStream[PdfNames.DecodeParms] = null;
                }
            }
        }

        /// <summary>
        /// Rasterizes one polygon edge into the row table. For each row the edge crosses, the first
        /// edge to arrive stores its X in slot 0 and marks slot 1 with -1, and any later edge
        /// overwrites slot 1. Rows y1 through y2-1 are written; the end row is left to the next
        /// edge.
        /// </summary>
        private void ScanEdge(int x1, int y1, int x2, int y2, int[][] rows, int firstRow)
        {
            // Endpoints are swapped so the edge runs in increasing row order.
            if (y1 > y2)
            {
                int temp = y1;
                y1 = y2;
                y2 = temp;
                temp = x1;
                x1 = x2;
                x2 = temp;
            }

            int steps;
            int dx = x2 - x1;
            int step = (dx > 0) ? 1 : -1;
            int dy = y2 - y1;

            // After the swap dy is never negative, so this is a horizontal edge: only the start X
            // is recorded, at its row.
            if (dy <= 0)
            {
                if (rows[y2 - firstRow] == null)
                {
                    rows[y2 - firstRow] = new int[2];
                    rows[y2 - firstRow][0] = x1;
                    rows[y2 - firstRow][1] = -1;
                }
                else
                {
                    rows[y2 - firstRow][1] = x1;
                }

                return;
            }

            int absDx = Math.Abs(dx);

            // Vertical edge: the same X is written on every row.
            if (absDx == 0)
            {
                steps = dy;

                while (steps > 0)
                {
                    if (rows[y1 - firstRow + dy - steps] == null)
                    {
                        rows[y1 - firstRow + dy - steps] = new int[2];
                        rows[y1 - firstRow + dy - steps][0] = x1;
                        rows[y1 - firstRow + dy - steps][1] = -1;
                    }
                    else
                    {
                        rows[y1 - firstRow + dy - steps][1] = x1;
                    }

                    steps--;
                }
            }
            else if (absDx == dy)
            {
                steps = dy;

                while (steps > 0)
                {
                    if (rows[y1 - firstRow + dy - steps] == null)
                    {
                        rows[y1 - firstRow + dy - steps] = new int[2];
                        rows[y1 - firstRow + dy - steps][0] = x1;
                        rows[y1 - firstRow + dy - steps][1] = -1;
                    }
                    else
                    {
                        rows[y1 - firstRow + dy - steps][1] = x1;
                    }

                    x1 += step;

                    steps--;
                }
            }
            else if (dy > absDx)
            {
                int error;

                if (dx >= 0)
                {
                    error = 0;
                }
                else
                {
                    // For leftward edges the error starts at 1 - dy, which delays the X steps
                    // compared with rightward edges.
                    error = -dy + 1;
                }

                steps = dy;

                while (steps > 0)
                {
                    if (rows[y1 - firstRow + dy - steps] == null)
                    {
                        rows[y1 - firstRow + dy - steps] = new int[2];
                        rows[y1 - firstRow + dy - steps][0] = x1;
                        rows[y1 - firstRow + dy - steps][1] = -1;
                    }
                    else
                    {
                        rows[y1 - firstRow + dy - steps][1] = x1;
                    }

                    if ((error = error + absDx) > 0)
                    {
                        x1 += step;
                        error = error - dy;
                    }

                    steps--;
                }
            }
            else
            {
                int wholeStep = (absDx / dy) * step;
                int remainder = absDx % dy;
                int error;

                if (dx >= 0)
                {
                    error = 0;
                }
                else
                {
                    error = -dy + 1;
                }

                steps = dy;

                while (steps > 0)
                {
                    if (rows[y1 - firstRow + dy - steps] == null)
                    {
                        rows[y1 - firstRow + dy - steps] = new int[2];
                        rows[y1 - firstRow + dy - steps][0] = x1;
                        rows[y1 - firstRow + dy - steps][1] = -1;
                    }
                    else
                    {
                        rows[y1 - firstRow + dy - steps][1] = x1;
                    }

                    x1 += wholeStep;

                    if ((error = error + remainder) > 0)
                    {
                        x1 += step;
                        error = error - dy;
                    }

                    steps--;
                }
            }
        }

        /// <summary>
        /// Rewrites a form XObject's content with a nested instance and stores the result back in
        /// the form stream, Flate-compressed.
        /// </summary>
        private void RedactForm(PdfGraphicsState state, ProjectHelper table, PdfCosStream formStream)
        {
            PdfCosArray matrixArray = formStream[PdfNames.Matrix] as PdfCosArray;

            // The form matrix is applied to a new state built from the caller's, so the caller's
            // CTM is left as it was.
            if (matrixArray != null)
            {
                PdfMatrix matrix = new PdfMatrix(matrixArray.LoadConfig());
                state = new PdfGraphicsState(state);
                state.CTM.Multiply(matrix);
            }

            ServerInvoker invoker = new ServerInvoker(state);

            // The nested table is built on the form's dictionary and gets the same areas, types
            // and flags appended in the same order, which keeps the three lists aligned.
            ProjectHelper formTable = new ProjectHelper(formStream);
            formTable.BuildDatabase.AddRange(table.BuildDatabase);
            formTable.ResolveReference.AddRange(table.ResolveReference);
            formTable.DeployFile.AddRange(table.DeployFile);

            invoker.Context = formTable;
            invoker.RegisterFile = new PdfBlockStream();
            // Parsing drives HandleOperator for the form's operators, writing to the fresh stream,
            // which is rewound before it is read.
            invoker.ParseContent(formStream.DecodedStream, true, true);
            invoker.RegisterFile.Position = 0;

            formStream[PdfNames.Filter] = PdfNames.FlateDecode;
            formStream.InternalStream = SymbolInvoker.CopyMenuItem(invoker.RegisterFile);
        }
    }
}
