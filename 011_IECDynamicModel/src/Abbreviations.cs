/*
 * Maps an Abbreviations element to its list of Abbreviation entries, each with a name and a
 * descID. DescId turns a missing or empty descID into an empty string and stores that back.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace IECDynamicModel
{
    [Serializable]
    public class Abbreviations
    {
        [XmlElement("Abbreviation")]
        public List<Abbreviation> Abbreviation { get; set; }
    }

    [Serializable]
    public class Abbreviation
    {
        [XmlAttribute("name")]
        public string Name { get; set; }
        [XmlAttribute("descID")]
        public string _descId { get; set; }
        [XmlIgnore]
        public string DescId
        {
            get { if (string.IsNullOrEmpty(_descId)) { _descId = ""; } return _descId; }
        }
    }
}
