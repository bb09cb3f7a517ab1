/*
 * Serializes an external file reference and private settings, but reports no children to the
 * DataUnit tree.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Cymemex.Common.ICFDataManager.Models
{
    [Serializable]
    public class ProtectionSettings : DataUnit
    {
        [XmlElement("ExternalFile")]
        public ExternalFile externalFile { get; set; }

        [XmlElement("PrivateSettings")]
        public PrivateSettings privateSettings { get; set; }

        [XmlIgnore]
        public override ObservableCollection<DataUnit> getAllChildren 
        { 
            // Returns a fresh empty collection on each read, so adding to it changes nothing.
            get {return new ObservableCollection<DataUnit>();} 
        }
    }
}
