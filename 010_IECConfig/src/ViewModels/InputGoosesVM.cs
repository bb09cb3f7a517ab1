/*
 * Builds the view models that let a user bind GOOSE and Sampled Value subscriptions (SCL ExtRef
 * entries) of a logical node to publisher data and to internal device resources. InputGoosesMainVM
 * picks a static factory for the service type. InputGoosesVM then uses that factory to wrap each
 * ExtRef of its node that is not a quality entry, paired with its quality ExtRef, in an
 * InputGooseVM or InputSampledValueVM row. Each row exposes an attribute tree: Publisher items
 * accept dragged publisher FCDAs and write ExtRefs into the SCL, while InternalResources accepts
 * dragged resources and encodes them into an intAddr string. Quality ExtRefs are recognised by an
 * intAddr ending in ';', a convention kept both when rows are loaded and when addresses are
 * rebuilt.
 */
using IECConfig.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.ModelsCID;
using GooseInTree.ViewModels;
using GongSolutions.Wpf.DragDrop;
using Cymemex.Common.ICFDataManager;
using System.Windows;
using Cymemex.Common.Infrastructure.ExtensionMethods;

namespace IECConfig.ViewModels
{
    /// <summary>
    /// Root view model for a subscription page; it lists the logical devices of the first IED in
    /// the related SCL and chooses which row type later loads will create.
    /// </summary>
    public class InputGoosesMainVM : BaseSubscriptionMainVM
    {
        /// <summary>
        /// Static, so the factory chosen by the most recently constructed main view model is the
        /// one every InputGoosesVM.LoadInputGooses call uses; it is null until a main view model
        /// with a Goose or SampledVal usage has been constructed.
        /// </summary>
        public static CreateSubscriptionDelegate CreateSubscription;
        public InputGoosesMainVM(IED ied, LNodeUsages lnodeUsage) : base(ied)
        {
            // Usages other than Goose and SampledVal leave the previously chosen factory in place.
            switch (lnodeUsage)
            {
                case LNodeUsages.Goose:
                    CreateSubscription = CreateGOOSE;
                    break;
                case LNodeUsages.SampledVal:
                    CreateSubscription = CreateSMV;
                    break;
            }
            LDevices = ied.RelatedSCL.IED[0].GetAllLDevices().Select(ld => new LDeviceVM(ld, lnodeUsage)).ToList();
        }

        /// <summary>
        /// Factories matching CreateSubscriptionDelegate, taking the container, the status ExtRef
        /// and the quality ExtRef.
        /// </summary>
        private static CreateSubscriptionDelegate CreateGOOSE = (iG, ext, extQ) => new InputGooseVM(iG, ext, extQ);
        private static CreateSubscriptionDelegate CreateSMV = (iG, ext, extQ) => new InputSampledValueVM(iG, ext, extQ);
    }

    /// <summary>
    /// Holds the subscription rows of one GOOSE-in logical node, filled from the node's ExtRefs at
    /// construction.
    /// </summary>
    public class InputGoosesVM : BaseSubscriptionContainerVM
    {
        public InputGoosesVM(LNodeVMGooseIn ln) : base(ln)
        {
            LoadInputGooses(ln.ServiceType);
            // The placeholder row follows the node's service type: a GOOSE row for GOOSE,
            // otherwise an SV row.
            Dummy = ln.ServiceType == tServiceType.GOOSE ? gooseDummy : svDummy;
        }

        private Dummy gooseDummy = new Dummy(new InputGooseVM(null, null, null), null);
        private Dummy svDummy = new Dummy(new InputSampledValueVM(null, null, null), null);

        


