// Stand-in for netDxf: a circle (CIRCLE).
namespace netDxf.Entities
{
    public class Circle : EntityObject
    {
        public Circle(Vector2 center, double radius)
        {
            Center = new Vector3(center.X, center.Y, 0);
            Radius = radius;
        }

        /// <summary>
        /// Center and Radius are internal here, while netDxf's Circle has them public.
        /// </summary>
        internal Vector3 Center { get; set; }

        internal double Radius { get; set; }

        internal override string DxfName => "CIRCLE";

        internal override void WriteData(DxfWriter writer)
        {
            writer.Write(100, "AcDbCircle");
            writer.Write(10, Center);
            writer.Write(40, Radius);
        }

        internal override EntityObject Clone()
        {
            return CopyBase();
        }
    }
}
