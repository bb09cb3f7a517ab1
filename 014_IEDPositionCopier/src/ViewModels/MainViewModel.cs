using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.ResourceLibrary.Views;
using Cymemex.Common.Infrastructure.Wpf.Commands;
using Cymemex.Common.Infrastructure.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Xceed.Wpf.Toolkit;
using System.Windows.Input;
using Cymemex.Common.Infrastructure.UIHelpers;
using Cymemex.Common.CentralError;

namespace IEDPositionCopier.ViewModels
{
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Auxiliary class to have constants organized by categories (used for children of UCS IED)
        /// </summary>
        public struct Consts
        {
            /// <summary>
            /// Refer to DBSubst
            /// </summary>
            public const string RefToDBData = "%$.Resources.SubstDataBase";

            /// <summary>
            /// Name of the inner elements referenced by the UCS IEDs
            /// </summary>
            public static readonly string[] SubstSignalGroupsRefs = new string[]{ "%$.Resources.SubstDataBase.SubstDigSig.SubstSingleDig%",
                                                                        "%$.Resources.SubstDataBase.SubstMEAs.SubstMEAs%",
                                                                        "%$.Resources.SubstDataBase.SubstDigCounters.SubstDigCounters%",
                                                                        "%$.Resources.SubstDataBase.SubstDigCmds.SubstDigCmdsResGrp%",
                                                                        "%$.Resources.SubstDataBase.SubstISSs.SubstISSs%",
                                                                        "%$.Resources.SubstDataBase.SubstISMs.SubstISMs%",
                                                                        "%$.Resources.SubstDataBase.EscriturasMandosRefGrp.EscriturasMandosResGrp%"};

            /// <summary>
            /// Name of the attribute that contains the IED name in the UCS IED
            /// </summary>
            public const string IEDNameAttrib = "IED_name";

            /// <summary>
            /// Name of the attribute that contains the IED id in the UCS IED
            /// </summary>
            public const string IEDIdAttrib = "IED_id";

            /// <summary>
            /// Name of the attribute that contains the IED tag in the UCS IED
            /// </summary>
            public const string TagIEDAttrib = "Tag_IED";

            /// <summary>
            /// Name of the attribute that contains the IED control in the UCS IED
            /// </summary>
            public const string IEDControlAttrib = "IED_control";
        }

        private bool _busy;

        /// <summary>
        /// Bool property to show and hide the message dialog passed to the view
        /// </summary>
        public bool Busy
        {
            get { return this._busy; }
            set { this._busy = value; OnPropertyChanged("Busy"); }
        } 

        private string _busyContent;

        /// <summary>
        /// String property for the message dialog
        /// </summary>
        public string BusyContent
        {
            get { return this._busyContent; }
            set { this._busyContent = value; OnPropertyChanged("BusyContent"); }
        }

        private DelegateCommand startCopyCommand;

        /// <summary>
        /// Command associated to the push button that executes the copy operation
        /// </summary>
        public ICommand StartCopyCommand
        {
            get
            {
                return this.startCopyCommand ?? (this.startCopyCommand = new DelegateCommand(this.CopyIEDsData, this.CanCopyIED));
            }
        }

        private DelegateCommand windowClosedCommand;

        /// <summary>
        /// Command to be launched when the window is closed
        /// </summary>
        public ICommand WindowClosedCommand
        {
            get
            {
                return this.windowClosedCommand ?? (this.windowClosedCommand = new DelegateCommand(this.RemoveSourceUCS));
            }
        }

        /// <summary>
        /// RsGroup that contains the IEDs
        /// </summary>
        private readonly RsGroup iedsGroup;

        /// <summary>
        /// UCS IED from where the copy will take the inner elements
        /// </summary>
        private readonly IED sourceUCS;

        /// <summary>
        /// UCS IED where the copy will paste the inner elements
        /// </summary>
        private readonly IED targetUCS;

        /// <summary>
        /// Inserter of the copy
        /// </summary>
        private readonly DataInsert inserter;

        /// <summary>
        /// List of signal groups with the past values as target
        /// </summary>
        private readonly IList<ResourceGroup> targetSubstSignals;

