/*
 * Maps a DependsOn element: id and version as given, with a missing or empty revision read as ""
 * and stored back.
 */
using System;
using System.Xml.Serialization;

namespace IECDynamicModel
{
    [Serializable]
    public class DependsOn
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
    }
}
