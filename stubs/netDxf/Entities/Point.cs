// Stand-in for netDxf: a point (POINT).
namespace netDxf.Entities
{
    public class Point : EntityObject
    {
        public Point(double x, double y, double z)
        {
            Position = new Vector3(x, y, z);
        }

        public Vector3 Position { get; set; }

        internal override string DxfName => "POINT";

        internal override void WriteData(DxfWriter writer)
        {
            writer.Write(100, "AcDbPoint");
            writer.Write(10, Position);
        }

        internal override EntityObject Clone()
        {
            return CopyBase();
        }
    }
}
