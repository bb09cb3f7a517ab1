/*
 * Wraps XML nodes from configuration documents in comparable objects whose identity is one string
 * key, nodename, built from the element name and its formatted attributes, so that nodes from two
 * documents can be matched. The constructor formats every attribute and resolves translatable
 * descriptions. It then sorts the attribute strings with one of the string comparers below, chosen
 * by element type, and concatenates them through ConfigComparisonUtils. Equality and default
 * ordering use only that key. The node comparers instead order by single attribute values that
 * AttrPresente pulls back out of attrs. The lista classes pair a group name with a list of wrapped
 * nodes or raw XmlNodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Text.RegularExpressions;
using Cymemex.Common.ResourceLibrary.Translation;

/************* CLASE ConfigComparisonNode ***********
 * ** Para trabajar con los nodos Xml con los que necesitemos mas comodidad
 * 
 */
namespace ConfigComparison
{
    public class ConfigComparisonNode : IEquatable<ConfigComparisonNode>, IComparable<ConfigComparisonNode>
    {
        /// <summary>
        /// This pattern is checked against the finished key: a word, then id="..." and the start of
        /// desc="...", using letters, digits or underscores only. IsMatch accepts it anywhere in
        /// the key.
        /// </summary>
        public Regex regex = new Regex(@"[a-zA-Z0-9_]+ id=""[a-zA-Z0-9_]+"" desc=""[a-zA-Z0-9_]+", RegexOptions.IgnoreCase);
        /// <summary>
        /// The wrapped node. The constructor may rewrite its desc attribute in place, so the change
        /// is visible to anything else holding the same XmlDocument.
        /// </summary>
        public XmlNode scln;
        /// <summary>
        /// Formatted attribute strings from ConfigComparisonUtils.FormatoAttrs, one per attribute,
        /// in the order left by the type-specific sort.
        /// </summary>
        public List<string> attrs;
        /// <summary>
        /// Comparison key used by Equals and CompareTo. It starts as the element name and is then
        /// extended or replaced.
        /// </summary>
        public string nodename;
        public ConfigComparisonNode(XmlNode node)
        {
            scln = node;
            nodename = node.Name;
            attrs = new List<string>();
            int i = 0;
            bool esUnaTraduccion = false;
            string traduccion = string.Empty;

            XmlAttributeCollection xam = node.Attributes;

            if (xam != null)
            {
                for (i = 0; i < xam.Count; i++)
                {
                    // A desc whose value contains the marker in any letter case is treated as a
                    // lookup key for translated UI text.
                    if (xam[i].Name.Equals("desc") && xam[i].Value.ToUpper().Contains("TRL:"))
                    {
                        esUnaTraduccion = true;
                        traduccion = UITextLookupConverter.Traduccion(xam[i].Value.Replace("trl:", ""));
                        // The translated text is written back into the attribute, so both the
                        // formatted string added below and the XML node itself carry the
                        // translation rather than the key.
                        xam[i].Value = UITextLookupConverter.Traduccion(xam[i].Value.Replace("trl:", ""));
                    }

                    attrs.Add(ConfigComparisonUtils.FormatoAttrs(xam[i].Name, xam[i].Value));
                }

                // Setting elements outside the settings root named here, and Role elements, drop
                // the element name. Their key is rebuilt from the attributes alone with name
                // first, so only attribute content distinguishes them.
                if ((scln.Name.Equals("Setting") && !scln.ParentNode.Name.Equals("cymemex_Settings")) || scln.Name.Equals("Role"))
                {
                    attrs.Sort(new ORDBYabcNameValueDPF());
                    nodename = ConfigComparisonUtils.ConcatAttrsDPF(attrs);
                }
                else if (scln.Name.Equals("Attrib") || scln.Name.Equals("ComplexAttrib"))
                {
                    // Attribute strings are sorted alphabetically with desc= strings moved to the
                    // end, and the control-config concatenation is appended to the element name.
                    attrs.Sort(new ORDBYabcNOdesc());
                    nodename += ConfigComparisonUtils.ConcatenaAttrsCtrlConfig(attrs);
                }else if (scln.Name.Equals("BDA") || scln.Name.Equals("EnumVal") || scln.Name.Equals("DA"))
                {
                    // These element types keep attributes in document order, so the same
                    // attributes written in a different order give a different key.
                    nodename += ConfigComparisonUtils.ConcatenaAttrs(attrs);
                }
                else
                {
                    // Default case: strings are sorted alphabetically with desc= last, then
                    // appended to the element name. For example, strings starting id=, desc= and
                    // name= end up in the order id, name, desc.
                    attrs.Sort(new ORDBYabcNOdesc());
                    nodename += ConfigComparisonUtils.ConcatenaAttrs(attrs);
                }
            }
            else
            {
                // XmlNode.Attributes is null for non-element nodes such as text, so their value
                // becomes the key instead.
                nodename = node.Value;
            }

            // When a translated desc was found and the pattern matches, the key is replaced by the
            // translated text alone.
            if (esUnaTraduccion && regex.IsMatch(nodename))
            {
                nodename = traduccion;
            }
        }

