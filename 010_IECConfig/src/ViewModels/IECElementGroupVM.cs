/*
 * Navigation group that tracks a selected logical device, logical node and connected access point
 * for adding elements, and deletes an element's SCL model on removal. Selecting a device cascades:
 * it raises change for LNodes, picks the device's first LNode, and matches the connected access
 * point holding that device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Cymemex.Common.ICFDataManager.ModelsCID;
namespace IECConfig.ViewModels
{
    public class IECElementGroupVM : GenericElementGroupVM
    {
        private LDeviceVM selectedLD;

        /// <summary>
        /// This just a base class.
        /// </summary>
        public IECElementGroupVM(IECInfo iecInfo, string id, string desc) : base(iecInfo, id, desc)
        {
        }

        public virtual bool CanSelectLD => true;
        public virtual bool CanSelectLN => true;
        public virtual bool CanSelectConAP => false;

        public LDeviceVM SelectedLD
        {
            get { return selectedLD; }
            set
            {
                selectedLD = value;
                OnPropertyChanged(nameof(LNodes));
                // The device must have at least one LNode, since index 0 is read.
                SelectedLN = selectedLD.LNodes[0];
                OnPropertyChanged(nameof(SelectedLN));
                tAccessPoint ap = MainViewModel.ParentIED.GetAPcontainingLD(SelectedLD.Model);
                // SingleOrDefault gives null when no connected AP matches and throws if several
                // do.
                SelectedConAP = ConnectedAPs.SingleOrDefault(cap => cap.apName == ap.name);
                OnPropertyChanged(nameof(SelectedConAP));
            }
        }
        public LNodeVM SelectedLN { get; set; }

        public tConnectedAP SelectedConAP { get; set; }

        public IList<LDeviceVM> LDevices
        {
            get
            {
                // Every read rebuilds the device list from the first SCL IED and selects its first
                // entry, resetting the selection. An empty list throws.
                List<LDeviceVM> devs = ParentIED.RelatedSCL.IED[0].GetAllLDevices().Select(ld => new LDeviceVM(ld, LNodeUsages.Default)).ToList();
                SelectedLD = devs[0];
                return devs;
            }
        }
        public IEnumerable<LNodeVM> LNodes => SelectedLD?.LNodes;

        public IEnumerable<tConnectedAP> ConnectedAPs
        {
            get
            {
                return MainViewModel.IED.RelatedSCL.GetConnectedAP(MainViewModel.ParentIED.name);
            }
        }

        public override void RemoveElement(GenericElementVM elem)
        {
            IECElementVM elemVM = elem as IECElementVM;
            try
            {
                Children.Remove(elemVM);
                // The dynamic cast picks the DeleteSCLElement overload by the element's runtime
                // type.
                CIDOperators.DeleteSCLElement((dynamic)elemVM.Element, elemVM.LN);
            }
            catch (Exception)
            {
                throw;
            } 
        }
    }
}
