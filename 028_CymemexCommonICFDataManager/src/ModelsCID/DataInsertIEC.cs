/*
 * Copies IEC 61850 configuration from a source IED's SCL into a target IED's SCL, then brings in
 * the resources that configuration depends on. The constructor stores both IEDs, points the shared
 * DataSource.ExternalSCL at the source model and snapshots both resource trees. The Import methods
 * merge logical nodes, datasets, report, GOOSE, sampled value and log control blocks and ExtRef
 * inputs by name, cloning source objects. Each returns null when there is nothing to import, false
 * when an exception was caught, and true otherwise. CopyUserDOIs and ImportExtRefs fill
 * NeededIECResources and NeededGooseResources, whose contents reach the target only when
 * InsertRelatedResources runs after the imports.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.ResourceLibrary;


namespace Cymemex.Common.ICFDataManager.ModelsCID
{
    public partial class DataInsertIEC
    {
        #region CLASSES
        /// <summary>
        /// Flattened source resource tree, used to resolve DAI references and ExtRef resources by
        /// IntId.
        /// </summary>
        private List<DataUnit> externalresources;
        /// <summary>
        /// Target resources that carry an IntId, captured once in the constructor, so elements
        /// inserted later are not in this list.
        /// </summary>
        private List<DataUnit> targetresources;
        private IED sourceIED;
        private IED targetIED;
        /// <summary>
        /// The target configuration's own list, not a copy, so DOIs added here become part of the
        /// target IED's user DOI definitions.
        /// </summary>
        private List<DOI> targetUserDOIs;
        private DataInsert inserter;
        /// <summary>
        /// Filled by CopyUserDOIs with the resources that the copied user DOIs reference; AddUnique
        /// keeps each resource once.
        /// </summary>
        public List<DataUnit> NeededIECResources = new List<DataUnit>();
        /// <summary>
        /// Filled by ImportExtRefs; InsertRelatedResources marks each of these as occupied by
        /// "ExtRef" once it is in the target.
        /// </summary>
        public List<DataUnit> NeededGooseResources = new List<DataUnit>();


        /// <summary>
        /// Translated once per instance; AddMessage appends it to messages whose result is true.
        /// </summary>
        private string processedText = " - " + UITextLookupConverter.Traduccion("Processed");

        public DataInsertIEC(IED sourceIED, IED targetIED, DataInsert inserter, SCL externalSCL = null)
        {
            this.sourceIED = sourceIED;
            this.targetIED = targetIED;
            this.inserter = inserter;
            // Static, so it is shared with every other user of DataSource; without an explicit
            // external SCL it falls back to the source IED's own SCL.
            DataSource.ExternalSCL = externalSCL == null ? sourceIED.RelatedSCL : externalSCL;
            targetUserDOIs = targetIED.IEC61850Config.UserDOIs.DOI;
            // For a dynamic source model only resources with an IntId are kept; otherwise the
            // whole deep tree is used, IntId or not.
            if(sourceIED.DynamicModel())
            {
                externalresources = sourceIED.Resources.GetAllChildrenDeep().Where(elem => !string.IsNullOrEmpty(elem.IntId)).ToList();
            }
            else
            {
                externalresources = sourceIED.Resources.GetAllChildrenDeep().ToList();
            }
            
            targetresources = targetIED.Resources.GetAllChildrenDeep().Where(elem => !string.IsNullOrEmpty(elem.IntId)).ToList();
        }

        #endregion


        #region SCL METHODS
        /// <summary>
        /// Finds the logical device with the same inst in the target's first IED. If it is missing,
        /// it creates one in the access point named apName, with the source's inst, ldName and desc
        /// and a clone of its LN0. It returns null when neither the device nor that access point
        /// exists.
        /// </summary>
        public tLDevice GetTargetLD(tLDevice sourceLD, string apName)
        {
            tLDevice rtn = targetIED.RelatedSCL.IED[0].GetLDevice(sourceLD.inst);
            if (rtn == null)
            {
                var targetAP = targetIED.RelatedSCL.IED[0].AccessPoint.SingleOrDefault(ap => ap.name.Equals(apName));
                if (targetAP != null)
                {
                    rtn = new tLDevice
                    {
                        inst = sourceLD.inst,
                        ldName = sourceLD.ldName,
                        desc = sourceLD.desc
                    };
                    CloneLN(sourceLD.LN0, rtn);
                    // An access point without a server gets one with an empty device list, so
                    // Server[0] below always exists.
                    if (targetAP.Server == null) targetAP.Server = new tServer[] { new tServer { LDevice = new List<tLDevice>() } };
                    targetAP.Server[0].LDevice.Add(rtn);
                }
            }
            return rtn;
        }

        /// <summary>
        /// Clones a logical node into targetLD: LN0 replaces the device's LN0, while any other node
        /// is appended after the optional prefix and instance overrides. The node's type template
        /// is imported into the target, and its DOIs go through CopyLNData so that user DOI intIds
        /// are registered or dropped.
        /// </summary>
        public tAnyLN CloneLN(tAnyLN sourceLN, tLDevice targetLD, string prefix = null, string instance = null)
        {
            tAnyLN rtn = sourceLN.CloneObject<tAnyLN>();
            // The clone starts without inputs, datasets, reports or logs; the Import methods merge
            // these separately by name, so copying them here would bring them in without that
            // merge.
            rtn.Inputs = null; rtn.DataSet = null; rtn.ReportControl = null; rtn.LogControl = null;
            if (rtn is LN0 ln0)
            {
                ln0.GSEControl = null;
                ln0.SampledValueControl = null;
                // Assigning LN0 replaces whatever LN0 the device already had.
                targetLD.LN0 = ln0;
            }
            else
            {
                if(prefix!=null) ((tLN)rtn).prefix = prefix;
                if (instance != null) ((tLN)rtn).inst = instance;
                // Only non-LN0 clones are flagged for a configuration revision update.
                rtn.ConfigRevUpdate = true;
                targetLD.LN.Add((tLN)rtn);
            }

            // Imports the LNodeType by name, so the cloned node's lnType resolves in the target's
            // templates.
            targetIED.RelatedSCL.DataTypeTemplates.ImportLNodeType(sourceLN.lnType);
            CopyLNData(sourceLN, rtn);
            return rtn;
        }
        /// <summary>
        /// Checks the intId of a target DOI and then recurses into each non-null SDI. A source user
        /// DOI with that intId that is defined nowhere in the target is cloned into targetUserDOIs,
        /// and the resources its DAIs reference are queued. An intId that has neither a source
        /// definition nor a target predefined DOI is removed. A source match that already exists in
        /// the target changes nothing.
        /// </summary>
        private void CopyUserDOIs(tDOI targetDOI)
        {
            string intId = targetDOI.GetIntId();
            if (intId != null)
            {
                //match in source user doi definition
                DOI sourceDoiMatch = sourceIED.IEC61850Config?.UserDOIs?.DOI.SingleOrDefault(d => d.IntId == intId);
                //not yet defined in target predefined or user doi definition
                if (sourceDoiMatch != null && !targetUserDOIs.Any(d => d.IntId.Equals(intId)) &&
                    !targetIED.IEC61850Config.PredefinedDOIs.DOI.Any(d => d.intId.Equals(intId)))
                {
                    DOI doiClone = sourceDoiMatch.CloneObject<Models.DOI>(true);
                    targetUserDOIs.Add(doiClone);
                    foreach(string resRef in sourceDoiMatch.DAI.SelectMany(dai => dai.References))
                    {
                        // SingleOrDefault throws if two source resources share this IntId; the
                        // exception leaves this method.
                        DataUnit resMatch = externalresources.SingleOrDefault(res => res.IntId == resRef);
                        if (resMatch != null)
                        {
                            NeededIECResources.AddUnique(resMatch);
                        }
                    }
                }
                //no definition available for this intId
                if (sourceDoiMatch == null && !targetIED.IEC61850Config.PredefinedDOIs.DOI.Any(d => d.intId.Equals(intId)))
                {
                    targetDOI.RemoveIntId();
                }
            }
            if (targetDOI.SDI.AnyAndNotNull())
            {
                foreach (tSDI subDOI in targetDOI.SDI)
                {
                    // Recursion enters every SDI, leaf or not.
                    if (subDOI != null)
                    {
                        CopyUserDOIs(subDOI);
                    }
                }
            }
        }
        /// <summary>
        /// Only source DOIs whose name already exists in the target node are copied; others are
        /// skipped, and a null DOI array counts as empty.
        /// </summary>
        public void CopyLNData(tAnyLN sourceLN, tAnyLN targetLN)
        {
            foreach (tDOI sourceDOI in sourceLN.DOI ?? new tDOI[0])
            {
                tDOI targetDOI = targetLN.GetDOI(sourceDOI.name);
                if (targetDOI != null)
                {
                    sourceDOI.CopyDOI(targetDOI);
                    CopyUserDOIs(targetDOI);
                }
            }
        }

        // Return value
        // null: sourceLN.DataSet is null
        // true: import successfully
        // false: import has something wrong
        public bool? ImportDatasets(tAnyLN sourceLN, tAnyLN targetLN, bool needToCheckFCDA = true)
        {
            try
            {
                if (sourceLN.DataSet != null)
                {
                    // Each dataset goes through ImportDataset with FCDA checking; its own
                    // true/false results are not combined here, so true means the loop ran without
                    // an exception reaching this method.
                    sourceLN.DataSet.ForEach(ds =>
                    {
                        ImportDataset(ds, targetLN, needToCheckFCDA);
                    });

                    return true;
                }
                return null;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        // Return value
        // null: sourceDataset is null
        // true: import successfully
        // false: import has something wrong
        public bool? ImportDataset(tDataSet sourceDS, tAnyLN targetLN, bool needToCheckFCDA = true)
        {
            tDataSet rtn;
            try
            {
                if (sourceDS == null)
                {
                    return null;
                }
                // Datasets are matched by name; SingleOrDefault throws on duplicate names, which
                // ends in false.
                rtn = targetLN.DataSet?.SingleOrDefault(ds => ds.name.Equals(sourceDS.name));

                if (rtn == null)
                {
                    // A dataset the target lacks is cloned whole and appended; AddToArray is given
                    // the possibly null DataSet array.
                    rtn = sourceDS.CloneObject<tDataSet>();
                    targetLN.DataSet = targetLN.DataSet.AddToArray(rtn);
                }
                else
                {
                    foreach (tFCDA sourcefcda in sourceDS.FCDA)
                    {
                        // An FCDA is skipped when any target FCDA has the same path. For source
                        // paths A and B against target A, A is skipped and only a clone of B is
                        // appended.
                        if (rtn.FCDA != null && !rtn.FCDA.All(targetfcda => sourcefcda.GetFCDAPath() != targetfcda.GetFCDAPath()))
                        {
                            continue;
                        }
                        rtn.FCDA = rtn.FCDA.AddToArray(sourcefcda.CloneObject<tFCDA>());
                    }
                }  

                // For each source FCDA that does not check out against the target SCL, the
                // referenced LN is cloned from the source into the target, creating its logical
                // device if needed.
                if (needToCheckFCDA)
                {
                    foreach (tFCDA fcda in sourceDS.FCDA)
                    {
                        if (!fcda.CheckFCDA(targetIED.RelatedSCL))
                        {
                            tLDevice LD = sourceIED.RelatedSCL.IED[0].GetLDevice(fcda.ldInst);
                            if (LD != null)
                            {
                                tAnyLN LN = LD.FindAnyLNode(fcda.lnClass, fcda.lnInst, fcda.prefix);
                                if (LN != null)
                                {
                                    tAccessPoint AP = sourceIED.RelatedSCL.IED[0].GetAPcontainingLD(LD);
                                    // The device is looked up or created in the target under the
                                    // same access point name it has in the source.
                                    tLDevice targetLD = GetTargetLD(LD, AP.name);

                                    // The LN is cloned only when the target device lacks a node
                                    // with this class, instance and prefix, so repeated FCDAs into
                                    // one LN clone it once.
                                    if (targetLD.FindAnyLNode(fcda.lnClass, fcda.lnInst, fcda.prefix) == null)
                                        CloneLN((tLN)LN, targetLD);
                                }
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        // Return value
        // null: sourceLN.RCB is null
        // true: import successfully
        // false: import has something wrong
        public bool? ImportRCBs(tAnyLN sourceLN, tAnyLN targetLN)
        {
            if (sourceLN.ReportControl == null)
            {
                return null;
            }
            try
            {
                // The whole array is cloned up front, so the RCBs placed into the target are
                // independent of the source objects.
                tReportControl[] newRCBs = sourceLN.ReportControl.CloneObject<tReportControl[]>();
                for (int i = 0; i < newRCBs.Length; i++)
                {
                    tReportControl newRCB = newRCBs[i];
                    tReportControl actualRCB = targetLN.ReportControl?.SingleOrDefault(rc => rc.name == newRCB.name);
                    if (actualRCB != null)
                    {
                        // Before replacement, the clients of the incoming RCB are removed from the
                        // existing one through RemoveClientLN, which is given the target SCL.
                        if (actualRCB.RptEnabled != null && actualRCB.RptEnabled.ClientLN != null &&
                            newRCB.RptEnabled != null && newRCB.RptEnabled.ClientLN != null)
                        {
                            foreach (tClientLN cLN in newRCB.RptEnabled.ClientLN)
                            {
                                actualRCB.RptEnabled.RemoveClientLN(cLN, this.targetIED.RelatedSCL);
                            }
                        }
                        
                        
                        // The existing RCB is replaced at its position, keeping the order of the
                        // target's report controls.
                        int index = Array.IndexOf(targetLN.ReportControl, actualRCB);
                        targetLN.ReportControl[index] = newRCB;
                    }
                    else
                    {
                        targetLN.ReportControl = targetLN.ReportControl.AddToArray(newRCB);
                    }
                    // The dataset named by datSet is imported with FCDA checking; when no dataset
                    // matches, ImportDataset gets null and returns null without changes.
                    tDataSet dataset = sourceLN.DataSet.SingleOrDefault(ds => ds.name.Equals(newRCB.datSet));
                    ImportDataset(dataset, targetLN, true);
                    if(newRCB.RptEnabled!=null && newRCB.RptEnabled.ClientLN != null)
                    {
                        foreach(tClientLN cLN in newRCB.RptEnabled.ClientLN)
                        {
                            // Each client LN is refreshed against the target IED using its own
                            // current field values.
                            cLN.UpdateClientLNValue(cLN.iedName, cLN.apRef, cLN.ldInst, cLN.lnClass, cLN.prefix, cLN.lnInst, targetIED);
                        }
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        //Return value
        // null: sourceLN.GooseCB is null
        // true: import successfully
        // false: import has something wrong
        public bool? ImportGCBs(tAccessPoint sourceaP, tLDevice sourceLD, tLN0 sourceLN, tLN0 targetLN)
        {
            if (sourceLN.GSEControl == null)
            {
                return null;
            }
            try
            {
                // GOOSE control blocks are replaced or appended by name like RCBs; in addition
                // their GSE communication entry is copied into the matching connected access point
                // of the target.
                tGSEControl[] newGCBs = sourceLN.GSEControl.CloneObject<tGSEControl[]>();
                for (int i = 0; i < newGCBs.Length; i++)
                {
                    tGSEControl newGCB = newGCBs[i];
                    tGSEControl actualGCB = targetLN.GSEControl?.SingleOrDefault(rc => rc.name == newGCB.name);
                    if (actualGCB != null)
                    {
                        int index = Array.IndexOf(targetLN.GSEControl, actualGCB);
                        targetLN.GSEControl[index] = newGCB;
                    }
                    else
                    {
                        targetLN.GSEControl = targetLN.GSEControl.AddToArray(newGCB);
                    }

                    //GOOSE
                    tConnectedAP apOrigin = sourceIED.RelatedSCL.GetConnectedAP(sourceIED.RelatedSCL.IED[0].name, sourceLD.inst, newGCB.name);

                    // The source GSE entry is found through the connected AP that carries this
                    // device and control block name in the source communication section.
                    tGSE dataSource = apOrigin.GetGSE(sourceLD.inst, newGCB.name);
                    tConnectedAP cap = targetIED.RelatedSCL.GetConnectedAP(targetIED.RelatedSCL.IED[0].name, apOrigin.apName);

                    if(cap == null)
                    {// In case the source IEC file have incorrect ap name in ConnectedAP
                        // The fallback uses the apName of the first ServerAt of the source access
                        // point that has the same name, and records a warning through
                        // AddMessage(true), which appends the processed text.
                        tAccessPoint acp = sourceIED.RelatedSCL.IED[0].AccessPoint.SingleOrDefault(ch => { return ch.name == apOrigin.apName; });
                        cap = targetIED.RelatedSCL.GetConnectedAP(targetIED.RelatedSCL.IED[0].name, acp.ServerAt[0].apName);
                        string msgcap = "GCB WARNING: " + apOrigin.apName + " does not exist " + newGCB.name + " imported to " + cap.apName;
                        AddMessage(true, msgcap);
                    }

                    // A clone of the source GSE replaces a target entry with the same ldInst and
                    // cbName in place, or is appended.
                    tGSE dataOverWrite = dataSource.CloneObject<tGSE>();
                    tGSE dataTarget = cap.GetGSE(dataOverWrite.ldInst, dataOverWrite.cbName);
                    if (dataTarget != null)
                    {
                        int index = Array.IndexOf(cap.GSE, dataTarget);
                        cap.GSE[index] = dataOverWrite;
                    }
                    else
                    {
                        cap.GSE = cap.GSE.AddToArray(dataOverWrite);
                    }

                    //Import dataset for GOOSE
                    tDataSet dataset = sourceLN.DataSet?.SingleOrDefault(ds => ds.name.Equals(newGCB.datSet));
                    // GOOSE datasets are imported without the FCDA check, so referenced LNs are
                    // not cloned into the target.
                    ImportDataset(dataset, targetLN, false);
                }
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        //Return value
        // null: sourceLN.SampledValueControl is null
        // true: import successfully
        // false: import has something wrong
        public bool? ImportSMVs(tAccessPoint sourceaP, tLDevice sourceLD, tLN0 sourceLN, tLN0 targetLN)
        {
            if (sourceLN.SampledValueControl == null)
            {
                return null;
            }
            try
            {
                // Same replace-or-append by name as GOOSE, with the SMV communication entry copied
                // into the target connected AP.
                tSampledValueControl[] newSMVs = sourceLN.SampledValueControl.CloneObject<tSampledValueControl[]>();
                for (int i = 0; i < newSMVs.Length; i++)
                {
                    tSampledValueControl newSMV = newSMVs[i];
                    tSampledValueControl actualSMV = targetLN.SampledValueControl?.SingleOrDefault(rc => rc.name == newSMV.name);
                    if (actualSMV != null)
                    {
                        int index = Array.IndexOf(targetLN.SampledValueControl, actualSMV);
                        targetLN.SampledValueControl[index] = newSMV;
                    }
                    else
                    {
                        targetLN.SampledValueControl = targetLN.SampledValueControl.AddToArray(newSMV);
                    }

                    //SMV
                    tConnectedAP apOrigin = sourceIED.RelatedSCL.GetConnectedAP(sourceIED.RelatedSCL.IED[0].name, sourceLD.inst, newSMV.name);
                    tSMV dataSource = apOrigin.GetSMV(sourceLD.inst, newSMV.name);
                    tConnectedAP cap = targetIED.RelatedSCL.GetConnectedAP(targetIED.RelatedSCL.IED[0].name, apOrigin.apName);
                    // Unlike GOOSE there is no fallback access point: an error message is recorded
                    // and the method returns true at once.
                    if (cap == null)
                    {
                        string msgcap = "ERROR: SMV not imported " + apOrigin.apName + " does not exist";
                        AddMessage(true, msgcap);
                        return true;
                    }
                    tSMV dataOverWrite = dataSource.CloneObject<tSMV>();
                    tSMV dataTarget = cap.GetSMV(dataOverWrite.ldInst, dataOverWrite.cbName);
                    if (dataTarget != null)
                    {
                        int index = Array.IndexOf(cap.SMV, dataTarget);
                        cap.SMV[index] = dataOverWrite;
                    }
                    else
                    {
                        cap.SMV = cap.SMV.AddToArray(dataOverWrite);
                    }
                    
                    //Import dataset for SMV
                    tDataSet dataset = sourceLN.DataSet?.SingleOrDefault(ds => ds.name.Equals(newSMV.datSet));
                    // Sample value datasets are imported with the FCDA check.
                    ImportDataset(dataset, targetLN, true);
                }
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Replaces or appends log control blocks by name and imports each one's dataset with FCDA
        /// checking. It returns null without log controls, false on any exception and true
        /// otherwise.
        /// </summary>
        public bool? ImportLCBs(tAnyLN sourceLN, tAnyLN targetLN)
        {
            if (sourceLN.LogControl == null)
            {
                return null;
            }
            try
            {
                tLogControl[] newLCBs = sourceLN.LogControl.CloneObject<tLogControl[]>();
                for (int i = 0; i < newLCBs.Length; i++)
                {
                    tLogControl newLCB = newLCBs[i];
                    tLogControl actualLCB = targetLN.LogControl?.SingleOrDefault(rc => rc.name == newLCB.name);
                    if (actualLCB != null)
                    {
                        int index = Array.IndexOf(targetLN.LogControl, actualLCB);
                        targetLN.LogControl[index] = newLCB;
                    }
                    else
                    {
                        targetLN.LogControl = targetLN.LogControl.AddToArray(newLCB);
                    }
                    tDataSet dataset = sourceLN.DataSet.SingleOrDefault(ds => ds.name.Equals(newLCB.datSet));
                    ImportDataset(dataset, targetLN, true);
                }
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        // Return value
        // null: sourceLN has no ExtRef
        // true: import successfully
        // false: import has something wrong
        public bool? ImportExtRefs(tAnyLN sourceLN, tAnyLN targetLN)
        {
            if (sourceLN.Inputs == null || !sourceLN.Inputs.ExtRef.AnyAndNotNull())
            {
                return null;
            }
            try
            {
                // Inputs whose iedName is empty or equals the source IED's own name need no
                // publisher in the target.
                string ownName = sourceIED.RelatedSCL?.IED[0].name;
                foreach (tExtRef extRef in sourceLN.Inputs.ExtRef)
                {
                    // A subscription to another IED needs its publisher (connected AP, control block,
                    // dataset and LN), taken from the external SCL, in the target SCL first.
                    if (!string.IsNullOrEmpty(extRef.iedName) && extRef.iedName != ownName &&
                        !extRef.AddPublisherReference(targetIED))
                    {
                        // A subscription whose publisher could not be added is recorded as an
                        // error message (AddMessage with false appends ": ERROR") and is not
                        // copied.
                        AddMessage(false, extRef.iedName + " " + extRef.srcCBName + " -> " + extRef.intAddr);
                        continue;
                    }
                    // Each input address keeps one source: a target ExtRef with the same intAddr is
                    // replaced.
                    tExtRef existing = targetLN.Inputs?.ExtRef?.FirstOrDefault(ext => ext.intAddr != null && ext.intAddr == extRef.intAddr);
                    if (existing != null)
                    {
                        // RemoveExtRef is given the target SCL along with the replaced input.
                        targetLN.RemoveExtRef(existing, targetIED.RelatedSCL);
                    }
                    if (targetLN.Inputs == null)
                    {
                        targetLN.Inputs = new tInputs();
                    }
                    targetLN.Inputs.ExtRef = targetLN.Inputs.ExtRef.AddToArray(extRef.CloneObject<tExtRef>());
                    // The resources the input feeds go in with the GOOSE resources.
                    extRef.GetResources(externalresources).ForEach(res => NeededGooseResources.AddUnique(res));
                }
                return true;
            }
            catch (Exception e)
            {
                return false;
            }
        }
        #endregion

        #region DATAINSERTER METHODS
        /// <summary>
        /// Runs after the imports have filled the two resource lists. Insertable resources go
        /// through InsertElement, whose non-null result means success; others go through
        /// CopyElement. A resource that fails loses its IntId in the target.
        /// ProcessConfigAutoElements and UpdateElementsIntID run once after both lists are done.
        /// </summary>
        public void InsertRelatedResources(bool forceRemoveExtref=false)
        {
            NeededIECResources.ForEach(res =>
            {
                bool success = false;
                if (DataInsert.IsInsertable(res))
                {
                    success = inserter.InsertElement(res) != null;
                }
                else
                {
                    success = inserter.CopyElement(res, true, null, true);
                }

                if (!success)
                {
                    // IEC resources always pass false here; only GOOSE resources use
                    // forceRemoveExtref.
                    res.RemoveIntID(targetIED, false);
                }
            });
            NeededGooseResources.ForEach(res =>
            {
                bool success = false;
                if (DataInsert.IsInsertable(res))
                {
                    DataUnit duRes = inserter.InsertElement(res);
                    if (duRes != null)
                    {
                        // An inserted GOOSE resource is marked as occupied by "ExtRef".
                        duRes.CanSetValueOccupy("ExtRef");
                        success = true;
                    }
                }
                else
                {
                    success = inserter.CopyElement(res, true, null, true);
                    // A copied resource is marked through the constructor-time target snapshot,
                    // matched by Id; if it is not in that snapshot, nothing is marked, and the
                    // success flag still comes from CopyElement.
                    DataUnit existingGooseRes = targetresources.SingleOrDefault(item => item.Id == res.Id);
                    existingGooseRes?.CanSetValueOccupy("ExtRef");
                }

                if (!success)
                {
                    res.RemoveIntID(targetIED, forceRemoveExtref);
                }
            });
            inserter.ProcessConfigAutoElements();
            inserter.UpdateElementsIntID();
        }

        /// <summary>
        /// A null result records nothing. false appends ": ERROR" and true appends processedText,
        /// so AddMessage(true, "X") passes "X - " plus the translated "Processed" to the inserter.
        /// </summary>
        public void AddMessage(bool? res, string msg)
        {
            if (res != null)
            {
                msg += (res == false ? ": ERROR" : processedText);
                inserter.AddMessage(msg);
            }
        }
        #endregion
    }
}