        //Operadores de la interfaz implementada

        public bool Equals(ConfigComparisonNode other)
        {
            // Two wrappers are equal when their keys match, regardless of which XmlNode or
            // document they came from.
            if (other == null) return false;
            return (this.nodename.Equals(other.nodename));
        }

        public int CompareTo(ConfigComparisonNode compara)
        {
            // A null argument sorts first, so this instance counts as greater.
            if (compara == null) return 1;
            else return this.nodename.CompareTo(compara.nodename);
        }

        /// <summary>
        /// For each requested attribute name, in argument order, scans every formatted attribute
        /// with ConfigComparisonUtils.BuscaYExtraeAttr and joins the non-empty results with dots.
        /// If prefix yields "A" and inst yields "1", AttrPresente("prefix", "inst") returns "A.1".
        /// With no match the result is an empty string.
        /// </summary>
        public string AttrPresente(params string[] attrbuscados)
        {
            string attrretorno = "";
            string attrvalue = "";
            int i = 0;
            int j = 0;
            int cont1 = 0;

            for (i = 0; i < attrbuscados.Length; i++)
            {
                for (j = 0; j < this.attrs.Count; j++)
                {
                    attrvalue = ConfigComparisonUtils.BuscaYExtraeAttr(this.attrs[j], attrbuscados[i]);
                    if (attrvalue != "")
                    {
                        // The dot goes only between values, never before the first.
                        if (cont1 > 0) attrretorno += ".";
                        cont1++;
                        attrretorno += attrvalue;
                    }
                }
            }

            return attrretorno;
        }
    }

    /// <summary>
    /// Orders nodes by the numeric value of their inst attribute, so "9" precedes "10", unlike
    /// plain string order. Nodes lacking inst go after those that have it.
    /// </summary>
    public class ORDBYinst : IComparer<ConfigComparisonNode>
    {
        public int Compare(ConfigComparisonNode x, ConfigComparisonNode y)
        {
            string AttrX = x.AttrPresente("inst");
            string AttrY = y.AttrPresente("inst");

            if (AttrX != "" && AttrY != "")
            {
                // Both values must parse as integers, otherwise int.Parse throws a FormatException
                // out of the sort.
                return int.Parse(AttrX).CompareTo(int.Parse(AttrY));
            }
            else if (AttrX == "" && AttrY != "")
                return 1;
            else if (AttrY == "" && AttrX != "")
                return -1;

            return 0;
        }
    }

    /// <summary>
    /// Orders by prefix text first. For equal prefixes it orders by numeric inst with the same
    /// rules as ORDBYinst. Nodes without a prefix go after those with one.
    /// </summary>
    public class ORDBYprefix : IComparer<ConfigComparisonNode>
    {
        public int Compare(ConfigComparisonNode x, ConfigComparisonNode y)
        {
            string AttrPrefX = x.AttrPresente("prefix");
            string AttrPrefY = y.AttrPresente("prefix");

            string AttrInstX = x.AttrPresente("inst");
            string AttrInstY = y.AttrPresente("inst");

            if (AttrPrefX != "" && AttrPrefY != "")
            {
                if (AttrPrefX.CompareTo(AttrPrefY) == 0)
                {
                    if (AttrInstX != "" && AttrInstY != "")
                    {
                        return int.Parse(AttrInstX).CompareTo(int.Parse(AttrInstY));
                    }
                    else if (AttrInstX == "" && AttrInstY != "")
                        return 1;
                    else if (AttrInstY == "" && AttrInstX != "")
                        return -1;
                    return 0;
                }
                else
                    return AttrPrefX.CompareTo(AttrPrefY);
            }
            else if (AttrPrefX == "" && AttrPrefY != "")
                return 1;
            else if (AttrPrefY == "" && AttrPrefX != "")
                return -1;

            return 0;
        }
    }

