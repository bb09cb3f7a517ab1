/*
 * Builds the view-model tree shown for one IED: logical devices, logical nodes, then per-FC groups
 * of data objects and their data attributes. Each constructor builds its children at once from the
 * SCL model, looking types up through the static MainViewModel.SCL and filtering by
 * MainViewModel.AllowedFCs, ModifiedFCs and AllowedCDCsAndDAs, so these statics must be set before
 * an IEDVM is created. Filtering works bottom-up: DAs drop out first, then DOs with nothing
 * allowed below them, and a device drops logical nodes left without DOs or FCs. FCDAPath strings
 * are joined from parent to child.
 */
using System.Collections.Generic;
using System.Linq;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.Infrastructure.IComparers;

namespace SCLDataTree.ViewModels
{
    public class IEDVM : CustomViewModelBase
    {
        public IEDVM(tIED ied)
        {
                  
            Model = ied;
            // One child per logical device, in the order GetAllLDevices returns them; devices are
            // neither sorted nor filtered here.
            LDevices = ied.GetAllLDevices().Select(ld => new LDeviceVM(ld, this)).ToList();
        }
        public IList<LDeviceVM> LDevices { get; private set; }
        public tIED Model { get; private set; }
        public override string FCDAPath { get { return Model.name; } }
    }
    public class LDeviceVM : CustomViewModelBase
    {
        List<LNodeVM> lNodes = new List<LNodeVM>();
        public LDeviceVM(tLDevice lDevice, IEDVM ied)
        {
            Model = lDevice;
            Parent = ied;
            IsExpanded = true;

            // LN0 goes in first and the LN list is added only when present; the list is then
            // filtered and re-sorted, so LN0 keeps no fixed position.
            lNodes.Add(new LNodeVM(lDevice.LN0, this));
            if(lDevice.LN != null)
            {
                lNodes.AddRange(lDevice.LN.Select(ln => new LNodeVM(ln, this)));
            }
            // Keeps only nodes with at least one allowed DO and one FC, then sorts by Desc with a
            // natural comparer, so a node whose Desc starts PTOC2 comes before PTOC10.
            lNodes = lNodes.Where(ln => ln.DOs.Any() && ln.FCs.Any()).OrderBy(node => node.Desc, new NaturalStringComparer()).ToList();
        }
        public IList<LNodeVM> LNodes { get { return lNodes; } }
        public tLDevice Model { get; private set; }
        public override string FCDAPath 
        { 
            get 
            {
                // Only the LD instance, not the IED name, starts the path handed down to the
                // logical nodes.
                return Model.inst;
            }
        }
    }
    public class LNodeVM : CustomViewModelBase
    {
        private readonly string lnClass;
        private readonly string prefix;
        private readonly string inst;

        public LNodeVM(tAnyLN lNode, LDeviceVM parentLD)
        {
            Model = lNode;
            Parent = parentLD;
            IsExpanded = false;

            // LN0 has no prefix, and inst stays null; string concatenation treats the null as
            // empty.
            if(Model is tLN0 LN0)
            {
                lnClass = LN0.lnClass;
                prefix = string.Empty;
                
            }
            else
            {
                var LN = (tLN)Model;
                lnClass = LN.lnClass;
                prefix = LN.prefix;
                inst = LN.inst;  
            }

            // For example, prefix Q0, class XCBR, instance 1 and desc Breaker give "Q0XCBR1 -
            // Breaker"; an LN0 of class LLN0 gives "LLN0 - " followed by its desc.
            Desc = prefix + lnClass + inst + " - " + lNode.desc;

            tLNodeType LNodeType = MainViewModel.SCL.DataTypeTemplates.GetLNodeType(lNode.lnType);
            DOs = LNodeType.DO.Select(d => new DOVM(d, this)).Where(d => d.IsAllowed).ToList();

            // The FC list is the union of FCs reachable in the kept DOs, nested SDOs included, in
            // first-seen order; one FCVM per FC groups the DOs for the tree.
            DistinctFCs = DOs.SelectMany(d => d.DistinctFC).Distinct().ToList();
            FCs = DistinctFCs.Select(fc => new FCVM(fc, this)).ToList();
        }

        public tAnyLN Model { get; private set; }

        public string Desc { get; private set; }

