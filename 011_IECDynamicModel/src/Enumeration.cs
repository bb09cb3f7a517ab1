/*
 * Maps Enumerations, their Enumeration entries and each entry's Literal values. A literal's
 * numeric value is kept as text and exposed as a nullable integer. The deprecated flag reads false
 * unless its text parses as true.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace IECDynamicModel
{
    [Serializable]
    public class Enumerations
    {
        [XmlElement("Enumeration")]
        public List<Enumeration> Enumeration { get; set; }
    }

    [Serializable]
    public class Enumeration
    {
        [XmlAttribute("name")]
        public string Name { get; set; }
        [XmlAttribute("titleID")]
        public string TitleId { get; set; }
        [XmlElement("Literal")]
        public List<Literal> Literal { get; set; }
    }

    [Serializable]
    public class Literal
    {
        [XmlAttribute("name")]
        public string Name { get; set; }
        [XmlAttribute("literalVal")]
        public string _literalVal { get; set; }
        [XmlIgnore]
        public int? LiteralVal
        {
            // A missing literalVal gives null, and "3" gives 3. Non-integer text makes int.Parse
            // throw on read.
            get { if (string.IsNullOrEmpty(_literalVal)) { return null; } return int.Parse(_literalVal);}
            // A nullable int with no value converts to "", so assigning null reads back as null.
            // Assigning 7 stores "7".
            set { _literalVal = value.ToString(); }
        } 
        [XmlAttribute("deprecated")]
        public string _deprecated { get; set; }
        [XmlIgnore]
        public bool Deprecated
        {
            get { bool result; if (!bool.TryParse(_deprecated, out result)) { return false; } return result; }
        }
        [XmlAttribute("descID")]
        public string _descId { get; set; }
        [XmlIgnore]
        public string DescId
        {
            get { if (string.IsNullOrEmpty(_descId)) { _descId = ""; } return _descId; }
        }
    }

}
