/*
 * Maps a ServiceNS root element. It holds header attributes and its ServiceConstructedAttribute
 * and ServiceCDC entries. Each optional header string is exposed through a property that turns a
 * missing or empty value into "" and writes that back into the raw attribute property.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace IECDynamicModel
{
    [XmlRoot(Namespace = "http://www.iec.ch/61850/2016/NSD", ElementName = "ServiceNS")]
    public class ServiceNS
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
            // After the first read, _revision holds "" instead of null, so serializing this object
            // again writes an empty revision attribute.
            get { if (string.IsNullOrEmpty(_revision)) { _revision = ""; } return _revision; }
        }
        [XmlAttribute("release")]
        public string _release { get; set; }
        [XmlIgnore]
        public string Release
        {
            get { if (string.IsNullOrEmpty(_release)) { _release = ""; } return _release; }
        }
        [XmlAttribute("umlVersion")]
        public string _umlVersion { get; set; }
        [XmlIgnore]
        public string UmlVersion
        {
            get { if (string.IsNullOrEmpty(_umlVersion)) { _umlVersion = ""; } return _umlVersion; }
        }
        [XmlAttribute("umlDate")]
        public string _umlDate { get; set; }
        [XmlIgnore]
        public string UmlDate
        {
            get { if (string.IsNullOrEmpty(_umlDate)) { _umlDate = ""; } return _umlDate; }
        }
        [XmlAttribute("descID")]
        public string _descId { get; set; }
        [XmlIgnore]
        public string DescId
        {
            get { if (string.IsNullOrEmpty(_descId)) { _descId = ""; } return _descId; }
        }
        /// <summary>
        /// Entries appear as direct children of the root. Each list collects every element with the
        /// given name.
        /// </summary>
        [XmlElement("ServiceConstructedAttribute")]
        public List<ServiceConstructedAttribute> ServiceConstructedAttribute { get; set; }
        [XmlElement("ServiceCDC")]
        public List<ServiceCDC> ServiceCDC { get; set; }
    }
}
