using System;
using System.Globalization;
using System.IO;

using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Pcl
{
    /// <summary>
    /// Writes raw PDF syntax (file and content stream): text, and numbers in PDF number syntax
    /// (invariant culture, no exponent), each number followed by a space.
    /// </summary>
    internal static class ControlSerializer
    {
        /// <summary>
        /// Writes the text as bytes, one byte a character.
        /// </summary>
        internal static void AddToolbar(Stream stream, string text)
        {
            for (int i = 0; i < text.Length; i++)
            {
                stream.WriteByte((byte)text[i]);
            }
        }

        /// <summary>
        /// Writes the file header for the given version, e.g. "1.4", followed by a comment with
        /// bytes above 127 so that readers treat the file as binary.
        /// </summary>
        internal static void AllocateDrive(Stream stream, string version)
        {
            AddToolbar(stream, "%PDF-" + version + "\n%\u00e2\u00e3\u00cf\u00d3\n");
        }

        internal static void GenerateBitmap(Stream stream, int value)
        {
            AddToolbar(stream, value.ToString(CultureInfo.InvariantCulture));
            stream.WriteByte(32);
        }

        internal static void GenerateBitmap(Stream stream, long value)
        {
            AddToolbar(stream, value.ToString(CultureInfo.InvariantCulture));
            stream.WriteByte(32);
        }

        internal static void GenerateBitmap(Stream stream, long[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                GenerateBitmap(stream, values[i]);
            }
        }

        internal static void DetachAspect(Stream stream, double value)
        {
            AddToolbar(stream, FormatNumber(value));
            stream.WriteByte(32);
        }

        internal static void DetachAspect(Stream stream, double value1, double value2)
        {
            DetachAspect(stream, value1);
            DetachAspect(stream, value2);
        }

        internal static void DetachAspect(Stream stream, double value1, double value2, double value3)
        {
            DetachAspect(stream, value1);
            DetachAspect(stream, value2);
            DetachAspect(stream, value3);
        }

        internal static void DetachAspect(Stream stream, double value1, double value2, double value3, double value4)
        {
            DetachAspect(stream, value1, value2);
            DetachAspect(stream, value3, value4);
        }

        internal static void DetachAspect(Stream stream, double value1, double value2, double value3, double value4, double value5, double value6)
        {
            DetachAspect(stream, value1, value2, value3);
            DetachAspect(stream, value4, value5, value6);
        }

        internal static void DetachAspect(Stream stream, double[] values)
        {
            DetachAspect(stream, values, 0, values.Length);
        }

        internal static void DetachAspect(Stream stream, double[] values, int offset, int count)
        {
            for (int i = offset; i < offset + count; i++)
            {
                DetachAspect(stream, values[i]);
            }
        }

        /// <summary>
        /// Writes a device colour (1 gray, 3 RGB or 4 CMYK components) and its operator, for
        /// stroking (G, RG, K) or non-stroking (g, rg, k).
        /// </summary>
        internal static void DeleteDrive(PdfStream stream, double[] components, int offset, int count, bool stroke)
        {
            DetachAspect(stream, components, offset, count);
            string op = count == 1 ? "g" : count == 4 ? "k" : "rg";
            AddToolbar(stream, (stroke ? op.ToUpperInvariant() : op) + "\n");
        }

        /// <summary>
        /// Appends a clip to the given rectangle to the stream's content.
        /// </summary>
        internal static void CopyMenuItem(PdfCosStream stream, PdfStandardRectangle rectangle)
        {
            DetachAspect(stream.InternalStream, rectangle.LLX, rectangle.LLY, rectangle.Width, rectangle.Height);
            AddToolbar(stream.InternalStream, "re W n\n");
        }

        /// <summary>
        /// Formats a number in PDF syntax: invariant culture, at most 5 decimals, no exponent.
        /// </summary>
        internal static string FormatNumber(double value)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                return "0";
            }

            string text = Math.Round(value, 5).ToString("0.#####", CultureInfo.InvariantCulture);
            return text == "-0" ? "0" : text;
        }
    }
}
