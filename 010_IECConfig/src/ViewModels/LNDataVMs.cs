/*
 * View models for the configuration tree. Group view models add and remove GOOSE control blocks,
 * sampled value control blocks, log control blocks and SoE measurement groups, keeping the model
 * arrays, the child list and the connected access point entries in step. Adding builds a model
 * object named with a generated instance suffix, appends it to its owning LN and adds a wrapping
 * child view model; GOOSE and SMV blocks also get a matching entry on a connected access point.
 * Removal runs the base removal first, then deletes the matching access point entries and
 * references. Access point and logical device attribute view models capture the old name or
 * instance when built, and in ConfigFinished pass a changed value on to dependent references.
 */
using System.Collections.Generic;
using System.Linq;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.ViewModel;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Cymemex.Common.Infrastructure.Wpf.Commands;
using ForArray = Cymemex.Common.Infrastructure.ExtensionMethods.ForArray;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager.ModelsCID;
using System.Text.RegularExpressions;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using IECDynamicModel.ViewModels;
using Cymemex.Common.ICFDataManager.Models;

namespace IECConfig.ViewModels
{
    /// <summary>
    /// Group for GOOSE control blocks, which always live in LN0 of the selected logical device, so
    /// a connected access point is chosen instead of an LN.
    /// </summary>
    public class GSEControlGroupVM : IECElementGroupVM
    {
        public GSEControlGroupVM(IECInfo iecInfo, string id, string desc) : base(iecInfo, id, desc)
        {
        }

        public override bool Editable => true;

        public override bool CanSelectLN => false;

		public override bool CanSelectConAP => true;

		/// <summary>
		/// Requires SelectedLD and SelectedConAP to be set. The suffix names both the block and its
		/// description: a suffix of "3" gives "gcb3" and "GOOSE Output 3".
		/// </summary>
		public override void AddElement()
        {
            string uniqueInst = GetNewInstance(0);

            tGSEControl newGSE = new tGSEControl(){
                name = "gcb" + uniqueInst,
                desc = "GOOSE Output " + uniqueInst
            };

			var ln0 = SelectedLD.Model.LN0;

            // AddToArray's result is stored back into the field, so the LN0 array holds the new
            // block.
            ln0.GSEControl = ln0.GSEControl.AddToArray(newGSE);

            Children.Add(new IECElementVM(SelectedLD.Model, ln0, newGSE, this));

			// The access point entry links to the block only through cbName and ldInst, and
			// RemoveElement matches on the same pair.
			tGSE newGseAp = new tGSE()
			{
				cbName = newGSE.name, ldInst = SelectedLD.Model.inst
			};

			SelectedConAP.GSE = SelectedConAP.GSE.AddToArray(newGseAp);

		}

		public override void RemoveElement(GenericElementVM elem)
		{
			// The base removal runs before the SCL cleanup below.
			base.RemoveElement(elem);
			var gseControl = elem.Element as tGSEControl;

            // Every connected AP of the parent IED that holds GSE entries is scanned, because the
            // entry may sit on an AP other than the one selected when the block was added.
            foreach (tConnectedAP conAP in MainViewModel.IED.RelatedSCL.GetConnectedAP(MainViewModel.ParentIED.name).Where(cAP => cAP.GSE.AnyAndNotNull()))
            {
                tGSE gse = conAP.GetGSE((elem as IECElementVM).LD.inst, gseControl.name);

                if (gse != null)
                    conAP.GSE = conAP.GSE.DeleteFromArray(gse);
            }

            // Once the address entries are gone, the remaining references to the block inside the
            // parent IED are removed by LD instance and block name.
            gseControl.RemoveControlBlockReferences((elem as IECElementVM).LD.inst, elem.ParentIED);
		}

		protected override uint? MaxChildren => MainViewModel.ParentIED.Services.GOOSE.max;

    }

