/*
 * Groups the input subscriptions of one logical node for a data grid. Items holds the
 * subscriptions and IsComplete summarizes them. Deleting a row frees its internal resources, drops
 * it from Items and removes its ExtRef and ExtRefQ from the SCL through the owning LNodeVM.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.Infrastructure.ViewModel;
namespace IECConfig.ViewModels
{
    public abstract class BaseSubscriptionContainerVM : IECDataGridVM
    {
        public ObservableCollection<BaseSubscriptionVM> Items = new ObservableCollection<BaseSubscriptionVM>();

        public BaseSubscriptionContainerVM(LNodeVM ln)
        {
            LNode = ln;
            Desc = ln.ParentLD.Model.inst + " " + ln.Desc;
            DummyVisible = false;
		}

        public LNodeVM LNode { get; protected set; }

        public override IList ItemsList => Items;

        public bool? IsComplete
        {
            get
            {
                // Three-state result: null when there are no items, otherwise true only if every
                // item is complete; e.g. three items with one incomplete give false.
                return Items.Any() ? Items.Cast<BaseSubscriptionVM>().All(subscr => subscr.IsComplete) : null;
            }
        }

        public override bool CanDeleteItems => true;
        public override bool CanReorderItems => false;

        protected override void DeleteElements()
        {
            // ToList takes a snapshot of the selection before any deletion runs.
            foreach (var item in SelectedGridRows.Cast<BaseSubscriptionVM>().ToList())
                DeleteElement(item);
        }

        public void DeleteElement(BaseSubscriptionVM subscriptionVM)
        {
            subscriptionVM.RemoveOperations();
            Items.Remove(subscriptionVM);
            LNode.RemoveExtRefsFromSCL(subscriptionVM.ExtRef);
            LNode.RemoveExtRefsFromSCL(subscriptionVM.ExtRefQ);
        }
    }
}
