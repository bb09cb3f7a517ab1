/*
 * Holds one logical node type, keyed by id, with its class and a list of dos. Equality and
 * ordering use id only, and Print builds a numbered text listing for debugging.
 */
using System;
using System.Collections.Generic;

namespace ConfigComparison
{
    public class LNodeType : IEquatable<LNodeType>, IComparable<LNodeType>
    {
        public string id = "";
        public string lnClass = "";
        public List<DO> dos;
        
        public LNodeType(string _id, string _lnClass)
        {
            id = _id;
            lnClass = _lnClass;
            dos = new List<DO>();
        }

        //Operadores de la interfaz implementada

        public bool Equals(LNodeType other)
        {
            if (other == null) return false;
            return (this.id.Equals(other.id));
        }

        public int CompareTo(LNodeType compara)
        {
            if (compara == null) return 1;
            else return this.id.CompareTo(compara.id);
        }

        /// <summary>
        /// Sorts dos and each element's attrs.lista in place, so calling Print reorders the stored
        /// data. Each line number is right-aligned to three characters, so 1 becomes "[  1]".
        /// </summary>
        public string Print()
        {
            string strdebug = "LNodeType: " + this.id + "\r\n";
            this.dos.Sort();
            int doNum = 1;
            foreach (DO _do in this.dos)
            {
                _do.attrs.lista.Sort();
                strdebug += "\t[" + String.Format("{0,3}", doNum.ToString()) + "]DO: " + _do.attrs.GetLista() + "\r\n";
                doNum += 1;
            }

            return strdebug;
        }
    }
}