    public class SMVControlGroupVM : IECElementGroupVM
    {
        public SMVControlGroupVM(IECInfo iecInfo, string id, string desc) : base(iecInfo, id, desc)
        {
        }

        public override bool Editable => true;

        public override bool CanSelectLN => false;

        public override void AddElement()
        {
            // The suffix names both the block and its description, e.g. "MSVCB1" with description
            // "MSVCB 1".
            string uniqueInst = GetNewInstance(2);

            tSampledValueControl newSMV = new tSampledValueControl()
            {
                name = "MSVCB" + uniqueInst,
                desc = "MSVCB " + uniqueInst

            };

            var ln0 = SelectedLD.Model.LN0;

            ln0.SampledValueControl = ln0.SampledValueControl.AddToArray(newSMV);

            Children.Add(new IECElementVM(SelectedLD.Model, ln0, newSMV, this));

            // SingleOrDefault throws if more than one connected AP of the parent IED already holds
            // SMV entries, so at most one such AP may exist for that IED.
            tConnectedAP conAP = MainViewModel.IED.RelatedSCL.GetConnectedAP(MainViewModel.ParentIED.name)
                .SingleOrDefault(ap => ap.SMV != null && ap.SMV.AnyAndNotNull());

            // If no AP of the parent IED holds SMV entries yet, the connected AP named "AP3" is
            // used.
            if (conAP == null)
            {
                MainViewModel.ParentIED.GetAPcontainingLD(SelectedLD.Model);
                conAP = MainViewModel.IED.RelatedSCL.GetConnectedAP(MainViewModel.ParentIED.name, "AP3");

            }

            tSMV newSmv = new tSMV()
            {
                cbName = newSMV.name,
                ldInst = SelectedLD.Model.inst
            };

            // Each new SMV entry gets the MAC-Address parameter value written here before it is
            // added to the AP.
            newSmv.GetTP("MAC-Address").Value = "01-0C-CD-04-00-00";

            conAP.SMV = conAP.SMV.AddToArray(newSmv);

        }

		public override void RemoveElement(GenericElementVM elem)
		{
            base.RemoveElement(elem);

			var smvControl = elem.Element as tSampledValueControl;

			// Matching works as in the GOOSE group: each AP with SMV entries is searched by LD
			// instance and block name.
			foreach (tConnectedAP conAP in MainViewModel.IED.RelatedSCL.GetConnectedAP(MainViewModel.ParentIED.name).Where(cAP => cAP.SMV.AnyAndNotNull()))
			{
				tSMV smv = conAP.GetSMV((elem as IECElementVM).LD.inst, smvControl.name);

				if (smv != null)
					conAP.SMV = conAP.SMV.DeleteFromArray(smv);
			}

            smvControl.RemoveControlBlockReferences((elem as IECElementVM).LD.inst, elem.ParentIED);
		}

		protected override uint? MaxChildren => MainViewModel.ParentIED.Services.SMVsMax();
    }

    /// <summary>
    /// Group for log control blocks, which are added to the selected LN rather than LN0, so
    /// SelectedLN must be set.
    /// </summary>
    public class LCBGroupVM : IECElementGroupVM
    {
        public LCBGroupVM(IECInfo iecInfo, string id, string desc) : base(iecInfo, id, desc)
        {
        }

        public override bool Editable => true;

        public override void AddElement()
        {
            string uniqueInst = GetNewInstance(0);

            var newLCB = new tLogControl() { name = "lcb" + uniqueInst, desc = "Log " + uniqueInst };

            SelectedLN.Model.LogControl = SelectedLN.Model.LogControl.AddToArray(newLCB);

            Children.Add(new IECElementVM(SelectedLD.Model, SelectedLN.Model, newLCB, this));
        }

        protected override uint? MaxChildren => MainViewModel.ParentIED.Services.ConfLogControl.max;
    }

