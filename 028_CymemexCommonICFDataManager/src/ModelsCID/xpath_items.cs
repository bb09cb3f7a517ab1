/*
 * Holds the parts of a path to one attribute as a value type, and renders them either as a short
 * joined name or as a full key=value string.
 */
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Windows.Controls;

namespace Cymemex.Common.ICFDataManager.ModelsCID
{
    public struct xpath_items
    {
        public string LDEVICE;
        public string prefix;
        public string lnClass;
        public string Instance;
        public string DOI;
        public List<string> SDIs;
        public string DAI;

        public string ToStringBarra()
        {
            // Leaves out LDEVICE, SDIs and DAI, so "XCBR", "1" and "Pos" with an empty prefix give
            // "XCBR1.Pos".
            return prefix + lnClass + Instance + "." + DOI;
        }

        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("LDEVICE=" + LDEVICE + ";");
            sb.Append("prefix=" + prefix + ";");
            sb.Append("lnClass=" + lnClass + ";");
            sb.Append("Instance=" + Instance + ";");
            sb.Append("DOI=" + DOI + ";");

            sb.Append("(SDIs=");
            // A null SDIs list prints as empty parentheses.
            if (SDIs != null)
            {
                foreach (var item in SDIs)
                {
                    // Every item gets a trailing comma, so "a" and "b" print as "(SDIs=a,b,)".
                    sb.Append(item + ",");
                }
            }
            sb.Append(")");
            sb.Append("DAI=" + DAI + ";");

            return sb.ToString();
        }


    }
}
