/*
 * Builds the editable tree for one data object instance whose configuration attributes are edited
 * in the CF grid. The constructor takes the object's IEC path, a read-only path entry and its
 * description, then the attribute set for the CF type; a status-only command gets nothing beyond
 * those two. It reads the current logical device and node from the owning CFVM, so it must be
 * built while that cursor points at the node holding the object. Once all children exist, every
 * attribute in the tree is subscribed, so an edit marks the node for a revision update.
 */
using GongSolutions.Wpf.DragDrop;
using System.Linq;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using static Cymemex.Common.ICFDataManager.Models.ExtMethodsForComplexAttribs;
using static Cymemex.Common.ICFDataManager.Models.ExtMethodsForDataunit;
using Cymemex.Common.ICFDataManager.ModelsCID;
using static Cymemex.Common.ICFDataManager.ModelsCID.CIDOperators;
using static Cymemex.Common.ICFDataManager.ModelsCID.ExtMthds;
using System;

namespace IECConfig.ViewModels
{
    public class CFDOVM : IECItemVM
    {
        public ushort Order { get; set; }
        
        /// <summary>
        /// Built once in the constructor, for example with device inst "LD0", node part "XCBR1" and
        /// object "Pos" it is "LD0/XCBR1.Pos"; a sub-object passes its parent name with a trailing
        /// dot, giving "LD0/XCBR1.Pos.sub".
        /// </summary>
        private readonly string PathDO;
        private readonly CFVM Parent;
        /// <summary>
        /// Captured at construction because CFVM moves CurrentLN on to other nodes while it keeps
        /// loading.
        /// </summary>
        private tAnyLN parentLN;

        public readonly tDOI Model;
        public CFDeadBandRangesConfigVM CFDeadBandRanges;
        /// <summary>
        /// True only when the command path finds ctlModel to be status-only; CFVM then leaves this
        /// object out of its list.
        /// </summary>
        public bool CtlModelStatusOnlyValue = false;

        public CFDOVM(CFVM CF, tDOI doi, tDOType doType, CIDOperators.CFType cfType, string meaType, string parentName = "")
        {
            DOType = doType;
            Model = doi;
            Parent = CF;
            parentLN = CF.CurrentLN;
            // Order is post-incremented for each child, so ShowOrder runs 1 for the path, 2 for
            // the description and from 3 on for the type-specific entries; CFVM groups rows across
            // objects by these numbers.
            Order = 1;
            PathDO = CF.CurrentLD.inst + "/" + parentLN.GetPrefixlnClassInst() + "." + parentName + Model.name;
            Children.Add(new IECAttributeVM("pathIEC", () => PathDO) { ShowOrder = Order++, IsShowData = true });

            AddAttribute(Model, "Description", "d", Order++);
            switch (cfType)
            {
                case CIDOperators.CFType.CFCommand:
                    AddAttributesCommand();
                    break;
                case CIDOperators.CFType.CFCommandAnalog:
                    AddAttributesAnalog();
                    break;
                case CIDOperators.CFType.CFCalculate:
                    AddAttributesEnergy();
                    break;
            }

            // Runs after every child has been added, so attributes inside complex children are
            // also subscribed.
            WatchValueChanges(this);
        }
        /// <summary>
        /// Recurses into any child that is not an attribute and hooks only the leaf attributes.
        /// </summary>
        private void WatchValueChanges(IECDataViewModel element)
        {
            foreach(var child in element.Children)
            {
                if(child is IECAttributeVM at)
                {
                    at.ValueChanged += UpdatevalRev;
                }
                else
                {
                    WatchValueChanges(child);
                }
            }
        }
        /// <summary>
        /// Only a modified attribute raises the node's revision flag; the flag is never cleared
        /// here.
        /// </summary>
        private void UpdatevalRev(IECAttributeVM at)
        {
            if (at.IsModified)
            {
                parentLN.ValRevUpdate = true;
            }
        }
        void AddAttributesCommand()
        {
            // A status-only ctlModel stops here, so such an object keeps only its path and
            // description.
            CtlModelStatusOnlyValue = CheckAddCFCommand("ctlModel");
            if (CtlModelStatusOnlyValue) { return; }

            AddAttribute(Model, "ControlMode", "ctlModel", Order++);
            AddAttribute(Model, "Select Before Operate Timeout (s)", "sboTimeout", Order++, 1000);
            AddAttribute(Model, "Command Failure Time", "operTimeout", Order++, 1000);
            AddAttribute(Model, "sboClass", "sboClass", Order++);
            Children.Add(new CFSDIPulseConfigVM(this, "pulseConfig", "Value Pulse") { ShowOrder = Order++ });
            AddAttribute(Model, "Multiplier", "units.multiplier", Order++);
            AddAttribute(Model, "SIUnit", "units.SIUnit", Order++);
            AddAttribute(Model, "Minimum Limit (min)", "minVal", Order++);
            AddAttribute(Model, "Maximum Limit (max)", "maxVal", Order++);
            AddAttribute(Model, "stepSize", "stepSize", Order++);
            AddAttribute(Model, "persistent", "persistent", Order++);

            // The deadband value is checked against the limits 100 and 0 before it is accepted.
            CheckValue depChecker = val => CheckLimits(val, 100, 0);
            AddAttribute(Model, "Deadband (%)", "db", Order++, 1000, depChecker);
            Children.Add(new CFSDIScaledConfigVM(this, "sVC", "Value Scale") { ShowOrder = Order++ });
        }

