using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Cymemex.Common.ResourceLibrary
{
    public static class VisualExtensions
    {
        /// <summary>
        /// Renders the visual, as it is laid out now, into a bitmap of its own size at 96 DPI.
        /// A visual with no size gives a 1x1 bitmap.
        /// </summary>
        public static BitmapSource BitmapSource(this Visual visual)
        {
            Rect bounds = VisualTreeHelper.GetDescendantBounds(visual);
            int width = bounds.IsEmpty ? 1 : Math.Max(1, (int)Math.Ceiling(bounds.Width));
            int height = bounds.IsEmpty ? 1 : Math.Max(1, (int)Math.Ceiling(bounds.Height));

            RenderTargetBitmap bitmap = new RenderTargetBitmap(width, height, Constants.defaultDPI, Constants.defaultDPI, PixelFormats.Pbgra32);
            DrawingVisual drawing = new DrawingVisual();
            using (DrawingContext context = drawing.RenderOpen())
            {
                if (!bounds.IsEmpty)
                {
                    context.DrawRectangle(new VisualBrush(visual), null, new Rect(new Point(), bounds.Size));
                }
            }
            bitmap.Render(drawing);
            return bitmap;
        }
    }
}
