// Stand-in for netDxf: a raster image placed in the drawing (IMAGE), showing an ImageDefinition.
using System;
using System.Collections.Generic;
using netDxf.Objects;

namespace netDxf.Entities
{
    [Flags]
    public enum ImageDisplayFlags
    {
        ShowImage = 1,
        ShowImageWhenNotAligned = 2
    }

    /// <summary>The polygon (pixel coordinates) an image is cut to; two vertexes make a rectangle.</summary>
    public class ClippingBoundary
    {
        /// <summary>
        /// Internal here, so callers cannot build a boundary; netDxf's ClippingBoundary has public
        /// constructors.
        /// </summary>
        internal ClippingBoundary(IEnumerable<Vector2> vertexes)
        {
            Vertexes = new List<Vector2>(vertexes);
        }

        internal List<Vector2> Vertexes { get; }
    }

    public class Image : EntityObject
    {
        /// <summary>position: lower-left corner; width and height in drawing units.</summary>
        public Image(ImageDefinition definition, Vector2 position, double width, double height)
        {
            Definition = definition;
            Position = new Vector3(position.X, position.Y, 0);
            U = new Vector3(width / definition.Width, 0, 0);
            V = new Vector3(0, height / definition.Height, 0);
        }

        internal Image(ImageDefinition definition, Vector3 position, Vector3 u, Vector3 v)
        {
            Definition = definition;
            Position = position;
            U = u;
            V = v;
        }

        internal ImageDefinition Definition { get; set; }

        internal Vector3 Position { get; }

        /// <summary>One pixel along the image's width and height, in drawing units.</summary>
        internal Vector3 U { get; }

        internal Vector3 V { get; }

        public ImageDisplayFlags DisplayOptions { get; set; } = ImageDisplayFlags.ShowImage | ImageDisplayFlags.ShowImageWhenNotAligned;

        public bool Clipping { get; set; }

        /// <summary>Null: the whole image.</summary>
        public ClippingBoundary ClippingBoundary { get; set; }

        /// <summary>
        /// Brightness, Contrast and Fade are internal and unchecked here; netDxf's Image has them
        /// public and rejects values outside 0 to 100.
        /// </summary>
        internal short Brightness { get; set; } = 50;

        internal short Contrast { get; set; } = 50;

        internal short Fade { get; set; }

        internal override string DxfName => "IMAGE";

        internal override void WriteData(DxfWriter writer)
        {
            writer.Write(100, "AcDbRasterImage");
            writer.Write(90, 0);
            writer.Write(10, Position);
            writer.Write(11, U);
            writer.Write(12, V);
            writer.Write(13, new Vector2(Definition.Width, Definition.Height));
            writer.Write(340, writer.ImageDefinitionHandle(Definition));
            writer.Write(70, (int)DisplayOptions);
            writer.Write(280, Clipping ? 1 : 0);
            writer.Write(281, Brightness);
            writer.Write(282, Contrast);
            writer.Write(283, Fade);
            List<Vector2> boundary = ClippingBoundary?.Vertexes ?? new List<Vector2>
            {
                new Vector2(-0.5, -0.5), new Vector2(Definition.Width - 0.5, Definition.Height - 0.5)
            };
            writer.Write(71, boundary.Count == 2 ? 1 : 2);
            writer.Write(91, boundary.Count);
            foreach (Vector2 vertex in boundary)
                writer.Write(14, vertex);
        }

        internal override EntityObject Clone()
        {
            return CopyBase();
        }
    }
}
