namespace CsPotrace
{
    /// <summary>
    /// This describes the kind value for a Curve.
    /// </summary>
    public enum CurveKind
    {
        /// <summary>
        /// Describes a curve made out of straight lines.
        /// </summary>
        LineSegment,

        /// <summary>
        /// Describes a bezier curve.
        /// </summary>
        BezierSegment
    }

    /// <summary>
    /// This describes a single bezier or line segment curve.
    /// </summary>
    public struct Curve
    {
        /// <summary>
        /// The kind of curve that is described by this.
        /// </summary>
        public CurveKind Kind;

        /// <summary>
        /// This is the start point of the curve.
        /// </summary>
        public dPoint A;

        /// <summary>
        /// The first control point of a bezier curve.
        /// </summary>
        public dPoint ControlPointA;

        /// <summary>
        /// The second control point of a bezier curve.
        /// </summary>
        public dPoint ControlPointB;

        /// <summary>
        /// This is the end point of the curve.
        /// </summary>
        public dPoint B;

        /// <summary>
        /// Constructor.
        /// </summary>
        public Curve(CurveKind Kind, dPoint A, dPoint ControlPointA, dPoint ControlPointB, dPoint B)
        {
            this.Kind = Kind;
            // The points are stored as references and not copied, so points shared between curves
            // change together.
            this.A = A;
            this.B = B;
            this.ControlPointA = ControlPointA;
            this.ControlPointB = ControlPointB;
        }
    }
}
