/*
 * Model types for data attribute types: a DAType has an id and a list of BDA entries, and each BDA
 * keeps name, bType and type as a sorted attribute list. Each type compares and orders by a single
 * key, the id or the name attribute, so List.Sort and Contains ignore the other fields. Print uses
 * that order to emit a numbered text listing.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Xml.Serialization;

using System.Windows;



namespace ConfigComparison
{
    public class BDA : IEquatable<BDA>, IComparable<BDA>
    {
        public ListAttr attrs;
        public BDA(string _name, string _bType, string _type)
        {
            attrs = new ListAttr();
            attrs.lista.Add(new Attr("name", _name));
            attrs.lista.Add(new Attr("bType", _bType));
            attrs.lista.Add(new Attr("type", _type));
            attrs.lista.Sort();
        }
        /// <summary>
        /// Only the name attribute decides equality, so two BDAs with the same name but a different
        /// bType or type count as equal.
        /// </summary>
        public bool Equals(BDA other)
        {
            if (other == null)
                return false;
            return (attrs.GetAttr("name").Equals(other.attrs.GetAttr("name")));
        }
        public int CompareTo(BDA compara)
        {
            // A null value means that this object is greater.
            if (compara == null)
                return 1;
            return (attrs.GetAttr("name").CompareTo(compara.attrs.GetAttr("name")));
        }
    }
    public class DAType : IEquatable<DAType>, IComparable<DAType>
    {
        public string id;
        public List<BDA> bdas;
        public DAType(string _id)
        {
            id = _id;
            bdas = new List<BDA>();
        }
        public bool Equals(DAType other)
        {
            if (other == null)
                return false;
            return id.Equals(other.id);
        }
        public int CompareTo(DAType compara)
        {
            // A null value means that this object is greater.
            if (compara == null)
                return 1;
            else
                return id.CompareTo(compara.id);
        }
        /// <summary>
        /// Linear search that returns the first BDA whose name attribute equals _name, or null.
        /// </summary>
        public BDA BuscaBDA(string _name)
        {
            BDA bda = null;
            foreach (BDA _bda in bdas)
            {
                if(_bda.attrs.GetAttr("name").Equals(_name))
                {
                    bda = _bda; 
                    break;
                }
            }
            return bda;
        }
        /// <summary>
        /// Sorts bdas and each attribute list in place before printing, so the caller's order
        /// changes; indexes are padded to two characters, giving lines such as "\t[ 3]BDA: ..."
        /// ending in CRLF.
        /// </summary>
        public string Print()
        {
            string texto = "DAType: " + id + "\r\n";
            bdas.Sort();
            int n = 1;
            foreach (BDA bda in bdas)
            {
                bda.attrs.lista.Sort();
                texto += "\t[" + n.ToString().PadLeft(2) + "]BDA: " + bda.attrs.GetLista() + "\r\n";
                n++;
            }
            return texto;
        }
    }
}