        public IList<DOVM> DOs { get; private set; }

        public IList<FCVM> FCs { get; private set; }
        public IList<tFCEnum> DistinctFCs { get; private set; }
        public override string FCDAPath 
        {
            get
            {
                // Example: LD instance LD0 and node Q0XCBR1 give LD0/Q0XCBR1.
                return Parent.FCDAPath + "/" + Prefix + LNClass + Inst;
            }
        }
        public override string Prefix
        {
            get{ return prefix; }
        }
        public override string LNClass
        {
            get{ return lnClass; }
        }
        public override string Inst
        {
            get{ return inst; }
        }
    }
    public class FCVM : CustomViewModelBase
    {
        public FCVM(tFCEnum tFCEnum, LNodeVM parent)
        {
            FCName = tFCEnum.ToString();
            // FilteredDOs is a deferred query: each enumeration re-filters parent.DOs and builds
            // new FilteredDOVM objects, sorted naturally by DO name.
            FilteredDOs = parent.DOs.Where(d => d.DistinctFC.Contains(tFCEnum)).Select(d => new FilteredDOVM(d, tFCEnum)).OrderBy(fo => fo.DOName, new NaturalStringComparer());
        }
        public string FCName { get; private set; }
        public IEnumerable<FilteredDOVM> FilteredDOs { get; private set; }
        public override string FCDAPath { get { return null; } }
    }
    public class FilteredDOVM : CustomViewModelBase, IFCDA
    {
        /// <summary>
        /// Parent is the DO's own parent, not the FCVM, so paths and names come from the DO chain.
        /// </summary>
        public FilteredDOVM(DOVM dovm, tFCEnum tFCEnum)
        {
            DOVM = dovm;
            Parent = dovm.Parent;
            FC = tFCEnum;
            // Sub-DOs are kept only if some DA under them, at any depth, has this FC.
            FilteredDOs = DOVM.DOs.Where(d => d.DistinctFC.Contains(tFCEnum)).Select(d => new FilteredDOVM(d, tFCEnum)).ToList();      
        }
        public DOVM DOVM { get; private set; }
        public tFCEnum FC { get; private set; }
        public IList<DAVM> FilteredDAs { get { return DOVM.DAs.Where(da => da.FC == FC).ToList(); } }
        public IList<FilteredDOVM> FilteredDOs { get; private set; }
        public override string FCDAPath { get { return DOVM.FCDAPath; } }
        public override string DOName { get { return DOVM.DOName; } }
        public string Description 
        { 
            get 
            {
                return DOVM.GetParent<IEDVM>().Model.FCDADescription(LDInst, LNClass, Prefix, Inst, DOName, DAName);
            } 
        }
    }
    public class DOVM : CustomViewModelBase
    {
        public bool allowed;

        // Constructors
        public DOVM(tDO doModel, LNodeVM parent) : this(doModel.name, doModel.type, parent)
        { }

        public DOVM(tSDO doModel, DOVM parent) : this(doModel.name, doModel.type, parent)
        {}

        /// <summary>
        /// Shared by both public constructors; a DO and an SDO differ only in their parent type.
        /// </summary>
        private DOVM(string name, string type, CustomViewModelBase parent)
        {
            Name = name;
            Type = type;
            Parent = parent;
            
            DOType = MainViewModel.SCL.DataTypeTemplates.GetDOType(Type);

            // With no CDC filter every DO type is allowed; otherwise its cdc must be a key of
            // AllowedCDCsAndDAs.
            allowed = MainViewModel.AllowedCDCsAndDAs == null || MainViewModel.AllowedCDCsAndDAs.Keys.Contains(DOType.cdc);

            IEnumerable<tSDO> SDOs = DOType.Items.OfType<tSDO>();
            IEnumerable<tDA> allDAsInDO = DOType.Items.OfType<tDA>();

            // Sub-DOs are built whatever this DO's own flag is, so a disallowed DO can still hold
            // allowed SDOs.
            DOs = SDOs.Select(sdo => new DOVM(sdo, this)).ToList();
            DAs = new List<DAVM>();
            if (allowed)
            {
                foreach (tDA da in allDAsInDO)
                {
                    // ModifiedFCs can remap a DA's FC before the allowed-FC check: an entry
                    // mapping ST to MX makes an ST attribute count and display as MX.
                    tFCEnum fc = (MainViewModel.ModifiedFCs != null && MainViewModel.ModifiedFCs.ContainsKey(da.fc))? MainViewModel.ModifiedFCs[da.fc] : da.fc;
                    if (MainViewModel.AllowedFCs.Contains(fc))
                    {
                        // The allowed DA names come from this CDC's entry, or null when no CDC
                        // filter is set, which lets every DA name through; the key lookup is
                        // reached only after allowed has confirmed the key.
                        DAVM dav = new DAVM(da, fc, this, MainViewModel.AllowedCDCsAndDAs?[DOType.cdc]);
                        if (dav.IsAllowed)
                        {
                            DAs.Add(dav);
                        }
                    }
                }
            }
            // Deferred query over this DO's DAs and those of all nested SDOs, read again on each
            // enumeration.
            DistinctFC = ContainedDAs.Select(da => da.FC).Distinct();
        }

