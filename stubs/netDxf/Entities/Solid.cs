// Stand-in for netDxf: a filled triangle or quadrilateral (SOLID); the third and fourth corners are joined crosswise.
namespace netDxf.Entities
{
    public class Solid : EntityObject
    {
        public Solid(Vector2 firstVertex, Vector2 secondVertex, Vector2 thirdVertex, Vector2 fourthVertex)
        {
            Vertexes = new[] { firstVertex, secondVertex, thirdVertex, fourthVertex };
        }

        internal Vector2[] Vertexes { get; private set; }

        /// <summary>
        /// Internal here; netDxf's Solid has a public Elevation.
        /// </summary>
        internal double Elevation { get; set; }

        internal override string DxfName => "SOLID";

        internal override void WriteData(DxfWriter writer)
        {
            writer.Write(100, "AcDbTrace");
            for (int i = 0; i < 4; i++)
                writer.Write(10 + i, new Vector3(Vertexes[i].X, Vertexes[i].Y, Elevation));
        }

        internal override EntityObject Clone()
        {
            var copy = (Solid)CopyBase();
            copy.Vertexes = (Vector2[])Vertexes.Clone();
            return copy;
        }
    }
}
