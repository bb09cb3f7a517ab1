// Stand-in for netDxf: a raster image file that IMAGE entities show (IMAGEDEF object).
using netDxf.Units;

namespace netDxf.Objects
{
    public class ImageDefinition
    {
        /// <summary>file: the image path (relative paths are resolved from the drawing's folder); sizes in pixels, resolutions in pixels per unit.</summary>
        public ImageDefinition(string file, int width, float horizontalResolution, int height, float verticalResolution, ImageResolutionUnits units)
            : this(file, width, height, 1.0 / horizontalResolution, 1.0 / verticalResolution, units)
        {
        }

        internal ImageDefinition(string file, int width, int height, double pixelWidth, double pixelHeight, ImageResolutionUnits units)
        {
            File = file;
            Width = width;
            Height = height;
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            ResolutionUnits = units;
        }

        internal string File { get; }

        internal int Width { get; }

        internal int Height { get; }

        /// <summary>Size of one pixel in resolution units.</summary>
        internal double PixelWidth { get; }

        internal double PixelHeight { get; }

        internal ImageResolutionUnits ResolutionUnits { get; }
    }
}
