/*
 * Turns a PDF content stream into a flat list of visual objects: paths, images, shadings, text
 * runs and, optionally, wrapper objects for form XObjects. HandleOperator is called once per
 * operator. It updates the graphics state on top of the inherited stack, collects path segments in
 * pathHeader until a painting or clipping operator turns them into an object, and hands font and
 * text-showing operators to a DialogEditor. Each emitted object gets a snapshot of the current
 * CTM, clip, alphas and graphics-state name, plus the active marked-content ID. Form XObjects are
 * parsed by a nested ActionEditor that shares the context and the form stack.
 */
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Graphics.Operators;
using Mivoza.Pdf.Imaging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mivoza.Pdf.Pcl
{
    /// <summary>
	/// Represents PDF content stream parser.
	/// </summary>
	class ActionEditor : PdfContentParser
    {
        /// <summary>
        /// Content stream container handed to the constructor of every visual object this parser
        /// emits, so each object knows which stream it came from.
        /// </summary>
        PdfContentStreamContainer caption;
        /// <summary>
        /// Helper that receives the Tf and text-showing operators and collects the resulting text
        /// pieces in its DetachPane list.
        /// </summary>
        DialogEditor uriToken;

        /// <summary>
        /// Path segments collected since the last painting, clipping or n operator. Their points
        /// are still untransformed and only pass through the CTM when the path is painted.
        /// </summary>
        List<PdfPathItem> pathHeader;
        /// <summary>
        /// Output list of emitted visual objects, in the order their operators occur in the stream.
        /// </summary>
        List<PdfVisualObject> nodeInstance;
        /// <summary>
        /// MCID of the marked-content sequence that is open now, or -1 when none is open. Every
        /// emitted object is tagged with it.
        /// </summary>
        int previousSyncObject;
        /// <summary>
        /// Count of marked-content operators opened while an MCID is active. The MCID is dropped
        /// when this count falls back to zero.
        /// </summary>
        int firstTimer;
        /// <summary>
        /// Form XObject streams now being parsed along the current nesting path. A nested parser
        /// shares this list so that it can spot recursion.
        /// </summary>
        List<PdfCosStream> formStack;

        /// <summary>
		/// Initializes a new instance of the ActionEditor class.
		/// </summary>
		/// <param name="contentStream">Content stream.</param>
		internal ActionEditor(PdfContentStreamContainer contentStream, int nameID)
            : this(new PdfGraphicsState(), contentStream, nameID)
        {
        }

        /// <summary>
		/// Initializes a new instance of the ActionEditor class.
		/// </summary>
		/// <param name="graphicsState">Graphics state.</param>
		/// <param name="contentStream">Content stream.</param>
		internal ActionEditor(PdfGraphicsState graphicsState, PdfContentStreamContainer contentStream, int keywordsCount)
            : base(graphicsState)
        {
            // Each parser starts with empty path and output lists. Its own DialogEditor is built
            // over the given graphics state.
            this.nodeInstance = new List<PdfVisualObject>();
            this.uriToken = new DialogEditor(graphicsState);
            this.pathHeader = new List<PdfPathItem>();
            // keywordsCount is the MCID inherited from an enclosing parser, or -1 when there is
            // none.
            this.previousSyncObject = keywordsCount;
            // An inherited MCID counts as one open sequence, so an EMC inside the form does not
            // clear it.
            this.firstTimer = keywordsCount != -1 ? 1 : 0;
            // contentStream becomes the container for every object this instance emits, including
            // objects nested inside a form wrapper.
            this.caption = contentStream;
            // A new empty stack is replaced by the parent's list when this instance parses a form
            // XObject.
            this.formStack = new List<PdfCosStream>();
        }

        /// <summary>
        /// Gets a list of visual objects.
        /// </summary>
        internal List<PdfVisualObject> ReplaceIcon
        {
            // Returns the live list rather than a copy, so the caller sees every object added
            // until parsing ends.
            get { return this.nodeInstance; }
        }

        /// <summary>
        /// Dispatches a single operator. Branches that end in return are fully handled. A branch
        /// that does not return, such as gs, a BDC with no active MCID, or an SCN without a pattern
        /// name, simply falls through to the end of the method, so nothing more happens. Operators
        /// with no branch are ignored.
        /// </summary>
        public override void HandleOperator(PdfContentStreamOperatorType op, double[] doubleOperands, List<PdfCosObject> objectOperands)
        {
            // Context is set after construction (the form branch below does so), so it is
            // forwarded to the text helper on every call rather than once.
            TextFileProvider ctx = this.context as TextFileProvider;

            this.uriToken.Context = ctx;

            // The top of the state stack is edited in place by most handlers. q and Q change which
            // object Peek returns.
            PdfGraphicsState state = this.graphicsState.Peek();

            if (op == PdfContentStreamOperatorType.BeginMarkedContentPropertyList)
            {
                PdfCosDictionary propertiesValue = null;

                // Under the PDF standard the first BDC operand is the tag and the second is the
                // property list. A property list given as a resource name instead of an inline
                // dictionary yields null here, so no MCID is read from it.
                if (objectOperands.Count > 1)
                {
                    propertiesValue = objectOperands[1] as PdfCosDictionary;
                }

                if (propertiesValue != null)
                {
                    // -1 is returned when the dictionary has no MCID entry.
                    int mcid = propertiesValue.RegisterMemory(PdfNames.MCID, -1);

                    // Only the outermost MCID is adopted. A nested BDC with its own MCID leaves
                    // the outer value in place, so inner objects keep the outer tag.
                    if (mcid != -1 && this.previousSyncObject == -1)
                    {
                        this.previousSyncObject = mcid;
                    }
                }

                // Any BDC opened while an MCID is active is counted, even one with no MCID. Trace:
                // BDC with MCID 5 gives previousSyncObject 5 and count 1. A nested BMC makes 2.
                // EMC makes 1. A final EMC makes 0 and clears the MCID. A BDC with no MCID while
                // none is active is not counted.
                if (this.previousSyncObject != -1)
                {
                    this.firstTimer++;
                    return;
                }
            }
            else if (op == PdfContentStreamOperatorType.BeginMarkedContent)
            {
                // A BMC is counted only inside an active MCID, so that its matching EMC does not
                // end the tagged sequence too early.
                if (this.firstTimer > 0)
                {
                    this.firstTimer++;
                    return;
                }
            }
            else if (op == PdfContentStreamOperatorType.EndMarkedContent)
            {
                // The count never drops below zero, so a stray EMC leaves it at zero.
                if (this.firstTimer > 0)
                {
                    this.firstTimer--;
                }

                // When the count falls back to zero, the tag is cleared.
                if (this.firstTimer == 0)
                {
                    // Setting the MCID to -1 also covers an EMC that closes an uncounted BDC, in
                    // which case the value is already -1.
                    this.previousSyncObject = -1;
                    return;
                }
            }
            else if (op == PdfContentStreamOperatorType.SaveGraphicsState)
            {
                // q pushes a new state built from the current one, so later changes land on the
                // copy and Q can discard them.
                this.graphicsState.Push(new PdfGraphicsState(state));
                return;
            }
            else if (op == PdfContentStreamOperatorType.RestoreGraphicsState)
            {
                // Q pops the top state, so every change made since the matching q stops applying.
                this.graphicsState.Pop();
                return;
            }
            else if (op == PdfContentStreamOperatorType.SetGraphicsState)
            {
                // The gs operand names an ExtGState resource. The name is stored on the state and
                // copied into every emitted object as DetachAspect.
                PdfCosName graphicsStateID = objectOperands[0] as PdfCosName;
                state.RegisterMemory = graphicsStateID.Value;
                // The lookup starts from ctx.OpenStream, which is the page or, during a nested
                // parse, the form being parsed.
                PdfCosDictionary extGState = this.FindExtGStateInResources((this.context as TextFileProvider).OpenStream, graphicsStateID);

                if (extGState != null)
                {
                    // ca sets the fill alpha and CA the stroke alpha. A missing key keeps the
                    // current value.
                    state.FillAlpha = extGState.GetKeyValueAsNumber(PdfNames.ca, state.FillAlpha);
                    state.StrokeAlpha = extGState.GetKeyValueAsNumber(PdfNames.CA, state.StrokeAlpha);

                    try
                    {
                        // The blend-mode name has its leading slash removed and is matched against
                        // PdfBlendMode ignoring case. For example, "/Multiply" becomes "Multiply".
                        string blendModeName = extGState.GetKeyValueAsString(PdfNames.BM, "/Normal");
                        // A name that matches no enum member, or any other failure in reading BM,
                        // is swallowed, and the earlier blend mode stays in force.
                        state.BlendMode = (PdfBlendMode)Enum.Parse(typeof(PdfBlendMode), blendModeName.Substring(1), true);
                    }
                    catch
                    {
                    }
                }
            }
            else if (op == PdfContentStreamOperatorType.ConcatenateMatrix)
            {
                // cm folds its matrix into the CTM of the top state. Segments still pending in
                // pathHeader are unaffected until they are painted.
                this.HandleConcatenateMatrix(state, doubleOperands);
                return;
            }
            else if (op == PdfContentStreamOperatorType.SetLineWidth)
            {
                this.HandleSetLineWidth(state, doubleOperands);
                return;
            }
            else if (op == PdfContentStreamOperatorType.SetLineCap)
            {
                this.HandleSetLineCap(state, doubleOperands);
                return;
            }
            else if (op == PdfContentStreamOperatorType.SetLineJoin)
            {
                this.HandleSetLineJoin(state, doubleOperands);
                return;
            }
            else if (op == PdfContentStreamOperatorType.SetLineDashPattern)
            {
                this.HandleSetLineDashPattern(state, doubleOperands, objectOperands);
                return;
            }
            else if (op == PdfContentStreamOperatorType.MoveTo || op == PdfContentStreamOperatorType.LineTo)
            {
                // Coordinates are read from operand index 1 onward, as in every path operator
                // below. Points are stored as given, in user space.
                PdfPathItem pathItem = new PdfPathItem(op == PdfContentStreamOperatorType.MoveTo ? PdfPathItemType.MoveTo : PdfPathItemType.LineTo)
                {
                    Points = new[] { new PdfPoint(doubleOperands[1], doubleOperands[2]) }
                };

                this.pathHeader.Add(pathItem);
                return;
            }
            else if (op == PdfContentStreamOperatorType.CCurveTo)
            {
                // c stores both control points and the end point, in operand order.
                PdfPathItem pathItem = new PdfPathItem(PdfPathItemType.CCurveTo)
                {
                    Points = new[] {
						new PdfPoint(doubleOperands[1], doubleOperands[2]),
						new PdfPoint(doubleOperands[3], doubleOperands[4]),
						new PdfPoint(doubleOperands[5], doubleOperands[6])
					}
                };

                this.pathHeader.Add(pathItem);
                return;
            }
            else if (op == PdfContentStreamOperatorType.VCurveTo || op == PdfContentStreamOperatorType.YCurveTo)
            {
                // v and y carry two points each. The type recorded on the item tells which control
                // point is implied.
                PdfPathItem pathItem = new PdfPathItem(op == PdfContentStreamOperatorType.VCurveTo ? PdfPathItemType.VCurveTo : PdfPathItemType.YCurveTo)
                {
                    Points = new[] {
						new PdfPoint(doubleOperands[1], doubleOperands[2]),
						new PdfPoint(doubleOperands[3], doubleOperands[4])
					}
                };

                this.pathHeader.Add(pathItem);
                return;
            }
            else if (op == PdfContentStreamOperatorType.Rectangle)
            {
                // The rectangle is stored as two opposite corners. For example, re 10 20 30 40
                // gives (10,20) and (40,60).
                PdfPathItem pathItem = new PdfPathItem(PdfPathItemType.Rectangle)
                {
                    Points = new[] {
						new PdfPoint(doubleOperands[1], doubleOperands[2]),
						new PdfPoint(doubleOperands[1] + doubleOperands[3], doubleOperands[2] + doubleOperands[4])
					}
                };

                this.pathHeader.Add(pathItem);
                return;
            }
            else if (op == PdfContentStreamOperatorType.CloseSubpath)
            {
                // h only records a close marker, which has no points.
                PdfPathItem pathItem = new PdfPathItem(PdfPathItemType.CloseSubpath);
                this.pathHeader.Add(pathItem);
                return;
            }
            else if (op == PdfContentStreamOperatorType.Stroke)
            {
                // S emits a stroke-only path and empties the pending segments.
                this.GenerateMethod(state);
                return;
            }
            else if (op == PdfContentStreamOperatorType.CloseStroke)
            {
                // s is handled as h followed by S.
                PdfPathItem pathItem = new PdfPathItem(PdfPathItemType.CloseSubpath);
                this.pathHeader.Add(pathItem);
                this.GenerateMethod(state);
                return;
            }
            else if (op == PdfContentStreamOperatorType.FillNonZero || op == PdfContentStreamOperatorType.FillNonZero2 || op == PdfContentStreamOperatorType.FillOddEven)
            {
                // f, F and f* emit a fill-only path. Only f* selects even-odd filling.
                this.UpdateView(state, op);
                return;
            }
            else if (op == PdfContentStreamOperatorType.FillNonZeroStroke || op == PdfContentStreamOperatorType.FillEvenOddStroke)
            {
                this.EnableAssistant(state, op);
                return;
            }
            else if (op == PdfContentStreamOperatorType.CloseFillNonZeroStroke || op == PdfContentStreamOperatorType.CloseFillEvenOddStroke)
            {
                // b and b* add a close marker and then share the fill-and-stroke path of B and B*.
                PdfPathItem pathItem = new PdfPathItem(PdfPathItemType.CloseSubpath);
                this.pathHeader.Add(pathItem);
                this.EnableAssistant(state, op);
                return;
            }
            else if (op == PdfContentStreamOperatorType.EndPath)
            {
                // n ends the path without painting. It is also the usual way a clip set by W or W*
                // is completed.
                this.PublishMethod(state);
                return;
            }
            else if (op == PdfContentStreamOperatorType.SetClipNonZero || op == PdfContentStreamOperatorType.SetClipEvenOdd)
            {
                // W and W* emit the clipping path right away and leave the segments pending for
                // the painting operator or n that follows.
                this.UpdateVector(state, op);
                return;
            }
            else if (op == PdfContentStreamOperatorType.DisplayXObject)
            {
                // Do looks the XObject name up in the current resources. Subtypes other than Image
                // and Form fall through and produce nothing.
                PdfCosName xObjectID = objectOperands[0] as PdfCosName;
                PdfCosStream xObjectStream = (PdfCosStream)this.FindXObjectInResources(ctx.OpenStream, xObjectID);

                if (xObjectStream != null)
                {
                    // An empty string is the default when /Subtype is missing, which matches
                    // neither branch.
                    string subtype = xObjectStream.EditComponent("/Subtype", "");

                    if (subtype == "/Image")
                    {
                        // Pixel data is decoded only when ctx.ToggleSelection is set. Otherwise an
                        // empty PdfVisualImage carries just the metadata filled in below.
                        PdfVisualImage image = ctx.ToggleSelection ? PdfImageDecoder.Decode(xObjectStream, false, true, null) : new PdfVisualImage();

                        image.ImageID = xObjectID.Value;
                        // An image fills the unit square in user space, so transforming its four
                        // corners by the CTM gives where it lands on the page.
                        PdfPoint[] imageCorners = { new PdfPoint(0, 0), new PdfPoint(1, 0), new PdfPoint(1, 1), new PdfPoint(0, 1) };
                        state.CTM.TransformPoints(imageCorners);
                        image.ImageCorners = imageCorners;
                        // Width and Height are the pixel dimensions from the image dictionary, 0
                        // when missing.
                        image.Width = xObjectStream.RegisterMemory(PdfNames.Width, 0);
                        image.Height = xObjectStream.RegisterMemory(PdfNames.Height, 0);

                        // Resolution is pixels times 72 over displayed size. For example, Width
                        // 600 and DisplayWidth 144 give DpiX 300. A zero display size skips the
                        // division and leaves the DPI unset.
                        if (image.DisplayWidth != 0)
                        {
                            image.DpiX = image.Width * 72 / image.DisplayWidth;
                        }

                        if (image.DisplayHeight != 0)
                        {
                            image.DpiY = image.Height * 72 / image.DisplayHeight;
                        }

                        image.BitsPerComponent = xObjectStream.RegisterMemory(PdfNames.BitsPerComponent, 0);

                        // The color space is built only when the dictionary has one, so masks and
                        // images without /ColorSpace keep the default.
                        if (xObjectStream[PdfNames.ColorSpace] != null)
                        {
                            image.ColorSpace = PdfColorSpace.CreateFromCosColorSpace(xObjectStream[PdfNames.ColorSpace]);
                        }

                        PdfImageVisualObject imageElement = new PdfImageVisualObject(image, caption);
                        imageElement.CTM = new PdfMatrix(state.CTM);
                        imageElement.GraphicsState = new PdfVisualObjectGraphicsState();
                        // The object keeps a reference to the current clipping path object, which
                        // is null until a W or W* has run in this state.
                        imageElement.GraphicsState.ClippingPath = state.GenerateMemory;
                        imageElement.GraphicsState.FillAlpha = state.FillAlpha;
                        imageElement.GraphicsState.StrokeAlpha = state.StrokeAlpha;
                        imageElement.GraphicsState.DetachAspect = state.RegisterMemory;
                        // Every emitted object is tagged with the MCID active at the moment it is
                        // drawn.
                        imageElement.MarkedContentIndex = this.previousSyncObject;
                        this.nodeInstance.Add(imageElement);
                        return;
                    }
                    else if (string.Equals(subtype, "/Form"))
                    {
                        // A form already being parsed further up the nesting path is skipped,
                        // which stops a form that draws itself, directly or indirectly, from
                        // recursing without end.
                        if (this.formStack.Any(f => object.ReferenceEquals(f, xObjectStream)))
                        {
                            return;
                        }

                        PdfCosArray matrixValue = xObjectStream[PdfNames.Matrix] as PdfCosArray;

                        if (matrixValue != null)
                        {
                            // The form's /Matrix is multiplied into the CTM of a new state built
                            // from the current one. That state is then used by the nested parser
                            // and by the wrapper object's CTM and corners.
                            PdfMatrix m = new PdfMatrix(matrixValue.LoadConfig());
                            state = new PdfGraphicsState(state);
                            state.CTM.Multiply(m);
                        }

                        // The nested parser inherits the current MCID, so the form's content is
                        // tagged with it. Its counter starts at 1, as the constructor notes.
                        ActionEditor formXObjectContentStreamParser = new ActionEditor(state, new PdfFormXObject(xObjectStream), this.previousSyncObject);
                        // While the form is parsed, its /Parent points at the enclosing resource
                        // holder, and ctx.OpenStream points at the form, so resource lookups
                        // inside it start from the form. Both are reset after parsing.
                        xObjectStream[PdfNames.Parent] = ctx.OpenStream;
                        PdfCosDictionary parent = ctx.OpenStream;
                        ctx.OpenStream = xObjectStream;
                        formXObjectContentStreamParser.Context = ctx;
                        // Sharing the list and pushing this form before parsing lets deeper levels
                        // see it. It is popped right after, so sibling uses of the same form are
                        // not skipped.
                        formXObjectContentStreamParser.formStack = this.formStack;
                        this.formStack.Add(xObjectStream);
                        formXObjectContentStreamParser.ParseContent(xObjectStream.DecodedStream, true, true);
                        this.formStack.RemoveAt(this.formStack.Count - 1);
                        xObjectStream[PdfNames.Parent] = null;
                        ctx.OpenStream = parent;

                        // With ctx.BatchBuildView set, the form's objects are wrapped in a single
                        // form object. Without it they are copied straight into this parser's
                        // output.
                        if (ctx.BatchBuildView)
                        {
                            PdfPoint[] formXObjectCorners = null;
                            double ll_x = 0;
                            double ll_y = 0;
                            double ur_x = 0;
                            double ur_y = 0;
                            // With no /BBox, the corners stay null and the width and height stay
                            // 0.
                            PdfCosArray bboxValue = xObjectStream[PdfNames.BBox] as PdfCosArray;

                            if (bboxValue != null)
                            {
                                double[] bbox = bboxValue.LoadConfig();
                                // Min and Max put the corners in order, so a reversed box still
                                // gives a positive size. For example, [100 50 0 0] gives (0,0) to
                                // (100,50), a width of 100 and a height of 50.
                                ll_x = Math.Min(bbox[0], bbox[2]);
                                ll_y = Math.Min(bbox[1], bbox[3]);
                                ur_x = Math.Max(bbox[0], bbox[2]);
                                ur_y = Math.Max(bbox[1], bbox[3]);
                                PdfPoint[] rectangle = { new PdfPoint(ll_x, ll_y), new PdfPoint(ur_x, ll_y), new PdfPoint(ur_x, ur_y), new PdfPoint(ll_x, ur_y) };
                                // The corners go through the CTM that includes the form's /Matrix.
                                // Width and Height below stay in the form's own units.
                                state.CTM.TransformPoints(rectangle);
                                formXObjectCorners = rectangle;
                            }

                            // The children are copied into a new list before being wrapped in a
                            // PdfVisualObjectCollection.
                            List<PdfVisualObject> elements = new List<PdfVisualObject>();

                            for (int i = 0; i < formXObjectContentStreamParser.ReplaceIcon.Count; i++)
                            {
                                elements.Add(formXObjectContentStreamParser.ReplaceIcon[i]);
                            }

                            PdfFormXObjectVisualObject formXObjectElement = new PdfFormXObjectVisualObject(caption);
                            formXObjectElement.FormXObjectID = xObjectID.Value;
                            formXObjectElement.VisualObjects = new PdfVisualObjectCollection(elements);
                            formXObjectElement.CTM = new PdfMatrix(state.CTM);
                            formXObjectElement.GraphicsState = new PdfVisualObjectGraphicsState();
                            formXObjectElement.GraphicsState.FillAlpha = state.FillAlpha;
                            formXObjectElement.GraphicsState.StrokeAlpha = state.StrokeAlpha;
                            formXObjectElement.GraphicsState.ClippingPath = state.GenerateMemory;
                            formXObjectElement.GraphicsState.DetachAspect = state.RegisterMemory;
                            formXObjectElement.FormXObjectCorners = formXObjectCorners;
                            formXObjectElement.Width = ur_x - ll_x;
                            formXObjectElement.Height = ur_y - ll_y;
                            // A /Group dictionary marks the form as a group, recorded as the
                            // wrapper's TransparencyGroup.
                            PdfCosDictionary groupValue = xObjectStream[PdfNames.Group] as PdfCosDictionary;

                            if (groupValue != null)
                            {
                                formXObjectElement.TransparencyGroup = PdfGroupXObject.CreateFromCosDictionary(groupValue);
                            }

                            // The wrapper takes the MCID of the enclosing parser. The children
                            // already carry the MCID their own parser tracked.
                            formXObjectElement.MarkedContentIndex = this.previousSyncObject;
                            this.nodeInstance.Add(formXObjectElement);
                        }
                        else
                        {
                            // Flattened mode adds the children in their drawing order, right after
                            // anything this parser emitted earlier.
                            for (int i = 0; i < formXObjectContentStreamParser.ReplaceIcon.Count; i++)
                            {
                                this.nodeInstance.Add(formXObjectContentStreamParser.ReplaceIcon[i]);
                            }
                        }

                        return;
                    }
                }
            }
            else if (op == PdfContentStreamOperatorType.BeginImage)
            {
                // The inline image dictionary is built from the parser's work buffer, which holds
                // the data collected for the inline image.
                PdfCosDictionary imageDictionary = currentUserData.CopyMenuItem(this.workBuffer, 0, 0);
                PdfVisualImage image = new PdfVisualImage();
                // Inline images have no resource name, so ImageID is null.
                image.ImageID = null;
                PdfPoint[] imageCorners = { new PdfPoint(0, 0), new PdfPoint(1, 0), new PdfPoint(1, 1), new PdfPoint(0, 1) };
                state.CTM.TransformPoints(imageCorners);
                image.ImageCorners = imageCorners;
                // Inline images may use the short keys /W and /H. The short key is tried when the
                // full key gives 0.
                image.Width = imageDictionary.RegisterMemory("/Width", 0);

                if (image.Width == 0)
                {
                    image.Width = imageDictionary.RegisterMemory("/W", 0);
                }

                image.Height = imageDictionary.RegisterMemory("/Height", 0);

                if (image.Height == 0)
                {
                    image.Height = imageDictionary.RegisterMemory("/H", 0);
                }

                // Same DPI rule as for XObject images: pixels times 72 over displayed size,
                // skipped when the displayed size is zero.
                if (image.DisplayWidth != 0)
                {
                    image.DpiX = image.Width * 72 / image.DisplayWidth;
                }

                if (image.DisplayHeight != 0)
                {
                    image.DpiY = image.Height * 72 / image.DisplayHeight;
                }

                // Stream, color space and bits per component are taken only when HandleInlineImage
                // returns an image. Otherwise the object keeps just its size and placement.
                PdfVisualImage inlineImage = this.HandleInlineImage(new PdfContentStreamContainer(ctx.OpenStream as PdfCosDictionaryContainer), imageDictionary, ctx.ToggleSelection);

                if (inlineImage != null)
                {
                    image.ImageStream = inlineImage.ImageStream;
                    image.ColorSpace = inlineImage.ColorSpace;
                    image.BitsPerComponent = inlineImage.BitsPerComponent;
                }

                PdfImageVisualObject imageElement = new PdfImageVisualObject(image, caption);
                imageElement.CTM = new PdfMatrix(state.CTM);
                imageElement.GraphicsState = new PdfVisualObjectGraphicsState();
                imageElement.GraphicsState.ClippingPath = state.GenerateMemory;
                imageElement.GraphicsState.FillAlpha = state.FillAlpha;
                imageElement.GraphicsState.StrokeAlpha = state.StrokeAlpha;
                imageElement.GraphicsState.DetachAspect = state.RegisterMemory;
                imageElement.MarkedContentIndex = this.previousSyncObject;
                this.nodeInstance.Add(imageElement);
                return;
            }
            else if (op == PdfContentStreamOperatorType.SetStrokeColorSpace)
            {
                // CS and cs resolve the color-space name against the current resources.
                this.HandleSetStrokeColorSpace(state, ctx.OpenStream, objectOperands[0] as PdfCosName);
                return;
            }
            else if (op == PdfContentStreamOperatorType.SetFillColorSpace)
            {
                this.HandleSetFillColorSpace(state, ctx.OpenStream, objectOperands[0] as PdfCosName);
                return;
            }
            else if (op == PdfContentStreamOperatorType.SetStrokeColor)
            {
                this.HandleSetStrokeColor(state, doubleOperands);
                return;
            }
            else if (op == PdfContentStreamOperatorType.SetStrokeColorN)
            {
                // SCN first sets the numeric components. The name operand is then checked only
                // when the stroke space is Pattern.
                this.HandleSetStrokeColor(state, doubleOperands);

                if (objectOperands.Count > 0 && state.StrokeColorSpace.Type == PdfColorSpaceType.Pattern)
                {
                    PdfCosName strokePatternId = objectOperands[0] as PdfCosName;
                    state.StrokePatternColorID = strokePatternId.Value;
                    // The stroke space is replaced by a new pattern color space with no base
                    // space. Its NavigateQueue holds the pattern name, which is also stored as
                    // StrokePatternColorID.
                    state.StrokeColorSpace = new PdfPatternColorSpace(null);
                    (state.StrokeColorSpace as PdfPatternColorSpace).NavigateQueue = strokePatternId.Value;
                    return;
                }
            }
            else if (op == PdfContentStreamOperatorType.SetFillColor)
            {
                this.HandleSetFillColor(state, doubleOperands);
                return;
            }
            else if (op == PdfContentStreamOperatorType.SetFillColorN)
            {
                // scn mirrors SCN for the fill side: numeric components first, then the pattern
                // name when the fill space is Pattern.
                this.HandleSetFillColor(state, doubleOperands);

                if (objectOperands.Count > 0 && state.FillColorSpace.Type == PdfColorSpaceType.Pattern)
                {
                    PdfCosName fillPatternId = objectOperands[0] as PdfCosName;
                    state.FillPatternColorID = fillPatternId.Value;
                    state.FillColorSpace = new PdfPatternColorSpace(null);
                    (state.FillColorSpace as PdfPatternColorSpace).NavigateQueue = fillPatternId.Value;
                    return;
                }
            }
            else if (op == PdfContentStreamOperatorType.SetRgbStroke)
            {
                this.HandleSetRgbStroke(state, doubleOperands);
                return;
            }
            else if (op == PdfContentStreamOperatorType.SetRgbFill)
            {
                this.HandleSetRgbFill(state, doubleOperands);
                return;
            }
            else if (op == PdfContentStreamOperatorType.SetCmykStroke)
            {
                this.HandleSetCmykStroke(state, doubleOperands);
                return;
            }
            else if (op == PdfContentStreamOperatorType.SetCmykFill)
            {
                this.HandleSetCmykFill(state, doubleOperands);
                return;
            }
            else if (op == PdfContentStreamOperatorType.SetGrayStroke)
            {
                this.HandleSetGrayStroke(state, doubleOperands);
                return;
            }
            else if (op == PdfContentStreamOperatorType.SetGrayFill)
            {
                this.HandleSetGrayFill(state, doubleOperands);
                return;
            }
            else if (op == PdfContentStreamOperatorType.SetShading)
            {
                // sh emits a shading object only when the name resolves to a dictionary. Otherwise
                // nothing is emitted and the branch falls through.
                if (objectOperands.Count > 0)
                {
                    PdfCosName shadingId = objectOperands[0] as PdfCosName;
                    PdfCosDictionaryContainer shadingDictionary = this.FindShadingInResources(ctx.OpenStream, shadingId) as PdfCosDictionaryContainer;

                    if (shadingDictionary != null)
                    {
                        // The shading is built from the resource dictionary and is not clipped to
                        // any pending path.
                        PdfShading shading = PdfShading.CreateShading(shadingDictionary);

                        PdfShadingVisualObject shadingElement = new PdfShadingVisualObject(caption);
                        shadingElement.Shading = shading;
                        shadingElement.ShadingID = shadingId.Value;
                        shadingElement.CTM = new PdfMatrix(state.CTM);
                        shadingElement.GraphicsState = new PdfVisualObjectGraphicsState();
                        shadingElement.GraphicsState.ClippingPath = state.GenerateMemory;
                        shadingElement.GraphicsState.FillAlpha = state.FillAlpha;
                        shadingElement.GraphicsState.StrokeAlpha = state.StrokeAlpha;
                        shadingElement.GraphicsState.DetachAspect = state.RegisterMemory;
                        shadingElement.MarkedContentIndex = this.previousSyncObject;
                        this.nodeInstance.Add(shadingElement);
                        return;
                    }
                }
            }
            else if (op == PdfContentStreamOperatorType.BeginText)
            {
                // BT and the text-state operators below change only the top graphics state. No
                // objects are emitted.
                this.HandleBeginText(state);
                return;
            }
            else if (op == PdfContentStreamOperatorType.SetTextMatrix)
            {
                this.HandleSetTextMatrix(state, doubleOperands);
                return;
            }
            else if (op == PdfContentStreamOperatorType.MoveTextPosition)
            {
                this.HandleMoveTextPosition(state, doubleOperands);
                return;
            }
            else if (op == PdfContentStreamOperatorType.MoveTextPositionSetLeading)
            {
                this.HandleMoveTextPositionSetLeading(state, doubleOperands);
                return;
            }
            else if (op == PdfContentStreamOperatorType.MoveStartNextTextLine)
            {
                this.HandleMoveStartNextTextLine(state);
                return;
            }
            else if (op == PdfContentStreamOperatorType.SetCharacterSpacing)
            {
                this.HandleSetCharacterSpacing(state, doubleOperands);
                return;
            }
            else if (op == PdfContentStreamOperatorType.SetWordSpacing)
            {
                this.HandleSetWordSpacing(state, doubleOperands);
                return;
            }
            else if (op == PdfContentStreamOperatorType.SetTextHorizontalScaling)
            {
                this.HandleSetTextHorizontalScaling(state, doubleOperands);
                return;
            }
            else if (op == PdfContentStreamOperatorType.SetTextLeading)
            {
                this.HandleSetTextLeading(state, doubleOperands);
                return;
            }
            else if (op == PdfContentStreamOperatorType.SetTextRendering)
            {
                this.HandleSetTextRendering(state, doubleOperands);
                return;
            }
            else if (op == PdfContentStreamOperatorType.SetTextRise)
            {
                this.HandleSetTextRise(state, doubleOperands);
                return;
            }
            else if (op == PdfContentStreamOperatorType.SetTextFontAndSize)
            {
                // Because q and Q change the object Peek returns, the current state is handed to
                // the text helper before each forwarded operator.
                this.uriToken.ResolveAction(state);
                this.uriToken.HandleOperator(op, doubleOperands, objectOperands);
                return;
            }
            else if (op == PdfContentStreamOperatorType.ShowText
                || op == PdfContentStreamOperatorType.ShowText2
                || op == PdfContentStreamOperatorType.ShowText3
                || op == PdfContentStreamOperatorType.ShowText4)
            {
                // After a text-showing operator, the helper's DetachPane holds the pieces produced
                // by that operator.
                this.uriToken.ResolveAction(state);
                this.uriToken.HandleOperator(op, doubleOperands, objectOperands);

                // Each piece becomes its own text object, with a snapshot of the CTM, text matrix,
                // clip, alphas, spacing, font and MCID.
                for (int i = 0; i < this.uriToken.DetachPane.Count; i++)
                {
                    PdfTextVisualObject textElement = new PdfTextVisualObject(this.uriToken.DetachPane[i], caption);
                    textElement.RenderingMode = state.TextRenderingMode;
                    textElement.CTM = new PdfMatrix(state.CTM);
                    // The text matrix is copied after the helper has handled the operator.
                    textElement.TextMatrix = new PdfMatrix(state.Tm);
                    textElement.GraphicsState = new PdfVisualObjectGraphicsState();
                    textElement.GraphicsState.ClippingPath = state.GenerateMemory;
                    textElement.GraphicsState.FillAlpha = state.FillAlpha;
                    textElement.GraphicsState.StrokeAlpha = state.StrokeAlpha;
                    textElement.GraphicsState.DetachAspect = state.RegisterMemory;
                    textElement.CharacterSpacing = state.CharacterSpacing;
                    textElement.WordSpacing = state.WordSpacing;
                    textElement.HorizontalScaling = state.HorizontalScaling;
                    textElement.TextLeading = state.TextLeading;
                    textElement.TextRise = state.TextRise;
                    textElement.FontDictionary = state.FontDictionary;
                    textElement.FontID = state.FontDictionaryID;
                    textElement.MarkedContentIndex = this.previousSyncObject;
                    this.nodeInstance.Add(textElement);
                }

                // Clearing the helper's list keeps the next text operator from emitting these
                // pieces again.
                this.uriToken.DetachPane.Clear();
                return;
            }
        }

        /// <summary>
        /// Builds the stroke pen of a path from the current state: color, width, caps, joins and
        /// dash.
        /// </summary>
        private void ExtractQueue(PdfGraphicsState graphicsState, PdfPathVisualObject pathElement)
        {
            if (graphicsState.StrokeColorSpace.Type == PdfColorSpaceType.Pattern)
            {
                // With a Pattern stroke space, the resolved color is expected to be a
                // PdfPatternColor and is wrapped in a pattern pen. Any other space gives a plain
                // solid pen.
                pathElement.Pen = new PdfPatternPen(graphicsState.StrokeColorSpace.BatchBuildView(graphicsState.StrokeColor) as PdfPatternColor, graphicsState.LineWidth);
            }
            else
            {
                pathElement.Pen = new PdfPen(graphicsState.StrokeColorSpace.BatchBuildView(graphicsState.StrokeColor), graphicsState.LineWidth);
            }

            // Cap, join, dash pattern and dash phase are copied the same way whichever pen type
            // was built.
            pathElement.Pen.LineCap = graphicsState.LineCap;
            pathElement.Pen.LineJoin = graphicsState.LineJoin;
            pathElement.Pen.DashPattern = graphicsState.DashPattern;
            pathElement.Pen.DashOffset = graphicsState.DashPhase;
        }

        /// <summary>
        /// Copies the pending segments and maps each point through the CTM in force when the path
        /// is painted, not the one in force when it was built.
        /// </summary>
        private List<PdfPathItem> CloneOutline(PdfGraphicsState state)
        {
            List<PdfPathItem> items = new List<PdfPathItem>();

            for (int i = 0; i < this.pathHeader.Count; i++)
            {
                PdfPathItem pathItemO = new PdfPathItem(this.pathHeader[i]);

                // Close-subpath items have no points and are copied as they are.
                if (pathItemO.Points != null)
                {
                    for (int j = 0; j < pathItemO.Points.Length; j++)
                    {
                        pathItemO.Points[j] = state.CTM.TransformPoint(pathItemO.Points[j]);
                    }
                }

                items.Add(pathItemO);
            }

            return items;
        }

        /// <summary>
        /// Emits a stroke-only path: a pen and no brush. It then starts a new pending list.
        /// </summary>
        private void GenerateMethod(PdfGraphicsState state)
        {
            List<PdfPathItem> pathItems = this.CloneOutline(state);
            PdfPathVisualObject pathElement = new PdfPathVisualObject(caption);
            pathElement.PathItems = new PdfPathItemCollection(pathItems);
            this.ExtractQueue(state, pathElement);
            pathElement.CTM = new PdfMatrix(state.CTM);
            pathElement.GraphicsState = new PdfVisualObjectGraphicsState();
            pathElement.GraphicsState.ClippingPath = state.GenerateMemory;
            pathElement.GraphicsState.FillAlpha = state.FillAlpha;
            pathElement.GraphicsState.StrokeAlpha = state.StrokeAlpha;
            pathElement.GraphicsState.DetachAspect = state.RegisterMemory;
            pathElement.MarkedContentIndex = this.previousSyncObject;
            this.nodeInstance.Add(pathElement);
            // A new list is assigned rather than the old one cleared.
            this.pathHeader = new List<PdfPathItem>();
        }

        /// <summary>
        /// Emits a fill-only path: a brush and no pen, with the fill rule taken from the operator.
        /// </summary>
        private void UpdateView(PdfGraphicsState state, PdfContentStreamOperatorType op)
        {
            List<PdfPathItem> pathItems = this.CloneOutline(state);
            PdfPathVisualObject pathElement = new PdfPathVisualObject(caption);
            pathElement.PathItems = new PdfPathItemCollection(pathItems);
            // Only f* selects even-odd. f and F both give non-zero winding.
            pathElement.FillMode = op == PdfContentStreamOperatorType.FillOddEven ? PdfFillMode.EvenOdd : PdfFillMode.NonZeroWinding;

            // With a Pattern fill space, the resolved color is wrapped in a pattern brush.
            // Otherwise a solid brush is used.
            if (state.FillColorSpace.Type == PdfColorSpaceType.Pattern)
            {
                pathElement.Brush = new PdfPatternBrush(state.FillColorSpace.BatchBuildView(state.FillColor) as PdfPatternColor);
            }
            else
            {
                pathElement.Brush = new PdfBrush(state.FillColorSpace.BatchBuildView(state.FillColor));
            }

            pathElement.CTM = new PdfMatrix(state.CTM);
            pathElement.GraphicsState = new PdfVisualObjectGraphicsState();
            pathElement.GraphicsState.ClippingPath = state.GenerateMemory;
            pathElement.GraphicsState.FillAlpha = state.FillAlpha;
            pathElement.GraphicsState.StrokeAlpha = state.StrokeAlpha;
            pathElement.GraphicsState.DetachAspect = state.RegisterMemory;
            pathElement.MarkedContentIndex = this.previousSyncObject;
            this.nodeInstance.Add(pathElement);
            this.pathHeader = new List<PdfPathItem>();
        }

        /// <summary>
        /// Emits a path that is both filled and stroked. The even-odd operators (B* and b*) pick
        /// even-odd filling, and everything else is non-zero.
        /// </summary>
        private void EnableAssistant(PdfGraphicsState state, PdfContentStreamOperatorType op)
        {
            List<PdfPathItem> pathItems = this.CloneOutline(state);
            PdfPathVisualObject pathElement = new PdfPathVisualObject(caption);
            pathElement.PathItems = new PdfPathItemCollection(pathItems);
            // The fill rule comes from both the plain and the closing form of the even-odd
            // operator, so b* behaves like B* after its close marker.
            pathElement.FillMode = op == PdfContentStreamOperatorType.FillEvenOddStroke || op == PdfContentStreamOperatorType.CloseFillEvenOddStroke ? PdfFillMode.EvenOdd : PdfFillMode.NonZeroWinding;
            // The pen is built before the brush. Both take their colors from the same state.
            this.ExtractQueue(state, pathElement);

            if (state.FillColorSpace.Type == PdfColorSpaceType.Pattern)
            {
                pathElement.Brush = new PdfPatternBrush(state.FillColorSpace.BatchBuildView(state.FillColor) as PdfPatternColor);
            }
            else
            {
                pathElement.Brush = new PdfBrush(state.FillColorSpace.BatchBuildView(state.FillColor));
            }

            pathElement.CTM = new PdfMatrix(state.CTM);
            pathElement.GraphicsState = new PdfVisualObjectGraphicsState();
            pathElement.GraphicsState.ClippingPath = state.GenerateMemory;
            pathElement.GraphicsState.FillAlpha = state.FillAlpha;
            pathElement.GraphicsState.StrokeAlpha = state.StrokeAlpha;
            pathElement.GraphicsState.DetachAspect = state.RegisterMemory;
            pathElement.MarkedContentIndex = this.previousSyncObject;
            this.nodeInstance.Add(pathElement);
            // Resetting the pending list means a later n sees no segments and emits nothing.
            this.pathHeader = new List<PdfPathItem>();
        }

        /// <summary>
        /// Emits a clipping path object, then makes it the clip for every later object drawn in
        /// this state.
        /// </summary>
        private void UpdateVector(PdfGraphicsState state, PdfContentStreamOperatorType op)
        {
            List<PdfPathItem> pathItems = this.CloneOutline(state);
            PdfPathVisualObject pathElement = new PdfPathVisualObject(caption);
            pathElement.PathItems = new PdfPathItemCollection(pathItems);
            pathElement.FillMode = op == PdfContentStreamOperatorType.SetClipEvenOdd ? PdfFillMode.EvenOdd : PdfFillMode.NonZeroWinding;
            // IsClippingPath is what PublishMethod checks to tell that an n merely ends a W or W*
            // sequence.
            pathElement.IsClippingPath = true;
            pathElement.CTM = new PdfMatrix(state.CTM);
            pathElement.GraphicsState = new PdfVisualObjectGraphicsState();
            // The object's own ClippingPath is the clip in force before this one, so clips chain
            // through earlier clip objects.
            pathElement.GraphicsState.ClippingPath = state.GenerateMemory;
            pathElement.GraphicsState.FillAlpha = state.FillAlpha;
            pathElement.GraphicsState.StrokeAlpha = state.StrokeAlpha;
            pathElement.GraphicsState.DetachAspect = state.RegisterMemory;
            pathElement.MarkedContentIndex = this.previousSyncObject;
            this.nodeInstance.Add(pathElement);
            // Only the top state object is changed, so a Q that pops it brings back the state
            // object below, which this assignment does not touch.
            state.GenerateMemory = pathElement;
        }

        /// <summary>
        /// Handles n: ends the pending path without painting, and either drops it or emits it as a
        /// path with no pen or brush.
        /// </summary>
        private void PublishMethod(PdfGraphicsState state)
        {
            // n with no pending segments does nothing.
            if (this.pathHeader.Count == 0)
            {
                return;
            }

            PdfPathVisualObject pathElement = null;
            if (this.nodeInstance.Count > 0)
            {
                pathElement = this.nodeInstance[this.nodeInstance.Count - 1] as PdfPathVisualObject;

                // When the last emitted object is a clip, the segments are assumed to be the ones
                // W or W* already used, so they are dropped and not emitted twice.
                if (pathElement != null && pathElement.IsClippingPath)
                {
                    this.pathHeader = new List<PdfPathItem>();
                    return;
                }
            }

            // Otherwise the unpainted path is emitted with no pen and no brush, keeping its CTM,
            // clip and MCID.
            List<PdfPathItem> pathItems = this.CloneOutline(state);
            pathElement = new PdfPathVisualObject(caption);
            pathElement.PathItems = new PdfPathItemCollection(pathItems);
            pathElement.CTM = new PdfMatrix(state.CTM);
            pathElement.GraphicsState = new PdfVisualObjectGraphicsState();
            pathElement.GraphicsState.ClippingPath = state.GenerateMemory;
            pathElement.GraphicsState.FillAlpha = state.FillAlpha;
            pathElement.GraphicsState.StrokeAlpha = state.StrokeAlpha;
            pathElement.GraphicsState.DetachAspect = state.RegisterMemory;
            pathElement.MarkedContentIndex = this.previousSyncObject;
            this.nodeInstance.Add(pathElement);
            this.pathHeader = new List<PdfPathItem>();
        }
    }
}