    /// <summary>
    /// SoE measurement groups are kept in ParentIED.SoE_FR rather than in the SCL model, and the
    /// count is capped at MAXNUMOFMEASGROUPS.
    /// </summary>
    public class SoEMEAsGroupsVM : GenericElementGroupVM
    {
        public const uint MAXNUMOFMEASGROUPS = 20;

        public SoEMEAsGroupsVM(IECInfo iecInfo, string id, string desc) : base(iecInfo, id, desc)
        {
            // Each existing group gets a child whose Id is the group's Desc.
            ParentIED.SoE_FR.MeasGroups.MeasGroup.ForEach(gr => Children.Add(new GenericElementVM(gr, this, gr.Desc)));
        }

        public override bool Editable => true;

        protected override uint? MaxChildren => MAXNUMOFMEASGROUPS;

        public override void AddElement()
        {
            // The new Id is derived from the Ids already in use, starting from 1, and the group
            // name is "MEAGroup" plus that Id.
            string uniqueInst = GetNewInstance(ParentIED.SoE_FR.MeasGroups.MeasGroup.Select(c => c.Id), 1);

            var newMeasGroup = new MeasGroup(uniqueInst, "MEAGroup" + uniqueInst);

            ParentIED.SoE_FR.MeasGroups.MeasGroup.Add(newMeasGroup);

            Children.Add(new GenericElementVM(newMeasGroup, this));
        }

		public override void RemoveElement(GenericElementVM elem)
		{
            base.RemoveElement(elem);

            MeasGroup measGroupToRemove = elem.Element as MeasGroup;

            ParentIED.SoE_FR.MeasGroups.MeasGroup.Remove(measGroupToRemove);

            // Signals that reference the removed group's Id lose those measurement entries. Meas
            // may be null, hence the conditional call.
            foreach (Signal s in ParentIED.SoE_FR.Signals.SignalsList)
            {
                s.Event.AdditionalInfo.Meas?.RemoveAll(m => m.Group == measGroupToRemove.Id);
            }
        }
	}

    public class GenericElementVM : ViewModelBase, INavTreeChild
    {
        /// <summary>
        /// Untyped, so Desc is read through dynamic binding; the wrapped object must expose a Desc
        /// member at runtime or the lookup throws.
        /// </summary>
        public object Element;

		public GenericElementVM(object element, GenericElementGroupVM group, string id = "")
        {
            Id = id;
            Group = group;
            Element = element;
        }

        public string Id { get; private set; }

        public virtual string Desc => ((dynamic)Element).Desc;

        public GenericElementGroupVM Group { get; private set; }

        public IED ParentIED => Group.ParentIED;

        public ObservableCollection<INavTreeChild> Children { get; set; }

        
        DelegateCommand _removeElement;
        /// <summary>
        /// The command hands this element back to its owning group, which does the model cleanup.
        /// </summary>
        public ICommand RemoveElementCommand
        {
            get
            {
                _removeElement = new DelegateCommand(() => Group.RemoveElement(this));
                return _removeElement;
            }
        }

		/// <summary>
		/// Desc is computed from the element, so a change to the element's description is shown
		/// only when this raises the notification.
		/// </summary>
		internal void UpdateDesc()
		{
            OnPropertyChanged("Desc");
		}
	}

    public class IECElementVM : GenericElementVM
    {
        public tLDevice LD;
        public tAnyLN LN;

        public IECElementVM(tLDevice ld, tAnyLN ln, tUnNaming element, IECElementGroupVM group, string id = "") : base(element, group, id)
        {
            LD = ld;
            LN = ln;
        }

        /// <summary>
        /// The text combines three model values, e.g. inst "LD1", LN desc "Prot" and element desc
        /// "GOOSE Output 1" give "LD1: Prot - GOOSE Output 1"; lowercase desc is read on the
        /// element here.
        /// </summary>
        public override string Desc => LD.inst + ": " + LN.desc + " - " + ((dynamic)Element).desc;
    }

