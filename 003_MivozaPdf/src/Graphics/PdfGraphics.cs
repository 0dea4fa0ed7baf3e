/*
 * Records shapes, images, stencil masks, text, formatted content, shadings, clips, transforms and
 * marked content into one content stream owned by PdfGraphics, and registers fonts, images,
 * shadings, form XObjects and graphic states with the owning PdfContentStreamContainer to obtain
 * the names it writes. Shape and text calls hand their pen or brush to the graphics state on top
 * of a stack, then ask FormConverter to append the geometry and a closing call picked by which of
 * pen and brush were given. SaveGraphicsState and RestoreGraphicsState push and pop that stack in
 * step with matching stream calls, and RestoreGraphicsState refuses to pop the bottom state.
 * Tagged output draws ids from a per-instance marked-content counter. Formatted content is wrapped
 * into rows and then walked four times with the same position arithmetic: backgrounds, text,
 * decorations and finally link annotations on the page.
 */
namespace Mivoza.Pdf.Graphics
{
    using System;
    using System.Collections.Generic;
    using Annotations;
    using Core;
    using Core.Cos;
    using Graphics.FormattedContent;
    using LogicalStructure;
    using Pcl;
    using Svg;

    /// <summary>
    /// Mutable drawing context for a single content stream: the stream being written, the container
    /// that supplies resource names, the stack of graphics states and the marked-content id
    /// counter. Every public drawing method appends to the current InternalStream, so the order of
    /// calls is the order of operators in the stream.
    /// </summary>
    public class PdfGraphics
    {
        /// <summary>
        /// Next marked-content id to hand out. It starts at 0, CheckView does not reset it, and
        /// each BeginStructureElement call that does not receive an explicit MCID takes the current
        /// value and then increments it.
        /// </summary>
        protected int mcidCount;
        /// <summary>
        /// Owner of the Resources dictionary. Every name written into the stream for fonts, images,
        /// shadings, form XObjects and extended graphic states comes from one of its registration
        /// methods, and marked-content ids are mapped to structure elements through it.
        /// </summary>
        protected PdfContentStreamContainer graphicsContainer;
        /// <summary>
        /// Stream object whose InternalStream receives every operator; it can be replaced through
        /// AllocateDrive, after which all later calls write to the new object.
        /// </summary>
        PdfCosStream contentStream;
        /// <summary>
        /// States mirroring the save and restore nesting written to the stream; pens and brushes
        /// are applied through the top entry, exposed as CopyMenuItem.
        /// </summary>
        protected Stack<PdfGraphicsState> graphicsState;

        /// <summary>
        /// Starts with one graphics state on the stack and an empty block stream, so drawing can
        /// begin immediately after construction.
        /// </summary>
        internal PdfGraphics(PdfContentStreamContainer container)
        {
            graphicsContainer = container;
            graphicsState = new Stack<PdfGraphicsState>();
            PdfGraphicsState newGraphicsState = new PdfGraphicsState();
            // The first state gets these specific dash phase, dash pattern, line cap and line join
            // values; the state CheckView pushes later is a plain new PdfGraphicsState without
            // them.
            newGraphicsState.DashPhase = 99999999;
            newGraphicsState.DashPattern = new double[0];
            newGraphicsState.LineCap = (PdfLineCap)99999;
            newGraphicsState.LineJoin = (PdfLineJoin)99999;
            mcidCount = 0;
            graphicsState.Push(newGraphicsState);
            this.contentStream = new PdfCosStream();
            // A new PdfBlockStream is the body that all drawing calls append to until CheckView,
            // CompressAndClose or AllocateDrive changes it.
            this.contentStream.InternalStream = new PdfBlockStream();
            this.contentStream.ShowActivator = true;
        }

        /// <summary>
        /// Reads or overwrites the marked-content counter; setting it to 10, for example, makes the
        /// next BeginStructureElement emit MCID 10.
        /// </summary>
        internal int DetachAspect
        {
            get { return mcidCount; }
            set { mcidCount = value; }
        }

        /// <summary>
        /// Read-only access to the container that owns the resources this instance registers names
        /// with.
        /// </summary>
        internal PdfContentStreamContainer GenerateBitmap
        {
            get { return graphicsContainer; }
        }

        /// <summary>
        /// Gets or replaces the stream object; the replacement is used as is, including its Filter
        /// entry and InternalStream.
        /// </summary>
        internal PdfCosStream AllocateDrive
        {
            get { return contentStream; }
            set { contentStream = value; }
        }

        /// <summary>
        /// Current graphics state, the top of the stack; Stack.Peek throws on an empty stack, and
        /// the constructor and CheckView each leave exactly one state on it.
        /// </summary>
        internal PdfGraphicsState CopyMenuItem
        {
            get { return graphicsState.Peek(); }
        }

        /// <summary>
        /// Resets this instance for a fresh stream: the Filter entry is cleared, the body is
        /// emptied and the state stack goes back to a single default state, while the
        /// marked-content counter is kept.
        /// </summary>
        internal virtual void CheckView()
        {
            // Removing Filter matters after CompressAndClose, which set FlateDecode; without this
            // the emptied body would still be declared compressed.
            contentStream[PdfNames.Filter] = null;

            if (contentStream.InternalStream != null)
            {
                // An existing body is truncated rather than replaced, so the same PdfBlockStream
                // object keeps being used.
                contentStream.InternalStream.SetLength(0);
            }
            else
            {
                contentStream.InternalStream = new PdfBlockStream();
            }

            // Any states pushed by unmatched SaveGraphicsState calls are discarded along with the
            // stream content.
            graphicsState.Clear();
            graphicsState.Push(new PdfGraphicsState());
        }

        /// <summary>
        /// Draws a single segment; a null pen writes nothing, so there is no brush-only form.
        /// </summary>
        public void DrawLine(PdfPen pen, double x1, double y1, double x2, double y2)
        {
            if (pen == null)
            {
                return;
            }
            
            // The pen goes through the current state before the geometry, so whatever that call
            // writes precedes the segment in the stream.
            CopyMenuItem.EditComponent(contentStream.InternalStream, pen, graphicsContainer);
            FormConverter.DisconnectEmulator(contentStream.InternalStream, x1, y1, x2, y2);
            FormConverter.AllocateDeployment(contentStream.InternalStream);
        }
        
        /// <summary>
        /// Point overload; unpacks both points into the coordinate form.
        /// </summary>
        public void DrawLine(PdfPen pen, PdfPoint pt1, PdfPoint pt2)
        {
            DrawLine(pen, pt1.X, pt1.Y, pt2.X, pt2.Y);
        }

        /// <summary>
        /// The shorter DrawRectangle overloads all forward to the seven-argument form, passing null
        /// for the missing pen or brush and 0 for a missing rotation.
        /// </summary>
        public void DrawRectangle(PdfPen pen, double x, double y, double width, double height)
        {
            DrawRectangle(pen, null, x, y, width, height, 0f);
        }

        public void DrawRectangle(PdfPen pen, double x, double y, double width, double height, double rotation)
        {
            DrawRectangle(pen, null, x, y, width, height, rotation);
        }

        public void DrawRectangle(PdfBrush brush, double x, double y, double width, double height)
        {
            DrawRectangle(null, brush, x, y, width, height, 0);
        }

        public void DrawRectangle(PdfBrush brush, double x, double y, double width, double height, double rotation)
        {
            DrawRectangle(null, brush, x, y, width, height, rotation);
        }

        public void DrawRectangle(PdfPen pen, PdfBrush brush, double x, double y, double width, double height)
        {
            DrawRectangle(pen, brush, x, y, width, height, 0f);
        }

        /// <summary>
        /// Emits rectangle geometry, then one closing call chosen by which of pen and brush are
        /// present; with neither, nothing is written.
        /// </summary>
        public void DrawRectangle(PdfPen pen, PdfBrush brush, double x, double y, double width, double height, double rotation)
        {
            if (pen == null && brush == null)
            {
                return;
            }
            
            // Both are always passed on, so when only one was given the other call receives null.
            CopyMenuItem.EditComponent(contentStream.InternalStream, pen, graphicsContainer);
            CopyMenuItem.EditComponent(contentStream.InternalStream, brush, graphicsContainer);
            // Position, size and rotation all go to ReduceDirectory, which writes the rectangle
            // geometry.
            FormConverter.ReduceDirectory(contentStream.InternalStream, x, y, width, height, rotation);
            
            // Pen and brush together close with SaveQueue, pen alone with AllocateDeployment,
            // brush alone with ReplaceActivity; the round rectangle, ellipse, arc, pie, chord and
            // path methods use the same three-way choice.
            if (pen != null && brush != null)
            {
                FormConverter.SaveQueue(contentStream.InternalStream);
                return;
            }
            
            if (pen != null)
            {
                FormConverter.AllocateDeployment(contentStream.InternalStream);
                return;
            }
            
            FormConverter.ReplaceActivity(contentStream.InternalStream);
        }

        /// <summary>
        /// The shorter DrawRoundRectangle overloads forward to the nine-argument form with null for
        /// the missing pen or brush and rotation 0.
        /// </summary>
        public void DrawRoundRectangle(PdfPen pen, double x, double y, double width, double height, double ellipseWidth, double ellipseHeight)
        {
            DrawRoundRectangle(pen, null, x, y, width, height, ellipseWidth, ellipseHeight, 0f);
        }

        public void DrawRoundRectangle(PdfPen pen, double x, double y, double width, double height, double ellipseWidth, double ellipseHeight, double rotation)
        {
            DrawRoundRectangle(pen, null, x, y, width, height, ellipseWidth, ellipseHeight, rotation);
        }

        public void DrawRoundRectangle(PdfBrush brush, double x, double y, double width, double height, double ellipseWidth, double ellipseHeight)
        {
            DrawRoundRectangle(null, brush, x, y, width, height, ellipseWidth, ellipseHeight, 0);
        }

        public void DrawRoundRectangle(PdfBrush brush, double x, double y, double width, double height, double ellipseWidth, double ellipseHeight, double rotation)
        {
            DrawRoundRectangle(null, brush, x, y, width, height, ellipseWidth, ellipseHeight, rotation);
        }

        public void DrawRoundRectangle(PdfPen pen, PdfBrush brush, double x, double y, double width, double height, double ellipseWidth, double ellipseHeight)
        {
            DrawRoundRectangle(pen, brush, x, y, width, height, ellipseWidth, ellipseHeight, 0f);
        }

        /// <summary>
        /// Same pen and brush handling as DrawRectangle; only the geometry call differs and
        /// additionally takes the corner ellipse width and height.
        /// </summary>
        public void DrawRoundRectangle(PdfPen pen, PdfBrush brush, double x, double y, double width, double height, double ellipseWidth, double ellipseHeight, double rotation)
        {
            if (pen == null && brush == null)
            {
                return;
            }
            
            CopyMenuItem.EditComponent(contentStream.InternalStream, pen, graphicsContainer);
            CopyMenuItem.EditComponent(contentStream.InternalStream, brush, graphicsContainer);
            // ellipseWidth and ellipseHeight are passed straight to ProcessActivator with no range
            // check in this method.
            FormConverter.ProcessActivator(contentStream.InternalStream, x, y, width, height, ellipseWidth, ellipseHeight, rotation);
            
            if (pen != null && brush != null)
            {
                FormConverter.SaveQueue(contentStream.InternalStream);
                return;
            }
            
            if (pen != null)
            {
                FormConverter.AllocateDeployment(contentStream.InternalStream);
                return;
            }
            
            FormConverter.ReplaceActivity(contentStream.InternalStream);
        }

        /// <summary>
        /// The DrawPath overloads without a fill mode forward with PdfFillMode.NonZeroWinding as
        /// the default.
        /// </summary>
        public void DrawPath(PdfPen pen, PdfPath path)
        {
            DrawPath(pen, null, path);
        }

        public void DrawPath(PdfBrush brush, PdfPath path)
        {
            DrawPath(null, brush, path);
        }

        public void DrawPath(PdfBrush brush, PdfPath path, PdfFillMode fillMode)
        {
            DrawPath(null, brush, path, fillMode);
        }

        public void DrawPath(PdfPen pen, PdfBrush brush, PdfPath path)
        {
            DrawPath(pen, brush, path, PdfFillMode.NonZeroWinding);
        }

        /// <summary>
        /// Writes a prebuilt path and closes it according to pen, brush and fill mode.
        /// </summary>
        public void DrawPath(PdfPen pen, PdfBrush brush, PdfPath path, PdfFillMode fillMode)
        {
            // The path is checked before pen and brush, so a null path throws even when neither
            // pen nor brush was given.
            if (path == null)
            {
                throw new ArgumentNullException("path", "path cannot be null.");
            }
            if (pen == null && brush == null)
            {
                return;
            }
            
            CopyMenuItem.EditComponent(contentStream.InternalStream, pen, graphicsContainer);
            CopyMenuItem.EditComponent(contentStream.InternalStream, brush, graphicsContainer);
            // The path's own data writes its segments directly into the body; this method adds no
            // geometry of its own.
            path.PathData.WriteTo(contentStream.InternalStream);
            
            if (pen != null && brush != null)
            {
                // With both pen and brush, non-zero winding closes with SaveQueue and any other
                // mode with DisposeDatabase.
                if (fillMode == PdfFillMode.NonZeroWinding)
                {
                    FormConverter.SaveQueue(contentStream.InternalStream);
                }
                else
                {
                    FormConverter.DisposeDatabase(contentStream.InternalStream);
                }
                return;
            }
            
            // A pen alone ignores fillMode and always closes with AllocateDeployment.
            if (pen != null)
            {
                FormConverter.AllocateDeployment(contentStream.InternalStream);
                return;
            }
            
            // A brush alone picks ReplaceActivity for non-zero winding and UpdateCondition
            // otherwise.
            if (fillMode == PdfFillMode.NonZeroWinding)
            {
                FormConverter.ReplaceActivity(contentStream.InternalStream);
            }
            else
            {
                FormConverter.UpdateCondition(contentStream.InternalStream);
            }
        }

