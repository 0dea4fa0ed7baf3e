using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Exceptions;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Operators;
using Mivoza.Pdf.Imaging;
using Mivoza.Pdf.Graphics.Text;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Content
{
    /// <summary>
    /// Provides a parser for content streams.
    /// </summary>
    public class PdfContentParser
    {
        protected Stack<PdfGraphicsState> graphicsState;

        internal MenuItemSettings currentUserData;

        private volatile bool stopRequested;

        protected object context;

        protected long operatorStartIndex;

        protected long operatorEndIndex;
        List<PdfCosObject> objectOperandsList;
        double[] doubleOperandsBuffer;

        protected byte[] workBuffer;

        /// <summary>
        /// Constructs new instance of PdfContentParser class.
        /// </summary>
        public PdfContentParser()
        {
            // The stack always starts with one state, so the current state can be read with Peek
            // before any save operator.
            this.graphicsState = new Stack<PdfGraphicsState>();
            this.graphicsState.Push(new PdfGraphicsState());

            this.objectOperandsList = new List<PdfCosObject>();
            // Slot 0 is the operand count and the other 64 slots hold values. The buffer grows on
            // demand in ParseContent.
            doubleOperandsBuffer = new double[65];
            doubleOperandsBuffer[0] = 0;
            this.stopRequested = false;
            // A 64 KB scratch buffer receives each raw token. Token bytes are only valid until the
            // next read, which is why string operands are copied out.
            this.workBuffer = new byte[65536];
        }

        /// <summary>
        /// Constructs new instance of PdfContentParser class.
        /// </summary>
        /// <param name="initialGraphicsState">Initial graphics state.</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public PdfContentParser(PdfGraphicsState initialGraphicsState)
        {
            // The given state is copied into a new instance, so later changes made by operators do
            // not alter the caller's object.
            this.graphicsState = new Stack<PdfGraphicsState>();
            this.graphicsState.Push(new PdfGraphicsState(initialGraphicsState));

            this.objectOperandsList = new List<PdfCosObject>();
            doubleOperandsBuffer = new double[65];
            doubleOperandsBuffer[0] = 0;
            // This constructor does not reset stopRequested explicitly. The field's default value
            // of false applies.
            this.workBuffer = new byte[65536];
        }

        /// <summary>
        /// Gets or sets User defined context object.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public object Context
        {
            get { return context; }
            set { context = value; }
        }        

        /// <summary>
        /// Parses content stream.
        /// </summary>
        /// <param name="stream">Content stream to parse.</param>
        /// <param name="clearOperandsList">Define if automatic internal operands list clearing is required.</param>
        /// <param name="notifyEndParsing">Define if notification about end parsing should be sent.</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ParseContent(PdfStream stream, bool clearOperandsList, bool notifyEndParsing)
        {
            // The operator span restarts at zero for every stream, because positions are relative
            // to the stream being parsed.
            this.operatorStartIndex = this.operatorEndIndex = 0;

            // When clearOperandsList is false, operands left over from a previous call are kept.
            // They are then prepended to the first operator of this stream, which lets one
            // operator's operands span stream boundaries.
            if (clearOperandsList)
            {
                this.objectOperandsList.Clear();
                doubleOperandsBuffer[0] = 0;
            }

            PdfCosObject operand = null;
            currentUserData = new MenuItemSettings(stream);
            int l = 0;
            bool entire = false;

            DialogManager readResult;

            while (!entire)
            {
                // Stop() may be called from another thread, which is why stopRequested is
                // volatile. It is checked only between tokens, so the current token finishes
                // first.
                if (this.stopRequested)
                    break;
                // Reads the next token into workBuffer. l is its byte length, and readResult tells
                // what kind of token it was. A negative length means the token could not be read,
                // and parsing of the whole stream is aborted.
                l = currentUserData.DetachAspect.OpenStream(this.workBuffer, out readResult);

                if (l < 0)
                    throw new PdfInvalidPageContentException("Invalid token in page content stream.");

                switch (readResult)
                {
                    case DialogManager.containerLength:
                    case DialogManager.managerEnabled:
                        entire = true;
                        break;
                    case DialogManager.dataAvailable:
                        operand = currentUserData.AllocateDrive(this.workBuffer, 0, 0);
                        this.objectOperandsList.Add(operand);
                        break;
                    case DialogManager.cancelCount:
                        operand = currentUserData.CopyMenuItem(this.workBuffer, 0, 0);
                        this.objectOperandsList.Add(operand);
                        break;
                    case DialogManager.rootCategory:
                        // Name tokens are read without their leading slash. The slash is added
                        // back so the result matches the keys used in PdfNames, for example "/F1".
                        operand = PdfNames.GetMatchingName("/" + ReferenceService.BatchBuildView.OpenStream(this.workBuffer, 0, l));
                        this.objectOperandsList.Add(operand);
                        break;
                    case DialogManager.currentUserData:
                    case DialogManager.nameID:
                        // doubleOperandsBuffer[0] holds the count of numeric operands, and the
                        // values sit at indexes 1..count. The array doubles once count + 1 reaches
                        // its length, so with the initial length of 65, the 64th number triggers
                        // growth to 130.
                        if ((int)doubleOperandsBuffer[0] + 1 >= doubleOperandsBuffer.Length)
                            Array.Resize(ref doubleOperandsBuffer, doubleOperandsBuffer.Length * 2);
                        // The count is kept as a double in slot 0 so that handlers receive count
                        // and values in one array. The cast to int is exact for any count the
                        // buffer can hold.
                        ++doubleOperandsBuffer[0];
                        doubleOperandsBuffer[(int)doubleOperandsBuffer[0]] = Pcl.Component.CheckView(this.workBuffer, 0, l);
                        break;
                    case DialogManager.lastKeywords:
                        // The string bytes are copied because workBuffer is overwritten by the
                        // next token.
                        byte[] stringBinaryValue = new byte[l];
                        Array.Copy(this.workBuffer, stringBinaryValue, l);
                        operand = new PdfCosString();
                        (operand as PdfCosString).BinaryValue = stringBinaryValue;
                        this.objectOperandsList.Add(operand);
                        break;
                    // An operator token closes the current operand group. Everything collected
                    // since the previous operator is handed to HandleOperator, then both operand
                    // stores are emptied.
                    case DialogManager.activeUri:

                        // The operator span runs from the end of the previous operator to the
                        // current stream position. So the span covers the operands that precede
                        // the operator as well as the operator itself.
                        this.operatorStartIndex = this.operatorEndIndex;
                        this.operatorEndIndex = stream.Position;

                        PdfContentStreamOperatorType operatorID = PdfContentStreamOperator.ExitLine(this.workBuffer, l);
                        HandleOperator(operatorID, this.doubleOperandsBuffer, this.objectOperandsList);

                        // The operands are cleared after the handler returns. A handler that wants
                        // to keep the list or the double array must copy them, because both are
                        // reused for the next operator.
                        this.objectOperandsList.Clear();
                        doubleOperandsBuffer[0] = 0;
                        break;
                    case DialogManager.previousHandler:
                        break;
                    case DialogManager.urlSet:
                        break;
                    case DialogManager.variableMap:
                        break;
                    case DialogManager.rootWrapper:
                        break;
                }
            }

            // When parsing was stopped, the end notification is skipped even if it was requested.
            // Subscribers therefore cannot tell a stopped parse from an unfinished one through
            // this callback.
            if (notifyEndParsing && !this.stopRequested)
                HandleEndParsing();

            // Per-stream reader state is dropped here. HandleInlineImage depends on
            // currentUserData, so it is only usable from inside HandleOperator during
            // ParseContent. If ParseContent throws, this line is not reached and the reference
            // stays set.
            currentUserData = null;
        }

        /// <summary>
        /// Handles new operation.
        /// </summary>
        /// <param name="op">Operation identifier.</param>
        /// <param name="doubleOperands">Operation double operands.</param>
        /// <param name="objectOperands">Operation object operands.</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual void HandleOperator(PdfContentStreamOperatorType op, double[] doubleOperands, List<PdfCosObject> objectOperands)
        {
        }

        /// <summary>
        /// Handles end of parsing.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual void HandleEndParsing()
        {
        }

        /// <summary>
        /// Stops content stream parsing.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void Stop()
        {
            this.stopRequested = true;
        }

        /// <summary>
        /// Replaces the whole graphics state stack with the given state. The instance is stored as
        /// is, not copied, so operators mutate the caller's object.
        /// </summary>
        internal void ResolveAction(PdfGraphicsState initialState)
        {
            this.graphicsState.Clear();
            this.graphicsState.Push(initialState);
        }

        /// <summary>
        /// Checks if given operator has valid operands.
        /// </summary>
        /// <param name="op">Operator.</param>
        /// <param name="doubleOperands">Double values operands.</param>
        /// <param name="objectOperands">Object values operands.</param>
        /// <returns>True if given operator has valid operands; false overwise.</returns>
        protected bool IsValidOperator(PdfContentStreamOperatorType op, double[] doubleOperands, List<PdfCosObject> objectOperands)
        {
            // Operators not listed here are reported as valid, so callers must check those
            // themselves.
            bool validOperator = true;

            switch (op)
            {
                //General Graphics State
                case PdfContentStreamOperatorType.ConcatenateMatrix:
                    // doubleOperands[0] is the count of numeric operands. A matrix needs exactly
                    // six numbers and no other operands.
                    validOperator = doubleOperands[0] == 6 && objectOperands.Count == 0;
                    break;
                case PdfContentStreamOperatorType.SetLineWidth:
                    validOperator = doubleOperands[0] == 1 && objectOperands.Count == 0;
                    break;
                case PdfContentStreamOperatorType.SetLineCap:
                    validOperator = doubleOperands[0] == 1 && objectOperands.Count == 0;
                    break;
                case PdfContentStreamOperatorType.SetLineJoin:
                    validOperator = doubleOperands[0] == 1 && objectOperands.Count == 0;
                    break;
                case PdfContentStreamOperatorType.SetFlatnessTolerance:
                    validOperator = doubleOperands[0] == 1 && objectOperands.Count == 0;
                    break;
                case PdfContentStreamOperatorType.SetGraphicsState:
                    validOperator = (doubleOperands[0] == 0 && objectOperands.Count == 1 && objectOperands[0] is PdfCosName);
                    break;

                //Special Graphics State
                case PdfContentStreamOperatorType.SetMiterLimit:
                    validOperator = doubleOperands[0] == 1 && objectOperands.Count == 0;
                    break;

                //Path Construction
                case PdfContentStreamOperatorType.MoveTo:
                    validOperator = doubleOperands[0] == 2 && objectOperands.Count == 0;
                    break;
                case PdfContentStreamOperatorType.LineTo:
                    validOperator = doubleOperands[0] == 2 && objectOperands.Count == 0;
                    break;
                case PdfContentStreamOperatorType.CCurveTo:
                    validOperator = doubleOperands[0] == 6 && objectOperands.Count == 0;
                    break;
                case PdfContentStreamOperatorType.VCurveTo:
                    validOperator = doubleOperands[0] == 4 && objectOperands.Count == 0;
                    break;
                case PdfContentStreamOperatorType.YCurveTo:
                    validOperator = doubleOperands[0] == 4 && objectOperands.Count == 0;
                    break;
                case PdfContentStreamOperatorType.Rectangle:
                    validOperator = doubleOperands[0] == 4 && objectOperands.Count == 0;
                    break;

                //Color
                case PdfContentStreamOperatorType.SetStrokeColorSpace:
                    validOperator = (doubleOperands[0] == 0 && objectOperands.Count == 1 && objectOperands[0] is PdfCosName);
                    break;
                case PdfContentStreamOperatorType.SetFillColorSpace:
                    validOperator = (doubleOperands[0] == 0 && objectOperands.Count == 1 && objectOperands[0] is PdfCosName);
                    break;
                case PdfContentStreamOperatorType.SetGrayStroke:
                    validOperator = doubleOperands[0] == 1 && objectOperands.Count == 0;
                    break;
                case PdfContentStreamOperatorType.SetGrayFill:
                    validOperator = doubleOperands[0] == 1 && objectOperands.Count == 0;
                    break;
                case PdfContentStreamOperatorType.SetRgbStroke:
                    validOperator = doubleOperands[0] == 3 && objectOperands.Count == 0;
                    break;
                case PdfContentStreamOperatorType.SetRgbFill:
                    validOperator = doubleOperands[0] == 3 && objectOperands.Count == 0;
                    break;
                case PdfContentStreamOperatorType.SetCmykStroke:
                    validOperator = doubleOperands[0] == 4 && objectOperands.Count == 0;
                    break;
                case PdfContentStreamOperatorType.SetCmykFill:
                    validOperator = doubleOperands[0] == 4 && objectOperands.Count == 0;
                    break;
                case PdfContentStreamOperatorType.SetShading:
                    validOperator = (doubleOperands[0] == 0 && objectOperands.Count == 1 && objectOperands[0] is PdfCosName);
                    break;

                //Text
                case PdfContentStreamOperatorType.SetCharacterSpacing:
                    validOperator = doubleOperands[0] == 1 && objectOperands.Count == 0;
                    break;
                case PdfContentStreamOperatorType.MoveTextPosition:
                    validOperator = doubleOperands[0] == 2 && objectOperands.Count == 0;
                    break;
                case PdfContentStreamOperatorType.MoveTextPositionSetLeading:
                    validOperator = doubleOperands[0] == 2 && objectOperands.Count == 0;
                    break;
                case PdfContentStreamOperatorType.SetTextFontAndSize:
                    // A font selection needs exactly one name and one number, the size. The name
                    // precedes the number in the object list.
                    validOperator = (doubleOperands[0] == 1 && objectOperands.Count == 1 && objectOperands[0] is PdfCosName);
                    break;
                case PdfContentStreamOperatorType.SetTextHorizontalScaling:
                    validOperator = doubleOperands[0] == 1 && objectOperands.Count == 0;
                    break;
                case PdfContentStreamOperatorType.SetTextLeading:
                    validOperator = doubleOperands[0] == 1 && objectOperands.Count == 0;
                    break;
                case PdfContentStreamOperatorType.SetTextMatrix:
                    validOperator = doubleOperands[0] == 6 && objectOperands.Count == 0;
                    break;
                case PdfContentStreamOperatorType.SetTextRendering:
                    validOperator = doubleOperands[0] == 1 && objectOperands.Count == 0;
                    break;
                case PdfContentStreamOperatorType.SetTextRise:
                    validOperator = doubleOperands[0] == 1 && objectOperands.Count == 0;
                    break;
                case PdfContentStreamOperatorType.SetWordSpacing:
                    validOperator = doubleOperands[0] == 1 && objectOperands.Count == 0;
                    break;
                case PdfContentStreamOperatorType.ShowText:
                    validOperator = (doubleOperands[0] == 0 && objectOperands.Count == 1 && objectOperands[0] is PdfCosString);
                    break;
                case PdfContentStreamOperatorType.ShowText2:
                    validOperator = (doubleOperands[0] == 0 && objectOperands.Count == 1 && objectOperands[0] is PdfCosArray);
                    break;
                case PdfContentStreamOperatorType.ShowText3:
                    validOperator = (doubleOperands[0] == 0 && objectOperands.Count == 1 && objectOperands[0] is PdfCosString);
                    break;
                case PdfContentStreamOperatorType.ShowText4:
                    // This operator takes two numbers (the spacings) followed by one string.
                    validOperator = doubleOperands[0] == 2 && objectOperands.Count == 1 && objectOperands[0] is PdfCosString;
                    break;

                //Images
                case PdfContentStreamOperatorType.DisplayXObject:
                    validOperator = (doubleOperands[0] == 0 && objectOperands.Count == 1 && objectOperands[0] is PdfCosName);
                    break;

                //InlineImages
                //Not required.

                //Type3Fonts
                //Not required.
            }

            return validOperator;
        }

        /// <summary>
        /// Finds font in containerDictionary resources.
        /// Searches through all container parent resources until found.
        /// </summary>
        /// <param name="containerDictionary">Container dictionary in which resources look up must be performed.</param>
        /// <param name="fontID">Font id (for example /F1).</param>
        /// <returns>Returns PdfCosDictionary that represents PDF dictionary that contains font leaf. Returns null if font id is not found.</returns>
        protected PdfCosDictionary FindFontInResources(PdfCosDictionary containerDictionary, PdfCosName fontID)
        {
            PdfCosDictionary leaf = null;

            // The search walks up the Parent chain. The first Resources dictionary with a matching
            // entry wins, so a child's entry shadows an ancestor's entry with the same key. A
            // cycle in the Parent links would make this loop forever.
            while (containerDictionary != null)
            {
                PdfCosDictionary resourcesDictionary = containerDictionary[PdfNames.Resources] as PdfCosDictionary;
                if (resourcesDictionary != null)
                {
                    PdfCosDictionary fontDictionary = resourcesDictionary[PdfNames.Font] as PdfCosDictionary;
                    if (fontDictionary != null)
                        leaf = fontDictionary[fontID] as PdfCosDictionary;
                }

                // A Resources dictionary without the Font subdictionary, or without this key,
                // falls through to the parent.
                if (leaf != null)
                    break;

                // Access the parent resource.
                containerDictionary = containerDictionary[PdfNames.Parent] as PdfCosDictionary;
            }

            return leaf;
        }

        /// <summary>
        /// Finds ColorSpace in container resources.
        /// </summary>
        /// <param name="containerDictionary">Container dictionary in which resources look up must be performed.</param>
        /// <param name="colorSpaceID">ColorSpace id (for example /CS1).</param>
        /// <returns>Returns color space object. Returns null if object is not found.</returns>
        protected PdfCosObject FindColorSpaceInResources(PdfCosDictionary containerDictionary, PdfCosName colorSpaceID)
        {
            PdfCosObject colorSpaceObject = null;

            // Device colour space names are returned unchanged, without any resource lookup,
            // because they need no Resources entry.
            if (colorSpaceID.Value == "/DeviceRGB" || colorSpaceID.Value == "/DeviceCMYK" || colorSpaceID.Value == "/DeviceGray")
                return colorSpaceID;

            while (containerDictionary != null)
            {
                PdfCosDictionary resourcesDictionary = containerDictionary[PdfNames.Resources] as PdfCosDictionary;
                if (resourcesDictionary != null)
                {
                    PdfCosDictionary colorSpaceDictionary = resourcesDictionary[PdfNames.ColorSpace] as PdfCosDictionary;
                    if (colorSpaceDictionary != null)
                        colorSpaceObject = colorSpaceDictionary[colorSpaceID];
                }

                // The found object may be a name, an array or a reference, whatever the entry
                // holds. No type filter is applied here, unlike the other lookups.
                if (colorSpaceObject != null)
                    break;

                // Access the parent resource.
                containerDictionary = containerDictionary[PdfNames.Parent] as PdfCosDictionary;
            }

            return colorSpaceObject;
        }

        /// <summary>
        /// Finds xobject in containerDictionary resources.
        /// Searches through all container parent resources until found.
        /// </summary>
        /// <param name="containerDictionary">Container dictionary in which resources look up must be performed.</param>
        /// <param name="xObjectID">XObject id.</param>
        /// <returns>Returns PdfCosStream that represents PDF stream that contains XObject leaf. Returns null if XObject id is not found.</returns>
        protected PdfCosStream FindXObjectInResources(PdfCosDictionary containerDictionary, PdfCosName xObjectID)
        {
            PdfCosStream leaf = null;

            while (containerDictionary != null)
            {
                PdfCosDictionary resourcesDictionary = containerDictionary[PdfNames.Resources] as PdfCosDictionary;
                if (resourcesDictionary != null)
                {
                    PdfCosDictionary xObjectDictionary = resourcesDictionary[PdfNames.XObject] as PdfCosDictionary;
                    if (xObjectDictionary != null)
                        leaf = xObjectDictionary[xObjectID] as PdfCosStream;
                }

                if (leaf != null)
                    break;

                // Access the parent resource.
                containerDictionary = containerDictionary[PdfNames.Parent] as PdfCosDictionary;
            }

            return leaf;
        }

        /// <summary>
        /// Finds shading in container resources.
        /// </summary>
        /// <param name="containerDictionary">Container dictionary in which resources look up must be performed.</param>
        /// <param name="shadingID">Shading id (for example /Sh1).</param>
        /// <returns>Returns shading dictionary. Returns null if shading is not found.</returns>
        protected PdfCosDictionary FindShadingInResources(PdfCosDictionary containerDictionary, PdfCosName shadingID)
        {
            PdfCosDictionary leaf = null;

            while (containerDictionary != null)
            {
                PdfCosDictionary resourcesDictionary = containerDictionary[PdfNames.Resources] as PdfCosDictionary;
                if (resourcesDictionary != null)
                {
                    PdfCosDictionary shadingDictionary = resourcesDictionary[PdfNames.Shading] as PdfCosDictionary;
                    if (shadingDictionary != null)
                        leaf = shadingDictionary[shadingID] as PdfCosDictionary;
                }

                if (leaf != null)
                    break;

                // Access the parent resource.
                containerDictionary = containerDictionary[PdfNames.Parent] as PdfCosDictionary;
            }

            return leaf;
        }

        /// <summary>
        /// Finds pattern in container resources.
        /// </summary>
        /// <param name="containerDictionary">Container dictionary in which resources look up must be performed.</param>
        /// <param name="patternID">Pattern id (for example /P1).</param>
        /// <returns>Returns pattern dictionary. Returns null if pattern is not found.</returns>
        protected PdfCosDictionary FindPatternInResources(PdfCosDictionary containerDictionary, PdfCosName patternID)
        {
            PdfCosDictionary leaf = null;

            while (containerDictionary != null)
            {
                PdfCosDictionary resourcesDictionary = containerDictionary[PdfNames.Resources] as PdfCosDictionary;
                if (resourcesDictionary != null)
                {
                    PdfCosDictionary patternDictionary = resourcesDictionary[PdfNames.Pattern] as PdfCosDictionary;
                    if (patternDictionary != null)
                        leaf = patternDictionary[patternID] as PdfCosDictionary;
                }

                if (leaf != null)
                    break;

                // Access the parent resource.
                containerDictionary = containerDictionary[PdfNames.Parent] as PdfCosDictionary;
            }

            return leaf;
        }

        /// <summary>
        /// Finds external graphics state in container resources.
        /// </summary>
        /// <param name="containerDictionary">Container dictionary in which resources look up must be performed.</param>
        /// <param name="gsID">Graphics state id (for example /GS1).</param>
        /// <returns>Returns external graphics state dictionary. Returns null if graphics state is not found.</returns>
        protected PdfCosDictionary FindExtGStateInResources(PdfCosDictionary containerDictionary, PdfCosName gsID)
        {
            PdfCosDictionary leaf = null;

            while (containerDictionary != null)
            {
                PdfCosDictionary resourcesDictionary = containerDictionary[PdfNames.Resources] as PdfCosDictionary;
                if (resourcesDictionary != null)
                {
                    PdfCosDictionary gsStateDictionary = resourcesDictionary[PdfNames.ExtGState] as PdfCosDictionary;
                    if (gsStateDictionary != null)
                        leaf = gsStateDictionary[gsID] as PdfCosDictionary;
                }

                if (leaf != null)
                    break;

                // Access the parent resource.
                containerDictionary = containerDictionary[PdfNames.Parent] as PdfCosDictionary;
            }

            return leaf;
        }

        /// <summary>
        /// Finds properties dictionary in container resources.
        /// </summary>
        /// <param name="containerDictionary">Container dictionary in which resources look up must be performed.</param>
        /// <param name="propertyID">Property id (for example /MC0).</param>
        /// <returns>Returns properties dictionary. Returns null if property is not found.</returns>
        protected PdfCosDictionary FindPropertyInResources(PdfCosDictionary containerDictionary, PdfCosName propertyID)
        {
            PdfCosDictionary leaf = null;

            while (containerDictionary != null)
            {
                PdfCosDictionary resourcesDictionary = containerDictionary[PdfNames.Resources] as PdfCosDictionary;
                if (resourcesDictionary != null)
                {
                    PdfCosDictionary propertiesDictionary = resourcesDictionary[PdfNames.Properties] as PdfCosDictionary;
                    if (propertiesDictionary != null)
                        leaf = propertiesDictionary[propertyID] as PdfCosDictionary;
                }

                if (leaf != null)
                    break;

                // Access the parent resource.
                containerDictionary = containerDictionary[PdfNames.Parent] as PdfCosDictionary;
            }

            return leaf;
        }

        /// <summary>
        /// Applies 'concatenate matrix'.
        /// </summary>
        /// <param name="gs">Graphics state.</param>
        /// <param name="doubleOperands">Double values operands.</param>
        protected void HandleConcatenateMatrix(PdfGraphicsState gs, double[] doubleOperands)
        {
            PdfMatrix matrix = new PdfMatrix((double)doubleOperands[1], (double)doubleOperands[2], (double)doubleOperands[3], (double)doubleOperands[4], (double)doubleOperands[5], (double)doubleOperands[6]);
            // The new matrix is multiplied into the CTM in place. The operand order follows
            // PdfMatrix.Multiply.
            gs.CTM.Multiply(matrix);
        }

        /// <summary>
        /// Applies 'set stroke color space' operation with color space resource.
        /// </summary>
        /// <param name="gs">Graphics state.</param>
        /// <param name="container">Container dictionary that contains color space in Resources/ColorSpace subdictionary.</param>
        /// <param name="colorSpaceID">ColorSpace id.</param>
        protected void HandleSetStrokeColorSpace(PdfGraphicsState gs, PdfCosDictionary container, PdfCosName colorSpaceID)
        {
            // The requested ID is stored first. If the space resolves to a device space, the ID is
            // then normalised to its device name, so callers see "/DeviceRGB" rather than, say,
            // "/CS1".
            gs.StrokeColorSpaceID = colorSpaceID.Value;
            PdfCosObject colorSpaceObject = FindColorSpaceInResources(container, colorSpaceID);
            if (colorSpaceObject != null)
            {
                gs.StrokeColorSpace = PdfColorSpace.CreateFromCosColorSpace(colorSpaceObject);
                if (gs.StrokeColorSpace != null)
                {
                    gs.StrokeColorSpace.NavigateQueue = colorSpaceID.Value;

                    // Choosing a space resets the current colour to that space's initial value:
                    // zeros for RGB and gray, and black (0,0,0,1) for CMYK. For indexed and ICC
                    // spaces with other alternates, the previous colour array is kept.
                    switch (gs.StrokeColorSpace.Type)
                    {
                        case PdfColorSpaceType.Rgb:
                            gs.StrokeColorSpaceID = "/DeviceRGB";
                            gs.StrokeColor = new double[3];
                            break;
                        case PdfColorSpaceType.Cmyk:
                            gs.StrokeColorSpaceID = "/DeviceCMYK";
                            gs.StrokeColor = new double[4] { 0, 0, 0, 1 };
                            break;
                        case PdfColorSpaceType.Gray:
                            gs.StrokeColorSpaceID = "/DeviceGray";
                            gs.StrokeColor = new double[1];
                            break;
                        case PdfColorSpaceType.Indexed:
                            (gs.StrokeColorSpace as PdfIndexedColorSpace).Init();
                            break;
                        case PdfColorSpaceType.IccBased:
                            {
                                PdfIccColorSpace iccColorSpace = gs.StrokeColorSpace as PdfIccColorSpace;
                                if (iccColorSpace.AlternateColorSpace.Type == PdfColorSpaceType.Rgb)
                                {
                                    gs.StrokeColor = new double[3];
                                }
                                else if (iccColorSpace.AlternateColorSpace.Type == PdfColorSpaceType.Cmyk)
                                {
                                    gs.StrokeColor = new double[4] { 0, 0, 0, 1 };
                                }
                                else if (iccColorSpace.AlternateColorSpace.Type == PdfColorSpaceType.Gray)
                                {
                                    gs.StrokeColor = new double[1];
                                }
                            }
                            break;
                    }
                }
            }
            else
            {
                // "/Pattern" is not a resource entry, so it is only recognised when the lookup
                // fails. An unresolved name other than "/Pattern" leaves the previous colour space
                // object in place.
                if (colorSpaceID.Value == "/Pattern")
                {
                    gs.StrokePatternColorID = "/Pattern";
                    gs.StrokeColorSpace = new PdfPatternColorSpace(null);
                    gs.StrokeColorSpace.NavigateQueue = colorSpaceID.Value;
                }
            }
        }

        /// <summary>
        /// Applies 'set fill color space' operation with color space resource.
        /// </summary>
        /// <param name="gs">Graphics state.</param>
        /// <param name="container">Container dictionary that contains color space.</param>
        /// <param name="colorSpaceID">ColorSpace id.</param>
        protected void HandleSetFillColorSpace(PdfGraphicsState gs, PdfCosDictionary container, PdfCosName colorSpaceID)
        {
            // This mirrors HandleSetStrokeColorSpace, but for the fill side of the graphics state.
            gs.FillColorSpaceID = colorSpaceID.Value;
            PdfCosObject colorSpaceObject = FindColorSpaceInResources(container, colorSpaceID);
            if (colorSpaceObject != null)
            {
                gs.FillColorSpace = PdfColorSpace.CreateFromCosColorSpace(colorSpaceObject);
                if (gs.FillColorSpace != null)
                {
                    gs.FillColorSpace.NavigateQueue = colorSpaceID.Value;

                    switch (gs.FillColorSpace.Type)
                    {
                        case PdfColorSpaceType.Rgb:
                            gs.FillColorSpaceID = "/DeviceRGB";
                            gs.FillColor = new double[3];
                            break;
                        case PdfColorSpaceType.Cmyk:
                            gs.FillColorSpaceID = "/DeviceCMYK";
                            gs.FillColor = new double[4] { 0, 0, 0, 1 };
                            break;
                        case PdfColorSpaceType.Gray:
                            gs.FillColorSpaceID = "/DeviceGray";
                            gs.FillColor = new double[1];
                            break;
                        case PdfColorSpaceType.Indexed:
                            (gs.FillColorSpace as PdfIndexedColorSpace).Init();
                            break;
                        case PdfColorSpaceType.IccBased:
                            {
                                PdfIccColorSpace iccColorSpace = gs.FillColorSpace as PdfIccColorSpace;
                                if (iccColorSpace.AlternateColorSpace.Type == PdfColorSpaceType.Rgb)
                                {
                                    gs.FillColor = new double[3];
                                }
                                else if (iccColorSpace.AlternateColorSpace.Type == PdfColorSpaceType.Cmyk)
                                {
                                    gs.FillColor = new double[4] { 0, 0, 0, 1 };
                                }
                                else if (iccColorSpace.AlternateColorSpace.Type == PdfColorSpaceType.Gray)
                                {
                                    gs.FillColor = new double[1];
                                }
                            }
                            break;
                    }
                }
            }
            else
            {
                // This is the same "/Pattern" fallback as for stroke colour.
                if (colorSpaceID.Value == "/Pattern")
                {
                    gs.FillPatternColorID = "/Pattern";
                    gs.FillColorSpace = new PdfPatternColorSpace(null);
                    gs.FillColorSpace.NavigateQueue = colorSpaceID.Value;
                }
            }
        }

        /// <summary>
        /// Handles 'set stroke color' operation.
        /// </summary>
        /// <param name="gs">Graphics state.</param>
        /// <param name="operands">Color values.</param>
        protected void HandleSetStrokeColor(PdfGraphicsState gs, double[] operands)
        {
            // Setting explicit components clears any pattern selection. The new array length
            // equals the operand count, so 3 numbers produce a 3-element colour.
            gs.StrokePatternColorID = "";
            gs.StrokeColor = new double[(int)operands[0]];
            Array.Copy(operands, 1, gs.StrokeColor, 0, gs.StrokeColor.Length);
        }

        /// <summary>
        /// Handles 'set fill color' operation.
        /// </summary>
        /// <param name="gs">Graphics state.</param>
        /// <param name="operands">Color values.</param>
        protected void HandleSetFillColor(PdfGraphicsState gs, double[] operands)
        {
            gs.FillPatternColorID = "";
            gs.FillColor = new double[(int)operands[0]];
            Array.Copy(operands, 1, gs.FillColor, 0, gs.FillColor.Length);
        }

        /// <summary>
        /// Applies 'set rgb stroke' operation.
        /// </summary>
        /// <param name="gs">Graphics state.</param>
        /// <param name="operands">Double values operands.</param>
        protected void HandleSetRgbStroke(PdfGraphicsState gs, double[] operands)
        {
            // Operand count is not checked here. The length comes from operands[0], so
            // IsValidOperator should be run first to guarantee three values.
            gs.StrokeColorSpaceID = "/DeviceRGB";
            gs.StrokeColorSpace = new PdfRgbColorSpace();
            gs.StrokeColor = new double[(int)operands[0]];
            Array.Copy(operands, 1, gs.StrokeColor, 0, gs.StrokeColor.Length);
        }

        /// <summary>
        /// Applies 'set rgb fill' operation.
        /// </summary>
        /// <param name="gs">Graphics state.</param>
        /// <param name="operands">Double values operands.</param>
        protected void HandleSetRgbFill(PdfGraphicsState gs, double[] operands)
        {
            gs.FillColorSpaceID = "/DeviceRGB";
            gs.FillColorSpace = new PdfRgbColorSpace();
            gs.FillColor = new double[(int)operands[0]];
            Array.Copy(operands, 1, gs.FillColor, 0, gs.FillColor.Length);
        }

        /// <summary>
        /// Applies 'set cmyk stroke' operation.
        /// </summary>
        /// <param name="gs">Graphics state.</param>
        /// <param name="operands">Double values operands.</param>
        protected void HandleSetCmykStroke(PdfGraphicsState gs, double[] operands)
        {
            gs.StrokeColorSpaceID = "/DeviceCMYK";
            gs.StrokeColorSpace = new PdfCmykColorSpace();
            gs.StrokeColor = new double[(int)operands[0]];
            Array.Copy(operands, 1, gs.StrokeColor, 0, gs.StrokeColor.Length);
        }

        /// <summary>
        /// Applies 'set cmyk fill' operation.
        /// </summary>
        /// <param name="gs">Graphics state.</param>
        /// <param name="operands">Double values operands.</param>
        protected void HandleSetCmykFill(PdfGraphicsState gs, double[] operands)
        {
            gs.FillColorSpaceID = "/DeviceCMYK";
            gs.FillColorSpace = new PdfCmykColorSpace();
            gs.FillColor = new double[(int)operands[0]];
            Array.Copy(operands, 1, gs.FillColor, 0, gs.FillColor.Length);
        }

        /// <summary>
        /// Applies 'set gray stroke' operation.
        /// </summary>
        /// <param name="gs">Graphics state.</param>
        /// <param name="operands">Double values operands.</param>
        protected void HandleSetGrayStroke(PdfGraphicsState gs, double[] operands)
        {
            gs.StrokeColorSpaceID = "/DeviceGray";
            gs.StrokeColorSpace = new PdfGrayColorSpace();
            gs.StrokeColor = new double[(int)operands[0]];
            Array.Copy(operands, 1, gs.StrokeColor, 0, gs.StrokeColor.Length);
        }

        /// <summary>
        /// Applies 'set gray fill' operation.
        /// </summary>
        /// <param name="gs">Graphics state.</param>
        /// <param name="operands">Double values operands.</param>
        protected void HandleSetGrayFill(PdfGraphicsState gs, double[] operands)
        {
            gs.FillColorSpaceID = "/DeviceGray";
            gs.FillColorSpace = new PdfGrayColorSpace();
            gs.FillColor = new double[(int)operands[0]];
            Array.Copy(operands, 1, gs.FillColor, 0, gs.FillColor.Length);
        }

        /// <summary>
        /// Applies 'set line width' operation.
        /// </summary>
        /// <param name="gs">Graphics state.</param>
        /// <param name="operands">Double values operands.</param>
        protected void HandleSetLineWidth(PdfGraphicsState gs, double[] operands)
        {
            gs.LineWidth = (double)operands[1];
        }

        /// <summary>
        /// Applies 'set line cap' operation.
        /// </summary>
        /// <param name="gs">Graphics state.</param>
        /// <param name="operands">Double values operands.</param>
        protected void HandleSetLineCap(PdfGraphicsState gs, double[] operands)
        {
            gs.LineCap = (PdfLineCap)operands[1];
        }

        /// <summary>
        /// Applies 'set line join' operation.
        /// </summary>
        /// <param name="gs">Graphics state.</param>
        /// <param name="operands">Double values operands.</param>
        protected void HandleSetLineJoin(PdfGraphicsState gs, double[] operands)
        {
            gs.LineJoin = (PdfLineJoin)operands[1];
        }

        /// <summary>
        /// Applies 'set line dash pattern' operation.
        /// </summary>
        /// <param name="gs">Graphics state.</param>
        /// <param name="operands">Double values operands.</param>
        /// <param name="objectOperands">Object values operands.</param>
        protected void HandleSetLineDashPattern(PdfGraphicsState gs, double[] operands, List<PdfCosObject> objectOperands)
        {
            // The phase is read only when a number is present. A missing number leaves the
            // previous phase in place.
            if (operands[0] > 0)
                gs.DashPhase = operands[1];

            // A missing array operand keeps the previous dash pattern. A non-array first operand
            // makes the cast yield null, and the Length access then throws.
            if (objectOperands.Count > 0)
            {
                PdfCosArray cosDashPattern = objectOperands[0] as PdfCosArray;

                double[] dashPattern = new double[cosDashPattern.Length];

                for (int i = 0; i < dashPattern.Length; ++i)
                {
                    dashPattern[i] = cosDashPattern.GetElementAsNumber(i);
                }

                gs.DashPattern = dashPattern;
            }
        }

        /// <summary>
        /// Applies 'begin text' operation.
        /// </summary>
        /// <param name="gs">Graphics state.</param>
        protected void HandleBeginText(PdfGraphicsState gs)
        {
            // Both text matrices reset to identity at the start of each text object.
            gs.Tm = new PdfMatrix();
            gs.Tlm = new PdfMatrix();
        }

        /// <summary>
        /// Applies 'set text matrix' operation.
        /// </summary>
        /// <param name="gs">Graphics state.</param>
        /// <param name="operands">Double values operands.</param>
        protected void HandleSetTextMatrix(PdfGraphicsState gs, double[] operands)
        {
            gs.Tm = new PdfMatrix((double)operands[1], (double)operands[2], (double)operands[3], (double)operands[4], (double)operands[5], (double)operands[6]);
            // The line matrix gets its own copy. Later in-place translations of Tm must not move
            // Tlm too.
            gs.Tlm = new PdfMatrix(gs.Tm);
        }

        /// <summary>
        /// Applies 'move text position' operation.
        /// </summary>
        /// <param name="gs">Graphics state.</param>
        /// <param name="operands">Double values operands.</param>
        protected void HandleMoveTextPosition(PdfGraphicsState gs, double[] operands)
        {
            // Tm is translated in place and Tlm is then taken from it. Tm holds the line start here,
            // as showing text advances Tlm only, so this moves relative to the line start.
            gs.Tm.Translate((double)operands[1], (double)operands[2]);
            gs.Tlm = new PdfMatrix(gs.Tm);
        }

        /// <summary>
        /// Applies 'move text position set leading' operation.
        /// </summary>
        /// <param name="gs">Graphics state.</param>
        /// <param name="operands">Double values operands.</param>
        protected void HandleMoveTextPositionSetLeading(PdfGraphicsState gs, double[] operands)
        {
            HandleMoveTextPosition(gs, operands);
            // Leading is the negated y offset. For example, a move of (0, -14) sets leading to 14.
            gs.TextLeading = -(double)operands[2];
        }

        /// <summary>
        /// Applies 'move start next text line' operation.
        /// </summary>
        /// <param name="gs">Graphics state.</param>
        protected void HandleMoveStartNextTextLine(PdfGraphicsState gs)
        {
            // This moves down by one leading, so with leading 14 the y coordinate shifts by -14.
            gs.Tm.Translate(0, -gs.TextLeading);
            gs.Tlm = new PdfMatrix(gs.Tm);
        }

        /// <summary>
        /// Applies 'set character spacing' operation.
        /// </summary>
        /// <param name="gs">Graphics state.</param>
        /// <param name="operands">Double values operands.</param>
        protected void HandleSetCharacterSpacing(PdfGraphicsState gs, double[] operands)
        {
            gs.CharacterSpacing = (double)operands[1];
        }

        /// <summary>
        /// Applies 'set word spacing' operation.
        /// </summary>
        /// <param name="gs">Graphics state.</param>
        /// <param name="operands">Double values operands.</param>
        protected void HandleSetWordSpacing(PdfGraphicsState gs, double[] operands)
        {
            gs.WordSpacing = (double)operands[1];
        }

        /// <summary>
        /// Applies 'set text horizontal scaling' operation.
        /// </summary>
        /// <param name="gs">Graphics state.</param>
        /// <param name="operands">Double values operands.</param>
        protected void HandleSetTextHorizontalScaling(PdfGraphicsState gs, double[] operands)
        {
            // The operand is a percentage. For example, 100 is stored as 1.0 and 50 is stored as
            // 0.5.
            gs.HorizontalScaling = ((double)operands[1]) / 100;
        }

        /// <summary>
        /// Applies 'set text leading' operation.
        /// </summary>
        /// <param name="gs">Graphics state.</param>
        /// <param name="operands">Double values operands.</param>
        protected void HandleSetTextLeading(PdfGraphicsState gs, double[] operands)
        {
            gs.TextLeading = (double)operands[1];
        }

        /// <summary>
        /// Applies 'set text rendering' operation.
        /// </summary>
        /// <param name="gs">Graphics state.</param>
        /// <param name="operands">Double values operands.</param>
        protected void HandleSetTextRendering(PdfGraphicsState gs, double[] operands)
        {
            // The number is cast straight to the enum without a range check. Values outside the
            // defined modes pass through unchanged.
            gs.TextRenderingMode = (PdfTextRenderingMode)operands[1];
        }

        /// <summary>
        /// Applies 'set text rise' operation.
        /// </summary>
        /// <param name="gs">Graphics state.</param>
        /// <param name="operands">Double values operands.</param>
        protected void HandleSetTextRise(PdfGraphicsState gs, double[] operands)
        {
            gs.TextRise = (double)operands[1];
        }

        /// <summary>
        /// Decodes inline image.
        /// </summary>
        /// <param name="container">Image container.</param>
        /// <param name="imageDictionary">Image dictionary.</param>
        /// <param name="decodeImageData">If true image data will be decoded.</param>
        /// <returns>Returns decoded image instance.</returns>
        protected PdfVisualImage HandleInlineImage(PdfContentStreamContainer container, PdfCosDictionary imageDictionary, bool decodeImageData)
        {
            // When no dictionary is supplied, the image parameters are read from the current
            // reader position, up to the data start marker.
            if (imageDictionary == null)
                imageDictionary = currentUserData.CopyMenuItem(this.workBuffer, 0, 0);

            // Read EOL.
            int bi = currentUserData.CheckView.Peek();
            // A single whitespace byte separates the parameters from the data. CR LF is consumed
            // as a pair, so the first data byte is not swallowed.
            if (bi == 0x0d || bi == 0x0a || bi == 0x20) // CR LF SP
            {
                currentUserData.CheckView.ReadByte();
                if (bi == 0x0d && currentUserData.CheckView.Peek() == 0x0a)
                    bi = currentUserData.CheckView.ReadByte();
            }

            PdfCosStream inlineImageDictionary = imageDictionary.ProcessActivator();

            // Inline images may use abbreviated keys. Each full key is filled from its short form
            // when the full key is absent, and the short key is then removed so only one spelling
            // remains.
            if (inlineImageDictionary[PdfNames.ColorSpace] == null)
            {
                inlineImageDictionary[PdfNames.ColorSpace] = inlineImageDictionary[PdfNames.CS];
                inlineImageDictionary[PdfNames.CS] = null;
            }

            PdfCosName colorSpaceName = inlineImageDictionary[PdfNames.ColorSpace] as PdfCosName;
            // A named colour space that is not a device name is resolved through the container's
            // resources. If resolution fails, the name is left as is.
            if (colorSpaceName != null)
            {
                PdfCosObject colorSpace = container.GetColorSpaceResource(colorSpaceName);
                if (colorSpace != null)
                    inlineImageDictionary[PdfNames.ColorSpace] = colorSpace;
            }

            if (inlineImageDictionary[PdfNames.Width] == null)
            {
                inlineImageDictionary[PdfNames.Width] = inlineImageDictionary[PdfNames.W];
                inlineImageDictionary[PdfNames.W] = null;
            }

            if (inlineImageDictionary[PdfNames.Height] == null)
            {
                inlineImageDictionary[PdfNames.Height] = inlineImageDictionary[PdfNames.H];
                inlineImageDictionary[PdfNames.H] = null;
            }

            if (inlineImageDictionary[PdfNames.BitsPerComponent] == null)
            {
                inlineImageDictionary[PdfNames.BitsPerComponent] = inlineImageDictionary["/BPC"];
                inlineImageDictionary["/BPC"] = null;
            }

            if (inlineImageDictionary[PdfNames.Decode] == null)
            {
                inlineImageDictionary[PdfNames.Decode] = inlineImageDictionary[PdfNames.D];
                inlineImageDictionary[PdfNames.D] = null;
            }

            if (inlineImageDictionary[PdfNames.ImageMask] == null)
            {
                inlineImageDictionary[PdfNames.ImageMask] = inlineImageDictionary["/IM"];
                inlineImageDictionary["/IM"] = null;
            }


            if (inlineImageDictionary[PdfNames.DecodeParms] == null)
            {
                inlineImageDictionary[PdfNames.DecodeParms] = inlineImageDictionary[PdfNames.DP];
                inlineImageDictionary[PdfNames.DP] = null;
            }

            if (inlineImageDictionary[PdfNames.Filter] == null)
            {
                inlineImageDictionary[PdfNames.Filter] = inlineImageDictionary[PdfNames.F];
                inlineImageDictionary[PdfNames.F] = null;
            }

            int mark = 0;
            PdfVisualImage image = null;

            // We must decode inline image to get the position of the stream in content stream.
            if (decodeImageData)
            {
                // The dictionary decodes directly from the content reader, so decoding advances
                // the reader past the image data.
                inlineImageDictionary.InternalStream = currentUserData.CheckView;
                inlineImageDictionary.ToggleForm = true;

                long position1 = currentUserData.CheckView.Position;

                image = PdfImageDecoder.Decode(inlineImageDictionary, true, true, null);

                long position2 = currentUserData.CheckView.Position;

                // If decoding did not advance the stream, skip the image data length.
                if (position1 == position2)
                    currentUserData.CheckView.Position += image.ImageStream.Length;

                // position at EI
                bi = currentUserData.CheckView.Peek();

                if (bi == 0x49) // The E of EI has already been consumed.
                {
                    bi = 0x45;
                    mark = 0x20;
                }
                else if (bi == 0x45)
                {
                    mark = 0x20;
                    currentUserData.CheckView.ReadByte();
                }
            }
            else
            {
                // If we do not need to decode image, we must skip bytes to stop at EI marker.
                if (inlineImageDictionary[PdfNames.Filter] == null)
                {
                    //Calculate expected image size.
                    int w = inlineImageDictionary.RegisterMemory(PdfNames.Width, 0);
                    int h = inlineImageDictionary.RegisterMemory(PdfNames.Height, 0);
                    int bpc = inlineImageDictionary.RegisterMemory(PdfNames.BitsPerComponent, 0);

                    int nc = 1;
                    if (inlineImageDictionary[PdfNames.ColorSpace] != null)
                    {
                        PdfColorSpace colorSpace = PdfColorSpace.CreateFromCosColorSpace(inlineImageDictionary[PdfNames.ColorSpace]);
                        nc = colorSpace.ColorComponentCount;
                    }

                    int imageDataSize = 0;
                    switch (bpc)
                    {
                        case 1:
                            // One bit per sample packs a row into whole bytes. For example, w = 10
                            // gives (10 + 7) / 8 = 2 bytes per row. The colour component count is
                            // not applied here.
                            imageDataSize = (w + 7) / 8;
                            break;
                        case 8:
                            // At 8 bits a row is w * nc bytes, so a 100-pixel RGB row is 300
                            // bytes.
                            imageDataSize = w * nc;
                            break;
                    }

                    //Skip expected image length.
                    currentUserData.CheckView.Position += h * imageDataSize;

                    // Marks the preceding byte as a separator, so the search loop can match an EI
                    // found right here.
                    bi = 0x20;
                }
            }


            while (bi != -1) // find EI
            {
                if (bi == 0x45) // Character E
                {
                    bi = currentUserData.CheckView.ReadByte();
                    if (bi == 0x49 && AspectContext.DisconnectServer(currentUserData.CheckView.Peek()) && (AspectContext.DisconnectServer(mark) || mark == 0x3e || mark == 0x7e))
                        break;
                }

                mark = bi;
                bi = currentUserData.CheckView.ReadByte();
            }

            // The image is null when decodeImageData is false. In that case the call only advances
            // the reader past the image.
            return image;
        }
    }
}
