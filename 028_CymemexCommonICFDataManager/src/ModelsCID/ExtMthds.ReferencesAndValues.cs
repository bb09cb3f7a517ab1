/*
 * Keeps the shared ICF project consistent when a publishing IED's control blocks, datasets or
 * access points change. It walks every IED in DataSource.ICF and edits the copies of the
 * publisher's model held by the current IED and by subscribers that have a dynamic model. It bumps
 * configuration revisions and swaps or renames control blocks and their GSE/SMV address entries.
 * It also adds, removes or restores subscriber ExtRefs. Small helpers read and write DA/DAI values
 * by setting group and check a value against its basic type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.CentralError;
using Cymemex.Common.Infrastructure;

namespace Cymemex.Common.ICFDataManager.ModelsCID
{
    public static partial class ExtMthds
    {
        /// <summary>
        /// Bumps confRev on every report, GOOSE and SV control block in the LN and clears each
        /// ConfRevUpdate flag, so each pending change is counted once. A reset sets 10000. A
        /// flagged block goes up by 10000 unless initializeOnly is set, so 20000 becomes 30000. A
        /// report block whose confRev is 0 also starts at 10000.
        /// </summary>
        private static void IncreaseConfRev(this tAnyLN ln, bool reset, bool initializeOnly, IED currentIED, string ldInst)
        {

            if (ln.ReportControl.AnyAndNotNull())
            {
                foreach (var rc in ln.ReportControl)
                {
                    // For report blocks a confRev of 0 is treated like a reset, so a fresh block
                    // starts at 10000 rather than 0; GOOSE and SV blocks below only do this on
                    // reset.
                    if (reset || rc.confRev == 0)
                        rc.confRev = 10000;
                    else if (rc.ConfRevUpdate && !initializeOnly)
                        rc.confRev += 10000;
                    rc.ConfRevUpdate = false;
                }
            }
            if (ln is tLN0 ln0)
            {
                if (ln0.GSEControl.AnyAndNotNull())
                {
                    foreach (var gc in ln0.GSEControl)
                    {
                        // The snapshot is taken before the change and compared after it. Only a
                        // changed revision is pushed to the other IEDs' copies.
                        var _gc = DataOperators.CloneObject(gc, false);
                        if (reset)
                            gc.confRev = 10000;
                        else if (gc.ConfRevUpdate && !initializeOnly)
                            gc.confRev += 10000;
                        // The snapshot has the same name as gc, so the update call only swaps the
                        // block object into the copies and never renames.
                        if (_gc.confRev != gc.confRev)
                            UpdateGSEControlReferences(_gc, gc, currentIED, ldInst);
                        gc.ConfRevUpdate = false;
                    }
                }
                if (ln0.SampledValueControl.AnyAndNotNull())
                {
                    foreach (var gc in ln0.SampledValueControl)
                    {
                        var _gc = DataOperators.CloneObject(gc, false);
                        if (reset)
                            gc.confRev = 10000;
                        else if (gc.ConfRevUpdate && !initializeOnly)
                            gc.confRev += 10000;
                        if (_gc.confRev != gc.confRev)
                            UpdateSampledValueControlReferences(_gc, gc, currentIED, ldInst);
                        gc.ConfRevUpdate = false;
                    }
                }
            }
        }

        /// <summary>
        /// Renames a dataset and updates its description in the current IED and in every
        /// dynamic-model subscriber's copy of the publishing IED. The publisher is matched by the
        /// name of the first IED in currentIED's SCL.
        /// </summary>
        public static void UpdateDataSetReferences(this tDataSet oldDataSet, tDataSet newDataSet, string ldInst, IED currentIED)
        {
            foreach (var ied in DataSource.ICF.IEDs)
            {
                if (ied.RelatedSCL != null)
                {
                    if (ied != currentIED && !ied.DynamicModel())
                        continue;
                    var _ied = ied.SCL.IED.SingleOrDefault(ie => ie.name == currentIED.SCL.IED[0].name);
                    var ld = _ied?.GetLDevice(ldInst);
                    if (ld != null)
                    {
                        // SingleOrDefault throws if two datasets share the old name.
                        var ds = ld.LN0.DataSet.SingleOrDefault(dat => dat.name == oldDataSet.name);
                        if (ds != null)
                        {
                            if (oldDataSet.name != newDataSet.name)
                            {
                                // Control blocks are retargeted before the dataset is renamed,
                                // because GetContainedCBs finds them by the old dataset name.
                                ld.LN0.GetContainedCBs(oldDataSet.name).ForEach(cb => { cb.DatSet = newDataSet.name; });
                                ds.name = newDataSet.name;
                            }
                            if (oldDataSet.desc != newDataSet.desc)
                            {
                                ds.desc = newDataSet.desc;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the GOOSE control block in each relevant IED's copy of the publisher with
        /// newControlblock, found by its old name. On a rename it also updates the GSE address
        /// entry's cbName. In other IEDs it also updates the srcCBName of their GOOSE ExtRefs.
        /// </summary>
        public static void UpdateGSEControlReferences(this tGSEControl oldControlblock, tGSEControl newControlblock, IED currentIED, string ldinst)
        {
            var oldName = oldControlblock.name;
            var newName = newControlblock.name;
            var changeName = oldName != newName;

            foreach (IED ied in DataSource.ICF.IEDs)
            {
                if (ied.RelatedSCL != null)
                {
                    if (ied != currentIED && !ied.DynamicModel()) continue;
                    // An IED is touched only if its related SCL holds a connected AP for this
                    // publisher, LD and old block name; otherwise nothing in it changes.
                    var connectedAP = ied.RelatedSCL.GetConnectedAP(currentIED.SCL.IED[0].name, ldinst, oldName);
                    if (connectedAP != null)
                    {
                        var _ied = ied.SCL.IED.SingleOrDefault(ie => ie.name == currentIED.SCL.IED[0].name);
                        var ld = _ied.GetLDevice(ldinst);
                        var ln0 = ld.LN0;
                        var _newControlblock = ln0.GetGSEControl(oldName);
                        // Replace a newControlBlock over oldControlBlock
                        int controlBlockPosition = Array.IndexOf(ln0.GSEControl, _newControlblock);
                        if (controlBlockPosition >= 0)
                            ln0.GSEControl[controlBlockPosition] = newControlblock;

                        if (changeName)
                        {
                            var _cbGse = connectedAP.GetGSE(ldinst, oldName);
                            if (_cbGse != null)
                            {
                                _cbGse.cbName = newName;

                                // If is not same IED, I have to change all related tExt that reference this IED, CB and LD

                                if (!ied.Equals(currentIED))
                                {
                                    // ToArray takes the full set of matches before any srcCBName
                                    // is changed. Only ExtRefs with GOOSE service type for this
                                    // IED, LD and old name are renamed.
                                    foreach (var ext in 
                                        ied.RelatedSCL.GetAllExtRefs().Where(ext => ext.iedName == currentIED.SCL.IED[0].name && ext.srcCBName == oldName && ext.srcLDInst == ldinst && ext.serviceType == tServiceType.GOOSE).ToArray())
                                    {
                                        ext.srcCBName = newName;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sampled-value version of UpdateGSEControlReferences. It swaps the SampledValueControl in
        /// the LN0 copies, renames the SMV address entry, and renames the SMV ExtRefs of other IEDs
        /// on a name change.
        /// </summary>
        public static void UpdateSampledValueControlReferences(this tSampledValueControl oldControlblock, tSampledValueControl newControlblock, IED currentIED, string ldinst)
        {
            var oldName = oldControlblock.name;
            var newName = newControlblock.name;
            var changeName = oldName != newName;

            foreach (IED ied in DataSource.ICF.IEDs)
            {
                if (ied.RelatedSCL != null)
                {
                    if (ied != currentIED && !ied.DynamicModel()) continue;
                    var connectedAP = ied.RelatedSCL.GetConnectedAP(currentIED.SCL.IED[0].name, ldinst, oldName);
                    if (connectedAP != null)
                    {
                        var _ied = ied.SCL.IED.SingleOrDefault(ie => ie.name == currentIED.SCL.IED[0].name);
                        var ld = _ied.GetLDevice(ldinst);
                        var ln0 = ld.LN0;
                        var _newControlblock = ln0.GetSVControl(oldName);
                        // Replace a newControlBlock over oldControlBlock
                        int controlBlockPosition = Array.IndexOf(ln0.SampledValueControl, _newControlblock);
                        if (controlBlockPosition >= 0)
                            ln0.SampledValueControl[controlBlockPosition] = newControlblock;

                        if (changeName)
                        {
                            var _cbSmv = connectedAP.GetSMV(ldinst, oldName);
                            if (_cbSmv != null)
                            {
                                _cbSmv.cbName = newName;

                                // If is not same IED, I have to change all related tExt that reference this IED, CB and LD

                                if (!ied.Equals(currentIED))
                                {
                                    // Only ExtRefs with SMV service type are matched, so a GOOSE
                                    // block with the same name in the same LD is left alone.
                                    foreach (var ext in
                                        ied.RelatedSCL.GetAllExtRefs().Where(ext => ext.iedName == currentIED.SCL.IED[0].name && ext.srcCBName == oldName && ext.srcLDInst == ldinst && ext.serviceType == tServiceType.SMV).ToArray())
                                    {
                                        ext.srcCBName = newName;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes, from every other dynamic-model IED that is linked to this block through a
        /// connected AP, the ExtRefs that subscribe to the block. With recoverExtref, it re-adds
        /// the ExtRefs whose source FCDA still exists in the publisher's SCL. That lets a
        /// subscription survive a change to the block.
        /// </summary>
        public static void RemoveControlBlockReferences(this tControl cb, string ldInst, IED currentIED, bool recoverExtref = false)
        {
            foreach (IED ied in DataSource.ICF.IEDs)
            {
                if (!ied.Equals(currentIED) && ied.RelatedSCL != null && ied.DynamicModel() &&
                    ied.SCL.GetConnectedAP(currentIED.SCL.IED[0].name, ldInst, cb.name) != null)
                {
                    var _elems = cb.RemoveExtrefs(ldInst, ied, currentIED.RelatedSCL);
                    if (recoverExtref && _elems.AnyAndNotNull())
                    {
                        // Sets the shared DataSource.ExternalSCL to the publisher's SCL before the
                        // FCDA lookups and publisher-reference calls that follow.
                        DataSource.ExternalSCL = currentIED.RelatedSCL;
                        foreach (var elem in _elems)
                        {
                            if (elem.Item2.GetSourceFCDA(currentIED.SCL) != null)
                            {
                                // The ExtRef goes back onto the same LN it was removed from, and a
                                // missing Inputs element is created first.
                                if (elem.Item1.Inputs == null)
                                    elem.Item1.Inputs = new tInputs();
                                elem.Item1.Inputs.ExtRef = elem.Item1.Inputs.ExtRef.AddToArray(elem.Item2);
                                elem.Item2.AddPublisherReference(ied);
                            }
                        }
                    }
                    // Runs for every linked IED, whether or not any ExtRef was removed or
                    // restored.
                    ied.CheckResourcesInExtRefs();
                }
            }
        }

        /// <summary>
        /// Puts the given GSE or SMV address entry in place of the one with the same LD and block
        /// name. This is done in the connected AP of the named publisher in its own SCL and in each
        /// dynamic-model subscriber's SCL.
        /// </summary>
        public static void UpdateControlBlockAddressesReferences(this tControlBlock controlBlock, string iedname)
        {
            foreach (IED ied in DataSource.ICF.IEDs)
            {
                if (ied.RelatedSCL != null)
                {
                    // The publisher is recognised by its first IED name, not by object identity as
                    // in the methods above.
                    if (ied.RelatedSCL.IED[0].name != iedname && !ied.DynamicModel()) continue;
                    var connectedAP = ied.RelatedSCL.GetConnectedAP(iedname, controlBlock.ldInst, controlBlock.cbName);
                    if (connectedAP != null)
                    {
                        // Anything that is not a tGSE is handled as a tSMV.
                        if (controlBlock is tGSE)
                        {
                            // GOOSE
                            tGSE cbGOOSE = controlBlock as tGSE;
                            tGSE _cbGse = connectedAP.GetGSE(cbGOOSE.ldInst, cbGOOSE.cbName);
                            int index = Array.IndexOf(connectedAP.GSE, _cbGse);
                            if (index >= 0)
                                connectedAP.GSE[index] = cbGOOSE;
                        }
                        else
                        {
                            // SMV
                            tSMV cbSMV = controlBlock as tSMV;
                            tSMV _cbSmv = connectedAP.GetSMV(cbSMV.ldInst, cbSMV.cbName);
                            int index = Array.IndexOf(connectedAP.SMV, _cbSmv);
                            if (index >= 0)
                                connectedAP.SMV[index] = cbSMV;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each control block that carries the dataset, copies the dataset into the publisher
        /// copy held by every other dynamic-model IED linked to that block. A dataset shared by two
        /// blocks is passed to AddPublisherDataSet once per block for each such IED.
        /// </summary>
        public static void AddFCDAs(this tDataSet dataset, IEnumerable<tControl> cblist, IED currentIED, string ldInst)
        {
            // Set once for the whole loop, so every AddPublisherDataSet call sees the current
            // publisher's SCL as the external SCL.
            DataSource.ExternalSCL = currentIED.RelatedSCL;
            foreach (var control in cblist)
            {
                string cbRef = control.name;
                foreach (IED ied in DataSource.ICF.IEDs)
                {
                    if (!ied.Equals(currentIED) && ied.RelatedSCL != null && ied.DynamicModel())
                    {
                        var connectedAP = ied.RelatedSCL.GetConnectedAP(currentIED.SCL.IED[0].name, ldInst, cbRef);
                        if (connectedAP != null)
                        {
                            var _ied = ied.SCL.IED.SingleOrDefault(ie => ie.name == currentIED.SCL.IED[0].name);
                            var ld = _ied.GetLDevice(ldInst);
                            if (ld != null)
                            {
                                ied.RelatedSCL.AddPublisherDataSet(dataset,
                                    ld, currentIED.RelatedSCL.IED[0].name, connectedAP.apName);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds one ExtRef per FCDA that would subscribe to this block, with the FCDA's data path
        /// and the given source LD and IED name. It attaches them to nothing. An empty FCDA list
        /// gives an empty list. The service type is GOOSE for a tGSEControl and SMV for any other
        /// block.
        /// </summary>
        public static List<tExtRef> PossibleExtRefs(this tControl cb, string iedName, string srcLDInst, IEnumerable<tFCDA> lstFCDAs)
        {
            List<tExtRef> extref = new List<tExtRef>();

            foreach (tFCDA fcda in lstFCDAs)
            {
                tExtRef eref = new tExtRef();
                eref.iedName = iedName;
                eref.ldInst = fcda.ldInst;
                eref.lnClass = fcda.lnClass;
                eref.lnInst = fcda.lnInst;
                eref.prefix = fcda.prefix;
                eref.doName = fcda.doName;
                eref.daName = fcda.daName;
                eref.srcLDInst = srcLDInst;
                eref.srcCBName = cb.name;
                eref.serviceTypeSpecified = true;
                eref.serviceType = cb is tGSEControl ? tServiceType.GOOSE : tServiceType.SMV;
                extref.Add(eref);
            }
            return extref;
        }

        /// <summary>
        /// After FCDAs are removed from a dataset, refreshes the dataset in each dynamic-model
        /// subscriber's copy of the publisher. Then it drops that subscriber's ExtRefs, on the
        /// affected blocks, that are invalid or whose source FCDA can no longer be found.
        /// </summary>
        public static void RemoveFCDAsReferences(this tDataSet dataset, IEnumerable<tFCDA> deletedFCDAs, IEnumerable<tControl> cblist, 
            string ldInst, SCL currentSCL)
        {
            foreach (IED ied in DataSource.ICF.IEDs)
            {
                bool _shouldCheckResourceInExtRef = false;
                // The publisher itself is skipped by comparing SCL objects, not IED objects.
                if (!ied.SCL.Equals(currentSCL) && ied.RelatedSCL != null && ied.DynamicModel())
                {
                    foreach (var cb in cblist)
                    {
                        var connectedAP = ied.RelatedSCL.GetConnectedAP(currentSCL.IED[0].name, ldInst, cb.name);
                        if (connectedAP != null)
                        {
                            var _ied = ied.SCL.IED.SingleOrDefault(ie => ie.name == currentSCL.IED[0].name);
                            var ld = _ied?.GetLDevice(ldInst);
                            if (ld != null)
                                CopyPublisherDataSet(dataset, ld);
                            foreach (var ln in ied.RelatedSCL.GetAllLNodes().Where(ln => ln.Inputs != null))
                            {
                                // Unlike RemoveExtrefs, this filter does not check serviceType, so
                                // GOOSE and SMV ExtRefs with the same block name and LD both
                                // qualify.
                                foreach (var extRef in ln.Inputs.ExtRef.WhereNotNull().Where(ext => ext.iedName == currentSCL.IED[0].name && 
                                    ext.srcCBName == cb.name && ext.srcLDInst == ldInst))
                                {
                                    if (extRef.InvalidExtRef() || extRef.GetSourceFCDA(ied.RelatedSCL) == null)
                                    {
                                        ln.RemoveExtRef(extRef, ied.RelatedSCL);
                                        _shouldCheckResourceInExtRef = true;
                                    }
                                }
                            }
                        }
                    }
                    // The resource check runs only if at least one ExtRef was removed from this
                    // IED.
                    if (_shouldCheckResourceInExtRef)
                        ied.CheckResourcesInExtRefs();
                }
            }
        }

        /// <summary>
        /// Removes subscriber references for every control block that uses this dataset, limited to
        /// blocks of type tControlWithIEDName. ExtRefs are not restored.
        /// </summary>
        public static void RemoveDataSetReferences(this tDataSet dataset, tLDevice ldevice, IED currentIED)
        {
            foreach (var cb in ldevice.LN0.GetContainedCBs(dataset.name).OfType<tControlWithIEDName>())
            {
                cb.RemoveControlBlockReferences(ldevice.inst, currentIED);
            }
        }

        /// <summary>
        /// Removes from the IED's related SCL every ExtRef that names this publisher, block, LD and
        /// service type. It returns each removed ExtRef with the LN that held it, so a caller such
        /// as RemoveControlBlockReferences can put it back. No match gives an empty list.
        /// </summary>
        public static List<Tuple<tAnyLN, tExtRef>> RemoveExtrefs(this tControl cb, string lInst, IED ied, SCL sclPublisher, bool checkFCDA = false)
        {
            var _elems = new List<Tuple<tAnyLN, tExtRef>>();
            var serviceType = cb is tGSEControl ? tServiceType.GOOSE : tServiceType.SMV;
            foreach (var ln in ied.RelatedSCL.GetAllLNodes().Where(ln => ln.Inputs != null))
            {
                foreach (var extRef in ln.Inputs.ExtRef.WhereNotNull().Where(ext => ext.iedName == sclPublisher.IED[0].name && 
                    ext.srcCBName == cb.name && ext.srcLDInst == lInst && ext.serviceType == serviceType))
                {
                    ln.RemoveExtRef(extRef, ied.RelatedSCL);
                    _elems.Add(new Tuple<tAnyLN, tExtRef>(ln, extRef));
                }
            }
            return _elems;
        }

        /// <summary>
        /// Moves the GSE/SMV address entries of the given blocks from the publisher's old access
        /// point to the new one. It does this in the publisher's own SCL and in each dynamic-model
        /// subscriber's SCL. A null or empty block list does nothing.
        /// </summary>
        public static void UpdateCbsAPReferences(this tConnectedAP oldAp, tConnectedAP newAp, IED currentIED, List<tControlBlock> cbs = null)
        {
            if (!cbs.AnyAndNotNull())
                return;
            // Finds the subnetwork that holds the new AP in the publisher's own SCL. Its name is
            // used to find or create the matching subnetwork in every other IED's SCL.
            var newsb = currentIED.RelatedSCL.Communication.SubNetwork.SingleOrDefault(sub => 
                sub.ConnectedAP != null && sub.ConnectedAP.Any (ap => ap.iedName == currentIED.RelatedSCL.IED[0].name && ap.apName == newAp.apName));
            foreach (IED ied in DataSource.ICF.IEDs)
            {
                if (ied.RelatedSCL == null)
                    continue;
                if (ied != currentIED && !ied.DynamicModel()) 
                    continue;
                // An IED whose SCL has no subnetwork with the old AP is skipped. SingleOrDefault
                // throws if several subnetworks contain it.
                var sb = ied.RelatedSCL.Communication.SubNetwork.SingleOrDefault(sub => 
                    sub.ConnectedAP != null && sub.ConnectedAP.Any (ap => ap.iedName == currentIED.RelatedSCL.IED[0].name && ap.apName == oldAp.apName));
                if (sb == null)
                    continue;
                foreach (tControlBlock cb in cbs)
                {
                    var connectedAP = ied.RelatedSCL.GetConnectedAP(currentIED.RelatedSCL.IED[0].name, cb.ldInst, cb.cbName, oldAp.apName);
                    if (connectedAP != null)
                    {
                        tControlBlock cbFree = null;
                        if (cb is tGSE)
                        {
                            cbFree = ied.RelatedSCL.GetGSE(currentIED.RelatedSCL.IED[0].name, cb.ldInst, cb.cbName, oldAp.apName);
                            // The existing address entry is taken out of the old AP and moved as
                            // the same object, so its address details go with it.
                            connectedAP.GSE = connectedAP.GSE.DeleteFromArray(cbFree as tGSE);
                        }
                        else
                        {
                            cbFree = ied.RelatedSCL.GetSMV(currentIED.RelatedSCL.IED[0].name, cb.ldInst, cb.cbName, oldAp.apName);
                            connectedAP.SMV = connectedAP.SMV.DeleteFromArray(cbFree as tSMV);
                        }
                        // Runs after the entry is removed, so an old AP that is left with no
                        // blocks can be dropped from its subnetwork.
                        RemoveConnectedAPIfNotInUse(sb, connectedAP, ied.RelatedSCL);

                        if (!ied.RelatedSCL.Communication.SubNetwork.AnyAndNotNull (at => at.name == newsb.name))
                        {
                            tSubNetwork subnetwork = new tSubNetwork() { name = newsb.name };
                            ied.RelatedSCL.Communication.SubNetwork.Add(subnetwork);
                        }
                        tSubNetwork newsbCBs = ied.RelatedSCL.Communication.SubNetwork.SingleOrDefault(at => at.name == newsb.name);
                        if (newsbCBs != null)
                        {
                            // An existing connected AP for the new access point is reused, and a
                            // new one is created only when none is found, so moving several blocks
                            // does not duplicate the AP.
                            var apCBs = ied.RelatedSCL.GetConnectedAP(currentIED.RelatedSCL.IED[0].name, newAp.apName);
                            if (apCBs == null)
                            {
                                apCBs = new tConnectedAP() { iedName = connectedAP.iedName, apName = newAp.apName };
                                newsbCBs.ConnectedAP = newsbCBs.ConnectedAP.AddToArray(apCBs);
                            }
                            if (cb is tGSE)
                                apCBs.GSE = apCBs.GSE.AddToArray(cbFree as tGSE);
                            if (cb is tSMV)
                                apCBs.SMV = apCBs.SMV.AddToArray(cbFree as tSMV);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True only for the exact basic type name "Struct".
        /// </summary>
        public static bool IsStruct(this tAbstractDataAttribute tda)
        {
            return tda.bType == "Struct";
        }

        public static bool IsQ(this tAbstractDataAttribute tda)
        {
            return tda.name == "q";
        }
        public static bool IsT(this tAbstractDataAttribute tda)
        {
            return tda.name == "t";
        }

        /// <summary>
        /// Treats the FCDA as sampled-value data unless its DO type has a CDC other than "SAV". A
        /// missing CDC counts as SAV.
        /// </summary>
        public static bool IsSVA(this tFCDA fcda, tIED ied, tDataTypeTemplates dataTypeTemplate)
        {
            var doType = fcda.GetDOTypeFromFCDA(ied, dataTypeTemplate);
            if (doType.cdc != null && doType.cdc != "SAV")
                return false;
            return true;
        }

        /// <summary>
        /// Returns the index-th value of a DA or BDA, or null for a null attribute or null Val. A
        /// positive index past the end gives null. Index 0 on an empty array, or a negative index,
        /// throws; the error is logged and null is returned.
        /// </summary>
        public static string GetValue(this tAbstractDataAttribute da, int index = 0)
        {
            try
            {
                if (index > 0 && (da == null || da.Val == null || da.Val.Length <= index))
                    return null;
                return da == null ? null : da.Val == null ? null : da.Val[index].Value;
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.Error,
                       CentralConsoleAndErrorManager.ErrorDetails.Minimal, $"Error retrieving value from DA/BDA. {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// Writes a value for setting-group position index and returns true only if something
        /// changed. Setting group numbers are index + 1. Example: with Val holding sGroup 1 and 2,
        /// index 2 appends a value with sGroup 3; index 1 finds sGroup 2 and overwrites Val[1] by
        /// position. Any exception is logged and returns false.
        /// </summary>
        public static bool SetValue(this tAbstractDataAttribute da, string newValue, int index = 0)
        {
            try
            {
                if (da.Val == null || da.Val.Length < index)
                {
                    var val = new tVal() { Value = newValue };
                    if (index == 0)
                    {
                        // With index 0 and no values, the attribute gets a single plain value with
                        // no setting group.
                        da.Val = new tVal[] { val };
                    }
                    else
                    {
                        // Here sGroup is index + 1, matching the branch below, so the setting
                        // group numbering is the same whichever path is taken.
                        val.sGroup = Convert.ToUInt16(index + 1);
                        val.sGroupSpecified = true;
                        da.Val = da.Val.AddToArray(val);
                    }

                }
                else if (index > 0 && da.Val.SingleOrDefault(v => v.sGroup == index + 1) == null)
                {
                    var val = new tVal() { Value = newValue };
                    val.sGroup = Convert.ToUInt16(index + 1);
                    val.sGroupSpecified = true;
                    da.Val = da.Val.AddToArray(val);
                }
                else
                {
                    // Returning false on an equal value lets callers tell a real change from a
                    // no-op.
                    if (da.Val[index].Value == newValue)
                        return false;
                    da.Val[index].Value = newValue;
                }
                return true;
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.Error,
                       CentralConsoleAndErrorManager.ErrorDetails.Minimal, $"Error assigning value to tDA. {e.Message}");
                return false;
            }
        }

        /// <summary>
        /// DAI counterpart of the DA GetValue, with the same null, range and logging behaviour.
        /// </summary>
        public static string GetValue(this tDAI dai, int index = 0)
        {
            try
            {
                if (index > 0 && (dai == null || dai.Val == null || dai.Val.Length <= index))
                    return null;
                return dai == null ? null : dai.Val == null ? null : dai.Val[index].Value;
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.Error,
                       CentralConsoleAndErrorManager.ErrorDetails.Minimal, $"Error retrieving value from DAI. {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// DAI counterpart of the DA SetValue. It uses the same three cases and numbers setting
        /// groups as index + 1.
        /// </summary>
        public static bool SetValue(this tDAI dai, string newValue, int index = 0)
        {
            try
            {
                if (dai.Val == null || dai.Val.Length < index)
                {
                    var val = new tVal() { Value = newValue };
                    if (index == 0)
                    {
                        dai.Val = new tVal[] { val };
                    }
                    else
                    {
                        val.sGroup = Convert.ToUInt16(index + 1);
                        val.sGroupSpecified = true;
                        dai.Val = dai.Val.AddToArray(val);
                    }
                }
                else if (index > 0 && dai.Val.SingleOrDefault(v => v.sGroup == index + 1) == null)
                {
                    var val = new tVal() { Value = newValue };
                    val.sGroup = Convert.ToUInt16(index + 1);
                    val.sGroupSpecified = true;
                    dai.Val = dai.Val.AddToArray(val);
                }
                else
                {
                    // Also covers index 0 on an existing array, where the first value is
                    // overwritten in place.
                    if (dai.Val[index].Value == newValue)
                        return false;
                    dai.Val[index].Value = newValue;
                }
                return true;
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.Error,
                       CentralConsoleAndErrorManager.ErrorDetails.Minimal, $"Error assigning value to tDAI. {e.Message}");
                return false;
            }
        }

        /// <summary>
        /// Checks a value against an SCL basic type name. A null type, or checkVal set to false,
        /// passes without a check. Types not listed, and integer names not in the switch, pass too.
        /// </summary>
        public static bool TypeChecks(this string bType, object value, bool checkVal = true)
        {
            if (bType is null)
                return true;
            if (!checkVal)
                return true;
            bool result = true;
            // Each integer type is checked against its signed or unsigned range. Example: "INT8U"
            // allows 0 to 255, and "INT24" allows -8388608 to 8388607.
            if (bType.StartsWith("INT"))
            {
                switch (bType)
                {
                    case "INT8":
                        result = value.BetweenLimits(sbyte.MinValue, sbyte.MaxValue);
                        break;
                    case "INT16":
                        result = value.BetweenLimits(short.MinValue, short.MaxValue);
                        break;
                    case "INT24":
                        result = value.BetweenLimits(-8388608, 8388607);
                        break;
                    case "INT32":
                        result = value.BetweenLimits(int.MinValue, int.MaxValue);
                        break;
                    case "INT128":
                        result = value.BetweenLimits(float.MinValue, float.MaxValue);
                        break;
                    case "INT8U":
                        result = value.BetweenLimits(byte.MinValue, byte.MaxValue);
                        break;
                    case "INT16U":
                        result = value.BetweenLimits(ushort.MinValue, ushort.MaxValue);
                        break;
                    case "INT24U":
                        result = value.BetweenLimits(0, 16777215);
                        break;
                    case "INT32U":
                        result = value.BetweenLimits(uint.MinValue, uint.MaxValue);
                        break;
                }
            }
            else if (bType.StartsWith("FLOAT32"))
            {
                result = value.BetweenLimits(float.MinValue, float.MaxValue);
            }
            else if (bType.StartsWith("FLOAT64"))
            {
                result = value.BetweenLimits(double.MinValue, double.MaxValue);
            }
            else if (bType.StartsWith("VisString") && value != null)
            {
                // The text after the 9-character "VisString" prefix is the length, so
                // "VisString255" gives 255 and a bare "VisString" gives 0. A non-numeric suffix
                // makes int.Parse throw.
                var strLen = bType.Substring(9);
                int numLen = string.IsNullOrEmpty(strLen) ? 0 : int.Parse(strLen);
                // The pattern covers the printable ASCII range from space to tilde. The parsed
                // length is passed to CheckString with 0.
                result = value.ToString().CheckString("^[ -~]*", 0, numLen);
            }
            return result;
        }
    }
}
