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
        /// Class of the variable the box names: "CMD" for a command variable (a reference into the
        /// digital or analogue commands resource), "VAR" for any other.
        /// </summary>
        [XmlIgnore]
        public string Clas
        {
            get
            {
                return Symbol != null && (Symbol.StartsWith(ProgLogicOperators.digCmdVars) || Symbol.StartsWith(ProgLogicOperators.analogCmdVars)) ? "CMD" : "VAR";
            }
        }

        /// <summary>
        /// The reference (or local variable name) the box stands for.
        /// </summary>
        [XmlIgnore]
        public string RefId
        {
            get { return Symbol; }
        }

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
