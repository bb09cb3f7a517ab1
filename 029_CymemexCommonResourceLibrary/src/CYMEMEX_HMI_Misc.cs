/*
 * Static helpers for WPF path geometry and short HMI strings. A path string is decoded, its points
 * scaled and translated per segment type, and turned back into text by EncodePath2String.
 * DenormalizePathGeometry moves a geometry in place so that its bounding box starts at the origin,
 * using FixPoint to snap near-zero coordinates. ConvertPoly2Path and ExpandPolyLines2LineSegments
 * convert between point lists, polylines and single line segments. The last helpers parse text:
 * the angle of a rotate(...) transform and a dotted page.object reference.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Xml.Linq;




using Cymemex.Common.CentralError;





namespace Cymemex.Common.ResourceLibrary
{
    /// <summary>
    /// Every member is static and the class has no fields, so the methods share no state and can be
    /// called in any order.
    /// </summary>
    public static class CYMEMEX_HMI_Misc
    {
        /// <summary>
        /// Maps every point as x*scaleX+transX and y*scaleY+transY and returns the new path as a
        /// string.
        /// </summary>
        public static String UpdatePathWithScaleTranslateRotation(String data, double scaleX, double scaleY, double transX, double transY, double angle)
        {
            
            int i;
            int j;

            PathGeometry dataGeometry = CYMEMEX_HMI_Parse.DecodePathFromString(data);
            PathGeometry dataGeometryNew = new PathGeometry();

            //Quick check on useless data
            if (scaleX == 1 && scaleY == 1 && transX == 0 && transY == 0 && angle == 0)
            { 
                // With identity values the input string is returned as given, not re-encoded, so
                // its original formatting is kept.
                return data; 
            }

            for (i = 0; i < dataGeometry.Figures.Count; i++)
            {
                PathFigure pathFigure = new PathFigure();
                // Only the closed flag is copied from the source figure; the start point is set
                // inside the segment loop below.
                pathFigure.IsClosed = dataGeometry.Figures[i].IsClosed;
                
                dataGeometryNew.Figures.Add(pathFigure);

                foreach (PathSegment pathSegment in dataGeometry.Figures[i].Segments)
                {
                    // This sits inside the segment loop, so it is recomputed for each segment,
                    // always to the same value.
                    Point pointStartNew = new Point(dataGeometry.Figures[i].StartPoint.X, dataGeometry.Figures[i].StartPoint.Y);

                    // scale and translate
                    pointStartNew.X = (pointStartNew.X * scaleX) + transX;
                    pointStartNew.Y = (pointStartNew.Y * scaleY) + transY;

                    pathFigure.StartPoint = pointStartNew;

                    if (pathSegment is LineSegment)
                    {
                        LineSegment lineSegment = pathSegment as LineSegment;
                        // Example: end point (10,5) with scale (2,-1) and translation (3,4)
                        // becomes (23,1).
                        Point pointEndNew = new Point(lineSegment.Point.X * scaleX + transX, lineSegment.Point.Y * scaleY + transY);
                        LineSegment lineSegmentNew = new LineSegment(pointEndNew, false);
                        pathFigure.Segments.Add(lineSegmentNew);
                    }
                    else if (pathSegment is PolyLineSegment)
                    {
                        PolyLineSegment polyLineSegment = pathSegment as PolyLineSegment;
                        Point pointGeomNew = new Point();
                        PointCollection pointCollectionNew = new PointCollection();
                        for (j = 0; j < polyLineSegment.Points.Count; j++)
                        {
                            pointGeomNew = new Point(polyLineSegment.Points[j].X * scaleX + transX, polyLineSegment.Points[j].Y * scaleY + transY);
                            pointCollectionNew.Add(pointGeomNew);
                        }
                        PolyLineSegment polyLineSegmentNew = new PolyLineSegment(pointCollectionNew, false);
                        pathFigure.Segments.Add(polyLineSegmentNew);
                    }
                    else if (pathSegment is ArcSegment)
                    {
                        ArcSegment arcSegment = pathSegment as ArcSegment;
                        // A negative scale would give negative radii, so only the magnitude is
                        // kept. A mirror is handled by the sweep flip below.
                        Size sizeNew = new Size(Math.Abs(arcSegment.Size.Width * scaleX), Math.Abs(arcSegment.Size.Height * scaleY));
                        // This writes into the decoded source segment, which belongs to this call
                        // only, and the new arc at the end of this branch reads these updated
                        // values.
                        arcSegment.Size = sizeNew;
                        Point pointGeomNew = new Point(arcSegment.Point.X * scaleX + transX, arcSegment.Point.Y * scaleY + transY);
                        // Check if a mirror on exactly one axis is flipping the arc sweep direction
                        if ((scaleX < 0) != (scaleY < 0))
                        {
                            // Example: scale (-1,1) mirrors the arc, so clockwise becomes
                            // counterclockwise. With scale (-1,-1) both signs match, which is a
                            // half turn, and the sweep is kept.
                            if (arcSegment.SweepDirection == SweepDirection.Clockwise)
                            {
                                arcSegment.SweepDirection = SweepDirection.Counterclockwise;
                            }
                            else
                            {
                                arcSegment.SweepDirection = SweepDirection.Clockwise;
                            }
                        }
                        ArcSegment arcSegmentNew = new ArcSegment(pointGeomNew, arcSegment.Size,
                                                                arcSegment.RotationAngle, arcSegment.IsLargeArc,
                                                                arcSegment.SweepDirection, arcSegment.IsStroked);
                        pathFigure.Segments.Add(arcSegmentNew);
                    }
                    else if (pathSegment is BezierSegment)
                    {
                        BezierSegment bezierSegment = pathSegment as BezierSegment;
                        Point point1New = new Point(bezierSegment.Point1.X * scaleX + transX, bezierSegment.Point1.Y * scaleY + transY);
                        Point point2New = new Point(bezierSegment.Point2.X * scaleX + transX, bezierSegment.Point2.Y * scaleY + transY);
                        Point point3New = new Point(bezierSegment.Point3.X * scaleX + transX, bezierSegment.Point3.Y * scaleY + transY);
                        // The three control points get the same mapping, and the stroke flag of
                        // the source segment is kept.
                        BezierSegment bezierSegmentNew = new BezierSegment(point1New, point2New, point3New, bezierSegment.IsStroked);
                        pathFigure.Segments.Add(bezierSegmentNew);
                    }
                    else if (pathSegment is PolyBezierSegment)
                    {
                        // This segment type and the two below are only reported through the
                        // central error manager. No segment is added, so that part of the figure
                        // is missing from the result.
                        CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR,
                                                    CentralConsoleAndErrorManager.ErrorDetails.ERROR_ARGUMENT, "UpdatePathWithScaleTranslateRotation: PolyBezierSegment is unhandled", null);
                    }
                    else if (pathSegment is QuadraticBezierSegment)
                    {
                        CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR,
                                                    CentralConsoleAndErrorManager.ErrorDetails.ERROR_ARGUMENT, "UpdatePathWithScaleTranslateRotation: QuadraticBezierSegment is unhandled", null);
                    }
                    else if (pathSegment is PolyQuadraticBezierSegment)
                    {
                        CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR,
                                                    CentralConsoleAndErrorManager.ErrorDetails.ERROR_ARGUMENT, "UpdatePathWithScaleTranslateRotation: PolyQuadraticBezierSegment is unhandled", null);
                    }
                }
            }
            return CYMEMEX_HMI_Misc.EncodePath2String(dataGeometryNew);
        }

        /// <summary>
        /// Returns the first number after "rotate(" in a transform string, or 0 when the string is
        /// null or empty, has no rotate, fails to parse, or throws.
        /// </summary>
        public static double GetAngDegFromTransform(String str2conv)
        {
            String transChoice = "rotate";
            if (String.IsNullOrEmpty(str2conv))
            {
                return 0;
            }

            try
            {
                if (str2conv.Contains(transChoice))
                {
                    double tmpAngDeg = 0;
                    char[] delimiterChars = { ' ', '(', ')' };
                    int startAngIndex = str2conv.IndexOf(transChoice);
                    // Points just past the '(' that follows "rotate". Example: "translate(5,5)
                    // rotate(45 10 10)" gives startAngIndex 15; '(' is at index 0 of the rest, so
                    // offset2Angle = 1+15+6+0 = 22, and the remaining text is "45 10 10)".
                    int offset2Angle = 1 + startAngIndex + transChoice.Length + (str2conv.Substring(startAngIndex + transChoice.Length)).IndexOf('(');
                    // Only the first token before a space or bracket is parsed, so a center point
                    // after the angle is ignored. Parsing uses the number style and culture from
                    // Constants.
                    if (Double.TryParse((str2conv.Substring(offset2Angle)).Split(delimiterChars)[0],
                                        Constants.defDoubleStyle,
                                        Constants.cultureNeutral,
                                        out tmpAngDeg))
                    {
                        return tmpAngDeg;
                    }
                }
            }
            catch
            {
                // Any exception, such as a substring index out of range, is turned into a 0 angle.
                return 0;
            }
            return 0;
        }

        /// <summary>
        /// Moves the given geometry in place, not a copy, so that its bounding box's top-left
        /// corner is at (0,0). Returns the offset removed, so a caller can place the shape back at
        /// its old position.
        /// </summary>
        public static Point DenormalizePathGeometry(PathGeometry tmpPathData)
        {
            int iIndexFigures;
            int iIndexPoints;

            // Apply the offset to the new geometry
            Point topLeft = CYMEMEX_HMI_Misc.FixPoint(tmpPathData.Bounds.TopLeft.X, tmpPathData.Bounds.TopLeft.Y);

            PathGeometry tmpPath = tmpPathData;

            for (iIndexFigures = 0; iIndexFigures < tmpPath.Figures.Count; iIndexFigures++)
            {
                // Modify the origin point of the figure
                tmpPath.Figures[iIndexFigures].StartPoint = CYMEMEX_HMI_Misc.FixPoint(tmpPath.Figures[iIndexFigures].StartPoint.X - topLeft.X,
                                                                tmpPath.Figures[iIndexFigures].StartPoint.Y - topLeft.Y);

                // Browse the segments
                foreach (PathSegment pathSegment in tmpPath.Figures[iIndexFigures].Segments)
                {
                    if (pathSegment is LineSegment)
                    {
                        LineSegment lineSegment = pathSegment as LineSegment;

                        // Example: bounds top-left (100,50) moves point (120,70) to (20,20).
                        // Remainders within 0.01 of zero become exactly 0 through FixPoint.
                        lineSegment.Point = CYMEMEX_HMI_Misc.FixPoint(lineSegment.Point.X - topLeft.X,
                                                                  lineSegment.Point.Y - topLeft.Y);
                    }
                    else if (pathSegment is PolyLineSegment)
                    {
                        PolyLineSegment polyLineSegment = pathSegment as PolyLineSegment;

                        for (iIndexPoints = 0; iIndexPoints < polyLineSegment.Points.Count; iIndexPoints++)
                        {
                            polyLineSegment.Points[iIndexPoints] = CYMEMEX_HMI_Misc.FixPoint(polyLineSegment.Points[iIndexPoints].X - topLeft.X,
                                                                                        polyLineSegment.Points[iIndexPoints].Y - topLeft.Y);
                        }
                    }
                    else if (pathSegment is ArcSegment)
                    {
                        ArcSegment arcSegment = pathSegment as ArcSegment;

                        // A pure shift leaves the arc's size, rotation and sweep unchanged, so
                        // only its end point moves. Segment types not listed here are not shifted.
                        arcSegment.Point = CYMEMEX_HMI_Misc.FixPoint(arcSegment.Point.X - topLeft.X,
                                                                 arcSegment.Point.Y - topLeft.Y);
                    }
                    else if (pathSegment is BezierSegment)
                    {
                        BezierSegment bezierSegment = pathSegment as BezierSegment;

                        bezierSegment.Point1 = CYMEMEX_HMI_Misc.FixPoint(bezierSegment.Point1.X - topLeft.X,
                                                                     bezierSegment.Point1.Y - topLeft.Y);
                        bezierSegment.Point2 = CYMEMEX_HMI_Misc.FixPoint(bezierSegment.Point2.X - topLeft.X,
                                                                     bezierSegment.Point2.Y - topLeft.Y);
                        bezierSegment.Point3 = CYMEMEX_HMI_Misc.FixPoint(bezierSegment.Point3.X - topLeft.X,
                                                                     bezierSegment.Point3.Y - topLeft.Y);
                    }
                }
            }

            return topLeft;
        }

        /// <summary>
        /// Builds a point in which each coordinate whose absolute value is at most 0.01 is set to
        /// 0. Example: (0.004,-0.02) becomes (0,-0.02).
        /// </summary>
        public static Point FixPoint(double orgX, double orgY)
        {
            Point pointTmp;

            pointTmp = new Point();

            if (Math.Abs(orgX) <= 0.01)
            {
                pointTmp.X = 0;
            }
            else
            {
                pointTmp.X = orgX;
            }

            if (Math.Abs(orgY) <= 0.01)
            {
                pointTmp.Y = 0;
            }
            else
            {
                pointTmp.Y = orgY;
            }

            return pointTmp;
        }

        /// <summary>
        /// Used by UpdatePathWithScaleTranslateRotation to turn its rebuilt geometry back into a
        /// path string.
        /// </summary>
        public static String EncodePath2String(PathGeometry dataGeometry)
        {
            // Retrieve the data as string path
            PathFigureCollectionConverter pathFigureCollectionConverter = new PathFigureCollectionConverter();
            // The converter formats with the invariant culture: dots for decimals and commas
            // between coordinates, as in "1.5,2", whatever the current culture is.
            return (pathFigureCollectionConverter.ConvertToString(null, System.Globalization.CultureInfo.InvariantCulture, dataGeometry)).ToString();
        }

        /// <summary>
        /// Builds a new geometry in which each polyline becomes one line segment per point. Line
        /// segments are cloned, so the result shares no segment objects with the input. Other
        /// segment types are left out.
        /// </summary>
        public static PathGeometry ExpandPolyLines2LineSegments(PathGeometry pathGeom)
        {
            int i;
            int j;
            int k;

            PathGeometry pathGeomNew = new PathGeometry();

            i = 0;
            j = 0;
            for (; i < pathGeom.Figures.Count; i++)
            {
                // A new output figure is added for each source figure. It starts at the
                // source figure's start point.
                PathFigure tmpPathFigure = new PathFigure();
                pathGeomNew.Figures.Add(tmpPathFigure);
                // One output figure is added for each source figure, so j always equals i here.
                pathGeomNew.Figures[j].StartPoint = new Point(pathGeom.Figures[i].StartPoint.X, pathGeom.Figures[i].StartPoint.Y);

                foreach (PathSegment pathSegment in pathGeom.Figures[i].Segments)
                {
                    if (pathSegment is LineSegment)
                    {
                        LineSegment lineSegment = pathSegment as LineSegment;
                        pathGeomNew.Figures[j].Segments.Add(lineSegment.Clone());
                    }
                    else if (pathSegment is PolyLineSegment)
                    {
                        PolyLineSegment polyLineSegment = pathSegment as PolyLineSegment;

                        // Example: a polyline with points (1,1),(2,2),(3,3) becomes three line
                        // segments ending at those points, in the same order.
                        for (k = 0; k < polyLineSegment.Points.Count; k++)
                        {
                            LineSegment tmpSeg = new LineSegment();
                            tmpSeg.Point = new Point(polyLineSegment.Points[k].X, polyLineSegment.Points[k].Y);

                            pathGeomNew.Figures[j].Segments.Add(tmpSeg);
                        }
                    }
                }

                j++;
            }

            return pathGeomNew;

        }

        /// <summary>
        /// Turns a point list into one open figure: the first point is the start, and the rest form
        /// a single polyline.
        /// </summary>
        public static PathGeometry ConvertPoly2Path(PointCollection listPoints)
        {
            int i;
            PathFigure tmpPathFigure;

            PathGeometry pathGeomNew = new PathGeometry();

            tmpPathFigure = new PathFigure();

            pathGeomNew.Figures.Add(tmpPathFigure);

            // The list must hold at least one point, or this index throws. A single point gives a
            // figure with an empty polyline.
            tmpPathFigure.StartPoint = listPoints[0];

            PolyLineSegment tmpSeg = new PolyLineSegment();

            // Starts at 1 because point 0 is already the figure's start point. Example:
            // (0,0),(10,0),(10,10) gives start (0,0) and polyline [(10,0),(10,10)].
            for (i = 1; i < listPoints.Count; i++)
            {
                tmpSeg.Points.Add(listPoints[i]);
            }

            tmpPathFigure.Segments.Add(tmpSeg);

            return pathGeomNew;

        }

        /// <summary>
        /// Splits "page.object" into its two parts through the ref arguments. For null or empty
        /// input, or three or more dot-separated parts, both arguments are left as the caller
        /// passed them.
        /// </summary>
        public static void SplitHMIDOReference(String fullRef, ref String ref2Page, ref String ref2HMIDO)
        {
            if (!String.IsNullOrEmpty(fullRef))
            {
                String[] tmpArray = fullRef.Split('.');
                // Example: "Page1.Button3" gives page "Page1" and object "Button3", and ".Button3"
                // gives an empty page name.
                if (tmpArray.Length == 2)
                {
                    ref2Page = tmpArray[0];
                    ref2HMIDO = tmpArray[1];
                }
                else if (tmpArray.Length == 1)
                {
                    // With no dot the whole text is the object reference, and the page is cleared
                    // to null rather than left unchanged.
                    ref2Page = null;
                    ref2HMIDO = tmpArray[0];
                }
            }
        }
    }
}
