using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;
using System.Xml.Serialization;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.ExtensionMethods;

namespace Cymemex.Common.ICFDataManager.Models
{
    /// <summary>
    /// A class that holds the curennt values of mapping scheme for a given SCD file
    /// </summary>
    [Serializable]
    public class MappingSettings : DataUnit
    {
        [XmlElement]
        public List<MappingSetting> Setting { get; set; }

        [XmlIgnore]
        public override ObservableCollection<DataUnit> getAllChildren
        {
            get
            {
                // A null Setting list makes the collection constructor throw.
                return new ObservableCollection<DataUnit>(this.Setting);
            }
        }
    }

    public class MappingSetting : Attrib
    {

    }
}