        internal void LoadInputGooses(tServiceType serviceType)
        {
            var extRefs = MainViewModel.IED.RelatedSCL.GetAllExtRefs().ToList();
            if (LNode?.Model.Inputs != null)
            {
                // Only ExtRefs of the requested service type take part, both as rows and as
                // candidates when pairing qualities.
                List<tExtRef> lnodeExtrefs = LNode.Model.Inputs.ExtRef.Where(ext => ext.serviceType == serviceType).ToList();
                // Quality entries are skipped as rows: those whose daName is 'q' and those whose
                // intAddr ends in ';', the suffix that InternalResources.UpdateIntAddr and the
                // ExtRefQDescription setters give quality addresses. An ExtRef with a null intAddr
                // still becomes a row; e.g. an ExtRef with intAddr 'DI01,n' is kept and one with
                // 'DI01;' is skipped.
                foreach (tExtRef iED in lnodeExtrefs.Where(extref => extref.daName != "q" && (extref.intAddr == null || !extref.intAddr.EndsWith(";"))))
                {
                    tExtRef qualExtRef = null;
                    // With the custom internal address option the quality partner is found by the
                    // custom matching rule, otherwise by the standard one.
                    if (ApplicationOptionsManager.Options.DinOpts.CustomGoooseIntAddr)
                    {
                        qualExtRef = iED.FindQualityCustom(lnodeExtrefs);
                    }
                    else
                    {
                        qualExtRef = iED.FindQuality(lnodeExtrefs);
                    }
                    // The row type comes from the static factory set by InputGoosesMainVM.
                    Items.Add(InputGoosesMainVM.CreateSubscription(this, iED, qualExtRef));
                }
            }
        }
    }

    /// <summary>
    /// One GOOSE subscription row: a status ExtRef, an optional quality ExtRef and their internal
    /// resources, shown as an attribute tree.
    /// </summary>
    public class InputGooseVM : BaseSubscriptionVM
    {
        public LNodeVMGooseIn LNode => Parent.LNode as LNodeVMGooseIn;

        /// <summary>
        /// Reads and writes the status ExtRef's desc, showing an empty string when no ExtRef is
        /// bound.
        /// </summary>
        public override string ExtRefDescription
        {
            get
            {
                if (ExtRef != null)
                {
                    return ExtRef.desc;
                }
                return "";
            }

            set
            {
                if (ExtRef != null)
                {
                    ExtRef.desc = value;
                }

                // Completeness of the node is recomputed even when there was no ExtRef to write.
                Parent.LNode.UpdateIsComplete();
            }
        }


        public override string ExtRefQDescription
        {
            get
            {
                if (ExtRefQ != null)
                {
                    return ExtRefQ.desc;
                }
                return "";
            }

            set
            {

                // Giving a description to a missing quality creates the quality ExtRef in the SCL
                // with the status intAddr plus ';' (e.g. 'DI01,n' becomes 'DI01,n;'), so it is
                // skipped as a row on the next load; this needs ExtRef to be set.
                if (ExtRefQ == null)
                {
                    ExtRefQ = LNode.AddExtRefToSCL(ExtRef.intAddr + ";");
                }

                ExtRefQ.desc = value;
                Parent.LNode.UpdateIsComplete();
            }
        }

        public InputGooseVM(BaseSubscriptionContainerVM inputGooses, tExtRef extRef, tExtRef extRefQ = null) : base(inputGooses, extRef, extRefQ, false, ApplicationOptionsManager.Options.DinOpts.CustomGoooseIntAddr)
        {
            // Publisher data groups the control block reference with two drop targets, one for the
            // status and one for the quality attribute.
            var publisherData = new IECComplexAttribVM("PublisherData", true);
            publisherData.Children.Add(new IECAttributeVM("GoCBRef", () => ControlBlockReference));
            publisherData.Children.Add(new Publisher("PublisherAssociatedStatus", this, () => PublisherData(false)));
            publisherData.Children.Add(new Publisher("PublisherAssociatedQuality", this, () => PublisherData(true), isQuality: true));

            Children.Add(publisherData);
            Children.Add(internalResources);


            Children.Add(new IECAttributeVM("ExtRefDescription", () => ExtRefDescription, val => ExtRefDescription = val.ToString()));
            Children.Add(new IECAttributeVM("ExtRefQDescription", () => ExtRefQDescription, val => ExtRefQDescription = val.ToString()));
            // The pLN, pDO and pDA enum attributes are created only for SCL files that pass
            // IsVersion2r2; otherwise the three attribute properties stay null.
            if (MainViewModel.IED.RelatedSCL.IsVersion2r2())
            {
                pLNAttrib = new PublisherVersion21("pLN", this, () => pLN, val => pLN = val.ToString());
                Children.Add(pLNAttrib);
                pDOAttrib = new PublisherVersion21("pDO", this, () => pDO, val => pDO = val.ToString());
                Children.Add(pDOAttrib);
                pDAAttrib = new PublisherVersion21("pDA", this, () => pDA, val => pDA = val.ToString());
                Children.Add(pDAAttrib);
            }
            // For a bound, non-late-bind ExtRef, the publisher IED is looked up by name and the
            // referenced data attribute's bType is handed to the internal resources, which shows
            // or hides their options; if no attribute is found, BType becomes null.
            if (extRef != null && !IsLateBind)
            {
                SCL sCL = MainViewModel.IED.RelatedSCL;
                tIED pub = sCL.IED.SingleOrDefault(ied => ied.name == extRef.iedName);
                var lnClass = extRef.GetDAFromExtref(pub, sCL.DataTypeTemplates);
                internalResources.BType = lnClass?.bType;
            }
        }