        /// <summary>
        /// The shorter DrawEllipse overloads forward to the seven-argument form with null for the
        /// missing pen or brush and rotation 0.
        /// </summary>
        public void DrawEllipse(PdfPen pen, double x, double y, double width, double height)
        {
            DrawEllipse(pen, null, x, y, width, height, 0f);
        }

        public void DrawEllipse(PdfPen pen, double x, double y, double width, double height, double rotation)
        {
            DrawEllipse(pen, null, x, y, width, height, rotation);
        }

        public void DrawEllipse(PdfBrush brush, double x, double y, double width, double height)
        {
            DrawEllipse(null, brush, x, y, width, height, 0);
        }

        public void DrawEllipse(PdfBrush brush, double x, double y, double width, double height, double rotation)
        {
            DrawEllipse(null, brush, x, y, width, height, rotation);
        }

        public void DrawEllipse(PdfPen pen, PdfBrush brush, double x, double y, double width, double height)
        {
            DrawEllipse(pen, brush, x, y, width, height, 0f);
        }

        /// <summary>
        /// Same pen and brush handling as DrawRectangle, with ConnectAspect writing the ellipse
        /// bounded by the given rectangle.
        /// </summary>
        public void DrawEllipse(PdfPen pen, PdfBrush brush, double x, double y, double width, double height, double rotation)
        {
            if (pen == null && brush == null)
            {
                return;
            }
            
            CopyMenuItem.EditComponent(contentStream.InternalStream, pen, graphicsContainer);
            CopyMenuItem.EditComponent(contentStream.InternalStream, brush, graphicsContainer);
            FormConverter.ConnectAspect(contentStream.InternalStream, x, y, width, height, rotation);
            
            if (pen != null && brush != null)
            {
                FormConverter.SaveQueue(contentStream.InternalStream);
                return;
            }
            
            if (pen != null)
            {
                FormConverter.AllocateDeployment(contentStream.InternalStream);
                return;
            }
            
            FormConverter.ReplaceActivity(contentStream.InternalStream);
        }

        /// <summary>
        /// The shorter DrawArc overloads forward to the nine-argument form with null for the
        /// missing pen or brush and rotation 0.
        /// </summary>
        public void DrawArc(PdfPen pen, double x, double y, double width, double height, double startAngle, double sweepAngle)
        {
            DrawArc(pen, null, x, y, width, height, startAngle, sweepAngle, 0);
        }

        public void DrawArc(PdfPen pen, double x, double y, double width, double height, double startAngle, double sweepAngle, double rotation)
        {
            DrawArc(pen, null, x, y, width, height, startAngle, sweepAngle, rotation);
        }

        public void DrawArc(PdfBrush brush, double x, double y, double width, double height, double startAngle, double sweepAngle)
        {
            DrawArc(null, brush, x, y, width, height, startAngle, sweepAngle, 0);
        }

        public void DrawArc(PdfBrush brush, double x, double y, double width, double height, double startAngle, double sweepAngle, double rotation)
        {
            DrawArc(null, brush, x, y, width, height, startAngle, sweepAngle, rotation);
        }

        public void DrawArc(PdfPen pen, PdfBrush brush, double x, double y, double width, double height, double startAngle, double sweepAngle)
        {
            DrawArc(pen, brush, x, y, width, height, startAngle, sweepAngle, 0f);
        }

        public void DrawArc(PdfPen pen, PdfBrush brush, double x, double y, double width, double height, double startAngle, double sweepAngle, double rotation)
        {
            if (pen == null && brush == null)
            {
                return;
            }
            
            CopyMenuItem.EditComponent(contentStream.InternalStream, pen, graphicsContainer);
            CopyMenuItem.EditComponent(contentStream.InternalStream, brush, graphicsContainer);
            // DrawArc, DrawPie and DrawChord all build their geometry with DisposeBuilder; the
            // last argument, 0 here, 1 for DrawPie and 2 for DrawChord, is the only difference
            // between the three.
            FormConverter.DisposeBuilder(contentStream.InternalStream, x, y, width, height, startAngle, sweepAngle, rotation, 0);
            
            if (pen != null && brush != null)
            {
                FormConverter.SaveQueue(contentStream.InternalStream);
                return;
            }
            
            if (pen != null)
            {
                FormConverter.AllocateDeployment(contentStream.InternalStream);
                return;
            }
            
            FormConverter.ReplaceActivity(contentStream.InternalStream);
        }

        /// <summary>
        /// The pen-only overload without rotation forwards to the pen-only overload with rotation
        /// 0, which then adds the null brush.
        /// </summary>
        public void DrawPie(PdfPen pen, double x, double y, double width, double height, double startAngle, double sweepAngle)
        {
            DrawPie(pen, x, y, width, height, startAngle, sweepAngle, 0);
        }

        public void DrawPie(PdfPen pen, double x, double y, double width, double height, double startAngle, double sweepAngle, double rotation)
        {
            DrawPie(pen, null, x, y, width, height, startAngle, sweepAngle, rotation);
        }

        public void DrawPie(PdfBrush brush, double x, double y, double width, double height, double startAngle, double sweepAngle)
        {
            DrawPie(brush, x, y, width, height, startAngle, sweepAngle, 0);
        }

        public void DrawPie(PdfBrush brush, double x, double y, double width, double height, double startAngle, double sweepAngle, double rotation)
        {
            DrawPie(null, brush, x, y, width, height, startAngle, sweepAngle, rotation);
        }

        public void DrawPie(PdfPen pen, PdfBrush brush, double x, double y, double width, double height, double startAngle, double sweepAngle)
        {
            DrawPie(pen, brush, x, y, width, height, startAngle, sweepAngle, 0f);
        }

        public void DrawPie(PdfPen pen, PdfBrush brush, double x, double y, double width, double height, double startAngle, double sweepAngle, double rotation)
        {
            if (pen == null && brush == null)
            {
                return;
            }
            
            CopyMenuItem.EditComponent(contentStream.InternalStream, pen, graphicsContainer);
            CopyMenuItem.EditComponent(contentStream.InternalStream, brush, graphicsContainer);
            // Last argument 1 is what separates a pie from an arc (0) and a chord (2) in
            // DisposeBuilder.
            FormConverter.DisposeBuilder(contentStream.InternalStream, x, y, width, height, startAngle, sweepAngle, rotation, 1);
            
            if (pen != null && brush != null)
            {
                FormConverter.SaveQueue(contentStream.InternalStream);
                return;
            }
            
            if (pen != null)
            {
                FormConverter.AllocateDeployment(contentStream.InternalStream);
                return;
            }
            
            FormConverter.ReplaceActivity(contentStream.InternalStream);
        }

        /// <summary>
        /// Forwards exactly like the DrawPie overloads, ending in the nine-argument form.
        /// </summary>
        public void DrawChord(PdfPen pen, double x, double y, double width, double height, double startAngle, double sweepAngle)
        {
            DrawChord(pen, x, y, width, height, startAngle, sweepAngle, 0);
        }

        public void DrawChord(PdfPen pen, double x, double y, double width, double height, double startAngle, double sweepAngle, double rotation)
        {
            DrawChord(pen, null, x, y, width, height, startAngle, sweepAngle, rotation);
        }

        public void DrawChord(PdfBrush brush, double x, double y, double width, double height, double startAngle, double sweepAngle)
        {
            DrawChord(brush, x, y, width, height, startAngle, sweepAngle, 0);
        }

        public void DrawChord(PdfBrush brush, double x, double y, double width, double height, double startAngle, double sweepAngle, double rotation)
        {
            DrawChord(null, brush, x, y, width, height, startAngle, sweepAngle, rotation);
        }

        public void DrawChord(PdfPen pen, PdfBrush brush, double x, double y, double width, double height, double startAngle, double sweepAngle)
        {
            DrawChord(pen, brush, x, y, width, height, startAngle, sweepAngle, 0f);
        }

        public void DrawChord(PdfPen pen, PdfBrush brush, double x, double y, double width, double height, double startAngle, double sweepAngle, double rotation)
        {
            if (pen == null && brush == null)
            {
                return;
            }
            
            CopyMenuItem.EditComponent(contentStream.InternalStream, pen, graphicsContainer);
            CopyMenuItem.EditComponent(contentStream.InternalStream, brush, graphicsContainer);
            // Last argument 2 selects the chord variant of DisposeBuilder.
            FormConverter.DisposeBuilder(contentStream.InternalStream, x, y, width, height, startAngle, sweepAngle, rotation, 2);
            
            if (pen != null && brush != null)
            {
                FormConverter.SaveQueue(contentStream.InternalStream);
                return;
            }
            
            if (pen != null)
            {
                FormConverter.AllocateDeployment(contentStream.InternalStream);
                return;
            }
            
            FormConverter.ReplaceActivity(contentStream.InternalStream);
        }

        /// <summary>
        /// Point overload; the four points are unpacked in order as start, two control points and
        /// end.
        /// </summary>
        public void DrawBezier(PdfPen pen, PdfPoint pt1, PdfPoint pt2, PdfPoint pt3, PdfPoint pt4)
        {
            DrawBezier(pen, pt1.X, pt1.Y, pt2.X, pt2.Y, pt3.X, pt3.Y, pt4.X, pt4.Y);
        }
        
        /// <summary>
        /// Pen-only curve: a null pen writes nothing, and there is no fill variant.
        /// </summary>
        public void DrawBezier(PdfPen pen, double x1, double y1, double x2, double y2, double x3, double y3, double x4, double y4)
        {
            if (pen == null)
            {
                return;
            }
            
            CopyMenuItem.EditComponent(contentStream.InternalStream, pen, graphicsContainer);
            // All eight coordinates go to RebuildToolbar in the order given, followed by the same
            // pen-only closing call as DrawLine.
            FormConverter.RebuildToolbar(contentStream.InternalStream, x1, y1, x2, y2, x3, y3, x4, y4);
            FormConverter.AllocateDeployment(contentStream.InternalStream);
        }

        /// <summary>
        /// The shorter DrawImage overloads forward with rotation 0 and PdfFlipDirection.NoFlip.
        /// </summary>
        public PdfSize DrawImage(PdfImage image, double x, double y, double width, double height)
        {
            return DrawImage(image, x, y, width, height, 0);
        }

        public PdfSize DrawImage(PdfImage image, double x, double y, double width, double height, double rotation)
        {
            return DrawImage(image, x, y, width, height, rotation, PdfFlipDirection.NoFlip);
        }

        /// <summary>
        /// Places an image and returns the size actually used after any aspect-ratio fitting. A
        /// zero or negative side is derived from the other side and the image's logical aspect
        /// ratio, and when both sides are negative their absolute values act as a box the image is
        /// fitted inside.
        /// </summary>
        public PdfSize DrawImage(PdfImage image, double x, double y, double width, double height, double rotation, PdfFlipDirection flipDirection)
        {
            if (image == null)
            {
                throw new ArgumentNullException("image", "image cannot be null");
            }
            // Only the case where both sides are zero is rejected; one zero side is derived from
            // the other below.
            if (width == 0 && height == 0)
            {
                throw new ArgumentOutOfRangeException("Image width and image height cannot be both zero");
            }

            // The returned size starts as the requested values and only changes where a side is
            // recomputed, so two positive sides come back unchanged and no fitting happens.
            PdfSize outputSize = new PdfSize(width, height);
            // Aspect ratio as logical width over logical height; for a 400 by 100 image the ratio
            // is 4.
            double ratio = ((double)image.LogicalWidth) / ((double)image.LogicalHeight);
            
            // Both sides negative means fit inside a box: with ratio 4 and a request of -200 by
            // -100, the box is 200 by 100, the height derived from the width is 50, which fits, so
            // the result is 200 by 50; a request of -200 by -40 gives 50 > 40, so the width
            // shrinks to 40 * 4 = 160.
            if (width < 0 && height < 0)
            {
                width = -width;
                height = -height;
                outputSize.Width = width;
                outputSize.Height = height;
                
                double _height = width / ratio;
                
                if (_height > height)
                {
                    width = height * ratio;
                    outputSize.Width = width;
                }
                else
                {
                    height = _height;
                    outputSize.Height = height;
                }
            }
            else if (height <= 0)
            {
                // A non-positive height with a usable width is recomputed from the width, e.g.
                // width 300 with ratio 4 gives height 75; a width of 0 with a negative height also
                // lands here and yields height 0.
                height = width / ratio;
                outputSize.Height = height;
            }
            else if (width <= 0)
            {
                // A non-positive width with a positive height is recomputed from the height, e.g.
                // height 50 with ratio 4 gives width 200.
                width = height * ratio;
                outputSize.Width = width;
            }

            // Wrapping happens only for an element with a null Children collection, and End is
            // emitted only when Begin was.
            bool wrapMarkedContent = false;
            
            if (image.StructureElement != null && image.StructureElement.Children == null)
            {
                BeginStructureElement(image.StructureElement);
                wrapMarkedContent = true;
            }

            // TopLeft images are placed directly from their registered name; every other
            // orientation is drawn through a form XObject wrapping the image.
            if (image.Orientation == PdfImageOrientation.TopLeft)
            {
                // Registering with the container returns the resource name the placement call
                // refers to.
                string imageBitmapName = graphicsContainer.PrintVector(image.FormatClient);
                // Each flip flag is tested on its own bit, so both can be set at once; a set flag
                // becomes -1 and an unset one 1.
                int vflip = (flipDirection & PdfFlipDirection.VerticalFlip) == PdfFlipDirection.VerticalFlip ? -1 : 1;
                int hflip = (flipDirection & PdfFlipDirection.HorizontalFlip) == PdfFlipDirection.HorizontalFlip ? -1 : 1;
                
                // The width and height are passed a second time as the scale arguments, whereas
                // DrawFormXObject passes width / formXObject.Width and height / formXObject.Height
                // there.
                FormConverter.ShowActivator(contentStream.InternalStream, imageBitmapName, x, y, width, height, rotation, width, height, vflip, hflip);
            }
            else
            {
                // The wrapped image is drawn by DrawFormXObject, so that method's argument checks
                // and its own marked-content wrapping apply here as well.
                PdfFormXObject xObject = new PdfFormXObject(image);
                DrawFormXObject(xObject, x, y, width, height, rotation, flipDirection);
            }
            
            if (wrapMarkedContent)
            {
                EndStructureElement();
            }

            // The returned size reflects the derived sides, not the raw request; rotation and flip
            // do not affect it.
            return outputSize;
        }

