/*
 * Maps an NSDoc element: id, version, language and its Doc entries, with a missing or empty
 * revision read as "" and stored back.
 */
using System.Collections.Generic;
using System.Xml.Serialization;


namespace IECDynamicModel
{
    [XmlRoot(Namespace = "http://www.iec.ch/61850/2016/NSD", ElementName = "NSDoc")]
    public class NSDoc
    {
        [XmlAttribute("id")]
        public string Id { get; set; }
        [XmlAttribute("version")]
        public string Version { get; set; }
        [XmlAttribute("revision")]
        public string _revision { get; set; }
        [XmlIgnore]
        public string Revision
        {
            get { if (string.IsNullOrEmpty(_revision)) { _revision = ""; } return _revision; }
        }
        [XmlAttribute("lang")]
        public string Lang { get; set; }
        [XmlElement("Doc")]
        public List<Doc> Doc { get; set; }
    }
}