    /// <summary>
    /// Delegates building the key to ConfigComparisonUtils.GetIdentifyAttributesForTag. The flag
    /// given at construction is forwarded on every comparison.
    /// </summary>
    public class ORDBYIdentifyAttributes : IComparer<ConfigComparisonNode>
    {
        public ORDBYIdentifyAttributes(bool cymemexIdentifiers)
        {
            this.cymemexIdentifiers = cymemexIdentifiers;
        }

        public int Compare(ConfigComparisonNode x, ConfigComparisonNode y)
        {
            var keyX = ConfigComparisonUtils.GetIdentifyAttributesForTag(x, cymemexIdentifiers);
            var keyY = ConfigComparisonUtils.GetIdentifyAttributesForTag(y, cymemexIdentifiers);
            return keyX.CompareTo(keyY);
        }

        private bool cymemexIdentifiers;
    }

    /// <summary>
    /// Orders by the text of the name attribute. A node whose name is missing is placed after one
    /// that has it.
    /// </summary>
    public class ORDBYname : IComparer<ConfigComparisonNode>
    {
        public int Compare(ConfigComparisonNode x, ConfigComparisonNode y)
        {
            string AttrX = x.AttrPresente("name");
            string AttrY = y.AttrPresente("name");

            if (AttrX != "" && AttrY != "")
            {
                return AttrX.CompareTo(AttrY);
            }
            else if (AttrX == "")
                return 1;
            else if (AttrY == "")
                return -1;

            return 0;
        }
    }

    /// <summary>
    /// Comparer for formatted attribute strings: a string beginning with name= sorts after the
    /// others, and the rest sort alphabetically.
    /// </summary>
    public class ORDBYabcNOname : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            if (x.StartsWith("name="))
            {
                return 1;
            }
            else if (y.StartsWith("name="))
            {
                return -1;
            }