        /// <summary>
        /// Each setter writes the status ExtRef first and mirrors the value onto the quality ExtRef
        /// when present, so both point at the same publisher path.
        /// </summary>
        public string pLN
        {
            get { return ExtRef.pLN; }
            set
            {
                ExtRef.pLN = value;
                // After pLN changes, the pDO options are rebuilt and pDO and pDA are reset to
                // empty through their setters, so a DO or DA chosen under the previous LN is not
                // kept; pDO's setter also rebuilds the pDA options.
                pDOAttrib.PossibleValues = PossibleValues("pDO");
                pDO = String.Empty;
                pDOAttrib.UpdateValue();
                pDA = String.Empty;
                pDAAttrib.UpdateValue();

                if (ExtRefQ != null)
                {
                    ExtRefQ.pLN = value;
                }
            }
        }
        public string pDO
        {
            get { return ExtRef.pDO; }
            set
            {
                ExtRef.pDO = value;
                // Changing pDO rebuilds the pDA options and empties pDA the same way.
                pDAAttrib.PossibleValues = PossibleValues("pDA");
                pDA = String.Empty;
                pDAAttrib.UpdateValue();
                if (ExtRefQ != null)
                {
                    ExtRefQ.pDO = value;
                }
            }
        }
        public string pDA
        {
            get { return ExtRef.pDA; }
            set
            {
                ExtRef.pDA = value;
                if (ExtRefQ != null)
                {
                    ExtRefQ.pDA = value;
                }
            }
        }

        public string pServT { get; }
        public string PathDO { get; }
        public IECAttributeVM pLNAttrib { get; }
        public IECAttributeVM pDOAttrib { get; }
        public IECAttributeVM pDAAttrib { get; }


        /// <summary>
        /// si trova nel Inputs\ExtRef
        /// </summary>

        public string ControlBlockReference
        {
            // Built as iedName/srcLDInst/LLN0.srcCBName, e.g. iedName 'P1', srcLDInst 'LD0' and
            // srcCBName 'gcb1' give 'P1/LD0/LLN0.gcb1'; empty when there is no ExtRef or the row
            // is late bind.
            get
            {
                if (ExtRef != null && !IsLateBind)

                {
                    return $"{ExtRef.iedName}/{ExtRef.srcLDInst}/{"LLN0"}.{ExtRef.srcCBName}";
                }
                return String.Empty;
            }
        }

        /// <summary>
        /// Enum attribute for one of pLN, pDO or pDA; the attribute name doubles as the key passed
        /// to PossibleValues to get its choices.
        /// </summary>
        private class PublisherVersion21 : IECAttributeVM
        {
            public PublisherVersion21(string desc, InputGooseVM inputGoose, GetValue valueGetter, SetValue valueSetter) : base(desc, valueGetter, valueSetter, possibleValues: inputGoose.PossibleValues(desc))
            {
                Parent = inputGoose;
                PossibleValues = inputGoose.PossibleValues(desc);
                BType = "Enum";
                IsShowData = true;
            }

            public InputGooseVM Parent { get; private set; }
        }
    }

