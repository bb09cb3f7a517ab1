// Stand-in for netDxf: a straight line (LINE).
namespace netDxf.Entities
{
    public class Line : EntityObject
    {
        public Line(Vector2 startPoint, Vector2 endPoint)
            : this(new Vector3(startPoint.X, startPoint.Y, 0), new Vector3(endPoint.X, endPoint.Y, 0))
        {
        }

        /// <summary>
        /// Internal here; netDxf makes this three-dimensional constructor public.
        /// </summary>
        internal Line(Vector3 startPoint, Vector3 endPoint)
        {
            StartPoint = startPoint;
            EndPoint = endPoint;
        }

        public Vector3 StartPoint { get; set; }

        public Vector3 EndPoint { get; set; }

        internal override string DxfName => "LINE";

        internal override void WriteData(DxfWriter writer)
        {
            writer.Write(100, "AcDbLine");
            writer.Write(10, StartPoint);
            writer.Write(11, EndPoint);
        }

        internal override EntityObject Clone()
        {
            return CopyBase();
        }
    }
}
