/*
 * Extension methods for IED, tLDevice, tAccessPoint, tAnyLN and Group objects that read device
 * limits from the ICF feature tree and keep the SCL model consistent. They read those limits as
 * "%$...%" references resolved by DataOperators.GetReferencedElement: a dynamic-model flag,
 * allowed FCs, CDCs and DAs, and control-node lnTypes. Revision flags are checked and pushed from
 * each LN into its LN0, and along GrRef links into other LDevices, before each LN0 applies them.
 * Renaming, re-instancing or removing an LDevice works in two phases: it first gathers the objects
 * that point at the device while it still has its old inst and ldName, then edits them. Those
 * objects are GSE entries with their ConnectedAP, FCDAs with their DataSet, and setSrcRef values
 * of ORG data objects, typed through GetDoType. The IED-based ChangeName and ChangeInst walk every
 * IED in DataSource.ICF, but edit only the current IED and IEDs with a dynamic model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Windows;
using Cymemex.Common.ICFDataManager.Models;

using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Xceed.Wpf.Toolkit.Primitives;
using static Cymemex.Common.ICFDataManager.ModelsCID.CIDOperators;

namespace Cymemex.Common.ICFDataManager.ModelsCID
{
    public static class ExtMthdsICF
    {
        //Dynamic Model
        public static bool DynamicModel(this IED ied)
        {
            // The cast yields null when the reference does not resolve to an Attrib, and that case
            // is treated as no dynamic model.
            Attrib isDmodel = DataOperators.GetReferencedElement("%$.Features.61850Limits.dynamicModel%", ied) as Attrib;
            if (isDmodel != null)
            {
                // The comparison is exact and case-sensitive, so a value of "True" or "1" gives
                // false.
                return isDmodel._value == "true" ? true : false;
            }

            return false;
        }


        //REVISION HANDLING
        public static bool RevisionsChanged(this IED ied)
        {
            // An IED with no related SCL has no revision state, so nothing counts as changed.
            if (ied.RelatedSCL == null)
                return false;

            // Only the first IED in the related SCL is examined.
            foreach (var ld in ied.RelatedSCL.IED[0].GetAllLDevices())
            {
                //Check in LN0 if gse/svs rev changes
                if (ld.LN0.GSEControl.AnyAndNotNull(gsec => gsec.ConfRevUpdate) ||
                    ld.LN0.SampledValueControl.AnyAndNotNull(gsec => gsec.ConfRevUpdate))
                    return true;

                //Chek if any rpt control rev changed
                foreach (var lnode in ld.GetAllLNodes())
                {
                    // An LN counts as changed when any of its three revision flags is set. When
                    // none is set, it still counts if one of its report control blocks has
                    // ConfRevUpdate.
                    if (!lnode.ConfigRevUpdate && !lnode.ParamRevUpdate && !lnode.ValRevUpdate)
                    {
                        if (!lnode.ReportControl.AnyAndNotNull(rc => rc.ConfRevUpdate))
                            continue;
                    }
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The work runs in two passes. The first pass merges flags and propagates GrRef links for
        /// every LDevice. LN0.UpdateRevisions runs for all LDevices only after that, so a device
        /// flagged through another device's GrRef is handled even when it came earlier in the list.
        /// </summary>
        public static void UpdateRevisions(this IED ied, bool reset = false, bool initializeOnly = false)
        {
            if (ied.RelatedSCL == null)
                return;

            // The list is materialized because it is searched for each GrRef and walked again in
            // the second pass.
            var allLdevices = ied.RelatedSCL.IED[0].GetAllLDevices().ToList();
            //When the Lnode has a CF on ConfRev, ParamRev and ValRev, it creates a CB Update on true
            foreach (var ld in allLdevices)
            {
                foreach (var ln in ld.LN)
                {
                    // The |= merges each LN's flags into LN0 and never clears a flag LN0 already
                    // has.
                    ld.LN0.ConfigRevUpdate |= ln.ConfigRevUpdate;
                    ld.LN0.ParamRevUpdate |= ln.ParamRevUpdate;
                    ld.LN0.ValRevUpdate |= ln.ValRevUpdate;
                    ln.UpdateRevisions(ied, ld.inst, reset, initializeOnly);
                }

                //Check if goose refers to another lDevice, update that LDevice revision (not the one that contains the control block)
                tLDevice grDevice = null;
                // The null-conditional chain yields null when LN0 has no GrRef DOI or no setSrcRef
                // DAI. Only the first value is used.
                string grRef = ld.LN0.GetDOI("GrRef")?.GetDAI("setSrcRef")?.GetValue(0);
                if (!string.IsNullOrEmpty(grRef))
                    grDevice = allLdevices.SingleOrDefault(ldev => grRef.TrimStart('@').Replace(ied.RelatedSCL.IED[0].name, "").Equals(ldev.inst));
                // Only ParamRev and ValRev changes are passed to the referenced device; ConfigRev
                // changes are not.
                if (grDevice != null && ld.LN0.ParamRevUpdate)
                    grDevice.LN0.ParamRevUpdate = true;
                if (grDevice != null && ld.LN0.ValRevUpdate)
                    grDevice.LN0.ValRevUpdate = true;
            }

            allLdevices.ForEach(ld => ld.LN0.UpdateRevisions(ied, ld.inst, reset, initializeOnly));
        }


        /// <summary>
        /// Each of these four wrappers only fixes the feature path that GetAllowedFCs reads.
        /// </summary>
        public static List<tFCEnum> GetAllowedFCsForDataSets(this IED ied)
        { 
            return GetAllowedFCs(ied, "%$.Features.61850Limits.Services.ConfDataSet.validFCs4DataSets%");
        }

        public static List<tFCEnum> GetAllowedFCsForRCBs(this IED ied)
        {
            return GetAllowedFCs(ied, "%$.Features.61850Limits.Services.RCBs.validFC4RCB%");
        }

        public static List<tFCEnum> GetAllowedFCsForGCBs(this IED ied)
        {
            return GetAllowedFCs(ied, "%$.Features.61850Limits.Services.GOOSEsOUT.validFC4GoOut%");
        }

        public static List<tFCEnum> GetAllowedFCsForIntMaps(this IED ied)
        {
            return GetAllowedFCs(ied, "%$.Features.61850Limits.Services.intMaps.validFC4IntMaps%");
        }

        /// <summary>
        /// Each goose input type maps to its own cdcList attribute. A value outside the four cases
        /// leaves the path as initialized.
        /// </summary>
        public static List<string> GetAllowedCDCsForGOIn(this IED ied, InputGooseType inputGooseType)
        {
            string path = string.Empty;
            switch (inputGooseType)
            {
                case InputGooseType.SP:
                    path = "%$.Features.61850Limits.Services.GOOSEsIN.tIEC61850GIGGIOInd.DO.cdcList%";
                    break;
                case InputGooseType.DP:
                    path = "%$.Features.61850Limits.Services.GOOSEsIN.tIEC61850GIGGIODPIn.DO.cdcList%";
                    break;
                case InputGooseType.INT:
                    path = "%$.Features.61850Limits.Services.GOOSEsIN.tIEC61850GIGGIOIntIn.DO.cdcList%";
                    break;
                case InputGooseType.ANA:
                    path = "%$.Features.61850Limits.Services.GOOSEsIN.tIEC61850GIGGIOAnIn.DO.cdcList%";
                    break;
            }

            // The result is null when the attribute is missing or reading it fails.
            return GetAllowedData(ied, path);
        }

        public static List<string> GetAllowedDAsForGOIn(this IED ied, InputGooseType inputGooseType)
        {
            string path = string.Empty;
            switch (inputGooseType)
            {
                case InputGooseType.SP:
                    path = "%$.Features.61850Limits.Services.GOOSEsIN.tIEC61850GIGGIOInd.DA.bTypeStr%";
                    break;
                case InputGooseType.DP:
                    path = "%$.Features.61850Limits.Services.GOOSEsIN.tIEC61850GIGGIODPIn.DA.bTypeStr%";
                    break;
                case InputGooseType.INT:
                    path = "%$.Features.61850Limits.Services.GOOSEsIN.tIEC61850GIGGIOIntIn.DA.bTypeStr%";
                    break;
                case InputGooseType.ANA:
                    path = "%$.Features.61850Limits.Services.GOOSEsIN.tIEC61850GIGGIOAnIn.DA.bTypeStr%";
                    break;
            }

            // A null result is replaced by an empty list, so the mandatory DAs are still returned.
            List<string> allowedDAs = GetAllowedData(ied, path) ?? new List<string>();

            //si no encuentra el dainst o do en un tIEC61850GIGGIO* devolvemos también stVal para dejar asignar la entrada a un SPCSO al menos en palingrama
            foreach (var str in CIDOperators.MandatoryDAsInputGoose)
            {
                // Mandatory entries are appended after the configured ones, and only when missing,
                // so no duplicates are added.
                if (!allowedDAs.Contains(str))
                {
                    allowedDAs.Add(str);
                }
            }


            return allowedDAs;
        }

        /// <summary>
        /// The attribute value is read as a plain comma-separated list, without the brace stripping
        /// GetAllowedFCs does. A missing attribute or a caught exception reaches the null return,
        /// unless ThrowErrorDeveloper ends the call itself.
        /// </summary>
        private static List<string> GetAllowedData(this IED ied, string path)
        {
            try
            {
                Attrib allowedDAs = DataOperators.GetReferencedElement(path, ied) as Attrib;
                if (allowedDAs != null)
                {
                    var value = new List<string>();
                    // Items are not trimmed, so "stVal, q" yields "stVal" and " q".
                    foreach (string fcTmp in allowedDAs._value.Split(','))
                    {
                        value.Add(fcTmp);
                    }
                    return value;
                }
            } catch (Exception)
            {
                CentralError.CentralConsoleAndErrorManager.ThrowErrorDeveloper("Problem retrieving Valid FCs from " + path);
            }

            return null;
        }

        /// <summary>
        /// Leading '{' and trailing '}' are stripped before splitting. Example: "{ST,MX,co}" gives
        /// ST, MX and CO through the case-insensitive parse. A token that does not parse as tFCEnum
        /// is skipped silently.
        /// </summary>
        private static List<tFCEnum> GetAllowedFCs(this IED ied, string path)
        {
            try
            {
                Attrib validFCs = DataOperators.GetReferencedElement(path, ied) as Attrib;
                if (validFCs != null)
                {
                    var value = new List<tFCEnum>();
                    foreach (string fcTmp in validFCs._value.TrimStart('{').TrimEnd('}').Split(','))
                    {
                        tFCEnum fc;
                        if (Enum.TryParse(fcTmp, true, out fc))
                        {
                            value.Add(fc);
                        }
                    }
                    return value;
                }
            }
            catch (Exception)
            {
                CentralError.CentralConsoleAndErrorManager.ThrowErrorDeveloper("Problem retrieving Valid FCs from " + path);
            }

            // When the attribute is missing or reading it fails, all four wrappers fall back to
            // the AllowedFCsForDataSets list from CIDOperators.
            return AllowedFCsForDataSets;
        }

        /// <summary>
        /// Marks as free every resource usable by an ExtRef whose IntId no ExtRef of the related
        /// SCL refers to through its intAddr.
        /// </summary>
        public static void CheckResourcesInExtRefs(this IED ied)
        {
            var ourResources = ied.Resources.GetAllChildrenDeep().Where(res => res.CanSetValueUsedBy("ExtRef"));
            // The query is lazy, so it is evaluated again for each resource. ExtRefs without an
            // intAddr are ignored.
            var exExtrefs = ied.RelatedSCL.GetAllExtRefs().Where(ext => ext.intAddr != null);

            foreach (var res in ourResources)
            {
                // Contains is a substring test on intAddr, so IntId "12" also counts as used by an
                // intAddr of "x123".
                if(!exExtrefs.Any(ext => ext.intAddr.Contains(res.IntId)))
                    res.CanSetValueFree();
            }
        }

        //CONTROL NODES
        public static List<tAnyLN> GetAllControlNodesInCID(this Group ldevGroup, SCL refSCL)
        {
            // Uses the first IED of the given SCL.
            return ldevGroup.GetAllControlNodesInCID(refSCL.IED[0]);
        }
        public static List<tAnyLN> GetAllControlNodesInCID(this Group ldevGroup, tIED ied)
        {
            // The valid lnTypes come from the ref2lnType attributes found anywhere under the
            // LDevice group.
            string[] validlnTypes = GetAllControlNodesLnTypes(ldevGroup).ToArray();


            // The SCL LDevice is matched by inst equal to the group Id. SingleOrDefault throws if
            // several match.
            tLDevice sclDev = ied.GetAllLDevices().SingleOrDefault(ld => ld.inst == ldevGroup.Id);
            if (sclDev != null)
            {
                // The initializer adds LN0 after the filtered LNs, so LN0 is always the last
                // element.
                if (sclDev.LN != null)
                    return new List<tAnyLN>(sclDev.LN.Where(ln => validlnTypes.Contains(ln.lnType))) { sclDev.LN0 };
                else
                    return new List<tAnyLN>() { sclDev.LN0 };
            }

            // Null is returned when no LDevice has that inst.
            return null;
        }

        /// <summary>
        /// Each ref2lnType value is itself a reference path, resolved relative to the group. The
        /// value of the Attrib it points to is taken as an lnType id.
        /// </summary>
        private static List<string> GetAllControlNodesLnTypes(Group ldevGroup)
        {
            List<string> returnList = new List<string>();
            try
            {
                var refLnTypeAttribs = ldevGroup.GetAllChildrenDeep().OfType<Attrib>().Where(at => at.Name == "ref2lnType").ToList();
                if (refLnTypeAttribs.Any())
                {
                    foreach (var attrib in refLnTypeAttribs)
                    {
                        // References that do not resolve are reported and skipped, so the list may
                        // be shorter than the number of ref2lnType attributes.
                        var lnType = DataOperators.GetReferencedElement(attrib._value, ldevGroup) as Attrib;
                        if (lnType != null)
                            returnList.Add(lnType.Value.ToString());
                        else
                            CentralError.CentralConsoleAndErrorManager.ThrowErrorDeveloper("Reference to " + attrib._value + "doesnot exist");
                    }
                }

                return returnList;
            }
            catch (Exception)
            {
                CentralError.CentralConsoleAndErrorManager.ThrowErrorDeveloper("Error getting valid lnTypes");
                // Any exception while collecting yields null instead of a partial list.
                return null;
            }
        }

        //srcGSE PALingrama
        public static string FindsrcGSE(this IED ied, string GoCBRef) 
        {
            // Searches the GOOSE inputs under the fixed reference group "...GOOSEsIN.0" for an
            // srcGSE attribute equal to GoCBRef. It returns the reference to the publisherGoCB
            // attribute beside it, or an empty string when nothing matches.
            ReferenceGroup referenceGn = DataOperators.GetReferencedElement("%$.References.61850.SYS.GOOSEsIN.0%", ied) as ReferenceGroup;
            if(referenceGn != null)
            {
                foreach(ResourceGroup dataResource in referenceGn.getAllChildren.OfType<ResourceGroup>()) 
                {
                   // The search covers every Attrib with Id "srcGSE" at any depth inside each
                   // ResourceGroup.
                   foreach (Attrib attributeTmpus in dataResource.GetAllChildrenDeep().Where(child => child is Attrib).Cast<Attrib>().Where(at => at.Id == "srcGSE").ToArray())
                   {
                      // The empty check keeps an empty GoCBRef from matching an empty srcGSE
                      // value. The first match wins.
                      if(attributeTmpus.Value.ToString()!=string.Empty && attributeTmpus.Value.ToString() == GoCBRef)
                      {
                         // publisherGoCB is looked up among the attributes of the same
                         // ComplexAttrib parent.
                         return DataOperators.GetReferenceToElement((attributeTmpus.Parent as ComplexAttrib).Attributes.SingleOrDefault(att => att.Id == "publisherGoCB"), ied);
                      }

                   }
                }
            }
            
            return string.Empty;
        }
        /// <summary>
        /// Resolves the DOType for a data path. path[0] is a DOI looked up among the DOs of the
        /// LN's LNodeType; each later element is an SDI looked up among the SDOs of the previous
        /// DOType. Example: [DOI "A", SDI "B"] finds DO "A", its DOType, SDO "B" in it, then the
        /// DOType named by that SDO's type. Any missing step returns null.
        /// </summary>
        private static tDOType GetDoType(SCL scl, tAnyLN ln, List<tUnNaming> path)
        {
            tDOType doType = null;
            if (scl == null || ln == null || path == null || path.Count == 0)
                return null;

            var lnType = scl.DataTypeTemplates.LNodeType.SingleOrDefault(lnTypeTmp => lnTypeTmp.id == ln.lnType);
            if (lnType == null)
                return null;

            var doTmp = lnType.DO.SingleOrDefault(doNode => (doNode.name == ((tDOI)path[0]).name));
            if (doTmp == null)
                return null;

            doType = scl.DataTypeTemplates.DOType.SingleOrDefault(doTypeTmp => doTypeTmp.id == doTmp.type);
            if (doType == null)
                return null;

            for (int cnt = 1; cnt < path.Count; cnt++)
            {
                // The casts assume that path[0] is a tDOI and every later element is a tSDI.
                var sdo = doType.Items.OfType<tSDO>().SingleOrDefault(sdoTmp => sdoTmp.name == ((tSDI)path[cnt]).name);
                if (sdo == null)
                    return null;

                doType = scl.DataTypeTemplates.DOType.SingleOrDefault(doTypeTmp => doTypeTmp.id == sdo.type);
                if (doType == null)
                    return null;
            }

            return doType;
        }

        /// <summary>
        /// Detaches an LN before removal. It marks a config change on LN0, removes the data tied to
        /// each input ExtRef, and removes the client LNs from each report's RptEnabled.
        /// </summary>
        public static void RemoveLNode(this tAnyLN lnode, tLDevice dev, IED targetIED, bool generalOperations = true)
        {
            if (dev.LN0 != null)
            {
                dev.LN0.ConfigRevUpdate = true; //Create a conf change
            }

            //Remove ExtRefs associated

            if (lnode.Inputs != null)
                lnode.Inputs.ExtRef.ForEach(ext => ext.RemoveExtRefRelatedData(targetIED.RelatedSCL));

            if (lnode.ReportControl != null)
            {
                foreach (var rptEna in lnode.ReportControl?.Select(rc => rc.RptEnabled))
                {
                    if (rptEna != null && rptEna.ClientLN != null)
                    {
                        rptEna.ClientLN.ForEach(cLN => rptEna.RemoveClientLN(cLN, targetIED.RelatedSCL));
                    }
                }
            }

            // With generalOperations false, the SCL-wide FCDA cleanup is skipped.
            if (generalOperations)
                targetIED.RelatedSCL.RemoveInvalidFCDAs();
        }

        /// <summary>
        /// Renames an access point as other IEDs see it. For each IED in the project, it updates
        /// the apName of the ConnectedAP entry for the current IED in that IED's SCL, and the AP
        /// name in that IED's related-SCL copy of the current IED. A null or empty name changes
        /// nothing.
        /// </summary>
        public static void ChangeName(this tAccessPoint ap, string oldValue, string newName, IED currentIED)
        {
            if (string.IsNullOrEmpty(newName))
                return;

            foreach (IED ied in DataSource.ICF.IEDs)
            {
                // Only the first connected AP with the old name is renamed in each IED.
                var conAP = ied.SCL.GetConnectedAP(currentIED.SCL.IED[0].name).FirstOrDefault(acc => acc.apName == oldValue);
                if (conAP != null)
                {
                    conAP.apName = newName;
                }

                var tmpInIED = ied.RelatedSCL.IED.SingleOrDefault(currentIed => currentIed.name == currentIED.SCL.IED[0].name);
                if(tmpInIED != null)
                {
                    var accessPoint = tmpInIED.AccessPoint.SingleOrDefault(acc => acc.name == oldValue);
                    if (accessPoint != null)
                        accessPoint.name = newName;
                }
            }
        }

        /// <summary>
        /// Copies lDevice.ldName onto the LDevice with the same inst wherever the current IED
        /// appears in an eligible IED's related SCL, so the new name must already be set on
        /// lDevice.
        /// </summary>
        public static void ChangeName(this tLDevice lDevice, IED currentIED)
        {
            foreach (IED ied in DataSource.ICF.IEDs)
            {
                if (ied.RelatedSCL != null)
                {
                    //only update references towards the ldevice on the current IED
                    //on dynamic model update all IEDs of current project
                    if (ied == currentIED || ied.DynamicModel())
                    {
                        var tmpInIED = ied.RelatedSCL.IED.SingleOrDefault(at => at.name == currentIED.SCL.IED[0].name);
                        if (tmpInIED != null)
                        {
                            foreach (tAccessPoint ap in tmpInIED.AccessPoint)
                            {
                                if (ap.Server != null)
                                {
                                    foreach (tServer server in ap.Server)
                                    {
                                        // Null entries in the LDevice collection are skipped
                                        // before matching by inst.
                                        var device = server.LDevice.WhereNotNull().SingleOrDefault(ld => ld.inst == lDevice.inst);
                                        if (device != null)
                                            device.ldName = lDevice.ldName;
                                    }
                                }
                            }

                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// lDevice.inst already holds the new inst and oldInst the previous one. The result is
        /// false only when the new inst is empty; every other path returns true.
        /// </summary>
        public static bool ChangeInst(this tLDevice lDevice, string oldInst, IED currentIED)
        {
            bool ret = true;
            if (string.IsNullOrEmpty(lDevice.inst))
                return false;

            foreach (IED ied in DataSource.ICF.IEDs)
            {
                if (ied.RelatedSCL != null)
                {
                    //only update references towards the ldevice on the current IED
                    //on dynamic model update all IEDs of current project
                    if (ied == currentIED || ied.DynamicModel())
                    {
                        var tmpInIED = ied.RelatedSCL.IED.SingleOrDefault(at => at.name == currentIED.SCL.IED[0].name);
                        if (tmpInIED != null)
                        {
                            // FCDAs are retargeted before the LDevice itself is renamed, since
                            // both are matched by oldInst.
                            tmpInIED.GetAllFCDAs().Where(at => at.ldInst == oldInst).ForEach(fcda => fcda.ldInst = lDevice.inst);

                            var LDev = tmpInIED.GetAllLDevices().SingleOrDefault(ld => ld.inst == oldInst);
                            if (LDev != null)
                                LDev.inst = lDevice.inst;
                        }

                        //update GrRef
                        if (ied.Equals(currentIED))
                        {
                            // GrRef links in other LDevices are rewritten only when this LDevice's
                            // own LN0 has no GrRef DOI.
                            if (lDevice.LN0.GetDOI("GrRef") == null)
                            {
                                foreach (var otherLd in ied.RelatedSCL.IED[0].GetAllLDevices())
                                {
                                    var grRefNode = otherLd.LN0.GetDOI("GrRef");
                                    if (grRefNode != null)
                                    {
                                        var grSetSrcRef = grRefNode.GetDAI("setSrcRef");
                                        // Only setSrcRef values exactly equal to "@" + oldInst are
                                        // rewritten.
                                        if (grSetSrcRef.GetValue(0) == "@" + oldInst)
                                        {
                                            grSetSrcRef.SetValue("@" + lDevice.inst, 0);
                                        }
                                    }
                                }
                            }
                        }

                        // GSE and SMV blocks of the current IED's connected APs with the old
                        // ldInst are merged into one sequence of tControlBlock. Union drops
                        // duplicates.
                        var allControls = ied.SCL.GetConnectedAP(currentIED.SCL.IED[0].name).Where(ap => ap.GSE != null).SelectMany(ap => ap.GSE.Where(g => g.ldInst == oldInst))
                            .OfType<tControlBlock>().Union(ied.SCL.GetConnectedAP(currentIED.SCL.IED[0].name).Where(ap => ap.SMV != null).SelectMany(ap => ap.SMV.Where(g => g.ldInst == oldInst)).OfType<tControlBlock>());

                        foreach (var controlBlock in allControls)
                        {
                            if (!ied.Equals(currentIED))
                            {
                                // Both references are built before ldInst is overwritten below, so
                                // the old one still uses the old inst. Example: IED "P1", old
                                // "LD0", new "LD1" and cbName "gcb1" give "P1LD0/LLN0.gcb1" and
                                // "P1LD1/LLN0.gcb1".
                                string oldGoCBRef = currentIED.SCL.IED[0].name + controlBlock.ldInst + "/LLN0." + controlBlock.cbName;
                                string newGoCBRef = currentIED.SCL.IED[0].name + lDevice.inst + "/LLN0." + controlBlock.cbName;

                                if (controlBlock is tGSE)
                                    ied.RelatedSCL.UpdateLGOSRef(oldGoCBRef, newGoCBRef);
                                if (controlBlock is tSMV)
                                    ied.RelatedSCL.UpdateLSVSRef(oldGoCBRef, newGoCBRef);
                            }

                            controlBlock.ldInst = lDevice.inst;
                        }




                        // The current IED's own ExtRefs are left untouched; only other IEDs'
                        // ExtRefs that point at the current IED are retargeted.
                        if (!ied.Equals(currentIED))
                        {
                            // A snapshot array is taken before the ExtRefs are edited.
                            foreach (var lExtRef in ied.RelatedSCL.GetAllExtRefs().Where(ext => ext.iedName == currentIED.RelatedSCL.IED[0].name).ToArray())
                            {
                                if (lExtRef.ldInst == oldInst)
                                {
                                    lExtRef.ldInst = lDevice.inst;
                                }

                                if (lExtRef.srcLDInst == oldInst)
                                {
                                    lExtRef.srcLDInst = lDevice.inst;
                                }
                            }
                        }

                        // Client LNs that name the current IED and the old inst are moved to the
                        // new inst in every eligible IED, including the current one.
                        ied.RelatedSCL.GetAllCLientLN().Where(cl => cl.iedName == currentIED.RelatedSCL.IED[0].name && cl.ldInst == oldInst).ToArray().ForEach(cl =>
                        cl.ldInst = lDevice.inst);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// lDevice.ldName must still hold the old name while references are collected and
        /// rewritten, because it is part of the match. It is replaced only at the end.
        /// </summary>
        public static bool ChangeName(this tLDevice lDevice, SCL scl, string newName)
        {
            bool success = true;
            if (scl == null || newName == null)
                return false;

            // The owning IED is the one holding an LDevice with the same inst.
            tIED ied = scl.IED.SingleOrDefault(traIed => traIed.GetAllLDevices().SingleOrDefault(trald => trald.inst == lDevice.inst) != null);
            var refsToChange = new List<KeyValuePair<tVal, ORGTypes>>();

            foreach (tAccessPoint ap in ied.AccessPoint)
            {
                foreach (tServer ser in ap.Server)
                {
                    foreach (tLDevice dev in ser.LDevice)
                    {
                        foreach (tAnyLN lNode in dev.GetAllLNodes())
                        {
                            if (lNode.DOI != null)
                            {
                                foreach (tDOI dataNode in lNode.DOI)
                                {
                                    List<tUnNaming> path = new List<tUnNaming>();
                                    path.Add(dataNode);
                                    // success stays true unless a visited DOI is null, since that
                                    // is the only false return of the collector here.
                                    success &= AddOrgsThatReferencesLDevice(lDevice, scl, ied, lNode, dataNode, path, refsToChange);
                                }
                            }
                        }
                    }
                }
            }

            foreach (var lVal in refsToChange)
            {
                switch (lVal.Value)
                {
                    case ORGTypes.GoCBRef:
                        // The first ldName.Length characters are taken to be the old ldName and
                        // are replaced by the new name. Example: ldName "BayA" and value
                        // "BayA/LLN0.gcb1" with new name "BayB" give "BayB/LLN0.gcb1". This needs
                        // the value to start with ldName; a value matched by inst instead keeps
                        // its text.
                        if (lVal.Key.Value.StartsWith(lDevice.ldName + "/"))
                            lVal.Key.Value = newName + lVal.Key.Value.Substring(lDevice.ldName.Length);
                        break;
                    // A GrRef value is replaced by the bare new name, whichever of its matching
                    // forms it had before.
                    case ORGTypes.GrRef:
                        lVal.Key.Value = newName;
                        break;
                }
            }

            // References are rewritten even when success is false; only the ldName change is
            // skipped.
            if (success)
                lDevice.ldName = newName;

            return success;
        }

        /// <summary>
        /// All references are matched by lDevice.inst, so they are gathered while it still has the
        /// old value; inst is changed last.
        /// </summary>
        public static bool ChangeInst(this tLDevice lDevice, SCL scl, string newInst)
        {
            bool success = true;
            if (scl == null || string.IsNullOrEmpty(newInst))
                return false;

            //Cambiar referencias de GOOSE de ese LDevice (si lo hay)
            foreach (var lGse in GetGSEsReferencingLDevice(lDevice, scl))
            {
                lGse.Key.ldInst = newInst;
            }

            //Cambiar referencias de FCDAS de ese LDevice (si se usa en algun dataset, que no puede ser el de él mismo)
            foreach (var lfcdaitem in GetFCDAsReferencingLDevice(lDevice, scl))
            {
                lfcdaitem.Key.ldInst = newInst;
            }

            //Cambiar referencias de ORG (si quedan) en los Attribs
            tIED ied = scl.IED.SingleOrDefault(traIed => traIed.GetAllLDevices().SingleOrDefault(trald => trald.inst == lDevice.inst) != null);
            var refsToChange = new List<KeyValuePair<tVal, ORGTypes>>();

            foreach (tAccessPoint ap in ied.AccessPoint)
            {
                foreach (tServer ser in ap.Server)
                {
                    foreach (tLDevice dev in ser.LDevice)
                    {
                        foreach (tAnyLN lNode in dev.GetAllLNodes())
                        {
                            if (lNode.DOI != null)
                            {
                                foreach (tDOI dataNode in lNode.DOI)
                                {
                                    List<tUnNaming> path = new List<tUnNaming>();
                                    path.Add(dataNode);
                                    success &= AddOrgsThatReferencesLDevice(lDevice, scl, ied, lNode, dataNode, path, refsToChange);
                                }
                            }
                        }
                    }
                }
            }

            // The GoCBRef prefixes this method rewrites. Example: IED "P1", inst "LD0", new "LD1"
            // turn "P1LD0/LLN0.gcb1" into "P1LD1/LLN0.gcb1", "LD0/..." into "LD1/..." and
            // "@LD0/..." into "@LD1/...". A value matched by ldName keeps its text.
            var iedInst = ied.name + lDevice.inst;
            var ldInst = lDevice.inst;
            var atInst = "@" + lDevice.inst;

            foreach (var lVal in refsToChange)
            {
                switch (lVal.Value)
                {
                    case ORGTypes.GoCBRef:
                        if (lVal.Key.Value.StartsWith(iedInst + "/"))
                        {
                            lVal.Key.Value = ied.name + newInst + lVal.Key.Value.Substring(iedInst.Length);
                        }
                        else if (lVal.Key.Value.StartsWith(ldInst + "/"))
                        {
                            lVal.Key.Value = newInst + lVal.Key.Value.Substring(ldInst.Length);
                        }
                        else if (lVal.Key.Value.StartsWith(atInst + "/"))
                        {
                            lVal.Key.Value = "@" + newInst + lVal.Key.Value.Substring(atInst.Length);
                        }
                        break;
                    case ORGTypes.GrRef:
                        // A GrRef value always becomes "@" plus the new inst, whatever form
                        // matched.
                        lVal.Key.Value = "@" + newInst;
                        break;
                }
            }

            if (success)
                lDevice.inst = newInst;

            return success;
        }

        /// <summary>
        /// Removal happens in two phases. The GSE, FCDA and ORG references are collected first,
        /// while the LDevice is still in the model; they are then deleted or cleared, and the
        /// LDevice is removed last. The result is false only for a null device or SCL.
        /// </summary>
        public static bool RemoveLDevice(this tAccessPoint ap, tLDevice lDevice, SCL scl)
        {
            bool success = true;
            if (lDevice == null || scl == null)
                return false;

            // The owning IED is found by reference equality on the access point.
            tIED ied = scl.IED.SingleOrDefault(currentIed => currentIed.AccessPoint.SingleOrDefault(currentAP => currentAP == ap) != null);
            //Borrar referencias de GOOSE de ese LDevice (si lo hay)
            var gseRef = GetGSEsReferencingLDevice(lDevice, scl);
            //Borrar referencias de FCDAS de ese LDevice (si se usa en algun dataset, que no puede ser el de él mismo)
            var fcdaRef = GetFCDAsReferencingLDevice(lDevice, scl, true);
            //Borrar referencias de ORG (si quedan) en los Attribs
            var orgRef = GetVALsThatReferencesLDevice(lDevice, scl, ied, true);

            foreach (var lGse in gseRef)
            {
                var connAp = lGse.Value;
                connAp.GSE = connAp.GSE.DeleteFromArray(lGse.Key);
            }

            foreach (var lfcdaitem in fcdaRef)
            {
                var dataset = lfcdaitem.Value;
                dataset.FCDA = dataset.FCDA.DeleteFromArray(lfcdaitem.Key);
            }

            foreach (var lVal in orgRef)
            {
                // ORG values are blanked rather than removed.
                lVal.Key.Value = "";
            }

            //Borrar el LDevice seleccionado del IED elegido.

            var ser = ap.Server.SingleOrDefault(serverTmp => serverTmp.LDevice.SingleOrDefault(lDeviceTmp => lDevice == lDeviceTmp) != null);
            if (ser != null)
                ser.LDevice.Remove(lDevice);

            return success;
        }

        /// <summary>
        /// Pairs each GSE that has the device's inst with the ConnectedAP holding it, so callers
        /// can delete or edit it in place. Null is returned when no IED or access point holds the
        /// device.
        /// </summary>
        private static List<KeyValuePair<tGSE, tConnectedAP>> GetGSEsReferencingLDevice(tLDevice lDevice, SCL scl)
        {
            var result = new List<KeyValuePair<tGSE, tConnectedAP>>();

            var myIED = scl.IED.SingleOrDefault(ie => ie.GetAllLDevices().SingleOrDefault(ld => ld.inst == lDevice.inst) != null);
            if (myIED == null)
                return null;

            // The access point is only checked for existence and is not used in the matching
            // below.
            var myAP = myIED.AccessPoint.SingleOrDefault(aptmp => aptmp.GetLDevice(lDevice.inst) != null);
            if (myAP == null)
                return null;

            foreach (var sn in scl.Communication.SubNetwork)
            {
                foreach (var cap in sn.ConnectedAP)
                {
                    // A connected AP matches on the IED name only; its apName may name an AP
                    // that reaches the server through ServerAt.
                    if (cap.iedName == myIED.name)
                    {
                        if (cap.GSE != null)
                        {
                            foreach (var gse in cap.GSE)
                            {
                                if (gse.ldInst == lDevice.inst)
                                {
                                    result.Add(new KeyValuePair<tGSE, tConnectedAP>(gse, cap));
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Collects FCDAs with this device's inst from every dataset of the owning IED, each paired
        /// with its dataset. With excludeItsef set, datasets in LDevices with the same inst are
        /// skipped.
        /// </summary>
        private static List<KeyValuePair<tFCDA, tDataSet>> GetFCDAsReferencingLDevice(tLDevice lDevice, SCL scl, bool excludeItsef = false)
        {
            var result = new List<KeyValuePair<tFCDA, tDataSet>>();

            var currentIed = scl.IED.SingleOrDefault(ie => ie.GetAllLDevices().SingleOrDefault(ld => ld.inst == lDevice.inst) != null);
            if (currentIed == null)
                return null;

            foreach(var ld in currentIed.GetAllLDevices())
            {
                if(!excludeItsef || ld.inst != lDevice.inst)
                {
                    foreach(var ln in ld.GetAllLNodes())
                    {
                        if(ln.DataSet != null)
                        {
                            foreach(var ds in ln.DataSet)
                            {
                                foreach(var fc in ds.FCDA)
                                {
                                    if(fc.ldInst == lDevice.inst)
                                    {
                                        result.Add(new KeyValuePair<tFCDA, tDataSet>(fc, ds));
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Collects setSrcRef values of ORG data objects in ied that point at lDevice. The list is
        /// never null; it is empty when lDevice or ied is null.
        /// </summary>
        private static List<KeyValuePair<tVal, ORGTypes>> GetVALsThatReferencesLDevice(tLDevice lDevice, SCL scl, tIED ied,
            bool excludeItsef = false)
        {
            var result = new List<KeyValuePair<tVal, ORGTypes>>();
            if (lDevice == null || ied == null)
                return result;

            foreach (var ld in ied.GetAllLDevices())
            {
                // This lookup repeats for every LDevice. When no IED in scl holds an LDevice with
                // that inst, the LDevice is skipped.
                var current = scl.IED.SingleOrDefault(ie => ie.GetAllLDevices().SingleOrDefault(ld1 => ld1.inst == lDevice.inst) != null);
                if (current == null)
                    continue;

                // With excludeItsef set, an LDevice is skipped only when its inst matches and ied
                // is the IED that holds lDevice.
                if (!excludeItsef || lDevice.inst != ld.inst || ied.name != current.name)
                {
                    //Check in LN0
                    foreach (var doEntry in ld.LN0.DOI ?? Enumerable.Empty<tDOI>())
                    {
                        List<tUnNaming> path = new List<tUnNaming>();
                        path.Add(doEntry);
                        AddOrgsThatReferencesLDevice(lDevice, scl, ied, ld.LN0, doEntry, path, result);
                    }

                    //Check in each LN
                    foreach (var ln in ld.LN)
                    {
                        foreach (var doEntry in ln.DOI ?? Enumerable.Empty<tDOI>())
                        {
                            List<tUnNaming> path = new List<tUnNaming>();
                            path.Add(doEntry);
                            AddOrgsThatReferencesLDevice(lDevice, scl, ied, ln, doEntry, path, result);
                        }
                    }

                }
            }

            return result;
        }

        /// <summary>
        /// Walks one DOI and, recursively, each of its SDIs, appending each SDI to path. A node
        /// that GetDoType resolves to CDC "ORG" and that has a setSrcRef DAI gets its first
        /// matching value added to result. The return is false only for a null device or node.
        /// </summary>
        private static bool AddOrgsThatReferencesLDevice(tLDevice lDevice, SCL scl, tIED ied, tAnyLN lNode, tDOI dataNode, List<tUnNaming> path,
            List<KeyValuePair<tVal, ORGTypes>> result)
        {
            if (lDevice == null || dataNode == null)
                return false;

            var doName = dataNode.name;
            if (dataNode.SDI != null)
            {
                foreach (var sdi in dataNode.SDI)
                {
                    path.Add(sdi);
                    // The recursive result is not used.
                    AddOrgsThatReferencesLDevice(lDevice, scl, ied, lNode, sdi, path, result); //iterate over each SDI levels
                }
            }

            // doName is the name of the current node, so for an SDI it is the SDI's own name.
            var doType = GetDoType(scl, lNode, path);
            if (doType == null || doType.cdc != "ORG")
                return true;
            if (dataNode.DAI == null)
                return true;

            var setSrcRef = dataNode.GetDAI("setSrcRef");
            if (setSrcRef == null)
                return true;

            var iedInst = ied.name + lDevice.inst;
            var ldInst = lDevice.inst;
            var atInst = "@" + lDevice.inst;

            foreach (var valTmp in setSrcRef.Val)
            {
                if (!string.IsNullOrEmpty(valTmp.Value))
                {
                    // A GoCBRef matches by prefix. Example: IED "P1", inst "LD0" and ldName "BayA"
                    // match "P1LD0/", "LD0/", "@LD0/" or "BayA/".
                    if (doName == "GoCBRef") //Compare por GOOSE
                    {
                        if (valTmp.Value.StartsWith(iedInst + "/") || valTmp.Value.StartsWith(ldInst + "/") || valTmp.Value.StartsWith(atInst + "/") ||
                            valTmp.Value.StartsWith(lDevice.ldName + "/"))
                        {
                            result.Add(new KeyValuePair<tVal, ORGTypes>(valTmp, ORGTypes.GoCBRef));
                            return true;
                        }
                    }
                    else if (doName == "GrRef") //Compara por DATASET)
                    {
                        // A GrRef must equal one of the forms exactly. Example: "@LD0", "LD0",
                        // "P1LD0" or "BayA".
                        if (valTmp.Value == atInst || valTmp.Value == ldInst || valTmp.Value == iedInst || valTmp.Value == lDevice.ldName)
                        {
                            result.Add(new KeyValuePair<tVal, ORGTypes>(valTmp, ORGTypes.GrRef));
                            return true;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Return the list of tags IntId and DOI path  from the ICF
        /// </summary>
        /// <param name="ied"></param>
        /// <returns></returns>
        public static List<Tuple<string,string>> GetDOIMapping(this IED ied)
        {
            // Only the first IED of the related SCL is mapped.
            List<Tuple<string, string>> doiMapping = new List<Tuple<string, string>>();

            foreach (tLDevice ld in ied.RelatedSCL.IED[0].GetAllLDevices())
            {
                // The path uses the LDevice inst, not its ldName.
                string ldName = ld.inst;

                foreach (tAnyLN ln in ld.GetAllLNodes().Where(ln => ln.DOI != null))
                {
                    string pathln = ln.GetPrefixlnClassInst();

                    foreach (tDOI doi in ln.DOI)
                    {
                        // Each DOI path starts as "@", then the inst, "/" and the text from
                        // GetPrefixlnClassInst.
                        AddDOIMapping(doi, "@" + ldName + "/" + pathln, doiMapping);

                    }
                }
            }

            return doiMapping;
        }

        private static void AddDOIMapping(tDOI tdoi, string path, List<Tuple<string, string>> doimapping)
        {
            path += "." + tdoi.name;

            string IntId = tdoi.GetIntId();
            // Only nodes with an IntId produce an entry, so a parent and its children may each add
            // one, or none.
            if (!string.IsNullOrEmpty(IntId))
            {
                doimapping.Add(new Tuple<string, string>(IntId, path));
            }

            if (tdoi.SDI.AnyAndNotNull())
            {
                foreach (var sdi in tdoi.SDI)
                {
                    // Every SDI is visited, including leaf SDIs.
                    if (sdi != null)
                    {
                        AddDOIMapping(sdi, path, doimapping);
                    }
                }
            }
        }

        /// <summary>
        /// The kind of ORG reference, which selects how a matched setSrcRef value is rewritten.
        /// </summary>
        private enum ORGTypes
        {
            GoCBRef,
            GrRef
        }
    }
    
}