    /// <summary>
    /// One Sampled Value subscription row; built like InputGooseVM but with isSV set for its
    /// internal resources, the descriptions grouped, and publisher data read from the SV control
    /// block.
    /// </summary>
    public class InputSampledValueVM : BaseSubscriptionVM
    {
        SCL scl;
        private tIED publisIED;
        public InputSampledValueVM(BaseSubscriptionContainerVM inputGooses, tExtRef extRef, tExtRef extRefQ = null) : base(inputGooses, extRef, extRefQ, true, ApplicationOptionsManager.Options.DinOpts.CustomGoooseIntAddr)
        {
            // The SCL is cached once and used by the MAC and SMVID getters.
            scl = MainViewModel.IED.RelatedSCL;

            Children.Add(internalResources);
            var comrefDescription = new IECComplexAttribVM("Description", true);
            comrefDescription.Children.Add(new IECAttributeVM("ExtRefDescription", () => ExtRefDescription, val => ExtRefDescription = val.ToString()));
            comrefDescription.Children.Add(new IECAttributeVM("ExtRefQDescription", () => ExtRefQDescription, val => ExtRefQDescription = val.ToString()));

            Children.Add(comrefDescription);

            var publisherData = new IECComplexAttribVM("PublisherData", true);

            publisherData.Children.Add(new IECAttributeVM("MAC", () => MAC));
            publisherData.Children.Add(new IECAttributeVM("Sampled Value ID (smvID)", () => SMVID));
            publisherData.Children.Add(new IECAttributeVM("IED Name", () => IEDName));
            publisherData.Children.Add(new IECAttributeVM("MSV Control Block", () => ControlBlockReference));
            publisherData.Children.Add(new Publisher("PublisherAssociatedStatus", this, () => PublisherData(false)));
            publisherData.Children.Add(new Publisher("PublisherAssociatedQuality", this, () => PublisherData(true), isQuality: true));

            Children.Add(publisherData);

            // Same bType lookup as for GOOSE rows; the publisher IED is kept in publisIED.
            if (extRef != null && !IsLateBind)
            {
                publisIED = scl.IED.SingleOrDefault(ied => ied.name == extRef.iedName);
                var lnClass = extRef.GetDAFromExtref(publisIED, scl.DataTypeTemplates);
                internalResources.BType = lnClass?.bType;
            }
        }

        public LNodeVMGooseIn LNode => Parent.LNode as LNodeVMGooseIn;

        public override string ExtRefDescription
        {
            get
            {
                if (ExtRef != null)
                {
                    return ExtRef.desc;
                }
                return "";
            }
            set
            {
                if (ExtRef != null)
                {
                    ExtRef.desc = value;
                }
                Parent.LNode.UpdateIsComplete();
            }
        }
        public override string ExtRefQDescription
        {
            get
            {
                if (ExtRefQ != null)
                {
                    return ExtRefQ.desc;
                }
                return "";
            }

            set
            {

                // As for GOOSE rows, a description given to a missing quality creates its ExtRef
                // with the status intAddr plus ';'.
                if (ExtRefQ == null)
                {
                    ExtRefQ = LNode.AddExtRefToSCL(ExtRef.intAddr + ";");
                }

                ExtRefQ.desc = value;
                Parent.LNode.UpdateIsComplete();

            }
        }

        /// <summary>
        /// Reads the 'MAC-Address' parameter of the publisher's SMV control block, located by IED
        /// name, LD instance and control block name; empty for an unbound or late-bind row.
        /// </summary>
        public string MAC
        {
            get
            {
                if (ExtRef != null && !IsLateBind)
                {
                    tControlBlock setting = scl.GetSMV(ExtRef.iedName, ExtRef.srcLDInst, ExtRef.srcCBName, null);
                    var tp = setting.GetTP("MAC-Address");
                    return tp.Value;
                }
                return String.Empty;
            }
        }
        public string SMVID
        {
            get
            {
                if (ExtRef != null && !IsLateBind)
                {
                    // Walks the SCL from the publisher IED to its logical device's LN0 and reads
                    // smvID from the SV control block named in the ExtRef.
                    tLN0 ln0 = scl.IED.SingleOrDefault(ied => ied.name == ExtRef.iedName).GetLDevice(ExtRef.srcLDInst).LN0;
                    var svControl = ln0.GetSVControl(ExtRef.srcCBName);
                    return svControl.smvID;
                }
                return String.Empty;
            }
        }

        public string IEDName
        {
            get
            {
                if (ExtRef != null && !IsLateBind)
                {
                    return ExtRef.iedName;
                }
                return String.Empty;
            }
        }

        /// <summary>
        /// Unlike the GOOSE reference this omits the IED name: srcLDInst 'LD0' and srcCBName
        /// 'MSVCB01' give 'LD0/LLN0.MSVCB01'.
        /// </summary>
        public string ControlBlockReference
        {
            get
            {
                if (ExtRef != null && !IsLateBind)
                {
                    return $"{ExtRef.srcLDInst}/{"LLN0"}.{ExtRef.srcCBName}";
                }
                return String.Empty;
            }
        }

    }

