/*
 * Builds the view model of one IED from the CID and ties it to the matching entries of the target
 * ICF database held by MainViewModel. The constructor runs in three steps. It first resolves the
 * ICF references: the IED list entry, the identifier, the reference group, and the signal and
 * command groups. It then wraps every logical device. For a valid IED it finally loads the FCDAs
 * of every report control block. Several lookup failures set InvalidIED, and an invalid IED ends
 * up with no logical devices. The selection of logical devices is tracked in SelectedLDevices and
 * reset by ClearSelected.
 */
using System.Collections.Generic;
using System.Linq;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.ModelsCID;
using System.Collections.ObjectModel;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.ICFDataManager.Operators;

namespace CIDImporter.ViewModels
{
    public class IEDVM : CustomViewModelBase<tIED>
    {
        // IED Private Fields
        private readonly tIED model;
        private readonly MainViewModel mainViewModel;

        public IEDVM(tIED tIED, MainViewModel mainVM)
        {
            this.model = tIED;
            mainViewModel = mainVM;

            this.IsExpanded = true;

            // SetupIEDData must run before the logical devices are built. Each LDeviceVM
            // constructor reaches ParentIED.TargetIED61850RefGrp through LDeviceInICF to match its
            // commands against the ICF.
            SetupIEDData();

            try
            {
                // Devices are sorted by description with the shared DescComparer. If any exception
                // is thrown, lDevices stays unassigned and InvalidIED is set.
                this.lDevices = tIED.GetAllLDevices()
                   .Select(ld => new LDeviceVM(ld, this))
                   .OrderBy(ld => ld.Model.desc, DescComparer)
                   .ToList();
            }
            catch // If the IED doesn't have any LDevice, it's because there was an error downloading (0-byte file or comms error)
            {
                InvalidIED = true;
            }

            // SetupIEDData may already have set InvalidIED. In that case the devices just built
            // are discarded and replaced by an empty list.
            if (InvalidIED)
            {
                this.lDevices = new List<LDeviceVM>();
            }
            else
            {
                // FCDAs are loaded only for valid IEDs, and only after every device, node and
                // report control block view model exists.
                LDevices
                    .SelectMany(ldev => ldev.LNodes)
                    .SelectMany(ln => ln.ReportControlBlocks)
                    .ForEach(rcb => rcb.LoadFCDAs());
            }
            
        }

        public override tIED Model
        {
            get { return model; }
        }

        public string Name
        {
            get { return model.name; }
        }

        public bool InvalidIED { get; set; }

        IList<LDeviceVM> lDevices;
        public IEnumerable<LDeviceVM> LDevices
        {
            get { return this.lDevices; }
        }

        /// <summary>
        /// Recomputed on each read. It keeps only the devices with at least one node holding a
        /// report control block.
        /// </summary>
        public IEnumerable<LDeviceVM> LDevicesWithRCBs
        {
            get { return LDevices.Where(ld => ld.LNodes.Any(ln => ln.HasAnyRCB)); }
        }
    
        readonly ObservableCollection<LDeviceVM> selectedLDevices = new ObservableCollection<LDeviceVM>();
        public ObservableCollection<LDeviceVM> SelectedLDevices
        {
            get { return this.selectedLDevices; }
        }

        // IED References from ICF
        public Item IEDInCPTList;
        public string IEDIdentifier;
        public ReferenceGroup TargetIED61850RefGrp;
        public IList<Item> SignalsInIED;
        public IList<Item> ISEsInIED;

        // References of equivalences (in IED but not in ICF)
        public IList<Item> SignalsMissingInCID = new List<Item>();
        /// <summary>
        /// Both missing lists start empty. SetupIEDData replaces them with copies of the full
        /// lists, so entries can be removed without touching SignalsInIED or ISEsInIED.
        /// </summary>
        public IList<Item> ISEsMissingInCID = new List<Item>();

        public void ClearSelected()
        {
            // Each selected device first clears its own node selections, and only then is the
            // device selection emptied.
            selectedLDevices.ForEach(ld => ld.ClearSelected());

            this.selectedLDevices.Clear();
        }
    