            return Comparer<string>.Default.Compare(x, y);
        }
    }

    /// <summary>
    /// Applies the same scheme as ORDBYname to the id attribute, using the default string comparer.
    /// </summary>
    public class ORDBYid : IComparer<ConfigComparisonNode>
    {
        public int Compare(ConfigComparisonNode x, ConfigComparisonNode y)
        {
            string AttrX = x.AttrPresente("id");
            string AttrY = y.AttrPresente("id");

            if (AttrX != "" && AttrY != "")
            {
                return Comparer<string>.Default.Compare(AttrX, AttrY);
            }
            else if (AttrX == "")
                return 1;
            else if (AttrY == "")
                return -1;

            return 0;
        }
    }

    /// <summary>
    /// Works like ORDBYabcNOname but pushes desc= strings to the end. The constructor uses it so
    /// desc sits last in most keys.
    /// </summary>
    public class ORDBYabcNOdesc : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            if (x.StartsWith("desc="))
            {
                return 1;
            }
            else if (y.StartsWith("desc="))
            {
                return -1;
            }

            return Comparer<string>.Default.Compare(x, y);
        }
    }

    /// <summary>
    /// Uses the opposite placement: a name= string comes before other strings. It builds the
    /// Setting and Role keys.
    /// </summary>
    public class ORDBYabcNameValueDPF : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            if (x.StartsWith("name="))
            {
                return -1;
            }
            else if (y.StartsWith("name="))
            {
                return 1;
            }

            return Comparer<string>.Default.Compare(x, y);
        }
    }

    /// <summary>
    /// Group of wrapped nodes identified by grupo. Equality compares grupo, while ordering is
    /// delegated to ConfigComparisonUtils.Comparacion.
    /// </summary>
    public class listaLNnode : IEquatable<listaLNnode>, IComparable<listaLNnode>
    {
        public List<ConfigComparisonNode> lista;
        public string grupo;

        public listaLNnode(string g)
        {
            this.grupo = g;
            this.lista = new List<ConfigComparisonNode>();
        }

        public listaLNnode(string g, ConfigComparisonNode s)
        {
            this.grupo = g;
            this.lista = new List<ConfigComparisonNode>();
            this.lista.Add(s);
        }

        //Operadores de la interfaz implementada

        public bool Equals(listaLNnode other)
        {
            if (other == null) return false;
            return (this.grupo.Equals(other.grupo));
        }

        public int CompareTo(listaLNnode compara)
        {
            return ConfigComparisonUtils.Comparacion(this, compara);
        }
    }

    /// <summary>
    /// Group of wrapped nodes. Equals falls through to object.Equals, so two instances are equal
    /// only when they are the same object.
    /// </summary>
    public class listaCTRLnode : IEquatable<listaCTRLnode>, IComparable<listaCTRLnode>
    {
        public List<ConfigComparisonNode> lista;
        public string grupo;

        public listaCTRLnode(string g)
        {
            this.grupo = g;
            this.lista = new List<ConfigComparisonNode>();
        }

        public listaCTRLnode(string g, ConfigComparisonNode s)
        {
            this.grupo = g;
            this.lista = new List<ConfigComparisonNode>();
            this.lista.Add(s);
        }

        //Operadores de la interfaz implementada

        public bool Equals(listaCTRLnode other)
        {
            if (other == null) return false;
            return (base.Equals(other));
        }

        public int CompareTo(listaCTRLnode compara)
        {
            if (compara == null) return 1;
            else
                return -1;
        }
    }

    /// <summary>
    /// Holds raw XmlNodes rather than wrappers. The parameterless and node-only constructors leave
    /// grupo null.
    /// </summary>
    public class listaSublevelCTRLnode : IEquatable<listaSublevelCTRLnode>, IComparable<listaSublevelCTRLnode>
    {
        public List<XmlNode> lista;
        public string grupo;

        public listaSublevelCTRLnode(string g)
        {
            this.grupo = g;
            this.lista = new List<XmlNode>();
        }

        public listaSublevelCTRLnode()
        {
            this.lista = new List<XmlNode>();
        }

        public listaSublevelCTRLnode(XmlNode s)
        {
            this.lista = new List<XmlNode>();
            this.lista.Add(s);
        }

        public listaSublevelCTRLnode(string g, XmlNode s)
        {
            this.grupo = g;
            this.lista = new List<XmlNode>();
            this.lista.Add(s);
        }

        //Operadores de la interfaz implementada

        public bool Equals(listaSublevelCTRLnode other)
        {
            if (other == null) return false;
            return (base.Equals(other));
        }

        public int CompareTo(listaSublevelCTRLnode compara)
        {
            if (compara == null) return 1;
            else
                return -1;
        }
    }

    /// <summary>
    /// Group of wrapped nodes keyed by grupo for both equality and ordering.
    /// </summary>
    public class listaDOLNTnode : IEquatable<listaDOLNTnode>, IComparable<listaDOLNTnode>
    {
        public List<ConfigComparisonNode> lista;
        public string grupo;

        public listaDOLNTnode(string g)
        {
            this.grupo = g;
            this.lista = new List<ConfigComparisonNode>();
        }

        public listaDOLNTnode(string g, ConfigComparisonNode s)
        {
            this.grupo = g;
            this.lista = new List<ConfigComparisonNode>();
            this.lista.Add(s);
        }

        //Operadores de la interfaz implementada

        public bool Equals(listaDOLNTnode other)
        {
            if (other == null) return false;
            return (this.grupo.Equals(other.grupo));
        }

        public int CompareTo(listaDOLNTnode compara)
        {
            if (compara == null) return 1;
            else return this.grupo.CompareTo(compara.grupo);
        }
    }

    /// <summary>
    /// Same shape as listaCTRLnode: equality is object identity through object.Equals.
    /// </summary>
    public class listaconfigcomparenode : IEquatable<listaconfigcomparenode>, IComparable<listaconfigcomparenode>
    {
        public List<ConfigComparisonNode> lista;
        public string grupo;

        public listaconfigcomparenode(string g)
        {
            this.grupo = g;
            this.lista = new List<ConfigComparisonNode>();
        }

        public listaconfigcomparenode(string g, ConfigComparisonNode s)
        {
            this.grupo = g;
            this.lista = new List<ConfigComparisonNode>();
            this.lista.Add(s);
        }

        //Operadores de la interfaz implementada

        public bool Equals(listaconfigcomparenode other)
        {
            if (other == null) return false;
            return base.Equals(other);
        }

        public int CompareTo(listaconfigcomparenode compara)
        {
            if (compara == null) return 1;
            else
                return -1;
        }
    }
}
