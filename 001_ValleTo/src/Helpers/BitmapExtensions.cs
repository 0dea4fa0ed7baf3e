/*
 * Decodes images from byte arrays into SkiaSharp bitmaps, and draws a bitmap into a destination
 * rectangle using a stretch mode and an alignment. DrawBitmap works out a scale factor, then
 * passes the scaled size to CalculateDisplayRect, which places it inside the destination.
 */
using System;
using System.IO;
using System.Reflection;
using SkiaSharp;

namespace ValleTo.Helpers
{
    internal static class BitmapExtensions
    {
        public static SKBitmap LoadBitmapResource(Type type, byte[] array)
        {
            Assembly assembly = type.GetTypeInfo().Assembly;

            // The bytes are wrapped in a MemoryStream for decoding, and the stream is disposed as
            // soon as Decode returns.
            using (Stream stream = new MemoryStream(array))
            {
                return SKBitmap.Decode(stream);
            }
        }

        /// <summary>
        /// Fill stretches over the whole destination and ignores alignment; the other modes keep
        /// the aspect ratio and then apply the alignment arguments.
        /// </summary>
        public static void DrawBitmap(this SKCanvas canvas, SKBitmap bitmap, SKRect dest, BitmapStretch stretch, BitmapAlignment horizontal = BitmapAlignment.Center, BitmapAlignment vertical = BitmapAlignment.Center, SKPaint paint = null)
        {
            // Fill
            if (stretch == BitmapStretch.Fill)
            {
                canvas.DrawBitmap(bitmap, dest, paint);
                return;
            }

            // Calculate scale
            float scale = 1;

            switch (stretch)
            {
                case BitmapStretch.Uniform:
                    // Uniform takes the smaller ratio so the whole bitmap fits: a 200x100 bitmap
                    // in a 100x100 destination gets scale 0.5, giving 100x50, and centering places
                    // it 25 below the top.
                    scale = Math.Min(dest.Width / bitmap.Width,
                        dest.Height / bitmap.Height);
                    break;

                case BitmapStretch.UniformToFill:
                    // UniformToFill takes the larger ratio so the bitmap covers the destination:
                    // the same bitmap gets scale 1, and centering starts it 50 left of the
                    // destination, with nothing here clipping the overflow.
                    scale = Math.Max(dest.Width / bitmap.Width,
                        dest.Height / bitmap.Height);
                    break;

                case BitmapStretch.None:
                case BitmapStretch.Fill:
                    break;
            }

            // Calculate aligned rectangle
            SKRect rect = CalculateDisplayRect(dest, scale * bitmap.Width, scale * bitmap.Height, horizontal, vertical);

            // Draw the bitmap
            canvas.DrawBitmap(bitmap, rect, paint);
        }

        /// <summary>
        /// The offset inside the destination goes negative when the scaled bitmap is larger than
        /// the destination. Start keeps an offset of 0.
        /// </summary>
        private static SKRect CalculateDisplayRect(SKRect dest, float bmpWidth, float bmpHeight, BitmapAlignment horizontal, BitmapAlignment vertical)
        {
            // Offset
            float x = 0;
            float y = 0;

            // Calculate horizontal alignment
            switch (horizontal)
            {
                case BitmapAlignment.Center:
                    x = (dest.Width - bmpWidth) / 2;
                    break;
                case BitmapAlignment.End:
                    x = (dest.Width - bmpWidth);
                    break;
                case BitmapAlignment.Start:
                    break;
            }
            // Calculate vertical alignment
            switch (vertical)
            {
                case BitmapAlignment.Center:
                    y = (dest.Height - bmpHeight) / 2;
                    break;
                case BitmapAlignment.End:
                    y = (dest.Height - bmpHeight);
                    break;
                case BitmapAlignment.Start:
                    break;
            }
            // Add destination offset and return rectangle
            x += dest.Left;
            y += dest.Top;

            return new SKRect(x, y, x + bmpWidth, y + bmpHeight);
        }
    }
}
