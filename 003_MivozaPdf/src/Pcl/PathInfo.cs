using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Mivoza.Pdf.Core.Xml;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Pcl
{
    /// <summary>
    /// SVG attribute helpers of PdfSvgDrawing: lengths, presentation attributes (style, CSS class,
    /// inherited values), transforms, references, paint (pen and brush), images and the
    /// endpoint-to-centre conversion of elliptical arcs.
    /// </summary>
    internal static class PathInfo
    {
        private static readonly char[] ListSeparators = new char[] { ' ', ',', '\t', '\r', '\n' };

        /// <summary>
        /// Reads a length attribute (not inherited); units are converted to user units (px).
        /// </summary>
        internal static double SplitMenu(XmlNode node, XmlName name, double defaultValue)
        {
            bool percent;
            return SplitMenu(node, name, defaultValue, out percent);
        }

        /// <summary>
        /// Reads a length attribute; percent tells the value was given in percents (the number is returned as is).
        /// </summary>
        internal static double SplitMenu(XmlNode node, XmlName name, double defaultValue, out bool percent)
        {
            percent = false;
            string value = GetOwnValue(node, name);
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }

            return NavigateQueue(value, defaultValue, out percent);
        }

        /// <summary>
        /// Parses a number with an optional unit.
        /// </summary>
        internal static double NavigateQueue(string value, double defaultValue)
        {
            bool percent;
            return NavigateQueue(value, defaultValue, out percent);
        }

        /// <summary>
        /// Parses a number with an optional unit (px, pt, pc, in, cm, mm, em) or a percent sign.
        /// </summary>
        internal static double NavigateQueue(string value, double defaultValue, out bool percent)
        {
            percent = false;
            if (value == null)
            {
                return defaultValue;
            }

            value = value.Trim();
            double factor = 1;
            if (value.EndsWith("%"))
            {
                percent = true;
                value = value.Substring(0, value.Length - 1);
            }
            else if (value.Length > 2 && char.IsLetter(value[value.Length - 1]) && char.IsLetter(value[value.Length - 2]))
            {
                switch (value.Substring(value.Length - 2))
                {
                    case "pt": factor = 96d / 72d; break;
                    case "pc": factor = 16d; break;
                    case "in": factor = 96d; break;
                    case "cm": factor = 96d / 2.54; break;
                    case "mm": factor = 96d / 25.4; break;
                    case "em": factor = 10d; break;
                }

                value = value.Substring(0, value.Length - 2);
            }

            double result;
            if (!double.TryParse(value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result))
            {
                percent = false;
                return defaultValue;
            }

            return result * factor;
        }

        /// <summary>
        /// Reads a presentation attribute: the style attribute, then the attribute itself, then the
        /// CSS rules of the element's class and name, then the same on the ancestors (the values are
        /// inherited). Returns "" when nothing gives it.
        /// </summary>
        internal static string ResolveReference(XmlNode node, XmlName name)
        {
            for (XmlNode current = node; current != null; current = current.ParentNode)
            {
                string value = GetOwnValue(current, name);
                if (!string.IsNullOrEmpty(value) && value != "inherit")
                {
                    return value;
                }
            }

            return "";
        }

        /// <summary>
        /// Parses the transform attribute (matrix, translate, scale, rotate, skewX, skewY); null when
        /// there is none.
        /// </summary>
        internal static PdfMatrix BuildDatabase(XmlNode node, XmlName name)
        {
            string value = GetOwnValue(node, name);
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            // The transforms of the list apply right to left: "A B" maps a point by B, then by A.
            double[] total = new double[] { 1, 0, 0, 1, 0, 0 };
            int position = 0;
            while (position < value.Length)
            {
                int open = value.IndexOf('(', position);
                int close = open < 0 ? -1 : value.IndexOf(')', open);
                if (open < 0 || close < 0)
                {
                    break;
                }

                string function = value.Substring(position, open - position).Trim(ListSeparators);
                double[] args = ParseNumbers(value.Substring(open + 1, close - open - 1));
                position = close + 1;

                double[] transform = null;
                switch (function)
                {
                    case "matrix":
                        if (args.Length == 6)
                        {
                            transform = args;
                        }
                        break;
                    case "translate":
                        if (args.Length > 0)
                        {
                            transform = new double[] { 1, 0, 0, 1, args[0], args.Length > 1 ? args[1] : 0 };
                        }
                        break;
                    case "scale":
                        if (args.Length > 0)
                        {
                            transform = new double[] { args[0], 0, 0, args.Length > 1 ? args[1] : args[0], 0, 0 };
                        }
                        break;
                    case "rotate":
                        if (args.Length > 0)
                        {
                            double angle = args[0] * Math.PI / 180;
                            double cos = Math.Cos(angle);
                            double sin = Math.Sin(angle);
                            transform = new double[] { cos, sin, -sin, cos, 0, 0 };
                            if (args.Length > 2)
                            {
                                // Rotation about (cx, cy): translate(cx, cy) rotate(a) translate(-cx, -cy).
                                transform = Multiply(new double[] { 1, 0, 0, 1, args[1], args[2] }, Multiply(transform, new double[] { 1, 0, 0, 1, -args[1], -args[2] }));
                            }
                        }
                        break;
                    case "skewX":
                        if (args.Length > 0)
                        {
                            transform = new double[] { 1, 0, Math.Tan(args[0] * Math.PI / 180), 1, 0, 0 };
                        }
                        break;
                    case "skewY":
                        if (args.Length > 0)
                        {
                            transform = new double[] { 1, Math.Tan(args[0] * Math.PI / 180), 0, 1, 0, 0 };
                        }
                        break;
                }

                if (transform != null)
                {
                    total = Multiply(total, transform);
                }
            }

            return new PdfMatrix(total[0], total[1], total[2], total[3], total[4], total[5]);
        }

        /// <summary>
        /// The element a url(#id) attribute (such as clip-path) points to; null when none.
        /// </summary>
        internal static XmlNode AddToolbar(XmlNode node, XmlName name)
        {
            string value = GetOwnValue(node, name);
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            return FindById(node, GetUrlId(value));
        }

        /// <summary>
        /// The element an href (#id) attribute points to, as used by the use element; null when none.
        /// </summary>
        internal static XmlNode DeleteDrive(XmlNode node, XmlName name)
        {
            string value = GetOwnValue(node, name);
            if (string.IsNullOrEmpty(value) || !value.StartsWith("#"))
            {
                return null;
            }

            return FindById(node, value.Substring(1));
        }

        /// <summary>
        /// Loads the image an image element points to: a data: URI with base64 content or a file
        /// (relative paths are taken from workingDirectory). Null when it cannot be loaded.
        /// </summary>
        internal static PdfImage DisconnectServer(XmlNode node, XmlName name, string workingDirectory)
        {
            string value = GetOwnValue(node, name);
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            byte[] data = null;
            if (value.StartsWith("data:"))
            {
                int comma = value.IndexOf(',');
                if (comma > 0 && value.Substring(0, comma).EndsWith(";base64"))
                {
                    try
                    {
                        data = Convert.FromBase64String(value.Substring(comma + 1));
                    }
                    catch (FormatException)
                    {
                        return null;
                    }
                }
            }
            else
            {
                string path = value.StartsWith("file://") ? new Uri(value).LocalPath : value;
                if (!Path.IsPathRooted(path) && workingDirectory != null)
                {
                    path = Path.Combine(workingDirectory, path);
                }

                if (File.Exists(path))
                {
                    data = File.ReadAllBytes(path);
                }
            }

            if (data == null || data.Length < 4)
            {
                return null;
            }

            // The format is told by the file signature.
            MemoryStream stream = new MemoryStream(data);
            if (data[0] == 0xFF && data[1] == 0xD8)
            {
                return new PdfJpegImage(stream);
            }

            if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                return new PdfPngImage(stream);
            }

            if (data[0] == 'G' && data[1] == 'I' && data[2] == 'F')
            {
                return new PdfGifImage(stream);
            }

            if ((data[0] == 'I' && data[1] == 'I') || (data[0] == 'M' && data[1] == 'M'))
            {
                return new PdfTiffImage(stream);
            }

            return null;
        }

        /// <summary>
        /// The pen and brush of a shape: fill (default black) and stroke (default none) with the
        /// stroke width, line cap, line join and dash attributes. bounds is the box of the shape, used
        /// by the gradient paints.
        /// </summary>
        internal static void QuoteIcon(XmlNode node, XmlName strokeName, XmlName fillName, PdfVisualRectangle bounds, out PdfPen pen, out PdfBrush brush)
        {
            brush = null;
            string fill = ResolveReference(node, fillName);
            PdfColor fillColor = ParsePaint(node, fill == "" ? "black" : fill);
            if (fillColor != null)
            {
                brush = new PdfBrush(fillColor);
            }

            pen = null;
            PdfColor strokeColor = ParsePaint(node, ResolveReference(node, strokeName));
            if (strokeColor != null)
            {
                string width = ResolveReference(node, new XmlName("stroke-width"));
                pen = new PdfPen(strokeColor, width == "" ? 1d : NavigateQueue(width, 1d));

                switch (ResolveReference(node, new XmlName("stroke-linecap")))
                {
                    case "round": pen.LineCap = PdfLineCap.Round; break;
                    case "square": pen.LineCap = PdfLineCap.Square; break;
                }

                switch (ResolveReference(node, new XmlName("stroke-linejoin")))
                {
                    case "round": pen.LineJoin = PdfLineJoin.Round; break;
                    case "bevel": pen.LineJoin = PdfLineJoin.Bevel; break;
                }

                string dashArray = ResolveReference(node, new XmlName("stroke-dasharray"));
                if (dashArray != "" && dashArray != "none")
                {
                    double[] dashes = ParseNumbers(dashArray);
                    if (dashes.Length > 0)
                    {
                        pen.DashPattern = dashes;
                        pen.DashOffset = NavigateQueue(ResolveReference(node, new XmlName("stroke-dashoffset")), 0d);
                    }
                }
            }
        }

        /// <summary>
        /// Converts an SVG elliptical arc from its end point form to its centre form (SVG 1.1,
        /// appendix F.6.5): returns { rx, ry, cx, cy, start angle, sweep angle }, the radii scaled up
        /// when they are too small for the end points and the angles in degrees on the unrotated
        /// ellipse.
        /// </summary>
        internal static double[] DeployFile(PdfPoint start, PdfPoint end, double rx, double ry, double xAxisRotation, bool largeArc, bool sweep)
        {
            rx = Math.Abs(rx);
            ry = Math.Abs(ry);
            double phi = xAxisRotation * Math.PI / 180;
            double cosPhi = Math.Cos(phi);
            double sinPhi = Math.Sin(phi);

            // Step 1: the midpoint of the chord in the rotated frame.
            double dx = (start.X - end.X) / 2;
            double dy = (start.Y - end.Y) / 2;
            double x1 = cosPhi * dx + sinPhi * dy;
            double y1 = -sinPhi * dx + cosPhi * dy;

            // Radii too small for the chord are scaled up just enough.
            double lambda = (x1 * x1) / (rx * rx) + (y1 * y1) / (ry * ry);
            if (lambda > 1)
            {
                double scale = Math.Sqrt(lambda);
                rx *= scale;
                ry *= scale;
            }

            // Step 2: the centre in the rotated frame.
            double numerator = rx * rx * ry * ry - rx * rx * y1 * y1 - ry * ry * x1 * x1;
            double denominator = rx * rx * y1 * y1 + ry * ry * x1 * x1;
            double coefficient = denominator == 0 ? 0 : Math.Sqrt(Math.Max(0, numerator / denominator));
            if (largeArc == sweep)
            {
                coefficient = -coefficient;
            }

            double cxPrime = coefficient * rx * y1 / ry;
            double cyPrime = -coefficient * ry * x1 / rx;

            // Step 3: the centre in user space.
            double cx = cosPhi * cxPrime - sinPhi * cyPrime + (start.X + end.X) / 2;
            double cy = sinPhi * cxPrime + cosPhi * cyPrime + (start.Y + end.Y) / 2;

            // Step 4: the start angle and the sweep.
            double theta1 = Angle(1, 0, (x1 - cxPrime) / rx, (y1 - cyPrime) / ry);
            double deltaTheta = Angle((x1 - cxPrime) / rx, (y1 - cyPrime) / ry, (-x1 - cxPrime) / rx, (-y1 - cyPrime) / ry) % 360;
            if (!sweep && deltaTheta > 0)
            {
                deltaTheta -= 360;
            }
            else if (sweep && deltaTheta < 0)
            {
                deltaTheta += 360;
            }

            return new double[] { rx, ry, cx, cy, theta1, deltaTheta };
        }

        #region Private helpers

        /// <summary>
        /// The value given on the element itself: style, attribute, CSS class rule, CSS element rule.
        /// </summary>
        private static string GetOwnValue(XmlNode node, XmlName name)
        {
            string value;
            Dictionary<string, string> style = node.Style;
            if (style != null && style.TryGetValue(name.Value, out value))
            {
                return value;
            }

            if (node.Attributes.TryGetValue(name, out value))
            {
                return value;
            }

            Dictionary<string, Dictionary<string, string>> css = node.Document != null ? node.Document.Css : null;
            if (css != null)
            {
                Dictionary<string, string> rule;
                string classNames;
                if (node.Attributes.TryGetValue(new XmlName("class"), out classNames))
                {
                    foreach (string className in classNames.Split(ListSeparators, StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (css.TryGetValue("." + className, out rule) && rule.TryGetValue(name.Value, out value))
                        {
                            return value;
                        }
                    }
                }

                if (css.TryGetValue(node.Name.LocalName, out rule) && rule.TryGetValue(name.Value, out value))
                {
                    return value;
                }
            }

            return null;
        }

        private static XmlNode FindById(XmlNode node, string id)
        {
            if (string.IsNullOrEmpty(id) || node.Document == null)
            {
                return null;
            }

            return FindById(node.Document.Root, new XmlName("id"), id);
        }

        private static XmlNode FindById(XmlNode node, XmlName idName, string id)
        {
            if (node == null)
            {
                return null;
            }

            string value;
            if (node.Attributes.TryGetValue(idName, out value) && value == id)
            {
                return node;
            }

            if (node.ChildNodes != null)
            {
                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    XmlNode found = FindById(node.ChildNodes[i], idName, id);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The id in url(#id).
        /// </summary>
        private static string GetUrlId(string value)
        {
            value = value.Trim();
            if (!value.StartsWith("url(") || !value.EndsWith(")"))
            {
                return null;
            }

            value = value.Substring(4, value.Length - 5).Trim().Trim('\'', '"');
            return value.StartsWith("#") ? value.Substring(1) : null;
        }

        /// <summary>
        /// A paint: none, a colour, or url(#gradient) which paints with the colour of its last stop.
        /// </summary>
        private static PdfColor ParsePaint(XmlNode node, string paint)
        {
            paint = paint.Trim();
            if (paint == "" || paint == "none" || paint == "transparent")
            {
                return null;
            }

            if (paint.StartsWith("url("))
            {
                XmlNode gradient = FindById(node, GetUrlId(paint.Substring(0, paint.IndexOf(')') + 1)));
                PdfColor color = null;
                if (gradient != null && gradient.ChildNodes != null)
                {
                    for (int i = 0; i < gradient.ChildNodes.Count; i++)
                    {
                        if (gradient.ChildNodes[i].Name.LocalName == "stop")
                        {
                            color = ParseColor(ResolveReference(gradient.ChildNodes[i], new XmlName("stop-color"))) ?? color;
                        }
                    }
                }

                // A fallback colour may follow the reference: url(#g) red.
                string fallback = paint.Substring(paint.IndexOf(')') + 1).Trim();
                return color ?? (fallback != "" ? ParseColor(fallback) : null);
            }

            return ParseColor(paint);
        }

        /// <summary>
        /// Parses #rgb, #rrggbb, rgb(r, g, b) (numbers or percents) and the CSS colour names.
        /// </summary>
        private static PdfRgbColor ParseColor(string color)
        {
            color = color.Trim();
            if (color.StartsWith("#"))
            {
                string hex = color.Substring(1);
                if (hex.Length == 3)
                {
                    hex = new string(new char[] { hex[0], hex[0], hex[1], hex[1], hex[2], hex[2] });
                }

                int rgb;
                if (hex.Length == 6 && int.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out rgb))
                {
                    return new PdfRgbColor((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);
                }

                return null;
            }

            if (color.StartsWith("rgb(") && color.EndsWith(")"))
            {
                string[] parts = color.Substring(4, color.Length - 5).Split(',');
                if (parts.Length != 3)
                {
                    return null;
                }

                byte[] components = new byte[3];
                for (int i = 0; i < 3; i++)
                {
                    bool percent;
                    double value = NavigateQueue(parts[i], 0, out percent);
                    if (percent)
                    {
                        value = value * 255 / 100;
                    }

                    components[i] = (byte)Math.Max(0, Math.Min(255, Math.Round(value)));
                }

                return new PdfRgbColor(components[0], components[1], components[2]);
            }

            // The named colours are the static properties of PdfRgbColor (AliceBlue...); CSS names
            // are the same words in lower case.
            PropertyInfo namedColor = typeof(PdfRgbColor).GetProperty(color, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (namedColor != null && namedColor.PropertyType == typeof(PdfRgbColor))
            {
                return (PdfRgbColor)namedColor.GetValue(null, null);
            }

            return null;
        }

        private static double[] ParseNumbers(string text)
        {
            string[] parts = text.Split(ListSeparators, StringSplitOptions.RemoveEmptyEntries);
            List<double> numbers = new List<double>();
            for (int i = 0; i < parts.Length; i++)
            {
                double value;
                if (double.TryParse(parts[i].Replace("px", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                {
                    numbers.Add(value);
                }
            }

            return numbers.ToArray();
        }

        /// <summary>
        /// The product a * b of two affine transforms { a, b, c, d, e, f }: b applies first.
        /// </summary>
        private static double[] Multiply(double[] a, double[] b)
        {
            return new double[]
            {
                a[0] * b[0] + a[2] * b[1],
                a[1] * b[0] + a[3] * b[1],
                a[0] * b[2] + a[2] * b[3],
                a[1] * b[2] + a[3] * b[3],
                a[0] * b[4] + a[2] * b[5] + a[4],
                a[1] * b[4] + a[3] * b[5] + a[5]
            };
        }

        /// <summary>
        /// The signed angle, in degrees, from vector (ux, uy) to vector (vx, vy).
        /// </summary>
        private static double Angle(double ux, double uy, double vx, double vy)
        {
            return Math.Atan2(ux * vy - uy * vx, ux * vx + uy * vy) * 180 / Math.PI;
        }

        #endregion
    }
}
