// Stand-in for the SkiaSharp.Views.Forms package: SKCanvasView draws offscreen (no renderer here)
// and keeps the last picture in Snapshot, which the host can save as PNG.
using System;
using SkiaSharp;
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
        private readonly object _drawLock = new object();

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        // The last drawn picture, or null before the first draw.
        public SKImage Snapshot { get; private set; }

        // Gives the view a size when no layout has (the canvas is Width x Height, else 400 x 300), then draws.
        public void SetCanvasSize(double width, double height)
        {
            Layout(new Rectangle(X, Y, width, height));
            InvalidateSurface();
        }

        public void InvalidateSurface()
        {
            var info = new SKImageInfo(Width > 0 ? (int)Math.Ceiling(Width) : 400, Height > 0 ? (int)Math.Ceiling(Height) : 300);
            lock (_drawLock)
                using (var surface = SKSurface.Create(info))
                {
                    surface.Canvas.Clear(SKColors.Transparent);
                    OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
                    surface.Canvas.Flush();
                    var old = Snapshot;
                    Snapshot = surface.Snapshot();
                    old?.Dispose();
                }
        }

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e) => PaintSurface?.Invoke(this, e);
    }

    public static class Extensions
    {
        public static SKColor ToSKColor(this Color color) =>
            new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
    }
}
