/*
 * Describes one operation for XmlSerializer: a condition attribute plus repeated Elem elements,
 * each carrying an objRef attribute.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Cymemex.Common.ICFDataManager.Models
{
    [Serializable]
    public class Operation
    {
        [XmlAttribute("condition")]
        public string Condition { get; set; }
        /// <summary>
        /// Each Elem child becomes one list entry, with no wrapper element around them.
        /// </summary>
        [XmlElement("Elem")]
        public List<Element> Elements { get; set; }
        public Operation()
        {
        }
        [Serializable]
        public class Element
        {
            [XmlAttribute("objRef")]
            public string ObjRef { get; set; }
            public Element()
            {
            }
        }
    }
}
