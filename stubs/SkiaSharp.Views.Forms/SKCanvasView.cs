// Replaces SkiaSharp.Views.Forms (NuGet, not served), on the served SkiaSharp: SKCanvasView. InvalidateSurface paints
// (PaintSurface / OnPaintSurface) onto an SKSurface of the view's size, when it has one; showing that surface on
// screen is the renderer's part.
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }

        public SKImageInfo Info { get; }
    }

    public class SKCanvasView : View
    {
        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        public SKSize CanvasSize { get; private set; }

        public void InvalidateSurface()
        {
            var width = (int)Math.Ceiling(Width);
            var height = (int)Math.Ceiling(Height);
            if (width <= 0 || height <= 0)
                return;
            var info = new SKImageInfo(width, height);
            using (var surface = SKSurface.Create(info))
            {
                CanvasSize = new SKSize(width, height);
                OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
                surface.Canvas.Flush();
            }
        }

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e) => PaintSurface?.Invoke(this, e);

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            InvalidateSurface();
        }
    }
}