        private void SetupIEDData()
        {
            var IEDName = model.name;
            var iedTarget = mainViewModel.TargetIED;
            // Finds the IED list entry whose IED_name attribute equals the CID IED name.
            // SingleOrDefault throws if more than one entry matches. With no match, none of the
            // ICF references below are set.
            IEDInCPTList = mainViewModel.IEDListInCPTRsGrp.Items
                .SingleOrDefault(it => it.Attributes
                    .Any(at => at.Id == "IED_name" && at.Value != null && at.Value.ToString() == IEDName));
            if (IEDInCPTList != null)
            {
                // An existing entry whose IED_control is not "6" records a translated loading
                // error and marks the IED invalid. The lookups below still run.
                if (IEDInCPTList.GetAttribByName("IED_control")._value != "6")
                { 
                    AddCIDLoadingError(IEDName + " : " + UITextLookupConverter.Traduccion("IEDNameExists"));
                    InvalidIED = true;
                }
                IEDIdentifier = IEDInCPTList.Attributes.SingleOrDefault(at => at.Id == "IED_id").Value.ToString();
          
                // Null when no reference group is tagged with the IED name. LDeviceInICF in
                // LDeviceVM then returns null, so no commands are matched.
                TargetIED61850RefGrp = mainViewModel.IED61850RefGrps.ReferenceGroups.SingleOrDefault(rfGrp => rfGrp.Tag == IEDName);

                // The digital, measurement and counter groups are looked up in the target IED
                // database by reference path.
                var digRsGrp = DataOperators.GetReferencedElement("%$.Resources.SubstDataBase.SubstDigSig.SubstSingleDig%", iedTarget, false, true);
                var meaRsGrp = DataOperators.GetReferencedElement("%$.Resources.SubstDataBase.SubstMEAs.SubstMEAs%", iedTarget, false, true);
                var pulRsGrp = DataOperators.GetReferencedElement("%$.Resources.SubstDataBase.SubstDigCounters.SubstDigCounters%", iedTarget, false, true);

                var DigIED = digRsGrp.getAllChildren.SingleOrDefault(rs => rs.Tag == IEDName) as RsGroup;
                var MeaIED = meaRsGrp.getAllChildren.SingleOrDefault(rs => rs.Tag == IEDName) as RsGroup;
                var PulIED = pulRsGrp.getAllChildren.SingleOrDefault(rs => rs.Tag == IEDName) as RsGroup;
                if (DigIED == null || MeaIED == null || PulIED == null)
                {
                    InvalidIED = true;
                    return;
                }

                // Digital, measurement and counter signals are merged into one list. Each group
                // must hold an RsGroup tagged with this IED name, or the IED is marked invalid.
                SignalsInIED = DigIED.Items.Concat(MeaIED.Items).Concat(PulIED.Items).ToList();

                // A copy, so later removals leave SignalsInIED intact.
                SignalsMissingInCID = new List<Item>(SignalsInIED);

                var cmdRsGrp = DataOperators.GetReferencedElement("%$.Resources.SubstDataBase.SubstDigCmds.SubstDigCmdsResGrp%", iedTarget, false, true);
                var mndRsGrp = DataOperators.GetReferencedElement("%$.Resources.SubstDataBase.SubstISMs.SubstISMs%", iedTarget, false, true);
           

                var CmdIED = cmdRsGrp.getAllChildren.SingleOrDefault(rs => rs.Tag == IEDName) as RsGroup;
                var MndIED = mndRsGrp.getAllChildren.SingleOrDefault(rs => rs.Tag == IEDName) as RsGroup;
            

                // Commands and ISMs are merged the same way into ISEsInIED, and ISEsMissingInCID
                // starts as a copy of that list.
                ISEsInIED = CmdIED.Items.Concat(MndIED.Items).ToList();
                ISEsMissingInCID = new List<Item>(ISEsInIED);
            }
        }

    }
    
}
