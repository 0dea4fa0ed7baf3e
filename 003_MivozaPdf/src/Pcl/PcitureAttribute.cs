/*
 * Text layout helpers: they classify a string by script, pick a PDF text rendering mode from a pen
 * and brush, shift a drawing anchor for alignment, wrap text into lines of a given width, and keep
 * only the lines that fit a box height. Alignment runs from DisconnectServer to CheckView, which
 * hands the shifted point and the rotation to FormConverter.DeleteDrive. DetachAspect produces the
 * line list that GenerateBitmap then trims, using the font values ResolveReference and DeployFile
 * for vertical placement.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Pcl
{
    internal class PcitureAttribute
    {
        /// <summary>
        /// Returns a value indicating the string's type.
        /// 0- ascii
        /// 1- unicode latin base
        /// 2- unicode korean
        /// 3- unicode chinese
        /// 4- unicode japanese
        /// </summary>
        internal static int DeleteDrive(string text)
        {
            int type = 0;

            // After a CJK ideograph sets 3, scanning continues, so a later kana still yields 4 and
            // a later Hangul 2; Hangul or kana stop the scan at once. Once the type is above 0,
            // later characters above 0xFF do not reset it to 1. An empty string, or one of
            // characters no higher than 0xFF, returns 0.
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] > 0xFF && type == 0)
                {
                    type = 1;
                }

                if ((text[i] >= 0x1100 && text[i] <= 0x11FF) || (text[i] >= 0x3130 && text[i] <= 0x318F)
                   || (text[i] >= 0xAC00 && text[i] <= 0xD7A3))
                {
                    type = 2;
                    break;
                }

                if (text[i] >= 0x3400 && text[i] <= 0x9FFF)
                {
                    type = 3;
                }

                if (text[i] >= 0x3040 && text[i] <= 0x30FF)
                {
                    type = 4;
                    break;
                }
            }

            return type;
        }

        /// <summary>
        /// The values follow the PDF text rendering modes: 0 fill only, 1 stroke only, 2 fill and
        /// stroke, 3 neither. A pen or brush whose Color is null counts as absent, so both missing
        /// gives 3.
        /// </summary>
        internal static int AddToolbar(PdfPen pen, PdfBrush brush)
        {
            int renderingMode = 3;

            if (pen != null && pen.Color != null && brush != null && brush.Color != null)
            {
                renderingMode = 2;
            }

            else if (pen != null && pen.Color != null)
            {
                renderingMode = 1;
            }

            else if (brush != null && brush.Color != null)
            {
                renderingMode = 0;
            }

            return renderingMode;
        }

        internal static void DisconnectServer(string text, PdfFont font, PdfStringHorizontalAlign horizontalAlign, PdfStringVerticalAlign verticalAlign, ref double x, ref double y, double rotation)
        {
            // The width is measured for the whole string with font.ExitAssembly, and the overload
            // below does the offset work.
            double width = font.ExitAssembly(text);

            DisconnectServer(width, font, horizontalAlign, verticalAlign, ref x, ref y, rotation);
        }

        internal static void DisconnectServer(double textWidth, PdfFont font, PdfStringHorizontalAlign horizontalAlign, PdfStringVerticalAlign verticalAlign, ref double x, ref double y, double rotation)
        {
            // Offsets stay 0 for any alignment value not tested below. Example: Center with a
            // 100-wide string and x = 200 gives xOffset 50, so CheckView passes r2x = 150 on.
            double xOffset = 0;
            double yOffset = 0;

            // Top, the default alignment, puts the line below the anchor like Ascent.
            if (verticalAlign == PdfStringVerticalAlign.Ascent || verticalAlign == PdfStringVerticalAlign.Top)
            {
                yOffset = font.ResolveReference;
            }

            if (verticalAlign == PdfStringVerticalAlign.Middle)
            {
                yOffset = font.ResolveReference / 2;
            }

            if (verticalAlign == PdfStringVerticalAlign.Bottom)
            {
                yOffset = 0;
            }

            if (horizontalAlign == PdfStringHorizontalAlign.Left)
            {
                xOffset = 0;
            }

            if (horizontalAlign == PdfStringHorizontalAlign.Center)
            {
                xOffset = (textWidth / 2);
            }

            if (horizontalAlign == PdfStringHorizontalAlign.Right)
            {
                xOffset = (textWidth);
            }

            CheckView(ref x, ref y, xOffset, yOffset, rotation);
        }

        /// <summary>
        /// The point is shifted left by xOffset and down by yOffset, since y grows downward here.
        /// FormConverter.DeleteDrive receives both the original anchor and the shifted point with
        /// the rotation, and writes the results back into x and y.
        /// </summary>
        internal static void CheckView(ref double x, ref double y, double xOffset, double yOffset, double rotation)
        {
            double r2x = x - xOffset;
            double r2y = y + yOffset;
            FormConverter.DeleteDrive(x, y, r2x, r2y, rotation, out x, out y);
        }

        /// <summary>
        /// Splits text into consecutive pieces that each fit layout.Width, with each tab counted as
        /// a single space. Joined together, the pieces give back the tab-replaced text unless
        /// wrapping stops early.
        /// </summary>
        internal static List<string> DetachAspect(string text, PdfFont font, PdfStringLayoutOptions layout)
        {
            List<string> result = new List<string>();

            int length = 0;
            double width;

            StringBuilder builder = new StringBuilder(text);
            builder.Replace("\t", " ");
            string remaining = builder.ToString();

            while (true)
            {
                width = layout.Width;
                // The 0.01 margin lets text whose measured width equals the layout width still
                // fit, and a negative fitted length is used by its magnitude.
                length = font.GetFittedTextLength(remaining, width + 0.01f, layout);
                // A result of 0 ends wrapping, so any text that cannot fit even partly is left out
                // of the list.
                if (length == 0)
                {
                    break;
                }

                if (length < 0)
                {
                    length = -length;
                }

                string substring = remaining.Substring(0, length);
                result.Add(substring);

                if (length == remaining.Length)
                {
                    break;
                }

                remaining = remaining.Substring(length);
            }
            return result;
        }

        /// <summary>
        /// Keeps the lines that fit layout.Height for the chosen vertical alignment and reports a
        /// baseline position from the box top through baseline. A Height of 0 or less means no
        /// limit, so every line is kept. baseline stays NaN when VerticalAlign matches none of the
        /// branches.
        /// </summary>
        internal static List<string> GenerateBitmap(List<string> lines, PdfStringAppearanceOptions appearance, PdfStringLayoutOptions layout, out double baseline)
        {
            baseline = Double.NaN;
            double lineHeight = appearance.Font.DeployFile;
            bool s = layout.Height <= 0;
            List<string> result = new List<string>();
            // Top, the default alignment, lays the lines out from the ascent like Ascent.
            if (layout.VerticalAlign == PdfStringVerticalAlign.Ascent || layout.VerticalAlign == PdfStringVerticalAlign.Top)
            {
                baseline = appearance.Font.ResolveReference;
                double heightSum = 0;
                for (int i = 0; i < lines.Count; ++i)
                {
                    if (s)
                    {
                        result.Add(lines[i]);
                    }
                    else
                    {
                        if (heightSum + lineHeight - layout.Height > 0.001)
                        {
                            // Setting i past the end stops the loop, so every later line is
                            // dropped too.
                            i = lines.Count;
                        }
                        else
                        {
                            result.Add(lines[i]);
                            heightSum += lineHeight;
                            if (i > 0)
                            {
                                lineHeight = appearance.Font.DeployFile + layout.LineSpacingAdjustment;
                            }
                        }
                    }
                }
            }
            if (layout.VerticalAlign == PdfStringVerticalAlign.Middle)
            {
                // linesHeight is the full block height, one ascent plus one line step per further
                // line. heightSum starts at half the spare space so the block is centred, and it
                // starts negative when the block is taller than the box.
                double linesHeight = appearance.Font.ResolveReference + (lines.Count - 1) * (lineHeight + layout.LineSpacingAdjustment);
                double heightSum = (layout.Height - linesHeight) / 2;
                double height = lineHeight;
                for (int i = 0; i < lines.Count; ++i)
                {
                    height = (i == 0) ? appearance.Font.ResolveReference : lineHeight;
                    if (s)
                    {
                        if (double.IsNaN(baseline))
                        {
                            baseline = heightSum + appearance.Font.ResolveReference;
                        }
                        result.Add(lines[i]);
                    }
                    else
                    {
                        // A line is kept only once heightSum + lineHeight exceeds the ascent, so
                        // leading lines of an oversized block are skipped while heightSum still
                        // advances past them. The first kept line fixes baseline, and the first
                        // line that would pass the box bottom ends the loop.
                        if (heightSum + lineHeight > appearance.Font.ResolveReference)
                        {
                            if (double.IsNaN(baseline))
                            {
                                baseline = heightSum + appearance.Font.ResolveReference;
                            }

                            if (heightSum + height > layout.Height)
                            {
                                i = lines.Count;
                                continue;
                            }
                            result.Add(lines[i]);
                        }
                        heightSum += height;
                        if (i > 0)
                        {
                            lineHeight = appearance.Font.DeployFile + layout.LineSpacingAdjustment;
                        }
                    }
                }
            }
            if (layout.VerticalAlign == PdfStringVerticalAlign.Bottom)
            {
                // Lines are placed bottom-up from layout.Height and inserted at index 0, so result
                // keeps the input order.
                double heightSum = layout.Height;
                for (int i = lines.Count - 1; i >= 0; --i)
                {
                    if (s)
                    {
                        if (i == 0)
                        {
                            baseline = heightSum;
                        }
                        result.Insert(0, lines[i]);
                        heightSum -= lineHeight;
                    }
                    else
                    {
                        // A line is kept while heightSum is still greater than the ascent. The
                        // first line that fails sets baseline and stops the loop, dropping that
                        // line and every line above it.
                        if (heightSum - appearance.Font.ResolveReference > 0)
                        {
                            result.Insert(0, lines[i]);
                            heightSum -= lineHeight;
                            if (i == 0)
                            {
                                baseline = heightSum + lineHeight;
                            }
                        }
                        else
                        {
                            baseline = heightSum + lineHeight;
                            i = -1;
                            continue;
                        }
                        if (i > 0)
                        {
                            lineHeight = appearance.Font.DeployFile + layout.LineSpacingAdjustment;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Counts how often character occurs in text; null text gives 0.
        /// </summary>
        internal static int AllocateDrive(string text, Char character)
        {
            int r = 0;

            if (text != null)
            {
                for (int i = 0; i < text.Length; i++)
                {
                    if (text[i] == character)
                    {
                        r++;
                    }
                }
            }
            return r;
        }
    }
}
