using Cymemex.Common.CentralError;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cymemex.Common.ICFDataManager.ModelsCID
{
    public static partial  class ExtMthds
    {
        /// <summary>
        /// Removes the publisher control block that extRef subscribes to: its GSE or SMV entry in
        /// every ConnectedAP of the publisher IED, the LGOS/LSVS setSrcRef pointing to it, the
        /// control and dataset in LN0, and any publisher LN, LD, AP or IED left unused. Returns
        /// false after reporting any exception.
        /// </summary>
        public static bool RemoveControlBlock(this SCL currentSCL, tExtRef extRef)
        {
            try
            {
                // SubNetwork and ConnectedAP are copied with ToList because
                // RemoveConnectedAPIfNotInUse may drop the ConnectedAP from the subnetwork and the
                // subnetwork from Communication while they are being iterated.
                foreach (var subNet in currentSCL.Communication.SubNetwork.ToList())
                {
                    foreach (var connectedAP in subNet.ConnectedAP.Where(ap => ap.iedName == extRef.iedName).ToList())
                    {
                        if (extRef.serviceType == tServiceType.SMV)
                        {
                            var SMV = GetSMV(connectedAP, extRef.srcLDInst, extRef.srcCBName);
                            if (SMV != null )
                            {
                                // The reference is built as iedName + ldInst + "/LLN0." + cbName,
                                // e.g. "IED1" + "LD0" + "/LLN0." + "CB1" gives "IED1LD0/LLN0.CB1",
                                // and must match the setSrcRef text exactly or no supervision node
                                // is cleared.
                                var lgosName = extRef.iedName + SMV.ldInst + "/LLN0." + SMV.cbName;
                                // Clears the setSrcRef before the SMV entry is deleted, since
                                // SMV.ldInst and SMV.cbName are read to build the reference.
                                currentSCL.UpdateLSVSRef(lgosName, string.Empty);
                                connectedAP.SMV = connectedAP.SMV.DeleteFromArray(SMV);
                            }
                        }
                        else
                        {
                            var GSE = GetGSE(connectedAP, extRef.srcLDInst, extRef.srcCBName);
                            if (GSE != null)
                            {
                                var lgosName = extRef.iedName + GSE.ldInst + "/LLN0." + GSE.cbName;
                                // Same clearing for GOOSE, against LGOS GoCBRef instead of LSVS
                                // SvCBRef.
                                currentSCL.UpdateLGOSRef(lgosName,string.Empty);
                                connectedAP.GSE = connectedAP.GSE.DeleteFromArray(GSE);
                            }
                        }

                        //remove the control block, reduce Dat Set but the child nodes in the ldinst are not reduces so GOOSES direction wont work

                        currentSCL.RemoveControl(extRef,connectedAP.apName);

                        //remove if not in use
                        subNet.RemoveConnectedAPIfNotInUse(connectedAP,currentSCL);
                    }


                }
                return true;
            }
            catch (Exception)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Problem removing Control Block: " +
                    extRef.srcCBName + " " + extRef.srcLDInst);
                return false;
            }
        }

        /// <summary>
        /// Drops the ConnectedAP only when no ClientLN references this IED and AP, and it holds no
        /// GSE, SMV or Address; a null ConnectedAP counts as nothing to do. Returns false only when
        /// an exception was reported.
        /// </summary>
        static bool RemoveConnectedAPIfNotInUse(this tSubNetwork subNetwork, tConnectedAP connectedAp, SCL scl)
        {
            try
            {
                if (connectedAp == null)
                { return true; }

                var clientLNs = scl.GetAllCLientLN();

                // A ClientLN naming this IED and apRef keeps the AP as a report client, even with
                // no communication entries left.
                if(clientLNs.Any(cliLN => cliLN.iedName == connectedAp.iedName && 
                cliLN.apRef == connectedAp.apName ))
                {
                    //in use return
                    return true;
                }

                if(connectedAp.GSE.AnyAndNotNull() || 
                    connectedAp.SMV.AnyAndNotNull() ||
                    connectedAp.Address.AnyAndNotNull())
                {
                    return true;//in use, return
                }

                //hemos retirado el control y las LN

                //remove, not in use
                subNetwork.RemoveConnectedAP(connectedAp, scl);

                return true;
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("RemoveConnectedAP crashed: " + connectedAp.apName + Environment.NewLine + ex.Message);
                return false;
                
            }
        }

        /// <summary>
        /// Deleting the last ConnectedAP also removes the whole SubNetwork from Communication, so a
        /// caller iterating SubNetwork must work on a copy.
        /// </summary>
        public static void RemoveConnectedAP(this tSubNetwork subNetwork, tConnectedAP connectedAp, SCL scl)
        {

            subNetwork.ConnectedAP = subNetwork.ConnectedAP.DeleteFromArray(connectedAp);

            if (!subNetwork.ConnectedAP.Any())
            {
                scl.Communication.SubNetwork.Remove(subNetwork);
            }

        }

        /// <summary>
        /// Removes the publisher AP together with every AP whose first ServerAt points to it, and
        /// then the IED itself if no AP is left. Throws, which is caught and reported, when given
        /// the first IED of the SCL.
        /// </summary>
        static bool RemovePublisherAP(this tIED publisherIED, tAccessPoint publishAP, SCL scl)
        {
            try
            {
                // IED[0] is the IED being configured and must never be stripped by publisher
                // cleanup.
                if (scl.IED[0] == publisherIED)
                {
                    throw new Exception("RemovePublisherAP cannot be used on main IED");
                }

                //remove only publish AP
                publisherIED.AccessPoint = publisherIED.AccessPoint.DeleteFromArray(publishAP);

                //remove Svr AP
                var srvAP = publisherIED.AccessPoint.Where(ap => ap.ServerAt?[0].apName == publishAP.name);
                // Only ServerAt[0] is checked, so an AP whose ServerAt names the removed AP in a
                // later position stays.
                publisherIED.AccessPoint = publisherIED.AccessPoint.Except(srvAP).ToArray();

                // The null check here means an AP without ServerAt is skipped rather than
                // compared.
                foreach (var subsAp in publisherIED.AccessPoint.Where(ap => ap.ServerAt != null && ap.ServerAt[0].apName == publishAP.name).ToList())
                {
                    publisherIED.AccessPoint = publisherIED.AccessPoint.DeleteFromArray(subsAp);
                }

                if (!publisherIED.AccessPoint.Any())
                {
                    scl.IED = scl.IED.DeleteFromArray(publisherIED);
                }
                return true;
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("RemovePublisherAP crashed: " + publishAP.name + Environment.NewLine + ex.Message);
                return false;
                
            }
        }

        /// <summary>
        /// Removes a publisher LN of the given prefix, lnClass and inst in ldInst, then the LD, AP
        /// and IED in turn when they become empty. Any ClientLN, ExtRef or FCDA still pointing to
        /// the LN keeps it. Returns true when there is nothing to remove or nothing may be removed,
        /// and false only on an exception. The optional lists let callers reuse expensive scans.
        /// </summary>
        static bool RemovePublisherLNIfNotInUse(string publisherIEDName, string ldInst, string lnClass, string prefix, string inst,
            string apRef,SCL currentSCL, List<tClientLN> allClientLninSCL = null, List<tExtRef> allExtRefsInSCL = null)
        {
            List<tFCDA> allFCDAInSCLForIED = null;
            bool mustRemoveLN = true;
            try
            {
                var targetIED = currentSCL.IED.SingleOrDefault(ied => ied.name == publisherIEDName);

                if(targetIED == null)
                {
                    return true;//not exists no need to remove it
                }

                //Check if IED, AP, and LD exits
                tLDevice targetLD = null;
                tAccessPoint apAdded = null;
                tLN lnAdded;

                // With a known apRef the LD is looked up only in that AP; otherwise the first AP
                // holding an LD with ldInst wins.
                if (!string.IsNullOrEmpty(apRef))
                {
                    //when we know the AP, or we added in this process and we know which is the AP modified
                    apAdded = targetIED.GetAP(apRef);
                    targetLD = apAdded.GetLDevice(ldInst);
                }
                else
                {//when we do not know the AP, we added the AP in other call
                    //we to look for the AP with targetLDInst
                    foreach (var ap in targetIED.AccessPoint)
                    {
                        targetLD = ap.GetLDevice(ldInst);
                        if (targetLD != null)
                        {
                            apAdded = ap;
                            break;
                        }
                    }
                }


                allClientLninSCL = allClientLninSCL ?? currentSCL.GetAllCLientLN();//do not call it if is not necessary, it is very slow

                if (allClientLninSCL.Any(cliLN => cliLN.iedName == publisherIEDName &&
                    cliLN.prefix == prefix &&  cliLN.lnClass == lnClass && cliLN.lnInst == inst))
                {
                    return true;//LN in use, return, can not delete
                }

                allExtRefsInSCL = allExtRefsInSCL ?? currentSCL.GetAllExtRefs();//do not call it if is not necessary, it is very slow

                if (allExtRefsInSCL.Any( extref => extref.iedName == publisherIEDName && 
                extref.ldInst == ldInst &&  extref.lnClass == lnClass && extref.prefix == prefix && extref.lnInst == inst))
                {
                    return true;//LN in use, return, can not delete
                }

                allFCDAInSCLForIED = allFCDAInSCLForIED ?? targetIED.GetAllFCDAs();//do not call it if is not necessary, it is very slow

                // Any FCDA of the IED that still uses this ldInst makes the LD count as in use.
                if(allFCDAInSCLForIED.Any( fcda => fcda.ldInst == ldInst))
                {
                    // Only a dynamic model on IED[0] lets the exact FCDA match decide; otherwise
                    // the LN may still go, but the LD is kept.
                    if (currentSCL.IED[0].IsDynamicModel() && // GOOSE / SMV IED has dynamic model and we can get the real used fcda

                        allFCDAInSCLForIED.Any(fcda => fcda.ldInst == ldInst &&
                         fcda.lnClass == lnClass && fcda.prefix == prefix && fcda.lnInst == inst)) 
                    {
                        return true;//LN in use, return, can not delete
                    }
                    else//GOOSE or SMV IED model is static so we cant get the real used fcda (because Subscription tool wont set it) 
                        //but we assume it is used if there are another fcda with same LDInst
                    {
                        mustRemoveLN = false;//we wont remove Node, we will leave it and the LD
                    }
                }
                



                //LD object does not exits
                if (targetLD == null)
                {
                    //delete empty Lnode
                    if (apAdded == null)
                    {
                        return true; //LD and Lnode does not existss, do not call this if LN does not exits
                    }

                    if (apAdded.LN.AnyAndNotNull())
                    {
                        lnAdded = apAdded.LN.SingleOrDefault(ln => ln.lnClass == lnClass && ln.inst == inst && ln.prefix == prefix);
                        if (lnAdded != null)
                        {
                            apAdded.LN.Remove(lnAdded);
                        }
                    }

                    //delete empty Server object
                    if (!apAdded.LN.AnyAndNotNull() && apAdded.Server == null)//if there is no Server
                    {
                        return targetIED.RemovePublisherAP(apAdded, currentSCL);
                    }
                    return true;
                }


                //LD object exits
                //  Delete Lnode if it exists, remove LNodeType
                if (targetLD.LN0.lnClass != lnClass)
                {
                    lnAdded = targetLD.FindLNode(lnClass, inst, prefix);

                    if (lnAdded != null)//it should exist
                    {
                        var lntype = lnAdded.lnType;//save it
                        targetLD.LN.Remove(lnAdded);
                        
                        // An LNodeType is removed from DataTypeTemplates only when no LN of this
                        // IED, in any LD, still uses it.
                        if (!targetIED.GetAllLDevices().SelectMany(ld => ld.GetAllLNodes()).Any(ln => ln.lnType == lntype))
                        {//remove it from LNodeType (if its not used)
                            currentSCL.DataTypeTemplates.RemoveLNodeType(lntype);
                        }

                    }

                    //  Delete LDInst if it dont have any LNode, remove its LNode0
                    //If the LDInst is empty delete its LnNode0 if its not in use
                    //Note: dataset FCDAs removed before are not in use so wont remove in this step any LNode0
                }
                
                // An LD is removed only when it has no LN left and its LN0 has no DOI and no
                // DataSet.
                if ( !targetLD.LN.AnyAndNotNull() &&
                    !targetLD.LN0.DOI.AnyAndNotNull() &&
                    !targetLD.LN0.DataSet.AnyAndNotNull()
                    )
                {
                    //if nothing in use remove targetLD from AP server and LNode0

                    //if no more logical nodes in LD (so no more data in use) delete the LD

                    if (mustRemoveLN)
                    {

                        apAdded.Server[0].LDevice.Remove(targetLD);

                        if (!targetIED.GetAllLDevices().SelectMany(ld => ld.GetAllLNodes()).Any(ln => ln.lnType == targetLD.LN0.lnType))
                        {//remove it from LNodeType (if its not used)
                            currentSCL.DataTypeTemplates.RemoveLNodeType(targetLD.LN0.lnType);
                        }
                    }
                    
                    //remove LDInst if no LN left
                }
                //else there is something in use, so LDinst should remain. Not remove LNodeType
                    
                //delete AP if there is no ldevices#
                if (!apAdded.Server[0].LDevice.Any())
                {
                    return targetIED.RemovePublisherAP(apAdded, currentSCL);
                }
                return true;
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Problem removing LN: " + prefix + lnClass + inst);
                return false;
            }
        }

        /// <summary>
        /// Deletes the SMV or GSE control named extRef.srcCBName from LN0 of extRef.srcLDInst in
        /// the publisher, and deletes its dataset when no GSE, Log, Report or SV control still uses
        /// it. Then tries to remove every LN that the dataset referenced.
        /// </summary>
        private static bool RemoveControl(this SCL currentSCL, 
            tExtRef extRef,
            string scrAPName)
        {

            try
            {
                var SourceIED = currentSCL.IED.SingleOrDefault(ch => ch.name == extRef.iedName);


                var publisherAP = SourceIED.AccessPoint.SingleOrDefault(ch => ch.name == scrAPName);

                // A subscriber AP with ServerAt is redirected to the AP that holds the server and
                // LDevices.
                if (publisherAP.ServerAt != null)//is a subscriber AP
                {
                    publisherAP = SourceIED.AccessPoint.SingleOrDefault(ch => ch.name == publisherAP.ServerAt[0].apName);
                }

                var ldInst = publisherAP.GetLDevice(extRef.srcLDInst);

                string usedDataset = null;


                var antRef = ldInst.LN0;
                if (extRef.serviceType == tServiceType.SMV)
                {
                    var smv = antRef.GetSVControl(extRef.srcCBName);
                    if (smv != null)
                    {
                        usedDataset = smv.datSet;
                        antRef.SampledValueControl = antRef.SampledValueControl.DeleteFromArray(smv);
                    }
                }
                else
                {
                    var gse = antRef.GetGSEControl(extRef.srcCBName);
                    if (gse != null)
                    {
                        usedDataset = gse.datSet;
                        antRef.GSEControl = antRef.GSEControl.DeleteFromArray(gse);
                    }
                }

                if(!string.IsNullOrEmpty(usedDataset) && //there is control
                    !antRef.GSEControl.AnyAndNotNull(gseC => gseC.datSet == usedDataset) &&  //this ctrl not in use
                    !antRef.LogControl.AnyAndNotNull(logC => logC.datSet == usedDataset) &&  //this ctrl not in use
                    !antRef.ReportControl.AnyAndNotNull(repC => repC.datSet == usedDataset) &&  //this ctrl not in use
                    !antRef.SampledValueControl.AnyAndNotNull(svc => svc.datSet == usedDataset)  //this ctrl not in use
                    )
                {
                    //remove dataset
                    var dataSet = antRef.DataSet.Single(ds => ds.name == usedDataset);

                    antRef.DataSet = antRef.DataSet.DeleteFromArray(dataSet);

                    // The dataset is taken out first so its FCDAs no longer keep their own LDs in
                    // use during the checks below.
                    foreach (var ldInststring in
                        (dataSet.FCDA.Select(fcda => fcda.ldInst).Distinct()) //to get unique ldInst from fcdas
                        .ConcatSingle(extRef.srcLDInst))//additing srcLDInst whithout checking repetitions
                    {
                        //do not pass parameters: ldInst lnClass prefix inst cause we need to check all FCDAs since we have removed dataset
                        RemovePublisherLNIfNotInUse(extRef.iedName, ldInststring,antRef.lnClass , "", "", publisherAP.name, currentSCL);
                    }


                    //remove unused LN/0 fcdas, (there is no need to remove others FCDAs because they shoudl have same ldInst as one of the srcLDinst ones)
                    foreach (var fcda in dataSet.FCDA)
                    {
                        //LDInst , LNClass , Prefix , Inst
                        RemovePublisherLNIfNotInUse(extRef.iedName, fcda.ldInst, fcda.lnClass, fcda.prefix, fcda.lnInst, publisherAP.name, currentSCL);
                    }
                }
                //else: exit
                return true;
            }
            catch 
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Problem removing Control: " + extRef.srcCBName);

                return false;
            }
        }
        /// <summary>
        /// Clears LGOS GoCBRef setSrcRef values that point to the control block of extRefToRemove,
        /// but only when no other ExtRef in the SCL still subscribes to that block. Only LGOS nodes
        /// in IED[0] are searched.
        /// </summary>
        public static bool RemoveLGOSRefIfNecessary(this tExtRef extRefToRemove, SCL currentSCL)
        {
            try
            {
                var allLGOS = currentSCL.IED[0].GetAllLDevices().SelectMany(ld => ld.GetAllLNodes())
                        .Where(ln => ln.GetlnClass() == "LGOS");
                if (allLGOS.Any())
                {
                    string GooseControlBlockReference = extRefToRemove.iedName + extRefToRemove.srcLDInst + "/LLN0." + extRefToRemove.srcCBName;
                    var allExtrRefs = currentSCL.GetAllExtRefs();
                    // The ExtRef being removed is dropped from the list so it does not count as a
                    // remaining subscriber.
                    allExtrRefs.Remove(extRefToRemove);
                    //remove setSrcRef from LGOS if there is no extrRef source anymore
                    if (!allExtrRefs.Any(
                        extRef => extRef.iedName == extRefToRemove.iedName
                    && extRef.srcLDInst == extRefToRemove.srcLDInst
                    && extRef.srcCBName == extRefToRemove.srcCBName))
                    {
                        var goCBrefs = allLGOS.SelectMany(at => at.DOI.Where(doi => doi.name == "GoCBRef"));
                        foreach (var gocbRef in goCBrefs)
                        {
                            // SingleOrDefault throws if one GoCBRef has two matching setSrcRef
                            // entries; this is reported and returns false.
                            var setSrcRef = gocbRef.DAI.SingleOrDefault(at => at.name == "setSrcRef" && at.GetValue(0) == GooseControlBlockReference);
                            if (setSrcRef != null)
                            {
                                setSrcRef.SetValue(string.Empty,0);
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Problem removing LGOS setSrcRef reference: " +
                    extRefToRemove.iedName + " " + extRefToRemove.srcLDInst + " " + extRefToRemove.srcCBName);
                return false ;
            }
        }

        /// <summary>
        /// Replaces every LGOS GoCBRef setSrcRef equal to oldValue with newValue across all IEDs.
        /// Returns false silently on any exception.
        /// </summary>
        public static bool UpdateLGOSRef(this SCL currentSCL,string oldValue, string newValue)
        {
            try
            {
                
                var allLGOS = currentSCL.GetAllLNodes()
                        .Where(ln => ln.GetlnClass() == "LGOS");
                if (allLGOS.Any())
                {
                   
                   
                    var goCBrefs = allLGOS.SelectMany(at => (at.DOI ?? new tDOI[0]).Where(doi => doi.name == "GoCBRef"));
                    foreach (var gocbRef in goCBrefs)
                    {
                        var setSrcRef = gocbRef.DAI.SingleOrDefault(at => at.name == "setSrcRef" && at.GetValue(0) == oldValue);
                        if (setSrcRef != null)
                        {
                            setSrcRef.SetValue(newValue,0);
                        }
                    }
                    
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Same as UpdateLGOSRef for LSVS SvCBRef.
        /// </summary>
        public static bool UpdateLSVSRef(this SCL currentSCL, string oldValue, string newValue)
        {
            try
            {

                var allLSVS = currentSCL.GetAllLNodes()
                        .Where(ln => ln.GetlnClass() == "LSVS");
                if (allLSVS.Any())
                {


                    var svRefs = allLSVS.SelectMany(at => (at.DOI ?? new tDOI[0]).Where(doi => doi.name == "SvCBRef"));
                    foreach (var svcbRef in svRefs)
                    {
                        var setSrcRef = svcbRef.DAI.SingleOrDefault(at => at.name == "setSrcRef" && at.GetValue(0)==oldValue);
                        if (setSrcRef != null)
                        {
                            setSrcRef.SetValue(newValue,0);
                        }
                    }

                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }





    }
}
