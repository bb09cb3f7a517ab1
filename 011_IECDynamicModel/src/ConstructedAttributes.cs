/*
 * Maps ConstructedAttributes and their SubDataAttribute children. Each sub attribute inherits the
 * shared data attributes and adds a type kind, value bounds and a default value. Bounds are parsed
 * to nullable integers, and missing strings read as "".
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace IECDynamicModel
{
    [Serializable]
    public class ConstructedAttributes
    {
        [XmlElement("ConstructedAttribute")]
        public List<ConstructedAttribute> ConstructedAttribute { get; set; }
    }

    [Serializable]
    public class ConstructedAttribute
    {
        [XmlAttribute("name")]
        public string Name { get; set; }
        [XmlAttribute("titleID")]
        public string TitleId { get; set; }
        [XmlElement("SubDataAttribute")]
        public List<SubDataAttribute> SubDataAttribute { get; set; }
    }
    /// <summary>
    /// Inherits name, type, description, presence and array handling from DataBaseExtended. Only
    /// the typeKind, value range and default attributes are added here.
    /// </summary>
    [Serializable]
    public class SubDataAttribute : DataBaseExtended
    {
        [XmlAttribute("typeKind")]
        public string _typeKind { get; set; }
        [XmlIgnore]
        public string TypeKind
        {
            get { if (string.IsNullOrEmpty(_typeKind)) { _typeKind = ""; } return _typeKind; }
        }
        [XmlAttribute("minValue")]
        public string _minValue { get; set; }
        [XmlIgnore]
        public int? MinValue
        {
            // A missing minValue gives null, and "-5" gives -5. Non-integer text throws when the
            // property is read, not at deserialization.
            get { if (string.IsNullOrEmpty(_minValue)) { return null; } return int.Parse(_minValue); }
        }
        [XmlAttribute("maxValue")]
        public string _maxValue { get; set; }
        [XmlIgnore]
        public int? MaxValue
        {
            get { if (string.IsNullOrEmpty(_maxValue)) { return null; } return int.Parse(_maxValue); }
        }
        [XmlAttribute("defaultValue")]
        public string _defaultValue { get; set; }
        [XmlIgnore]
        public string DefaultValue
        {
            get { if (string.IsNullOrEmpty(_defaultValue)) { _defaultValue = ""; } return _defaultValue; }
        }

    }
}
