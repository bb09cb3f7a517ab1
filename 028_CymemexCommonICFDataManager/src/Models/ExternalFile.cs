using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Cymemex.Common.ICFDataManager.Models
{
    /// <summary>
    /// The "ExternalFile" section of the protection settings: the settings exchange file it names
    /// and its lines ("mmsPath,acronym,numTables,conversion...").
    /// </summary>
    [Serializable]
    public class ExternalFile
    {
        [XmlAttribute("name")]
        public string name { get; set; }

        [XmlElement("line")]
        public List<string> lines { get; set; }
    }
}