        /// <summary>
        /// The shorter DrawStencilMask overloads forward with rotation 0 and
        /// PdfFlipDirection.NoFlip.
        /// </summary>
        public PdfSize DrawStencilMask(PdfStencilMask stencilMask, PdfBrush brush, double x, double y, double width, double height)
        {
            return DrawStencilMask(stencilMask, brush, x, y, width, height, 0f);
        }

        public PdfSize DrawStencilMask(PdfStencilMask stencilMask, PdfBrush brush, double x, double y, double width, double height, double rotation)
        {
            return DrawStencilMask(stencilMask, brush, x, y, width, height, rotation, PdfFlipDirection.NoFlip);
        }

        /// <summary>
        /// Places a stencil mask painted with the brush, sizing it like DrawImage but taking the
        /// aspect ratio from the mask stream's /Width and /Height entries.
        /// </summary>
        public PdfSize DrawStencilMask(PdfStencilMask stencilMask, PdfBrush brush, double x, double y, double width, double height, double rotation, PdfFlipDirection flipDirection)
        {
            if (stencilMask == null)
            {
                throw new ArgumentNullException("stencilMask", "stencilMask cannot be null");
            }
            // A brush without a colour is rejected with the same exception as a null brush.
            if (brush == null || brush.Color == null)
            {
                throw new ArgumentNullException("brush", "brush cannot be null");
            }
            if (width == 0 && height == 0)
            {
                throw new ArgumentOutOfRangeException("Stencil mask width and stencil mask heigt cannot be both zero");
            }

            // The mask is turned into a COS stream and registered with the container, giving the
            // name that ShowActivator refers to.
            PdfCosStream maskContentStream = stencilMask.DisconnectServer() as PdfCosStream;
            string contentStreamName = graphicsContainer.PrintVector(maskContentStream);
            // Both entries are read with a default of 0 when absent.
            double maskWidth = maskContentStream.GenerateMemory("/Width", 0);
            double maskHeight = maskContentStream.GenerateMemory("/Height", 0);
            PdfSize outputSize = new PdfSize(width, height);
            // Ratio of the mask's pixel dimensions; a 64 by 32 mask gives 2, so a request of 100
            // wide with height 0 becomes 100 by 50.
            double ratio = maskWidth / maskHeight;
            
            // The sizing rules here match DrawImage exactly: both negative fits inside a box, and
            // a single non-positive side is derived from the other.
            if (width < 0 && height < 0)
            {
                width = -width;
                height = -height;
                outputSize.Width = width;
                outputSize.Height = height;
                
                double _height = width / ratio;
                
                if (_height > height)
                {
                    width = height * ratio;
                    outputSize.Width = width;
                }
                else
                {
                    height = _height;
                    outputSize.Height = height;
                }
            }
            else if (height <= 0)
            {
                height = width / ratio;
                outputSize.Height = height;
            }
            else if (width <= 0)
            {
                width = height * ratio;
                outputSize.Width = width;
            }

            int vflip = (flipDirection & PdfFlipDirection.VerticalFlip) == PdfFlipDirection.VerticalFlip ? -1 : 1;
            int hflip = (flipDirection & PdfFlipDirection.HorizontalFlip) == PdfFlipDirection.HorizontalFlip ? -1 : 1;
            
            // The brush is handed to the current state before the mask is placed, so whatever it
            // writes precedes the placement in the stream.
            CopyMenuItem.EditComponent(contentStream.InternalStream, brush, graphicsContainer);
            // As with TopLeft images, width and height double as the scale arguments.
            FormConverter.ShowActivator(contentStream.InternalStream, contentStreamName, x, y, width, height, rotation, width, height, vflip, hflip);

            return outputSize;
        }

        /// <summary>
        /// Point overloads leave the layout width unset and pass only X and Y, so dispatch in the
        /// four-argument DrawString depends on the default Width of PdfStringLayoutOptions.
        /// </summary>
        public void DrawString(string s, PdfFont font, PdfBrush brush, double x, double y)
        {
            DrawString(s, font, brush, x, y, null);
        }

        public void DrawString(string s, PdfFont font, PdfBrush brush, double x, double y, PdfStructureElement structureElement)
        {
            // The pen slot is null here, so text drawn through these overloads gets its appearance
            // from the font and brush only.
            PdfStringAppearanceOptions stringAppearanceOptions = new PdfStringAppearanceOptions(font, null, brush);
            PdfStringLayoutOptions stringLayoutOptions = new PdfStringLayoutOptions();
            stringLayoutOptions.X = x;
            stringLayoutOptions.Y = y;
            
            DrawString(s, stringAppearanceOptions, stringLayoutOptions, structureElement);
        }
        
        public void DrawString(string s, PdfFont font, PdfBrush brush, PdfVisualRectangle rectangle)
        {
            DrawString(s, font, brush, rectangle, null);
        }

        /// <summary>
        /// Rectangle overload: Left and Top become the anchor and the rectangle's size becomes the
        /// layout box, which normally leads to multi-line layout.
        /// </summary>
        public void DrawString(string s, PdfFont font, PdfBrush brush, PdfVisualRectangle rectangle, PdfStructureElement structureElement)
        {
            if (rectangle == null)
            {
                throw new ArgumentNullException("rectangle");
            }
            
            PdfStringAppearanceOptions stringAppearanceOptions = new PdfStringAppearanceOptions(font, null, brush);
            PdfStringLayoutOptions stringLayoutOptions = new PdfStringLayoutOptions();
            // A rectangle with zero or negative width still ends up on the single-line path,
            // anchored at its Left and Top.
            stringLayoutOptions.X = rectangle.Left;
            stringLayoutOptions.Y = rectangle.Top;
            stringLayoutOptions.Width = rectangle.Width;
            stringLayoutOptions.Height = rectangle.Height;

            DrawString(s, stringAppearanceOptions, stringLayoutOptions, structureElement);
        }

        public void DrawString(string s, PdfStringAppearanceOptions stringAppearanceOptions, PdfStringLayoutOptions stringLayoutOptions)
        {
            DrawString(s, stringAppearanceOptions, stringLayoutOptions, null);
        }

        /// <summary>
        /// Validates the arguments and dispatches: a layout width of 0 or less draws one line at a
        /// point, anything wider wraps into the box.
        /// </summary>
        public void DrawString(string s, PdfStringAppearanceOptions stringAppearanceOptions, PdfStringLayoutOptions stringLayoutOptions, PdfStructureElement structureElement)
        {
            if (s == null)
            {
                throw new ArgumentNullException("s");
            }
            if (stringAppearanceOptions == null)
            {
                throw new ArgumentNullException("stringAppearanceOptions");
            }
            if (stringLayoutOptions == null)
            {
                throw new ArgumentNullException("stringlayoutOptions");
            }
            
            if (stringLayoutOptions.Width <= 0)
            {
                // Only the font, pen, brush, position, rotation and alignments reach the
                // single-line path; other layout options such as Height and LineSpacingAdjustment
                // are not used there.
                DrawSingleLineString(s, stringAppearanceOptions.Font, stringAppearanceOptions.Pen, stringAppearanceOptions.Brush, stringLayoutOptions.X, stringLayoutOptions.Y, stringLayoutOptions.Rotation, stringLayoutOptions.HorizontalAlign, stringLayoutOptions.VerticalAlign, structureElement);
                return;
            }
            
            DrawMultiLineString(s, stringAppearanceOptions, stringLayoutOptions, structureElement);
        }

        /// <summary>
        /// Writes one line of text at a point and then its underline and strikethrough as separate
        /// lines. Alignment shifts the anchor before drawing, and the decorations are placed
        /// relative to that shifted anchor.
        /// </summary>
        void DrawSingleLineString(string text, PdfFont font, PdfPen pen, PdfBrush brush, double x, double y, double rotation, PdfStringHorizontalAlign horizontalAlign, PdfStringVerticalAlign verticalAlign, PdfStructureElement structureElement)
        {
            // A null font or null or empty text returns silently without touching the stream or
            // resources.
            if (font == null || text == null || text == "")
            {
                return;
            }

            // The "as" cast yields null for a missing entry and for a non-dictionary value alike,
            // so either case gets a fresh empty Resources dictionary.
            PdfCosDictionary contentStreamResources = graphicsContainer.ContentStreamContainer[PdfNames.Resources] as PdfCosDictionary;
            if (contentStreamResources == null)
            {
                contentStreamResources = new PdfCosDictionary();
                graphicsContainer.ContentStreamContainer[PdfNames.Resources] = contentStreamResources;
            }

            // Same guarantee for the Font sub-dictionary inside Resources.
            PdfCosDictionary contentStreamFontCollection = contentStreamResources[PdfNames.Font] as PdfCosDictionary;
            if (contentStreamFontCollection == null)
            {
                contentStreamFontCollection = new PdfCosDictionary();
                contentStreamResources[PdfNames.Font] = contentStreamFontCollection;
            }

            // The pen and brush are handed to the current state only when at least one is present.
            if (pen != null || brush != null)
            {
                CopyMenuItem.EditComponent(this.contentStream.InternalStream, pen, graphicsContainer);
                CopyMenuItem.EditComponent(this.contentStream.InternalStream, brush, graphicsContainer);
            }

            // Registering the font with the container returns the resource name the text call
            // writes.
            string fontName = graphicsContainer.DeleteMethod(font);
            // For TrueType fonts, the FormDesigner found under IconEditor.keywordsCount in
            // ChangeResource, when present, supplies DisposeDatabase, and the text is passed to
            // DisconnectGroup; this happens before ConnectRegistry encodes the text below.
            PdfTrueTypeFont trueTypeFont = font as PdfTrueTypeFont;
            if (trueTypeFont != null)
            {
                FormDesigner fontResource = font.ChangeResource[IconEditor.keywordsCount] as FormDesigner;
                if (fontResource != null)
                {
                    trueTypeFont.DisposeDatabase = fontResource.AllocateServer as EditorSerializer;
                }
                trueTypeFont.DisconnectGroup(text);
            }

            int fontRenderingMode = (int)font.TextRenderingMode;

            // A font mode of -1 means the mode is derived from which of pen and brush are present.
            if (fontRenderingMode == -1)
            {
                fontRenderingMode = PcitureAttribute.AddToolbar(pen, brush);
            }

            byte[] encodedString = font.ConnectRegistry(text, font.BuildDatabase);
            
            // Adjusts x and y in place from the text, font, both alignments and rotation; every
            // later use of x and y, including the decorations, sees the adjusted anchor.
            PcitureAttribute.DisconnectServer(text, font, horizontalAlign, verticalAlign, ref x, ref y, rotation);

            // Only the text itself is tagged; decorations drawn below go into artifact marked
            // content instead.
            if (structureElement != null)
            {
                BeginStructureElement(structureElement);
            }

            // Encoded bytes, font name, size, render mode, anchor and rotation all go into one
            // ToggleForm call.
            FormConverter.ToggleForm(this.contentStream.InternalStream, encodedString, fontName, font.Size, fontRenderingMode, x, y, rotation);
            
            if (structureElement != null)
            {
                EndStructureElement();
            }

            //Draw underline & strikethrough
            if (font.Underline || font.Strikethrough)
            {
                // Decorations become artifacts only when the text was tagged; untagged text gets
                // untagged decorations.
                if (structureElement != null)
                {
                    BeginArtifactMarkedContent();
                }
                
                // Decoration thickness comes from glyph widths: equal widths for "i" and "m" give
                // a tenth of the "i" width, otherwise a third of it. For example, "i" 2.5 and "m"
                // 8 give about 0.833, and the pen then gets 0.625.
                double iWidth = font.ExitAssembly("i");
                double mWidth = font.ExitAssembly("m");
                double lineThickness = iWidth == mWidth ? iWidth / 10 : iWidth / 3;
                // The brush colour is used when a brush is given, otherwise the pen colour, so
                // text drawn with a pen alone still gets its decorations.
                PdfPen linePen = new PdfPen(brush != null ? brush.Color : pen.Color, lineThickness * 0.75f);

                if (font.Underline)
                {
                    double startX = x;
                    // The underline runs from the anchor to the anchor plus the full text width,
                    // offset by one line thickness from the baseline y.
                    double startY = y + lineThickness;
                    double endX = startX + font.ExitAssembly(text);
                    double endY = y + lineThickness;

                    // Each end point goes through DeleteDrive with the anchor and rotation, and
                    // the outputs replace it, so the segment is placed with the same rotation as
                    // the text.
                    FormConverter.DeleteDrive(x, y, startX, startY, rotation, out startX, out startY);
                    FormConverter.DeleteDrive(x, y, endX, endY, rotation, out endX, out endY);

                    // DrawLine hands linePen to the current state, so the state afterwards carries
                    // this pen rather than the caller's.
                    DrawLine(linePen, startX, startY, endX, endY);
                }

                if (font.Strikethrough)
                {
                    double startX = x;
                    double endX = startX + font.ExitAssembly(text);
                    double startY = y;
                    double endY = y;

                    // With StrikethroughOffset 0 the line sits half of ResolveReference from the
                    // baseline, shifted by one thickness; otherwise the font's StrikethroughOffset
                    // is used as is.
                    if (font.StrikethroughOffset == 0f)
                    {
                        startY = startY - font.ResolveReference / 2 + lineThickness;
                        endY = endY - font.ResolveReference / 2 + lineThickness;
                    }
                    else
                    {
                        startY = startY - font.StrikethroughOffset;
                        endY = endY - font.StrikethroughOffset;
                    }

                    FormConverter.DeleteDrive(x, y, startX, startY, rotation, out startX, out startY);
                    FormConverter.DeleteDrive(x, y, endX, endY, rotation, out endX, out endY);

                    DrawLine(linePen, startX, startY, endX, endY);
                }

                // Closes the artifact opened above; this is the only End for it.
                if (structureElement != null)
                {
                    EndMarkedContent();
                }
            }
        }
        