    /// <summary>
    /// Drop target attribute showing the publisher data of a row, either for its status (isQuality
    /// false) or for its quality ExtRef; dropping an FCDA binds it and clearing unbinds it.
    /// </summary>
    public class Publisher : IECAttributeVM, IDropTarget
    {
        private readonly bool isQuality;

        public Publisher(string desc, BaseSubscriptionVM inputGoose, GetValue valueGetter, bool isQuality = false) : base(desc, valueGetter, null, (CheckValue)null)
        {
            Parent = inputGoose;
            this.isQuality = isQuality;
        }

        public BaseSubscriptionVM Parent { get; private set; }

        private LNodeVMGooseIn LNode => (Parent.Parent.LNode as LNodeVMGooseIn);
        /// <summary>
        /// Clearing the status removes the whole row when its ExtRef has no intAddr; otherwise the
        /// row and its intAddr stay, ClearSubscriptionInfo is applied to both ExtRefs and
        /// RemoveExtRefsFromSCL is called. Clearing the quality only detaches ExtRefQ from the row.
        /// </summary>
        protected override void ClearValue()
        {

            if (!isQuality)
            {
                if (String.IsNullOrEmpty(Parent.ExtRef.intAddr))
                {
                    Parent.Parent.DeleteElement(Parent);
                }
                else
                {
                    Parent.ExtRefQ?.ClearSubscriptionInfo();
                    Parent.Parent.LNode.RemoveExtRefsFromSCL(Parent.ExtRef, true);
                    Parent.ExtRef.ClearSubscriptionInfo();

                }
            }
            else
            {
                Parent.ExtRefQ = null;
            }
            // Both branches end by recomputing completeness and refreshing the row's displayed
            // values.
            Parent.Parent.LNode.UpdateIsComplete();
            Parent.UpdateValues();
        }


        public void DragOver(IDropInfo dropInfo)
        {
            if (dropInfo.DragInfo == null)
            {
                return;
            }

            // Accepts a single FCDA or the first of a dragged collection; any other data leaves
            // the drop refused.
            if ((dropInfo.DragInfo.Data as GooseInTree.ViewModels.FCDAVM ?? (dropInfo.DragInfo.Data as IEnumerable<GooseInTree.ViewModels.FCDAVM>)?.FirstOrDefault()) is GooseInTree.ViewModels.FCDAVM fcda)
            {
                //Drop of Second Publisher

                if (fcda.IsQuality())
                {
                    // A quality FCDA is only accepted once a status is bound, and only if its
                    // publisher data starts with the status publisher data left of '.', as LeftOf
                    // returns it, keeping status and quality on the same publisher data.
                    if (String.IsNullOrEmpty(Parent.PublisherData(false)) || !fcda.PublisherAssociatedData.StartsWith(Parent.PublisherData(false).LeftOf('.')))
                    {
                        return;
                    }
                }
                else if (Parent.Parent.Items.Any(inp => inp.ExtRef.GetSourceFCDA(DataSource.ExternalSCL) == fcda.Model))
                {
                    // A status FCDA that any row of the same container already subscribes to is
                    // refused, so one source is not bound twice in a node.
                    return;
                }

                // Finally the FCDA's bType must match the row's internal resource; in custom
                // address mode this check always passes.
                if (Parent.internalResources.CheckTypeMatch(fcda.AttribBType))
                {
                    dropInfo.Effects = DragDropEffects.Copy;
                }
            }
        }

