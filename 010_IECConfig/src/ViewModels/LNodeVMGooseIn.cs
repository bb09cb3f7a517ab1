/*
 * Logical node used to subscribe to GOOSE or sampled-value data. It accepts drops either of FCDAs
 * from a publisher tree or of internal DataUnits, and appends matching ExtRefs to the node's
 * Inputs. Each drop adds a subscription made from a value ExtRef and, where one is found or
 * created, a quality ExtRef to InputGoosesVM, and then refreshes completeness. ServiceType, chosen
 * from the usage, is written into every ExtRef created here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using GongSolutions.Wpf.DragDrop;
using GooseInTree.ViewModels;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure.ExtensionMethods;

namespace IECConfig.ViewModels
{
    public class LNodeVMGooseIn : LNodeVM, IDropTarget
    {
        public tServiceType ServiceType;

        public LNodeVMGooseIn(tAnyLN lNode, LDeviceVM parentLD, LNodeUsages usage)
            : base(lNode, parentLD)
        {
            // Any usage other than Goose or SampledVal leaves ServiceType at its default value.
            switch (usage)
            {
                case LNodeUsages.Goose:
                    ServiceType = tServiceType.GOOSE;
                    break;
                case LNodeUsages.SampledVal:
                    ServiceType = tServiceType.SMV;
                    break;
            }
            InputGoosesVM = new InputGoosesVM(this);
        }

        public InputGoosesVM InputGoosesVM
        {
            get; private set;
        }

        public override bool? IsComplete
        {
            get
            {
                return InputGoosesVM.IsComplete;
            }
        }

        /// <summary>
        /// Returning early leaves Effects unchanged, which refuses the drop. Effects is set to Copy
        /// only when every check passes.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            if (dropInfo.DragInfo == null)
                return;
            // Takes either a single FCDA or the first FCDA of a dragged collection.
            GooseInTree.ViewModels.FCDAVM fcda = dropInfo.DragInfo.Data as GooseInTree.ViewModels.FCDAVM ?? (dropInfo.DragInfo.Data as IEnumerable<GooseInTree.ViewModels.FCDAVM>)?.FirstOrDefault();

            if (fcda != null)
            {
                // A quality FCDA cannot be dropped on its own. Drop adds it automatically next to
                // its value.
                if (fcda.IsQuality())
                    return;

                // Refuses an FCDA that an existing subscription already reads, comparing the
                // source FCDAs in the external SCL.
                if (InputGoosesVM.Items.Any(inp => inp.ExtRef.GetSourceFCDA(DataSource.ExternalSCL) == fcda.Model))
                    return;

            }

            IEnumerable<DataUnit> dataunits = dropInfo.DragInfo.Data as IEnumerable<DataUnit>;

            if (dataunits != null)
            {
                // For sampled values the resources are checked as quality-capable, because Drop
                // also occupies them for a quality ExtRef.
                bool isQuality = (ServiceType == tServiceType.SMV);
                foreach (DataUnit item in dataunits)
                {
                    // The resource kind is the first two characters of IntId in upper case; "ab12"
                    // gives "AB". If any single item fails, the whole drop is refused.
                    string resource = item.IntId.Substring(0, 2).ToUpper();
                    if (!item.CanSetValueCheck(isQuality) || !AllowedResources.Contains(resource))
                        return;
                }
            }
            dropInfo.Effects = DragDropEffects.Copy;
        }

        public void Drop(IDropInfo dropInfo)
        {
            GooseInTree.ViewModels.FCDAVM fcda = dropInfo.DragInfo.Data as GooseInTree.ViewModels.FCDAVM ?? (dropInfo.DragInfo.Data as IEnumerable<GooseInTree.ViewModels.FCDAVM>)?.FirstOrDefault();

            if (fcda != null)
            {
                // The quality partner is looked up among the dropped FCDA's siblings: the parent
                // FCD's FCDAs if there is one, otherwise the control's FCDAs. A match must be a
                // quality FCDA with the same FCDPath.
                ControlVM control = fcda.GetParent<ControlVM>();
                GooseInTree.ViewModels.FCDAVM qFcda = (fcda.ParentFCDVM == null ?
                    control.FCDAs :
                    fcda.ParentFCDVM.FCDAs).FirstOrDefault(f => f.IsQuality() && fcda.FCDPath == f.FCDPath);

                var extRef = AddExtRefToSCL(fcda);
                tExtRef qextRef = null;
                if (!fcda.IsQuality() && qFcda != null)
                {
                    qextRef = AddExtRefToSCL(qFcda);
                }
                InputGoosesVM.Items.Add(InputGoosesMainVM.CreateSubscription(InputGoosesVM, extRef, qextRef));
            }
            else // ItemType == typeof(DataUnit)
            {
                IEnumerable<DataUnit> dataunits = dropInfo.DragInfo.Data as IEnumerable<DataUnit>;
                foreach (DataUnit item in dataunits ?? Enumerable.Empty<DataUnit>())
                {
                    var extRef = AddExtRefToSCL(item);
                    // Each data unit gets two ExtRefs, a value one and a quality one whose address
                    // ends in ";".
                    var extRefQ = AddExtRefToSCL(item, isQuality: true);
                    InputGoosesVM.Items.Add(InputGoosesMainVM.CreateSubscription(InputGoosesVM, extRef, extRefQ));
                }
            }

            UpdateIsComplete();
        }

        /// <summary>
        /// When extRef is given it is refilled in place and is not appended to Inputs. When it is
        /// null, a new ExtRef is built and appended unless CompareExtRef matches an ExtRef already
        /// there.
        /// </summary>
        internal tExtRef AddExtRefToSCL(GooseInTree.ViewModels.FCDAVM fcda, tExtRef extRef = null)
        {
            if (Model.Inputs == null)
            {
                Model.Inputs = new tInputs();
                Model.Inputs.ExtRef = new tExtRef[0];
            }

            ControlVM control = fcda.GetParent<ControlVM>();
            string iedName = fcda.GetParent<IEDVM>().Model.name;

            string connectedAP = control.RelatedConnectedAP;

            var newExtRef = extRef ?? new tExtRef();
            newExtRef.iedName = iedName;
            newExtRef.ldInst = fcda.Model.ldInst;
            newExtRef.lnClass = fcda.Model.lnClass;
            newExtRef.lnInst = fcda.Model.lnInst;
            newExtRef.prefix = fcda.Model.prefix;
            newExtRef.srcLDInst = control.GSE.ldInst;
            newExtRef.srcCBName = control.GSE.cbName;
            newExtRef.doName = fcda.Model.doName;
            newExtRef.daName = fcda.Model.daName;
            newExtRef.serviceTypeSpecified = true;
            newExtRef.serviceType = ServiceType;

            // pServT is set only when the SCL satisfies IsVersion2r2.
            if (MainViewModel.IED.RelatedSCL.IsVersion2r2())
            {
                newExtRef.pServTSpecified = true;
                newExtRef.pServT = ServiceType;
            }

            if (extRef == null && !Model.Inputs.ExtRef.Any(extref => newExtRef.CompareExtRef(extref)))
            {
                Model.Inputs.ExtRef = Model.Inputs.ExtRef.AddToArray(newExtRef);
            }
            // The publisher reference is added even when the ExtRef was not appended as a
            // duplicate.
            newExtRef.AddPublisherReference(MainViewModel.IED, connectedAP);
            return newExtRef;
        }

        internal tExtRef AddExtRefToSCL(DataUnit item, bool isQuality = false)
        {
            // Drop calls this twice per item, once for the value and once for the quality, so the
            // resource is occupied both times.
            item.CanSetValueOccupy("ExtRef");
            string intID = item.IntId;
            if (isQuality)
                intID += ";";
            return AddExtRefToSCL(intID);
        }

        internal tExtRef AddExtRefToSCL(string intID)
        {
            tExtRef extRef = new tExtRef();
            extRef.intAddr = intID;
            extRef.serviceTypeSpecified = true;
            extRef.serviceType = ServiceType;

            if (Model.Inputs == null)
            {
                Model.Inputs = new tInputs();
                Model.Inputs.ExtRef = new tExtRef[0];
            }
            // Unlike the FCDA overload, this appends without checking for duplicates.
            Model.Inputs.ExtRef = Model.Inputs.ExtRef.AddToArray(extRef);
            return extRef;
        }
    }
}
