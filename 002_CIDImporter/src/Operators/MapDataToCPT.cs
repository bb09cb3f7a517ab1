/*
 * Copies the data a user selected from a parsed CID into the target IED configuration (CPT). For
 * each chosen IED it creates or reuses the IED entry and its reference group, copies communication
 * addresses, writes report control block settings, builds FCDA items with their TextCFG mapping
 * strings, and creates or updates the ISE and ISM command signals. MapSelectedDataToCPT is the
 * entry point; it fills static fields (Mainviewmodel, CPT, the five RsGroup handles, their index
 * counters, iedname, tagIEDAttribInfo) that the helpers and the nested DataInsert class read, so
 * those helpers only give correct results inside that loop for the current IED. Per IED, FCDAs are
 * processed before commands, so command signals can reference ISC signals created earlier in the
 * same pass. Failures are gathered into one report instead of stopping the run.
 */
using CIDImporter.Models;
using CIDImporter.ViewModels;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Models;
using static Cymemex.Common.ICFDataManager.Models.OnTrigger;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.ResourceLibrary.Views;
using Cymemex.Common.ICFDataManager.ModelsCID;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace CIDImporter.Operators
{
    /// <summary>
    /// Static and stateful: the fields below are overwritten per run and per IED, so two imports
    /// must not run at the same time.
    /// </summary>
    public static class MapDataToCPT
    {
        /// <summary>
        /// Value handed to the progress bar, pre-incremented before each update; nothing in this
        /// class resets it, so it keeps counting across IEDs and across runs.
        /// </summary>
        private static int progress = 0;
        /// <summary>
        /// Assigned at the start of MapSelectedDataToCPT; DataInsert.ProcessSimple reads its
        /// UnitsMultiplierList and AddIEDReferences adds the IED entry to its IEDListInCPTRsGrp.
        /// </summary>
        public static MainViewModel Mainviewmodel;
        /// <summary>
        /// Root that every "%$..." path given to DataOperators.GetReferencedElement is resolved
        /// against.
        /// </summary>
        public static IED CPT;
        /// <summary>
        /// Per-IED child groups of the substation resource groups, chosen because their Tag equals
        /// iedname; the Add* helpers insert new signals into them and the command code searches
        /// them for existing ones.
        /// </summary>
        private static RsGroup iscRsGroup;
        private static RsGroup meaRsGroup;
        private static RsGroup conRsGroup;
        private static RsGroup iseRsGroup;
        private static RsGroup ismRsGroup;
        /// <summary>
        /// Running counters, one per group, reset to 0 for each IED and advanced only by
        /// SetIndexAndMakeItRO, so every signal touched in a pass gets a dense 0-based Index in
        /// processing order.
        /// </summary>
        private static int iscIndex;
        private static int meaIndex;
        private static int conIndex;
        private static int iseIndex;
        private static int ismIndex;
        /// <summary>
        /// Name of the IED currently being processed; written into Name_IED of every new signal and
        /// used to pick the per-IED resource groups.
        /// </summary>
        private static string iedname;
        /// <summary>
        /// Tag_IED attribute carrying the current IED identifier; the same instance is appended to
        /// the attribute list of every signal created for that IED.
        /// </summary>
        private static AttribInfo tagIEDAttribInfo;
        /// <summary>
        /// Values of the two DataOperators switches saved before the run so they can be put back
        /// when it ends.
        /// </summary>
        private static bool oldConstraintsEnabledVal;
        private static bool oldReferencesOnRemoveDataUnitEnabledVal;
        public static string[] IEDTriggerActions = new string[] { "UpDateSIPCO", "UpDateComms" };
        /// <summary>
        /// Imports every valid IED in mainViewModel.IEDList into mainViewModel.TargetIED. UI is
        /// locked (wait cursor, progress bar, disabled window) for the duration and unlocked at the
        /// end. Each IED is processed inside its own try, so an exception only adds a line to the
        /// report and the next IED is still processed. Problems are accumulated in messageReport
        /// and shown either as a plain message box or, when any exist, in a VentAvisoImport dialog.
        /// </summary>
        public static void MapSelectedDataToCPT(MainViewModel mainViewModel)
        {
            // Wait cursor stays until the loop finishes and is cleared before the result dialog is
            // shown.
            Mouse.OverrideCursor = Cursors.Wait;
            Mainviewmodel = mainViewModel;
            CPT = mainViewModel.TargetIED;

            // Saved before being switched off so the restore at the end returns whatever state the
            // caller had, not a hard-coded default.
            oldConstraintsEnabledVal = DataOperators.ConstraintsEnabled;
            oldReferencesOnRemoveDataUnitEnabledVal = DataOperators.CheckReferencesOnRemoveDataUnitEnabled;
            // disable constraints and checks to speed up the process
            DataOperators.ConstraintsEnabled = false;
            DataOperators.CheckReferencesOnRemoveDataUnitEnabled = false;

            string messageReport = String.Empty;
            #region Process each selected IED
            /*****************************************************************************************/
            GenericAppStatusInfo.Instance.Reset();
            GenericAppStatusInfo.Instance.UpdateBarVisibility("Visible");
            GenericAppStatusInfo.Instance.UpdateAppStatus(UITextLookupConverter.Traduccion("ImportingfromCID"));
            // Main window is disabled during the import and re-enabled as the very last step.
            ConfigToolCommons.GlobalCommands.EnableWindow(GlobalVariables.GetAppWindowHandler(), false);

            GenericAppStatusInfo.Instance.UpdateProgressBar(++progress);
            GenericAppStatusInfo.Instance.UpdateDetail(UITextLookupConverter.Traduccion("Retrieving information from IED"));
            // Null and empty both count as "no problems" in the final IsNullOrEmpty check;
            // concatenating onto null yields the appended text, so the first entry simply starts
            // with a newline.
            messageReport = null;
            // IEDs flagged InvalidIED are never imported.
            foreach (IEDVM iedVM in mainViewModel.IEDList.Where(ied => !ied.InvalidIED))
            {
                try
                {
                    // An IED is skipped when it has no existing reference group, no selected
                    // LDevice and every ISE/ISM is unselected, that is a new IED with nothing
                    // chosen. An IED that already has TargetIED61850RefGrp is always processed, so
                    // deselections can still remove existing items.
                    if (iedVM.TargetIED61850RefGrp == null && !iedVM.SelectedLDevices.Any())
                    {
                        if (iedVM.LDevices.SelectMany(ld => ld.LNodesWithISE).SelectMany(ln => ln.ISEandISMs).All(d => d.IsSelected == false))
                        {
                            continue;
                        }
                    }
                    // Must be set before any helper runs: the resource-group lookups and every
                    // Add* call read this static field.
                    iedname = iedVM.Name;
                    //check if IED exists in CPT with same name (assuming a unique IED name)
                    if (iedname == CPT.GetIEDName_FromIED() || iedname == "LOGICA")
                    {
                        // Matching the target IED's own name or the literal "LOGICA" adds a report
                        // entry and skips this IED without touching CPT.
                        messageReport = messageReport + "\n" + UITextLookupConverter.Traduccion("UnableToAddIED") + " " + iedname + "\n" + UITextLookupConverter.Traduccion("MsgIEDNameAlreadyExists") + ". ";
                        continue;
                    }
                    //Add 61850 References
                    GenericAppStatusInfo.Instance.UpdateProgressBar( ++progress);
                    GenericAppStatusInfo.Instance.UpdateDetail(UITextLookupConverter.Traduccion("Adding IED reference in CPT's DDBB"));
                    // Reuses the reference group from an earlier import when present; otherwise
                    // AddIEDReferences creates the IED entry and returns its group, or null when
                    // it could not.
                    ReferenceGroup iedRef = iedVM.TargetIED61850RefGrp ?? AddIEDReferences(iedVM);
                    if (iedRef == null)
                    {
                        // An identifier of "-1" gets the extra invalid-value and identifier-range
                        // text; any other failure gets only the generic entry.
                        if (iedVM.IEDIdentifier == "-1")
                        {
                            messageReport = messageReport + "\n" + UITextLookupConverter.Traduccion("UnableToAddIED") + " " + iedname + "\n" + UITextLookupConverter.Traduccion("InvalidDataValue") + ". " + UITextLookupConverter.Traduccion("IdentifierValidNumbers");
                        }
                        else
                        {
                            messageReport = messageReport + "\n" + UITextLookupConverter.Traduccion("UnableToAddIED") + " " + iedname;
                        }
                        continue;
                    }

                    // Rebuilt here as well as in AddIEDReferences, so IEDs whose reference group
                    // already existed also tag their new signals with the right identifier.
                    tagIEDAttribInfo = new AttribInfo("Tag_IED", iedVM.IEDIdentifier);

                    // Get handlers for the resource groups where the signals are inserted
                    DataUnit disRG = DataOperators.GetReferencedElement("%$.Resources.SubstDataBase.SubstDigSig.SubstSingleDig%", CPT);
                    // Each path resolves to a resource group under CPT whose children are per-IED
                    // groups; the five results are searched next for the child tagged with this
                    // IED's name.
                    DataUnit measRG = DataOperators.GetReferencedElement("%$.Resources.SubstDataBase.SubstMEAs.SubstMEAs%", CPT);
                    DataUnit cntrsRG = DataOperators.GetReferencedElement("%$.Resources.SubstDataBase.SubstDigCounters.SubstDigCounters%", CPT);
                    DataUnit mandosRG = DataOperators.GetReferencedElement("%$.Resources.SubstDataBase.SubstDigCmds.SubstDigCmdsResGrp%", CPT);
                    DataUnit auxRG = DataOperators.GetReferencedElement("%$.Resources.SubstDataBase.SubstISMs.SubstISMs%", CPT);
                    // SingleOrDefault throws when two children share the tag and gives null when
                    // none does; a null group makes the SelectMany below throw, which the catch
                    // reports as a failure for this IED.
                    iscRsGroup = disRG.getAllChildren.SingleOrDefault((rs) => rs.Tag == iedname) as RsGroup;
                    meaRsGroup = measRG.getAllChildren.SingleOrDefault((rs) => rs.Tag == iedname) as RsGroup;
                    conRsGroup = cntrsRG.getAllChildren.SingleOrDefault((rs) => rs.Tag == iedname) as RsGroup;
                    iseRsGroup = mandosRG.getAllChildren.SingleOrDefault((rf) => rf.Tag == iedname) as RsGroup;
                    ismRsGroup = auxRG.getAllChildren.SingleOrDefault((rf) => rf.Tag == iedname) as RsGroup;

                    //In case of older updates ,remove signals that aren't placed in custom lists. Try catch added because in previous updates _signalTag was not set,
                    //so in some cases it may cause exceptions
                    foreach (Item ch in new RsGroup[] { iscRsGroup, meaRsGroup, conRsGroup, iseRsGroup, ismRsGroup }.SelectMany(gr => gr.Items).ToList())
                    {
                        // Signals with an empty Tag cannot be matched to an FCDA path, so they are
                        // removed before the indexes are rebuilt; ToList above takes a snapshot so
                        // removal does not alter the sequence being enumerated.
                        if (String.IsNullOrEmpty(ch.Tag))
                        {
                            DataOperators.RemoveDataUnit(ch);
                        }
                    }

                    // Map to new index
                    iscIndex = 0;
                    // Counters restart for every IED, so reused signals are renumbered from 0 in
                    // this run's order and TextCFG strings written later use the new numbers.
                    meaIndex = 0;
                    conIndex = 0;
                    iseIndex = 0;
                    ismIndex = 0;

                    GenericAppStatusInfo.Instance.UpdateProgressBar( ++progress);
                    GenericAppStatusInfo.Instance.UpdateDetail(UITextLookupConverter.Traduccion("Retrieving IED Comms Data"));
                    // FillCommsDataInCPT returns false only after catching an exception; then the
                    // FCDAs are skipped, but missing-signal removal and command updates below
                    // still run.
                    if (FillCommsDataInCPT(iedRef, iedVM))
                    {
                        ProcessSelectedFCDAs(iedVM);
                    }

                    // Remove all Missing Fcdas in CPT
                    iedVM.SignalsMissingInCID.ForEach(signal => DataOperators.RemoveDataUnit(signal));
                    
                    GenericAppStatusInfo.Instance.UpdateProgressBar( ++progress);
                    GenericAppStatusInfo.Instance.UpdateDetail(UITextLookupConverter.Traduccion("Mapping Commands information"));
                    // Runs after the FCDAs so the SearchFunctions lookups for status, result and
                    // block references can find ISC signals created earlier in this pass.
                    UpdateISEsAndISMsInCPT(iedVM);
                }
                catch (Exception ex)
                {
                    // Work already done for this IED is not undone; the exception message is added
                    // to the report and the loop goes on.
                    messageReport = messageReport + "\n" + UITextLookupConverter.Traduccion(iedVM.Name + ": InsertionFailed") + "\n" + ex.Message;
                }
            }
            #endregion

            Mouse.OverrideCursor = null;
            // No entries means every IED went through, so a short confirmation is enough;
            // otherwise the collected text goes into the VentAvisoImport dialog.
            if (String.IsNullOrEmpty(messageReport))
            {
                messageReport = UITextLookupConverter.Traduccion("InsertionFinished");
                Xceed.Wpf.Toolkit.MessageBox.Show(System.Windows.Application.Current.MainWindow, messageReport);
            }
            else
            {
                VentAvisoImport window = new VentAvisoImport("InsertionFinished", null)
                {
                    Owner = Application.Current.MainWindow
                };
                window.AddMessage(messageReport);
                // ShowDialog blocks, so the settings below are restored only after the user closes
                // the report.
                window.ShowDialog();
            }
            // Restores the two switches saved at the start, then clears the status bar and
            // re-enables the window.
            DataOperators.ConstraintsEnabled = oldConstraintsEnabledVal;
            DataOperators.CheckReferencesOnRemoveDataUnitEnabled = oldReferencesOnRemoveDataUnitEnabledVal;
            GenericAppStatusInfo.Instance.Reset();
            ConfigToolCommons.GlobalCommands.EnableWindow(GlobalVariables.GetAppWindowHandler(), true);
        }

        // This function will add an IED to CPT and the 61850References
        private static ReferenceGroup AddIEDReferences(IEDVM iedVM)
        {
            // Registers a new IED entry: takes the next free identifier, fills IED attributes and
            // the main LAN port protocol fields, adds a tIED item to the CPT IED list, and follows
            // its ReferencesList path to the reference group. Returns null when no identifier is
            // free or when the item could not be added. The identifier and the reference group are
            // stored on iedVM, so a later import takes the reuse path in MapSelectedDataToCPT.
            List<AttribInfo> attInfoList = new List<AttribInfo>();
            // This will return -1 in case the max number of IEDs have been reached
            string nextIEDInCPT = DataOperators.GetNextIEDIdentifier(CPT);
            if (nextIEDInCPT == "-1")
            {
                return null;
            }
            // Stored on the view model before the item exists so the Tag_IED attribute and the
            // IED_id attribute share the same value.
            iedVM.IEDIdentifier = nextIEDInCPT;
            tagIEDAttribInfo = new AttribInfo("Tag_IED", iedVM.IEDIdentifier);
            // model should have a max len of 11
            string model = iedVM.Model.type;
            // A null or empty model skips trimming and is passed on as is.
            if (!String.IsNullOrEmpty(model))
            {
                if (model.Length > 11)
                {
                    model = model.Substring(0, 11);
                }
                // Every character other than letters, digits, '*', '?', '_', whitespace or '-'
                // becomes '_'. Example: "ABC/12.x" stays 8 characters long and becomes "ABC_12_x".
                model = System.Text.RegularExpressions.Regex.Replace(model, @"[^A-Za-z0-9*?_\s-]", "_");
            }

            // Set 61850 port attributes
            string selectedMainLANPortIndex = (DataOperators.GetReferencedElement("%$.Hardware.Ports.ETHERNET.0.MainLANPort%", CPT) as Attrib)._value;
            string mainLANPort = "%$.Hardware.Ports.ETHERNET.0.Port" + selectedMainLANPortIndex + "%";
            DataUnit portFaceplateAttribs = DataOperators.GetReferencedElement(mainLANPort, CPT).getAllChildren.SingleOrDefault(da => da.Id == "Protocolo");

            // Protocol fields are written only when the port has a "Protocolo" child; when it
            // exists, both TipoProtocolo and PortUsed must be present or the .Value access throws.
            if (portFaceplateAttribs != null)
            {
                portFaceplateAttribs.getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Name == "TipoProtocolo").Value = "6";
                portFaceplateAttribs.getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Name == "PortUsed").Value = "1";
            }

            attInfoList.Add(new AttribInfo("IED_name", iedname));
            attInfoList.Add(new AttribInfo("IED_model", model));
            attInfoList.Add(new AttribInfo("IED_id", iedVM.IEDIdentifier));
            attInfoList.Add(new AttribInfo("IED_control", "6"));
            attInfoList.Add(new AttribInfo("IFType", "1"));// For 61850 1 is ethernet
            attInfoList.Add(new AttribInfo("ComsPort", mainLANPort));
            attInfoList.Add(new AttribInfo("PortTCPIP", "102"));
            attInfoList.Add(new AttribInfo("Check61850", "true"));
            // The IED entry is added to the list group held by the main view model, not under CPT
            // directly; a null result aborts with null.
            iedVM.IEDInCPTList = Mainviewmodel.IEDListInCPTRsGrp.AddDataUnit("tIED", null, attInfoList) as Item;

            if (iedVM.IEDInCPTList == null)
            {
                return null;
            }
            // The ReferencesList complex attribute must contain exactly one attribute; its value
            // is a path that resolves to the IED's reference group.
            string IEDRefPath = iedVM.IEDInCPTList.ComplexAttributes.Single(cp => cp.Name == "ReferencesList").Attributes.Single().Value.ToString();
            iedVM.TargetIED61850RefGrp = DataOperators.GetReferencedElement(IEDRefPath, CPT) as ReferenceGroup;
            return iedVM.TargetIED61850RefGrp;
        }

        // This function can be used to add the references of an LDevice into CPT
        private static void ProcessSelectedFCDAs(IEDVM iedVM)
        {
            // Remove all Missing Fcdas in CPT
            iedVM.SignalsMissingInCID.ForEach(signal => DataOperators.RemoveDataUnit(signal));

            // Walks LDevice, then LNode with RCBs, then RCB, then FCDA. Unselected RCBs that exist
            // in CPT are removed together with their FCDAs; selected ones are created or updated
            // and each of their FCDAs is mapped or removed by its own selection.
            foreach (LDeviceVM lDevice in iedVM.LDevices)
            {
                foreach (LNodeVM lNode in lDevice.LNodesWithRCB)
                {
                    // LNodes without a DataSet in their model contribute nothing and are skipped.
                    if (lNode.Model.DataSet == null)
                    {
                        continue;
                    }
                    // Name used inside RCB and MainRCB names; e.g. prefix "", class "XCBR", inst
                    // "1" gives "XCBR1".
                    string lNodeName = lNode.Prefix + lNode.LNClass + lNode.Inst;

                    #region Process RCBs

                    foreach (ReportControlVM rcbVM in lNode.ReportControlBlocks)
                    {
                        // Remove Fcdas missing in CID
                        rcbVM.FCDAsMissingInCID.ForEach(fcda => DataOperators.RemoveDataUnit(fcda));
                        // Unselected RCBs never reach the mapping code below; when one exists in
                        // CPT, its FCDAs are removed first and then the RCB and its MainRCB entry.
                        if (rcbVM.IsSelected == false)
                        {
                            // Process remove
                            if (rcbVM.RCBInICF != null)
                            {
                                if (rcbVM.DataSet != null)
                                {
                                    rcbVM.DataSet.FCDAs.Where(fcda => fcda.FCDAInICF != null).ForEach(fcdaVM => fcdaVM.RemoveFCDAinCPT());
                                }
                                RemoveRCBFromCPT(rcbVM, lNodeName, lDevice.LDeviceInICF);
                            }
                            continue;
                        }
                    
                        // ADD RCB INFO TO BBDD
                        // IS NOT EMPTY IN CASE A UPDATE IS BEING PERFORMED
                        ReferenceGroup rcbRef = GetRCBInCPT(rcbVM, lDevice.LDeviceInICF, lNodeName);
                        // The RCB reference group is expected to hold one inner reference group;
                        // its Features and resource group receive the FCDA count and the FCDA
                        // items.
                        ReferenceGroup rcbReportFeatures = rcbRef.ReferenceGroups.SingleOrDefault();
                        // Counts every FCDA of the DataSet model, selected or not.
                        rcbReportFeatures.Features.Attributes.Single(f => f.Name == "numFCDAsInDS").Value = rcbVM.DataSet.Model.FCDA.Count();

                        // Process DataSet
                        foreach (FCDAVM fcdaVM in rcbVM.DataSet.FCDAs)
                        {
                            GenericAppStatusInfo.Instance.UpdateProgressBar(++progress);
                            GenericAppStatusInfo.Instance.UpdateDetail(fcdaVM.Desc);
                            if (fcdaVM.IsSelected == true)
                            {
                                // Existing FCDA items are reused; a new one is added under the
                                // inner reference group of this RCB.
                                Item fcdaInICF = fcdaVM.FCDAInICF ?? AddFcdainCPT(fcdaVM, rcbReportFeatures) as Item;

                                // A fresh DataInsert per FCDA is required because it accumulates
                                // Map, origin and index state. It creates or reuses the
                                // ISC/MEA/CON signals and returns one TextCFG string per data
                                // attribute.
                                DataInsert mapping = new DataInsert();
                                // A null PointedDAI maps the whole DO, recursing into SDOs; a
                                // non-null one maps just that attribute.
                                mapping.InsertDataInCPT(fcdaVM.PointedDO, fcdaVM.PointedDAI);
                                // TextsCFG is rebuilt from scratch on every import; clearing both
                                // collections leaves no stale entry in either.
                                ListComplexAttrib textCFG = fcdaInICF.getAllChildren.Single(d => d.Name == "TextsCFG") as ListComplexAttrib;
                                //Clean previously existing
                                textCFG.ComplexAttributes.Clear();
                                textCFG.getAllChildren.Clear();
                                foreach (DataInsert.InfoTxtCFG infoTextCFG in mapping.Map)
                                {
                                    // One tComplexTextCFG per Map entry, already ordered by
                                    // position; the trailing comma turns e.g. "3,P,S,7" into
                                    // "3,P,S,7,".
                                    ComplexAttrib newInfoTxt = textCFG.AddDataUnit("tComplexTextCFG", null, null) as ComplexAttrib;
                                    newInfoTxt.Attributes.Single(at => at.Name == "DAName").Value = infoTextCFG.DAName;
                                    newInfoTxt.Attributes.Single(at => at.Name == "TextCFG").Value = infoTextCFG.TextCFG + ",";
                                }

                                fcdaInICF.GetAttribByName("Index").Value = fcdaVM.Index;
                            }
                            // A deselected FCDA that exists in CPT is removed, including its
                            // signals.
                            if (fcdaVM.IsSelected == false && fcdaVM.FCDAInICF != null)
                            {
                                fcdaVM.RemoveFCDAinCPT();
                            }
                        }
                    }
                    #endregion
                }
            }
        }

        /// <summary>
        /// Copies the communication address of the IED's first ConnectedAP into CPT. Each
        /// CID_IDF_Correspondance.CommsAttribs pair maps a CPT attribute name (key) to a CID P type
        /// (value). The IP value goes onto the IED list item; every other value goes into the
        /// reference group's Communications group. Returns true on success or when the CID has no
        /// address. Any exception, for instance no ConnectedAP for this name, is logged and turns
        /// into false.
        /// </summary>
        private static bool FillCommsDataInCPT(ReferenceGroup iedRef, IEDVM iedVM)
        {
            try
            {
                // We can obtain links and commmsdata from ConnectedAP
                tP[] commsData = MainViewModel.SCL.GetConnectedAP(iedVM.Name).First().Address;
                // Return when no communications settings are present in CID
                if (commsData == null)
                {
                    return true;
                }
                DataUnit commsDataInCPT = iedRef.Features.getAllChildren.SingleOrDefault(grp => grp.Name == "Communications");
                foreach (var item in CID_IDF_Correspondance.CommsAttribs)
                {
                    GenericAppStatusInfo.Instance.UpdateProgressBar(++progress);
                    GenericAppStatusInfo.Instance.UpdateDetail(item.Key);
                    // SingleOrDefault throws when the address holds two P elements of the same
                    // type, which ends in the catch; a missing type leaves the CPT attribute
                    // untouched.
                    tP commsAttrib = commsData.SingleOrDefault(it => it.type == item.Value);
                    if (commsAttrib != null)
                    {
                        // The type comparison ignores case, so "ip" and "IP" both go to the IED
                        // list item.
                        if (item.Value.ToUpper() == "IP")
                        {
                            iedVM.IEDInCPTList.SetValueOfAttribInElement(item.Key, commsAttrib.Value);
                        }
                        else
                        {
                            commsDataInCPT.SetValueOfAttribInElement(item.Key, commsAttrib.Value);
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Critical, CentralConsoleAndErrorManager.ErrorDetails.ProcessingError,
                    "Exeption while reading/writing IEDs communication settings (from CID to ICF)" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns the RCB reference group, creating it under the LDevice on first import as a
        /// buffered or unbuffered group tagged with the RCB name, together with its MainRCB entry.
        /// For new and existing groups alike it then overwrites the report attributes from the CID
        /// model, writing booleans as "1" or "0". The new group is not stored on rcb.RCBInICF here.
        /// </summary>
        private static ReferenceGroup GetRCBInCPT(ReportControlVM rcb, DataUnit lDeviceInICF, string lNodeName)
        {
            ReferenceGroup rcbRef = rcb.RCBInICF;
            if (rcbRef == null)
            {
                List<AttribInfo> lstAttInf = new List<AttribInfo>();
                lstAttInf.Add(new AttribInfo("tag", rcb.Model.name));
                if (rcb.Model.buffered)
                {
                    rcbRef = lDeviceInICF.AddDataUnit("tBRCBRefGrp", lstAttInf, null) as ReferenceGroup;
                }
                else
                {
                    rcbRef = lDeviceInICF.AddDataUnit("tURCBRefGrp", lstAttInf, null) as ReferenceGroup;
                }
                AddRCBForRedundancyConfig(rcb, lNodeName, lDeviceInICF);
            }

            // The "Report" feature group must exist; a null here makes the next line throw.
            DataUnit iedReportFeatures = rcbRef.Features.getAllChildren.SingleOrDefault(grp => grp.Name == "Report");
            iedReportFeatures.getAllChildren.OfType<Attrib>().SingleOrDefault(Att => Att.Name == "ConfigurationRevision").Value = rcb.Model.confRev.ToString().ToLower();
            DataUnit IED = (iedReportFeatures as Group).Items.SingleOrDefault(item => item.Name == "ReportControlBlock");
            // Name, description, data set and report ID are written only when the CID gives them,
            // so a null keeps whatever value the attribute already holds; IntgPd, BufTime,
            // LogNodeName and Buffered are always written.
            if (IED != null)
            {
                List<Attrib> attribs = IED.getAllChildren.OfType<Attrib>().ToList();
                attribs.SingleOrDefault(att => att.Name == "LogNodeName").Value = lNodeName;
                attribs.SingleOrDefault(att => att.Name == "BufTime").Value = rcb.Model.bufTime.ToString();
                if (rcb.Model.name != null)
                {
                    attribs.SingleOrDefault(att => att.Name == "ReportName").Value = rcb.Model.name;
                }
                if (rcb.Model.desc != null)
                {
                    attribs.SingleOrDefault(att => att.Name == "Description").Value = rcb.Model.desc;
                }
                if (rcb.Model.datSet != null)
                {
                    attribs.SingleOrDefault(att => att.Name == "DataSet").Value = rcb.Model.datSet;
                }
                if (rcb.Model.rptID != null)
                {
                    attribs.SingleOrDefault(att => att.Name == "ReportIdentifier").Value = rcb.Model.rptID;
                }

                attribs.SingleOrDefault(att => att.Name == "IntgPd").Value = rcb.Model.intgPd.ToString();
                attribs.SingleOrDefault(att => att.Name == "Buffered").Value = rcb.Model.buffered ? "1" : "0";
            }
            DataUnit TrgOpt = (iedReportFeatures as Group).Items.SingleOrDefault(item => item.Name == "TriggerOptions");
            // Trigger options are left unchanged when the template lacks the group or the CID
            // gives no TrgOps.
            if (TrgOpt != null && rcb.Model.TrgOps != null)
            {
                TrgOpt.getAllChildren.OfType<Attrib>().SingleOrDefault(Att => Att.Name == "Integrity").Value = rcb.Model.TrgOps.period ? "1" : "0";
                TrgOpt.getAllChildren.OfType<Attrib>().SingleOrDefault(Att => Att.Name == "DataChange").Value = rcb.Model.TrgOps.dchg ? "1" : "0";
                TrgOpt.getAllChildren.OfType<Attrib>().SingleOrDefault(Att => Att.Name == "QualityChange").Value = rcb.Model.TrgOps.qchg ? "1" : "0";
                TrgOpt.getAllChildren.OfType<Attrib>().SingleOrDefault(Att => Att.Name == "DataUpdate").Value = rcb.Model.TrgOps.dupd ? "1" : "0";
                // GIEnable is optional in the template and is written only when present.
                if (TrgOpt.getAllChildren.OfType<Attrib>().SingleOrDefault(Att => Att.Name == "GIEnable") != null)
                {
                    TrgOpt.getAllChildren.OfType<Attrib>().SingleOrDefault(Att => Att.Name == "GIEnable").Value = rcb.Model.TrgOps.gi ? "1" : "0";
                }
            }
            DataUnit OptFlds = (iedReportFeatures as Group).Items.SingleOrDefault(item => item.Name == "OptionalFields");
            // Same rule as the trigger options: both the template group and the CID OptFields must
            // exist.
            if (OptFlds != null && rcb.Model.OptFields != null)
            {
                OptFlds.getAllChildren.OfType<Attrib>().SingleOrDefault(Att => Att.Name == "SeqNumber").Value = rcb.Model.OptFields.seqNum ? "1" : "0";
                OptFlds.getAllChildren.OfType<Attrib>().SingleOrDefault(Att => Att.Name == "TimeStamp").Value = rcb.Model.OptFields.timeStamp ? "1" : "0";
                OptFlds.getAllChildren.OfType<Attrib>().SingleOrDefault(Att => Att.Name == "ReasonCode").Value = rcb.Model.OptFields.reasonCode ? "1" : "0";
                OptFlds.getAllChildren.OfType<Attrib>().SingleOrDefault(Att => Att.Name == "dataSet").Value = rcb.Model.OptFields.dataSet ? "1" : "0";
                OptFlds.getAllChildren.OfType<Attrib>().SingleOrDefault(Att => Att.Name == "dataSetRef").Value = rcb.Model.OptFields.dataRef ? "1" : "0";
                OptFlds.getAllChildren.OfType<Attrib>().SingleOrDefault(Att => Att.Name == "entryID").Value = rcb.Model.OptFields.entryID ? "1" : "0";
                OptFlds.getAllChildren.OfType<Attrib>().SingleOrDefault(Att => Att.Name == "configRef").Value = rcb.Model.OptFields.configRef ? "1" : "0";
                // bufOvfl is optional in the template and is written only when present.
                if (OptFlds.getAllChildren.OfType<Attrib>().SingleOrDefault(Att => Att.Name == "bufOvfl") != null)
                {
                    OptFlds.getAllChildren.OfType<Attrib>().SingleOrDefault(Att => Att.Name == "bufOvfl").Value = rcb.Model.OptFields.bufOvfl ? "1" : "0";
                }
            }
            return rcbRef;
        }

        /// <summary>
        /// Returns the DatSetRefGrp of LNodeRef whose only deep attribute equals dataSetName, or
        /// creates a tdatSetRefGrp carrying that name.
        /// </summary>
        private static DataUnit AddDataSetIfNeeded(string dataSetName, DataUnit LNodeRef, LNodeVM lNodeVM)
        {
            DataUnit newDatasetRef = null;
            List<AttribInfo> lstAttInf = new List<AttribInfo>();

            List<ReferenceGroup> datasetRefs = LNodeRef.getAllChildren.OfType<ReferenceGroup>().Where(refGroup => refGroup.Name == "DatSetRefGrp").ToList();
            if (datasetRefs.Any())
            {
                // Single requires exactly one group with a matching name among the existing ones.
                newDatasetRef = datasetRefs.Single(refGrp => refGrp.GetAllChildrenDeep().OfType<Attrib>().Single().Value.ToString() == dataSetName);
            }
            if (newDatasetRef != null)
            {
                return newDatasetRef;
            }

            // The key is a path into the new element rather than a plain attribute name, so the
            // value lands in Features/datsetName.
            AttribInfo attInf = new AttribInfo("#./Features/Attrib[@name='datsetName']#", dataSetName);
            lstAttInf.Add(attInf);
            return LNodeRef.AddDataUnit("tdatSetRefGrp", null, lstAttInf);
        }

        private static DataUnit AddFcdainCPT(FCDAVM fcdaVM, ReferenceGroup datasetRef)
        {
            // FCDA items live in the single group of the single resource group of the given
            // reference group; Single throws on any other layout.
            RsGroup fcdaNodes = datasetRef.ResourceGroups.Single().Groups.Single();
            List<AttribInfo> lstAttInf = new List<AttribInfo>();
            lstAttInf.Add(new AttribInfo("FC", fcdaVM.Model.fc.ToString()));
            lstAttInf.Add(new AttribInfo("FCDAPath", fcdaVM.FCDAPath));
            return fcdaNodes.AddDataUnit("tFCDA", null, lstAttInf);
        }

        /// <summary>
        /// Adds the tMainRCB entry for an RCB to the first group of the LDevice parent's
        /// "MainRCBResGrp". Its name is the LDevice's NameDispositivoLogico value + "/" + LNode
        /// name + "." + RCB name, e.g. "CTRL/XCBR1.rpt1"; the same text becomes both the tag and
        /// MainRCBName. RemoveRCBFromCPT rebuilds this exact string to find the entry, so the two
        /// formats must stay identical.
        /// </summary>
        private static DataUnit AddRCBForRedundancyConfig(ReportControlVM rcb, string lNodeName, DataUnit LDevice)
        {
            DataUnit MainReportSet = LDevice.Parent.getAllChildren.OfType<ResourceGroup>().SingleOrDefault(rsgrp => rsgrp.Id == "MainRCBResGrp").Groups[0];
            string valLogicDevName = (LDevice as ReferenceGroup).Features.Attributes.Single(at => at.Id == "NameDispositivoLogico").Value.ToString();
            List<AttribInfo> lstAttInf = new List<AttribInfo>();
            string mainRCBName = valLogicDevName + "/" + lNodeName + "." + rcb.Model.name;
            lstAttInf.Add(new AttribInfo("tag", mainRCBName));
            List<AttribInfo> lstAttInf1 = new List<AttribInfo>();
            lstAttInf1.Add(new AttribInfo("MainRCBName", valLogicDevName + "/" + lNodeName + "." + rcb.Model.name));
            return MainReportSet.AddDataUnit("tMainRCB", lstAttInf, lstAttInf1);
        }

        private static void RemoveRCBFromCPT(ReportControlVM rcb, string lNodeName, DataUnit LDevice)
        {
            // Same lookup and name format as AddRCBForRedundancyConfig; when no entry matches,
            // only the RCB group is removed.
            DataUnit MainReportSet = LDevice.Parent.getAllChildren.OfType<ResourceGroup>().SingleOrDefault(rsgrp => rsgrp.Id == "MainRCBResGrp").Groups[0];
            if (MainReportSet != null)
            {
                string valLogicDevName = (LDevice as ReferenceGroup).Features.Attributes.Single(at => at.Id == "NameDispositivoLogico").Value.ToString();
                string mainRCBName = valLogicDevName + "/" + lNodeName + "." + rcb.Model.name;
                Item mainRCBtoRemove = MainReportSet.getAllChildren.OfType<Item>().SingleOrDefault(it => it.Attributes.Single(at => at.Id == "MainRCBName").Value.ToString() == mainRCBName);
                if (mainRCBtoRemove != null)
                {
                    DataOperators.RemoveDataUnit(mainRCBtoRemove);
                }
            }
            // The RCB reference group is removed whether or not a MainRCB entry was found.
            DataOperators.RemoveDataUnit(rcb.RCBInICF);
        }

        private static void UpdateISEsAndISMsInCPT(IEDVM iedVM)
        {
            // Computed once per IED and passed to ProcessMandoRefAndISE for every command.
            bool multipleLD = iedVM.LDevices.Count() > 1;
            // Remove ISEandISM in ICF not existing in CID
            iedVM.ISEsMissingInCID.ForEach(signal => DataOperators.RemoveDataUnit(signal));
            foreach (LDeviceVM ld in iedVM.LDevices)
            {
                // An LDevice may have no CmdsMissingInCID list; the null-conditional call then
                // skips removal.
                ld.CmdsMissingInCID?.ForEach(cmd => DataOperators.RemoveDataUnit(cmd));
                foreach (LNodeVM lNode in ld.LNodesWithISE)
                {
                    foreach (ISEOrISM ise in lNode.ISEandISMs)
                    {
                        GenericAppStatusInfo.Instance.UpdateProgressBar( ++progress);
                        GenericAppStatusInfo.Instance.UpdateDetail(ise.Desc);
                        // Selected commands are created or updated; a deselected command that
                        // exists in CPT loses its tMando item and every ISE/ISM whose tag equals
                        // its FCDA path.
                        if (ise.IsSelected == true)
                        {
                            ProcessMandoRefAndISE(ise, lNode, multipleLD);
                        }
                        if (ise.IsSelected == false && ise.ISEorISMInICF != null)
                        {
                            // ISEs and ISMs are tagged with the command's FCDAPath by
                            // AddSignalToBBDD, which is what the Where below matches on.
                            DataOperators.RemoveDataUnit(ise.ISEorISMInICF);
                            // Remove also signals in custom list
                            DataOperators.RemoveDataUnit(ismRsGroup.Items.Concat(iseRsGroup.Items).Where(it => it.Tag == ise.FCDAPath).ToList<DataUnit>());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates or updates one command. On first import it adds six ISEs (or three ISMs), each
        /// numbered by SetIndexAndMakeItRO, then a tMando item. On later imports it finds the
        /// existing signals through the tMando TextCFG, renumbers them, adds placeholders for "-1"
        /// slots and syncs ISE block links. In both cases the tMando TextCFG is rewritten as
        /// cdc,1,index list,Check,ctlModel,sboTimeout,sboClass. Example: cdc "DPC", ISE indexes
        /// 0..5 and the defaults give "DPC,1,0,1,2,3,4,5,0,1,0,0,".
        /// </summary>
        private static void ProcessMandoRefAndISE(ISEOrISM doi, LNodeVM lNodeVM, bool multipleLD)
        {
            // Defaults apply when the DA is absent: Check "0", ctlModel "1", sboTimeout "0",
            // sboClass "0".
            string checkValue = doi.DOVM.GetDAIOrDAValueinPath("Check") ?? "0";
            string ctlModel = doi.DOVM.GetDAIOrDAValueinPath("ctlModel") ?? "1";
            string sboTimeout = doi.DOVM.GetDAIOrDAValueinPath("sboTimeout") ?? "0";
            string sboClass = doi.DOVM.GetDAIOrDAValueinPath("sboClass") ?? "0";
            //Initialize string of indexes for all the mando options for a mando signal
            string commandOptions = doi.Model.cdc + ",1,";

            // Passed as false to every AddISE and AddISM call in this method.
            bool isDouble = false;

            string descRed = GetDesc_red(doi, false);
            string mandoname = doi.FCDAPath;

            //Get control operations Name and Type
            string[] fieldNameISEIEC = { "Station OFF", "Station ON", "Remote OFF", "Remote ON", "Auto-Station OFF", "Auto-Station ON" };
            string[] fieldNameISMIEC = { "Station ON", "Remote ON", "Auto-Station ON" };
            string iscFailure = string.Empty;
            string iscOK = string.Empty;
            string iscBlock = string.Empty;
            string iscStatus = string.Empty;
            long rest;
            string signalTag;
            string onOrOff = string.Empty;
            string ld = string.Empty;
            int parsedValue;

            #region Node can be of type ISE or ISM
            // A textual ctlModel is replaced by the ord of the matching value in the DA's EnumType
            // from DataTypeTemplates, so the TextCFG always carries a number; a missing enum type
            // or value makes this throw.
            if (!Int32.TryParse(ctlModel, out parsedValue))
            {
                var type = doi.DOVM.Model.Items.OfType<tDA>().Single(da => da.name == "ctlModel").type;
                var enumType = MainViewModel.SCL.DataTypeTemplates.EnumType.SingleOrDefault(en => en.id == type);
                ctlModel = enumType.EnumVal.SingleOrDefault(enVal => enVal.Value == ctlModel).ord;
            }
            // Same conversion for sboClass.
            if (!Int32.TryParse(sboClass, out parsedValue))
            {
                var type = doi.DOVM.Model.Items.OfType<tDA>().Single(da => da.name == "sboClass").type;
                var enumType = MainViewModel.SCL.DataTypeTemplates.EnumType.SingleOrDefault(en => en.id == type);
                sboClass = enumType.EnumVal.SingleOrDefault(enVal => enVal.Value == sboClass).ord;
            }

            List<AttribInfo> attribNameOrZPathInfoList = new List<AttribInfo>();
            LDeviceVM lDevice = lNodeVM.Parent as LDeviceVM;
           
            // Checks room for the longest label, "Auto-Station OFF" (16 characters). E.g. a
            // 25-character descRed gives 41 > 40, so the text falls back to LNode description plus
            // DO name. The separating space is not counted in this check.
            if ((descRed + fieldNameISEIEC[4]).Length > 40)
            {
                descRed = GetLNodeDesc(lNodeVM, true) + " " + doi.Name;
            }

            // tMando TextCFG attribute; it receives the rebuilt commandOptions at the end for both
            // branches.
            Attrib sourceOfIS = null;
            // If first time mapping
            if (doi.ISEorISMInICF == null)
            {
                string sourceDescRed; 
                if (doi.IsISE)
                {
                    // i = 0..5 pairs with the labels: even i uses opOpnOr and EnaOpn with state
                    // "off", odd i uses opClsOr and EnaCls with state "on".
                    for (int i = 0; i < 6; ++i)
                    {
                        sourceDescRed = descRed + " " + fieldNameISEIEC[i].Trim();
                        Math.DivRem(i, 2, out rest);
                        //calc and check if even
                        if (rest == 0)
                        {
                            onOrOff = "off";
                            signalTag = "opOpnOr";
                            ld = "EnaOpn";
                        }
                        else
                        {
                            onOrOff = "on";
                            signalTag = "opClsOr";
                            ld = "EnaCls";
                        }
                        // Result signals are found by FCDA path in iscRsGroup: command path + "."
                        // + opOpnOr or opClsOr + "/unsuccessful" or "/successful".
                        iscFailure = SearchFunctions.GetISCRefFromFCDAPath(mandoname + "." + signalTag + "/unsuccessful", iscRsGroup);
                        iscOK = SearchFunctions.GetISCRefFromFCDAPath(mandoname + "." + signalTag + "/successful", iscRsGroup);
                        iscStatus = SearchFunctions.GetISCRefAssociatedToCmdsStatus(doi, iscRsGroup, onOrOff);

                        // Must search for getblkInstance content for commands
                        if (doi.SelectedCilo != null)
                        {
                            // Without a SelectedCilo, iscBlock stays empty and AddISE adds no
                            // block.
                            iscBlock = SearchFunctions.GetISCRefAssociatedToCmdBlk(iscRsGroup, ld, doi.SelectedCilo);
                        }

                        // Each created ISE takes the next iseIndex, so the six ISEs of one command
                        // get consecutive indexes that are appended in label order.
                        string index = SetIndexAndMakeItRO(AddISE(iseRsGroup, sourceDescRed, mandoname, isDouble, iscOK, iscFailure, iscBlock, iscStatus), ref iseIndex);
                        commandOptions = commandOptions + index + ",";
                    }
                }
                else
                {
                    // ISM
                    onOrOff = "on";
                    // ISMs share one status reference, looked up once with state "on".
                    iscStatus = SearchFunctions.GetISCRefAssociatedToCmdsStatus(doi, iscRsGroup, onOrOff);
                    for (int i = 0; i < 3; ++i)
                    {
                        sourceDescRed = descRed + " " + fieldNameISMIEC[i].Trim();
                        string index = SetIndexAndMakeItRO(AddISM(ismRsGroup, sourceDescRed, mandoname, isDouble, iscStatus), ref ismIndex);
                        commandOptions = commandOptions + index + ",";
                    }
                }
                attribNameOrZPathInfoList.Add(new AttribInfo("MandoName", mandoname));
                // Stored on doi, so the next import for this command takes the update branch
                // below.
                doi.ISEorISMInICF = lDevice.MandosRsGrp.AddDataUnit("tMando", null, attribNameOrZPathInfoList) as Item;
                sourceOfIS = doi.ISEorISMInICF.GetAttribByName("TextCFG");
            }
            else
            {   //If mando exists already, it's only required to adapt CPT's newly added signals presence or removal
                sourceOfIS = doi.ISEorISMInICF.GetAttribByName("TextCFG");
                if (doi.IsISE)
                {
                    // Existing ISEs of this command, found by their tag, which is the command's
                    // FCDAPath.
                    List<Item> ISEs = iseRsGroup.Items.Where(it => it.Tag == doi.FCDAPath).ToList();
                    // After splitting, entries 0 and 1 are cdc and "1", so entries 2..7 are the
                    // six ISE indexes written on creation (2..4 for ISMs).
                    string[] txtCFGValues = sourceOfIS.Value.ToString().Split(',');
                    for (int i = 2; i < 8; ++i)
                    {
                        Item ise;
                        // A "-1" slot gets a new placeholder ISE labelled with the translated
                        // "MsgReserved" text and the slot number; e.g. i = 4 gives suffix " 2".
                        if (txtCFGValues[i] == "-1")//Add mock ise for missing onstate or offstate
                        {
                            var sourceDescRedString = descRed + " " + Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MsgReserved") + " " + (i - 2);
                            ise = AddISE(iseRsGroup, sourceDescRedString, mandoname, isDouble, "", "", "", "");
                        }
                        else
                        {
                            // First throws when no existing ISE carries that index, which fails
                            // this IED in the caller's catch.
                            ise = ISEs.First(it => (string)it.GetAttribByName("Index").Value == txtCFGValues[i]);
                        }
                        // The reused ISE is renumbered with the current counter, and that new
                        // number, not the old one, goes into commandOptions.
                        string tmpIndex = SetIndexAndMakeItRO(ise, ref iseIndex);

                        ListComplexAttrib GenerateBlocks = ise.ListComplexAttributes.SingleOrDefault(lst => lst.Name == "GenerateBlocks");
                        // Picks the block whose IEDGenBlockRef resolves to an element whose tag,
                        // up to the first '.', equals the FCDAPath of a Cilo LNode in this
                        // LDevice.
                        ComplexAttrib genBlk = GenerateBlocks.ComplexAttributes.SingleOrDefault(blo =>
                        {
                            DataUnit possCilo = DataOperators.GetReferencedElement(blo.Attributes.Single(at => at.Name == "IEDGenBlockRef")._value, blo);
                            //This check might not be enough for multiple model lnode recursive structures
                            return possCilo == null ? false : (lNodeVM.Parent as LDeviceVM).CiloLnodes.Any(c => possCilo.Tag.Split('.')[0] == c.FCDAPath);
                        });

                        // i starts at 2, so even i still maps to EnaOpn and odd i to EnaCls, the
                        // same parity as the creation loop.
                        onOrOff = (i % 2) == 0 ? "EnaOpn" : "EnaCls";
                        iscBlock = SearchFunctions.GetISCRefAssociatedToCmdBlk(iscRsGroup, onOrOff, doi.SelectedCilo);
                        // Block link is kept or created only when a Cilo is selected and a block
                        // ISC was found; otherwise the matched block is removed.
                        if (doi.SelectedCilo != null && !string.IsNullOrEmpty(iscBlock))
                        {
                            // If creation is required
                            if (genBlk == null)
                            {
                                // The shared list is cleared because it still holds the
                                // "MandoName" entry from an earlier use.
                                attribNameOrZPathInfoList.Clear();
                                attribNameOrZPathInfoList.Add(new AttribInfo("Negado", "true"));
                                genBlk = GenerateBlocks.AddDataUnit("tGenerateBlock", null, attribNameOrZPathInfoList) as ComplexAttrib;
                            }
                            genBlk.Attributes.Single(at => at.Name == "IEDGenBlockRef").Value = iscBlock;
                        }
                        else
                        {
                            if (genBlk != null)
                            {
                                DataOperators.RemoveDataUnit(genBlk);
                            }
                        }
                        //remove always when cilo does not exist or blk signal does not exist
                        GenerateBlocks.ComplexAttributes.Where(blo => blo.Attributes.Single(at => at.Name == "IEDGenBlockRef")._value == string.Empty).ToList().ForEach(blo => DataOperators.RemoveDataUnit(blo));
                        // Indexes are appended in slot order, keeping positions 2..7 aligned with
                        // the six labels for the next update.
                        commandOptions = commandOptions + tmpIndex + ",";
                    }
                }
                else
                {
                    // ISM update follows the ISE one: slots 2..4, placeholders for "-1",
                    // renumbering, and no block handling.
                    List<Item> ISMs = ismRsGroup.Items.Where(it => it.Tag == doi.FCDAPath).ToList();
                    string[] txtCFGValues = sourceOfIS.Value.ToString().Split(',');
                    for (int i = 2; i < 5; ++i)
                    {
                        Item ism;
                        if (txtCFGValues[i] == "-1")//Add mock ism for missing onstate or offstate
                        {
                            var sourceDescRedString = descRed + " " + Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MsgReserved") + " " + (i - 2);
                            ism = AddISM(ismRsGroup, sourceDescRedString, mandoname, isDouble, "");
                        }
                        else
                        {
                            ism = ISMs.First(it => (string)it.GetAttribByName("Index").Value == txtCFGValues[i]);
                        }
                        string tmpIndex = SetIndexAndMakeItRO(ism, ref ismIndex);
                        commandOptions = commandOptions + tmpIndex + ",";
                    }
                }
            }
            // Control settings close the string after the index list, each followed by a comma.
            commandOptions = commandOptions + checkValue + "," + ctlModel + "," + sboTimeout + "," + sboClass + ",";
            sourceOfIS.Value = commandOptions;
            #endregion
        }

        // Functions adding signals in custom lists in cpt and setting signal info in BBDD
        #region SIGNALS ADD
        public static Item AddISE(RsGroup parent, string desc, string iseFCDAPath, bool isDouble, string iscOK, string iscFailure, string iscBlk, string iscStatus)
        {
            // Builds an ISE with status, OK and failure references addressed by path keys, then
            // adds a negated tGenerateBlock when a block reference is given. Both lists are passed
            // by ref to AddSignalToBBDD, which appends to them, so they are cleared before reuse
            // for the block.
            List<AttribInfo> attribNameOrZPathInfoList = new List<AttribInfo>();
            List<AttribInfo> xmlAttribInfoList = new List<AttribInfo>();

            // Stored as lowercase "true" or "false".
            attribNameOrZPathInfoList.Add(new AttribInfo("Doble", isDouble.ToString().ToLower()));
            //Reference Info
            attribNameOrZPathInfoList.Add(new AttribInfo("#./ComplexAttrib[@id='SignalEstado']/Attrib[@id='IEDSignalEstadoRef']#", iscStatus));
            attribNameOrZPathInfoList.Add(new AttribInfo("#./ComplexAttrib[@id='SignalOK']/Attrib[@id='IEDSignalOKRef']#", iscOK));
            attribNameOrZPathInfoList.Add(new AttribInfo("#./ComplexAttrib[@id='SignalMandoFallo']/Attrib[@id='IEDSignalFalloRef']#", iscFailure));

            Item ISE = AddSignalToBBDD(parent, desc, iseFCDAPath, "tUCSComsMandos::tSubstDigCmd", ref attribNameOrZPathInfoList, ref xmlAttribInfoList) as Item;
            //Add cilo to digital command in order to block it
            if (ISE != null && !String.IsNullOrEmpty(iscBlk))
            {
                attribNameOrZPathInfoList.Clear();
                xmlAttribInfoList.Clear();
                attribNameOrZPathInfoList.Add(new AttribInfo("IEDGenBlockRef", iscBlk));
                attribNameOrZPathInfoList.Add(new AttribInfo("Negado", "true"));
                // The ISE template must contain a GenerateBlocks list; the block gets
                // IEDGenBlockRef and Negado as attributes and no XML attributes.
                ISE.ListComplexAttributes.SingleOrDefault(lst => lst.Name == "GenerateBlocks").AddDataUnit("tGenerateBlock", xmlAttribInfoList, attribNameOrZPathInfoList);
            }
            return ISE;
        }

        public static Item AddISM(RsGroup parent, string desc, string ismFCDAPath, bool single, string iscStatus)
        {
            // ISM counterpart of AddISE: one status reference, no block and no result references.
            List<AttribInfo> attribNameOrZPathInfoList = new List<AttribInfo>();
            List<AttribInfo> xmlAttribInfoList = new List<AttribInfo>();

            //Reference Info
            attribNameOrZPathInfoList.Add(new AttribInfo("#./ComplexAttrib[@id='SigalISM']/Attrib[@id ='IEDSignalISMRef']#", iscStatus));
            return AddSignalToBBDD(parent, desc, ismFCDAPath, "tUCSComsEscSalAnalog::tSubstISM", ref attribNameOrZPathInfoList, ref xmlAttribInfoList) as Item;
        }

        static DataUnit AddSignalToBBDD(RsGroup parent, string desc, string fcdaPath, string stereotype, ref List<AttribInfo> attribNameOrZPathInfoList, ref List<AttribInfo> xmlAttribInfoList)
        {
            // Requires tagIEDAttribInfo, set for the IED currently being processed.
            attribNameOrZPathInfoList.Add(tagIEDAttribInfo);
            // Desc_red is capped at 40 characters while Desc keeps the full text; e.g. a
            // 52-character description is cut to its first 40.
            string desc_red = desc.Length > 40 ? desc.Substring(0, 40) : desc;
            attribNameOrZPathInfoList.Add(new AttribInfo("Desc_red", desc_red));
            attribNameOrZPathInfoList.Add(new AttribInfo("Desc", desc));
            attribNameOrZPathInfoList.Add(new AttribInfo("Name_IED", iedname));
            // The tag is the FCDA path, which is how later imports and removals find this signal.
            xmlAttribInfoList.Add(new AttribInfo("tag", fcdaPath));
            return parent.AddDataUnit(stereotype, xmlAttribInfoList, attribNameOrZPathInfoList);
        }

        static Item AddISC(string descRed, string offstateDesc, string onstateDesc, string fcdaPath)
        {
            // Adds an ISC to the current IED's iscRsGroup; the caller passes descRed already
            // shortened and the texts for state 0 and state 1.
            List<AttribInfo> labelAttribInfoList = new List<AttribInfo>();
            List<AttribInfo> xmlAttribInfoList = new List<AttribInfo>();

            labelAttribInfoList.Add(tagIEDAttribInfo);
            labelAttribInfoList.Add(new AttribInfo("Name_IED", iedname));
            labelAttribInfoList.Add(new AttribInfo("Desc_red", descRed));
            labelAttribInfoList.Add(new AttribInfo("OffStatedesc", offstateDesc));
            labelAttribInfoList.Add(new AttribInfo("OnStatedesc", onstateDesc));

            xmlAttribInfoList.Add(new AttribInfo("tag", fcdaPath));
            return iscRsGroup.AddDataUnit("tUCSComsSingleDig::tSubstSingleDigSig", xmlAttribInfoList, labelAttribInfoList) as Item;
        }

        /// <summary>
        /// Adds a measurement to meaRsGroup with the DO description as both Desc and Desc_red, and
        /// limits taken from rangeC or the defaults in GetMEALimit.
        /// </summary>
        public static Item AddMEA(DOVM dotype, string fcdaPath)
        {
            List<AttribInfo> labelAttribInfoList = new List<AttribInfo>();
            List<AttribInfo> xmlAttribInfoList = new List<AttribInfo>();
            labelAttribInfoList.Add(tagIEDAttribInfo);
            labelAttribInfoList.Add(new AttribInfo("Name_IED", iedname));
            string descRed = GetDesc_red(dotype, false);
            labelAttribInfoList.Add(new AttribInfo("Desc_red", descRed));
            labelAttribInfoList.Add(new AttribInfo("Desc", descRed));
            labelAttribInfoList.Add(new AttribInfo("Limite_Superior", GetMEALimit(dotype, true)));
            labelAttribInfoList.Add(new AttribInfo("Limite_Inferior", GetMEALimit(dotype, false)));
            xmlAttribInfoList.Add(new AttribInfo("tag", fcdaPath));
            return meaRsGroup.AddDataUnit("tUCSComsAnalog::tSubstMEA", xmlAttribInfoList, labelAttribInfoList) as Item;
        }

        /// <summary>
        /// Adds a counter to conRsGroup; FactorConversion comes from pulsQty and defaults to "1".
        /// </summary>
        public static Item AddCON(DOVM dotype, string fcdaPath)
        {
            List<AttribInfo> labelAttribInfoList = new List<AttribInfo>();
            List<AttribInfo> xmlAttribInfoList = new List<AttribInfo>();
            labelAttribInfoList.Add(tagIEDAttribInfo);
            labelAttribInfoList.Add(new AttribInfo("Name_IED", iedname));
            string descRed = GetDesc_red(dotype, false);
            labelAttribInfoList.Add(new AttribInfo("Desc_red", descRed));
            labelAttribInfoList.Add(new AttribInfo("Desc", descRed));
            labelAttribInfoList.Add(new AttribInfo("FactorConversion", GetCONFactorConversion(dotype)));
            xmlAttribInfoList.Add(new AttribInfo("tag", fcdaPath));
            return conRsGroup.AddDataUnit("tUCSComsCounter::tSubstDigCounter", xmlAttribInfoList, labelAttribInfoList) as Item;
        }

        /// <summary>
        /// Gives the signal the counter's current value, then advances the counter; e.g. with index
        /// 4 it writes "4", returns "4" and leaves index at 5. Index is also marked read-only
        /// through ValKind "RO".
        /// </summary>
        private static string SetIndexAndMakeItRO(Item signal, ref int index)
        {
            string val = index++.ToString();
            var at = signal.GetAttribByName("Index");
            at.Value = val;
            at.ValKind = "RO";
            return val;
        }

        #endregion

        #region Support functions
        /// <summary>
        /// Description for a command. The normal form is LNode description + the DO's "d" text, or
        /// the command name when "d" is empty. When that exceeds 40 characters, one retry uses the
        /// name form. The retry result is not checked again, so it may still be longer than 40.
        /// </summary>
        private static string GetDesc_red(ISEOrISM ise, bool useName = false)
        {
            string desc = String.Empty;

            //for now , all dsec information is added, format "mando name/"
            if (useName == true)
            {
                desc = ise.Name + " " + desc;
            }
            else
            {
                string afterMando = ise.DOVM.GetDAIOrDAValueinPath("d");
                // With a "d" text the result keeps a trailing space; e.g. LNode "XCBR1" and d
                // "Pos" give "XCBR1 Pos ".
                desc = String.IsNullOrEmpty(afterMando) ? ise.Name : afterMando + " " + desc;
            }
          
            desc = GetLNodeDesc(ise.Parent as LNodeVM) + " " + desc;
            
            //if after including all into the name it is > 40, try with 1 less level
            if (useName == false)
            {
                desc = desc.Length > 40 ? GetDesc_red(ise, true) : desc;
            }

            return desc;
        }

        /// <summary>
        /// Description for a DO. The loop climbs DOVM parents until it reaches a non-DOVM parent,
        /// which is used as the LNodeVM for the prefix. Text comes from the "d" value when present,
        /// otherwise from names. A result over 40 characters triggers one retry in the name form.
        /// </summary>
        private static string GetDesc_red(DOVM dotype, bool useName = false)
        {
            string desc = string.Empty;
            DOVM current = dotype;
            ISelectable parent;
            do
            {
                parent = current.Parent;
                if (useName == true)
                {
                    desc = dotype.Name + " " + desc;
                }
                else
                {
                    string afterDo = dotype.GetDAIOrDAValueinPath("d");
                    desc = String.IsNullOrEmpty(afterDo) ? current.Name : afterDo + " " + desc;
                }
                current = parent as DOVM;
            } while (current != null);
            desc = GetLNodeDesc(parent as LNodeVM) + " " + desc;

            //if after including all into the name it is > 40, try with 1 less level
            if (useName == false)
            {
                desc = desc.Length > 40 ? GetDesc_red(dotype, true) : desc;
            }

            return desc;
        }

        // To be only used for simple types or quality and time
        private static string GetDesc_red(DAVM davm, string value = "", bool useName = false)
        {
            // Builds the text from the innermost DA outward, using each level's desc or else its
            // name. That text is prefixed with the DO description and followed by the value when
            // one is given (enum values). E.g. "stVal" without desc, value "on", gives DO text + "
            // stVal  on". Over 40 characters, one retry uses DA names only; the DO part still uses
            // its normal form.
            string desc = string.Empty;

            DAVM current = davm;
            ISelectable parent;
            do
            {
                parent = current.Parent;
                if (useName == true)
                {
                    desc = current.Model.name + " " + desc;
                }
                else
                {
                    var afterDA = current.Model.desc;
                    desc = (string.IsNullOrEmpty(afterDA) ? current.Model.name : afterDA) + " " + desc;
                }
                current = parent as DAVM;
            } while (current != null);

            desc = GetDesc_red(parent as DOVM, false) + " " + desc;

            if (!string.IsNullOrEmpty(value))
            {
                desc = desc + " " + value;
            }

            //if after including all into the name it is > 40, try with 1 less level
            if (useName == false)
            {
                desc = desc.Length > 40 ? GetDesc_red(davm, value, true) : desc;
            }

            return desc;
        }

        /// <summary>
        /// Prefix + LN class + instance, e.g. "CSWI1"; when asked and the IED has more than one
        /// LDevice, the LD instance is put in front, e.g. "CTRL CSWI1".
        /// </summary>
        static string GetLNodeDesc(LNodeVM lnode, bool includeLDinst = true)
        {
            string descLNode = lnode.Prefix + lnode.LNClass + lnode.Inst;
            if (includeLDinst == true && lnode.ParentIED.LDevices.Count() > 1)
            {
                descLNode = (lnode.Parent as LDeviceVM).Model.inst + " " + descLNode;
            }
            return descLNode;
        }

        static string GetMEALimit(DOVM dotype, bool max)
        {
            string limit;
            if (max == true)
            {
                // The float limit is tried first and the integer one only when the float is null;
                // an empty float value skips the integer and falls to the default "100" (or "0"
                // for the minimum).
                limit = dotype.GetDAIOrDAValueinPath("rangeC.max.f") ?? dotype.GetDAIOrDAValueinPath("rangeC.max.i");
                if (string.IsNullOrEmpty(limit))
                {
                    limit = "100";
                }
            }
            else
            {
                limit = dotype.GetDAIOrDAValueinPath("rangeC.min.f") ?? dotype.GetDAIOrDAValueinPath("rangeC.min.i");
                if (string.IsNullOrEmpty(limit))
                {
                    limit = "0";
                }
            }
            return limit;
        }

        static string GetCONFactorConversion(DOVM dotype)
        {
            // A null or empty pulsQty gives a conversion factor of "1".
            string factorConv = dotype.GetDAIOrDAValueinPath("pulsQty");
            if (String.IsNullOrEmpty(factorConv))
            {
                return "1";
            }
            return factorConv;
        }

        /// <summary>
        /// Builds an SCL path for a DO by joining the parent LNode's SCLPath, the DOI element and
        /// SDI elements for each nested DOVM level.
        /// </summary>
        private static string GetSCLPath(DOVM dotype)
        {
            string path = string.Empty;
            for (ISelectable parent = dotype.Parent; parent is DOVM; parent = dotype.Parent)
            {
                path = path + dotype.tSDI.GetSCLPath();
                dotype = parent as DOVM;
            }
            path = (dotype.Parent as LNodeVM).SCLPath + dotype.tDOI.GetSCLPath() + path;
            return path;
        }

        private static string GetSCLPath(DAVM davm)
        {
            string path;
            DAVM current = davm;
            if (davm.Children.Any())
            {
                path = "/SDI[@name='" + davm.Model.name + "']";
            }
            else
            {
                path = "/DAI[@name='" + davm.Model.name + "']";
            }

            while (current.Parent is DAVM)
            {
                current = current.Parent as DAVM;
                path = "/SDI[@name='" + current.Model.name + "'] " + path;
            }
            path = GetSCLPath(current.Parent as DOVM) + path;
            return path;
        }

        private static string GetSCLPath(this tDOI doi)
        {
            return "/DOI[@name='" + doi.name + "']";
        }
        private static string GetSCLPath(this tSDI sdi)
        {
            return "/SDI[@name='" + sdi.name + "']";
        }
        #endregion

        #region Classes
        /// <summary>
        /// Turns one DO, or one DA, into a list of (DA name, TextCFG) pairs and creates or reuses
        /// the ISC, MEA or CON signals behind them. It uses the outer static counters and resource
        /// groups, so it only works during MapSelectedDataToCPT. Map, origin, type and
        /// insertedSignalIndexes accumulate per instance, so every DO and every SDO needs a new
        /// instance.
        /// </summary>
        public class DataInsert
        {
            /// <summary>
            /// Collects orCat sequences from ProcessISC; stays null when no value has orCat
            /// signals, so no "origin.orCat" entry is made.
            /// </summary>
            private string origin;
            public List<InfoTxtCFG> Map = new List<InfoTxtCFG>();
            /// <summary>
            /// With no DA given, each SDO is mapped by its own DataInsert, and its TextCFG entries
            /// get the SDO position put in front. The DO's own DAs are then collected. With a DA
            /// given, only that DA is processed and its TextCFG carries no DO position.
            /// </summary>
            public void InsertDataInCPT(DOVM dotype, DAVM davm = null)
            {
                bool anyDataMapped = false;
                List<DAVM> containedData = new List<DAVM>();
                bool IsPSetOrPSP = false;
                if (davm == null)
                {
                    for (int i = 0; i < dotype.SDOs.Count; i++)
                    {
                        DOVM o = dotype.SDOs[i];
                        DataInsert dataToMap = new DataInsert();
                        dataToMap.InsertDataInCPT(o);
                        string posPef = i.ToString();
                        // Nests positions: SDO 1 turns a child entry "0,P,S,4" into "1,0,P,S,4".
                        dataToMap.Map.ForEach(t => t.TextCFG = posPef + "," + t.TextCFG);
                        Map.AddRange(dataToMap.Map);
                    }
                    containedData = dotype.SelectableItems.OfType<DAVM>().GetData();
                }
                else
                {
                    containedData.Add(davm);
                    IsPSetOrPSP = true;
                }

                // Signals of unselected DAs are removed before mapping, so deselection clears CPT.
                containedData.Where(da => da.IsSelected == false).RemoveSignalsInCPT();
                // Quality and time attributes (special btype) are skipped here and added after,
                // only when some regular data was mapped.
                foreach (DAVM da in containedData.Where(da => da.IsSpecialBtype == false && da.IsSelected == true && da.ValuesForDai.Any(val => val.IsSelected)))
                {
                    anyDataMapped = true;
                    // The DO kind decides the signal kind: counter, measurement, or an ISC for
                    // everything else.
                    if (dotype.IsCON)
                    {
                        ProcessCON(dotype, da);
                    }
                    else if (dotype.IsMEA)
                    {
                        ProcessMEA(dotype, da);
                    }
                    else
                    {
                        Map.Add(new InfoTxtCFG(da.FullName, ProcessISC(da, dotype.IsTransient, IsPSetOrPSP)));
                    }
                }

                //Prepare textCFG for origin indication remote control mando reference data, must be optional and added in building time
                if (origin != null)
                {
                    // Example: OriginDa at position 5 and origin "7,2,0,8,2,9" give
                    // "5,0,P,O,7,2,0,8,2,9".
                    int position = dotype.GetPosition(dotype.OriginDa);
                    //position,vermiculated state? = FALSE, Pulse time = 0, State = P, orCat = O, numberOfOrCatOptions(3 values for parent 1 and 2)
                    origin = position.ToString() + ",0,P,O," + origin;
                    Map.Add(new InfoTxtCFG("origin.orCat", origin));
                }

                if (anyDataMapped)
                {
                    foreach (DAVM SpecialBtype in containedData.Where(da => da.IsSpecialBtype == true && da.IsSelected == true))
                    {
                        // Each selected quality/time DA points at every index inserted for this
                        // DO, orCat ones included. Example: position "2", Quality, indexes 4 and 5
                        // give "2,P,Q,MS,2,4,5"; one index 7 after a measurement gives
                        // "2,P,Q,M,7".
                        string pos = SpecialBtype.GetPosition(false);
                        string SPLType = SpecialBtype.Model.bType == "Quality" ? "Q" : "T";
                        pos = pos + ",P," + SPLType;
                        int numOfSignals = insertedSignalIndexes.Count;
                        if (numOfSignals > 1)
                        {
                            pos = pos + ",MS," + numOfSignals + ",";
                        }
                        else
                        {
                            pos = pos + "," + type + ",";
                        }
                        // Aggregate needs at least one index; anyDataMapped being true guarantees one was
                        // inserted.
                        pos = pos + insertedSignalIndexes.Aggregate((ind, ind1) => ind + "," + ind1);
                        Map.Add(new InfoTxtCFG(SpecialBtype.FullName, pos));
                    }
                }
                #region  ordering to avoid issues
                // Sorts by leading position; OrderBy is stable, so equal positions keep insertion
                // order.
                Map = Map.OrderBy(x => GetPosNum(x)).ToList();
                #endregion
            }

            int GetPosNum(InfoTxtCFG inf)
            {
                int result = -1;
                // TryParse sets result to 0 when the first field is not a number, so an entry
                // starting with "P" sorts as position 0.
                Int32.TryParse(inf.TextCFG.Split(',')[0], out result);
                return result;
            }

            /// <summary>
            /// Signal kind letter for ProcessSimple and the quality/time text: "S" by default, set
            /// to "M" or "C" by ProcessMEA or ProcessCON and kept for later DAs of the same
            /// instance.
            /// </summary>
            string type = "S";
            /// <summary>
            /// Every index numbered by this instance, in order; read by the quality/time entries.
            /// </summary>
            private List<string> insertedSignalIndexes = new List<string>();

            /// <summary>
            /// Creates or reuses one ISC per selected value of the DA, numbers each one, and
            /// removes the signals of unselected values. Builds the TextCFG: non-enums give
            /// position,P,S or ST,index; enums give position,P,MS,count,then value position and
            /// index pairs. Example: boolean at position 3 with index 7 gives "3,P,S,7"; enum
            /// values 1 and 3 with indexes 8 and 9 give "3,P,MS,2,1,8,3,9".
            /// </summary>
            private string ProcessISC(DAVM da, bool isTransient, bool noDOParentInFCDA = false)
            {
                // AddDataUnit in CPT and get TextCFG param
                Dictionary<string, string> indexesToValInICF = new Dictionary<string, string>();
                for (int i = 0; i < da.ValuesForDai.Count; ++i)
                {
                    DAIValue val = da.ValuesForDai[i];
                    if (val.IsSelected)
                    {
                        string statusZeroDesc = String.Empty;
                        string statusOneDesc = String.Empty;
                        string desc_red = da.IsEnum() ? GetDesc_red(da, val.Value, false) : GetDesc_red(da);
                        // Boolean state texts are fixed; an enum value describes only state one;
                        // other types leave both empty.
                        if (da.Model.bType == "BOOLEAN")
                        {
                            statusZeroDesc = "NORMAL";
                            statusOneDesc = "ALARMA";
                        }
                        else if (da.IsEnum())
                        {
                            statusOneDesc = val.Value;
                        }
                        if (val.SignalInICF == null)
                        {
                            val.SignalInICF = MapDataToCPT.AddISC(desc_red, statusZeroDesc, statusOneDesc, val.FCDAPath);
                        }
                        string index = SetIndexAndMakeItRO(val.SignalInICF, ref iscIndex);
                        insertedSignalIndexes.Add(index);
                        // Key is the value's position in ValuesForDai, value is its signal index;
                        // together they form the MS pairs.
                        indexesToValInICF.Add(i.ToString(), index);
                    
                        // Each selected orCat value gets its own ISC tagged with the value path +
                        // "." + OrdValue; textCFGContent collects ",orCat position,index" for
                        // each.
                        if (da.CanBeAffectedByOrigin)
                        {
                            // Include a new signal for each ordcat value of this val
                            int ordCatSignals = 0;
                            string textCFGContent = null;
                            foreach (var ordcatVal in val.OrCatValues)
                            {
                                if (ordcatVal.IsSelected == true)
                                {
                                    ordCatSignals++;
                                    if (ordcatVal.SignalInICF == null)
                                    {
                                        ordcatVal.SignalInICF = MapDataToCPT.AddISC(desc_red, string.Empty, ordcatVal.Value, val.FCDAPath + "." + ordcatVal.OrdValue);
                                    }
                                    string orderIndex = SetIndexAndMakeItRO(ordcatVal.SignalInICF, ref iscIndex);
                                    insertedSignalIndexes.Add(orderIndex);
                                    textCFGContent = textCFGContent + "," + Array.IndexOf(val.OrCatValues, ordcatVal) + "," + orderIndex;
                                }
                                else if (ordcatVal.SignalInICF != null)
                                {
                                    DataOperators.RemoveDataUnit(ordcatVal.SignalInICF);
                                }
                            }
                            if (ordCatSignals > 0)
                            {
                                origin += (String.IsNullOrEmpty(origin) == false ? "," : string.Empty);//Separating by commas each sequence
                                // Example: value index "7" with orCat positions 0 and 2 numbered 8
                                // and 9 appends "7,2,0,8,2,9", after a comma when origin already
                                // holds a sequence.
                                origin = origin + index + "," + ordCatSignals.ToString() + textCFGContent;
                                //Format is: OrCatValuesCount(Boolean as well) , indexOfOrig+"," +numberOfOrigValues , "," + idxVal1+idxVal2...
                            }
                        }
                    }
                    else if (val.SignalInICF != null)
                    {
                        // A deselected value loses its ISC and every orCat signal hanging off it.
                        DataOperators.RemoveDataUnit(val.SignalInICF);
                        val.OrCatValues.Where(orcVal => orcVal.SignalInICF != null).ForEach(orcVal => DataOperators.RemoveDataUnit(orcVal.SignalInICF));
                    }
                }

                // Without a DO parent in the FCDA the string starts at "P," with no position.
                string textCFG = noDOParentInFCDA ? "P," : da.GetPosition() + ",P,";

                if (da.IsEnum())
                {
                    textCFG = textCFG + "MS," + indexesToValInICF.Count;
                    textCFG = indexesToValInICF.Aggregate(textCFG, (current, valIndex) => current + "," + valIndex.Key + "," + valIndex.Value);
                }
                else
                {
                    string TextType = "S";
                    if (isTransient)
                    {
                        TextType = "ST";
                    }
                    // Single requires exactly one selected value for a non-enum attribute.
                    textCFG = textCFG + TextType + "," + indexesToValInICF.Single().Value;
                }
                return textCFG;
            }

            /// <summary>
            /// Measurements have one value, one MEA signal and a TextCFG from ProcessSimple. When
            /// the DO type defines units or rangeC, a suffix names the DO path and those
            /// attributes, e.g. ",IED1MEAS/MMXU1.TotW[units|rangeC]".
            /// </summary>
            private void ProcessMEA(DOVM dovm, DAVM da)
            {
                type = "M";
                DAIValue val = da.ValuesForDai.Single();
                if (val.SignalInICF == null)
                {
                    val.SignalInICF = MapDataToCPT.AddMEA(dovm, val.FCDAPath);
                }
                string index = SetIndexAndMakeItRO(val.SignalInICF, ref meaIndex);

                string customAttribs = null;
                List<string> attribs = new List<string>();
                if (dovm.Model.GetDA(MainViewModel.SCL.DataTypeTemplates, "units") != null)
                {
                    attribs.Add("units");
                }
                if (dovm.Model.GetDA(MainViewModel.SCL.DataTypeTemplates, "rangeC") != null)
                {
                    attribs.Add("rangeC");
                }
                if (attribs.Any())
                {
                    customAttribs = "," + DescInTextCFGFormat(dovm) + "[" + String.Join("|", attribs) + "]";
                }

                string TextCFG = ProcessSimple(dovm, da, index) + customAttribs;
                Map.Add(new InfoTxtCFG(da.FullName, TextCFG));
            }

            /// <summary>
            /// Counters follow the measurement path, but the suffix always lists units and pulsQty.
            /// </summary>
            private void ProcessCON(DOVM dovm, DAVM da)
            {
                type = "C";
                DAIValue val = da.ValuesForDai.Single();
                if (val.SignalInICF == null)
                {
                    val.SignalInICF = MapDataToCPT.AddCON(dovm, val.FCDAPath);
                }
                string index = SetIndexAndMakeItRO(val.SignalInICF, ref conIndex);

                string customAttribs = "," + DescInTextCFGFormat(dovm) + "[units|pulsQty]";
                string TextCFG = ProcessSimple(dovm, da, index) + customAttribs;

                Map.Add(new InfoTxtCFG(da.FullName, TextCFG));
            }

            /// <summary>
            /// Returns position,P,type,index,multiplier,1.0,mapped multiplier, e.g.
            /// "2,P,M,4,3,1.0,3", and records the index for the quality/time entries.
            /// </summary>
            private string ProcessSimple(DOVM dovm, DAVM da, string index)
            {
                string posPef = da.GetPosition();
                insertedSignalIndexes.Add(index);
                // Missing units default to SIUnit "1" and multiplier "0".
                string SIUnit = dovm.GetDAIOrDAValueinPath("units.SIUnit") ?? "1";
                string iedMultiplier = dovm.GetDAIOrDAValueinPath("units.multiplier") ?? "0";
                int parsedValue;

                // Convert a numeric SIUnit to its enumeration value
                if (Int32.TryParse(SIUnit, out parsedValue))
                {
                    // A numeric SIUnit, including the default "1", is swapped for the enum value
                    // text when the DO's enum type has that ord; a missing ord gives "1".
                    var enumType = dovm.GetEnumType("units.SIUnit");
                    if (enumType != null)
                    {
                        var val = enumType.EnumVal.SingleOrDefault(en => en.ord == SIUnit);
                        SIUnit = val != null ? val.Value : "1";
                    }
                }
                // Convert a textual multiplier to its enumeration ordinal
                if (!Int32.TryParse(iedMultiplier, out parsedValue))
                {
                    // A textual multiplier is swapped for its ord; an unknown text gives "0".
                    var enumType = dovm.GetEnumType("units.multiplier");
                    if (enumType != null)
                    {
                        var val = enumType.EnumVal.SingleOrDefault(en => en.Value == iedMultiplier);
                        iedMultiplier = val != null ? val.ord : "0";
                    }
                }

                //Retrieve ord from the main lang Units+Miltiplier List with SCL info and viceversa
                UnitMultiplierVM match = MapDataToCPT.Mainviewmodel.UnitsMultiplierList.SingleOrDefault(mult => mult.Unit == SIUnit);
                // Takes the multiplier ord from the main view model's unit list when it has an
                // entry for this unit, otherwise the IED's own multiplier.
                string mapMult = match != null ? match.MultiplierOrd : iedMultiplier;

                return posPef + ",P," + type + "," + index + "," + iedMultiplier + ",1.0," + mapMult;
                
            }

            /// <summary>
            /// Builds LD name + instance + "/" + LNode description + "." + each DO name from the
            /// outermost down, e.g. "IED1MEAS/MMXU1.TotW"; the LD instance is never repeated in
            /// front of the LNode.
            /// </summary>
            private static string DescInTextCFGFormat(DOVM dotype)
            {
                string path = string.Empty;
                DOVM current = dotype;
                ISelectable parent;
                do
                {
                    parent = current.Parent;
                    path = "." + current.Name + path;
                    current = parent as DOVM;
                } while (current != null);
                LNodeVM lnVM = parent as LNodeVM;
                LDeviceVM ldVM = lnVM.Parent as LDeviceVM;
                path = ldVM.Model.ldName + ldVM.Model.inst + "/" +MapDataToCPT.GetLNodeDesc(lnVM,false) + path;
                return path;
            }

            /// <summary>
            /// One TextCFG entry for one data attribute; TextCFG is settable so SDO positions can
            /// be put in front after the recursive call.
            /// </summary>
            public class InfoTxtCFG
            {
                public InfoTxtCFG(string daname, string textCFG)
                {
                    DAName = daname;
                    TextCFG = textCFG;
                }
                public string DAName { get; set; }
                public string TextCFG { get; set; }
            }
        }
        #endregion
    }
}
