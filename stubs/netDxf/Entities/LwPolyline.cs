// Stand-in for netDxf: a lightweight polyline (LWPOLYLINE) and its vertexes.
using System.Collections.Generic;
using System.Linq;

namespace netDxf.Entities
{
    public class LwPolyline : EntityObject
    {
        public LwPolyline(IEnumerable<LwPolylineVertex> vertexes) : this(vertexes, false)
        {
        }

        public LwPolyline(IEnumerable<LwPolylineVertex> vertexes, bool isClosed)
        {
            Vertexes = vertexes.ToList();
            IsClosed = isClosed;
        }

        /// <summary>
        /// Vertexes and Elevation are internal here, as are each vertex's Bulge, StartWidth and
        /// EndWidth; netDxf makes all of them public.
        /// </summary>
        internal List<LwPolylineVertex> Vertexes { get; private set; }

        public bool IsClosed { get; set; }

        internal double Elevation { get; set; }

        internal override string DxfName => "LWPOLYLINE";

        /// <summary>Gives every segment the same start and end width.</summary>
        public void SetConstantWidth(double width)
        {
            foreach (LwPolylineVertex vertex in Vertexes)
            {
                vertex.StartWidth = width;
                vertex.EndWidth = width;
            }
        }

        internal override void WriteData(DxfWriter writer)
        {
            writer.Write(100, "AcDbPolyline");
            writer.Write(90, Vertexes.Count);
            writer.Write(70, IsClosed ? 1 : 0);
            bool constant = Vertexes.Count > 0 && Vertexes.All(v => v.StartWidth == Vertexes[0].StartWidth && v.EndWidth == Vertexes[0].StartWidth);
            if (constant) writer.Write(43, Vertexes[0].StartWidth);
            if (Elevation != 0) writer.Write(38, Elevation);
            foreach (LwPolylineVertex vertex in Vertexes)
            {
                writer.Write(10, vertex.Position);
                if (!constant)
                {
                    writer.Write(40, vertex.StartWidth);
                    writer.Write(41, vertex.EndWidth);
                }
                if (vertex.Bulge != 0) writer.Write(42, vertex.Bulge);
            }
        }

        internal override EntityObject Clone()
        {
            var copy = (LwPolyline)CopyBase();
            copy.Vertexes = Vertexes.Select(v => v.Clone()).ToList();
            return copy;
        }
    }

    public class LwPolylineVertex
    {
        public LwPolylineVertex(double x, double y) : this(new Vector2(x, y), 0)
        {
        }

        public LwPolylineVertex(double x, double y, double bulge) : this(new Vector2(x, y), bulge)
        {
        }

        /// <summary>bulge: tangent of a quarter of the arc angle to the next vertex; 0 is a straight segment.</summary>
        public LwPolylineVertex(Vector2 position, double bulge)
        {
            Position = position;
            Bulge = bulge;
        }

        public Vector2 Position { get; set; }

        internal double Bulge { get; set; }

        internal double StartWidth { get; set; }

        internal double EndWidth { get; set; }

        internal LwPolylineVertex Clone()
        {
            return (LwPolylineVertex)MemberwiseClone();
        }
    }
}
