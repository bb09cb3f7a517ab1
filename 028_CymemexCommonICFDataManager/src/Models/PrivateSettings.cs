using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Cymemex.Common.ICFDataManager.Models
{
    /// <summary>
    /// The "PrivateSettings" section of the protection settings: one line per private setting
    /// ("mmsPath,acronym,dataType,numTables,conversion...").
    /// </summary>
    [Serializable]
    public class PrivateSettings
    {
        [XmlElement("setting")]
        public List<string> settings { get; set; }
    }
}
