/*
 * Extension methods over SCL models that gather report, GOOSE, sampled-value and log control
 * blocks, client LNs, ExtRefs, FCDAs and DOIs, mostly from the first IED only. They also clean up
 * or extend the model when subscriptions change. Removing invalid FCDAs flags the affected control
 * blocks for a ConfRev update. Removing a ClientLN can also drop the publisher's address and LN.
 * Adding a ClientLN copies the publisher IED, access point, LDevice or LN from the ExternalSCL
 * model into the current SCL. ImportLNodeType and ImportDOType then copy the matching data type
 * templates under ids prefixed with the publisher IED name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Models;
using static Cymemex.Common.ICFDataManager.Models.DataSource;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure.ExtensionMethods;

namespace Cymemex.Common.ICFDataManager.ModelsCID
{
    public static partial class ExtMthds
    {
        /// <summary>
        /// Finds the LDevice named nameld in the current SCL's copy of IED iedName, creating it
        /// from the ExternalSCL copy if missing. The new LDevice gets an LN0 whose lnType is
        /// prefixed with the IED name, for example "LLN0_T" becomes "P1_LLN0_T" for IED "P1". Both
        /// SCLs must already hold the IED and the resolved access point with a Server, or a lookup
        /// below dereferences null.
        /// </summary>
        private static tLDevice AddPublisherLDevice(string iedName, string apName, string nameld, SCL currentSCL)
        {
            var eVirtualExtSCL = ExternalSCL.IED.SingleOrDefault(ch => ch.name == iedName);

            var iedCurrSCL = currentSCL.IED.SingleOrDefault(ch => ch.name == iedName);

            var ap = eVirtualExtSCL.AccessPoint.SingleOrDefault(ch => ch.name == apName);

            //For client LN types that need DataSets, it is very likelly that the actual
            //DataSet will be defined in a ServerAt AccessPoint
            if (ap.ServerAt != null)
            {
                // When the access point delegates to another one, the LDevice is looked up under
                // the first ServerAt target's name, and the current SCL is searched under that
                // same name.
                apName = ap.ServerAt[0].apName;
            }
                        
            var iedld = eVirtualExtSCL.AccessPoint.SingleOrDefault(ch => ch.name == apName).Server[0].LDevice.SingleOrDefault(ch => ch.inst == nameld);

            var Server = iedCurrSCL.AccessPoint.SingleOrDefault(ch => ch.name == apName).Server[0];            

            var ld = Server.LDevice.SingleOrDefault(ch => ch.inst == nameld);
            
            if (ld == null)
            {
                ld = new tLDevice();
                ld.inst = nameld;
                ld.ldName = iedld.ldName;
                ld.desc = iedld.desc;
                Server.LDevice.Add(ld);
                ld.LN0 = new LN0() {lnClass = iedld.LN0.lnClass, desc = iedld.LN0.desc,};
                // A type id that already starts with the IED name is kept as is, so importing the
                // same publisher twice does not stack prefixes.
                ld.LN0.lnType = iedld.LN0.lnType.StartsWith(iedName) ? iedld.LN0.lnType : iedName + "_" + iedld.LN0.lnType;

                // Copies the external LN0 type into the local templates under the prefixed id, and
                // prefixes its DO types with the IED name too.
                ImportLNodeType(currentSCL.DataTypeTemplates, iedld.LN0.lnType, ld.LN0.lnType, iedName);
            }

            // Callers add LNs to the returned LDevice, so the list is created here for LDevices
            // that had none.
            if (ld.LN == null)
            { ld.LN = new List<tLN>(); }

            
            return ld;
        }


        #region FCDA removal

        /// <summary>
        /// Iterates over previously deleted IEDs and IEDLGws from currentScl, finds FCDAs pointing
        /// to those IEDs/IEDLGws and removes them from currentScl.
        /// </summary>
        public static List<tFCDA> RemoveInvalidFCDAs(this tDataSet dataSet, SCL scl)
        {
            // A DataSet with no FCDA array returns this empty list, and nothing is changed.
            List<tFCDA> removedFCDAs = new List<tFCDA>();

            if (dataSet.FCDA == null)
                return removedFCDAs;

            // The loop enumerates the array read when it started, so reassigning dataSet.FCDA
            // inside it does not change which entries are visited.
            foreach (var fcda in dataSet.FCDA)
            {
                // The validity test is CheckFCDA against the given SCL; each entry that fails is
                // taken out of the DataSet and returned to the caller.
                if (CheckFCDA(fcda, scl) == false)
                {
                    dataSet.FCDA = dataSet.FCDA.DeleteFromArray(fcda);
                    removedFCDAs.Add(fcda);
                }
            }

            return removedFCDAs;
        }

        /// <summary>
        /// Only LDevices of the first IED are scanned. The result holds one text per removed FCDA,
        /// formed as "path - dataset description", for display to the user.
        /// </summary>
        public static List<string> RemoveInvalidFCDAs(this SCL scl)
        {
            List<string> removedFCDAs = new List<string>();

            foreach (var ldev in scl.IED[0].GetAllLDevices())
            {
                foreach (var ln in ldev.GetAllLNodes().Where(ln => ln?.DataSet != null))
                {
                    foreach (var dataset in ln.DataSet)
                    {
                        List<tFCDA> dataSetFCDAs = dataset.RemoveInvalidFCDAs(scl);

                        //If there are removed FCDAs in a dataset
                        if (dataSetFCDAs.AnyAndNotNull() == true)
                        {
                            dataSetFCDAs.ForEach(fcda => removedFCDAs.Add($"{fcda.GetFCDAPath()} - {dataset.desc}"));
                            // Control blocks bound to this DataSet name must change their
                            // configuration revision because the DataSet content changed.
                            var containedCBs = ln.GetContainedCBs(dataset.name);

                            // The flag is set on every bound control block, including GOOSE,
                            // sampled-value and log blocks, before the reference cleanup below.
                            containedCBs.ForEach(cb => cb.ConfRevUpdate = true);

                            //We can have control blocks that are not tControlWithIEDName:
                            //tGSEControl, tSampledValueControl or tLogControl
                            if (containedCBs.OfType<tControlWithIEDName>().Any())
                            {
                                // Only control blocks carrying IED names can point at the removed
                                // FCDAs, so only they take part in the reference cleanup, scoped
                                // by the LDevice instance.
                                dataset.RemoveFCDAsReferences(dataSetFCDAs, containedCBs.OfType<tControlWithIEDName>(), ldev.inst, scl);
                            }
                        }
                    }
                }
            }
            return removedFCDAs;
        }

        #endregion
        /// <summary>
        /// Walks only LN0 ReportControls of the first IED. Null blocks, blocks without RptEnabled
        /// and RptEnabled without ClientLN are skipped, and the client LNs of all remaining blocks
        /// are flattened into one list.
        /// </summary>
        public static List<tClientLN> GetAllCLientLN(this SCL scl)
        {
            var allClientLN =
               scl.IED[0].GetAllLDevices().Where(ldev => ldev.LN0.ReportControl != null)
                                                                      .SelectMany(ldev => ldev.LN0.ReportControl)
                                                                      .WhereNotNull()
                                                                      .Select(ln => ln.RptEnabled)
                                                                      .WhereNotNull()
                                                                      .Where(rpt => rpt.ClientLN != null)
                                                                      .SelectMany(ln => ln.ClientLN);

            return allClientLN.ToList();

        }
        public static IEnumerable<tAnyLN> GetAllLNodes(this SCL scl)
        {
            // Covers only the first IED; null entries from GetAllLNodes are dropped.
            return scl.IED[0].GetAllLDevices().SelectMany(ldev => ldev.GetAllLNodes()).WhereNotNull();
        }

        public static List<tExtRef> GetAllExtRefs(this SCL scl)
        {
            // LNs without Inputs and null ExtRef entries are skipped, so the list holds only real
            // references.
            var allExtRefs = scl.GetAllLNodes()
                .Select(ln => ln.Inputs)
                .WhereNotNull()
                .SelectMany(inp => inp.ExtRef)
                .WhereNotNull();

            return allExtRefs.ToList();
        }

        public static List<tFCDA> GetAllFCDAs(this tIED ied)
        {
            // DataSets with no FCDA array add nothing; FCDAs of all DataSets in the IED are
            // flattened in DataSet order.
            var allFDCAs = ied.GetAllDataSets()
                .Where(ds => ds.FCDA != null)
                .SelectMany(dst => dst.FCDA);

            return allFDCAs.ToList();
        }

        /// <summary>
        /// Builds a lookup keyed by GetIntId over all DOIs of the IED and the first-level SDIs
        /// inside each DOI. Entries whose id is null are left out, and deeper SDI levels are not
        /// visited. A key may hold several entries. On any exception the error is reported and null
        /// is returned.
        /// </summary>
        public static ILookup<string, tDOI> GetDOIDictionary(this tIED ied)
        {
            try
            {
                var allDOIs = ied.GetAllLDevices()
                .SelectMany(ld => ld.GetAllLNodes())
                .Where(ln => ln.DOI != null)
                .SelectMany(ln => ln.DOI);

                List<tDOI> dois = new List<tDOI>();
                foreach (var doi in allDOIs)
                {
                    if (doi.GetIntId() != null)
                        dois.Add(doi);

                    // An SDI can carry its own id and is added even if its parent DOI has none.
                    if (doi.SDI != null)
                    {
                        foreach (var sdi in doi.SDI)
                        {
                            if (sdi.GetIntId() != null)
                                dois.Add(sdi);
                        }
                    }
                }

                // A lookup is used instead of a dictionary so a repeated id does not throw.
                return dois.ToLookup(doi => doi.GetIntId());
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Error creating DOIDictionary <" + ex.Message + ">");
                return null;
            }
        }


        public static IEnumerable<tDataSet> GetAllDataSets(this tIED ied)
        {
            return ied.GetAllLDevices().SelectMany(ldev => ldev.GetAllLNodes()).Where(ln => ln.DataSet != null).SelectMany(ln => ln.DataSet);
        }

        public static List<tReportControl> GetAllReportControls(this tIED ied)
        {
            // Control blocks live only in LN0, so LDevices whose LN0 has no ReportControl array
            // are skipped; the GSE, sampled-value and log getters below follow the same pattern.
            var res = ied.GetAllLDevices().Where(ldev => ldev.LN0.ReportControl != null)
                      .SelectMany(ldev => ldev.LN0.ReportControl)
                      .WhereNotNull();

            return res.ToList();
        }

        public static List<tGSEControl> GetAllGSEControl(this tIED ied)
        {
            var res = ied.GetAllLDevices().Where(ldev => ldev.LN0.GSEControl != null)
                         .SelectMany(ldev => ldev.LN0.GSEControl)
                         .WhereNotNull();

            return res.ToList();
        }

        public static List<tSampledValueControl> GetAllSMVControl(this tIED ied)
        {
            var res = ied.GetAllLDevices().Where(ldev => ldev.LN0.SampledValueControl != null)
                         .SelectMany(ldev => ldev.LN0.SampledValueControl)
                         .WhereNotNull();
            return res.ToList();
        }

        public static List<tLogControl> GetAllLogControls(this tIED ied)
        {
            var res = ied.GetAllLDevices().Where(ldev => ldev.LN0.LogControl != null)
                         .SelectMany(ldev => ldev.LN0.LogControl)
                         .WhereNotNull();
            return res.ToList();
        }


        /// <summary>
        /// Clears the Address of the first ConnectedAP, across all SubNetworks, whose iedName and
        /// apName match the ClientLN. It then lets RemoveConnectedAPIfNotInUse decide whether to
        /// drop that ConnectedAP.
        /// </summary>
        public static void RemoveAddress(this tClientLN clientLN, SCL currentSCL)
        {
            tConnectedAP connAP = null;
            tSubNetwork xSubNetwork = null;
            try
            {
                foreach (var subNetwork in currentSCL.Communication.SubNetwork)
                {
                    // SingleOrDefault throws if one SubNetwork holds two matching ConnectedAPs;
                    // that exception ends in the catch below.
                    var conAp = subNetwork.ConnectedAP.SingleOrDefault(ap => ap.iedName == clientLN.iedName && ap.apName == clientLN.apRef);

                    if (conAp != null)
                    {
                        connAP = conAp;
                        xSubNetwork = subNetwork;
                        break;
                    }
                }

                if (connAP != null)
                {
                    connAP.Address = null;
                }

                // Called even when no match was found, in which case both arguments are null.
                RemoveConnectedAPIfNotInUse(xSubNetwork, connAP, currentSCL);

            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper($"Error RemoveAddress <{ex.Message}>");
            }
        }

        /// <summary>
        /// Returns true only when a matching ConnectedAP exists and carries an Address; a match
        /// without an Address does not count.
        /// </summary>
        public static bool ExistConnectedAP(this tClientLN clientLN, SCL currentSCL)
        {
            try
            {
                foreach (var subNetwork in currentSCL.Communication.SubNetwork)
                {
                    var conAp = subNetwork.ConnectedAP.SingleOrDefault(ap => ap.iedName == clientLN.iedName && ap.apName == clientLN.apRef);

                    if (conAp != null && conAp.Address != null)
                    {
                        return true;
                    }
                }

                return false;

            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper($"Error ExistConnectedAP <{ex.Message}>");
                return false;
            }
        }

        /// <summary>
        /// Checks the current SCL, not ExternalSCL, for the LN the ClientLN names. The search goes
        /// to the matching IED and access point, then the LDevice ldInst. It falls back to LNs
        /// placed directly on the access point only when that LDevice is missing.
        /// </summary>
        public static bool ExistLN(this tClientLN clientLN, SCL currentSCL)
        {
            tLN xln = null;

            try
            {
                var eVirtualExtSCL = currentSCL.IED.SingleOrDefault(ied => ied.name == clientLN.iedName);

                if (eVirtualExtSCL != null)
                {
                    var ap = eVirtualExtSCL.AccessPoint.SingleOrDefault(ch => ch.name == clientLN.apRef);

                    if (ap != null)
                    {
                        var ld = ap.GetLDevice(clientLN.ldInst);

                        if (ld != null)
                        {
                            xln = ld.FindLNode(clientLN.lnClass, clientLN.lnInst, clientLN.prefix);
                        }
                        else if (ap.LN != null)
                        {
                            xln = ap.LN.SingleOrDefault(ln => ln.lnClass == clientLN.lnClass && ln.inst == clientLN.lnInst && ln.prefix == clientLN.prefix);
                        }


                        if (xln != null)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper($"Error ExistConnectedAP <{ex.Message}>");
                return false;
            }

        }

        /// <summary>
        /// Removes the ClientLN from the report's RptEnabled and cleans up what only it needed.
        /// Returns true when the client is the SCL's own first IED; otherwise it returns the result
        /// of RemovePublisherLNIfNotInUse. It returns false if anything throws.
        /// </summary>
        public static bool RemoveClientLN(this tRptEnabled rptEnabled, tClientLN clientLN, SCL currentSCL)
        {
            try
            {
                // The entry is deleted before the remaining client LNs are collected, so it is not
                // found among the references still in use.
                rptEnabled.ClientLN = rptEnabled.ClientLN.DeleteFromArray(clientLN);

                //IEDName shall be equal to IED.Name because the SCL Publisher is the owner                
                if (currentSCL.IED[0].name == clientLN.iedName) 
                    return true;

                var allClientLN = currentSCL.GetAllCLientLN();

                //If this ClientLN refers to an SCL file other than the IED containig the report control
                //then we always remove the Server from Address section
                if (allClientLN.Any(cliLN => cliLN.iedName == clientLN.iedName && cliLN.apRef == clientLN.apRef) == false)
                {
                    clientLN.RemoveAddress(currentSCL);
                }

                // The list of remaining client LNs is passed on, so the LN check reuses it instead
                // of collecting them again.
                return RemovePublisherLNIfNotInUse(clientLN.iedName, clientLN.ldInst, clientLN.lnClass, clientLN.prefix, clientLN.lnInst, clientLN.apRef, currentSCL, allClientLN);
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Problem removing ClientLN " + ex.Message);
                return false;
            }
        }



        /// <summary>
        /// Copies the LN named by the ClientLN from ExternalSCL into the current SCL, creating the
        /// IED and access point if they are missing. The LN is read from the Server's LDevice when
        /// the resolved access point has a Server, and from the access point's own LN list when it
        /// has none. Exceptions are passed to the error manager instead of propagating.
        /// </summary>
        public static void AddIED_LN(this tClientLN clientLN, SCL currentSCL)
        {
            try
            {
                var iedVirtualExtSCL = ExternalSCL.IED.SingleOrDefault(ch => ch.name == clientLN.iedName);

                var iedCurrSCL = currentSCL.IED.SingleOrDefault(ch => ch.name == clientLN.iedName);
                var virtualExtSCLap = iedVirtualExtSCL.AccessPoint.SingleOrDefault(ch => ch.name == clientLN.apRef);

                tLN vInst = null;
                tServerAt SrvAt = null;
                if (virtualExtSCLap != null)
                {
                    if (virtualExtSCLap.ServerAt != null)
                        SrvAt = virtualExtSCLap.ServerAt[0];

                    // As in AddPublisherLDevice, the first ServerAt redirects the lookup to the
                    // access point that holds the Server.
                    if (SrvAt != null)
                        virtualExtSCLap = iedVirtualExtSCL.AccessPoint.SingleOrDefault(ch => ch.name == SrvAt.apName);

                    if (virtualExtSCLap.Server != null)
                    {
                        vInst = virtualExtSCLap.Server[0].LDevice.SingleOrDefault(ln => ln.inst == clientLN.ldInst).FindLNode(clientLN.lnClass, clientLN.lnInst, clientLN.prefix);
                    }
                    else
                    {
                        vInst = virtualExtSCLap.LN.SingleOrDefault(ln => ln.lnClass == clientLN.lnClass && ln.inst == clientLN.lnInst && ln.prefix == clientLN.prefix);
                    }
                }

                if (iedCurrSCL == null)
                {
                    iedCurrSCL = new tIED();
                    iedCurrSCL.name = clientLN.iedName;
                    // A newly created IED takes its Services from the external IED of the same
                    // name.
                    iedCurrSCL.Services = iedVirtualExtSCL.Services;
                    currentSCL.IED = currentSCL.IED.AddToArray(iedCurrSCL);
                }

                tAccessPoint currSCLap = null;
                if (iedCurrSCL.AccessPoint != null)
                    currSCLap = iedCurrSCL.AccessPoint.SingleOrDefault(ch => ch.name == clientLN.apRef);
                if (currSCLap == null)
                {
                    currSCLap = new tAccessPoint();
                    currSCLap.name = clientLN.apRef;
                    iedCurrSCL.AccessPoint = iedCurrSCL.AccessPoint.AddToArray(currSCLap);
                }

                tLN currSCLInst = null;
                if (currSCLap.LN != null)
                    currSCLInst = currSCLap.LN.SingleOrDefault(ch => ch.lnClass == clientLN.lnClass && ch.inst == clientLN.lnInst && ch.prefix == clientLN.prefix);
                if (currSCLInst == null)
                {
                    currSCLInst = new tLN();                    
                    currSCLInst.desc = vInst.desc;
                    // The lnType here is always prefixed, for example "PTOC_1" becomes "P1_PTOC_1"
                    // for IED "P1", unlike the StartsWith check for LN0 in AddPublisherLDevice.
                    currSCLInst.lnType = clientLN.iedName + "_" + vInst.lnType;
                    currSCLInst.lnClass = vInst.lnClass;
                    currSCLInst.inst = vInst.inst;
                    currSCLInst.prefix = vInst.prefix;
                    // This Add needs the access point's LN list to exist; any exception from it is
                    // caught below.
                    currSCLap.LN.Add(currSCLInst);
                }
                
                // Runs even when the LN already existed; ImportLNodeType returns an existing type
                // with that id without changing it.
                ImportLNodeType(currentSCL.DataTypeTemplates, vInst.lnType, currSCLInst.lnType, clientLN.iedName);
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper($"Error AddIED_LN <{ex.Message}>");
            }

        }

        public static string GetClientLNValue(this tRptEnabled rptEnabled)
        {
            // An RptEnabled with no client LNs yields an empty string; otherwise only the first
            // ClientLN is shown.
            if (rptEnabled.ClientLN.AnyAndNotNull() == false)
                return "";

            return rptEnabled.ClientLN[0].GetClientLNValue();
        }

        public static string GetClientLNValue(this tClientLN cLN)
        {
            // Example: iedName "P1", ldInst "LD0", prefix "Q0", lnClass "XCBR" and lnInst "1" give
            // "P1/LD0/Q0XCBR1"; a null prefix adds nothing.
            return $"{cLN.iedName}/{cLN.ldInst}/{cLN.prefix}{cLN.lnClass}{cLN.lnInst}";
        }

        /// <summary>
        /// Overwrites every address field of the ClientLN, then makes sure the current SCL holds
        /// what the new target needs. The IED name must exist in ExternalSCL.
        /// </summary>
        public static void UpdateClientLNValue(this tClientLN nodeClientLn, string nameied, string apref, string ldInst, string namelnclass, string nameprefix, string lnInst, Models.IED ied)
        {
            tAccessPoint apClientLN;

            nodeClientLn.prefix = nameprefix;
            nodeClientLn.lnClass = namelnclass;
            nodeClientLn.lnInst = lnInst;
            nodeClientLn.iedName = nameied;
            nodeClientLn.ldInst = ldInst;
            nodeClientLn.apRef = apref;


            var currIED = ExternalSCL.IED.SingleOrDefault(ch => ch.name == nodeClientLn.iedName);

            // An empty apRef is replaced by the first access point of the external IED, and that
            // name is written back into the ClientLN.
            if(string.IsNullOrEmpty(nodeClientLn.apRef))
            {
                apClientLN = currIED.AccessPoint[0];
                nodeClientLn.apRef = apClientLN.name;
            }
            else
            {
                apClientLN = currIED.AccessPoint.SingleOrDefault(ap => ap.name == nodeClientLn.apRef);
            }

            tLDevice nodeld;

            if (apClientLN.ServerAt != null)
            {
                nodeld = currIED.AccessPoint.SingleOrDefault(ch => ch.name == apClientLN.ServerAt[0].apName).GetLDevice(ldInst);
            }
            else
            {
                nodeld = apClientLN.GetLDevice(ldInst);
            }


            // A found LDevice means the target is inside a server, so publisher references are
            // added. Otherwise the LN is looked for directly on the access point through
            // AddIED_LN.
            if (nodeld != null)
            {
                AddPublisherIEDReference(nodeClientLn.iedName, apClientLN.name, nodeClientLn.ldInst, ied.RelatedSCL);
                AddLNPublisherReference(nodeClientLn.iedName, apClientLN.name, nodeClientLn.ldInst, nodeClientLn.prefix, nodeClientLn.lnClass, nodeClientLn.lnInst, ied.RelatedSCL);
            }
            else
            {
                nodeClientLn.AddIED_LN(ied.RelatedSCL);
            }

            // The ConnectedAP uses the client's own access point name, not the ServerAt target
            // used for the LDevice lookup.
            ied.RelatedSCL.AddConnectedAP(nodeClientLn.iedName, apClientLN.name);
        }


        /// <summary>
        /// Copies an LNodeType from ExternalSCL into these templates under targetType, which
        /// defaults to externalType. If that id already exists locally, the existing type is
        /// returned and nothing is imported.
        /// </summary>
        public static tLNodeType ImportLNodeType(this tDataTypeTemplates dataTypeTemplates, string externalType, string targetType = null, string newTypeIdModifier = "")
        {
            targetType = targetType ?? externalType;

            var type = dataTypeTemplates.LNodeType.SingleOrDefault(ln => ln.id == targetType);

            var xType = ExternalSCL.DataTypeTemplates.GetLNodeType(externalType);

            var externalDataTypeTemplateSld = ExternalSCL.DataTypeTemplates;

            if (type == null)
            {
                type = xType.CloneObject();
                // The clone gets the target id before it is appended, so later calls with the same
                // id find it and stop.
                type.id = targetType;

                dataTypeTemplates.LNodeType = dataTypeTemplates.LNodeType.AddToArray(type);

                List<tDO> removedDOs = new List<tDO>();

                foreach (var DO in type.DO)
                {
                    // DOs whose external DOType fails the version 2 check are dropped from the
                    // copied type instead of being imported.
                    if (externalDataTypeTemplateSld.GetDOType(DO.type).CheckVersion2Compliance(externalDataTypeTemplateSld) == false)
                    {                        
                        removedDOs.Add(DO);
                        continue;
                    }

                    string newTypemodifier = string.Empty;
                    if (string.IsNullOrEmpty(newTypeIdModifier) == false)
                    {
                        // Example: modifier "P1" with DO type "SPS_1" gives prefix "P1_" and local
                        // id "P1_SPS_1"; DO type "P1_SPS_1" already starts with "P1_", so it gets
                        // no second prefix.
                        newTypemodifier = DO.type.StartsWith(newTypeIdModifier + "_") ? string.Empty : newTypeIdModifier + "_";
                    }

                    // The external lookup inside ImportDOType uses the unprefixed DO.type, so the
                    // DO is renamed only after the import.
                    dataTypeTemplates.ImportDOType(externalDataTypeTemplateSld, DO.type, newTypemodifier);
                    DO.type = newTypemodifier + DO.type;
                }

                if (removedDOs.Any())
                { 
                    // Removal is done after the loop because the DO array is being enumerated
                    // inside it.
                    type.DO = type.DO.Except(removedDOs).ToArray();
                }
            }

            return type;
        }

        /// <summary>
        /// Ensures a DOType with id newTypeIdModifier + type exists locally, cloning it from the
        /// external templates if absent. The DAs and SDOs it references are then imported
        /// recursively with the same modifier. Returns true when the type exists or was added, and
        /// false after a reported exception.
        /// </summary>
        public static bool ImportDOType(this tDataTypeTemplates dataTypeTemplates, tDataTypeTemplates externalDataTypeTemplates, string type, string newTypeIdModifier = "")
        {
            try
            {
                var tdo = dataTypeTemplates.GetDOType(newTypeIdModifier + type);

                if (tdo == null)
                {
                    var xType = externalDataTypeTemplates.GetDOType(type);

                    // This step runs on the external DOType object itself before it is cloned.
                    xType.RemoveContentFromOtherNamespaces();

                    tdo = xType.CloneObject();

                    tdo.id = newTypeIdModifier + type;
                    // The new type is appended before its items are walked, so a DOType reached
                    // again through its own SDOs is found locally and not imported twice.
                    dataTypeTemplates.DOType = dataTypeTemplates.DOType.AddToArray(tdo);

                    foreach (var o in tdo.Items)
                    {
                        var da = o as tDA;
                        if (da != null)
                        {
                            dataTypeTemplates.ImportDAType(externalDataTypeTemplates, da, newTypeIdModifier);
                            continue;
                        }
                        var sdo = o as tSDO;
                        if (sdo != null)
                        {
                            dataTypeTemplates.ImportDOType(externalDataTypeTemplates, sdo.type, newTypeIdModifier);
                            // Unlike the DO loop in ImportLNodeType, the SDO type is prefixed
                            // without a StartsWith check; with modifier "P1_", "SPS_2" becomes
                            // "P1_SPS_2".
                            sdo.type = newTypeIdModifier + sdo.type;
                        }
                    }
                }

                return true;
            }
            catch (Exception)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper($"Problem importing DOType: {type}");
                return false;
            }
        }
    }
}
