using System;
using Mivoza.Pdf.Core;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents a PDF path which can be drawn using the <see cref="PdfGraphics"/> object.
    /// </summary>
    public class PdfPath
    {
        #region Fields
        private double pathMinX;
        private double pathMinY;
        private double pathMaxX;
        private double pathMaxY;
        private PdfBlockStream pathData;
        private PdfPoint pdfPathPoint;
        private PdfPoint pdfLastPoint;
        private PdfPoint pdfPassedPoint;
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a new instance of PdfPath class.
        /// </summary>
        public PdfPath()
        {
            // The extents start inverted so the first point sets both min and max; before any
            // point, Bounds has negative width.
            this.pathData = new PdfBlockStream();
            this.pdfLastPoint = new PdfPoint();
            this.pdfPathPoint = new PdfPoint();
            // Null means no reflected control point is kept, and the smooth curves then fall back
            // to the current point.
            this.pdfPassedPoint = null;
            this.pathMinX = double.MaxValue;
            this.pathMinY = double.MaxValue;
            this.pathMaxX = double.MinValue;
            this.pathMaxY = double.MinValue;
        }
        #endregion

        #region Properties
        internal Core.PdfBlockStream PathData
        {
            get { return this.pathData; }
        }

        /// <summary>
        /// The same PdfPoint instance is returned, and later path calls change it in place.
        /// </summary>
        internal PdfPoint CurrentPoint
        {
            get { return this.pdfLastPoint; }
        }

        internal PdfVisualRectangle Bounds
        {
            // Bounds covers control points as well as end points, so curves can make it larger
            // than the drawn shape.
            get { return new PdfVisualRectangle(this.pathMinX, this.pathMinY, this.pathMaxX - this.pathMinX, this.pathMaxY - this.pathMinY); }
        }
        #endregion

        #region Methods
        private void UpdateBounds(double x, double y)
        {
            if (x < this.pathMinX)
                this.pathMinX = x;
            if (y < this.pathMinY)
                this.pathMinY = y;
            if (x > this.pathMaxX)
                this.pathMaxX = x;
            if (y > this.pathMaxY)
                this.pathMaxY = y;
        }

        #region StartSupath

        /// <summary>
        /// Starts a new subpath and moves current WCS point to specified coordinates.
        /// </summary>
        /// <param name="x">The X coordinate of the point to move to.</param>
        /// <param name="y">The Y coordinate of the point to move to.</param>
        public void StartSubpath(double x, double y)
        {
            // The subpath start is recorded so CloseSubpath can return the current point to it.
            this.pdfLastPoint.X = x;
            this.pdfLastPoint.Y = y;
            this.pdfPathPoint.X = x;
            this.pdfPathPoint.Y = y;

            Mivoza.Pdf.Pcl.FormConverter.OrderPackage(this.pathData, x, y);

            // A move breaks curve continuity, so the next smooth curve does not reflect an older
            // control point.
            this.pdfPassedPoint = null;
            UpdateBounds(x, y);
        }
        #endregion

        #region Relative StartSubpath
        /// <summary>
        /// Starts a new subpath and moves current WCS point by the specified offsets.
        /// </summary>
        /// <param name="dx">The Delta X coordinate.</param>
        /// <param name="dy">The Delta Y coordinate.</param>
        internal void Shift_MoveTo(double dx, double dy)
        {
            // The offset is applied to the current point and the result also becomes the new
            // subpath start.
            this.pdfLastPoint.X += dx;
            this.pdfLastPoint.Y += dy;
            this.pdfPathPoint.X = this.pdfLastPoint.X;
            this.pdfPathPoint.Y = this.pdfLastPoint.Y;
            Mivoza.Pdf.Pcl.FormConverter.OrderPackage(this.pathData, this.pdfLastPoint.X, this.pdfLastPoint.Y);
            this.pdfPassedPoint = null;
            UpdateBounds(this.pdfLastPoint.X, this.pdfLastPoint.Y);
        }
        #endregion

        #region AddLineTo
        /// <summary>
        /// Draws a line from current WCS point to the specified point.
        /// </summary>
        /// <param name="x">the X coordinate of the point to draw line to.</param>
        /// <param name="y">the Y coordinate of the point to draw line to.</param>
        public void AddLineTo(double x, double y)
        {
            this.pdfLastPoint.X = x;
            this.pdfLastPoint.Y = y;

            Mivoza.Pdf.Pcl.FormConverter.TestPciture(this.pathData, x, y);

            this.pdfPassedPoint = null;
            UpdateBounds(this.pdfLastPoint.X, this.pdfLastPoint.Y);
        }
        #endregion

        #region Relative AddLineTo

        /// <summary>
        /// Draws a line from the current WCS point to the specified point.
        /// </summary>
        /// <param name="dx">The Delta X coordinate of the point to draw line to.</param>
        /// <param name="dy">The Delta Y coordinate of the point to draw line to.</param>
        /// <remarks>New Current Point is ( current_X + dx, current_Y + dy).</remarks>
        internal void Shift_LineTo(double dx, double dy)
        {
            this.pdfLastPoint.X += dx;
            this.pdfLastPoint.Y += dy;

            Mivoza.Pdf.Pcl.FormConverter.TestPciture(this.pathData, this.pdfLastPoint.X, this.pdfLastPoint.Y);

            this.pdfPassedPoint = null;
            UpdateBounds(this.pdfLastPoint.X, this.pdfLastPoint.Y);
        }
        #endregion

        #region AddPolyLineTo
        /// <summary>
        /// Draws lines that connect an array of points.
        /// </summary>
        /// <param name="points">An array of <see cref="Mivoza.Pdf.Graphics.PdfPoint"/> structures that represent the points to connect.</param>
        public void AddPolyLineTo(PdfPoint[] points)
        {
            if (points == null)
                throw new System.ArgumentNullException("points", "points cannot be null.");

            // An empty array passes the null check but throws when reading the last element below.
            for (int i = 0; i < points.Length; i++)
            {
                Mivoza.Pdf.Pcl.FormConverter.TestPciture(this.pathData, points[i].X, points[i].Y);
                UpdateBounds(points[i].X, points[i].Y);
            }

            // Only the last point is kept; the subpath start is unchanged.
            this.pdfLastPoint.X = points[points.Length - 1].X;
            this.pdfLastPoint.Y = points[points.Length - 1].Y;
            this.pdfPassedPoint = null;
        }
        #endregion

        #region Polygon

        /// <summary>
        /// Draws a polygon defined by an array of points.
        /// </summary>
        /// <param name="points">Array containing points that represent the vertices of the polygon.</param>
        public void AddPolygon(PdfPoint[] points)
        {
            if (points == null || points.Length == 0)
                throw new System.ArgumentNullException("points", "points cannot be null or empty.");

            // A polygon opens its own subpath at the first point, and the close instruction is
            // written afterwards.
            Mivoza.Pdf.Pcl.FormConverter.OrderPackage(this.pathData, points[0].X, points[0].Y);
            UpdateBounds(points[0].X, points[0].Y);

            for (int i = 1; i < points.Length; i++)
            {
                Mivoza.Pdf.Pcl.FormConverter.TestPciture(this.pathData, points[i].X, points[i].Y);
                UpdateBounds(points[i].X, points[i].Y);
            }

            Mivoza.Pdf.Pcl.FormConverter.DeleteMethod(this.pathData);

            // The current point becomes the last vertex, not the first, though the subpath was
            // closed.
            this.pdfLastPoint.X = points[points.Length - 1].X;
            this.pdfLastPoint.Y = points[points.Length - 1].Y;
            this.pdfPassedPoint = null;
        }
        #endregion

        #region AddRectangle

        /// <summary>
        /// Draws a rectangle specified by a coordinate pair, a width, and a height.
        /// </summary>
        /// <param name="left">The X coordinate of the upper-left corner of the rectangle to draw.</param>
        /// <param name="top">The Y coordinate of the upper-left corner of the rectangle to draw.</param>
        /// <param name="width">The width of the rectangle to draw.</param>
        /// <param name="height">The height of the rectangle to draw.</param>
        public void AddRectangle(double left, double top, double width, double height)
        {
            // Rectangles do not move the current point or the subpath start.
            Mivoza.Pdf.Pcl.FormConverter.ReduceDirectory(this.pathData, left, top, width, height, 0);

            UpdateBounds(left, top);
            // With negative width or height the second corner lies before the first, and
            // UpdateBounds still keeps min and max right.
            UpdateBounds(left + width, top + height);
        }
        #endregion

        #region AddRoundRectangle
        /// <summary>
        /// Draws a round rectangle specified by an X coordinate, a Y coordinate, a width, a height, a corner arcs width and corner arcs heigh.
        /// </summary>
        /// <param name="left">The X coordinate of the upper-left corner of the rectangle to draw.</param>
        /// <param name="top">The Y coordinate of the upper-left corner of the rectangle to draw.</param>
        /// <param name="width">The width of the rectangle to draw.</param>
        /// <param name="height">The height of the rectangle to draw.</param>
        /// <param name="ellipseWidth">The width of the corner arcs.</param>
        /// <param name="ellipseHeight">The height of the corner arcs.</param>
        public void AddRoundRectangle(double left, double top, double width, double height, double ellipseWidth, double ellipseHeight)
        {
            Mivoza.Pdf.Pcl.FormConverter.AllocateNetwork(this.pathData, left, top, width, height, ellipseWidth, ellipseHeight, 0);

            UpdateBounds(left, top);
            UpdateBounds(left + width, top + height);
        }
        #endregion

        #region AddBezierTo

        /// <summary>
        /// Draws a Bezier spline defined by the left most defined point and three specified points.
        /// </summary>
        /// <param name="x1">The X coordinate of the first control point.</param>
        /// <param name="y1">The Y coordinate of the first control point.</param>
        /// <param name="x2">The X coordinate of the second control point.</param>
        /// <param name="y2">The Y coordinate of the second control point.</param>
        /// <param name="x3">The X coordinate of the third control point.</param>
        /// <param name="y3">The Y coordinate of the third control point.</param>
        public void AddBezierTo(double x1, double y1, double x2, double y2, double x3, double y3)
        {
            Mivoza.Pdf.Pcl.FormConverter.GenerateMemory(this.pathData, x1, y1, x2, y2, x3, y3);

            this.pdfLastPoint.X = x3;
            this.pdfLastPoint.Y = y3;
            // The reflected control point mirrors the second control point about the end point;
            // for x2=4, x3=6 it is 8.
            this.pdfPassedPoint = new PdfPoint(x3 + (x3 - x2), y3 + (y3 - y2));

            UpdateBounds(x1, y1);
            UpdateBounds(x2, y2);
            UpdateBounds(x3, y3);
        }
        #endregion

        #region Relative AddBezierTo

        /// <summary>
        /// Draws a Bezier spline defined by the left most defined point and three specified points.
        /// </summary>
        ///
        /// <param name="dx1">The Delta X coordinate of the first control point.</param>
        /// <param name="dy1">The Delta Y coordinate of the first control point.</param>
        /// <param name="dx2">The Delta X coordinate of the second control point.</param>
        /// <param name="dy2">The Delta Y coordinate of the second control point.</param>
        /// <param name="dx3">The Delta X coordinate of the third control point.</param>
        /// <param name="dy3">The Delta Y coordinate of the third control point.</param>
        internal void Shift_BezierTo(double dx1, double dy1, double dx2, double dy2, double dx3, double dy3)
        {
            AddBezierTo(this.pdfLastPoint.X + dx1, this.pdfLastPoint.Y + dy1, this.pdfLastPoint.X + dx2, this.pdfLastPoint.Y + dy2, this.pdfLastPoint.X + dx3, this.pdfLastPoint.Y + dy3);
        }
        #endregion

        #region AddSmoothBezierTo
        /// <summary>
        /// Draws a Bezier spline defined by the left most defined point and two specified points.
        /// </summary>
        /// <param name="x2">The second control point X coordinate.</param>
        /// <param name="y2">The second control point Y coordinate.</param>
        /// <param name="x3">The third control point X coordinate.</param>
        /// <param name="y3">The third control point Y coordinate.</param>
        internal void AddSmoothBezierTo(double x2, double y2, double x3, double y3)
        {
            // A previous curve allows a smooth join through its reflected control point; otherwise
            // the current point is used as the first control point.
            if (this.pdfPassedPoint != null)
            {
                Mivoza.Pdf.Pcl.FormConverter.GenerateMemory(this.pathData, this.pdfPassedPoint.X, this.pdfPassedPoint.Y, x2, y2, x3, y3);

                UpdateBounds(this.pdfPassedPoint.X, this.pdfPassedPoint.Y);
            }
            else
            {
                Mivoza.Pdf.Pcl.FormConverter.GenerateMemory(this.pathData, this.pdfLastPoint.X, this.pdfLastPoint.Y, x2, y2, x3, y3);

                UpdateBounds(this.pdfLastPoint.X, this.pdfLastPoint.Y);
            }

            UpdateBounds(x2, y2);
            UpdateBounds(x3, y3);

            this.pdfLastPoint.X = x3;
            this.pdfLastPoint.Y = y3;

            this.pdfPassedPoint = new PdfPoint(x3 + (x3 - x2), y3 + (y3 - y2));
        }
        #endregion

        #region Relative AddSmoothBezierTo
        /// <summary>
        /// Draws a Bezier spline defined by the left most defined point and two specified points.
        /// </summary>
        /// <param name="dx2">The second control point Delta X coordinate.</param>
        /// <param name="dy2">The second control point Delta Y coordinate.</param>
        /// <param name="dx3">The third control point Delta X coordinate.</param>
        /// <param name="dy3">The third control point Delta Y coordinate.</param>
        internal void Shift_SmoothBezierTo(double dx2, double dy2, double dx3, double dy3)
        {
            AddSmoothBezierTo(this.pdfLastPoint.X + dx2, this.pdfLastPoint.Y + dy2, this.pdfLastPoint.X + dx3, this.pdfLastPoint.Y + dy3);
        }
        #endregion

        #region AddQuadraticBezierTo

        /// <summary>
        /// Draws a quadratic Bezier spline defined by the left most defined point, a control point and an end point.
        /// </summary>
        /// <param name="x2">The control point X coordinate.</param>
        /// <param name="y2">The control point Y coordinate.</param>
        /// <param name="x3">The end point X coordinate.</param>
        /// <param name="y3">The end point Y coordinate.</param>
        internal void AddQuadraticBezierTo(double x2, double y2, double x3, double y3)
        {
            // Elevates the quadratic to cubic form: each cubic control point is 2/3 of the way
            // toward the quadratic control point. For start 0, control 3, end 6 the cubic controls
            // are 2 and 4.
            double x1 = x2 * 2.0 / 3.0 + this.pdfLastPoint.X * 1.0 / 3.0;
            double y1 = y2 * 2.0 / 3.0 + this.pdfLastPoint.Y * 1.0 / 3.0;
            double x = x2 * 2.0 / 3.0 + x3 * 1.0 / 3.0;
            double y = y2 * 2.0 / 3.0 + y3 * 1.0 / 3.0;

            Mivoza.Pdf.Pcl.FormConverter.GenerateMemory(this.pathData, x1, y1, x, y, x3, y3);

            this.pdfLastPoint.X = x3;
            this.pdfLastPoint.Y = y3;

            UpdateBounds(x1, y1);
            UpdateBounds(x, y);
            UpdateBounds(x3, y3);

            // The reflection uses the quadratic control point x2, not the cubic x, so the next
            // smooth quadratic continues the same tangent.
            this.pdfPassedPoint = new PdfPoint(x3 + (x3 - x2), y3 + (y3 - y2));
        }
        #endregion

        #region Relative AddQuadraticBezierTo

        /// <summary>
        /// Draws a quadratic Bezier spline defined by the left most defined point, a control point and an end point.
        /// </summary>
        /// <param name="dx2">The control point Delta X coordinate.</param>
        /// <param name="dy2">The control point Delta Y coordinate.</param>
        /// <param name="dx3">The end point Delta X coordinate.</param>
        /// <param name="dy3">The end point Delta Y coordinate.</param>
        internal void Shift_QuadraticBezierTo(double dx2, double dy2, double dx3, double dy3)
        {
            AddQuadraticBezierTo(this.pdfLastPoint.X + dx2, this.pdfLastPoint.Y + dy2, this.pdfLastPoint.X + dx3, this.pdfLastPoint.Y + dy3);
        }
        #endregion

        #region AddSmoothQuadraticBezierTo

        /// <summary>
        /// Draws a quadratic Bezier spline defined by the left most defined point and specified end point.
        /// </summary>
        /// <param name="x3">The end point X coordinate.</param>
        /// <param name="y3">The end point Y coordinate.</param>
        internal void AddSmoothQuadraticBezierTo(double x3, double y3)
        {
            // With no earlier curve the control point equals the current point, which gives a
            // straight segment.
            if (this.pdfPassedPoint != null)
                AddQuadraticBezierTo(this.pdfPassedPoint.X, this.pdfPassedPoint.Y, x3, y3);
            else
                AddQuadraticBezierTo(this.pdfLastPoint.X, this.pdfLastPoint.Y, x3, y3);
        }
        #endregion

        #region Relative AddSmoothQuadraticBezierTo

        /// <summary>
        /// Draws a quadratic Bezier spline defined by the left most defined point and specified end point.
        /// </summary>
        /// <param name="dx3">The end point Delta X coordinate.</param>
        /// <param name="dy3">The end point Delta Y coordinate.</param>
        internal void Shift_SmoothQuadraticBezierTo(double dx3, double dy3)
        {
            AddSmoothQuadraticBezierTo(this.pdfLastPoint.X + dx3, this.pdfLastPoint.Y + dy3);
        }
        #endregion

        #region AddPolyBezierTo

        /// <summary>
        /// Draws a series of Bezier splines with specified points.
        /// </summary>
        /// <param name="points">The array of <see cref="Mivoza.Pdf.Graphics.PdfPoint"/> structures that represent the points to use as Bezier control points. Each mupltiple of three points defines left most point and two control points.</param>
        public void AddPolyBezierTo(PdfPoint[] points)
        {
            if (points == null)
                throw new System.ArgumentNullException("points", "points cannot be null.");
            // Points are taken in threes; a length that is not a multiple of three runs past the
            // array end on the last group.
            if (points.Length < 3)
                throw new System.ArgumentException("points array must have at least 3 elements.", "points");

            for (int i = 0; i < points.Length; i += 3)
            {
                AddBezierTo(points[i].X, points[i].Y, points[i + 1].X, points[i + 1].Y, points[i + 2].X, points[i + 2].Y);
            }
        }
        #endregion

        #region AddEllipse

        /// <summary>
        /// Draws an ellipse specified by a coordinate pair, a width, and a height.
        /// </summary>
        /// <param name="left">The X coordinate of the upper-left corner of the ellipse to draw.</param>
        /// <param name="top">The Y coordinate of the upper-left corner of the ellipse to draw.</param>
        /// <param name="width">The width of the ellipse to draw.</param>
        /// <param name="height">The height of the ellipse to draw.</param>
        public void AddEllipse(double left, double top, double width, double height)
        {
            // Ellipses do not change the current point or the reflected control point.
            Mivoza.Pdf.Pcl.FormConverter.ConnectAspect(this.pathData, left, top, width, height, 0);

            UpdateBounds(left, top);
            UpdateBounds(left + width, top + height);
        }
        #endregion

        #region CloseSubpath

        /// <summary>
        /// Closes current curve.
        /// </summary>
        public void CloseSubpath()
        {
            // The current point returns to the subpath start, matching what the close instruction
            // does to the drawing position.
            this.pdfLastPoint.X = this.pdfPathPoint.X;
            this.pdfLastPoint.Y = this.pdfPathPoint.Y;

            Mivoza.Pdf.Pcl.FormConverter.DeleteMethod(this.pathData);
        }
        #endregion
        #endregion
    }
}
