/*
 * Describes a function block diagram for XmlSerializer. sourceFBD holds the cell size and one
 * mixed list of diagram items, and the item classes store their geometry and links as string
 * attributes. Constructors taking ints convert them to text, so the XML keeps plain string values.
 * FBDline joins two items by id and pin, and its Negated property turns the stored negate text
 * into a boolean.
 */
using System;
using Cymemex.Common.ICFDataManager.Interfaces;
using System.Xml.Serialization;
using System.Collections;

namespace Cymemex.Common.ICFDataManager.Models
{
    [Serializable]
    public class sourceFBD
    {
        [XmlAttribute("sxcell")]
        public string SxCell { get; set; }
        [XmlAttribute("sycell")]
        public string SyCell { get; set; }
        /// <summary>
        /// These six attributes let the untyped ArrayList round-trip. Each item is written under
        /// the element name for its runtime type, and on reading, the element name picks which
        /// class to create.
        /// </summary>
        [XmlElement(typeof(FBDbox), ElementName = "FBDbox")]
        [XmlElement(typeof(FBDvarbox), ElementName = "FBDvarbox")]
        [XmlElement(typeof(FBDline), ElementName = "FBDline")]
        [XmlElement(typeof(FBDcorner), ElementName = "FBDcorner")]
        [XmlElement(typeof(FBDcomment), ElementName = "FBDcomment")]
        [XmlElement(typeof(FBDlabel), ElementName = "FBDlabel")]
        public ArrayList FBDList { get; set; }

        /// <summary>
        /// Defaults the cell size to 16 by 16 and starts with an empty list, so items can be added
        /// at once.
        /// </summary>
        public sourceFBD()
        {
            SxCell = "16";
            SyCell = "16";
            FBDList = new ArrayList();
        }

    }
    [Serializable]
    public class FBDline
    {
        [XmlAttribute("id")]
        public string Id { get; set; }
        [XmlAttribute("negate")]
        public string Negate { get; set; }
        [XmlAttribute("idfrom")]
        public string IdFrom { get; set; }
        [XmlAttribute("idto")]
        public string IdTo { get; set; }
        [XmlAttribute("pinfrom")]
        public string PInFrom { get; set; }
        [XmlAttribute("pinto")]
        public string PInto { get; set; }
        [XmlAttribute("cutx")]
        public string Cutx { get; set; }
        [XmlAttribute("cuty")]
        public string Cuty { get; set; }

        /// <summary>
        /// Only the exact text "1" reads as true; any other value, including null, reads as false.
        /// Setting the property writes "1" or "0".
        /// </summary>
        [XmlIgnore]
        public bool Negated { get { return Negate == "1" ? true : false; } set { Negate = value ? "1" : "0"; } }

        public FBDline()
        {

        }
        public FBDline(bool negated, string idFrom, string idTo, string pInFrom, string pInTo)
        {
            Negated = negated;
            IdFrom = idFrom;
            IdTo = idTo;
            PInFrom = pInFrom;
            PInto = pInTo;
            // Cutx grows with the target pin: pin 3 gives 10 + 3*2 = 16. pInTo must parse as an
            // int, or int.Parse throws.
            Cutx = (10 + (int.Parse(pInTo) * 2)).ToString();
            Cuty = "50";
        }
    }
    [Serializable]
    public class FBDcomment: ILogicBox
    {
        /// <summary>
        /// The comment text is written as the element's text content rather than as an attribute.
        /// </summary>
        [XmlText]
        public string Value;

        public FBDcomment()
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
        public FBDcomment(int id, int dx, int dy, int sx, int sy)
        {
            Id = id.ToString();
            Dx = dx.ToString();
            Dy = dy.ToString();
            Sx = sx.ToString();
            Sy = sy.ToString();
        }

    }
    [Serializable]
    public class FBDlabel : ILogicBox
    {
        public FBDlabel()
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
        [XmlAttribute("label")]
        public string Label { get; set; }
        [XmlAttribute("style")]
        public string Style { get; set; }

        public FBDlabel(int id, int dx, int dy, int sx, int sy,string label)
        {
            Id = id.ToString();
            Dx = dx.ToString();
            Dy = dy.ToString();
            Sx = sx.ToString();
            Sy = sy.ToString();
            Label = label;
        }
    }
}
