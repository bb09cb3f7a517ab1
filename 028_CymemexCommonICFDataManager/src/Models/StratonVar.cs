/*
 * Models a variable as XML: name, type and attr attributes plus any number of varinfo children,
 * each holding a type and data attribute pair.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Cymemex.Common.ICFDataManager.Models
{
    [Serializable]
    public class StratonVar
    {
        public StratonVar()
        {
        }
        /// <summary>
        /// Sets only name and type; Attr and VarInfos stay null until assigned.
        /// </summary>
        public StratonVar(string varName, string type)
        {
            VarName = varName;
            Type = type;
        }

        [XmlAttribute(AttributeName = "name")]
        public string VarName { get; set; }
        [XmlAttribute(AttributeName = "type")]
        public string Type { get; set; }
        [XmlAttribute(AttributeName = "attr")]
        public string Attr { get; set; }

        /// <summary>
        /// Each varinfo element sits directly under the variable element and maps to one list
        /// entry.
        /// </summary>
        [XmlElement(ElementName = "varinfo")]
        public List<Varinfo> VarInfos { get; set; }
    }
    [Serializable]
    public class Varinfo
    {
        [XmlAttribute(AttributeName = "type")]
        public string type { get; set; }
        [XmlAttribute(AttributeName = "data")]
        public string data { get; set; }

        public Varinfo()
        {
        }
    }
}
