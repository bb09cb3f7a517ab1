/*
 * Wraps one logical device of the CID, holding a view model for LN0 and for each further logical
 * node. It also links the device's ISEs and ISMs to commands already stored in the ICF. The
 * constructor builds the nodes, derives the list of nodes with ISEs or ISMs, then calls
 * SetEquivalentISEandISMInICF. That method reaches the ICF through MandosRsGrp and LDeviceInICF,
 * and this chain depends on the parent IEDVM having set TargetIED61850RefGrp. LDeviceInICF finds
 * or creates the matching reference group on a read and caches it. Selected nodes live in
 * SelectedLNodes and are reset by ClearSelected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.ModelsCID;
using System.Collections.ObjectModel;
using static Cymemex.Common.ICFDataManager.Models.OnTrigger;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.ExtensionMethods;

namespace CIDImporter.ViewModels
{
    public class LDeviceVM : CustomViewModelBase<tLDevice>
    {
        private tLDevice model;
        private readonly List<LNodeVM> lNodesWithISE;

        public LDeviceVM(tLDevice lDevice, IEDVM iedVM)
        {
            this.model = lDevice;
            this.ParentIED = iedVM;

            this.IsExpanded = true;

            // LN0 is always the first node. Further LNs are optional in the CID, hence the null
            // check.
            lNodes.Add(new LNodeVM(lDevice.LN0, this));

            if (lDevice.LN != null)
            {
                lNodes.AddRange(lDevice.LN.Select(ln => new LNodeVM(ln, this)));
            }

            // An XPath-style selector: for example, inst "CTRL" gives LDevice[@inst='CTRL'].
            this.SCLPath = "LDevice[@inst='" + lDevice.inst + "']";

            // Computed once here, with nodes sorted by Desc using DescComparer, so later reads see
            // this fixed list.
            this.lNodesWithISE = lNodes.Where(ln => ln.ISEandISMs.Any()).OrderBy(ln => ln.Desc, CustomViewModelBase<tLDevice>.DescComparer).ToList();

            SetEquivalentISEandISMInICF();
        }

        #region Queries

        List<LNodeVM> lNodes = new List<LNodeVM>();
        public IEnumerable<LNodeVM> LNodes
        {
            get { return lNodes; }
        }

        public IEnumerable<LNodeVM> LNodesWithRCB
        {
            // Unlike LNodesWithISE, this is filtered and sorted again on every read.
            get { return lNodes.Where(ln => ln.HasAnyRCB).OrderBy(ln => ln.Desc, CustomViewModelBase<tLDevice>.DescComparer); }
        }

        /// <summary>
        /// Nodos logicos que contengan ISEs o ISMs instanciables.
        /// </summary>
        public IList<LNodeVM> LNodesWithISE
        {
            get { return this.lNodesWithISE; }
        }

        ObservableCollection<LNodeVM> selectedLNodes = new ObservableCollection<LNodeVM>();
        public ObservableCollection<LNodeVM> SelectedLNodes
        {
            get { return this.selectedLNodes; }
        }

        #endregion

        public override tLDevice Model
        {
            get { return (model); }
        }

        public string SCLPath { get; private set; }

        public string Name
        {
            // Plain concatenation: for example, ldName "IED1" and inst "CTRL" give "IED1CTRL".
            // This value is the key matched against NameDispositivoLogico in the ICF.
            get { return (Model.ldName + Model.inst); }
        }

        public string Desc
        {
            get { return (Model.desc ?? Model.inst); }
        }

        public RsGroup MandosRsGrp
        {
            get
            {
                if (LDeviceInICF != null)
                {
                    // Both Single calls throw unless the ICF device has exactly one resource group
                    // holding exactly one group named MandosGrp.
                    return LDeviceInICF.ResourceGroups.Single().Groups.Single(rsGrp => rsGrp.Name == "MandosGrp");

                }
                // Reached when LDeviceInICF is null, for instance when the parent IED has no ICF
                // reference group.
                return null;
            }
        }

        /// <summary>
        /// Deselects all of the LNodeVMs of this LDeviceVM
        /// </summary>
        public void ClearSelected()
        {
            // For each selected node, the items of its selectable DOs are cleared before the DO
            // list itself.
            this.SelectedLNodes.ForEach(ln =>
                {
                    ln.SelectableDOs.ForEach(doi => doi.SelectableItems.Clear());
                    ln.SelectableDOs.Clear();
                });

            this.SelectedLNodes.Clear();
        }

        // References of equivalences (in IED but not in ICF)
        public IList<Item> CmdsMissingInCID;
        public IList<Item> CmdsInICF = new List<Item>();

        private ReferenceGroup ldeviceInICF;

        public ReferenceGroup LDeviceInICF
        {
            get
            {
                var iedInICF = this.ParentIED.TargetIED61850RefGrp;
                // The lookup runs only while nothing is cached. If the parent IED has no reference
                // group, null is returned and the lookup is retried on the next read.
                if (ldeviceInICF == null && iedInICF != null)
                {
                    // Matches on the group name plus the NameDispositivoLogico feature. Single
                    // throws for a candidate group that has this feature zero times or more than
                    // once.
                    ldeviceInICF = iedInICF.ReferenceGroups.SingleOrDefault(rfGrp =>
                        (rfGrp.Name == "DispositivosLogicosRefGrp" && rfGrp.Features.Attributes.Single(at => at.Name == "NameDispositivoLogico").Value.ToString() == this.Name)
                    );

                    if (ldeviceInICF == null)
                    {
                        // When nothing matches, a new tDispositivosLogicosRefGrp is added under
                        // the IED group with both id and NameDispositivoLogico set to Name.
                        // Reading this property can therefore change the ICF data.
                        List<AttribInfo> featuresAtInfo = new List<AttribInfo>();
                        List<AttribInfo> resGrpsAtInfo = new List<AttribInfo>();
                        featuresAtInfo.Add(new AttribInfo("#./Features/Attrib[@name='NameDispositivoLogico']#", Name));
                        resGrpsAtInfo.Add(new AttribInfo("id", Name));

                        ldeviceInICF = DataOperators.AddDataUnit(iedInICF, "tDispositivosLogicosRefGrp", resGrpsAtInfo, featuresAtInfo) as ReferenceGroup;
                    }
                    
                }
                return ldeviceInICF;
            }
        }

        List<LNodeVM> _ciloLnodes;
        public List<LNodeVM> CiloLnodes
        {
            get { return _ciloLnodes; }
            set
            {
                _ciloLnodes = value;
                // IsThereAnyCiloNode is derived from CiloLnodes, so both changes are announced.
                base.OnPropertyChanged("CiloLnodes");
                base.OnPropertyChanged("IsThereAnyCiloNode");
            }
        }

        /// <summary>
        /// Check if any LNode in LD is a CILO
        /// </summary>
        public bool IsThereAnyCiloNode
        {
            get { return CiloLnodes.AnyAndNotNull(); }
        }

        #region Helpers

        private void SetEquivalentISEandISMInICF()
        {
            var iseMandoRsGrp = MandosRsGrp;
            // Without an ICF commands group, CmdsMissingInCID stays null and no ISE or ISM is
            // preselected.
            if (iseMandoRsGrp == null)
                return;

            // Starts with every ICF command, and each match below is removed. For example, 3 ICF
            // commands of which 2 match FCDA paths leave 1 missing.
            CmdsMissingInCID = new List<Item>(iseMandoRsGrp.Items.ToList());
            foreach (var iseism in LNodesWithISE.SelectMany(lnode => lnode.ISEandISMs))
            {
                // Matches the MandoName attribute against the node-derived FCDAPath.
                // SingleOrDefault throws if two commands share a path.
                var itemInICF = iseMandoRsGrp.Items.SingleOrDefault(it => it.GetAttribByName("MandoName")._value == iseism.FCDAPath);
                if (itemInICF != null)
                {
                    // A matched ISE or ISM is preselected and keeps a reference to its ICF
                    // command.
                    iseism.IsSelected = true;
                    iseism.ISEorISMInICF = itemInICF;
                    CmdsMissingInCID.Remove(itemInICF);
                }
            }
        }
        #endregion
    }
}
