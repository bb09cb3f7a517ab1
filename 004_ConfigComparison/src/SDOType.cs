/*
 * Model types for data object types: a DOType has an id, a list of DA entries and a list of SDO
 * entries, and each entry keeps its fields as a sorted attribute list. DA and SDO compare and
 * order by their name attribute alone, and DOType by id, so sorting and equality ignore the other
 * attributes. Print relies on that order to produce a numbered listing.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Xml.Serialization;

using System.Windows;

namespace ConfigComparison
{
    public class SDO : IEquatable<SDO>, IComparable<SDO>
    {
        public ListAttr attrs;

        public SDO(string _name, string _type) 
        {
            attrs = new ListAttr();
            attrs.lista.Add(new Attr("name", _name));
            attrs.lista.Add(new Attr("type", _type));
            attrs.lista.Sort();
        }
        /// <summary>
        /// Only the name attribute decides equality, so SDOs that differ only in type count as
        /// equal.
        /// </summary>
        public bool Equals(SDO other)
        {
            if (other == null)
                return false;
            return (attrs.GetAttr("name").Equals(other.attrs.GetAttr("name")));
        }
        public int CompareTo(SDO compara)
        {
            // A null value means that this object is greater.
            if (compara == null)
                return 1;
            return (attrs.GetAttr("name").CompareTo(compara.attrs.GetAttr("name")));
        }
    }
    public class DA : IEquatable<DA>, IComparable<DA>
    {
        public ListAttr attrs;

        public DA(string _name, string _bType, string _type)
        {
            attrs = new ListAttr();
            attrs.lista.Add(new Attr("name", _name));
            attrs.lista.Add(new Attr("bType", _bType));
            attrs.lista.Add(new Attr("type", _type));
            attrs.lista.Sort();
        }
        /// <summary>
        /// Same rule as SDO: the name alone decides, so DAs that differ only in bType or type are
        /// equal.
        /// </summary>
        public bool Equals(DA other)
        {
            if (other == null)
                return false;
            return (attrs.GetAttr("name").Equals(other.attrs.GetAttr("name")));
        }
        public int CompareTo(DA compara)
        {
            // A null value means that this object is greater.
            if (compara == null)
                return 1;
            return (attrs.GetAttr("name").CompareTo(compara.attrs.GetAttr("name")));
        }
    }
    public class DOType : IEquatable<DOType>, IComparable<DOType>
    {
        public string id;
        public List<DA> das;
        public List<SDO> sdos;
        public DOType(string _id)
        {
            id = _id;
            das = new List<DA>();
            sdos = new List<SDO>();
        }
        /// <summary>
        /// Identity is the id string alone, and the DA and SDO lists play no part.
        /// </summary>
        public bool Equals(DOType other)
        {
            if (other == null)
                return false;
            return id.Equals(other.id);
        }
        public int CompareTo(DOType compara)
        {
            // A null value means that this object is greater.
            if (compara == null)
                return 1;
            else
                return id.CompareTo(compara.id);
        }
        /// <summary>
        /// Sorts das and sdos in place, then numbers both with one running counter; two DAs and one
        /// SDO print as [ 1] and [ 2] DA lines followed by a [ 3] SDO line, each ending in CRLF.
        /// </summary>
        public string Print()
        {
            string texto = "DOType: " + id + "\r\n";
            das.Sort();
            int n = 1;
            foreach (DA da in das)
            {
                da.attrs.lista.Sort();
                texto += "\t[" + n.ToString().PadLeft(2) + "]DA: " + da.attrs.GetLista() + "\r\n";
                n++;
            }
            sdos.Sort();
            foreach (SDO sdo in sdos)
            {
                sdo.attrs.lista.Sort();
                texto += "\t[" + n.ToString().PadLeft(2) + "]SDO: " + sdo.attrs.GetLista() + "\r\n";
                n++;
            }
            return texto;
        }
    }
}