        /// <summary>
        /// Wraps text into the layout box and writes all lines inside one text block. Lines are
        /// positioned with relative moves from the previous line's start, and each line's x, y and
        /// width are recorded so decorations can be drawn after the text block closes.
        /// </summary>
        void DrawMultiLineString(string text, PdfStringAppearanceOptions appearanceOptions, PdfStringLayoutOptions layoutOptions, PdfStructureElement structureElement)
        {
            // Same Resources and Font dictionary guarantee as in the single-line path.
            PdfCosDictionary contentStreamResources = graphicsContainer.ContentStreamContainer[PdfNames.Resources] as PdfCosDictionary;
            if (contentStreamResources == null)
            {
                contentStreamResources = new PdfCosDictionary();
                graphicsContainer.ContentStreamContainer[PdfNames.Resources] = contentStreamResources;
            }
            
            PdfCosDictionary contentStreamFontCollection = contentStreamResources[PdfNames.Font] as PdfCosDictionary;
            if (contentStreamFontCollection == null)
            {
                contentStreamFontCollection = new PdfCosDictionary();
                contentStreamResources[PdfNames.Font] = contentStreamFontCollection;
            }

            // Unlike the single-line path, the pen and brush are applied only when at least one of
            // them actually has a colour.
            if ((appearanceOptions.Pen != null && appearanceOptions.Pen.Color != null) || (appearanceOptions.Brush != null && appearanceOptions.Brush.Color != null))
            {
                CopyMenuItem.EditComponent(this.contentStream.InternalStream, appearanceOptions.Pen, graphicsContainer);
                CopyMenuItem.EditComponent(this.contentStream.InternalStream, appearanceOptions.Brush, graphicsContainer);
            }
            
            string fontName = graphicsContainer.DeleteMethod(appearanceOptions.Font);
            PdfTrueTypeFont trueTypeFont = appearanceOptions.Font as PdfTrueTypeFont;
            if (trueTypeFont != null)
            {
                FormDesigner fontResource = appearanceOptions.Font.ChangeResource[IconEditor.keywordsCount] as FormDesigner;
                if (fontResource != null)
                {
                    trueTypeFont.DisposeDatabase = fontResource.AllocateServer as EditorSerializer;
                }
                trueTypeFont.DisconnectGroup(text);
            }

            int fontRenderingMode = (int)appearanceOptions.Font.TextRenderingMode;
            if (fontRenderingMode == -1)
            {
                fontRenderingMode = PcitureAttribute.AddToolbar(appearanceOptions.Pen, appearanceOptions.Brush);
            }
            
            // PcitureAttribute.DetachAspect breaks the text into lines for the font and layout,
            // and GenerateBitmap then returns the lines to draw along with their total height.
            List<string> lines = PcitureAttribute.DetachAspect(text, appearanceOptions.Font, layoutOptions);
            double totalHeight = 0f;
            
            lines = PcitureAttribute.GenerateBitmap(lines, appearanceOptions, layoutOptions, out totalHeight);

            // No lines means nothing is written at all, including structure tags and decorations.
            if (lines.Count > 0)
            {
                // The unadjusted layout position is kept as the origin for the decoration
                // coordinates and their rotation.
                double tempX = layoutOptions.X;
                double tempY = layoutOptions.Y;
                // Flat list in strides of three per line: x start, y, width.
                List<double> underlines = new List<double>();

                double outX = layoutOptions.X;
                double outY = layoutOptions.Y;
                // The starting position is shifted using the total height and rotation before the
                // text block opens; the recorded decoration coordinates do not use this shifted
                // value.
                PcitureAttribute.CheckView(ref outX, ref outY, 0f, totalHeight, layoutOptions.Rotation);

                if (structureElement != null)
                {
                    BeginStructureElement(structureElement);
                }

                double offsetX = 0f;
                double offsetY = 0f;
                // heightUsed starts at the total height and grows by one line advance per line,
                // e.g. total 30 with advance 12 records y values Y + 30, Y + 42 and so on.
                double heightUsed = totalHeight;

                // Opens the text block with render mode, shifted position and rotation; it is
                // closed by LoadConfig after the last line.
                FormConverter.ClonePciture(this.contentStream.InternalStream, fontRenderingMode, outX, outY, layoutOptions.Rotation);

                // The font is set once for the whole block; every line uses the same font and
                // size.
                FormConverter.DisableClient(this.contentStream.InternalStream, fontName, appearanceOptions.Font.Size);

                for (int i = 0; i < lines.Count; i++)
                {
                    // The trailing-break test runs before the trim, because the trim removes the
                    // very characters it checks.
                    bool lineEndsWithReturn = lines[i].EndsWith("\r") || lines[i].EndsWith("\n");
                    string line = lines[i].TrimEnd(new[] { '\r', '\n', ' ' });

                    double lineXOffset = 0;
                    double lineWidth = appearanceOptions.Font.ExitAssembly(line);

                    // Left and Justified both leave the offset at 0; only Center and Right shift
                    // the line.
                    if (layoutOptions.HorizontalAlign == PdfStringHorizontalAlign.Left)
                    {
                        lineXOffset = 0f;
                    }

                    if (layoutOptions.HorizontalAlign == PdfStringHorizontalAlign.Center)
                    {
                        lineXOffset = (layoutOptions.Width - lineWidth) / 2;
                    }

                    if (layoutOptions.HorizontalAlign == PdfStringHorizontalAlign.Right)
                    {
                        lineXOffset = layoutOptions.Width - lineWidth;
                    }

                    // Moves are relative to the previous line's start, so the previous offset is
                    // subtracted: a centred line at 40 followed by one at 10 moves by (40, 0) and
                    // then (-30, -advance).
                    FormConverter.NavigateOptions(this.contentStream.InternalStream, lineXOffset - offsetX, offsetY);

                    byte[] encodedLine = null;
                    
                    // Justified spacing applies only to lines that are not the last one and did
                    // not end with an explicit return; those are encoded plainly.
                    if (layoutOptions.HorizontalAlign == PdfStringHorizontalAlign.Justified && !lineEndsWithReturn && i != lines.Count - 1)
                    {
                        encodedLine = appearanceOptions.Font.CleanEditor(line, layoutOptions.Width, appearanceOptions.Font.BuildDatabase);
                    }
                    else
                    {
                        encodedLine = appearanceOptions.Font.ConnectRegistry(line, appearanceOptions.Font.BuildDatabase);
                    }
                    
                    FormConverter.SplitConnection(this.contentStream.InternalStream, encodedLine);

                    // Recorded from the unshifted origin plus the alignment offset, with the
                    // measured width of the trimmed line.
                    underlines.Add(tempX + lineXOffset);
                    underlines.Add(tempY + heightUsed);
                    underlines.Add(lineWidth);

                    // Line advance is the font's DeployFile plus LineSpacingAdjustment, stored
                    // negated because it is used as a downward move.
                    offsetY = 0 - (appearanceOptions.Font.DeployFile + layoutOptions.LineSpacingAdjustment);
                    offsetX = lineXOffset;
                    heightUsed -= offsetY;
                }
                
                // Closes the text block before any tagging ends and before decorations are drawn
                // outside it.
                FormConverter.LoadConfig(this.contentStream.InternalStream);
                
                if (structureElement != null)
                {
                    EndStructureElement();
                }

                //Draw underline & strikethrough
                if (appearanceOptions.Font.Underline || appearanceOptions.Font.Strikethrough)
                {
                    // As in the single-line path, decorations become artifacts only when the text
                    // was tagged.
                    if (structureElement != null)
                    {
                        BeginArtifactMarkedContent();
                    }
                    
                    double iWidth = appearanceOptions.Font.ExitAssembly("i");
                    double mWidth = appearanceOptions.Font.ExitAssembly("m");
                    double lineThickness = iWidth == mWidth ? iWidth / 10 : iWidth / 3;
                    // Same colour choice as the single-line path, but the pen width is the full
                    // lineThickness with no 0.75 factor.
                    PdfPen linePen = new PdfPen(appearanceOptions.Brush != null ? appearanceOptions.Brush.Color : appearanceOptions.Pen.Color, lineThickness);

                    // One underline and/or strikethrough per recorded line, each mapped through
                    // DeleteDrive with the layout origin and rotation.
                    for (int i = 0; i < underlines.Count; i += 3)
                    {
                        if (appearanceOptions.Font.Underline)
                        {
                            double startX = underlines[i];
                            double startY = underlines[i + 1] + lineThickness;
                            double endX = startX + underlines[i + 2];
                            double endY = underlines[i + 1] + lineThickness;

                            FormConverter.DeleteDrive(tempX, tempY, startX, startY, layoutOptions.Rotation, out startX, out startY);
                            FormConverter.DeleteDrive(tempX, tempY, endX, endY, layoutOptions.Rotation, out endX, out endY);

                            DrawLine(linePen, startX, startY, endX, endY);
                        }

                        if (appearanceOptions.Font.Strikethrough)
                        {
                            double startX = underlines[i];
                            // Here the strikethrough is always half of ResolveReference from the
                            // recorded y; StrikethroughOffset and lineThickness are not used.
                            double startY = underlines[i + 1] - appearanceOptions.Font.ResolveReference / 2;
                            double endX = startX + underlines[i + 2];
                            double endY = underlines[i + 1] - appearanceOptions.Font.ResolveReference / 2;

                            FormConverter.DeleteDrive(tempX, tempY, startX, startY, layoutOptions.Rotation, out startX, out startY);
                            FormConverter.DeleteDrive(tempX, tempY, endX, endY, layoutOptions.Rotation, out endX, out endY);

                            DrawLine(linePen, startX, startY, endX, endY);
                        }
                    }
                    
                    if (structureElement != null)
                    {
                        EndMarkedContent();
                    }
                }
            }
        }

        /// <summary>
        /// Point overloads pass width 0 and height 0 on; the zero height is replaced below, and the
        /// zero width reaches WrapRows unchanged.
        /// </summary>
        public void DrawFormattedContent(PdfFormattedContent formattedContent, double x, double y)
        {
            DrawFormattedContent(formattedContent, x, y, 0f);
        }

        public void DrawFormattedContent(PdfFormattedContent formattedContent, double x, double y, double rotation)
        {
            DrawFormattedContent(formattedContent, x, y, 0, 0, rotation);
        }

        public void DrawFormattedContent(PdfFormattedContent formattedContent, double x, double y, double width, double height)
        {
            DrawFormattedContent(formattedContent, x, y, width, height, 0f);
        }

        /// <summary>
        /// Rejects negative sizes; a zero height is replaced by the fixed value 9999999 before the
        /// row count is worked out.
        /// </summary>
        public void DrawFormattedContent(PdfFormattedContent formattedContent, double x, double y, double width, double height, double rotation)
        {
            if (formattedContent == null)
            {
                throw new ArgumentNullException("formattedContent");
            }
            
            if (width < 0)
            {
                throw new ArgumentOutOfRangeException("width");
            }
            
            if (height < 0)
            {
                throw new ArgumentOutOfRangeException("height");
            }

            if (height == 0)
            {
                height = 9999999f;
            }
            
            DrawFormattedContentCore(formattedContent, x, y, width, height, rotation);
        }

