/*
 * Edits a report's client reservation: a Max attribute and a ClientLNGroup that holds one
 * ClientLNVM per tClientLN in the model's array. Adding a client appends a new tClientLN to the
 * model array, plus a matching child, only while the count is below max. Removal goes through
 * RptEnabledVM.Remove, which updates the model with the related SCL before dropping the child.
 * Dropping a logical node from the tree onto an entry's reserve attribute fills that entry's
 * client reference and refreshes its display.
 */
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.ICFDataManager.ModelsCID;
using GooseInTree.ViewModels;
using GongSolutions.Wpf.DragDrop;
using Cymemex.Common.Infrastructure.Wpf.Commands;
using System;
using System.Linq;
using System.Windows.Input;
using System.Windows;

namespace IECConfig.ViewModels
{
    public partial class RptEnabledVM : IECDataViewModel, IItem
    {
        public ReportControlVM Parent { get; private set; }

        public tRptEnabled Model { get; protected set; }
        public ClientLNGroup ClientLNs { get; private set; }
        public RptEnabledVM(ReportControlVM reportControlVM, tRptEnabled rptEnabled)
        {
            Desc = "ClientReservation";
            Model = rptEnabled;
            Parent = reportControlVM;
            LoadData();
        }
        internal void LoadData()
        {
            CheckValue checkMax = CheckMaxValue;
            Children.Add(new IECAttributeVM("Max",
                                         () => Model.max, val => Model.max = Convert.ToUInt32(val), checkMax));

            Children.Add(ClientLNs = new ClientLNGroup(this));
        }

        /// <summary>
        /// Max may not fall below the current number of clients, with 1 as the floor when there are
        /// none, nor exceed Services.ConfReportControl.Max. With three clients, Max must lie
        /// between 3 and that configured maximum.
        /// </summary>
        private bool CheckMaxValue(object value)
        {
            int childs = ClientLNs.Children.Count();
            if (childs == 0) childs = 1; // not yet created

            return CheckLimits(value, Services.ConfReportControl.Max, childs);
        }

        public void Remove(ClientLNVM clientLN)
        {
            if (Model != null)
            {
                Model.RemoveClientLN(clientLN.Model, MainViewModel.IED.RelatedSCL);
                ClientLNs.Children.Remove(clientLN);
            }
        }

        public class ClientLNGroup : IECComplexAttribVM
        {
            public RptEnabledVM RptEnabled { get; private set; }
            public tClientLN Model;

            public ClientLNGroup(RptEnabledVM rptEnabledVM) : base("ClientLN")
            {
                RptEnabled = rptEnabledVM;
                if (rptEnabledVM.Model.ClientLN != null)
                {
                    foreach (tClientLN clientLN in rptEnabledVM.Model.ClientLN)
                    {
                        Children.Add(new ClientLNVM(clientLN, rptEnabledVM));
                    }
                }
            }

            public override bool CanAddChildren { get { return true; } }

            public ICommand AddElementCommand => new DelegateCommand(() => AddClientLN());

            private void AddClientLN()
            {
                // With max 2 and two children the command does nothing and raises no message.
                if (RptEnabled.Model.max > Children.Count())
                {
                    tClientLN clientLn = new();
                    // The extended array returned by AddToArray is stored back on the model before
                    // the child is built, which ClientLNVM needs in order to find its position.
                    RptEnabled.Model.ClientLN = RptEnabled.Model.ClientLN.AddToArray(clientLn);
                    Children.Add(new ClientLNVM(clientLn, RptEnabled));
                }
            }
        }

        public partial class ClientLNVM : IECComplexAttribVM
        {
            public RptEnabledVM ParentRptEnabled { get; private set; }
            public tClientLN Model;
            public IECAttributeVM ClientAP;

            public ClientLNVM(tClientLN clientLN, RptEnabledVM rptEnabledVM) : base("ClientLN ", true)
            {

                Model = clientLN;
                ParentRptEnabled = rptEnabledVM;
                // The ClientAP attribute has no setter and reads apRef from this entry; it changes
                // only through a drop followed by UpdateValue.
                Children.Add(ClientAP = new IECAttributeVM("ClientAP", () => clientLN.apRef, null)
                { BType = "VisString" });
                Children.Add(new ClientLNReserve(this));
                // The label number is the 1-based position in the model array, computed once here.
                // The third entry becomes "ClientLN 3", and an entry not in the array would get
                // "ClientLN 0".
                Desc += (Array.IndexOf(rptEnabledVM.Model.ClientLN, clientLN) + 1).ToString();
            }
            public override bool CanBeRemoved { get { return true; } }
            public ICommand RemoveElementCommand => new DelegateCommand(() => ParentRptEnabled.Remove(this));

            private partial class ClientLNReserve : IECAttributeVM, IDropTarget
            {
                public ClientLNVM Parent { get; private set; }
                public tClientLN Model;

                protected override bool CanClearValue() => false;
                /// <summary>
                /// Only dragged LNodeVM items get the Copy effect; any other drag leaves Effects
                /// unchanged.
                /// </summary>
                public void DragOver(IDropInfo dropInfo)
                {
                    if (dropInfo.DragInfo == null)
                        return;
                    if (dropInfo.DragInfo.Data is GooseInTree.ViewModels.LNodeVM) 
                        dropInfo.Effects = DragDropEffects.Copy;
                }
                public void Drop(IDropInfo dropInfo)
                {
                    if (dropInfo.DragInfo.Data is GooseInTree.ViewModels.LNodeVM lnodeVM)
                    {
                        // A value that is empty or made only of slashes counts as unset. Otherwise
                        // the entry is removed from the model and re-appended, which moves it to
                        // the end of the array before the new reference is written.
                        if (!string.IsNullOrEmpty(Value.ToString().Trim('/')))
                        {
                            Parent.ParentRptEnabled.Model.RemoveClientLN(Model, MainViewModel.IED.RelatedSCL);
                            Parent.ParentRptEnabled.Model.ClientLN = Parent.ParentRptEnabled.Model.ClientLN.AddToArray(Model);                        
                        }
                        Model.UpdateClientLNValue(lnodeVM.parentIED.Model.name, lnodeVM.AccesPoint,
                            lnodeVM.parentLD.Model.inst, lnodeVM.Model.lnClass, lnodeVM.Model.prefix, lnodeVM.Model.inst, MainViewModel.IED);
                        // Both the access point and this reserve value are re-read from the model
                        // after the update.
                        Parent.ClientAP.UpdateValue();
                        UpdateValue();                        
                    }
                }
        }
    }
}
}
