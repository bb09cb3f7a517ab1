/*
 * Pairs a node of the first tree with an optional node of the second, tracks whether that pair was
 * found on both sides, and prints the pair as text plus index paths.
 */
using System.Windows.Forms;
using System;

namespace ConfigComparison
{
    public class Difference
    {
        public enum tipoDiff { NoProcesado, ExisteLocal, ExisteAmbos };
        public tipoDiff tipo;

        public TreeNode tn1;
        public TreeNode tn2;

        public Difference(TreeNode t1, TreeNode t2 = null)
        {
            tn1 = t1;
            tn2 = t2;
            tipo = tipoDiff.NoProcesado;
        }
        /// <summary>
        /// Each node's path lists its own index, then each ancestor's up to the root, three digits
        /// apiece; a node at index 2 under a parent at index 0 under a root at index 5 gives "text
        /// -002-000-005".
        /// </summary>
        public string PrintDiffIndexNodo()
        {
            string codigo;
            TreeNode t;
            codigo = tn1.Text + " -" + tn1.Index.ToString("000");
            t = tn1.Parent;
            while (t != null)
            {
                codigo += "-" + t.Index.ToString("000");
                t = t.Parent;
            }
            codigo += " / ";
            if (tn2 != null)
            {
                codigo += tn2.Text + " -" + tn2.Index.ToString("000");
                t = tn2.Parent;
                while (t != null)
                {
                    codigo += "-" + t.Index.ToString("000");
                    t = t.Parent;
                }
            }
            // En este caso, comprueba si el texto de uno es parte del otro...
            if (tn2 != null && this.Diff1en2())
            {
                codigo += "---> UNO EN OTRO";
            }

            return codigo;
        }
        public string PrintSolo()
        {
            string codigo;
            TreeNode t;
            codigo = tn1.Text + " -" + tn1.Index.ToString("000");
            t = tn1.Parent;
            while (t != null)
            {
                codigo += "-" + t.Index.ToString("000");
                t = t.Parent;
            }
            return codigo;
        }
        /// <summary>
        /// Needs both nodes set, and searches for each text inside the other with ordinal substring
        /// search, so an empty text on either side always gives true.
        /// </summary>
        public bool Diff1en2()
        {
            if (tn1.Text.Contains(tn2.Text) || tn2.Text.Contains(tn1.Text))
                return true;
            return false;
        }
    }
}
