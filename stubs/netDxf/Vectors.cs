// Stand-in for netDxf: the 2D and 3D points and vectors of the drawing.
namespace netDxf
{
    public struct Vector2
    {
        public Vector2(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }
    }

    public struct Vector3
    {
        /// <summary>All three components set to value (e.g. a uniform scale).</summary>
        public Vector3(double value) : this(value, value, value)
        {
        }

        public Vector3(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }
    }
}
