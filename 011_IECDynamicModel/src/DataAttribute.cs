using System;
using System.Xml.Serialization;

namespace IECDynamicModel
{
    /// <summary>
    /// A data attribute of a CDC (NSD DataAttribute element): its functional constraint, type kind
    /// and the trigger options dchg, dupd and qchg as written in the file ("true" or absent).
    /// </summary>
    [Serializable]
    public class DataAttribute : DataBaseExtended, INSDAttribute
    {
        [XmlAttribute("fc")]
        public string Fc { get; set; }
        [XmlAttribute("typeKind")]
        public string _typeKind { get; set; }
        [XmlIgnore]
        public string TypeKind
        {
            get { if (string.IsNullOrEmpty(_typeKind)) { _typeKind = ""; } return _typeKind; }
        }
        [XmlAttribute("dchg")]
        public string _dchg { get; set; }
        [XmlIgnore]
        public string Dchg
        {
            get { return _dchg; }
        }
        [XmlAttribute("dupd")]
        public string _dupd { get; set; }
        [XmlIgnore]
        public string Dupd
        {
            get { return _dupd; }
        }
        [XmlAttribute("qchg")]
        public string _qchg { get; set; }
        [XmlIgnore]
        public string Qchg
        {
            get { return _qchg; }
        }
    }
}
