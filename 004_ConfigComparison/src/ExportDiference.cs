/*
 * Records one difference between two tree nodes from the compared files, with its class and a
 * level taken from the first node's path. The static helpers read
 * ConfigComparisonMainWindow.ExportDiffList to filter it by class and level, to check whether a
 * pair is already recorded in either order, and to give a heading for each class.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ConfigComparison
{
    /// <summary>
    /// Nos almacenará los nodos de cada cid con sus diferencias encontradas
    /// </summary>
    public class ExportDiference
    {
        public enum DiffClasses { DataDifference, ExclusiveData, MissingData };

        public TreeNode trA = null;
        public TreeNode trB = null;
        public DiffClasses Diff = DiffClasses.DataDifference;
        public string Flevel = "";

        public ExportDiference(TreeNode t1, TreeNode t2, DiffClasses dif)
        {
            this.trA = t1;
            this.trB = t2;
            this.Diff = dif;
            // Flevel is the text of the first node's FullPath before its first space, with colons
            // removed; "A: B" gives "A". It stays "" when the path has no space.
            int indx = t1.FullPath.IndexOf(' ');
            if (indx != -1)
            {
                this.Flevel = t1.FullPath.Substring(0, indx);
                this.Flevel = this.Flevel.Replace(":", "");
            }
        }
        public string Print()
        {
            return this.trA.FullPath + " <--> " + this.trB.FullPath;
        }
        // --- static ---
        public static List<ExportDiference> FilterListExportDiff(DiffClasses _dif, string _flevel)
        {
            List<ExportDiference> ListResult = new List<ExportDiference>();

            foreach (ExportDiference difactiv in ConfigComparisonMainWindow.ExportDiffList)
            {
                if (difactiv.Diff == _dif && difactiv.Flevel == _flevel)
                {
                    ListResult.Add(difactiv);
                }
            }

            return ListResult;
        }

        public static bool ExistDiffinList(ExportDiference _diff)
        {
            foreach (ExportDiference difActiva in ConfigComparisonMainWindow.ExportDiffList)
            {
                // A pair matches in either order, so (X, Y) and (Y, X) count as the same
                // difference.
                if ((difActiva.trA.FullPath == _diff.trB.FullPath && difActiva.trB.FullPath == _diff.trA.FullPath) ||
                    (difActiva.trA.FullPath == _diff.trA.FullPath && difActiva.trB.FullPath == _diff.trB.FullPath))
                {
                    return true;
                }
            }
            return false;
        }

        public static string TitleExportDiff(DiffClasses _diff)
        {
            switch (_diff)
            {
                case DiffClasses.DataDifference:
                    return "DIFERENCIA DATOS";
                case DiffClasses.ExclusiveData:
                    return "DATOS EXCLUSIVOS";
                case DiffClasses.MissingData:
                    return "PERDIDA DATOS";
                default:
                    return "";
            }
        }
    }
}