    public class AccessPointVM : IECComplexAttribVM
    {
        public tAccessPoint Model { get; protected set; }
        /// <summary>
        /// Captured at construction so ConfigFinished can detect a rename.
        /// </summary>
        string oldAPName;
        public AccessPointVM(tAccessPoint ap) : base("Access Point", true)
        {
            Model = ap;

            oldAPName = ap.name;

            // The name must start with a letter, followed by letters, digits or underscores.
            CheckValue checkInst = val => CheckString(val, @"[A-Za-z][0-9A-Za-z_]*");

            Children.Add(new IECAttributeVM("inst", () => Model.name, val => Model.name = val.ToString(), checkInst, 32));
        }

		public override void ConfigFinished()
		{
			if(oldAPName != Model.name)
            {
                var iedNode = MainViewModel.IED;
                // The connected AP is looked up under the first IED of RelatedSCL by its old name
                // and renamed, so the communication entry still points to this access point.
                var conAP = iedNode.SCL.GetConnectedAP(iedNode.RelatedSCL.IED[0].name).FirstOrDefault(ap => ap.apName == oldAPName);
                if (conAP != null)
                    conAP.apName = Model.name;
            }
		}

	}

    public class LDeviceVM : IECComplexAttribVM
    {        
        public tLDevice Model { get; protected set; }

        public IECDynamicModel.ViewModels.AccessPointVM ParentAP { get; protected set; }

        IECDynamicModel.ViewModels.LDeviceVM lDeviceVM;

        SCL scl;
        string oldLDevInst;
        string oldLDevLdName;

        /// <summary>
        /// Attribute edits go through the dynamic model's LDeviceVM properties, not directly to the
        /// tLDevice.
        /// </summary>
        public LDeviceVM(IECDynamicModel.ViewModels.LDeviceVM lDeviceVM) : base("Logical Device", true)
        {
            Model = lDeviceVM.Model;
            this.lDeviceVM = lDeviceVM;
            ParentAP = lDeviceVM.Parent as IECDynamicModel.ViewModels.AccessPointVM;

            oldLDevInst = Model.inst;
            oldLDevLdName = Model.ldName;

            // The SCL used by CheckInst and CheckName for uniqueness checks.
            scl = lDeviceVM.ParentIED.targetIED.RelatedSCL;

            CheckValue checkInst = val => CheckInst(val.ToString());
            CheckValue checkName = val => CheckName(val.ToString());

            Children.Add(new IECAttributeVM("inst", () => lDeviceVM.Inst, val => lDeviceVM.Inst = val.ToString(), checkInst, 64));
            Children.Add(new IECAttributeVM("ldName", () => lDeviceVM.LDName ?? "", val => lDeviceVM.LDName = val.ToString(), checkName, 64));
            Children.Add(new IECAttributeVM("desc", () => lDeviceVM.Model.desc ?? "", val => lDeviceVM.Desc = val.ToString(), null, 255));
        }

        List<LNodeVM> lNodes = new List<LNodeVM>();

        public IList<LNodeVM> LNodes => lNodes;

        /// <summary>
        /// Builds one LN view model per logical node, with the type chosen by usage; Goose and
        /// SampledVal share the same type. The other constructor leaves LNodes empty.
        /// </summary>
        public LDeviceVM(tLDevice lDevice, LNodeUsages usage = LNodeUsages.Default) : base("Logical Device", true)
        {
            Model = lDevice;
            Desc = lDevice.inst;

            switch (usage)
            {
                case LNodeUsages.Goose:
                case LNodeUsages.SampledVal:
                    lDevice.GetAllLNodes().ForEach(ln => lNodes.Add(new LNodeVMGooseIn(ln, this, usage)));
                    break;
                case LNodeUsages.Internal:                
                    lDevice.GetAllLNodes().ForEach(ln => lNodes.Add(new LNodeInternalVM(ln, this)));
                    break;
                case LNodeUsages.Default:                
                    lDevice.GetAllLNodes().ForEach(ln => lNodes.Add(new LNodeVM(ln, this)));
                    break;
            }
        }