        /// <summary>
        /// Binds the dropped FCDA and, for a status drop, its sibling quality FCDA; it relies on
        /// DragOver having accepted the same drag data.
        /// </summary>
        public void Drop(IDropInfo dropInfo)
        {
            GooseInTree.ViewModels.FCDAVM fcda = dropInfo.DragInfo.Data as GooseInTree.ViewModels.FCDAVM ?? (dropInfo.DragInfo.Data as IEnumerable<GooseInTree.ViewModels.FCDAVM>)?.FirstOrDefault();
            GooseInTree.ViewModels.FCDAVM fcdaq;
            // Descriptions and the late-bind flag are read before binding, because a non-late-bind
            // drop replaces ExtRef and ExtRefQ and the descriptions live on those objects.
            var extRefDesc = Parent.ExtRefDescription;
            var extRefQDesc = Parent.ExtRefQDescription;
            var isLateBind = Parent.IsLateBind;

            if (!fcda.IsQuality())
            {
                // A late-bind row already has an ExtRef in the SCL, so it is filled in place;
                // otherwise the returned new ExtRef replaces the row's one.
                if (isLateBind)
                {
                    LNode.AddExtRefToSCL(fcda, Parent.ExtRef);
                }
                else
                {
                    Parent.ExtRef = LNode.AddExtRefToSCL(fcda);
                }

                Parent.internalResources.BType = fcda.AttribBType;

                // The matching quality is the quality FCDA with the same FCDPath, searched among
                // the FCDAs of the parent FCD or, with no parent FCD, of the control block.
                var control = fcda.GetParent<ControlVM>();
                var fcds = fcda.ParentFCDVM?.FCDAs ?? control.FCDAs;
                fcdaq = fcds.FirstOrDefault(f => f.IsQuality() && fcda.FCDPath == f.FCDPath);
            }
            else
            {
                // A quality drop binds only the quality.
                fcdaq = fcda;
            }

            if (fcdaq != null)
            {
                if (isLateBind)
                {
                    LNode.AddExtRefToSCL(fcdaq, Parent.ExtRefQ);
                }
                else
                {
                    Parent.ExtRefQ = LNode.AddExtRefToSCL(fcdaq, Parent.ExtRefQ);
                }
            }
            else
            {
                // With no quality found, the row loses its quality and the old quality description
                // is dropped.
                Parent.ExtRefQ = null;
                extRefQDesc = null;
            }

            Parent.ExtRefDescription = extRefDesc;
            // The quality description is only restored when non-empty, since assigning it with no
            // ExtRefQ would make the setter create a quality ExtRef in the SCL.
            if (!String.IsNullOrEmpty(extRefQDesc))
            {
                Parent.ExtRefQDescription = extRefQDesc;
            }

            Parent.UpdateValues();
        }

    }

    /// <summary>
    /// Group of attributes that maps a subscription to device resources and encodes the choice into
    /// IntAddr and IntAddrQ, raising IntAddrChanged after each rebuild. In internal mode it offers
    /// Signal, Not, OFFSignal and Multiplier; in custom mode two free-text addresses.
    /// </summary>
    public class InternalResources : IECComplexAttribVM
    {

        /// <summary>
        /// A single resource slot that accepts a dragged DataUnit and remembers it by IntId.
        /// </summary>
        public class InternalResource : IECAttributeVM, IDropTarget
        {
            private string intId;

            public InternalResource(string desc, InternalResources internalResources) : base(desc, true, "VisString")
            {
                Parent = internalResources;
            }

            public InternalResources Parent { get; private set; }

            /// <summary>
            /// Shows the desc of the resource whose IntId matches, or an empty string when unset or
            /// not found.
            /// </summary>
            public string Value
            {
                get
                {
                    var resource = GetResource();
                    if (resource != null)
                    {
                        return resource.Desc;
                    }
                    return "";
                }
            }
            public string IntId
            {
                get => intId;
                set
                {
                    // The previously held resource is freed before the new id is stored, then the
                    // parent rebuilds its addresses.
                    FreeResource();
                    intId = value;
                    Parent.UpdateIntAddr();
                    OnPropertyChanged(nameof(Value));
                }
            }

            public void DragOver(IDropInfo dropInfo)
            {
                if (dropInfo.DragInfo == null)
                {
                    return;
                }

                if (dropInfo.DragInfo.Data is IEnumerable<DataUnit> dataUnits)
                {
                    // Accepts exactly one unit that passes its own check for this GOOSE or SV
                    // context and whose type matches the parent's BType.
                    if (dataUnits.Count() == 1 && dataUnits.All(it => it.CanSetValueCheck(Parent.isSV)) && Parent.CheckTypeMatch(Parent.BType, dataUnits.Single().IntId))
                    {
                        dropInfo.Effects = DragDropEffects.Copy;
                    }
                }
            }

            public void Drop(IDropInfo dropInfo)
            {
                var resource = (dropInfo.DragInfo.Data as IEnumerable<DataUnit>).Single();
                // The new resource is marked as occupied before IntId is set; the IntId setter
                // then frees the previous one.
                resource.CanSetValueOccupy("ExtRef");
                IntId = resource.IntId;
            }

