using System;
using System.Xml.Serialization;

namespace Cymemex.Common.ICFDataManager.Models
{
    /// <summary>
    /// A corner of an FBD diagram (Straton "FBDcorner" element): a point where lines meet or
    /// split, referenced by the lines' idfrom/idto.
    /// </summary>
    [Serializable]
    public class FBDcorner
    {
        public FBDcorner()
        {

        }

        [XmlAttribute("id")]
        public string Id { get; set; }
        [XmlAttribute("dx")]
        public string Dx { get; set; }
        [XmlAttribute("dy")]
        public string Dy { get; set; }
        [XmlAttribute("style")]
        public string Style { get; set; }
    }
}
