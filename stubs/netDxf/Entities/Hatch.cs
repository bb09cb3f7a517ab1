// Stand-in for netDxf: a hatch (HATCH) filled with a solid colour inside boundary paths made of polylines, circles and ellipses.
using System;
using System.Collections.Generic;
using System.Linq;

namespace netDxf.Entities
{
    /// <summary>
    /// Only the solid fill exists here; netDxf's HatchPattern also offers predefined patterns such
    /// as Line and Net.
    /// </summary>
    public class HatchPattern
    {
        private HatchPattern(string name)
        {
            Name = name;
        }

        /// <summary>Solid fill.</summary>
        public static HatchPattern Solid => new HatchPattern("SOLID");

        internal string Name { get; }
    }

    /// <summary>One closed loop of a hatch: a single polyline, or circles and ellipses.</summary>
    public class HatchBoundaryPath
    {
        public HatchBoundaryPath(List<EntityObject> edges)
        {
            bool polyline = edges.Count == 1 && edges[0] is LwPolyline;
            // This check rejects lines, arcs and splines, which netDxf's HatchBoundaryPath accepts
            // as edges.
            if (!polyline && !edges.All(e => e is Circle || e is Ellipse))
                throw new ArgumentException("A hatch boundary is one polyline, or circles and ellipses.", nameof(edges));
            Edges = new List<EntityObject>(edges);
        }

        internal List<EntityObject> Edges { get; private set; }

        internal HatchBoundaryPath Remap(IDictionary<EntityObject, EntityObject> clones)
        {
            var copy = (HatchBoundaryPath)MemberwiseClone();
            copy.Edges = Edges.Select(e => clones.TryGetValue(e, out EntityObject clone) ? clone : e).ToList();
            return copy;
        }
    }

    public class Hatch : EntityObject
    {
        public Hatch(HatchPattern pattern, bool associative) : this(pattern, new List<HatchBoundaryPath>(), associative)
        {
        }

        /// <summary>associative: the hatch is linked to its boundary entities where they are in the same drawing space.</summary>
        public Hatch(HatchPattern pattern, IEnumerable<HatchBoundaryPath> paths, bool associative)
        {
            Pattern = pattern;
            BoundaryPaths = paths.ToList();
            Associative = associative;
        }

        internal HatchPattern Pattern { get; }

        public List<HatchBoundaryPath> BoundaryPaths { get; private set; }

        internal bool Associative { get; }

        internal override string DxfName => "HATCH";

        internal override void WriteData(DxfWriter writer)
        {
            writer.Write(100, "AcDbHatch");
            // Elevation and normal are fixed here, unlike netDxf's Hatch, which writes its own
            // Elevation and Normal.
            writer.Write(10, new Vector3(0, 0, 0));
            writer.Write(210, new Vector3(0, 0, 1));
            writer.Write(2, Pattern.Name);
            writer.Write(70, 1);
            // Linked only when every boundary entity is written beside the hatch.
            List<string> sources = BoundaryPaths.SelectMany(p => p.Edges).Select(writer.HandleOf).ToList();
            bool linked = Associative && sources.All(h => h != null);
            writer.Write(71, linked ? 1 : 0);
            writer.Write(91, BoundaryPaths.Count);
            for (int i = 0; i < BoundaryPaths.Count; i++)
            {
                HatchBoundaryPath path = BoundaryPaths[i];
                int external = i == 0 ? 1 : 0;
                if (path.Edges.Count == 1 && path.Edges[0] is LwPolyline)
                    WritePolylinePath(writer, (LwPolyline)path.Edges[0], external);
                else
                    WriteEdgePath(writer, path, external);
                writer.Write(97, linked ? path.Edges.Count : 0);
                if (linked)
                    foreach (EntityObject edge in path.Edges)
                        writer.Write(330, writer.HandleOf(edge));
            }
            writer.Write(75, 0);
            writer.Write(76, 1);
            writer.Write(98, 0);
        }

        private static void WritePolylinePath(DxfWriter writer, LwPolyline polyline, int external)
        {
            bool bulges = polyline.Vertexes.Any(v => v.Bulge != 0);
            writer.Write(92, 2 | external);
            writer.Write(72, bulges ? 1 : 0);
            writer.Write(73, 1);
            writer.Write(93, polyline.Vertexes.Count);
            foreach (LwPolylineVertex vertex in polyline.Vertexes)
            {
                writer.Write(10, vertex.Position);
                if (bulges) writer.Write(42, vertex.Bulge);
            }
        }

        private static void WriteEdgePath(DxfWriter writer, HatchBoundaryPath path, int external)
        {
            writer.Write(92, external);
            writer.Write(93, path.Edges.Count);
            foreach (EntityObject entity in path.Edges)
            {
                var circle = entity as Circle;
                var ellipse = (Ellipse)(circle == null ? entity : null);
                writer.Write(72, circle != null ? 2 : 3);
                if (circle != null)
                {
                    writer.Write(10, new Vector2(circle.Center.X, circle.Center.Y));
                    writer.Write(40, circle.Radius);
                }
                else
                {
                    writer.Write(10, ellipse.Center);
                    writer.Write(11, ellipse.MajorAxisEnd);
                    writer.Write(40, ellipse.AxisRatio);
                }
                writer.Write(50, 0.0);
                writer.Write(51, 360.0);
                writer.Write(73, 1);
            }
        }

        internal Hatch RemapBoundaries(IDictionary<EntityObject, EntityObject> clones)
        {
            BoundaryPaths = BoundaryPaths.Select(p => p.Remap(clones)).ToList();
            return this;
        }

        internal override EntityObject Clone()
        {
            var copy = (Hatch)CopyBase();
            copy.BoundaryPaths = new List<HatchBoundaryPath>(BoundaryPaths);
            return copy;
        }
    }
}
