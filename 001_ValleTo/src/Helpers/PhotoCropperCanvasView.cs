using System;
using SkiaSharp;
using SkiaSharp.Views.Forms;

namespace ValleTo.Helpers
{
    /// <summary>
    /// Shows a photo fitted to the view with a cropping frame over it; CroppedBitmap is the part
    /// of the photo inside the frame. The frame starts 10% in from each edge of the photo.
    /// </summary>
    public class PhotoCropperCanvasView : SKCanvasView
    {
        private readonly SKBitmap bitmap;
        private SKRect cropRect;

        public PhotoCropperCanvasView(SKBitmap bitmap)
        {
            this.bitmap = bitmap;
            cropRect = new SKRect(0.1f * bitmap.Width, 0.1f * bitmap.Height, 0.9f * bitmap.Width, 0.9f * bitmap.Height);
        }

        public SKBitmap CroppedBitmap
        {
            get
            {
                SKRectI source = SKRectI.Round(cropRect);
                SKBitmap cropped = new SKBitmap(source.Width, source.Height);

                using (SKCanvas canvas = new SKCanvas(cropped))
                {
                    canvas.DrawBitmap(bitmap, source, new SKRect(0, 0, source.Width, source.Height));
                }

                return cropped;
            }
        }

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs args)
        {
            base.OnPaintSurface(args);

            SKImageInfo info = args.Info;
            SKCanvas canvas = args.Surface.Canvas;
            canvas.Clear(SKColors.Gray);

            // The photo is fitted to the view and centered; the frame is drawn with the same scale
            // and offset.
            float scale = Math.Min((float)info.Width / bitmap.Width, (float)info.Height / bitmap.Height);
            float x = (info.Width - scale * bitmap.Width) / 2;
            float y = (info.Height - scale * bitmap.Height) / 2;
            canvas.DrawBitmap(bitmap, new SKRect(x, y, x + scale * bitmap.Width, y + scale * bitmap.Height));

            SKRect frame = new SKRect(x + scale * cropRect.Left, y + scale * cropRect.Top, x + scale * cropRect.Right, y + scale * cropRect.Bottom);

            using (SKPaint paint = new SKPaint { Style = SKPaintStyle.Stroke, Color = SKColors.White, StrokeWidth = 3 })
            {
                canvas.DrawRect(frame, paint);
            }
        }
    }
}
