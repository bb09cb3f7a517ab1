namespace CsPotrace
{
    /// <summary>
    /// Describes a single point with X and Y coordinates.
    /// </summary>
    public class dPoint
    {
        /// <summary>
        /// X coordinate
        /// </summary>
        public double x;

        /// <summary>
        /// Y coordinate
        /// </summary>
        public double y;

        /// <summary>
        /// Constructor.
        /// </summary>
        public dPoint(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// Create a copy of the point.
        /// </summary>
        public dPoint copy()
        {
            // Returns a separate point, so changing the copy leaves the source as it was.
            return new dPoint(x, y);
        }

        /// <summary>
        /// The parameterless constructor leaves both coordinates at 0.
        /// </summary>
        public dPoint()
        {
        }

    }
}