            private DataUnit GetResource()
            {
                if (!String.IsNullOrEmpty(IntId))
                {
                    // Resources are looked up by IntId among the IED resources of MainViewModel.
                    return MainViewModel.IedResources.SingleOrDefault(r => r.IntId == IntId);
                }
                return null;
            }

            /// <summary>
            /// Clearing frees the resource and rebuilds the addresses through the IntId setter.
            /// </summary>
            protected override void ClearValue()
            {
                IntId = null;
            }

            internal void FreeResource()
            {
                var resource = GetResource();
                resource?.CanSetValueFree();
            }
        }

        public event EventHandler IntAddrChanged;

        /// <summary>
        /// Encoded status address, e.g. 'DI01,n' or 'DI01,on;DI02,off'.
        /// </summary>
        public string IntAddr;
        /// <summary>
        /// Quality address; in internal mode it always ends with ';'.
        /// </summary>
        public string IntAddrQ;

        /// <summary>
        /// Only set in internal mode; passed to the DataUnit check when dragging.
        /// </summary>
        private bool isSV;
        public readonly InternalResource Signal;
        public readonly InternalResource SignalOFF;
        private IECAttributeVM Not;
        private IECAttributeVM Multiplier;

        private string bType;

        private IECAttributeVM CustomInternalResource;
        private IECAttributeVM CustomInternalResourceQ;

        bool IsInternalResource;

