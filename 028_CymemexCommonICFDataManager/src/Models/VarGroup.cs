using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Cymemex.Common.ICFDataManager.Models
{
    /// <summary>
    /// Variable group of a POU (Straton "vargroup" element), for example the LOCAL variables that
    /// hold the instances of its function blocks.
    /// </summary>
    [Serializable]
    public class VarGroup
    {
        public VarGroup()
        {
            Vars = new List<StratonVar>();
        }

        public VarGroup(string name, string kind)
        {
            Name = name;
            Kind = kind;
            Vars = new List<StratonVar>();
        }

        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }
        [XmlAttribute(AttributeName = "kind")]
        public string Kind { get; set; }
        [XmlElement(ElementName = "var")]
        public List<StratonVar> Vars { get; set; }
    }
}
