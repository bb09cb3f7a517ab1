using System;
using System.Xml.Serialization;
using Cymemex.Common.ICFDataManager.Interfaces;

namespace Cymemex.Common.ICFDataManager.Models
{
    /// <summary>
    /// A variable box of an FBD diagram (Straton "FBDvarbox" element): a symbol, either a variable
    /// name or a %...% reference into the IED model, wired to a block pin.
    /// </summary>
    [Serializable]
    public class FBDvarbox : ILogicBox
    {
        public FBDvarbox()
        {

        }

        [XmlAttribute("id")]
        public string Id { get; set; }
        [XmlAttribute("dx")]
        public string Dx { get; set; }
        [XmlAttribute("dy")]
        public string Dy { get; set; }
        [XmlAttribute("sx")]
        public string Sx { get; set; }
        [XmlAttribute("sy")]
        public string Sy { get; set; }
        [XmlAttribute("style")]
        public string Style { get; set; }
        [XmlAttribute("symbol")]
        public string Symbol { get; set; }

        /// <summary>
        /// Style stays null and so is not written out.
        /// </summary>
        public FBDvarbox(int id, int dx, int dy, int sx, int sy, string symbol)
        {
            Id = id.ToString();
            Dx = dx.ToString();
            Dy = dy.ToString();
            Sx = sx.ToString();
            Sy = sy.ToString();
            Symbol = symbol;
        }
    }
}
