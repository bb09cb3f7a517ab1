/*
 * Copies selected elements from source IED models into a target IED's SCL: logical nodes, GOOSE
 * input references, data sets, report, log, setting and GOOSE control blocks, and connected access
 * points. The public PartialInsertCID entry points store the element list and switch off the
 * AUTO_RELATEDELEMENTS option. They then run PartialInsertSincCID either inline or on a
 * BackgroundWorker while a modal window lists progress messages. For each element,
 * PartialInsertSincCID resolves the origin IED, SCL, logical device and node, and the matching
 * destination device and node, into fields that the Process methods then read. Capacity checks
 * against the destination IED's Services limits decide whether a data set or control block may be
 * added, and same-named entries are replaced. If the window closes without a true result, or the
 * worker fails, the target IED is swapped back for a clone taken before the work began.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.ResourceLibrary.Views;
using Xceed.Wpf.Toolkit;
using static Cymemex.Common.ICFDataManager.ModelsCID.CIDOperators;
using StatusBar = Cymemex.Common.ResourceLibrary.Views.StatusBar;

namespace Cymemex.Common.ICFDataManager.Models
{
    /// <summary>
    /// Insert CID from SCL to SCL 
    /// </summary>
    public class DataInsertCID_OLD
    {
        /// <summary>
        /// These fields are the per-element context that PartialInsertSincCID assigns and the
        /// Process methods read; they are overwritten, not cleared, on each pass, so a value holds
        /// until a later element replaces it.
        /// </summary>
        private SCL sclOrigin;
        private SCL sclDest;

        /// <summary>
        /// IEDDest is set once in the constructor and is the IED that gets rolled back to a clone
        /// when the dialog is cancelled or the worker fails.
        /// </summary>
        private IED IEDOrigin;
        private IED IEDDest;

        /// <summary>
        /// ldOrigin is the device in the origin IED that holds lnOrigin; ldDest is the device in
        /// the target with the same inst.
        /// </summary>
        private tLDevice ldOrigin;
        private tLDevice ldDest;

        /// <summary>
        /// lnDest is the node in ldDest with the same class, inst and prefix as lnOrigin, or
        /// ldDest's LN0 when the classes of LN0 and lnOrigin match.
        /// </summary>
        private tAnyLN lnOrigin;
        private tAnyLN lnDest;

        /// <summary>
        /// List of elements to be inserted in the targetIED
        /// </summary>

        private IList<DataUnit> elementsToInsert = new List<DataUnit>();

        /// <summary>
        /// Replaced only when a non-null dictionary is passed to PartialInsertCID; otherwise the
        /// earlier or empty dictionary is kept.
        /// </summary>
        private Dictionary<Pou, IED> pousToInsert = new Dictionary<Pou, IED>();

        /// <summary>
        /// User warnings list
        /// </summary>
        private readonly ObservableCollection<string> listaAvisosUsuario = new ObservableCollection<string>();
        private readonly bool isExternalIED;
        /// <summary>
        /// Stays null unless the IED is external and the temp images folder exists at construction
        /// time.
        /// </summary>
        private readonly string[] tempImagesFolderFiles;
        /// <summary>
        /// Starts as the dispatcher of the constructing thread and is replaced by the wait window's
        /// dispatcher, so AddMessage from the worker thread reaches the collection on the window's
        /// thread.
        /// </summary>
        private Dispatcher uiDispatcher = Dispatcher.CurrentDispatcher;
        /// <summary>
        /// Placeholder until PartialInsertCID swaps in the wait window's status bar; cleanup clears
        /// IsBusy on whichever instance is current.
        /// </summary>
        private BusyIndicator busyIndicator = new BusyIndicator();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="targetIED"></param>
        /// <param name="externalIED"></param>
        public DataInsertCID_OLD(IED targetIED, bool externalIED)
        {
            IEDDest = targetIED;
            sclDest = IEDDest.SCL;
            isExternalIED = externalIED;
            // The file list is a one-time snapshot; files added to the folder later are not
            // reflected.
            if (isExternalIED && Directory.Exists(Constants.IToolExternalTempImagesFolderPath))
            {
                tempImagesFolderFiles = Directory.GetFiles(Constants.IToolExternalTempImagesFolderPath);
            }

        }

        /// <summary>
        /// To Insert de CID  from SCL to SCL
        /// </summary>
        /// <param name="elemToInsert"></param>
        /// <param name="showProcessWindow"></param>
        public void PartialInsertCID(DataUnit elemToInsert, bool showProcessWindow = true)
        {
            // Wraps the single element in a one-item list and passes a null dictionary, which
            // keeps the current pousToInsert.
            PartialInsertCID(elemToInsert.AsEnumerable().ToList(), null, showProcessWindow);
        }

        /// <summary>
        /// To Insert de CID  from SCL to SCL
        /// </summary>
        /// <param name="elemsToInsert"></param>
        /// <param name="pouDictionary"></param>
        /// <param name="showProcessWindow"></param>
        public void PartialInsertCID(List<DataUnit> elemsToInsert, Dictionary<Pou, IED> pouDictionary = null, bool showProcessWindow = true)
        {
            // Saved because PartialInsertSincCID overwrites DataSource.ExternalSCL for every
            // element; cleanup puts this value back.
            var originalExternalScl = DataSource.ExternalSCL;
            elementsToInsert = elemsToInsert;
            pousToInsert = pouDictionary ?? pousToInsert;

            // Guardar y anular la opción que añade elementos relacionados
            var autoRelatedElementsOld = ApplicationOptionsManager.AppOptionsManager.GetOptionValue("AUTO_RELATEDELEMENTS");
            ApplicationOptionsManager.AppOptionsManager.SetOptionValue("AUTO_RELATEDELEMENTS", "false");

            // Wait cursor stays until cleanup sets OverrideCursor back to null.
            Mouse.OverrideCursor = Cursors.Wait;
            if (elementsToInsert.Any())
            {
                AddMessage(UITextLookupConverter.Traduccion("PartInsWarning") + Constants.NewLineString);
            }

            // Errors already in the central list are skipped in the report: if 3 existed and the
            // insertion adds 2, cleanup prints only the entries at indices 3 and 4.
            var warnCount = CentralConsoleAndErrorManager.ContErrores.Count;
            // Cleanup runs on both paths: directly after the inline run, or from
            // RunWorkerCompleted, which BackgroundWorker raises on the thread that started it.
            Action cleanUpOperations = () =>
            {
                DataSource.ExternalSCL = originalExternalScl; // because a Workspace Scl could have been imported as External Scl
                busyIndicator.IsBusy = false;
                Mouse.OverrideCursor = null;
                AddMessage(Constants.NewLineString);
                for(int i = warnCount; i < CentralConsoleAndErrorManager.ContErrores.Count; i++)
                {
                    var err = CentralConsoleAndErrorManager.ContErrores[i];
                    AddMessage(err.Message + err.Ref_IICFElement?.ToString());
                }
                // Added on every cleanup, whatever the outcome, together with the finish message.
                AddMessage(Constants.NewLineString +  UITextLookupConverter.Traduccion("OrderAttributeNotUpdated") + ". " + UITextLookupConverter.Traduccion("MustBeRevised"));
                AddMessage(Constants.NewLineString + UITextLookupConverter.Traduccion("PartInsFinish"));

                // Restaurar la opción que añade elementos relacionados
                ApplicationOptionsManager.AppOptionsManager.SetOptionValue("AUTO_RELATEDELEMENTS", autoRelatedElementsOld);
            };

            // Inline path: no window, no snapshot clone and no rollback; an exception from
            // PartialInsertSincCID leaves before cleanupOperations is called.
            if (!showProcessWindow)
            {
                // Carga Inicial: NO Mostrar ventana de proceso
                PartialInsertSincCID();
                cleanUpOperations();
                return;
            }
            // The clone is taken before any change so that the rollback below can reinsert the
            // unmodified IED.
            var iedCopy = IEDDest.CloneDataUnit(DataSource.ICF, 1, false).Single() as IED;
            var waitWindow = new VentAvisoImport("PartInsStatus", listaAvisosUsuario, true)
            {
                Width = 800, Height = 600
            };
            // From here AddMessage marshals onto the wait window's dispatcher, the thread that
            // owns the window bound to listaAvisosUsuario.
            uiDispatcher = waitWindow.Dispatcher;
            StatusBar.SetHasStatusBar(waitWindow, true);
            busyIndicator = StatusBar.GetStatusBar(waitWindow);
            // The worker runs PartialInsertSincCID off the UI thread; an exception it throws
            // arrives in RunWorkerCompletedEventArgs.Error instead of propagating.
            var workWindow = new BackgroundWorker();

            // ReSharper disable once AssignNullToNotNullAttribute
            workWindow.DoWork += new DoWorkEventHandler(delegate (object o, DoWorkEventArgs ea)
            {
                // Carga Inicial: SI Mostrar ventana de proceso
                PartialInsertSincCID();
            });
            // Captured by the completed handler and read after ShowDialog returns, so a worker
            // error also triggers the rollback.
            var workFailed = false;
            workWindow.RunWorkerCompleted += new RunWorkerCompletedEventHandler(delegate (object o, RunWorkerCompletedEventArgs ea)
            {
                // The error text is added to the message list, and cleanup still runs so options,
                // cursor and ExternalSCL are restored.
                if (ea.Error != null)
                {
                    workFailed = true;
                    AddMessage(ea.Error.Message);
                }
                cleanUpOperations();
            });
            busyIndicator.IsBusy = true;
            workWindow.RunWorkerAsync();
            // ShowDialog blocks here while the worker fills the message list. The result decides
            // whether the changes are kept, unless the run failed.
            var result = waitWindow.ShowDialog();
            // Rollback removes the modified target IED and inserts the earlier clone; for example,
            // closing the dialog with a false or null result discards every inserted element.
            if (result != true || workFailed)
            {
                DataOperators.RemoveDataUnit(IEDDest, true);
                DataOperators.InsertDataUnit(iedCopy);
            }
        }

        /// <summary>
        /// To Insert CID from SCL to SCL
        /// </summary>
        private void PartialInsertSincCID()
        {
            // Each element is handled independently; the branches below are not exclusive, so an
            // element can match several of them.
            foreach (var dataUnit in elementsToInsert)
            {
                // Set before the FindEquivalentInSCL lookups that follow; the value from before
                // the run is restored in cleanup.
                DataSource.ExternalSCL = dataUnit.GetParent<IED>().RelatedSCL;
                IEDOrigin = dataUnit.GetParent<IED>();
                sclOrigin = IEDOrigin.SCL;

                // The parent's equivalent is the default origin node; it is overridden below when
                // the element itself is a node or a GOOSE control block.
                lnOrigin = CIDOperators.FindEquivalentInSCL(dataUnit.Parent) as tAnyLN;

                var element = CIDOperators.FindEquivalentInSCL(dataUnit);

                // Fallback lookup for the Features element under the
                // Communication/SubNetwork/ConnectedAP path when the plain lookup finds nothing.
                if (element == null && dataUnit.Id == "Features")
                {
                    element = CIDOperators.FindEquivalentInSCL(dataUnit, "Communication/SubNetwork/ConnectedAP");
                }

                // For GIGGIO ids the element becomes the parent's logical node, so the GIGGIO
                // branch further down sees a tLN.
                if (dataUnit.Id.Contains("GIGGIO"))
                {
                    element = lnOrigin;
                }

                if (element is tAnyLN)
                {
                    lnOrigin = element as tAnyLN;
                }

                // A GOOSE control block whose parent has no node equivalent falls back to the
                // grandparent's equivalent.
                if (element is tGSEControl)
                {
                    if (lnOrigin == null)
                    {
                        lnOrigin = CIDOperators.FindEquivalentInSCL(dataUnit.Parent.Parent) as tAnyLN;
                    }
                }

                // Scans the origin IED's devices for the one holding lnOrigin: LN0 matches on
                // class alone, other nodes through FindLNode on class, inst and prefix. The first
                // hit wins.
                if (lnOrigin != null)
                {
                    // Only the first IED of the origin SCL is searched.
                    var dataEquipment = IEDOrigin.SCL.IED[0];
                    var ldDevices = dataEquipment.GetAllLDevices().ToArray();
                    foreach (var ld in ldDevices)
                    {
                        object find;
                        if (ld.LN0.lnClass != lnOrigin.GetlnClass())
                        {
                            find = ld.FindLNode(lnOrigin.GetlnClass(), lnOrigin.GetLNodeInst(), lnOrigin.GetlnPrefix());
                        }
                        else
                        {
                            find = ld.LN0;
                        }
                        if (find != null)
                        {
                            ldOrigin = ld;
                            break;
                        }
                    }
                }

                if (ldOrigin != null && lnOrigin != null)
                {
                    // Single throws unless the target has exactly one device whose inst equals the
                    // origin device's inst.
                    ldDest = IEDDest.SCL.IED[0].GetAllLDevices().Single(at => at.inst == ldOrigin.inst);
                    if (ldDest.LN0.lnClass != lnOrigin.GetlnClass())
                    {
                        lnDest = ldDest.FindLNode(lnOrigin.GetlnClass(), lnOrigin.GetLNodeInst(), lnOrigin.GetlnPrefix());
                    }
                    else
                    {
                        lnDest = ldDest.LN0;
                    }
                }

                // The input type defaults to SP and each later Contains check overrides it, so the
                // last match wins; for example, an id containing GIGGIODPInResGrp yields DP.
                if (element is tLN && dataUnit.Id.Contains("GIGGIO"))
                {
                    var inputType = InputGooseType.SP;
                    if (dataUnit.Id.Contains("GIGGIOInIndResGrp"))
                    {
                        inputType = InputGooseType.SP;
                    }

                    if (dataUnit.Id.Contains("GIGGIODPInResGrp"))
                    {
                        inputType = InputGooseType.DP;
                    }

                    if (dataUnit.Id.Contains("GIGGIOIntInResGrp"))
                    {
                        inputType = InputGooseType.INT;
                    }

                    if (dataUnit.Id.Contains("GIGGIOAnInResGrp"))
                    {
                        inputType = InputGooseType.ANA;
                    }

                    // Every tLN in every device of the origin IED is scanned with all set to
                    // false, so only ExtRefs whose DO CDC is allowed for inputType are copied into
                    // lnDest.
                    var lNodeList = sclOrigin.IED[0].GetAllLDevices().SelectMany(at => at.GetAllLNodes().OfType<tLN>()).ToArray();
                    foreach (var lNode in lNodeList)
                    {
                        ProcessGooseIn(lNode, lnDest, false, inputType);
                    }

                    // ToArray takes a snapshot first, because ProcessLGOS may remove LGOS nodes
                    // from ldDest.LN while the loop runs.
                    var lgosList = ldDest.LN.Where(at => at.lnClass == "LGOS").ToArray();
                    foreach (var lgos in lgosList)
                    {
                        ProcessLGOS(lgos, ldDest);
                    }
                }

                // Plain logical nodes other than GIGGIO and LGOS are added whole, along with their
                // GOOSE inputs.
                if (element is tLN && !dataUnit.Id.Contains("GIGGIO") && (element as tLN).lnClass != "LGOS")
                {
                    ProcessLNode(element as tLN, ldDest);
                }

                if (element is tDataSet)
                {
                    tDataSet IECData = null;
                    // CheckDataSet writes a filtered clone into IECData, and only that clone is
                    // merged when it fits the target limits.
                    if (CheckDataSet(element as tDataSet, ref IECData, lnDest))
                    {
                        ProcessDataSet(IECData, lnDest);
                    }
                }

                if (element is tReportControl)
                {
                    ProcessReportControl(element as tReportControl, lnDest, lnOrigin);
                }

                // Setting control is matched by Id rather than by element type, and the element is
                // passed as an LN0.
                if (dataUnit.Id == "SGCB")
                {
                    ProcessSettingControl(element as tLN0, ldDest);
                }

                if (element is tConnectedAP)
                {
                    ProcessConnectedAP(element as tConnectedAP, IEDDest);
                }

                // Log controls are matched on Name but looked up by Id among the origin device's
                // LN0 log controls.
                if (dataUnit.Name.Contains("LCBRefGrp"))
                {
                    var logControl = ldOrigin.LN0.LogControl.SingleOrDefault(at => at.name == dataUnit.Id);
                    ProcessLogControl(logControl, lnDest, lnOrigin);
                }

                if (element is tGSEControl)
                {
                    ProcessGSEControl(element as tGSEControl, sclDest, lnDest, lnOrigin, ldOrigin, sclOrigin);
                }
            }
        }

        /// <summary>
        /// Returns true when iecData is null or when its filtered clone fits the target's
        /// ConfDataSet limits. The clone keeps only FCDAs that pass CheckFCDA against the target
        /// SCL, and it is returned through IECData.
        /// </summary>
        private bool CheckDataSet(tDataSet iecData, ref tDataSet IECData, tAnyLN lnDest)
        {
            if (iecData != null)
            {
                var maxAttributes = sclDest.IED[0].Services.ConfDataSet.maxAttributes;
                var maxDataSet = sclDest.IED[0].Services.ConfDataSet.max;
                var countAllFCDA = sclDest.IED[0].GetAllFCDAs().Count();
                var countAllDataSets = sclDest.IED[0].GetAllDataSets().Count();
                
                IECData = iecData.CloneObject(false);

                foreach (var fcda in IECData.FCDA)
                {
                    if (!ExtMthds.CheckFCDA(fcda, IEDDest.RelatedSCL))
                    {
                        IECData.FCDA = IECData.FCDA.DeleteFromArray(fcda);
                    }
                }
                // Rejects when existing plus new FCDAs exceed maxAttributes; for example, 95
                // existing plus 10 new against a limit of 100 returns false.
                if ((countAllFCDA + IECData.FCDA.Count()) > maxAttributes)
                {
                    return false;
                }
                tDataSet dataSet = null;
                var datasetName = IECData.name;
                if (lnDest.DataSet != null)
                {
                    dataSet = lnDest.DataSet.SingleOrDefault(at => at.name == datasetName);
                }
                // A same-named data set on lnDest passes even at the data set limit, because
                // ProcessDataSet merges into it rather than adding a new one.
                if (dataSet == null && countAllDataSets >= maxDataSet)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The clone replaces the access point with the same iedName and apName, or is appended;
        /// only the first SubNetwork of the target SCL is touched. The parameter shadows the
        /// IEDDest field.
        /// </summary>
        private void ProcessConnectedAP(tConnectedAP iecData, IED IEDDest)
        {
            var connectedAPDest = iecData.CloneObject(false);
            var origCAP = IEDDest.SCL.GetConnectedAP(connectedAPDest.iedName, connectedAPDest.apName);
            if(origCAP != null)
            {
                var index = Array.IndexOf(IEDDest.SCL.Communication.SubNetwork[0].ConnectedAP, origCAP);
                IEDDest.SCL.Communication.SubNetwork[0].ConnectedAP[index] = connectedAPDest;
            }
            else
            {
                IEDDest.SCL.Communication.SubNetwork[0].ConnectedAP = IEDDest.SCL.Communication.SubNetwork[0].ConnectedAP.AddToArray(connectedAPDest);
            }


        }

        /// <summary>
        /// Replaces the target LN0's SettingControl with a clone of the source's, creating LN0 if
        /// absent; nothing happens when the source has no SettingControl or ldDest is null.
        /// </summary>
        private void ProcessSettingControl(tLN0 iecData, tLDevice ldDest)
        {
            if (iecData.SettingControl != null)
            {
                var settingControlDest = iecData.SettingControl.CloneObject(false);
                if (ldDest != null)
                {
                    if (ldDest.LN0 == null)
                    {
                        ldDest.LN0 = new LN0();
                    }
                    if (ldDest.LN0.SettingControl == null)
                    {
                        ldDest.LN0.SettingControl = new tSettingControl();
                    }
                    ldDest.LN0.SettingControl = settingControlDest;
                }
            }
        }

        /// <summary>
        /// When a datSet is named, the data set check runs first and a failure skips the whole
        /// report control. A same-named control is replaced, while a new one is appended only below
        /// the ConfReportControl limit. The data set is merged last.
        /// </summary>
        private void ProcessReportControl(tReportControl iecData, tAnyLN lnDest, tAnyLN lnOrigin)
        {
            var maxReportControl = sclDest.IED[0].Services.ConfReportControl.max;
            // The count is taken before insertion, so the limit compares against the state prior
            // to this control.
            var countAllReport = sclDest.IED[0].GetAllReportControls().Count();
            tDataSet datasetOrigin = null;
            tDataSet datasetDest = null;
            if (!string.IsNullOrEmpty(iecData.datSet))
            {
                datasetOrigin = lnOrigin.DataSet.SingleOrDefault(at => at.name == iecData.datSet);
                if (!CheckDataSet(datasetOrigin, ref datasetDest, lnDest))
                {
                    return;
                }
            }

            var reportControlDest = iecData.CloneObject(false);
            tReportControl copyOfReportControl = null;
            if (lnDest.ReportControl != null)
            {
                copyOfReportControl = lnDest.ReportControl.SingleOrDefault(at => at.name == reportControlDest.name);
            }

            if (copyOfReportControl != null)
            {
                var index = Array.IndexOf(lnDest.ReportControl, copyOfReportControl);
                if (copyOfReportControl.RptEnabled != null && copyOfReportControl.RptEnabled.ClientLN != null)
                {
                    // Only the first ClientLN of the replaced control is removed through
                    // RemoveClientLN before it is overwritten.
                    copyOfReportControl.RptEnabled.RemoveClientLN(copyOfReportControl.RptEnabled.ClientLN[0], IEDDest.RelatedSCL);
                }
                lnDest.ReportControl[index] = reportControlDest;
            }
            else
            {
                if (countAllReport >= maxReportControl)
                {
                    return;
                }
                lnDest.ReportControl = lnDest.ReportControl.AddToArray(reportControlDest);
            }

            if (reportControlDest.RptEnabled != null && reportControlDest.RptEnabled.ClientLN != null)
            {
                var clientLN = reportControlDest.RptEnabled.ClientLN[0];
                if (clientLN != null)
                {
                    // The copied control's first ClientLN is rewritten against the target IED,
                    // using the values it already carries.
                    ExtMthds.UpdateClientLNValue(clientLN, clientLN.iedName, clientLN.apRef, clientLN.ldInst, clientLN.lnClass, clientLN.prefix, clientLN.lnInst, IEDDest);
                }
            }

            // A null datasetDest, when no datSet is named, makes ProcessDataSet return without
            // changes.
            ProcessDataSet(datasetDest, lnDest);
        }

        /// <summary>
        /// The origin GSE is found by the origin device inst and control name in the origin IED's
        /// single connected AP. The target AP is found by the target IED name and the same apName.
        /// Nothing is inserted unless lnDest is an LN0, the target AP exists and the origin GSE
        /// exists.
        /// </summary>
        private void ProcessGSEControl(tGSEControl iecData, SCL sclDest, tAnyLN lnDest, tAnyLN lnOrigin, tLDevice ldOrigin, SCL sclOrigin)
        {
            var maxGSEControls = sclDest.IED[0].Services.GOOSE.max;
            var countAllGSEControls = sclDest.IED[0].GetAllGSEControl().Count();
            var cAPOrigin = sclOrigin.GetConnectedAP(sclOrigin.IED[0].name).SingleOrDefault();
            var gseOrigin = ExtMthds.GetGSE(cAPOrigin, ldOrigin.inst, iecData.name);
            var cAPDest = sclDest.GetConnectedAP(sclDest.IED[0].name,cAPOrigin.apName);
            var ln0Dest = lnDest as tLN0;
            if (ln0Dest != null && cAPDest != null && gseOrigin != null)
            {
                var gSEControlDest = iecData.CloneObject(false);
                tDataSet datasetOrigin = null;
                tDataSet datasetDest = null;
                if (!string.IsNullOrEmpty(iecData.datSet))
                {
                    datasetOrigin = lnOrigin.DataSet.SingleOrDefault(at => at.name == iecData.datSet);
                    if (!CheckDataSet(datasetOrigin, ref datasetDest, lnDest))
                    {
                        return;
                    }
                }
                // A control is added only when the target LN0 already has a GSEControl array;
                // otherwise neither the control nor its GSE entry is copied.
                if (ln0Dest.GSEControl != null)
                {
                    var copyOfGSEControl = ln0Dest.GSEControl.SingleOrDefault(at => at.name == gSEControlDest.name);

                    if (copyOfGSEControl != null)
                    {
                        var index = Array.IndexOf(ln0Dest.GSEControl, copyOfGSEControl);
                        ln0Dest.GSEControl[index] = gSEControlDest;
                    }
                    else
                    {
                        if (countAllGSEControls >= maxGSEControls)
                        {
                            return;
                        }
                        ln0Dest.GSEControl = ln0Dest.GSEControl.AddToArray(gSEControlDest);
                    }
                    // The matching GSE communication entry is copied as well, replacing one with
                    // the same ldInst and cbName in the target AP or being appended.
                    var newGse = gseOrigin.CloneObject(false);
                    var origGse = ExtMthds.GetGSE(cAPDest, newGse.ldInst, newGse.cbName);
                    if (origGse != null)
                    {
                        var index = Array.IndexOf(cAPDest.GSE, origGse);
                        cAPDest.GSE[index] = newGse;
                    }
                    else
                    {
                        cAPDest.GSE = cAPDest.GSE.AddToArray(newGse);
                    }
                    ProcessDataSet(datasetDest, lnDest);
                }
            }
        }

        /// <summary>
        /// Adds a clone only when the device has no node with the same class, inst and prefix, and
        /// the target's DataTypeTemplates define its lnType. Inputs are then cleared and refilled
        /// by ProcessGooseIn with all set to true.
        /// </summary>
        private void ProcessLNode(tLN iecData, tLDevice ldDest)
        {
            var lNodeDest = iecData.CloneObject(false);
            var find = ldDest.LN0.lnClass != iecData.GetlnClass() ?
                ldDest.FindLNode(iecData.GetlnClass(), iecData.GetLNodeInst(), iecData.GetlnPrefix()) : ldDest.LN0 as object;
            if (find == null)
            {
                var type = lNodeDest.lnType;
                if (IEDDest.RelatedSCL.DataTypeTemplates.LNodeType.SingleOrDefault(at => at.id == type) != null)
                {
                    ldDest.LN.Add(lNodeDest);
                    var index = ldDest.LN.IndexOf(lNodeDest);
                    ldDest.LN[index].Inputs = null;
                    ProcessGooseIn(iecData, ldDest.LN[index]);
                }
            }
        }

        /// <summary>
        /// A new name appends the whole clone. For an existing name only the missing FCDAs are
        /// added: a target holding A and B that receives B and C ends with A, B and C.
        /// </summary>
        private void ProcessDataSet(tDataSet iecData, tAnyLN lnDest)
        {
            if (iecData == null)
            {
                return;
            }

            var dataSetDest = iecData.CloneObject(false);
            tDataSet targetDataset = null;
            if (lnDest.DataSet != null)
            {
                targetDataset = lnDest.DataSet.SingleOrDefault(at => at.name == dataSetDest.name);
            }

            if (targetDataset == null)
            {
                lnDest.DataSet = lnDest.DataSet.AddToArray(dataSetDest);
            }
            else
            {
                foreach (var fcda in dataSetDest.FCDA)
                {
                    if (!targetDataset.FindFCDA(fcda))
                    {
                        targetDataset.FCDA = targetDataset.FCDA.AddToArray(fcda);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the LGOS node unless its GoCBRef.setSrcRef value equals iedName + srcLDInst +
        /// "/LLN0." + srcCBName of some ExtRef in the target SCL; for example, iedName X, srcLDInst
        /// LD1 and srcCBName G1 give XLD1/LLN0.G1. A missing DOI, DAI or value means removal.
        /// </summary>
        private void ProcessLGOS(tLN lnDest, tLDevice ldDest)
        {
            var canDelete = true;
            if(lnDest != null)
            {
                var did = lnDest.DOI.SingleOrDefault(doi => doi.name == "GoCBRef");
                tDAI dai = null;
                if(did != null)
                {
                    dai = did.DAI.SingleOrDefault(doi => doi.name == "setSrcRef");
                    if (dai != null && !string.IsNullOrEmpty(dai.GetValue()))
                    {
                        if (IEDDest.SCL.GetAllExtRefs().Any(extRef => extRef.iedName + extRef.srcLDInst + "/LLN0." + extRef.srcCBName == dai.GetValue()))
                        {
                            canDelete = false;
                        }
                    }
                }

                if (canDelete)
                {
                    ldDest.LN.Remove(lnDest);
                }
            }
        } 

        /// <summary>
        /// Copies GOOSE ExtRefs that have an iedName from originLNode into lnDest, using the
        /// sclOrigin field for type lookup. With all false, an ExtRef is kept only when its DO's
        /// CDC is allowed for type. A target ExtRef with the same intAddr is removed before the
        /// copy is appended.
        /// </summary>
        private void ProcessGooseIn(tLN originLNode, tAnyLN lnDest, bool all = true, InputGooseType type = InputGooseType.SP)
        {
            if (originLNode.Inputs != null)
            {
                var dTT = sclOrigin.DataTypeTemplates;
                var originLNodeType = dTT.GetLNodeType(originLNode.lnType);
                var inputExtRefList = originLNode.Inputs.ExtRef.Where(ext => ext.iedName != null && ext.serviceType == tServiceType.GOOSE).ToArray();
                for (var index = 0; index < inputExtRefList.Length; index++)
                {
                    var extref = inputExtRefList[index];
                    // The first intAddr segment names the DOI; for example, Ind1.stVal selects
                    // Ind1.
                    var intAddr = extref.intAddr.Split('.');
                    var doi = originLNode.DOI.SingleOrDefault(doi1 => doi1.name == intAddr[0]);
                    if (doi != null)
                    {
                        // Single throws if the node's LNodeType has no DO with that name.
                        var lnodeDo = originLNodeType.DO.Single(tdo => tdo.name == doi.name);
                        var type1 = dTT.GetDOType(lnodeDo.type);
                        if (all || IEDOrigin.GetAllowedCDCsForGOIn(type).Contains(type1.cdc))
                        {
                            var cAPorigin = sclOrigin.GetConnectedAP(extref.iedName, extref.srcLDInst, extref.srcCBName);
                            // The publisher reference is added on the origin ExtRef before it is
                            // cloned, so the copy carries it too.
                            extref.AddPublisherReference(IEDDest, cAPorigin.apName);
                            var copyExt = extref.CloneObject(false);
                            if (lnDest.Inputs == null)
                            {
                                lnDest.Inputs = new tInputs();
                            }
                            else
                            {
                                var copyOfTExtRef = lnDest.Inputs.ExtRef.SingleOrDefault(at => at.iedName != null && at.intAddr == extref.intAddr && at.serviceType == tServiceType.GOOSE);
                                if (copyOfTExtRef != null)
                                {
                                    lnDest.RemoveExtRef(copyOfTExtRef.intAddr, sclDest);
                                }
                            }
                            lnDest.Inputs.ExtRef = lnDest.Inputs.ExtRef.AddToArray(copyExt);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as report controls: the data set check comes first, a same-named log
        /// control is replaced, and a new one is appended only below the ConfLogControl limit. The
        /// logControl parameter is reused to hold the target's match.
        /// </summary>
        private void ProcessLogControl(tLogControl logControl, tAnyLN lnDest, tAnyLN lnOrigin)
        {
            var maxLogControl = sclDest.IED[0].Services.ConfLogControl.max;
            var countAllLog = sclDest.IED[0].GetAllLogControls().Count();
            tDataSet datasetOrigin = null;
            tDataSet datasetDest = null;
            if (!string.IsNullOrEmpty(logControl.datSet))
            {
                datasetOrigin = lnOrigin.DataSet.SingleOrDefault(at => at.name == logControl.datSet);
                if(!CheckDataSet(datasetOrigin, ref datasetDest, lnDest))
                {
                    return;
                }
            }

            var logControlDest = logControl.CloneObject(false);

            if (lnDest.LogControl != null)
            {
                logControl = lnDest.LogControl.SingleOrDefault(at => at.name == logControlDest.name);
            }

            if (lnDest.LogControl != null && logControl != null)
            {
                var index = Array.IndexOf(lnDest.LogControl, logControl);
                lnDest.LogControl[index] = logControlDest;
            }
            else
            {
                if (countAllLog >= maxLogControl)
                {
                    return;
                }
                lnDest.LogControl = lnDest.LogControl.AddToArray(logControlDest);
            }

            ProcessDataSet(datasetDest, lnDest);
        }

        /// <summary>
        /// Appends the element's chained parent description to the message.
        /// </summary>
        private void AddMessage(string message, DataUnit element)
        {
            AddMessage(message + element.GetChainedParentsDesc());
        }

        private void AddMessage(string message)
        {
            // Invoke is synchronous, so the calling worker waits until the UI thread has added the
            // message.
            uiDispatcher.Invoke(() => { listaAvisosUsuario.Add(message); });
        }
    }
}
