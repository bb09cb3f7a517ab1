/*
 * Holds enumeration definitions: each EnumType has an id and a list of ord/value pairs. Values
 * compare and sort by ord and types by id, which is what List.Contains and Sort rely on in
 * EnumeratedText. Lookups are linear scans in both directions, ord to value and value to ord.
 */
using System;
using System.Collections.Generic;
using System.Xml.XPath;

namespace ConfigComparison
{
    public class EnumVal : IEquatable<EnumVal>, IComparable<EnumVal>
    {
        public int ord;
        public string value = "";

        public EnumVal(int _ord, string _value)
        {
            this.ord = _ord;
            this.value = _value;
        }

        // IEquatable<T> implementation
        public bool Equals(EnumVal other)
        {
            // Test for null
            if (other == null)
                return false;
            // Two EnumVals with the same ord are equal even when their texts differ.
            return this.ord.Equals(other.ord);
        }
        // IComparable<T> implementation
        public int CompareTo(EnumVal compara)
        {
            if (compara == null)
                return 1;
            return this.ord.CompareTo(compara.ord);
        }
    }

    public class EnumType : IEquatable<EnumType>, IComparable<EnumType>
    {
        public string id;
        public List<EnumVal> valores;

        public EnumType(string _id)
        {
            this.id = _id;
            this.valores = new List<EnumVal>();
        }

        // IEquatable<T> implementation
        public bool Equals(EnumType other)
        {
            // Test for null
            if (other == null)
                return false;
            return this.id.Equals(other.id);
        }
        // IComparable<T> implementation
        public int CompareTo(EnumType compara)
        {
            if (compara == null)
                return 1;
            return this.id.CompareTo(compara.id);
        }

        public string GetValueFromOrd(int _ord)
        {
            // Returns "" when no value has that ord; if several share an ord, the first in list
            // order wins.
            string sval = "";
            foreach (EnumVal val in this.valores)
            {
                if (val.ord == _ord)
                {
                    sval = val.value;
                    break;
                }
            }
            return sval;
        }

        public string GetValueFromOrd(string _sord)
        {
            // Throws when the text is not an integer; AsignaValorDeOrdEnum catches this and treats
            // it as no conversion.
            string sval = "";
            int _ord = int.Parse(_sord);
            foreach (EnumVal val in this.valores)
            {
                if (val.ord == _ord)
                {
                    sval = val.value;
                    break;
                }
            }
            return sval;
        }

        public bool IsValue(string _val)
        {
            bool result = false;
            foreach (EnumVal val in this.valores)
            {
                if (val.value == _val)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        public int GetOrdFromValue(string _val)
        {
            // -9999 is returned when no value has that text.
            int result = -9999;
            foreach (EnumVal val in this.valores)
            {
                if (val.value == _val)
                {
                    result = val.ord;
                    break;
                }
            }
            return result;
        }

        public string Print()
        {
            // Sorts valores in place by ord before listing, so calling Print also reorders the
            // list.
            string Texto = "EnumType: " + this.id + "\r\n";
            this.valores.Sort();
            int nval = 1;
            foreach (EnumVal enumval in this.valores)
            {
                Texto += "\t[" + string.Format("{0,2}", nval.ToString()) + "]EnumVal: ";
                Texto += string.Format("{0,3}", enumval.ord.ToString()) + ": '" + enumval.value + "'\r\n";
                nval++;
            }
            return Texto;
        }
    }
}
