// Stand-in for netDxf: a full ellipse (ELLIPSE).
using System;
using System.Collections.Generic;

namespace netDxf.Entities
{
    public class Ellipse : EntityObject
    {
        /// <summary>majorAxis and minorAxis are the full axis lengths (diameters).</summary>
        public Ellipse(Vector2 center, double majorAxis, double minorAxis)
        {
            Center = center;
            MajorAxis = majorAxis;
            MinorAxis = minorAxis;
        }

        internal Vector2 Center { get; }

        internal double MajorAxis { get; }

        internal double MinorAxis { get; }

        /// <summary>Angle of the major axis from the X axis, in degrees.</summary>
        public double Rotation { get; set; }

        internal override string DxfName => "ELLIPSE";

        /// <summary>The major axis end point, relative to the center.</summary>
        internal Vector2 MajorAxisEnd
        {
            get
            {
                double angle = Rotation * Math.PI / 180;
                return new Vector2(MajorAxis / 2 * Math.Cos(angle), MajorAxis / 2 * Math.Sin(angle));
            }
        }

        internal double AxisRatio => MajorAxis == 0 ? 1 : MinorAxis / MajorAxis;

        /// <summary>A closed polyline through precision points evenly spread around the ellipse, with the ellipse's common properties.</summary>
        public LwPolyline ToPolyline(int precision)
        {
            double angle = Rotation * Math.PI / 180, cos = Math.Cos(angle), sin = Math.Sin(angle);
            var vertexes = new List<LwPolylineVertex>();
            for (int i = 0; i < precision; i++)
            {
                double t = 2 * Math.PI * i / precision;
                double x = MajorAxis / 2 * Math.Cos(t), y = MinorAxis / 2 * Math.Sin(t);
                vertexes.Add(new LwPolylineVertex(Center.X + x * cos - y * sin, Center.Y + x * sin + y * cos));
            }
            return new LwPolyline(vertexes, true)
            {
                Color = Color,
                Layer = Layer,
                Transparency = Transparency.Clone(),
                LinetypeName = LinetypeName,
                LinetypeScale = LinetypeScale,
                Lineweight = Lineweight
            };
        }

        internal override void WriteData(DxfWriter writer)
        {
            writer.Write(100, "AcDbEllipse");
            writer.Write(10, Center);
            writer.Write(11, MajorAxisEnd);
            writer.Write(40, AxisRatio);
            writer.Write(41, 0.0);
            writer.Write(42, 2 * Math.PI);
        }

        internal override EntityObject Clone()
        {
            return CopyBase();
        }
    }
}