		/// <summary>
		/// Folds the LN states in order: null states keep the previous result and the first false
		/// stops the loop. [null, true, false] gives false, [true, null] gives true, and all null
		/// or no LNs gives null.
		/// </summary>
		public bool? IsComplete
        {
            get
            {
                bool? isComplete = null;

                foreach (var lnVM in lNodes)
                {
                    isComplete = lnVM.IsComplete ?? isComplete;
                    if (isComplete == false)
                        break;
                }

                return isComplete;
            }
        }

        public new void UpdateIsComplete()
        {            
            OnPropertyChanged("IsComplete");
        }
		
		/// <summary>
		/// Uniqueness is checked only against the logical devices of the first IED in scl. Unlike
		/// ldName, an instance may start with a digit.
		/// </summary>
		public bool CheckInst(string value)
        {
            bool noConflicts = !scl.IED[0].GetAllLDevices()
					.Any(ld => ld.inst == value);
                        
            if (noConflicts)
                return CheckString(value, @"[A-Za-z0-9][0-9A-Za-z_]*");
            else
                ThrowError("AlreadyInUse", value);

            return false;
        }

        /// <summary>
        /// An empty ldName is accepted. A non-empty one must be unique across the logical devices
        /// of all IEDs in scl.
        /// </summary>
        public bool CheckName(string value)
        {
            if (string.IsNullOrEmpty(value))
                return true;

            bool noConflicts = !scl.IED.SelectMany(ied => ied.GetAllLDevices())
                    .Any(ld => ld.ldName == value);

            if (noConflicts)
                return CheckString(value, @"[A-Za-z][0-9A-Za-z_]*");
            else
                ThrowError("AlreadyInUse", value);

            return false;
        }

		/// <summary>
		/// Compares with the values captured at construction. ChangeInst receives the old instance
		/// so references that still hold it can be found.
		/// </summary>
		public override void ConfigFinished()
		{
            if(oldLDevInst != Model.inst)
            {
                Model.ChangeInst(oldLDevInst, MainViewModel.IED);
            }
            if(oldLDevLdName != Model.ldName)
            {
                Model.ChangeName(MainViewModel.IED);
            }
        }
		
	}

    public class LNodeVM : IECDataViewModel
    {
        public static readonly string[] AllowedResources = new[] { "00", "04", "08", "0C" };

        public LDeviceVM ParentLD;

        public LNodeVM(tAnyLN lNode, LDeviceVM parentLD)
        {
            Model = lNode;
            ParentLD = parentLD;
            Desc = lNode.GetPrefixlnClassInst() + " - " + lNode.desc;
        }

		public tAnyLN Model { get; private set; }

        /// <summary>
        /// Null means this LN has no completeness state and is skipped by LDeviceVM.IsComplete;
        /// subclasses can override it.
        /// </summary>
        public virtual bool? IsComplete => null;

        /// <summary>
        /// The parent is notified after the LN so that its aggregate is read again with the new LN
        /// state.
        /// </summary>
        public new void UpdateIsComplete()
        {
            OnPropertyChanged("IsComplete");
            ParentLD.UpdateIsComplete();
        }

		/// <summary>
		/// With onlyRelatedData the ExtRef stays in the LN and only its related data is removed;
		/// otherwise the ExtRef itself is removed. In both cases the completeness state is
		/// refreshed.
		/// </summary>
		internal void RemoveExtRefsFromSCL(tExtRef extRef, bool onlyRelatedData = false)
		{
            if (onlyRelatedData)
                extRef.RemoveExtRefRelatedData(MainViewModel.IED.RelatedSCL);
            else
                Model.RemoveExtRef(extRef, MainViewModel.IED.RelatedSCL);

            UpdateIsComplete();
		}
	}

}