        /// <summary>
        /// Wraps the content into rows, works out how many fit in the height, and draws them inside
        /// a saved graphics state under a transform to (x, y) with rotation. Backgrounds, text and
        /// decorations are written in that order so text lies over its backgrounds; link
        /// annotations are added after the state is restored.
        /// </summary>
        void DrawFormattedContentCore(PdfFormattedContent formattedContent, double x, double y, double width, double height, double rotation)
        {
            // Rows are wrapped to the given width; the same row collection and row count feed
            // every drawing pass below.
            FormattedRowCollection convertedBlocks = formattedContent.WrapRows(width);
            double totalHeight = convertedBlocks.Height;
            // Empty or zero-height content returns before anything is written, so no state is
            // pushed that would need popping.
            if (totalHeight <= 0)
            {
                return;
            }
            // The first row's baseline offset is applied as an extra translation, so y addresses
            // the top of the content rather than the first baseline.
            double startOffsetY = convertedBlocks[0].BaselineOffset;

            PdfCosDictionary contentStreamResources = graphicsContainer.ContentStreamContainer[PdfNames.Resources] as PdfCosDictionary;
            if (contentStreamResources == null)
            {
                contentStreamResources = new PdfCosDictionary();
                graphicsContainer.ContentStreamContainer[PdfNames.Resources] = contentStreamResources;
            }
            
            PdfCosDictionary contentStreamFontCollection = contentStreamResources[PdfNames.Font] as PdfCosDictionary;
            if (contentStreamFontCollection == null)
            {
                contentStreamFontCollection = new PdfCosDictionary();
                contentStreamResources[PdfNames.Font] = contentStreamFontCollection;
            }

            // Pushing a copy and calling CleanEditor is the same pairing SaveGraphicsState uses;
            // it is undone by RemoveFunction and Pop further down.
            PdfGraphicsState newGraphicsState = new PdfGraphicsState(CopyMenuItem);
            graphicsState.Push(newGraphicsState);
            FormConverter.CleanEditor(this.contentStream.InternalStream);

            // Translation to (x, y) then rotation, written as one matrix, followed by a separate
            // translation by the baseline offset.
            PdfMatrix clippingTransform = new PdfMatrix(1, 0, 0, 1, x, y);
            clippingTransform.Rotate(rotation);
            
            FormConverter.IncreaseClient(this.contentStream.InternalStream, clippingTransform.M11, clippingTransform.M12, clippingTransform.M21, clippingTransform.M22, clippingTransform.TX, clippingTransform.TY);
            FormConverter.IncreaseClient(this.contentStream.InternalStream, 1, 0, 0, 1, 0, startOffsetY);
            
            // Every pass draws only this many rows, so content taller than the height is cut at a
            // row boundary.
            int formattedContentLayoutMode = formattedContent.GetFittingRowCount(height);

            //artifact - backgrounds
            BeginArtifactMarkedContent();
            // The paragraph backgrounds span the full given width, while block backgrounds cover
            // only each block's own width.
            DrawParagraphBackgrounds(convertedBlocks, formattedContentLayoutMode, width);
            DrawBlockBackgrounds(convertedBlocks, formattedContentLayoutMode);
            EndMarkedContent();
            
            // When the content has a structure element, all of its text is nested inside it, and
            // paragraph and block elements open inside that.
            if (formattedContent.StructureElement != null)
            {
                BeginStructureElement(formattedContent.StructureElement);
            }
            
            //text
            DrawFormattedText(convertedBlocks, formattedContentLayoutMode, formattedContent.WrapWidth);
            
            if (formattedContent.StructureElement != null)
            {
                EndStructureElement();
            }
            
            //artifact - underline, strikethrough
            BeginArtifactMarkedContent();
            // Decorations are drawn after the text and are always marked as artifacts.
            DrawTextDecorations(convertedBlocks, formattedContentLayoutMode);
            EndMarkedContent();

            //annotations (links)
            FormConverter.RemoveFunction(this.contentStream.InternalStream);
            // The stream restore and the stack pop happen together, matching the push above.
            graphicsState.Pop();
            // Annotations are placed in page coordinates from x and y plus the baseline offset;
            // the rotation is not passed on.
            CreateLinkAnnotations(convertedBlocks, x, y + startOffsetY, formattedContentLayoutMode, formattedContent.WrapWidth, formattedContent.StructureElement);
        }

        /// <summary>
        /// Fills one rectangle per paragraph that has a background colour, spanning the full width
        /// and the vertical extent the paragraph's rows occupy. layoutBlockHeight accumulates the
        /// vertical position, and paragraphBackgroundBlockHeightOffset remembers where the previous
        /// paragraph ended.
        /// </summary>
        private void DrawParagraphBackgrounds(FormattedRowCollection lines, int lineCount, double width)
        {
            double paragraphBackgroundBlockHeightOffset = 0;
            double layoutBlockHeight = 0f;
            double firstParagraphSpacingBefore = 0f;
            
            for (int i = 0; i < lineCount; i++)
            {
                // Each paragraph start adds its spacing before; the first row's ascent is
                // remembered only when the paragraph starts at row 0 and is reset to 0 at later
                // starts.
                if (lines[i].IsParagraphStart)
                {
                    layoutBlockHeight += lines[i].Paragraph.SpacingBefore;
                    firstParagraphSpacingBefore = i == 0 ? lines[i].Ascent : 0;
                }

                // A paragraph's rectangle is drawn at its last row, after spacing after has been
                // added. For one paragraph of two rows with ascent 10, spacing 4 before and 6
                // after, in Single mode, the position reaches 20 here and the rectangle height is
                // -(20 - 0 + 10) = -30.
                if (lines[i].IsParagraphEnd)
                {
                    layoutBlockHeight += lines[i].Paragraph.SpacingAfter;
                    
                    if (lines[i].Paragraph.BackgroundColor != null && lines[i].Paragraph.BackgroundColor.Color != null)
                    {
                        CopyMenuItem.EditComponent(this.contentStream.InternalStream, lines[i].Paragraph.BackgroundColor, graphicsContainer);
                        // The rectangle starts at x 0, at the current position less the
                        // paragraph's BackgroundBaselineOffset, and has a negative height so it
                        // extends back over the paragraph.
                        FormConverter.ReduceDirectory(this.contentStream.InternalStream, 0, layoutBlockHeight - lines[i].Paragraph.BackgroundBaselineOffset, width, -(layoutBlockHeight - paragraphBackgroundBlockHeightOffset + firstParagraphSpacingBefore), 0);
                        FormConverter.ReplaceActivity(this.contentStream.InternalStream);
                    }
                    // The next paragraph's rectangle starts from here.
                    paragraphBackgroundBlockHeightOffset = layoutBlockHeight;
                }

                // A paragraph's last row always advances by its own ascent, whatever the spacing
                // mode; other rows use their paragraph's spacing mode.
                if (lines[i].IsParagraphEnd)
                {
                    layoutBlockHeight += lines[i].Ascent;
                    continue;
                }
                // Unlike the other passes, this one advances using the current row's ascent and
                // spacing mode rather than the next row's; spacing modes other than these three
                // add nothing.
                switch (lines[i].Paragraph.LineSpacingMode)
                {
                    case PdfFormattedParagraphLineSpacing.Single:
                        layoutBlockHeight += lines[i].Ascent;
                        break;
                    case PdfFormattedParagraphLineSpacing.Exact:
                        layoutBlockHeight += lines[i].Paragraph.LineSpacing;
                        break;
                    case PdfFormattedParagraphLineSpacing.Multiple:
                        layoutBlockHeight += lines[i].Ascent * lines[i].Paragraph.LineSpacing;
                        break;
                }
            }
        }
        
