/*
 * DOI builds a tag from a node's name attribute followed by its first child's p9:intId attribute,
 * each only when present. LN only declares properties. DO keeps name and type as a sorted
 * attribute list and bases both equality and ordering on name alone.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ConfigComparison
{
    public class DOI
    {
        public DOI(ConfigComparisonNode cfcmpNode)
        {
            tag = String.Empty;
            // The name attribute is read only when AttrPresente returns a non-empty result for it.
            if (!String.IsNullOrEmpty(cfcmpNode.AttrPresente(new String[] { "name" })))
            {
                tag += cfcmpNode.scln.Attributes["name"].Value;
            }
            if (cfcmpNode.scln.FirstChild.Attributes["p9:intId"] != null)
            {
                tag += cfcmpNode.scln.FirstChild.Attributes.GetNamedItem("p9:intId").Value;
            }
        }

        public string tag { get; set; }
    }

    public class LN
    {
        public string prefix { get; set; }
        public string lnClass { get; set; }
        public string inst { get; set; }
        public List<DOI> lDoi { get; set; }
        public TreeNode tnode { get; set; }

        public LN(TreeNode _tNode)
        {
        }
    }

    public class DO : IEquatable<DO>, IComparable<DO>
    {
        public ListAttr attrs;

        public DO(string _name, string _type)
        {
            this.attrs = new ListAttr();
            this.attrs.lista.Add(new Attr("name", _name));
            this.attrs.lista.Add(new Attr("type", _type));
            this.attrs.lista.Sort();
        }

        // IEquatable<T> implementation
        public bool Equals(DO other)
        {
            // Test for null
            if (other == null)
                return false;
            // Only name counts, so two DOs with the same name and different types are equal.
            return this.attrs.GetAttr("name").Equals(other.attrs.GetAttr("name"));
        }
        // IComparable<T> implementation
        public int CompareTo(DO compara)
        {
            if (compara == null)
                return 1;
            return this.attrs.GetAttr("name").CompareTo(compara.attrs.GetAttr("name"));
        }
    }
}