        public bool IsAllowed
        {
            get
            {
                // A DO whose CDC is not allowed still counts if any SDO is allowed; its DAs list
                // is empty in that case, so the final check returns false.
                if(allowed == false)
                {
                    if (!DOs.Any(d => d.IsAllowed))
                    {
                        return DAs.Any(d => d.IsAllowed);
                    }
                }
                return true;
            }
        }

        public IList<DAVM> DAs { get; private set; }
        public IList<DOVM> DOs { get; private set; }
        public IEnumerable<DAVM> ContainedDAs { get { return DAs.Concat(DOs.SelectMany(d => d.ContainedDAs)); } }
        public IEnumerable<tFCEnum> DistinctFC { get; private set; }
        public tDOType DOType { get; private set; }
        public string Name { get; private set; }
        public string Type { get; private set; }
        public string Description { get; set; }
        public override string FCDAPath
        {
            get
            {
                // Example: LD0/Q0XCBR1 plus DO Pos gives LD0/Q0XCBR1.Pos; each SDO adds another
                // dot segment.
                return Parent.FCDAPath + "." + Name;
            }
        }
        public override string DOName
        {
            get
            {
                // Nested SDO names are joined with dots, e.g. A.phsA; a top-level DO returns its
                // own name.
                if(Parent is DOVM)
                {
                    return Parent.DOName + "." + Name;
                }
                return Name;
            }
        }
        public override string DAName
        {
            get{ return string.Empty;} 
        }
    }
    public class DAVM : CustomViewModelBase, IFCDA
    {
        private bool allowed;

        public DAVM(tDA tDA, tFCEnum fc, DOVM parentDOVM, string[] allowedDAs)
        {
            Model = tDA;
            FC = fc;
            Parent = parentDOVM;
            // A null list allows every name; otherwise the DA name must equal an entry exactly,
            // case-sensitively.
            allowed = allowedDAs == null || allowedDAs.Any(p => Model.name.Equals(p));

            if (CIDOperators.ComplexDAbTypes.Contains(tDA.bType))
            {
                // Single throws when no DAType, or more than one, has this id; the BDAs get the
                // same allowed-name list, so a struct DA can show through a listed member.
                var DAType = MainViewModel.SCL.DataTypeTemplates.DAType.Single(dat => dat.id == tDA.type);
                BDAs = DAType.BDA.Select(bda => new BDAVM(bda, this, allowedDAs)).ToList();
            }
        }
        public tDA Model { get; private set; }

        public bool IsAllowed
        {
            get
            {
                if(allowed == false)
                {
                    // for nested DAs
                    if(BDAs != null)
                    {
                        return BDAs.Any(d => d.IsAllowed);
                    }
                    return false;
                }
                return true;
            }
        }
        public override string FCDAPath
        {
            get
            {
                // Example: LD0/Q0XCBR1.Pos plus stVal gives LD0/Q0XCBR1.Pos.stVal.
                return Parent.FCDAPath + "." + Model.name;
            }
        }
        public tFCEnum FC { get; private set; }
        public string Description { get; private set; }

        public override string DOName{ get { return Parent.DOName; } }
        public override string DAName{ get { return Model.name; } }
        public IList<BDAVM> BDAs { get; private set; }
    }
}
