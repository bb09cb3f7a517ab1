/*
 * Holds two path strings, one for an item IED and one for a virtual IED, serialized as the
 * routeItemIED and routeVirtualIED elements. It is not a DataUnit and has no children.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Cymemex.Common.ICFDataManager.Models
    {
    [Serializable]
    public class EditComsDef
    {
        [XmlElement(typeof(String), ElementName = "routeItemIED")]
        public String itemIEDZPath;

        [XmlElement(typeof(String), ElementName = "routeVirtualIED")]
        public String virtualIEDZPath;
   }
    }
