/*
 * Represents a logical node whose inputs are mapped to internal resources. It builds the mappings
 * container and adds one DOVM child per DO of the node's LNodeType. Its completeness is taken from
 * the mappings. It writes value ExtRefs and their ";"-suffixed quality ExtRefs into the node's
 * Inputs.
 */
using System.Linq;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure.ExtensionMethods;

namespace IECConfig.ViewModels
{
    public class LNodeInternalVM : LNodeVM
    {
        public InternalMappingsVM InternalMappingsVM;

        public LNodeInternalVM(tAnyLN lNode, LDeviceVM parentLD)
            : base(lNode, parentLD)
        {
            InternalMappingsVM = new InternalMappingsVM(this);
            MainViewModel.IED.RelatedSCL.DataTypeTemplates.GetLNodeType(lNode.lnType).DO.ForEach(d =>
            {
                Children.Add(new DOVM(d, this));
            });
        }

        public override bool? IsComplete
        {
            get
            {
                return InternalMappingsVM.IsComplete;
            }
        }

        internal tExtRef AddExtRefToSCL(DataUnit item, DAVM daVM)
        {
            // Inputs is created on first use, with an empty array, so the Any and AddToArray calls
            // below have an array to work on.
            if (this.Model.Inputs == null)
            {
                this.Model.Inputs = new tInputs();
                this.Model.Inputs.ExtRef = new tExtRef[0];
            }
            tExtRef extRef = new tExtRef();
            extRef.daName = daVM.DAName;
            extRef.doName = daVM.DOName;
            extRef.intAddr = item.IntId;
            extRef.serviceTypeSpecified = false;

            // An ExtRef whose intAddr already exists is not appended. The new object is still
            // returned and the resource is still occupied, so the caller holds an ExtRef that is
            // not in the array.
            if (!this.Model.Inputs.ExtRef.Any(extref => extRef.intAddr == extref.intAddr))
            {
                this.Model.Inputs.ExtRef = this.Model.Inputs.ExtRef.AddToArray(extRef);
            }
            item.CanSetValueOccupy("ExtRef");
            return extRef;
        }

        internal tExtRef AddQExtRefToSCL(tExtRef extRef)
        {
            tExtRef qextRef = extRef.CloneObject(false);
            qextRef.daName = "q";
            // An address of "AB12" becomes "AB12;". InternalMappingsVM relies on this prefix rule
            // to pair quality ExtRefs with their values when it loads.
            qextRef.intAddr += ";";
            // There is no null check on Inputs here, so this needs AddExtRefToSCL to have run
            // first.
            this.Model.Inputs.ExtRef = this.Model.Inputs.ExtRef.AddToArray(qextRef);
            return qextRef;
        }
    }
}
