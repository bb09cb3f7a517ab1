using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Windows;
using Cymemex.Common.ICFDataManager.Models;

namespace Cymemex.Common.ResourceLibrary.SVG
{
    /// <summary>
    /// Conversions between the ICF's graphic definitions and the drawing figures, and the point
    /// geometry the HMI editor uses. Lives with the ICF model (it reads GraphDef) but keeps the
    /// SVG namespace its callers import.
    /// </summary>
    public static class CYMEMEX_Converters
    {
        /// <summary>
        /// Builds the figure of one "g" definition of the HMI (a catalogue accessory or a page
        /// element): the definition is written back as its SVG group and read by the same parser
        /// that loads SVG files, so both give the same figure. Null for no definition, for the
        /// background group (it carries only a colour) or when the group cannot be read.
        /// </summary>
        public static AnyFigure GetAnyFigureFromElementDef(GraphDef graphDef)
        {
            if (graphDef == null)
                return null;

            string xml;
            XmlSerializer serializer = new XmlSerializer(typeof(GraphDef), new XmlRootAttribute("g"));
            XmlSerializerNamespaces noNamespaces = new XmlSerializerNamespaces();
            noNamespaces.Add("", "");
            using (StringWriter sw = new StringWriter())
            {
                serializer.Serialize(sw, graphDef, noNamespaces);
                xml = sw.ToString();
            }

            XmlReaderSettings xset;
            XmlParserContext context;
            SVG_Mngr.ParseCommonHeader(out xset, out context);
            string backColor;
            using (XmlReader tr = XmlReader.Create(new StringReader(xml), xset, context))
            {
                return SVG_Mngr.ReadSVGFileSection(tr, graphDef._Id ?? "", "g", out backColor, null);
            }
        }

        /// <summary>
        /// The point turned about the centre by the angle in radians, in screen coordinates (Y
        /// down): a positive angle takes the top-left corner of a box to its bottom-left.
        /// </summary>
        public static Point RotatePoint(Point center, Point point, double angRad)
        {
            double dx = point.X - center.X;
            double dy = point.Y - center.Y;
            double cos = Math.Cos(angRad);
            double sin = Math.Sin(angRad);
            return new Point(center.X + dx * cos + dy * sin, center.Y - dx * sin + dy * cos);
        }
    }
}
