/*
 * Shows one internal mapping as attribute rows: the source DO.DA, a q checkbox, the internal
 * resource, and the descriptions of the value and quality ExtRefs. Toggling q adds or removes the
 * paired quality ExtRef in the SCL through the parent LNodeInternalVM. The base class receives
 * both ExtRefs. ExtRef and ExtRefQ hold the current pair.
 */
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.Infrastructure.Wpf;

namespace IECConfig.ViewModels
{
    public class InternalMapVM : BaseSubscriptionVM
    {
        IECAttributeVM qEnabled;

        public InternalMapVM(BaseSubscriptionContainerVM internalMappings, tExtRef extRef, tExtRef extRefQ)
            : base(internalMappings, extRef, extRefQ, false, false)
        {
            Children.Add(new IECAttributeVM(
                       desc: "Source",
                       valueGetter: () => this.SourceData));
            Children.Add(qEnabled = new IECAttributeVM(
                    desc: "q",
                    isReadOnly: false,
                    btype: "BOOLEAN"));
            Children.Add(internalResources);
            Children.Add(new IECAttributeVM(
                    desc: "ExtRefDescription",
                    valueGetter: () => ExtRefDescription,
                    valueSetter: (val) => ExtRefDescription = val.ToString()));
            Children.Add(new IECAttributeVM(
                    desc: "ExtRefQDescription",
                    valueGetter: () => ExtRefQDescription,
                    valueSetter: (val) => ExtRefQDescription = val.ToString()));


            // InternalMappingsVM builds its dummy row with all arguments null, so the type lookup
            // is skipped there.
            if (extRef != null)
            {
                var scl = MainViewModel.IED.RelatedSCL;
                var daRef = extRef.GetDAFromExtref(internalMappings.LNode.Model,
                    scl.DataTypeTemplates);
                // The resource column takes the basic type of the mapped DA, which is resolved
                // through the LN and the IED's DataTypeTemplates.
                internalResources.BType = daRef.bType;
            }

            // The box starts checked only when a quality ExtRef was paired on load or passed in on
            // creation.
            qEnabled.SetInitialValue(extRefQ != null);
            qEnabled.ValueChanged += ManageQuality;
        }

        private void ManageQuality(IECAttributeVM q)
        {
            // Checking q clones ExtRef into a "q" ExtRef whose address has ";" appended.
            // Unchecking removes ExtRefQ from the SCL.
            if ((bool)q.Value)
            {
                ExtRefQ = LNode.AddQExtRefToSCL(ExtRef);
            }
            else
            {
                LNode.RemoveExtRefsFromSCL(ExtRefQ, false);
            }
        }

        public LNodeInternalVM LNode
        {
            get
            {
                return Parent.LNode as LNodeInternalVM;
            }
        }

        public override string ExtRefDescription
        {
            get
            {
                return ExtRef != null? ExtRef.desc : "";
            }
            set
            {
                ExtRef.desc = value;
            }
        }

        public override string ExtRefQDescription
        {
            get
            {
                return ExtRefQ != null ? ExtRefQ.desc : "";
            }
            set
            {
                // q is set before desc is written, because ExtRefQ is only created through
                // ManageQuality when q turns true.
                qEnabled.Value = true;
                ExtRefQ.desc = value;
            }
        }

        public string SourceData
        {
            get
            {
                // For doName "Pos" and daName "stVal" this yields "Pos.stVal". It is empty when
                // there is no ExtRef.
                return ExtRef != null? ExtRef.doName + "." + ExtRef.daName : "";
            }
        }
    }
}