        /// <summary>
        /// isCustomInternalResource chooses between the two modes; in custom mode Signal,
        /// SignalOFF, Not and Multiplier stay null.
        /// </summary>
        public InternalResources(string desc, tExtRef extRef, tExtRef extRefQ, bool isSV = false, bool isCustomInternalResource = false) : base(desc, true)
        {
            IsInternalResource = !isCustomInternalResource;
            if (IsInternalResource)
            {
                Children.Add(Signal = new InternalResource("Signal", this));
                this.isSV = isSV;

                // Not and OFFSignal are created for SV too, so UpdateIntAddr and UpdateEnabled can
                // read them, but they are only added as children for GOOSE.
                Not = new IECAttributeVM("Not", false, "BOOLEAN");
                SignalOFF = new InternalResource("OFFSignal", this);
                if (!isSV)
                {
                    Children.Add(Not);
                    Children.Add(SignalOFF);
                }
                Children.Add(Multiplier = new IECAttributeVM("Multiplier", false, "INT"));

                // Defaults are Not false and Multiplier 1, replaced below by values parsed from
                // the stored intAddr.
                Not.SetInitialValue(false);
                Multiplier.SetInitialValue(1);
                if (extRef != null && !String.IsNullOrEmpty(extRef.intAddr))
                {
                    // Parses the format UpdateIntAddr writes: entries split on ';', each an id
                    // optionally followed by ',' and a flag. E.g. 'DI01,on;DI02,off' gives Signal
                    // DI01 and OFFSignal DI02, 'AI03,m:10' gives Signal AI03 with Multiplier 10,
                    // and 'DI05,n' gives Signal DI05 with Not set.
                    string[] ids = extRef.intAddr.Split(';');

                    //Multiple valued Digin
                    foreach (var id in ids)
                    {
                        {
                            string[] ap = id.Split(',');

                            // With a single entry its id is the signal; with several, only the on
                            // and off flags assign ids.
                            if (ids.Count() == 1)
                            {
                                Signal.IntId = ap[0];
                            }

                            if (ap.Length > 1)
                            {
                                string[] param = ap[1].Split(':');

                                switch (param[0])
                                {
                                    case "m":
                                        // An empty or non-numeric value after "m:" (a cleared
                                        // multiplier is saved as "m:") keeps the default of 1.
                                        if (int.TryParse(param[1], out int multiplier))
                                            Multiplier.SetInitialValue(multiplier);
                                        break;
                                    case "n":
                                        Not.SetInitialValue(true);
                                        break;
                                    case "on":
                                    case "On":
                                        Signal.IntId = ap[0];
                                        break;
                                    case "off":
                                    case "Off":
                                        SignalOFF.IntId = ap[0];
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                    }
                }

                // The handlers are hooked only after the stored values are loaded, so the loading
                // above never runs through them; setting IntId still rebuilds the addresses.
                Not.ValueChanged += UpdateIntAddr;
                Multiplier.ValueChanged += UpdateIntAddr;
            }
            else
            {
                Children.Add(CustomInternalResource = new IECAttributeVM("Custom Signal", false, "VisString"));
                Children.Add(CustomInternalResourceQ = new IECAttributeVM("Custom SignalQ", false, "VisString"));
                // In custom mode each text is copied as is into IntAddr or IntAddrQ, with no ';'
                // added.
                CustomInternalResource.ValueChanged += UpdateCustomIntAddr;
                CustomInternalResourceQ.ValueChanged += UpdateCustomIntAddr;
                if (extRef != null && !String.IsNullOrEmpty(extRef.intAddr))
                    CustomInternalResource.Value = extRef.intAddr;
                if (extRefQ != null && !String.IsNullOrEmpty(extRefQ.intAddr))
                    CustomInternalResourceQ.Value = extRefQ.intAddr;
            }
        }

        public string ResourceType
        {
            // First two characters of the signal id, upper-cased, e.g. 'di01' gives 'DI'; needs a
            // signal id of at least two characters.
            get { return Signal.IntId.Substring(0, 2).ToUpper(); }
        }

        public string BType
        {
            get => bType;
            set
            {
                bType = value;
                UpdateEnabled();
            }
        }

        /// <summary>
        /// Shows only the options that fit the data attribute type: BOOLEAN shows Not, the integer
        /// and FLOAT32 types show Multiplier, Dbpos and Tcmd show OFFSignal and Not, and any other
        /// or null type shows none.
        /// </summary>
        public void UpdateEnabled()
        {
            if (IsInternalResource)
            {
                SignalOFF.IsVisible = false;
                Not.IsVisible = false;
                Multiplier.IsVisible = false;

                switch (BType)
                {
                    case "BOOLEAN":
                        Not.IsVisible = true;
                        break;
                    case "INT8":
                    case "INT16":
                    case "INT32":
                    case "INT64":
                    case "FLOAT32":
                        Multiplier.IsVisible = true;
                        break;
                    case "Dbpos":
                    case "Tcmd":
                        SignalOFF.IsVisible = true;
                        Not.IsVisible = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Rebuilds both addresses from the current state, adding at most one suffix in priority
        /// order: the on/off pair, then negation, then multiplier. With Signal DI01 and OFFSignal
        /// DI02 it gives 'DI01,on;DI02,off' and 'DI01;DI02;'; with Not set, 'DI01,n' and 'DI01;';
        /// with Multiplier 10, 'DI01,m:10' and 'DI01;'.
        /// </summary>
        private void UpdateIntAddr(IECAttributeVM changedAt = null)
        {
            IntAddr = Signal.IntId;
            IntAddrQ = Signal.IntId;

            if (SignalOFF.IsVisible && !String.IsNullOrEmpty(SignalOFF.IntId))
            {
                IntAddr += $",on;{SignalOFF.IntId},off";
                IntAddrQ = $"{Signal.IntId};{SignalOFF.IntId}";
            }
            else if (Not.IsVisible && (bool)Not.Value)
            {
                IntAddr += ",n";
            }
            else if (Multiplier.IsVisible)
            {
                IntAddr += ",m:" + Multiplier.Value?.ToString();
            }

            // The trailing ';' marks the quality address, which LoadInputGooses uses to tell
            // quality ExtRefs from status ones.
            IntAddrQ += ";";

            OnIntAddrChanged(EventArgs.Empty);
        }

        private void UpdateCustomIntAddr(IECAttributeVM changedAt = null)
        {
            IntAddr = CustomInternalResource.Value?.ToString();
            IntAddrQ = CustomInternalResourceQ.Value?.ToString();

            OnIntAddrChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Releases both signal slots; the null checks cover custom mode, where they are never
        /// created.
        /// </summary>
        public void FreeResources()
        {
            Signal?.FreeResource();
            SignalOFF?.FreeResource();
        }

        public bool CheckTypeMatch(string daType, string resourceintId = null)
        {
            // A custom address is free text with no resource to match, as the validation skips it.
            if (!IsInternalResource) return true;
            // daType is checked against the given resource id or, when none is given, against the
            // current signal.
            resourceintId = resourceintId ?? Signal.IntId;
            return CIDOperators.CheckTypeMatch(daType, resourceintId);
        }

        protected virtual void OnIntAddrChanged(EventArgs e)
        {
            IntAddrChanged?.Invoke(this, e);
        }
    }
}
