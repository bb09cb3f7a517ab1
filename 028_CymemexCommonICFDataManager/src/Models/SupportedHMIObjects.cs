/*
 * Holds a mixed list of HMI object definitions and groups, read from and written to XML, while
 * presenting itself to DataUnit tree walks as a node with no children.
 */
using System.Collections;

using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace Cymemex.Common.ICFDataManager.Models
{
    using System;

    using Cymemex.Common.ResourceLibrary;
    [Serializable]
    public class SupportedHMIObjects : DataUnit
    {
        public SupportedHMIObjects()
        {
            this.hmiArrayElements = new ArrayList();
        }


        /// <summary>
        /// The XML element name decides the item type: "object" becomes HMIDataObjectDef and
        /// "objectgroup" becomes HMIDataObjectDefGroup.
        /// </summary>
        [XmlElement(typeof(HMIDataObjectDef), ElementName = "object")]
        [XmlElement(typeof(HMIDataObjectDefGroup), ElementName = "objectgroup")]
        public ArrayList hmiArrayElements;

        [XmlIgnore]
        public override System.Collections.ObjectModel.ObservableCollection<DataUnit> getAllChildren
        {
            get
            {
                // Each get builds a new empty collection, so items added to it never reach
                // hmiArrayElements.
                System.Collections.ObjectModel.ObservableCollection<DataUnit> llista = new System.Collections.ObjectModel.ObservableCollection<DataUnit>(Enumerable.Empty<DataUnit>());
                return llista;
            }
        }
    }
}
