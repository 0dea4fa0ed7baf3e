/*
 * Holds one segment of a vector path: a segment kind plus the points it needs, and turns it into
 * either a readable description or the matching PDF content stream operator. Items are made with a
 * kind alone and receive points through the internal setter, or are deep-copied from another item.
 * Both string methods index into the points array by kind, so the array must already hold as many
 * points as that kind reads: one for move and line, two for rectangle, v and y, three for c.
 */
using System.Globalization;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Content {
    /// <summary>
    /// Represents path item.
    /// </summary>
    public class PdfPathItem {
        /// <summary>
        /// Selects which operator and which point layout both string methods use; it is fixed at
        /// construction.
        /// </summary>
        private PdfPathItemType type;
        /// <summary>
        /// Null until assigned through Points, unless copied from an item that had points; a
        /// close-subpath item never reads it.
        /// </summary>
        private PdfPoint[] points;

        internal PdfPathItem(PdfPathItemType type) {
            this.type = type;
        }

        /// <summary>
        /// Deep copy: a new array and new PdfPoint values are built from each source X and Y, so
        /// changing this copy's points does not touch the source. A null source array leaves this
        /// item's points null.
        /// </summary>
        internal PdfPathItem(PdfPathItem copy) {
            type = copy.Type;
            if ((copy.Points != null)) {
                points = new PdfPoint[copy.Points.Length];
                for (int index = 0; (index < points.Length); index++) {
                    points[index] = new PdfPoint(copy.Points[index].X, copy.Points[index].Y);
                }
            }
        }

        /// <summary>
        /// Gets path item type.
        /// </summary>
        public PdfPathItemType Type {
            get {
                return type;
            }
        }

        /// <summary>
        /// Gets points used by path item.
        /// </summary>
        public PdfPoint[] Points {
            get {
                return points;
            }
            internal set {
                points = value;
            }
        }

        /// <inheritdoc/>
        public override string ToString() {
            // Stays null for any kind not handled below, which is what the method then returns.
            string value = null;
            switch (type) {
                case PdfPathItemType.MoveTo:
                    value = string.Format(CultureInfo.InvariantCulture, "Move to X: {0:0.######} Y: {1:0.######}", new object[] {
                            points[0].X,
                            points[0].Y});
                    break;

                case PdfPathItemType.LineTo:
                    value = string.Format(CultureInfo.InvariantCulture, "Line to X: {0:0.######} Y: {1:0.######}", new object[] {
                            points[0].X,
                            points[0].Y});
                    break;

                // A rectangle is stored as two corners and reported as origin plus size: corners
                // (10, 20) and (110, 70) give W: 100 H: 50.
                case PdfPathItemType.Rectangle:
                    value = string.Format(CultureInfo.InvariantCulture, "Rectangle to X: {0:0.######} Y: {1:0.######} W: {2:0.######} H: {3:0.######}", new object[] {
                            points[0].X,
                            points[0].Y,
                            (points[1].X - points[0].X),
                            (points[1].Y - points[0].Y)});
                    break;

                case PdfPathItemType.CCurveTo:
                    value = string.Format(CultureInfo.InvariantCulture, "Curve to X1: {0:0.######} Y1: {1:0.######} X2: {2:0.######} Y2: {3:0.######} X3: {4:0.######} Y3: {5:0.######}", new object[] {
                            points[0].X,
                            points[0].Y,
                            points[1].X,
                            points[1].Y,
                            points[2].X,
                            points[2].Y});
                    break;

                // For the v form only the second control point and end point are stored, so the
                // labels skip X1; the y form below stores the first control point and end point
                // and skips X2.
                case PdfPathItemType.VCurveTo:
                    value = string.Format(CultureInfo.InvariantCulture, "Curve to X2: {0:0.######} Y2: {1:0.######} X3: {2:0.######} Y3: {3:0.######}", new object[] {
                            points[0].X,
                            points[0].Y,
                            points[1].X,
                            points[1].Y});
                    break;

                case PdfPathItemType.YCurveTo:
                    value = string.Format(CultureInfo.InvariantCulture, "Curve to X1: {0:0.######} Y1: {1:0.######} X3: {2:0.######} Y3: {3:0.######}", new object[] {
                            points[0].X,
                            points[0].Y,
                            points[1].X,
                            points[1].Y});
                    break;

                case PdfPathItemType.CloseSubpath:
                    value = "Close subpath";
                    break;
            }

            return value;
        }

        /// <summary>
        /// Produces the PDF path operator for the item with its operands first, using invariant
        /// culture so the decimal separator is always a dot; the format keeps up to six decimals
        /// and drops trailing zeros, so 2.5 prints as 2.5, 3.0 as 3 and 0.12345678 as 0.123457.
        /// </summary>
        internal string GetPathItemString() {
            string value = null;
            switch (type) {
                case PdfPathItemType.MoveTo:
                    value = string.Format(CultureInfo.InvariantCulture, "{0:0.######} {1:0.######} m", new object[] {
                            points[0].X,
                            points[0].Y});
                    break;

                case PdfPathItemType.LineTo:
                    value = string.Format(CultureInfo.InvariantCulture, "{0:0.######} {1:0.######} l", new object[] {
                            points[0].X,
                            points[0].Y});
                    break;

                // The re operator takes x, y, width and height, so the second corner is turned
                // into a size by subtraction, as in ToString.
                case PdfPathItemType.Rectangle:
                    value = string.Format(CultureInfo.InvariantCulture, "{0:0.######} {1:0.######} {2:0.######} {3:0.######} re", new object[] {
                            points[0].X,
                            points[0].Y,
                            (points[1].X - points[0].X),
                            (points[1].Y - points[0].Y)});
                    break;

                case PdfPathItemType.CCurveTo:
                    value = string.Format(CultureInfo.InvariantCulture, "{0:0.######} {1:0.######} {2:0.######} {3:0.######} {4:0.######} {5:0.######} c", new object[] {
                            points[0].X,
                            points[0].Y,
                            points[1].X,
                            points[1].Y,
                            points[2].X,
                            points[2].Y});
                    break;

                case PdfPathItemType.VCurveTo:
                    value = string.Format(CultureInfo.InvariantCulture, "{0:0.######} {1:0.######} {2:0.######} {3:0.######} v", new object[] {
                            points[0].X,
                            points[0].Y,
                            points[1].X,
                            points[1].Y});
                    break;

                case PdfPathItemType.YCurveTo:
                    value = string.Format(CultureInfo.InvariantCulture, "{0:0.######} {1:0.######} {2:0.######} {3:0.######} y", new object[] {
                            points[0].X,
                            points[0].Y,
                            points[1].X,
                            points[1].Y});
                    break;

                // Closing a subpath takes no operands.
                case PdfPathItemType.CloseSubpath:
                    value = "h";
                    break;
            }

            return value;
        }
    }
}
