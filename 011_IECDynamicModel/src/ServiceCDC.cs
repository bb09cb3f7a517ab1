using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace IECDynamicModel
{
    /// <summary>
    /// The service data attributes a service namespace adds to the CDC named in its cdc attribute.
    /// NotSupported and MustExists are filled from the device configuration, never from the file.
    /// </summary>
    [Serializable]
    public class ServiceCDC
    {
        [XmlAttribute("cdc")]
        public string cdc { get; set; }
        [XmlIgnore]
        public List<string> NotSupported { get; set; }
        [XmlIgnore]
        public List<string> MustExists { get; set; }
        [XmlElement("ServiceDataAttribute")]
        public List<ServiceDataAttribute> ServiceDataAttribute { get; set; }

        public ServiceCDC()
        {
            NotSupported = new List<string>();
            MustExists = new List<string>();
        }
    }
}
