using System;
using System.Xml.Serialization;
using Cymemex.Common.ICFDataManager.Interfaces;

namespace Cymemex.Common.ICFDataManager.Models
{
    /// <summary>
    /// An operation block of an FBD diagram (Straton "FBDbox" element). Its pins are numbered from
    /// 0, one grid row each, below the type row; a function block ("FB") has an extra row on top
    /// for its instance name.
    /// </summary>
    [Serializable]
    public class FBDbox : ILogicBox
    {
        /// <summary>
        /// Width in grid cells of every block.
        /// </summary>
        private const int BoxWidth = 4;

        public FBDbox()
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
        [XmlAttribute("nbi")]
        public string Nbi { get; set; }
        [XmlAttribute("nbo")]
        public string Nbo { get; set; }
        [XmlAttribute("style")]
        public string Style { get; set; }
        [XmlAttribute("kind")]
        public string Kind { get; set; }
        [XmlAttribute("type")]
        public string Type { get; set; }
        [XmlAttribute("inst")]
        public string Inst { get; set; }

        /// <summary>
        /// The height is the type row plus one row per pin of the longer side, plus the instance
        /// row of a function block. Style and Inst stay null.
        /// </summary>
        public FBDbox(int id, int dx, int dy, int nbi, int nbo, string kind, string type)
        {
            Id = id.ToString();
            Dx = dx.ToString();
            Dy = dy.ToString();
            Nbi = nbi.ToString();
            Nbo = nbo.ToString();
            Kind = kind;
            Type = type;
            Sx = BoxWidth.ToString();
            Sy = (1 + Math.Max(nbi, nbo) + (kind == "FB" ? 1 : 0)).ToString();
        }
    }
}