        /// <summary>
        /// Fills the background of each text block and of its superscript and subscript blocks.
        /// layoutBlockHeight is the horizontal position within the row and layoutLineHeight the
        /// vertical position of the row, using the same arithmetic as DrawFormattedText so the
        /// fills line up with the glyphs.
        /// </summary>
        private void DrawBlockBackgrounds(FormattedRowCollection lines, int lineCount)
        {
            PdfFormattedTextBlock currentBlock = null;
            PdfFormattedBlockCollection currentLineCollection = null;
            double layoutBlockHeight = 0f;
            double layoutLineHeight = 0f;
            int lastParagraphBlockEnd = 0;

            for (int i = 0; i < lineCount; i++)
            {
                currentLineCollection = lines[i].Blocks;
                // Each row starts at its own horizontal offset.
                layoutBlockHeight = lines[i].OffsetX;

                if (lines[i].IsParagraphStart)
                {
                    layoutLineHeight += lines[i].Paragraph.SpacingBefore;
                }

                for (lastParagraphBlockEnd = 0; lastParagraphBlockEnd < currentLineCollection.Count; lastParagraphBlockEnd++)
                {
                    currentBlock = (PdfFormattedTextBlock)currentLineCollection[lastParagraphBlockEnd];
                    // Justified rows, other than a paragraph's last row and rows ending in a line
                    // break, use the stretched width SplitMenu; all others use NavigateQueue.
                    double tempWidth = lines[i].Paragraph.HorizontalAlign == PdfStringHorizontalAlign.Justified && !lines[i].IsParagraphEnd && !lines[i].EndsWithLineBreak ? currentBlock.SplitMenu : currentBlock.NavigateQueue;
                    // The wider of the two script runs is taken off the base block's width and
                    // added back after the scripts, e.g. width 50 with superscript 8 and subscript
                    // 5 gives a base fill 42 wide, scripts starting at +42, and a final position
                    // of +50.
                    double additionalLayoutBlockHeightOffset = Math.Max(currentBlock.SuperscriptWidth, currentBlock.SubscriptWidth);
                    tempWidth -= additionalLayoutBlockHeightOffset;

                    if (currentBlock.BackgroundColor != null && currentBlock.BackgroundColor.Color != null)
                    {
                        CopyMenuItem.EditComponent(this.contentStream.InternalStream, currentBlock.BackgroundColor, graphicsContainer);
                        // The block fill hangs from the row position less the block's background
                        // offset, with the row's ascent as its negative height.
                        FormConverter.ReduceDirectory(this.contentStream.InternalStream, layoutBlockHeight, layoutLineHeight - currentBlock.BackgroundBaselineOffset, tempWidth, -lines[i].Ascent, 0);
                        FormConverter.ReplaceActivity(this.contentStream.InternalStream);
                    }
                    
                    layoutBlockHeight += tempWidth;

                    //superscript, subscript
                    for (int scriptType = 0; scriptType < 2; scriptType++)
                    {
                        double heightOffset = 0;
                        List<PdfFormattedTextBlock> scriptBlocks = null;

                        if (scriptType == 0)
                        {
                            scriptBlocks = currentBlock.Superscript;
                            heightOffset = currentBlock.SuperscriptBaselineOffset;
                        }
                        else
                        {
                            scriptBlocks = currentBlock.Subscript;
                            heightOffset = currentBlock.SubscriptBaselineOffset;
                        }

                        // Superscripts and subscripts both start where the base block's text ends,
                        // each at its own baseline offset.
                        double scriptLayoutBlockHeight = layoutBlockHeight;
                        for (int j = 0; j < scriptBlocks.Count; j++)
                        {
                            PdfFormattedTextBlock scriptBlock = scriptBlocks[j];

                            double scriptBlockWidth = scriptBlock.NavigateQueue;

                            if (scriptBlock.BackgroundColor != null && scriptBlock.BackgroundColor.Color != null)
                            {
                                CopyMenuItem.EditComponent(this.contentStream.InternalStream, scriptBlock.BackgroundColor, graphicsContainer);
                                // Script fills use each script block's FormatClient as their
                                // height.
                                FormConverter.ReduceDirectory(this.contentStream.InternalStream, scriptLayoutBlockHeight, -heightOffset + layoutLineHeight, scriptBlockWidth, -scriptBlock.FormatClient, 0);
                                FormConverter.ReplaceActivity(this.contentStream.InternalStream);
                            }
                            
                            scriptLayoutBlockHeight += scriptBlockWidth;
                        }
                    }

                    layoutBlockHeight += additionalLayoutBlockHeightOffset;
                }

                // The last row of the whole collection does not advance; a paragraph end adds
                // spacing after plus the next row's ascent, and other rows advance by the next
                // row's spacing mode.
                if (i < lines.Count - 1)
                {
                    if(lines[i].IsParagraphEnd)
                    {
                        layoutLineHeight += lines[i].Paragraph.SpacingAfter;
                        layoutLineHeight += lines[i + 1].Ascent;
                        continue;
                    }

                    switch (lines[i + 1].Paragraph.LineSpacingMode)
                    {
                        case PdfFormattedParagraphLineSpacing.Single:
                            layoutLineHeight += lines[i + 1].Ascent;
                            break;
                        case PdfFormattedParagraphLineSpacing.Exact:
                            layoutLineHeight += lines[i + 1].Paragraph.LineSpacing;
                            break;
                        case PdfFormattedParagraphLineSpacing.Multiple:
                            layoutLineHeight += lines[i + 1].Ascent * lines[i + 1].Paragraph.LineSpacing;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Writes all rows inside one text block using relative moves, tracking in layoutLineHeight
        /// how far the row has moved horizontally so the next row can step back to its start.
        /// Paragraph and block structure elements are opened and closed around the text they tag,
        /// and superscripts and subscripts are drawn after their base block.
        /// </summary>
        private void DrawFormattedText(FormattedRowCollection lines, int lineCount, double width)
        {
            PdfFormattedTextBlock currentBlock = null;
            string currentBlockEncodedText = "";
            PdfFormattedBlockCollection currentLineCollection = null;
            double layoutLineHeight = 0;
            int lastParagraphBlockEnd = 0;
            int textRenderMode = 2;

            // Opens the text block at the origin with render mode 2; each block then sets its own
            // mode through DeleteEmulator.
            FormConverter.ClonePciture(this.contentStream.InternalStream, 2, 0f, 0f, 0f);
            
            for (int i = 0; i < lineCount; i++)
            {
                if (lines[i].IsParagraphStart)
                {
                    // The paragraph element opens here unless the row's first block has DeployFile
                    // set, in which case it is opened right after that block instead.
                    if (lines[i].Blocks.Count <= 0 || !lines[i].Blocks[0].DeployFile)
                    {
                        if (lines[i].Paragraph.StructureElement != null && lines[i].Paragraph.StructureElement.GenerateMarkedContentSequence)
                        {
                            BeginStructureElement(lines[i].Paragraph.StructureElement);
                        }
                    }
                    // Spacing before is applied as a downward move before the row's own offset.
                    FormConverter.NavigateOptions(this.contentStream.InternalStream, 0f, -lines[i].Paragraph.SpacingBefore);
                }

                currentLineCollection = lines[i].Blocks;
                // layoutLineHeight is reset to the row's horizontal offset and from then on tracks
                // the horizontal position within the row.
                layoutLineHeight = lines[i].OffsetX;
                if(layoutLineHeight != 0)
                {
                    FormConverter.NavigateOptions(this.contentStream.InternalStream, layoutLineHeight, 0);
                }
                
                for (lastParagraphBlockEnd = 0; lastParagraphBlockEnd < currentLineCollection.Count; lastParagraphBlockEnd++)
                {
                    currentBlock = (PdfFormattedTextBlock)currentLineCollection[lastParagraphBlockEnd];
                    currentBlockEncodedText = currentBlock.Text;

                    // Trailing spaces are trimmed only from the row's last block.
                    if (lastParagraphBlockEnd == currentLineCollection.Count - 1)
                    {
                        currentBlockEncodedText = currentBlockEncodedText.TrimEnd(' ');
                    }

                    if (currentBlock.TextColor != null && currentBlock.TextColor.Color != null)
                    {
                        CopyMenuItem.EditComponent(this.contentStream.InternalStream, currentBlock.TextColor, graphicsContainer);
                    }

                    // As with plain strings, a font mode of -1 is derived, here from the text
                    // colour alone.
                    textRenderMode = (int)currentBlock.Font.TextRenderingMode;
                    if (textRenderMode == -1)
                    {
                        textRenderMode = PcitureAttribute.AddToolbar(null, currentBlock.TextColor);
                    }

                    FormConverter.DeleteEmulator(this.contentStream.InternalStream, textRenderMode);

                    // Font registration and the TrueType preparation are repeated for every block,
                    // even when consecutive blocks share a font.
                    string currentBlockFontName = graphicsContainer.DeleteMethod(currentBlock.Font);
                    PdfTrueTypeFont currentBlockTrueTypeFont = currentBlock.Font as PdfTrueTypeFont;
                    if (currentBlockTrueTypeFont != null)
                    {
                        FormDesigner fontResource = currentBlock.Font.ChangeResource[IconEditor.keywordsCount] as FormDesigner;
                        if (fontResource != null)
                        {
                            currentBlockTrueTypeFont.DisposeDatabase = fontResource.AllocateServer as EditorSerializer;
                        }
                        currentBlockTrueTypeFont.DisconnectGroup(currentBlockEncodedText);
                    }
                    
                    FormConverter.DisableClient(this.contentStream.InternalStream, currentBlockFontName, currentBlock.Font.Size);

                    byte[] currentBlockEncodedCurrentBlockEncodedText = null;
                    
                    double widthOffset = 0;
                    
                    double additionalLayoutLineHeightOffset = Math.Max(currentBlock.SubscriptWidth, currentBlock.SuperscriptWidth);

                    // Same justification rule as the layout passes, so the encoded width matches
                    // the widths used for backgrounds and decorations.
                    if (lines[i].Paragraph.HorizontalAlign == PdfStringHorizontalAlign.Justified && !lines[i].IsParagraphEnd && !lines[i].EndsWithLineBreak)
                    {
                        widthOffset = currentBlock.SplitMenu;
                        currentBlockEncodedCurrentBlockEncodedText = currentBlock.Font.CleanEditor(currentBlockEncodedText, widthOffset, currentBlock.Font.BuildDatabase);
                    }
                    else
                    {
                        widthOffset = currentBlock.NavigateQueue;
                        currentBlockEncodedCurrentBlockEncodedText = currentBlock.Font.ConnectRegistry(currentBlockEncodedText, currentBlock.Font.BuildDatabase);
                    }

                    // widthOffset becomes the advance of the base text alone, without the script
                    // area.
                    widthOffset -= additionalLayoutLineHeightOffset;

                    MenuEditor textField = currentBlock as MenuEditor;

                    // For a MenuEditor block the text is pushed to the right so it ends at the
                    // wrap width, optionally with a run of fill characters in front.
                    if (textField != null)
                    {
                        // Free space between the current position and where the block must start;
                        // e.g. width 300, position 100 and block 50 give 150.
                        double xOffset = width - layoutLineHeight - widthOffset;

                        // A fill character of 0 means no fill; the gap is then skipped with a
                        // single move.
                        if (textField.ExitAssembly != 0)
                        {
                            double fixedfillCharWidth = currentBlock.Font.ExitAssembly(textField.ExitAssembly.ToString());
                            // Whole fill characters that fit; with 150 free and a character width
                            // of 7, 21 fit and 3 points remain.
                            int fillCount = (int)(xOffset / fixedfillCharWidth);

                            if (fillCount > 0)
                            {
                                // The remainder comes first, so the fill run ends exactly where
                                // the block starts.
                                FormConverter.NavigateOptions(this.contentStream.InternalStream, xOffset - fillCount * fixedfillCharWidth, 0);

                                string fillString = "".PadLeft(fillCount, textField.ExitAssembly);
                                byte[] encodedFillString = textField.Font.ConnectRegistry(fillString, false);

                                // The fill characters are artifacts, kept out of the tagged text.
                                BeginArtifactMarkedContent();
                                FormConverter.SplitConnection(this.contentStream.InternalStream, encodedFillString);
                                EndMarkedContent();

                                // Only the fill run's width is left to move past, 147 in the
                                // example.
                                xOffset = fillCount * fixedfillCharWidth;
                            }
                        }
                        
                        FormConverter.NavigateOptions(this.contentStream.InternalStream, xOffset, 0);
                        // The position now counts as wrap width minus the block, so adding the
                        // block's advance below lands exactly on the wrap width.
                        layoutLineHeight = width - widthOffset;
                    }

                    if (currentBlock.StructureElement != null && currentBlock.StructureElement.GenerateMarkedContentSequence)
                    {
                        BeginStructureElement(currentBlock.StructureElement);
                    }

                    FormConverter.SplitConnection(this.contentStream.InternalStream, currentBlockEncodedCurrentBlockEncodedText);

                    if (currentBlock.StructureElement != null && currentBlock.StructureElement.GenerateMarkedContentSequence)
                    {
                        EndStructureElement();
                    }

                    // The base text's advance is applied as an explicit move before the scripts
                    // are drawn from that point.
                    FormConverter.NavigateOptions(this.contentStream.InternalStream, widthOffset, 0);

                    // DrawScriptBlocks returns the text position to where it was called, so the
                    // following move can step over the script area.
                    DrawScriptBlocks(currentBlock);

                    FormConverter.NavigateOptions(this.contentStream.InternalStream, additionalLayoutLineHeightOffset, 0);
                    // Accumulated so the next row's move can return by exactly this amount.
                    layoutLineHeight += widthOffset + additionalLayoutLineHeightOffset;
                    
                    // A block with DeployFile set opens the paragraph element after itself,
                    // matching the skipped open at the paragraph start.
                    if (currentBlock.DeployFile && lines[i].Paragraph.StructureElement != null && lines[i].Paragraph.StructureElement.GenerateMarkedContentSequence)
                    {
                        BeginStructureElement(lines[i].Paragraph.StructureElement);
                    }
                }

                // The last row of the collection makes no move; its paragraph element, if any, is
                // closed further down.
                if (i < lines.Count - 1)
                {
                    if (lines[i].IsParagraphEnd)
                    {
                        FormConverter.NavigateOptions(this.contentStream.InternalStream, 0f, -lines[i].Paragraph.SpacingAfter);
                        // Returns to column 0 and moves down by the next row's ascent; the
                        // paragraph element is closed here and the continue skips the close
                        // further down, so it is ended once.
                        FormConverter.NavigateOptions(this.contentStream.InternalStream, -layoutLineHeight, -lines[i + 1].Ascent);
                        
                        if (lines[i].Paragraph.StructureElement != null && lines[i].Paragraph.StructureElement.GenerateMarkedContentSequence)
                        {
                            EndStructureElement();
                        }
                        
                        continue;
                    }

                    // Within a paragraph, the step down to the next row follows that row's spacing
                    // mode.
                    switch (lines[i + 1].Paragraph.LineSpacingMode)
                    {
                        case PdfFormattedParagraphLineSpacing.Single:
                            FormConverter.NavigateOptions(this.contentStream.InternalStream, -layoutLineHeight, -lines[i + 1].Ascent);
                            break;
                        case PdfFormattedParagraphLineSpacing.Exact:
                            FormConverter.NavigateOptions(this.contentStream.InternalStream, -layoutLineHeight, -lines[i + 1].Paragraph.LineSpacing);
                            break;
                        case PdfFormattedParagraphLineSpacing.Multiple:
                            FormConverter.NavigateOptions(this.contentStream.InternalStream, -layoutLineHeight, -lines[i + 1].Ascent * lines[i + 1].Paragraph.LineSpacing);
                            break;
                    }
                }
                
                // Reached for a paragraph's last row only when it is the collection's last row, or
                // when its spacing mode matches none of the cases.
                if (lines[i].IsParagraphEnd && lines[i].Paragraph.StructureElement != null && lines[i].Paragraph.StructureElement.GenerateMarkedContentSequence)
                {
                    EndStructureElement();
                }
            }
            
            // Closes the text block opened at the top.
            FormConverter.LoadConfig(this.contentStream.InternalStream);
        }

        /// <summary>
        /// Draws a block's superscripts and then its subscripts, each run starting where the base
        /// text ended and raised or lowered by its baseline offset; after each run the position is
        /// moved back to that start point.
        /// </summary>
        private void DrawScriptBlocks(PdfFormattedTextBlock block)
        {
            PdfFormattedTextBlock currentBlock = null;
            int textRenderMode = 2;
            double totalWidth = 0;
            double scriptHeightOffset = 0;
            PdfStructureElement structureElement = null;

            for (int scriptType = 0; scriptType < 2; scriptType++)
            {
                
                List<PdfFormattedTextBlock> scriptBlocks = null;
                
                if (scriptType == 0)
                {
                    scriptBlocks = block.Superscript;
                    scriptHeightOffset = block.SuperscriptBaselineOffset;
                }
                else
                {
                    scriptBlocks = block.Subscript;
                    scriptHeightOffset = block.SubscriptBaselineOffset;
                }

                totalWidth = 0;
                // The run starts with a purely vertical move by its baseline offset.
                FormConverter.NavigateOptions(this.contentStream.InternalStream, totalWidth, scriptHeightOffset);
                
                for (int i = 0; i < scriptBlocks.Count; i++)
                {
                    currentBlock = scriptBlocks[i];

                    if (currentBlock.TextColor != null && currentBlock.TextColor.Color != null)
                    {
                        CopyMenuItem.EditComponent(this.contentStream.InternalStream, currentBlock.TextColor, graphicsContainer);
                    }

                    textRenderMode = (int)currentBlock.Font.TextRenderingMode;
                    if (textRenderMode == -1)
                    {
                        textRenderMode = PcitureAttribute.AddToolbar(null, currentBlock.TextColor);
                    }

                    FormConverter.DeleteEmulator(this.contentStream.InternalStream, textRenderMode);

                    string fontName = graphicsContainer.DeleteMethod(currentBlock.Font);
                    PdfTrueTypeFont trueTypeFont = currentBlock.Font as PdfTrueTypeFont;
                    if (trueTypeFont != null)
                    {
                        FormDesigner fontResource = currentBlock.Font.ChangeResource[IconEditor.keywordsCount] as FormDesigner;
                        if (fontResource != null)
                        {
                            trueTypeFont.DisposeDatabase = fontResource.AllocateServer as EditorSerializer;
                        }
                        trueTypeFont.DisconnectGroup(currentBlock.Text);
                    }

                    FormConverter.DisableClient(this.contentStream.InternalStream, fontName, currentBlock.Font.Size);

                    byte[] encodedBlockText = null;

                    double textWidth = 0;

                    double additionalTotalWidthOffset = Math.Max(currentBlock.SubscriptWidth, currentBlock.SuperscriptWidth);

                    // Script blocks never use justified widths; they are always encoded and
                    // advanced with NavigateQueue.
                    textWidth = currentBlock.NavigateQueue;
                    encodedBlockText = currentBlock.Font.ConnectRegistry(currentBlock.Text, currentBlock.Font.BuildDatabase);
                    textWidth -= additionalTotalWidthOffset;
                    
                    // A script block without its own structure element is tagged with its base
                    // block's element, when that one asks for a marked-content sequence.
                    if (currentBlock.StructureElement != null)
                    {
                        structureElement = currentBlock.StructureElement;
                    }
                    else
                    {
                        structureElement = block.StructureElement;
                    }

                    if (structureElement != null && structureElement.GenerateMarkedContentSequence)
                    {
                        BeginStructureElement(structureElement);
                    }
                    
                    FormConverter.SplitConnection(this.contentStream.InternalStream, encodedBlockText);
                    
                    if (structureElement != null && structureElement.GenerateMarkedContentSequence)
                    {
                        EndStructureElement();
                    }

                    // Advances past each script block before the next one is drawn.
                    FormConverter.NavigateOptions(this.contentStream.InternalStream, textWidth, 0);

                    totalWidth += textWidth + additionalTotalWidthOffset;
                }

                // Undoes the run's total horizontal advance and its baseline offset, so subscripts
                // start at the same point as superscripts did.
                FormConverter.NavigateOptions(this.contentStream.InternalStream, -totalWidth, -scriptHeightOffset);
            }
        }

        /// <summary>
        /// Draws underline and strikethrough for base and script blocks, walking the rows with the
        /// same position arithmetic as DrawBlockBackgrounds. Only blocks with a text colour get
        /// decorations, drawn with a pen of that colour.
        /// </summary>
        private void DrawTextDecorations(FormattedRowCollection lines, int lineCount)
        {
            PdfFormattedTextBlock currentBlock = null;
            PdfFormattedBlockCollection currentLineCollection = null;
            double layoutBlockHeight = 0;
            double layoutLineHeight = 0;
            int lastParagraphBlockEnd = 0;

            for (int i = 0; i < lineCount; i++)
            {
                currentLineCollection = lines[i].Blocks;
                layoutBlockHeight = lines[i].OffsetX;

                if (lines[i].IsParagraphStart)
                {
                    layoutLineHeight += lines[i].Paragraph.SpacingBefore;
                }

                for (lastParagraphBlockEnd = 0; lastParagraphBlockEnd < currentLineCollection.Count; lastParagraphBlockEnd++)
                {
                    currentBlock = (PdfFormattedTextBlock)currentLineCollection[lastParagraphBlockEnd];
                    double tempWidth = lines[i].Paragraph.HorizontalAlign == PdfStringHorizontalAlign.Justified && !lines[i].IsParagraphEnd && !lines[i].EndsWithLineBreak ? currentBlock.SplitMenu : currentBlock.NavigateQueue;
                    double additionalLayoutBlockHeightOffset = Math.Max(currentBlock.SuperscriptWidth, currentBlock.SubscriptWidth);
                    tempWidth -= additionalLayoutBlockHeightOffset;

                    // Blocks without a text colour get no decorations even when their font asks
                    // for them.
                    if (currentBlock.TextColor != null && currentBlock.TextColor.Color != null)
                    {
                        if (currentBlock.Font.Underline || currentBlock.Font.Strikethrough)
                        {
                            double iWidth = currentBlock.Font.ExitAssembly("i");
                            double mWidth = currentBlock.Font.ExitAssembly("m");
                            // Same thickness rule as plain strings; "i" 3 and "m" 9 give 1, a pen
                            // width of 0.75 and an underline 1.5 below the row position.
                            double lineThickness = iWidth == mWidth ? iWidth / 10 : iWidth / 3;
                            
                            PdfPen linePen = new PdfPen(currentBlock.TextColor.Color, lineThickness * 0.75f);
                            CopyMenuItem.EditComponent(this.contentStream.InternalStream, linePen, graphicsContainer);
                            
                            if (currentBlock.Font.Underline)
                            {
                                // OrderPackage takes the segment's start point and TestPciture its
                                // end point, spanning the block's base width.
                                FormConverter.OrderPackage(this.contentStream.InternalStream, layoutBlockHeight, layoutLineHeight + lineThickness * 1.5f);
                                FormConverter.TestPciture(this.contentStream.InternalStream, layoutBlockHeight + tempWidth, layoutLineHeight + lineThickness * 1.5f);
                            }

                            if (currentBlock.Font.Strikethrough)
                            {
                                // A zero StrikethroughOffset falls back to half of
                                // ResolveReference.
                                double heighOffset = currentBlock.Font.StrikethroughOffset == 0 ? currentBlock.Font.ResolveReference / 2 : currentBlock.Font.StrikethroughOffset;
                                FormConverter.OrderPackage(this.contentStream.InternalStream, layoutBlockHeight, layoutLineHeight - heighOffset);
                                FormConverter.TestPciture(this.contentStream.InternalStream, layoutBlockHeight + tempWidth, layoutLineHeight - heighOffset);
                            }

                            // A single closing call covers the underline and the strikethrough
                            // together.
                            FormConverter.AllocateDeployment(this.contentStream.InternalStream);
                        }
                    }

                    layoutBlockHeight += tempWidth;

                    //superscript, subscript
                    for (int scriptType = 0; scriptType < 2; scriptType++)
                    {
                        double heightOffset = 0;
                        List<PdfFormattedTextBlock> scriptBlocks = null;

                        if (scriptType == 0)
                        {
                            scriptBlocks = currentBlock.Superscript;
                            heightOffset = currentBlock.SuperscriptBaselineOffset;
                        }
                        else
                        {
                            scriptBlocks = currentBlock.Subscript;
                            heightOffset = currentBlock.SubscriptBaselineOffset;
                        }

                        // Script decorations start at the end of the base text, like the script
                        // backgrounds.
                        double scriptLayoutBlockHeight = layoutBlockHeight;
                        
                        for (int j = 0; j < scriptBlocks.Count; j++)
                        {
                            PdfFormattedTextBlock scriptBlock = scriptBlocks[j];
                            double scriptBlockWidth = scriptBlock.NavigateQueue;
                            
                            if (scriptBlock.TextColor != null && scriptBlock.TextColor.Color != null)
                            {
                                if (scriptBlock.Font.Underline || scriptBlock.Font.Strikethrough)
                                {
                                    double iWidth = scriptBlock.Font.ExitAssembly("i");
                                    double mWidth = scriptBlock.Font.ExitAssembly("m");
                                    double lineThickness = iWidth == mWidth ? iWidth / 10 : iWidth / 3;
                                    
                                    PdfPen linePen = new PdfPen(scriptBlock.TextColor.Color, lineThickness * 0.75f);
                                    CopyMenuItem.EditComponent(this.contentStream.InternalStream, linePen, graphicsContainer);
                                    
                                    if (scriptBlock.Font.Underline)
                                    {
                                        FormConverter.OrderPackage(this.contentStream.InternalStream, scriptLayoutBlockHeight, -heightOffset + layoutLineHeight + lineThickness * 1.5f);
                                        FormConverter.TestPciture(this.contentStream.InternalStream, scriptLayoutBlockHeight + scriptBlockWidth, -heightOffset + layoutLineHeight + lineThickness * 1.5f);
                                    }

                                    if (scriptBlock.Font.Strikethrough)
                                    {
                                        // Script blocks always use half of ResolveReference here,
                                        // ignoring StrikethroughOffset.
                                        FormConverter.OrderPackage(this.contentStream.InternalStream, scriptLayoutBlockHeight, -heightOffset + layoutLineHeight - scriptBlock.Font.ResolveReference / 2);
                                        FormConverter.TestPciture(this.contentStream.InternalStream, scriptLayoutBlockHeight + scriptBlockWidth, -heightOffset + layoutLineHeight - scriptBlock.Font.ResolveReference / 2);
                                    }

                                    FormConverter.AllocateDeployment(this.contentStream.InternalStream);
                                }
                            }
                            scriptLayoutBlockHeight += scriptBlockWidth;
                        }
                    }
                    layoutBlockHeight += additionalLayoutBlockHeightOffset;
                }

                if (i < lines.Count - 1)
                {
                    if (lines[i].IsParagraphEnd)
                    {
                        layoutLineHeight += lines[i].Paragraph.SpacingAfter;
                        layoutLineHeight += lines[i + 1].Ascent;
                        continue;
                    }

                    switch (lines[i + 1].Paragraph.LineSpacingMode)
                    {
                        case PdfFormattedParagraphLineSpacing.Single:
                            layoutLineHeight += lines[i + 1].Ascent;
                            break;
                        case PdfFormattedParagraphLineSpacing.Exact:
                            layoutLineHeight += lines[i + 1].Paragraph.LineSpacing;
                            break;
                        case PdfFormattedParagraphLineSpacing.Multiple:
                            layoutLineHeight += lines[i + 1].Ascent * lines[i + 1].Paragraph.LineSpacing;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Adds a link annotation for each block or script block that has an action, using the same
        /// row walk as the other passes to place the rectangle in page coordinates. Annotations are
        /// created only when the container is a PdfPage, and each one is attached to the nearest
        /// structure element found.
        /// </summary>
        private void CreateLinkAnnotations(FormattedRowCollection lines, double x, double y, int lineCount, double width, PdfStructureElement parentStructureElement)
        {
            PdfFormattedTextBlock currentBlock = null;
            PdfFormattedBlockCollection currentLineCollection = null;
            double layoutBlockHeight = 0;
            double layoutLineHeight = 0;
            int lastParagraphBlockEnd = 0;
            
            for (int i = 0; i < lineCount; i++)
            {
                currentLineCollection = lines[i].Blocks;
                layoutBlockHeight = lines[i].OffsetX;
                
                if (lines[i].IsParagraphStart)
                {
                    layoutLineHeight += lines[i].Paragraph.SpacingBefore;
                }

                for (lastParagraphBlockEnd = 0; lastParagraphBlockEnd < currentLineCollection.Count; lastParagraphBlockEnd++)
                {
                    currentBlock = (PdfFormattedTextBlock)currentLineCollection[lastParagraphBlockEnd];
                    double tempWidth = lines[i].Paragraph.HorizontalAlign == PdfStringHorizontalAlign.Justified && !lines[i].IsParagraphEnd && !lines[i].EndsWithLineBreak ? currentBlock.SplitMenu : currentBlock.NavigateQueue;
                    double additionalLayoutBlockHeightOffset = Math.Max(currentBlock.SuperscriptWidth, currentBlock.SubscriptWidth);
                    tempWidth -= additionalLayoutBlockHeightOffset;
                    PdfStructureElement annotationParentStructureElement;

                    // Blocks without an action still advance the position below, so later links
                    // are placed correctly.
                    if (currentBlock.Action != null)
                    {
                        MenuEditor textField = currentBlock as MenuEditor;

                        if (textField != null)
                        {
                            // For a MenuEditor block the link stretches from the current position
                            // to the wrap width, matching where DrawFormattedText pushed its text;
                            // the position then advances by that same stretched amount.
                            tempWidth = width - layoutBlockHeight;
                        }

                        // On a container that is not a PdfPage nothing is added, but the walk
                        // continues.
                        PdfPage page = graphicsContainer as PdfPage;

                        if (page != null)
                        {
                            PdfLinkAnnotation linkAnnotation = new PdfLinkAnnotation();
                            page.Annotations.Add(linkAnnotation);
                            linkAnnotation.BorderWidth = 0;
                            linkAnnotation.BorderColor = null;
                            linkAnnotation.Action = currentBlock.Action;
                            linkAnnotation.HighlightStyle = PdfLinkAnnotationHighlightStyle.None;
                            // The rectangle spans the block's width and the row's ascent, with its
                            // top edge one ascent above the row position.
                            linkAnnotation.VisualRectangle = new PdfVisualRectangle(x + layoutBlockHeight, y + layoutLineHeight - lines[i].Ascent, tempWidth, lines[i].Ascent);
                            linkAnnotation.Contents = currentBlock.Text;

                            // Parent lookup falls back from the block's own element to the
                            // paragraph's, then to the element of the whole content.
                            annotationParentStructureElement = currentBlock.StructureElement;

                            if (annotationParentStructureElement == null)
                            {
                                annotationParentStructureElement = lines[i].Paragraph.StructureElement;
                                if (annotationParentStructureElement == null)
                                {
                                    annotationParentStructureElement = parentStructureElement;
                                }
                            }

                            // With no element found at any level, the annotation is added to the
                            // page but not tagged.
                            if (annotationParentStructureElement != null)
                            {
                                PdfObjectReference objectReference = new PdfObjectReference();
                                objectReference.Page = page;
                                objectReference.Stream = linkAnnotation.CosDictionary as PdfCosDictionaryContainer;
                                annotationParentStructureElement.AppendChild(objectReference);
                                // The structure tree mapping is made only when the page belongs to
                                // a document that has a structure tree; the child reference is
                                // appended either way.
                                if (page.Document != null && page.Document.StructureTree != null)
                                {
                                    page.Document.StructureTree.MapObjectReference(linkAnnotation, annotationParentStructureElement);
                                }
                            }
                        }
                    }

                    layoutBlockHeight += tempWidth;

                    //superscript, subscript
                    for (int scriptType = 0; scriptType < 2; scriptType++)
                    {
                        double heightOffset = 0;
                        List<PdfFormattedTextBlock> scriptBlocks = null;

                        if (scriptType == 0)
                        {
                            scriptBlocks = currentBlock.Superscript;
                            heightOffset = currentBlock.SuperscriptBaselineOffset;
                        }
                        else
                        {
                            scriptBlocks = currentBlock.Subscript;
                            heightOffset = currentBlock.SubscriptBaselineOffset;
                        }

                        double scriptLayoutBlockHeight = layoutBlockHeight;
                        for (int j = 0; j < scriptBlocks.Count; j++)
                        {
                            PdfFormattedTextBlock scriptBlock = scriptBlocks[j];

                            double scriptBlockWidth = scriptBlock.NavigateQueue;

                            if (scriptBlock.Action != null)
                            {
                                PdfPage page = graphicsContainer as PdfPage;

                                if (page != null)
                                {
                                    PdfLinkAnnotation linkAnnotation = new PdfLinkAnnotation();
                                    page.Annotations.Add(linkAnnotation);
                                    linkAnnotation.BorderWidth = 0;
                                    linkAnnotation.BorderColor = null;
                                    linkAnnotation.Action = scriptBlock.Action;
                                    linkAnnotation.HighlightStyle = PdfLinkAnnotationHighlightStyle.None;
                                    // Script links use the script block's FormatClient as their
                                    // height and are shifted by the run's baseline offset.
                                    linkAnnotation.VisualRectangle = new PdfVisualRectangle(x + scriptLayoutBlockHeight, -heightOffset + y + layoutLineHeight - scriptBlock.FormatClient, scriptBlockWidth, scriptBlock.FormatClient);
                                    linkAnnotation.Contents = scriptBlock.Text;

                                    // Script links have one more fallback level than base links:
                                    // script block, base block, paragraph, then the content's
                                    // element.
                                    annotationParentStructureElement = scriptBlock.StructureElement;

                                    if (annotationParentStructureElement == null)
                                    {
                                        annotationParentStructureElement = currentBlock.StructureElement;
                                        if (annotationParentStructureElement == null)
                                        {
                                            annotationParentStructureElement = lines[i].Paragraph.StructureElement;
                                            if (annotationParentStructureElement == null)
                                            {
                                                annotationParentStructureElement = parentStructureElement;
                                            }
                                        }
                                    }

                                    if (annotationParentStructureElement != null)
                                    {
                                        PdfObjectReference objectReference = new PdfObjectReference();
                                        objectReference.Page = page;
                                        objectReference.Stream = linkAnnotation.CosDictionary as PdfCosDictionaryContainer;
                                        annotationParentStructureElement.AppendChild(objectReference);
                                        if (page.Document != null && page.Document.StructureTree != null)
                                        {
                                            page.Document.StructureTree.MapObjectReference(linkAnnotation, annotationParentStructureElement);
                                        }
                                    }
                                }
                            }

                            scriptLayoutBlockHeight += scriptBlockWidth;
                        }
                    }

                    layoutBlockHeight += additionalLayoutBlockHeightOffset;
                }

                // Same row advance as the other passes, keeping the annotation positions in step
                // with the drawn text.
                if (i < lines.Count - 1)
                {
                    if (lines[i].IsParagraphEnd)
                    {
                        layoutLineHeight += lines[i].Paragraph.SpacingAfter;
                        layoutLineHeight += lines[i + 1].Ascent;
                        continue;
                    }

                    switch (lines[i + 1].Paragraph.LineSpacingMode)
                    {
                        case PdfFormattedParagraphLineSpacing.Single:
                            layoutLineHeight += lines[i + 1].Ascent;
                            break;
                        case PdfFormattedParagraphLineSpacing.Exact:
                            layoutLineHeight += lines[i + 1].Paragraph.LineSpacing;
                            break;
                        case PdfFormattedParagraphLineSpacing.Multiple:
                            layoutLineHeight += lines[i + 1].Ascent * lines[i + 1].Paragraph.LineSpacing;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Registers the shading with the container and writes a single call that paints it by
        /// name; no pen, brush or path is involved.
        /// </summary>
        public void DrawShading(PdfShading shading)
        {
            if (shading == null)
            {
                throw new ArgumentNullException("shading", "shading cannot be null.");
            }
            
            string shadingName = graphicsContainer.GenerateMemory(shading);

            FormConverter.DeleteNetwork(contentStream.InternalStream, shadingName);
        }

        /// <summary>
        /// Defaults to non-zero winding.
        /// </summary>
        public void SetClip(PdfPath path)
        {
            SetClip(path, PdfFillMode.NonZeroWinding);
        }

        /// <summary>
        /// Writes the path and then one of two clip calls chosen by the fill mode; no painting call
        /// follows in this method.
        /// </summary>
        public void SetClip(PdfPath path, PdfFillMode fillMode)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path", "path cannot be null.");
            }

            // The path is written as given; the clip applies to the current state, so a later
            // RestoreGraphicsState is the way to remove it.
            path.PathData.WriteTo(contentStream.InternalStream);

            if (fillMode == PdfFillMode.NonZeroWinding)
            {
                FormConverter.DisconnectGroup(contentStream.InternalStream);
            }
            else
            {
                FormConverter.ExitAssembly(contentStream.InternalStream);
            }
        }

        /// <summary>
        /// Pushes a copy of the current state and writes the matching stream call, so the stack
        /// depth and the stream nesting stay equal.
        /// </summary>
        public void SaveGraphicsState()
        {
            PdfGraphicsState newGraphicsState = new PdfGraphicsState(CopyMenuItem);
            graphicsState.Push(newGraphicsState);
            FormConverter.CleanEditor(contentStream.InternalStream);
        }

        /// <summary>
        /// Pops the state pushed by the matching SaveGraphicsState; calling it with only the bottom
        /// state left throws InvalidOperationException and writes nothing.
        /// </summary>
        public void RestoreGraphicsState()
        {
            if (graphicsState.Count == 1)
            {
                throw new InvalidOperationException("Invalid graphics state restore.");
            }
            
            FormConverter.RemoveFunction(contentStream.InternalStream);
            graphicsState.Pop();
        }

        /// <summary>
        /// Marks the stream FlateDecode and replaces its body with the result of
        /// SymbolInvoker.CopyMenuItem; CheckView clears the Filter entry again when the stream is
        /// reset.
        /// </summary>
        public void CompressAndClose()
        {
            contentStream[PdfNames.Filter] = PdfNames.FlateDecode;
            contentStream.InternalStream = SymbolInvoker.CopyMenuItem(contentStream.InternalStream);
        }

        /// <summary>
        /// Registers the graphic state with the container and writes a call referring to it by the
        /// returned name.
        /// </summary>
        public void SetExtendedGraphicState(PdfExtendedGraphicState extendedGraphicState)
        {
            string extendedGraphicsStateName = graphicsContainer.OrderPackage(extendedGraphicState);
            FormConverter.ConnectRegistry(contentStream.InternalStream, extendedGraphicsStateName);
        }

        /// <summary>
        /// Writes the matrix to the stream; the PdfGraphicsState objects on the stack are not
        /// updated by it.
        /// </summary>
        public void MultiplyTransform(double m11, double m12, double m21, double m22, double tx, double ty)
        {
            FormConverter.IncreaseClient(contentStream.InternalStream, m11, m12, m21, m22, tx, ty);
        }

        /// <summary>
        /// Pure translation matrix (1, 0, 0, 1, tx, ty).
        /// </summary>
        public void TranslateTransform(double tx, double ty)
        {
            MultiplyTransform(1, 0, 0, 1, tx, ty);
        }

        /// <summary>
        /// Pure scaling matrix (sx, 0, 0, sy, 0, 0).
        /// </summary>
        public void ScaleTransform(double sx, double sy)
        {
            MultiplyTransform(sx, 0f, 0f, sy, 0f, 0f);
        }

        /// <summary>
        /// Rotation by degrees, with the angle negated before conversion; 90 gives sin -1 and cos
        /// 0, so the matrix is (0, -1, 1, 0, 0, 0).
        /// </summary>
        public void RotateTransform(double rotate)
        {
            // Both values are cast to float, so the matrix carries single precision even though
            // the other transforms pass doubles.
            float sin = (float)Math.Sin(-rotate * Math.PI / 180);
            float cos = (float)Math.Cos(-rotate * Math.PI / 180);
            MultiplyTransform(cos, sin, -sin, cos, 0f, 0f);
        }

        /// <summary>
        /// Hands the position and this graphics object to the barcode and lets it render itself, so
        /// the barcode writes through the public drawing methods of this instance.
        /// </summary>
        public void DrawBarcode(PdfBarcode barcode, double x, double y)
        {
            barcode.NavigateOptions = x;
            barcode.DisableClient = y;
            barcode.ToggleForm = this;
            barcode.Render();
        }

        /// <summary>
        /// The shorter DrawFormXObject overloads forward with rotation 0 and/or
        /// PdfFlipDirection.NoFlip.
        /// </summary>
        public void DrawFormXObject(PdfFormXObject formXObject, double x, double y, double width, double height)
        {
            DrawFormXObject(formXObject, x, y, width, height, 0, PdfFlipDirection.NoFlip);
        }

        public void DrawFormXObject(PdfFormXObject formXObject, double x, double y, double width, double height, double rotation)
        {
            DrawFormXObject(formXObject, x, y, width, height, rotation, PdfFlipDirection.NoFlip);
        }

        public void DrawFormXObject(PdfFormXObject formXObject, double x, double y, double width, double height, PdfFlipDirection flipDirection)
        {
            DrawFormXObject(formXObject, x, y, width, height, 0, flipDirection);
        }

        /// <summary>
        /// Places a form XObject scaled from its own width and height to the requested size, with
        /// optional rotation, flip and structure tagging.
        /// </summary>
        public void DrawFormXObject(PdfFormXObject formXObject, double x, double y, double width, double height, double rotation, PdfFlipDirection flipDirection)
        {
            if (formXObject == null)
            {
                throw new ArgumentNullException("formXObject", "formXObject cannot be null");
            }
            // Unlike DrawImage, each side is checked on its own, since both are divisors in the
            // scale below; negative sizes are not rejected.
            if (width == 0)
            {
                throw new ArgumentOutOfRangeException("width", "Form XObject width cannot be zero");
            }
            if (height == 0)
            {
                throw new ArgumentOutOfRangeException("height", "Form XObject height cannot be zero");
            }

            // An SVG drawing that is not nested is rendered before its container is registered.
            PdfSvgDrawing pdfSvgDrawing = formXObject as PdfSvgDrawing;
            if (pdfSvgDrawing != null && !pdfSvgDrawing.NestedDrawing)
            {
                pdfSvgDrawing.RenderSvgDrawing();
            }

            // The form's content stream container is registered with this container, giving the
            // name used in the placement call.
            string formXObjectName = graphicsContainer.PrintVector(formXObject.ContentStreamContainer);
            int vflip = (flipDirection & PdfFlipDirection.VerticalFlip) == PdfFlipDirection.VerticalFlip ? -1 : 1;
            int hflip = (flipDirection & PdfFlipDirection.HorizontalFlip) == PdfFlipDirection.HorizontalFlip ? -1 : 1;

            bool wrapMarkedContent = false;
            
            // As in DrawImage, tagging wraps the placement only for an element whose Children
            // collection is null.
            if (formXObject.StructureElement != null && formXObject.StructureElement.Children == null)
            {
                BeginStructureElement(formXObject.StructureElement);
                wrapMarkedContent = true;
            }

            // Scale is the requested size over the form's own size, e.g. a 100 by 50 form drawn at
            // 200 by 200 gets 2 and 4.
            FormConverter.ShowActivator(contentStream.InternalStream, formXObjectName, x, y, width, height, rotation, width / formXObject.Width, height / formXObject.Height, vflip, hflip);

            if (wrapMarkedContent)
            {
                EndStructureElement();
            }
        }

        /// <summary>
        /// The tag is written as given; callers include the leading slash themselves, as
        /// BeginArtifactMarkedContent and BeginStructureElement do.
        /// </summary>
        public void BeginMarkedContent(string tag)
        {
            FormConverter.SortOutline(contentStream.InternalStream, tag);
        }

        public void BeginMarkedContent(string tag, PdfCosDictionary inlineDictionary)
        {
            FormConverter.SortOutline(contentStream.InternalStream, tag, inlineDictionary);
        }

        /// <summary>
        /// Opens artifact marked content with a property dictionary whose Type is Layout;
        /// EndMarkedContent must follow.
        /// </summary>
        public void BeginArtifactMarkedContent()
        {
            PdfCosDictionary properties = new PdfCosDictionary();
            properties[PdfNames.Type] = PdfNames.Layout;

            BeginMarkedContent("/Artifact", properties);
        }

        /// <summary>
        /// Closes the most recent marked-content section; the begin and end calls must be balanced
        /// by the caller.
        /// </summary>
        public void EndMarkedContent()
        {
            FormConverter.EnableNode(contentStream.InternalStream);
        }

        /// <summary>
        /// Opens marked content for a structure element and records the link between the element
        /// and the new id. The element receives either a direct id or, when it belongs to another
        /// page, a reference naming this page and id; the container maps the id to the element and
        /// the counter advances.
        /// </summary>
        public void BeginStructureElement(PdfStructureElement structureElement)
        {
            if (structureElement == null)
            {
                throw new ArgumentNullException("structureElement cannot be null.");
            }

            // The element's Type becomes the marked-content tag, so it must be set.
            if (String.IsNullOrEmpty(structureElement.Type))
            {
                throw new ArgumentException("PdfStructureElement.Type property must be set before calling this method.");
            }

            // An element with no page yet, or already on this container, is bound to this
            // container and gets the bare id; the "as" cast leaves Page null when the container is
            // not a PdfPage.
            if (structureElement.Page == null || structureElement.Page == graphicsContainer)
            {
                structureElement.Page = graphicsContainer as PdfPage;
                structureElement.AppendChild(new PdfMarkedContentSequenceIdentifier(mcidCount));
            }
            else
            {
                // An element already bound to a different page gets a reference carrying this page
                // and the id instead.
                PdfMarkedContentReference markedContentReference = new PdfMarkedContentReference();
                markedContentReference.Page = graphicsContainer as PdfPage;
                markedContentReference.Identifier = mcidCount;
                structureElement.AppendChild(markedContentReference);
            }

            // The property dictionary carries the same id, e.g. with the counter at 3 the element
            // gets id 3, the tag carries MCID 3 and the counter becomes 4.
            PdfCosDictionary properties = new PdfCosDictionary();
            properties[PdfNames.MCID] = new PdfCosNumber(mcidCount);

            BeginMarkedContent("/" + structureElement.Type, properties);

            // The mapping uses the id before the increment, the same value written into the
            // stream.
            graphicsContainer.MapMarkedContentIdentifierToStructureElement(mcidCount, structureElement);
            mcidCount++;
        }

        /// <summary>
        /// Opens marked content for an element identified only by its type and returns the
        /// identifier used. No structure element is created or mapped here, so the caller links the
        /// returned identifier into the structure tree.
        /// </summary>
        public PdfMarkedContentSequenceIdentifier BeginStructureElement(string structureElementType, PdfCosDictionary properties)
        {
            if (String.IsNullOrEmpty(structureElementType))
            {
                throw new ArgumentNullException("structureElementType cannot be null.");
            }

            if (properties == null)
            {
                properties = new PdfCosDictionary();
            }

            // RegisterMemory reads an existing MCID entry, giving -1 when there is none.
            int mcid = properties.RegisterMemory(PdfNames.MCID, -1);

            // Only a missing MCID consumes the counter; a caller-supplied id leaves the counter
            // unchanged, so keeping ids distinct is then up to the caller.
            if (mcid == -1)
            {
                mcid = mcidCount++;
                properties[PdfNames.MCID] = new PdfCosNumber(mcid);
            }

            // A leading slash is added when absent, so "P" and "/P" produce the same tag.
            if (!structureElementType.StartsWith("/"))
            {
                structureElementType = "/" + structureElementType;
            }

            BeginMarkedContent(structureElementType, properties);

            // The identifier carries the id actually written, whether supplied or newly allocated.
            return new PdfMarkedContentSequenceIdentifier(mcid);
        }

        /// <summary>
        /// Closes the marked content opened by either BeginStructureElement overload; it writes the
        /// same call as EndMarkedContent.
        /// </summary>
        public void EndStructureElement()
        {
            EndMarkedContent();
        }
    }
}
