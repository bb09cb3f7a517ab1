/*
 * Maps one XML configuration section onto five child elements for XmlSerializer. Through the
 * DataUnit getAllChildren override, it exposes only some of them as children, in a new collection
 * built on every read.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Cymemex.Common.ICFDataManager.Models
{
    [Serializable]
    public class IEC61850Config : DataUnit
    {
        [XmlElement("DynamicModellingInfo")]
        public DynamicModellingInfo DynamicModellingInfo { get; set; }

        [XmlElement("CDCS")]
        public CDCS CDCS { get; set; }

        [XmlElement("PredefinedDOIs")]
        public PredefDOIs PredefinedDOIs { get; set; }

        [XmlElement("UserDOIs")]
        public UserDOIS UserDOIs { get; set; }

        [XmlElement("MappingSettings")]
        public MappingSettings MappingSettings { get; set; }

        [XmlIgnore]
        public override ObservableCollection<DataUnit> getAllChildren
        {
            get
            {
                // UserDOIs is always added, even when null, and MappingSettings only when set. The
                // other three elements never appear among the children.
                var datas = new ObservableCollection<DataUnit> { UserDOIs };
                if (MappingSettings != null)
                    datas.Add(MappingSettings);
                return datas;
            }
        }
    }
}
