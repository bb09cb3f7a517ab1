/*
 * Finds references to items inside an ISC group by matching each item's trimmed tag against a
 * built path. The command-status and block lookups build that path from the node's FCDA path, a
 * data attribute name, an optional suffix and a "/" value. They then pass it to
 * GetISCRefFromFCDAPath, which finds the item and hands it with the group to
 * DataOperators.GetReferenceToElement. An empty string means no match.
 */
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Operators;
using System;
using System.Collections.Generic;
using System.Linq;
using Cymemex.Common.ICFDataManager.Models;
using CIDImporter.ViewModels;

namespace CIDImporter.Operators
{
    public class SearchFunctions
    {
        /// <summary>
        /// Maps a CDC code to the data attribute holding its status; a code absent here makes the
        /// lookup in GetISCRefAssociatedToCmdsStatus throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<string, string> CDCStatus = new Dictionary<string, string> {
            {"SPC","stVal" },
            {"DPC","stVal" },
            {"INC","stVal" },
            {"ENC","stVal" },
            {"BSC","valWTr" },
            {"ISC","valWTr" },
            {"APC","mxVal" },
            {"BAC","mxVal" },
        };
        public static Item GetItemFromFCDAPath(string fcdaPath, DataUnit parent)
        {
            try
            {
                if (!string.IsNullOrEmpty(fcdaPath) && parent != null)
                {
                    // SingleOrDefault throws when two tags match, and the catch below turns that
                    // into a warning and a null result.
                    return parent.getAllChildren.OfType<Item>().SingleOrDefault(it => it.Tag.Trim() == fcdaPath);

                }
            }
            catch (Exception error)
            {
                string er = error.Message + " :" + fcdaPath + "' in '" + parent.Desc + "'";
                CentralConsoleAndErrorManager.ThrowWarning(er);
                return null;
            }
            return null;


        }
        public static string GetISCRefFromFCDAPath(string fcdaPath, DataUnit parent)
        {
            DataUnit du = SearchFunctions.GetItemFromFCDAPath(fcdaPath, parent);
            if (du == null)
            {
                return string.Empty;
            }
            return DataOperators.GetReferenceToElement(du, parent);

        }
        public static string GetISCRefAssociatedToCmdsStatus(ISEOrISM cmd, DataUnit iscGrp, string statusValue)
        {
            var cmdstus = cmd.Model.Items.OfType<tDA>().SingleOrDefault(da => da.name == CDCStatus[cmd.Model.cdc]);
            if (cmdstus == null)
                return string.Empty;
            string end = string.Empty;
            if (cmdstus.type != null)
            {
                if (cmdstus.type.StartsWith("AnalogueValue"))
                    end = ".f";
                else if (cmdstus.type.StartsWith("ValWithTrans"))
                    end = ".posVal";
            }
            // For a BSC command whose attribute type starts with "ValWithTrans" and a status of
            // "1", path P becomes "P.valWTr.posVal/1".
            return SearchFunctions.GetISCRefFromFCDAPath(cmd.FCDAPath + "." + cmdstus.name + end + "/" + statusValue, iscGrp);
        }
        public static string GetISCRefAssociatedToCmdBlk(DataUnit iscGrp, string blkDoiName, LNodeVM lNodeCILO)
        {
            // Only a block DO found once among the node's selectable DOs yields a reference, built
            // as "P.name.stVal/0"; a duplicate name throws.
            if (lNodeCILO != null && lNodeCILO.SelectableDOs.SingleOrDefault(doi=>doi.Name == blkDoiName)  != null)
            {

                return SearchFunctions.GetISCRefFromFCDAPath(lNodeCILO.FCDAPath + "." + blkDoiName + ".stVal" + "/0", iscGrp);
            }
            return string.Empty;
        }
    }
}
