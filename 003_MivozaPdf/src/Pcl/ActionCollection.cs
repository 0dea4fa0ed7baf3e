/*
 * Copies out of a page content stream only the operators that lie inside one named optional
 * content group, and records which page resources those operators name. HandleOperator is called
 * once per parsed operator. For every operator it keeps a graphics state stack and an open-text
 * flag up to date, and it keeps a nesting depth that is above zero only inside the selected group.
 * When the outermost matching /OC block opens, the enclosing graphics and text state is written
 * first so the copied operators draw as they did in place; the closing EMC then writes the
 * matching ET and Q operators. Named resources are gathered into per-category dictionaries linked
 * under one resources dictionary, exposed through ResolveDevice.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Operators;
using System;
using System.Collections.Generic;
using System.IO;

namespace Mivoza.Pdf.Pcl
{
    /// <summary>
    /// The content collection.
    /// </summary>
    internal class ActionCollection : PdfContentParser
    {
        #region ActionCollection

        //----------------------------------------------------------


        /// <summary>
        /// Initializes a new instance of the ActionCollection class.
        /// </summary>
        internal ActionCollection()
            : this(new PdfGraphicsState())
        {
            
        }

        //----------------------------------------------------------

        /// <summary>
        /// Initializes a new instance of the ActionCollection class.
        /// </summary>
        internal ActionCollection(PdfGraphicsState currentUserData)
            : base(currentUserData)
        {
            // Output stream for the extracted content; everything copied while the nesting depth
            // is above zero is written here.
            this.cancelCount = new PdfBlockStream();
            // Operands and inline image dictionaries are serialized through this helper, which is
            // bound to the stream created above; assigning ExitLine later replaces cancelCount but
            // not the stream held here.
            this.variableMap = new DockingPaneHelper(0, this.cancelCount, new PathInvoker(), false);
            // Depth zero means the parser is outside the selected group, so nothing is copied
            // until a matching BDC raises it.
            this.activeUri = 0;
            // Set between BT and ET, so a group opened inside a text object can reopen the text
            // object and later close it.
            this.managerEnabled = false;
            
            // One dictionary per resource category, filled as operators name resources, so the
            // output can carry the resources its content refers to.
            this.dataAvailable = new PdfCosDictionary();
            this.cancelLength = new PdfCosDictionary();
            this.activeLock = new PdfCosDictionary();
            this.messageLength = new PdfCosDictionary();
            this.rootCategory = new PdfCosDictionary();
            this.lastKeywords = new PdfCosDictionary();
            this.handlerToken = new PdfCosDictionary();
            this.rootWrapper = new PdfCosDictionary();
            // Each category dictionary is stored under its standard resource key, which makes
            // rootWrapper the resources dictionary for the extracted content.
            this.rootWrapper[PdfNames.XObject] = this.dataAvailable;
            this.rootWrapper[PdfNames.Font] = this.cancelLength;
            this.rootWrapper[PdfNames.ColorSpace] = this.activeLock;         
            this.rootWrapper[PdfNames.ExtGState] = this.messageLength;          
            this.rootWrapper[PdfNames.Shading] = this.rootCategory;
            this.rootWrapper[PdfNames.Pattern] = this.lastKeywords;
            this.rootWrapper[PdfNames.Properties] = this.handlerToken;
        }

        //----------------------------------------------------------

        #endregion
                                 
        #region Properties...

        //-----------------------------------------------------------------------

        /// <summary>
        /// Gets or sets the name of the optional content group to extract.
        /// </summary>
        internal string DeployGroup { get { return this.urlSet; } set { this.urlSet = value; } }

        //----------------------------------------------------------   

        /// <summary>
        /// Gets or sets the output stream.
        /// </summary>
        internal PdfBlockStream ExitLine { get { return this.cancelCount; } set { this.cancelCount = value; } }

        //----------------------------------------------------------

        /// <summary>
        /// Gets or sets the root wrapper.
        /// </summary>
        internal PdfCosDictionary ResolveDevice { get { return this.rootWrapper; } set { this.rootWrapper = value; } }

        //----------------------------------------------------------

        #endregion

        #region HandleOperator(...)

        //------------------------------------------------------------------------------

        /// <summary>
        /// Activated when an operator encountered.
        /// </summary>
        /// <param name="op">Operator.</param>
        /// <param name="doubleOperands">Double operands.</param>
        /// <param name="objectOperands">Object operands.</param>
        public override void HandleOperator(PdfContentStreamOperatorType op, double[] doubleOperands, List<PdfCosObject> objectOperands)
        {
            // The if chain updates parser state and records used resources for each operator kind.
            // The block at the end copies the operator with its operands whenever the depth is
            // above zero. doubleOperands[0] holds the count of numeric operands, which start at
            // index 1; for "0 0 1 rg" the array is [3, 0, 0, 1].
            if (op == PdfContentStreamOperatorType.SaveGraphicsState)
            {
                PdfGraphicsState currGS = this.graphicsState.Peek();

                // Pushing a copy of the current state lets operators up to the matching Q change
                // it without altering the saved one.
                this.graphicsState.Push(new PdfGraphicsState(currGS));
            }
            else if (op == PdfContentStreamOperatorType.RestoreGraphicsState)
            {
                // Popping drops every change made since the matching q; the popped state itself is
                // not needed.
                PdfGraphicsState currGS = this.graphicsState.Pop();
            }
            else if (op == PdfContentStreamOperatorType.ConcatenateMatrix)
            {
                PdfGraphicsState currGS = this.graphicsState.Peek();

                // The CTM is tracked even outside the group because BuildDomain replays it when a
                // matching group opens.
                this.HandleConcatenateMatrix(currGS, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetLineWidth)
            {
                PdfGraphicsState currGS = this.graphicsState.Peek();

                // Line width, cap and join are tracked for the same reason: they are part of the
                // state replayed at the start of a group.
                this.HandleSetLineWidth(currGS, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetLineCap)
            {
                PdfGraphicsState currGS = this.graphicsState.Peek();

                this.HandleSetLineCap(currGS, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetLineJoin)
            {
                PdfGraphicsState currGS = this.graphicsState.Peek();

                this.HandleSetLineJoin(currGS, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.DisplayXObject)
            {
                // XObjects are recorded only while inside the group, the only time their Do
                // operator is copied.
                if (this.activeUri > 0)
                {
                    PdfCosName xObjectName = objectOperands[0] as PdfCosName;
                    PdfCosStream xObject = this.FindXObjectInResources(this.context as PdfCosDictionary, xObjectName);

                    if (xObject != null)
                    {
                        // The entry is keyed by the name used in the stream, so the copied Do
                        // still resolves against rootWrapper.
                        this.dataAvailable[xObjectName] = xObject;
                    }
                }
            }
            else if (op == PdfContentStreamOperatorType.BeginText)
            {
                PdfGraphicsState currGS = this.graphicsState.Peek();

                // A group that opens before the matching ET uses this flag to emit BT and the text
                // state ahead of the copied text operators.
                this.managerEnabled = true;

                // The text matrix starts as a copy of the CTM rather than identity, and this value
                // is what a later replay writes with Tm.
                currGS.Tm = new PdfMatrix(currGS.CTM);
            }
            else if (op == PdfContentStreamOperatorType.EndText)
            {
                // Clearing the flag keeps the closing EMC from writing a second ET.
                this.managerEnabled = false;
            }
            else if (op == PdfContentStreamOperatorType.SetTextRendering)
            {
                PdfGraphicsState currGS = this.graphicsState.Peek();

                // The rendering mode is tracked so a replay can write it with Tr.
                this.HandleSetTextRendering(currGS, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetTextMatrix)
            {
                PdfGraphicsState currGS = this.graphicsState.Peek();

                // The text position operators keep Tm current, so a group opened mid-text can
                // place its text where it stood.
                this.HandleSetTextMatrix(currGS, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.MoveStartNextTextLine)
            {
                PdfGraphicsState currGS = this.graphicsState.Peek();

                this.HandleMoveStartNextTextLine(currGS);
            }
            else if (op == PdfContentStreamOperatorType.MoveTextPosition)
            {
                PdfGraphicsState currGS = this.graphicsState.Peek();

                this.HandleMoveTextPosition(currGS, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.MoveTextPositionSetLeading)
            {
                PdfGraphicsState currGS = this.graphicsState.Peek();

                this.HandleMoveTextPositionSetLeading(currGS, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetTextFontAndSize)
            {
                // Fonts are recorded for every Tf, inside or outside the group. The name and size
                // stay in the state so a group opened later can replay the Tf.
                PdfGraphicsState currGS = this.graphicsState.Peek();

                // font operand
                PdfCosName fontName = objectOperands[0] as PdfCosName;

                // find font in resources specified
                PdfCosDictionary fontDict = this.FindFontInResources(this.context as PdfCosDictionary, fontName);

                // if font found mark it as used, so it can be included in further serialization as selected page resources
                if (fontDict != null)
                {
                    this.cancelLength[fontName] = fontDict;
                }

                // font size operand
                currGS.FontSize = doubleOperands[1];

                // set current font ID...
                currGS.FontDictionaryID = fontName.Value;
            }
            else if (op == PdfContentStreamOperatorType.SetGraphicsState)
            {
                // object operand
                PdfCosName gsName = objectOperands[0] as PdfCosName;

                // find extGState in resources
                PdfCosDictionary extGS = this.FindExtGStateInResources(this.context as PdfCosDictionary, gsName);

                // if ExtGState found mark it as used, so it can be included in further serialization as selected page resources
                if (extGS != null)
                {
                    this.messageLength[gsName] = extGS;
                }
            }
            else if (op == PdfContentStreamOperatorType.SetStrokeColorSpace)
            {
                PdfGraphicsState currGS = this.graphicsState.Peek();

                // The handler resolves the color space. The name is also stored so BuildDomain can
                // write it back by name.
                this.HandleSetStrokeColorSpace(currGS, this.context as PdfCosDictionary, objectOperands[0] as PdfCosName);

                PdfCosName stroleColorSpace = objectOperands[0] as PdfCosName;

                currGS.StrokeColorSpaceID = stroleColorSpace.Value;

                // The three device color spaces need no resource entry, so only other names are
                // looked up and recorded.
                if (stroleColorSpace.Value != "/DeviceRGB" && stroleColorSpace.Value != "/DeviceCMYK" && stroleColorSpace.Value != "/DeviceGray")
                {
                    PdfCosObject sc = this.FindColorSpaceInResources(this.context as PdfCosDictionary, stroleColorSpace);

                    if (sc != null)
                    {
                        this.activeLock[stroleColorSpace] = sc;
                    }
                }
            }
            else if (op == PdfContentStreamOperatorType.SetFillColorSpace)
            {
                PdfGraphicsState currGS = this.graphicsState.Peek();

                this.HandleSetFillColorSpace(currGS, this.context as PdfCosDictionary, objectOperands[0] as PdfCosName);

                PdfCosName fillColorSpace = objectOperands[0] as PdfCosName;

                currGS.FillColorSpaceID = fillColorSpace.Value;

                // Same rule as for the stroke color space: only names other than the device color
                // spaces get a resource entry.
                if (fillColorSpace.Value != "/DeviceRGB" && fillColorSpace.Value != "/DeviceCMYK" && fillColorSpace.Value != "/DeviceGray")
                {
                    PdfCosObject fc = this.FindColorSpaceInResources(this.context as PdfCosDictionary, fillColorSpace);

                    if (fc != null)
                    {
                        this.activeLock[fillColorSpace] = fc;
                    }
                }
            }
            else if (op == PdfContentStreamOperatorType.SetShading)
            {
                // Like XObjects, shadings are recorded only inside the group, where the sh
                // operator is copied.
                if (this.activeUri > 0)
                {
                    // shading name operand
                    PdfCosName shadingName = objectOperands[0] as PdfCosName;

                    // find shading in resources
                    PdfCosDictionary shading = this.FindShadingInResources(this.context as PdfCosDictionary, shadingName);

                    // if shading found mark it as used, so it can be included in further serialization as selected page resources
                    if (shading != null)
                    {
                        this.rootCategory[shadingName] = shading;
                    }
                }
            }
            else if (op == PdfContentStreamOperatorType.BeginImage)
            {
                // image dictionary
                PdfCosDictionary imageDict = this.currentUserData.CopyMenuItem(this.workBuffer, 0, 0);

                // The image dictionary has already been read from the parser's buffer. Inside the
                // group it is written between BI and ID so the copied image keeps its parameters.
                if (this.activeUri > 0)
                {
                    ControlSerializer.AddToolbar(this.cancelCount, "\nBI\n");
                    imageDict.RebuildToolbar(this.variableMap, 0);
                    ControlSerializer.AddToolbar(this.cancelCount, "\nID");
                }

                // The one byte after ID separates the operator from the image data and is copied
                // as it is.
                int currByte = this.currentUserData.CheckView.ReadByte();

                if (this.activeUri > 0)
                {
                    this.cancelCount.WriteByte((byte)currByte);
                }

                // A CR LF pair counts as one separator, so the LF is consumed as well and the data
                // starts after it.
                if (currByte == 13 && this.currentUserData.CheckView.Peek() == 10)
                {
                    currByte = this.currentUserData.CheckView.ReadByte();

                    if (this.activeUri > 0)
                    {
                        this.cancelCount.WriteByte((byte)currByte);
                    }
                }

                // A length of zero means the size is unknown, and the end marker is then found by
                // scanning alone.
                long dataLength = 0;

                int width = imageDict.RegisterMemory(PdfNames.W, 0);
                int height = imageDict.RegisterMemory(PdfNames.H, 0);
                int bitsPerComponent = imageDict.RegisterMemory("/BPC", 0);
                // "/Mask" is the second argument here, so a result of "/Mask" is handled by the
                // 1-bit branch the same way as "/Gray".
                string colorSpaceName = imageDict.EditComponent("/CS", "/Mask");

                // A size is computed only for the abbreviated keys and color space names below;
                // any other bit depth or color space name leaves dataLength at zero.
                if (width > 0 && height > 0 && bitsPerComponent != 0)
                {
                    if (bitsPerComponent == 8)
                    {
                        switch (colorSpaceName)
                        {
                            case "/RGB":
                                // Example: W 10, H 2, BPC 8 and /RGB give 10 * 2 * 3 = 60 bytes.
                                // The long cast keeps large images from overflowing int.
                                dataLength = (long)width * height * 3;
                                break;
                            case "/CMYK":
                                dataLength = (long)width * height * 4;
                                break;
                            case "/Gray":
                                dataLength = (long)width * height;
                                break;
                        }
                    }

                    if (bitsPerComponent == 1)
                    {
                        if (colorSpaceName == "/Gray" || colorSpaceName == "/Mask")
                        {
                            // Each row is padded to whole bytes. W 10, H 2 gives (10 + 7) / 8 = 2
                            // bytes per row, 4 bytes in all.
                            dataLength = ((long)width + 7) / 8 * height;
                        }
                    }
                }

                if (dataLength > 0)
                {
                    // The buffer holds at most 4096 bytes, so large images are copied in chunks
                    // rather than read whole.
                    byte[] imageData = new byte[(int)Math.Min(dataLength, 4096L)];
                    long remaining = dataLength;

                    while (remaining > 0)
                    {
                        int count = this.currentUserData.CheckView.Read(imageData, 0, (int)Math.Min(remaining, (long)imageData.Length));

                        // A read that returns nothing ends the copy early, so a truncated stream
                        // cannot keep the loop running.
                        if (count <= 0)
                        {
                            break;
                        }

                        if (this.activeUri > 0)
                        {
                            this.cancelCount.Write(imageData, 0, count);
                        }

                        remaining -= count;
                    }
                }
                else
                {
                    // With no known size, one byte is read to start the scan below.
                    currByte = this.currentUserData.CheckView.ReadByte();

                    if (this.activeUri > 0)
                    {
                        this.cancelCount.WriteByte((byte)currByte);
                    }
                }

                // Holds the byte read before the current one, so the end test can check what came
                // before E.
                int previousByte = 0;

                // Scans for the EI end marker, where 69 and 73 are the ASCII codes of E and I.
                // Every byte read is copied while inside the group.
                while (currByte != -1)
                {
                    if (currByte == 69)
                    {
                        currByte = this.currentUserData.CheckView.ReadByte();

                        if (this.activeUri > 0)
                        {
                            this.cancelCount.WriteByte((byte)currByte);
                        }

                        if (currByte == 73)
                        {
                            if (AspectContext.DisconnectServer(this.currentUserData.CheckView.Peek()))
                            {
                                if (AspectContext.DisconnectServer(previousByte) || previousByte == 62 || previousByte == 126)
                                {
                                    if (this.activeUri > 0)
                                    {
                                        // A newline separates EI from the next copied operator.
                                        // The following byte was only peeked, so it is left for
                                        // the parser.
                                        this.cancelCount.WriteByte((byte)10);
                                    }

                                    break;
                                }
                            }
                        }
                    }

                    previousByte = currByte;

                    currByte = this.currentUserData.CheckView.ReadByte();

                    if (this.activeUri > 0)
                    {
                        this.cancelCount.WriteByte((byte)currByte);
                    }
                }
            }
            else if (op == PdfContentStreamOperatorType.SetStrokeColor)
            {
                PdfGraphicsState currGS = this.graphicsState.Peek();

                this.HandleSetStrokeColor(currGS, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetStrokeColorN)
            {
                PdfGraphicsState currGS = this.graphicsState.Peek();

                // SCN shares the numeric handling with SC. A name operand, when present, selects a
                // pattern, which is recorded and remembered for replay.
                this.HandleSetStrokeColor(currGS, doubleOperands);

                if (objectOperands.Count > 0)
                {
                    // pattern name parameter...
                    PdfCosName patternName = objectOperands[0] as PdfCosName;

                    // find pattern in resources...
                    PdfCosDictionary extGS = this.FindPatternInResources(this.context as PdfCosDictionary, patternName);

                    // if pattern found mark it as used, so it can be included in further serialization as selected page resources.
                    if (extGS != null)
                    {
                        this.lastKeywords[patternName] = extGS;
                    }

                    // BuildDomain writes this pattern name back when it replays a pattern stroke
                    // color.
                    currGS.StrokePatternColorID = patternName.Value;
                }
            }
            else if (op == PdfContentStreamOperatorType.SetFillColor)
            {
                PdfGraphicsState currGS = this.graphicsState.Peek();

                this.HandleSetFillColor(currGS, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetFillColorN)
            {
                PdfGraphicsState currGS = this.graphicsState.Peek();

                // Same as SCN: the numeric components go to the fill color, and a name operand
                // selects and records a pattern.
                this.HandleSetFillColor(currGS, doubleOperands);

                if (objectOperands.Count > 0)
                {
                    // pattern name parameter...
                    PdfCosName patternName = objectOperands[0] as PdfCosName;

                    // find pattern in resources...
                    PdfCosDictionary extGS = this.FindPatternInResources(this.context as PdfCosDictionary, patternName);

                    // if pattern found mark it as used, so it can be included in further serialization as selected page resources.
                    if (extGS != null)
                    {
                        this.lastKeywords[patternName] = extGS;
                    }

                    currGS.FillPatternColorID = patternName.Value;
                }
            }
            else if (op == PdfContentStreamOperatorType.SetRgbStroke)
            {
                PdfGraphicsState currGS = this.graphicsState.Peek();

                this.HandleSetRgbStroke(currGS, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetRgbFill)
            {
                PdfGraphicsState currGS = this.graphicsState.Peek();

                this.HandleSetRgbFill(currGS, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetCmykStroke)
            {
                PdfGraphicsState currGS = this.graphicsState.Peek();

                this.HandleSetCmykStroke(currGS, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetCmykFill)
            {
                PdfGraphicsState currGS = this.graphicsState.Peek();
                this.HandleSetCmykFill(currGS, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetGrayStroke)
            {
                PdfGraphicsState currGS = this.graphicsState.Peek();

                this.HandleSetGrayStroke(currGS, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.SetGrayFill)
            {
                PdfGraphicsState currGS = this.graphicsState.Peek();

                this.HandleSetGrayFill(currGS, doubleOperands);
            }
            else if (op == PdfContentStreamOperatorType.BeginMarkedContentPropertyList)
            {
                PdfGraphicsState currGS = this.graphicsState.Peek();

                // Any BDC inside the group counts as nested and raises the depth, whatever its
                // tag.
                bool drawContent = this.activeUri > 0;

                PdfCosDictionary ocProperties = null;

                PdfCosName tag = objectOperands[0] as PdfCosName;
                // The cast yields null when the property list is written inline rather than named.
                // No lookup happens then, so the block cannot match.
                PdfCosName name = objectOperands[1] as PdfCosName;

                if (name != null)
                {
                    ocProperties = this.FindPropertyInResources(this.context as PdfCosDictionary, name);
                }

                if (tag.Value == "/OC" && ocProperties != null)
                {
                    string ocName = ocProperties.EditComponent("/Name", string.Empty);

                    // A group matches by the /Name entry of its property dictionary, compared with
                    // DeployGroup.
                    if (ocName == this.urlSet)
                    {
                        drawContent = true;

                        // Only the outermost match writes the preamble; a match already inside the
                        // group just deepens the level.
                        if (this.activeUri == 0)
                        {
                            ControlSerializer.AddToolbar(this.cancelCount, "\n");

                            int initGSCount = this.graphicsState.Count;

                            List<PdfGraphicsState> graphicsStates = new List<PdfGraphicsState>();

                            // Moves the whole stack into a list ordered bottom to top, so states
                            // can be replayed from the outermost inward.
                            while (this.graphicsState.Count > 0) { graphicsStates.Insert(0, this.graphicsState.Pop()); }

                            // Every state but the top is written, each followed by q. For a stack
                            // of three, this writes state 0, q, state 1, q; the current state
                            // follows, and two Q operators at EMC balance them.
                            for (int i = 0; i < initGSCount - 1; i++)
                            {
                                this.BuildDomain(this.cancelCount, graphicsStates[i]);

                                ControlSerializer.AddToolbar(this.cancelCount, "q\n");
                            }

                            // Pushes the states back in the same order, leaving the stack as it
                            // was.
                            for (int i = 0; i < graphicsStates.Count; i++) { this.graphicsState.Push(graphicsStates[i]); }

                            // The current state is written without q, directly ahead of the copied
                            // BDC.
                            this.BuildDomain(this.cancelCount, currGS);

                            // BuildDomain closed its own text object. A group opened between BT
                            // and ET therefore needs a fresh BT with font, rendering mode and text
                            // matrix before the copied text operators.
                            if (this.managerEnabled)
                            {
                                ControlSerializer.AddToolbar(this.cancelCount, "BT\n");

                                if (!string.IsNullOrEmpty(currGS.FontDictionaryID))
                                {
                                    ControlSerializer.AddToolbar(this.cancelCount, currGS.FontDictionaryID + " ");
                                    ControlSerializer.DetachAspect((Stream)this.cancelCount, currGS.FontSize);
                                    ControlSerializer.AddToolbar(this.cancelCount, "Tf\n");
                                }

                                ControlSerializer.GenerateBitmap(this.cancelCount, (int)currGS.TextRenderingMode);
                                ControlSerializer.AddToolbar(this.cancelCount, "Tr\n");
                                ControlSerializer.DetachAspect((Stream)this.cancelCount, currGS.Tm.M11, currGS.Tm.M12, currGS.Tm.M21, currGS.Tm.M22, currGS.Tm.TX, currGS.Tm.TY);
                                ControlSerializer.AddToolbar(this.cancelCount, "Tm\n");
                            }
                        }
                    }
                }

                if (drawContent)
                {
                    // The depth is raised before the final write block runs, so the matching BDC
                    // itself is copied to the output.
                    this.activeUri += 1;
                }

                if (this.activeUri > 0 && ocProperties != null)
                {
                    // The property list is recorded under its name so the copied BDC still
                    // resolves.
                    this.handlerToken[name] = ocProperties;
                }
            }
            else if (op == PdfContentStreamOperatorType.BeginMarkedContent)
            {
                // BMC only raises the depth inside the group, so its EMC lowers the depth again
                // without closing the group early.
                if (this.activeUri > 0)
                {
                    this.activeUri += 1;
                }
            }
            else if (op == PdfContentStreamOperatorType.EndMarkedContent)
            {
                // Depth one means this EMC closes the selected group. After the decrement the
                // depth is zero and the final write block is skipped, so EMC is written here,
                // after an ET if a text object is open.
                if (this.activeUri == 1)
                {
                    if (this.managerEnabled)
                    {
                        ControlSerializer.AddToolbar(this.cancelCount, "ET\n");
                    }

                    ControlSerializer.AddToolbar(this.cancelCount, "\nEMC\n");

                    // Writes one Q per stack level above the bottom, matching the q operators
                    // written when the group opened, provided the copied content left the stack at
                    // that depth.
                    for (int i = 0; i < this.graphicsState.Count - 1; i++)
                    {
                        ControlSerializer.AddToolbar(this.cancelCount, "Q\n");
                    }
                }

                // decrease nesting level...
                if (this.activeUri > 0)
                {
                    // Outside the group the depth stays at zero, so an EMC seen there changes
                    // nothing.
                    this.activeUri -= 1;
                }
            }

            // write out only when we are inside the selected content, inline images are already written...
            if (this.activeUri > 0 && op != PdfContentStreamOperatorType.BeginImage)
            {
                // special case, stroke and fill color operators...
                // we need to concat with number of components...
                if (op == PdfContentStreamOperatorType.SetStrokeColorN || op == PdfContentStreamOperatorType.SetFillColorN)
                {
                    // SCN and scn take the color components before the pattern name, so numbers
                    // are written first, as in "0.5 /P0 scn".
                    if (doubleOperands[0] > 0)
                    {
                        ControlSerializer.DetachAspect((Stream)this.cancelCount, doubleOperands, 1, (int)doubleOperands[0]);
                    }

                    for (int i = 0; i < objectOperands.Count; i++)
                    {
                        objectOperands[i].ChangeToolbox(this.variableMap, 0);
                        this.cancelCount.WriteByte((byte)32);
                    }
                }
                else
                {

                    // For other operators the object operands come first, each followed by a
                    // space, then the numbers, as in "/F1 12 Tf".
                    for (int i = 0; i < objectOperands.Count; i++)
                    {
                        objectOperands[i].ChangeToolbox(this.variableMap, 0);
                        this.cancelCount.WriteByte((byte)32);
                    }

                    if (doubleOperands[0] > 0)
                    {
                        ControlSerializer.DetachAspect((Stream)this.cancelCount, doubleOperands, 1, (int)doubleOperands[0]);
                    }
                }

                // The operator keyword is looked up from its type and ends the line.
                string operatorName = PdfContentStreamOperator.DeployGroup(op);

                ControlSerializer.AddToolbar(this.cancelCount, operatorName + "\n");
            }
        }

        //-------------------------------------------------------------

        private void BuildDomain(Stream currentUserData, PdfGraphicsState nameID)
        {
            // Writes one graphics state as content: the CTM entries, line cap, join, width and
            // miter limit, the stroke and fill color spaces with their colors, and the dash
            // pattern. Font, rendering mode and text matrix follow inside a BT ... ET pair.
            // HandleOperator calls it to reproduce the enclosing state ahead of a selected group.
            FormConverter.IncreaseClient(currentUserData, nameID.CTM.M11, nameID.CTM.M12, nameID.CTM.M21, nameID.CTM.M22, nameID.CTM.TX, nameID.CTM.TY);

            FormConverter.BuildDatabase(currentUserData, (int)nameID.LineCap);
            FormConverter.ResolveReference(currentUserData, (int)nameID.LineJoin);
            FormConverter.ToggleSelection(currentUserData, nameID.LineWidth);
            FormConverter.BatchBuildView(currentUserData, nameID.MiterLimit);

            // stroke color...
            FormConverter.TestSymbol(currentUserData, nameID.StrokeColorSpaceID);

            // A pattern color is written with its pattern name. Pattern is chosen either by the
            // stored "/Pattern" name or by a resolved color space of pattern type.
            if (nameID.StrokeColorSpaceID == "/Pattern" || (nameID.StrokeColorSpace != null && nameID.StrokeColorSpace.Type == PdfColorSpaceType.Pattern))
            {
                FormConverter.ResolveAssembly(currentUserData, nameID.StrokeColorSpace, nameID.StrokePatternColorID, nameID.StrokeColor, 0, nameID.StrokeColor.Length);
            }
            else
            {
                FormConverter.ChangeResource(currentUserData, nameID.StrokeColorSpace, nameID.StrokeColor, 0, nameID.StrokeColor.Length);
            }

            // fill color...
            FormConverter.ResolveFunction(currentUserData, nameID.FillColorSpaceID);

            // Same choice as for the stroke color, applied to the fill color and its pattern name.
            if (nameID.FillColorSpaceID == "/Pattern" || (nameID.FillColorSpace != null && nameID.FillColorSpace.Type == PdfColorSpaceType.Pattern))
            {
                FormConverter.RebuildContext(currentUserData, nameID.FillColorSpace, nameID.FillPatternColorID, nameID.FillColor, 0, nameID.FillColor.Length);
            }
            else
            {
                FormConverter.ChangeToolbox(currentUserData, nameID.FillColorSpace, nameID.FillColor, 0, nameID.FillColor.Length);
            }

            FormConverter.DeployFile(currentUserData, nameID.DashPattern, nameID.DashPhase);

            // The text state goes inside its own BT and ET so the text matrix can be written, and
            // the text object is closed again before the next state.
            ControlSerializer.AddToolbar(currentUserData, "BT\n");

            if (!string.IsNullOrEmpty(nameID.FontDictionaryID))
            {
                ControlSerializer.AddToolbar(currentUserData, nameID.FontDictionaryID + " ");
                ControlSerializer.DetachAspect(currentUserData, nameID.FontSize);
                ControlSerializer.AddToolbar(currentUserData, "Tf\n");
            }

            ControlSerializer.GenerateBitmap(currentUserData, (int)nameID.TextRenderingMode);
            ControlSerializer.AddToolbar(currentUserData, "Tr\n");
            ControlSerializer.DetachAspect(currentUserData, nameID.Tm.M11, nameID.Tm.M12, nameID.Tm.M21, nameID.Tm.M22, nameID.Tm.TX, nameID.Tm.TY);
            ControlSerializer.AddToolbar(currentUserData, "Tm\n");

            // close text...
            ControlSerializer.AddToolbar(currentUserData, "ET\n");
        }

        #endregion

        #region Members...

        //-------------------------------------------------------------

        private string urlSet;
        /// <summary>
        /// Marked-content nesting depth inside the selected group; zero outside it. Matching BDC,
        /// nested BDC and BMC raise it, and EMC lowers it.
        /// </summary>
        private int activeUri;
        /// <summary>
        /// True between BT and ET.
        /// </summary>
        private bool managerEnabled;
        /// <summary>
        /// Serializes COS objects into the output stream.
        /// </summary>
        private DockingPaneHelper variableMap;
        /// <summary>
        /// Output stream for the extracted operators and inline images.
        /// </summary>
        private PdfBlockStream cancelCount;
        /// <summary>
        /// Resources dictionary that links the category dictionaries below.
        /// </summary>
        private PdfCosDictionary rootWrapper;
        /// <summary>
        /// XObjects named by Do inside the group.
        /// </summary>
        private PdfCosDictionary dataAvailable;
        /// <summary>
        /// Fonts named by Tf.
        /// </summary>
        private PdfCosDictionary cancelLength;
        /// <summary>
        /// Color spaces other than the device ones, named by CS or cs.
        /// </summary>
        private PdfCosDictionary activeLock;
        /// <summary>
        /// ExtGState dictionaries named by gs.
        /// </summary>
        private PdfCosDictionary messageLength;
        /// <summary>
        /// Shadings named by sh inside the group.
        /// </summary>
        private PdfCosDictionary rootCategory;
        /// <summary>
        /// Patterns named by SCN or scn.
        /// </summary>
        private PdfCosDictionary lastKeywords;
        /// <summary>
        /// Property lists named by BDC while inside the group.
        /// </summary>
        private PdfCosDictionary handlerToken;

        //------------------------------------------------------------

        #endregion
    }
}
