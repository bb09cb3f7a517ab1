/*
 * Wraps one IED with an id attribute for XML serialization; it is not a DataUnit.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Cymemex.Common.ICFDataManager.Models
    {
    [Serializable]
    public class IEDWizard
    {
        [XmlAttribute("id")]
        public String id { get; set; }
        [XmlElement("IED")]
        public IED IED { get; set; }
   }
    }
