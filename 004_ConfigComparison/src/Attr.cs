/*
 * Stores name/value attribute pairs and a list of them that can be searched by name or rendered as
 * one padded text line. Equality and ordering of attributes look only at the name, so pairs with
 * different values still compare as equal.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace ConfigComparison
{
    public class Attr : IEquatable<Attr>, IComparable<Attr>
    {
        #region instance fields
        public string name;
        public string value;

        #endregion
        #region constructor
        public Attr(string _name, string _value)
        {
            name = _name;
            value = _value;
        }
        #endregion
        #region instance methods
        public bool Equals(Attr other)
        {
            if (other == null)
                return false;
            return (name.Equals(other.name));
        }
        public int CompareTo(Attr compara)
        {
            // A null argument sorts before any attribute.
            if (compara == null) return 1;

            else
                return this.name.CompareTo(compara.name);
        }
        #endregion
    }
    public class ListAttr
    {
        #region instance fields
        public List<Attr> lista;
        #endregion
        #region constructor
        public ListAttr()
        {
            lista = new List<Attr>();
        }
        #endregion
        #region instance methods
        /// <summary>
        /// Returns the value of the first entry whose name matches exactly, or an empty string when
        /// none matches, so a missing name and an empty value look the same.
        /// </summary>
        public string GetAttr(string nameattr)
        {
            string ret = "";
            foreach (Attr obj in lista)
            {
                if (obj.name == nameattr)
                {
                    ret = obj.value;
                    break;
                }
            }

            return ret;
        }

        public string GetLista()
        {
            string ret = "";
            foreach (Attr obj in lista)
            {
                // Each name is right-aligned in 10 characters and its quoted value left-aligned in
                // 20, with no separator between entries; for example, name "id" with value "7"
                // gives 8 spaces, "id=", then "'7'" and 17 spaces.
                ret += String.Format("{0,10}", obj.name) + "=" + String.Format("{0,-20}", "'" + obj.value + "'");
            }

            return ret;
        }
        #endregion
    }
}
