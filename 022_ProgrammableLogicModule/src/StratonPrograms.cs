using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ProgrammableLogicModule
{
    /// <summary>
    /// The "programs" element of a K5 project: its program units.
    /// </summary>
    [Serializable]
    public class StratonPrograms
    {
        [XmlElement(ElementName = "pou")]
        public List<Pou> Pous { get; set; }
    }
}
