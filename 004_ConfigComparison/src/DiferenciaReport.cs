/*
 * Holds one attribute comparison result: an element name, its differing attributes, and the tree
 * nodes from each side that share that exact difference.
 */
using System.Windows.Forms;
using System.Collections.Generic;
using System.Xml.Serialization;

using System.Windows;

namespace ConfigComparison
{
    /// <summary>
    /// An empty val1 or val2 marks the attribute as absent on that side.
    /// </summary>
    public class RepAttr
    {
        public string attr, val1, val2;
        public RepAttr(string a, string v1, string v2)
        {
            attr = a;
            val1 = v1;
            val2 = v2;
        }
    }
    public class ReportDiferencia
    {
        public string elem;
        public List<RepAttr> attrs;
        public List<TreeNode> tn1s, tn2s;
        public ReportDiferencia(string _elem)
        {
            elem = _elem;
            attrs = new List<RepAttr>();
            tn1s = new List<TreeNode>();
            tn2s = new List<TreeNode>();
        }
    }
}
