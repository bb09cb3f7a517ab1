/*
 * Maps a Changes element: the version as given, plus revision and tissues strings. Missing or
 * empty revision and tissues read as "", and that value is stored back on the first read.
 */
using System;
using System.Xml.Serialization;

namespace IECDynamicModel
{
    [Serializable]
    public class Changes
    {
        [XmlAttribute("version")]
        public string Version { get; set; }
        [XmlAttribute("revision")]
        public string _revision { get; set; }
        [XmlIgnore]
        public string Revision
        {
            get { if (string.IsNullOrEmpty(_revision)) { _revision = ""; } return _revision; }
        }
        [XmlAttribute("tissues")]
        public string _tissues { get; set; }
        [XmlIgnore]
        public string Tissues
        {
            get { if (string.IsNullOrEmpty(_tissues)) { _tissues = ""; } return _tissues; }
        }
    }
}