        /// <summary>
        /// List of all the IEDs from the source UCS
        /// </summary>
        public IList<IEDVM> IEDPositions{ get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="iedsGrp">RsGroup with the IEDs</param>
        public MainViewModel(RsGroup iedsGrp)
        {
            this.iedsGroup = iedsGrp;
            this.targetUCS = this.iedsGroup.GetParent<IED>();
            // The target controller is cloned into a hidden sibling (ShowEdit "false") that serves
            // as the source of the copy, so positions are read from a snapshot rather than from
            // the group being written to.
            this.sourceUCS = DataOperators.CloneDataUnit(this.targetUCS, this.targetUCS.Parent, 1, false, false, false).Single() as IED;

            // A new Id for de clone
            this.sourceUCS.Id = DataOperators.GetNextID(this.targetUCS.Parent);
            this.sourceUCS.ShowEdit = "false";

            // The clone is registered in both ICF collections so reference lookups can resolve it;
            // RemoveSourceUCS must take it out of both when the window closes.
            DataSource.ICF.IEDs.Add(this.sourceUCS);
            DataSource.ICF.getAllChildren.Add(this.sourceUCS);

            var iedsRsGroup = DataOperators.GetReferencedElement("%$.References.IEDRefGrp.IEDs.IEDGrp%", this.sourceUCS, false, true) as RsGroup;
            this.targetSubstSignals = Consts.SubstSignalGroupsRefs.Select(rf => DataOperators.GetReferencedElement(rf, this.targetUCS, false, true) as ResourceGroup).ToList();

            this.IEDPositions = iedsRsGroup.Items.Select(it => new IEDVM(it, this)).ToList();
            this.inserter = new DataInsert(this.targetUCS, false);
        }

        /// <summary>
        /// Removes the source UCS from the ICF
        /// </summary>
        private void RemoveSourceUCS()
        {
            DataSource.ICF.IEDs.Remove(this.sourceUCS);  
            DataSource.ICF.getAllChildren.Remove(this.sourceUCS);
        }

        /// <summary>
        /// Command to start the copy operation. Only active when the modified fields of the positions selected are fulfilled
        /// </summary>
        /// <returns>Operation is valid</returns>
        private bool CanCopyIED()
        {
            if (!this.IEDPositions.Any(pos => pos.IsSelected))
                return false;

            // The indexers return validation messages, so an empty result means the field is
            // valid; copying is allowed only when at least one position is selected and every
            // selected one has no error on NewName and NewID.
            return this.IEDPositions.Where(pos => pos.IsSelected).All(pos => string.IsNullOrEmpty(pos["NewName"]) && string.IsNullOrEmpty(pos["NewID"]));
        }

        /// <summary>
        /// Copy of positions operation
        /// </summary>
        private void CopyIEDsData()
        {
            // Status updates stay disabled until FinishOPeration runs, which re-enables them as
            // its last step.
            GenericAppStatusInfo.Instance.DisableUpdates = true;
            this.CopyIEDsDataSinc();
            FinishOPeration();
        }

        private bool success;

        /// <summary>
        /// List of error messages, empty if no error occured
        /// </summary>
        private List<string> errorList;

        /// <summary>
        /// Copy of positions operation (blocking code)
        /// </summary>
        private void CopyIEDsDataSinc()
        {
            this.success = false;
            var currentCursor = MouseExt.SafeOverrideCursor();
            MouseExt.SafeOverrideCursor(Cursors.Wait);

            // Constraint checks and reference checks on removal are switched off for the bulk copy
            // and always switched back on in the finally block, even when the copy throws.
            DataOperators.ConstraintsEnabled = false;
            DataOperators.CheckReferencesOnRemoveDataUnitEnabled = false;

            List<IEDVM> selectedIeds = this.IEDPositions.Where(pos => pos.IsSelected).ToList();
            List<Item> newIEDs = new List<Item>();
            this.errorList = new List<string>();
            try
            {
                GenericAppStatusInfo.Instance.UpdateAppStatusW("Copy IED");
                GenericAppStatusInfo.Instance.UpdateBarVisibilityW(nameof(Visibility.Visible));
                GenericAppStatusInfo.Instance.UpdateProgressBarW(1);
                
                // Each possition will get the new name and the new Id
                foreach (var position in selectedIeds)
                {
                    GenericAppStatusInfo.Instance.UpdateDetailW(position.Name);

                    var newName = position.NewName;
                    // The selected position's name attribute is temporarily replaced so the clone
                    // and the signal-group lookups below, which match on Tag == NewName, work
                    // against this placeholder value; the real new name is kept in newName and
                    // written back only onto a successful clone.
                    position.NewName = "casdckncadj";
                    position.ModelIED.GetAttribByName(Consts.IEDNameAttrib).Value = position.NewName;

                    if (CopyPosition(position, out Item newPos))
                    {
                        GenericAppStatusInfo.Instance.UpdateDetailW(position.Name + " - " + "References");
                        if (CopySignalGroups(position) && InsertReferenceInstance(position, newPos))
                        {
                            newIEDs.Add(newPos);
                            // The real name is set only after signal groups and protocol
                            // references were copied, because those steps still depend on the
                            // placeholder name.
                            newPos.GetAttribByName(Consts.IEDNameAttrib).Value = newName;
                        }
                        else
                        {
                            // A partly copied position is removed so a failed position leaves no
                            // clone behind; the copy carries on with the remaining positions.
                            DataOperators.RemoveDataUnit(newPos, true, false);
                            this.errorList.Add(UITextLookupConverter.Traduccion("ErrorClonningData") + " - " + newName);
                        }
                    }

                    // Restores the source position's original name whether or not the copy
                    // succeeded, so the temporary value never stays on the source model; if an
                    // exception escapes the loop before this line, the restore is skipped.
                    position.ModelIED.GetAttribByName(Consts.IEDNameAttrib).Value = position.Name;
                }

                SIPCOMngr.UpdateSIPCOHMIDataObjects();
                SVGManager.UpdateSIPCOGraph();
                // Success means the loop finished without an exception; individual positions may
                // still have failed and appear in errorList.
                this.success = true;
            }
            catch (Exception)
            {
                this.success = false;
            }
            finally
            {
                DataOperators.ConstraintsEnabled = true;
                DataOperators.CheckReferencesOnRemoveDataUnitEnabled = true;
                MouseExt.SafeOverrideCursor(currentCursor);
                if (this.success)
                {
                    foreach(var newIED in newIEDs)
                    {
                        // Errors logged by the constraint checks are appended to the central list,
                        // so the count is taken first and only the entries added afterwards are
                        // attributed to this IED.
                        int cont = CentralConsoleAndErrorManager.ContErrores.Count;
                        object sName = newIED.GetAttribByName(Consts.IEDNameAttrib).Value;
                        // Count is used only to evaluate ConstraintsOK on every writable child for
                        // its side effect of logging errors; the result is discarded, and
                        // every child is checked even after one returns false.
                        newIED.GetAllChildrenDeep().Where(child => child.ValKind != "RO").Count(child => !child.ConstraintsOK);
                        for (int i = cont; i < CentralConsoleAndErrorManager.ContErrores.Count; i++)
                        {
                            var err = CentralConsoleAndErrorManager.ContErrores[i];
                            this.errorList.Add(sName + " - " + err.Message);
                        }
                    }

                    if (this.errorList.Any())
                    {
                        string errorCount = this.errorList.Count.ToString() + " " + UITextLookupConverter.Traduccion("Warnings");
                        // The count is taken before the summary line is added, so for 3 warnings
                        // the dialog lists them followed by "3 Warnings".
                        this.errorList.Add(errorCount);
                        var window = new VentAvisoImport("IEDCopyWindow", errorList, false, null) { Owner = Application.Current.MainWindow };
                        window.ShowDialog();
                    }
                }
            }
        }

        /// <summary>
        /// Copy of the position from one UCS to another
        /// </summary>
        /// <param name="position">Position to get copied</param>
        /// <param name="newPos">Position created from the original after the copy</param>
        /// <returns>Operation success</returns>
        private bool CopyPosition(IEDVM position, out Item newPos)
        {
            newPos = DataOperators.CloneDataUnit(position.ModelIED, this.iedsGroup, 1, false, false, false).Single() as Item;
            if (newPos == null)
                return false;

            // A new Id for de clone
            newPos.Id = DataOperators.GetNextID(this.iedsGroup);
            DataOperators.SetNextOrderNumber(newPos);

            newPos.GetAttribByName(Consts.IEDIdAttrib)._value = position.NewID.ToString();
            // Protocol references cloned with the position are removed here and re-created by
            // InsertReferenceInstance against the copied protocols.
            newPos.ComplexAttributes.SingleOrDefault(cat => cat.Name == "ReferencesList")?.Attributes.ToList().ForEach(at => DataOperators.RemoveDataUnit(at));
            DataOperators.InsertDataUnit(newPos, true);

            // Records the original-to-clone mapping so later inserter calls can redirect
            // references from the source position to the new one.
            this.inserter.AddToInsertedEquivalences(position.ModelIED, newPos);
            return true;
        }

        /// <summary>
        /// Copies the signal groups inside the IED and set them into the targetSubstSignals variable
        /// </summary>
        /// <param name="position">Position to be copied</param>
        /// <returns>Signal groups copied</returns>
        private bool CopySignalGroups(IEDVM position)
        {
            try
            {
                foreach (var signalResGroup in Consts.SubstSignalGroupsRefs.Select(rf => DataOperators.GetReferencedElement(rf, position.ModelIED, false, true) as ResourceGroup).ToList())
                {
                    GenericAppStatusInfo.Instance.UpdateDetailW(position.Name + " - " + signalResGroup.Desc);
                    // Single throws when a group is missing or the tag is not unique; the catch
                    // below turns that into a failed position.
                    var ssGroup = this.targetSubstSignals.Single(grp => grp.Name == signalResGroup.Name).Groups.Single(gr => gr.Tag == position.NewName);
                    var originalSignals = signalResGroup.Groups.Single(gr => gr.Tag == position.NewName);

                    // Progress bar
                    int step = 1;
                    int cant = originalSignals.Items.Count;

                    foreach (var signalIt in originalSignals.Items)
                    {
                        // Percent progress over the items of the current group: with 4 items it
                        // reports 25, 50, 75, 100. An empty group never enters the loop, so the
                        // division by zero is not reached.
                        GenericAppStatusInfo.Instance.UpdateProgressBarW((step++ * 100) / cant);
                        this.inserter.InsertElement(signalIt, ssGroup);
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
        /// Copies the protocol references of the position into the new position
        /// </summary>
        /// <param name="position">Position to be copied</param>
        /// <param name="newPosition">Position copied</param>
        /// <returns>Reference copied</returns>
        private bool InsertReferenceInstance(IEDVM position, Item newPosition)
        {
            try
            {
                var positionRefCat   = position.ModelIED.ComplexAttributes.SingleOrDefault(at => at.Name == "ReferencesList");
                // A position without a ReferencesList has nothing to copy and counts as success.
                if (positionRefCat == null)
                    return true;

                var newPositionRefCat = newPosition.ComplexAttributes.SingleOrDefault(at => at.Name == "ReferencesList");
                foreach (var protocoloRefAttr in positionRefCat.Attributes)
                {
                    var originProtocol = DataOperators.GetReferencedElement(protocoloRefAttr._value, position.ModelIED, false, true);
                    // The clone's reference attribute with the same Id points to the protocol
                    // instance that belongs to the new position.
                    var newProtocol = DataOperators.GetReferencedElement(newPositionRefCat.Attributes.SingleOrDefault(at => at.Id == protocoloRefAttr.Id)._value, newPosition, false, true);
                    this.inserter.CopyElement(originProtocol, true, newProtocol, true);
                    if (newProtocol == null)
                        return false;
                }
            }
            catch (Exception)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Error copying protocol references for position: " + position.Name);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Resets the status and shows the result of the operation
        /// </summary>
        private void FinishOPeration()
        {
            GenericAppStatusInfo.Instance.Reset();
            this.Busy = false;

            if (this.success)
            {
                // With warnings present, the warnings dialog already shown takes the place of the
                // success message.
                if (!this.errorList.Any())
                    _ = Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("OperationSuccess"), "", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
                _ = Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("OperationError"), "", MessageBoxButton.OK, MessageBoxImage.Warning);

            GenericAppStatusInfo.Instance.DisableUpdates = false;
        }
    }
}
