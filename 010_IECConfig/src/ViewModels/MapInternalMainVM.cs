/*
 * Maps single internal IED resources onto data attributes of logical nodes by drag-and-drop. The
 * constructor collects every resource that has an IntId and builds LDevice views for the first IED
 * in the SCL. DragOver accepts one DataUnit dropped on a DAVM of a matching type. Drop writes a
 * value ExtRef and its quality ExtRef through the target's LNodeInternalVM, then adds a mapping
 * row for them.
 */
using System.Collections.Generic;
using System.Linq;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.ICFDataManager.Operators;
using GongSolutions.Wpf.DragDrop;
using System.Windows;

namespace IECConfig.ViewModels
{
    public class MapInternalMainVM : BaseSubscriptionMainVM, IDropTarget
    {
        /// <summary>
        /// This field is static, so each new instance overwrites the list held by earlier ones.
        /// </summary>
        public static IList<DataUnit> IedResources;

        public MapInternalMainVM(IED ied) : base(ied)
        {
            IedResources = ied.Resources.GetAllChildrenDeep().Where(res => !string.IsNullOrEmpty(res.IntId)).ToList();
            // Only IED[0] of the related SCL is used.
            LDevices = ied.RelatedSCL.IED[0].GetAllLDevices()
                .Select(ld => new LDeviceVM(ld, LNodeUsages.Internal)).ToList();
        }

        public void DragOver(IDropInfo dropInfo)
        {
            if (dropInfo.DragInfo == null || !(dropInfo.TargetItem is DAVM))
                return;

            IEnumerable<DataUnit> dataunits = dropInfo.DragInfo.Data as IEnumerable<DataUnit>;
            if (dataunits != null && dataunits.Count() == 1)
            {
                DAVM daVM = (dropInfo.TargetItem as DAVM);
                DataUnit item = dataunits.Single();
                string resource = item.IntId.Substring(0, 2).ToUpper();
                // All three checks must pass: the resource is free, its two-letter prefix is
                // allowed, and its IntId fits the DA's basic type.
                if (item.CanSetValueCheck(false) && LNodeVM.AllowedResources.Contains(resource) &&
                    daVM.BType.CheckTypeMatch(item.IntId))
                {
                    dropInfo.Effects = DragDropEffects.Copy;
                }
            }
        }

        public void Drop(IDropInfo dropInfo)
        {
            DAVM daVM = dropInfo.TargetItem as DAVM;
            var lNode = daVM.ParentLN;
            // Single assumes DragOver accepted exactly one DataUnit on a DAVM target.
            DataUnit item = (dropInfo.DragInfo.Data as IEnumerable<DataUnit>).Single();
            var extRef = lNode.AddExtRefToSCL(item, daVM);
            // Every drop also creates the quality ExtRef, so the new mapping's q box starts
            // checked.
            var qextRef = lNode.AddQExtRefToSCL(extRef);
            lNode.InternalMappingsVM.Items.Add(new InternalMapVM(lNode.InternalMappingsVM, extRef, qextRef));
            lNode.UpdateIsComplete();
        }
    }
}
