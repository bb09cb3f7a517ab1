/*
 * Maps a CDCs element and its CDC entries, together with the data base classes those entries and
 * others build on. Raw XML attributes are kept as strings. Companion properties convert them on
 * read: booleans read as false unless the text parses, and optional integers read as null when
 * absent. Missing strings read as "", and that "" is written back into the attribute property.
 * Title and description ids are passed through NSDInfo.GetNSDocText, and its result replaces the
 * id when non-empty. NotSupported, MustExists, Value and Configurable never come from XML and hold
 * state set in memory.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace IECDynamicModel
{
    /// <summary>
    /// Wrapper for the CDCs element: its own name and titleID, plus one CDC entry per child CDC
    /// element.
    /// </summary>
    [Serializable]
    public class CDCs
    {
        [XmlAttribute("name")]
        public string Name { get; set; }
        [XmlAttribute("titleID")]
        public string TitleId { get; set; }
        [XmlElement("CDC")]
        public List<CDC> Cdc { get; set; }
    }

    [Serializable]
    public class CDC
    {
        [XmlAttribute("name")]
        public string Name { get; set; }
        [XmlAttribute("titleID")]
        public string _titleId { get; set; }
        /// <summary>
        /// Both lists are XmlIgnore and exist only in memory. The constructor creates them empty,
        /// so code can add to them without a null check.
        /// </summary>
        [XmlIgnore]
        public List<string> NotSupported { get; set; }
        [XmlIgnore]
        public List<string> MustExists { get; set; }
        [XmlIgnore]
        public string TitleId
        {
            // An empty or missing id is stored as "" and returned without a lookup. Otherwise the
            // lookup text wins when non-empty. For example, an id whose lookup returns "" yields
            // the id itself. The lookup result is not cached, so each read repeats the lookup.
            get
            {
                if (string.IsNullOrEmpty(_titleId)) { _titleId = ""; }
                else
                {
                    string desc = NSDInfo.GetNSDocText(_titleId);
                    if (!string.IsNullOrEmpty(desc))
                        return desc;                    
                }
                return _titleId;
            }
        }
        [XmlAttribute("statistics")]
        public string _statistics { get; set; }
        [XmlIgnore]
        public bool Statistics
        {
            // bool.TryParse ignores case, so "True" gives true. "1", "yes" or a missing attribute
            // all give false.
            get { bool result; if (!bool.TryParse(_statistics, out result)) { return false; } return result; }
        }
        [XmlAttribute("enumParameterized")]        
        public string _enumParameterized;
        [XmlIgnore]
        public bool EnumParameterized
        {
            get { bool result; if (!bool.TryParse(_enumParameterized, out result)) { return false; } return result; }
        }
        [XmlAttribute("variant")]        
        public string _variant;
        [XmlIgnore]
        public string Variant        
        {
            get { if (string.IsNullOrEmpty(_variant)) { _variant = ""; } return _variant; }
        }
        [XmlAttribute("typeKindParameterized")]        
        public string _typeKindParameterized;
        [XmlIgnore]
        public bool TypeKindParameterized
        {
            get { bool result; if (!bool.TryParse(_typeKindParameterized, out result)) { return false; } return result; }
        }
        [XmlElement("SubDataObject")]
        public List<SubDataObject> SubDataObject { get; set; }
        [XmlElement("DataAttribute")]
        public List<DataAttribute> DataAttribute { get; set; }
        [XmlElement("ServiceParameter")]
        public List<ServiceParameter> ServiceParameter { get; set; }
        /// <summary>
        /// XmlSerializer builds objects through this parameterless constructor, so deserialized
        /// CDCs also get empty, non-null NotSupported and MustExists lists.
        /// </summary>
        public CDC()
        {
            NotSupported = new List<string>();
            MustExists = new List<string>();
        }
    }

    /// <summary>
    /// Holds the attributes shared by data entries: name, type, description id, and the informative
    /// and deprecated flags.
    /// </summary>
    [Serializable]
    public class DataBase 
    {
        [XmlAttribute("name")]
        public string Name { get; set; }
        [XmlAttribute("type")]
        public string _type { get; set; }
        [XmlIgnore]
        public string Type
        {
            // Reading stores "" back into _type. A later XmlSerializer write then emits type=""
            // instead of omitting the attribute.
            get { if (string.IsNullOrEmpty(_type)) { _type = ""; } return _type; }
        }
        [XmlAttribute("descID")]
        public string _descId { get; set; }

        [XmlIgnore]
        public string DescId
        {
            get
            {
                if (string.IsNullOrEmpty(_descId))
                    _descId = "";
                else
                {
                    string desc = NSDInfo.GetNSDocText(_descId);
                    if (!string.IsNullOrEmpty(desc))
                        return desc;

                }
                return _descId;
            }
        }
        [XmlAttribute("informative")]
        public string _informative { get; set; }
        [XmlIgnore]
        public bool Informative
        {
            get { bool result; if (!bool.TryParse(_informative, out result)) { return false; } return result; }
        }
        [XmlAttribute("deprecated")]
        public string _deprecated { get; set; }
        [XmlIgnore]
        public bool Deprecated
        {
            get { bool result; if (!bool.TryParse(_deprecated, out result)) { return false; } return result; }
        }
    }

    /// <summary>
    /// Adds presence conditions, array bounds and two in-memory values, Configurable and Value, to
    /// the shared data attributes.
    /// </summary>
    [Serializable]
    public class DataBaseExtended : DataBase, IDataBase
    {
        [XmlAttribute("presCond")]
        public string _presCond { get; set; }
        [XmlIgnore]
        public string PresCond
        {
            get { if (string.IsNullOrEmpty(_presCond)) { _presCond = ""; } return _presCond; }
            set { _presCond = value; }
        }
        [XmlAttribute("presCondArgs")]
        public string _presCondArgs { get; set; }
        [XmlIgnore]
        public string PresCondArgs
        {
            get { if (string.IsNullOrEmpty(_presCondArgs)) { _presCondArgs = ""; } return _presCondArgs; }
        }
        [XmlAttribute("presCondArgsID")]
        public string _presCondArgsId { get; set; }
        [XmlIgnore]
        public string PresCondArgsId
        {
            get { if (string.IsNullOrEmpty(_presCondArgsId)) { _presCondArgsId = ""; } return _presCondArgsId; }
        }
        [XmlIgnore]
        bool? _configurable;
        [XmlIgnore]
        public bool? Configurable
        {
            // Unset (null) reads as true. Only an explicit false reads as false, so this getter
            // never returns null.
            get {
                if (_configurable == false)
                    return false;
                return true;
            }
            set
            {
                _configurable = value;
            }
        }
        [XmlAttribute("isArray")]
        public string _isArray { get; set; }
        [XmlIgnore]
        public bool IsArray
        {
            get { bool result; if (!bool.TryParse(_isArray, out result)) { return false; } return result; }
        }
        [XmlAttribute("minIndex")]
        public string _minIndex { get; set; }
        [XmlIgnore]
        public int? MinIndex
        {
            // A missing attribute gives null, and "0" gives 0. Text that is not an integer makes
            // int.Parse throw a FormatException on read.
            get { if (string.IsNullOrEmpty(_minIndex)) { return null; } return int.Parse(_minIndex); }
        }
        [XmlAttribute("sizeAttribute")]
        public string _sizeAttribute { get; set; }
        [XmlIgnore]
        public string SizeAttribute
        {
            get { if (string.IsNullOrEmpty(_sizeAttribute)) { _sizeAttribute = ""; } return _sizeAttribute; }
        }
        [XmlAttribute("maxIndexAttribute")]
        public string _maxIndexAttribute { get; set; }
        [XmlIgnore]
        public string MaxIndexAttribute
        {
            get { if (string.IsNullOrEmpty(_maxIndexAttribute)) { _maxIndexAttribute = ""; } return _maxIndexAttribute; }
        }

        /// <summary>
        /// Never serialized. It holds a value assigned at run time, and an unset value reads as "".
        /// </summary>
        [XmlIgnore]
        string _value;
        [XmlIgnore]
        public string Value
        {
            get { if (string.IsNullOrEmpty(_value)) { _value = ""; } return _value; }
            set { _value = value; }
        }
        /// <summary>
        /// Starting both at null means Configurable reads as true and Value reads as "" until they
        /// are assigned.
        /// </summary>
        public DataBaseExtended()
        {
            _configurable = null;
            _value = null;
        }
    }
}