        void AddAttributesAnalog()
        {
            CheckValue depChecker = val => CheckLimits(val, 100, 0);


            // Evaluated once, so the shown value is the one at construction and does not follow
            // later dataset changes.
            var usedinFCDA = UsedInFCDAs();
            Children.Add(new IECAttributeVM("Used in dataset", () => usedinFCDA)
            { BType = "BOOLEAN", ShowOrder = Order++, IsShowData = true });
            Children.Add(CFDeadBandRanges = new CFDeadBandRangesConfigVM(this) { ShowOrder = Order++ });
            Children.Add(new CFSDIScaledConfigVM(this, "sVC", "Value Scale") { ShowOrder = Order++ });
            Children.Add(new CFSDIScaledConfigVM(this, "magSVC", "Value MagScale") { ShowOrder = Order++ });
            Children.Add(new CFSDIScaledConfigVM(this, "angSVC", "Value AngScale") { ShowOrder = Order++ });
            AddAttribute(Model, "smpRate", "smpRate", Order++);
            AddAttribute(Model, "angRef", "angRef", Order++);
            AddAttribute(Model, "phsRef", "phsRef", Order++);
            AddAttribute(Model, "hvRef", "hvRef", Order++);
            // The harmonic and cycle counts use null where the deadband uses 100, keeping 0 as the
            // other limit.
            depChecker = val => CheckLimits(val, null, 0);
            AddAttribute(Model, "numHar", "numHar", Order++, 1, depChecker);
            AddAttribute(Model, "numCyc", "numCyc", Order++, 1, depChecker);
            AddAttribute(Model, "rmsCyc", "rmsCyc", Order++);
            AddAttribute(Model, "evalTm", "evalTm", Order++);
            AddAttribute(Model, "frequency", "frequency", Order++);
        }

        void AddAttributesEnergy()
        {
            AddAttribute(Model, "Multiplier", "units.multiplier", Order++);
            AddAttribute(Model, "SIUnit", "units.SIUnit", Order++);
            AddAttribute(Model, "pulsQty", "pulsQty", Order++);
        }
                

        /// <summary>
        /// Returns true when the first dataset entry under this object's path names the whole
        /// object (no attribute name), null when it names a single attribute, and false when none
        /// matches; only the first match in ListAllFCDAs counts.
        /// </summary>
        public bool? UsedInFCDAs()
        {
            foreach (var Fcda in Parent.ListAllFCDAs)
            {
                if (Fcda.GetIECPathFromFCDA().StartsWith(PathDO))
                {
                    if (string.IsNullOrEmpty(Fcda.daName))//all DO
                    {
                        return true;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Looks up the attribute both in the instance and in the object type. It gives false when
        /// neither exists or the attribute is not ctlModel. Otherwise it is true only for an Enum
        /// whose value (instance first, else type default) is "status-only".
        /// </summary>
        public bool CheckAddCFCommand(string daName)
        {
            tDAI dai = Model.GetDAI(daName);
            tAbstractDataAttribute da = DOType.GetDA(MainViewModel.IED.RelatedSCL.DataTypeTemplates, daName);
            if (dai == null && da == null)
            {
                return false;
            }
            bool statusOnly = false;
            if (da.name == "ctlModel")
            {
                if ((dai.GetValue(0) ?? da.GetValue(0)) == "status-only" && da.bType == "Enum")
                {
                    // An enum type with exactly one value cannot be changed to anything else, so
                    // status-only is certain.
                    if (MainViewModel.IED.RelatedSCL.DataTypeTemplates.GetEnumtype(da.type).EnumVal.Count() == 1)
                    {
                        statusOnly = true;
                    }
                    else
                    {
                        // With more enum values, it counts as status-only when no instance exists
                        // or the value kind (instance, then type, default "Set") is "RO".
                        statusOnly = dai == null || (dai.valKind ?? da.valKind ?? "Set") == "RO";
                    }
                }
            }
            return statusOnly;
        }
    }
}
