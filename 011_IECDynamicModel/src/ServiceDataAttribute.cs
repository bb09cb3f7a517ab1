using System;
using System.Xml.Serialization;

namespace IECDynamicModel
{
    /// <summary>
    /// A data attribute that a service namespace (SNSD ServiceDataAttribute element) adds to a CDC,
    /// such as the control attributes of 8-1; its underlying type stands in for the DO's one when
    /// set.
    /// </summary>
    [Serializable]
    public class ServiceDataAttribute : DataBaseExtended, INSDAttribute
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
        [XmlAttribute("underlyingType")]
        public string _underlyingType { get; set; }
        [XmlIgnore]
        public string UnderlyingType
        {
            get { if (string.IsNullOrEmpty(_underlyingType)) { _underlyingType = ""; } return _underlyingType; }
        }
        [XmlAttribute("underlyingTypeKind")]
        public string _underlyingTypeKind { get; set; }
        [XmlIgnore]
        public string UnderlyingTypeKind
        {
            get { if (string.IsNullOrEmpty(_underlyingTypeKind)) { _underlyingTypeKind = ""; } return _underlyingTypeKind; }
        }
    }
}
