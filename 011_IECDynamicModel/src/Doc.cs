using System;
using System.Xml.Serialization;

namespace IECDynamicModel
{
    /// <summary>
    /// One documentation text of an NSDoc file, found by the id that title and description IDs
    /// name.
    /// </summary>
    [Serializable]
    public class Doc
    {
        [XmlAttribute("id")]
        public string Id { get; set; }
        [XmlText]
        public string InnerText { get; set; }
    }
}
