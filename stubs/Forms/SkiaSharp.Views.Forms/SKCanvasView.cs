// Stand-in for SkiaSharp.Views.Forms' SKCanvasView, not served by any registry: a view drawn through
// SkiaSharp. Each invalidation, and each new size, makes a raster surface of the view's size in pixels and
// raises PaintSurface with it.
using System;
using SkiaSharp;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKCanvasView : View
    {
        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        /// <summary>
        /// The view's size in pixels: its size in device-independent units times the screen
        /// density. Empty until the view has been given a size.
        /// </summary>
        public SKSize CanvasSize
        {
            get
            {
                if (Width <= 0 || Height <= 0)
                    return SKSize.Empty;
                double density = GetScreenDensity();
                return new SKSize((float)(Width * density), (float)(Height * density));
            }
        }

        public void InvalidateSurface()
        {
            SKSize size = CanvasSize;
            int width = (int)Math.Round(size.Width);
            int height = (int)Math.Round(size.Height);
            if (width <= 0 || height <= 0)
                return;

            SKImageInfo info = new SKImageInfo(width, height, SKImageInfo.PlatformColorType, SKAlphaType.Premul);
            using (SKSurface surface = SKSurface.Create(info))
            {
                OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
            }
        }

        protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            PaintSurface?.Invoke(this, e);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            InvalidateSurface();
        }

        private static double GetScreenDensity()
        {
            try
            {
                double scaling = Device.Info.ScalingFactor;
                return scaling > 0 ? scaling : 1;
            }
            catch (InvalidOperationException)
            {
                // Forms is not started: no screen, so one pixel per unit.
                return 1;
            }
        }
    }
}
