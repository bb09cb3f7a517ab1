/*
 * Maps an svg root element for XmlSerializer: its xlink and viewBox attributes are read, and each
 * image child's href, in the xlink namespace, goes into an svgImage object.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Cymemex.Common.ResourceLibrary.SVG
{
    [System.Serializable]
    [XmlRoot(ElementName = "svg")]
    public class SVGClass
    {
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create the object.
        /// </summary>
        public SVGClass() { }
        [XmlAttribute(AttributeName = "xlink", Namespace = "http://www.w3.org/1999/xhtml")]
        public string xlink { get; set; }
        [XmlAttribute(AttributeName = "viewBox")]
        public string viewBox { get; set; }
        
        [XmlElement(ElementName = "image")]
        public List<svgImage> Images { get; set; }
    }

    [System.Serializable]
    public class svgImage
    {
        public svgImage() { }
        [XmlAttribute(AttributeName = "href", Namespace = "http://www.w3.org/1999/xlink")]
        public string imageFileRef { get; set; }
    }
}
