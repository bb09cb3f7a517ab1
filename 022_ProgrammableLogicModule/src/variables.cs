using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ProgrammableLogicModule
{
    /// <summary>
    /// The "variables" element of a K5 project: its groups of variables.
    /// </summary>
    [Serializable]
    public class variables
    {
        [XmlElement(ElementName = "vargroup")]
        public List<VarGroup> VarGroups { get; set; }
    }
}
