/*
 * Builds CPT data entries through DataOperators. One method adds an IED record under the IED group
 * referenced in a CPT unit. The other adds a group named after an IED to each of six substitution
 * categories under an SCU's SubstDataBase resources. Both work on DataUnit trees, and the second
 * changes data only while DataOperators.TriggersEnabled is false.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Cymemex.Common.ICFDataManager.Models;
using static Cymemex.Common.ICFDataManager.Models.OnTrigger;


namespace Cymemex.Common.ICFDataManager.Operators
{
    public static class CPTDataOperators
    {

        /// <summary>
        /// Returns the new tIED unit, or null when the IED group path does not resolve in refCPT.
        /// The arguments become IED_name, IED_model, IED_id and IED_control in that order, and
        /// iedModel must not be null because StartsWith is called on it.
        /// </summary>
        public static DataUnit AddIEDToIEDsList(string iedName, string iedModel, string iedIdentifier, string protocolId, DataUnit refCPT)
        {
            DataUnit lsIED = null;
            List<AttribInfo> iedattrs = new List<AttribInfo>();

            // Only a leading # is rewritten, so "#100" becomes "8100" while "1#00" stays as it is.
            if (iedModel.StartsWith("#"))
            {
				//substituir # por 8
                iedModel = "8" + iedModel.Substring(1);
            }

            iedattrs.Add(new AttribInfo("IED_name", iedName));
            iedattrs.Add(new AttribInfo("IED_model", iedModel));
            iedattrs.Add(new AttribInfo("IED_id", iedIdentifier));
            iedattrs.Add(new AttribInfo("IED_control", protocolId));
            DataUnit iedsElem = DataOperators.GetReferencedElement("%$.References.IEDRefGrp.IEDs.IEDGrp%", refCPT, false, true);

            if (iedsElem != null)
            {
                lsIED = DataOperators.AddDataUnit(iedsElem, "tIED", null, iedattrs);
            }
            return lsIED;
        }


        public static string[] IEDTriggerActions = new string[] { "UpDateSIPCO", "UpDateComms" };
        
        /// <summary>
        /// Acrescenta A subestacao a lista de elementos para pesquisa agregacao de digitais, iSS e MEAs
        /// </summary>
        /// <param name="SCU"></param>
        /// <param name="iedname"></param>

        public static void AddRsGroupsToContainIEDSignals(IED SCU, string iedname)
        {

            // Single throws unless exactly one child has the Id SubstDataBase, and this lookup
            // runs before the trigger check, so a missing or duplicated resource fails even when
            // nothing would be added.
            DataUnit ResourcesSubst = SCU.Resources.getAllChildren.Single(rfGrp => rfGrp.Id == "SubstDataBase");

            //Só funciona se triggers estiverem desligados
            if (!DataOperators.TriggersEnabled)
            {
                // One attribute list is shared by all six AddDataUnit calls, so every new group
                // gets the same id, tag and valKind; the id comes from GetNextID on the
                // SubstDigSig container alone, computed once before any group is added.
                List<AttribInfo> attrgrp = new List<AttribInfo>();
                //ID do grupo
                attrgrp.Add(new AttribInfo("id",
                    DataOperators.GetNextID(
                    ResourcesSubst.getAllChildren.Single(rfGrp => rfGrp.Id == "SubstDigSig").getAllChildren.Single()
                    )
                    )
                    );
                //Tag do elemento
                attrgrp.Add(new AttribInfo("tag", iedname));
                // Each lookup below calls Single twice, so every category Id must match one child
                // that itself has exactly one child; otherwise an exception stops the remaining
                // additions part way.
                attrgrp.Add(new AttribInfo("valKind", "RO"));

                //Substituicao de Singles Digital Signal Groups
                DataOperators.AddDataUnit(
                    ResourcesSubst.getAllChildren.Single(rfGrp => rfGrp.Id == "SubstDigSig").getAllChildren.Single()
                    , "tSubstSingleDigSigGrp", attrgrp, null);

                //Substituicao Contadores Digital Signal Groups
                DataOperators.AddDataUnit(
                    ResourcesSubst.getAllChildren.Single(rfGrp => rfGrp.Id == "SubstDigCounters").getAllChildren.Single()
                    , "tSubstDigCountersGrp", attrgrp, null);

                //Substituicao Medidas Digital Signal Groups
                DataOperators.AddDataUnit(
                    ResourcesSubst.getAllChildren.Single(rfGrp => rfGrp.Id == "SubstMEAs").getAllChildren.Single()
                    , "tSubstMEAsGrp", attrgrp, null);

                //Substituicao ISSs
                DataOperators.AddDataUnit(
                    ResourcesSubst.getAllChildren.Single(rfGrp => rfGrp.Id == "SubstISSs").getAllChildren.Single()
                    , "tSubstISSsGrp", attrgrp, null);

                //Substituicao comandos Digital Signal
                DataOperators.AddDataUnit(
                    ResourcesSubst.getAllChildren.Single(rfGrp => rfGrp.Id == "SubstDigCmds").getAllChildren.Single()
                    , "tSubstDigCmdGrp", attrgrp, null);

                //ISMs
                DataOperators.AddDataUnit(ResourcesSubst.getAllChildren.Single(rfGrp => rfGrp.Id == "SubstISMs").getAllChildren.Single(),
                                            "tSubstISMsGrp", attrgrp, null);
            }
        }

    }//fim classe
}//fim ns
