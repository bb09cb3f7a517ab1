/*
 * Maps one DataObject entry of a logical node class. It holds the raw name, type,
 * presence-condition and data-set presence-condition attributes. Missing strings read as "" and
 * are stored back. The description id is resolved through NSDInfo.GetNSDocText when that lookup
 * returns text. Configurable, Variant and the CDC override are in-memory only. Clone gives a copy
 * that can be changed without affecting the original.
 */
using System;
using System.Xml.Serialization;

namespace IECDynamicModel
{
    [Serializable]
    public class DataObject : ICloneable, IDataBase
    {
        [XmlAttribute("name")]
        public string Name { get; set; }
        /// <summary>
        /// In-memory only. Unlike DataBaseExtended.Configurable, this field has no getter logic, so
        /// null stays null when read.
        /// </summary>
        [XmlIgnore]
        public bool? Configurable;
        [XmlAttribute("type")]
        public string Type { get; set; }
        /// <summary>
        /// Override for the CDC name below. While null, the property falls back to Type.
        /// </summary>
        string cymemexCDC;
        [XmlIgnore]
        public string CymemexCDC
        {
            // If a value of "X" was set, reads give "X". Setting null again restores the fallback
            // to the current Type.
            get { return cymemexCDC ?? Type; }
            set { cymemexCDC = value; }
        }

        [XmlIgnore]
        public string Variant { get; set; }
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
        [XmlAttribute("descID")]
        public string _descId { get; set; }
        [XmlIgnore]
        public string DescId
        {
            get
            {
                // Same rule as the other description ids. An empty id is stored as "" and returned
                // as is, and a non-empty lookup result replaces the id.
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
        /// <summary>
        /// The ds-prefixed attributes are a second presence condition set, kept separate from
        /// presCond and read the same way.
        /// </summary>
        [XmlAttribute("dsPresCond")]
        public string _dsPresCond { get; set; }
        [XmlIgnore]
        public string DsPresCond
        {
            get { if (string.IsNullOrEmpty(_dsPresCond)) { _dsPresCond = ""; } return _dsPresCond; }
        }
        [XmlAttribute("dsPresCondArgs")]
        public string _dsPresCondArgs { get; set; }
        [XmlIgnore]
        public string DsPresCondArgs
        {
            get { if (string.IsNullOrEmpty(_dsPresCondArgs)) { _dsPresCondArgs = ""; } return _dsPresCondArgs; }
        }
        [XmlAttribute("dsPresCondArgsID")]
        public string _dsPresCondArgsId { get; set; }
        [XmlIgnore]
        public string DsPresCondArgsId
        {
            get { if (string.IsNullOrEmpty(_dsPresCondArgsId)) { _dsPresCondArgsId = ""; } return _dsPresCondArgsId; }
        }
        [XmlAttribute("transient")]
        public string _transient { get; set; }
        [XmlIgnore]
        public bool Transient
        {
            // Only text that bool.TryParse accepts as true gives true. Missing or other text gives
            // false.
            get { bool result; if (!bool.TryParse(_transient, out result)) { return false; } return result; }
        }

        /// <summary>
        /// The copy is shallow, but every field is a string or a bool?, so no mutable state is
        /// shared with the original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
