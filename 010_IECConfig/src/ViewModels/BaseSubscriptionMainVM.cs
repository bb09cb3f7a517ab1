/*
 * Holds the subscription container currently chosen in the view and the list of logical devices.
 * Selecting a container also points that container's Dummy row at it as its parent grid, before
 * the change notification is raised.
 */
using System.Collections.Generic;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure.ViewModel;

namespace IECConfig.ViewModels
{
    public abstract class BaseSubscriptionMainVM : ViewModelBase
    {
		#region Constructors

        public BaseSubscriptionMainVM(IED ied)
        {
        }

        #endregion Constructors

        #region Properties

        #region SelectedSubscriptionContainerVM

        private BaseSubscriptionContainerVM selectedSubscriptionContainerVM;

        public BaseSubscriptionContainerVM SelectedSubscriptionContainerVM
        {
            get { return selectedSubscriptionContainerVM; }
            set
            {
                // The value must not be null, since its Dummy is dereferenced right after the
                // assignment.
                selectedSubscriptionContainerVM = value;
                selectedSubscriptionContainerVM.Dummy.ParentDataGrid = value;
                OnPropertyChanged("SelectedSubscriptionContainerVM");
            }
        }

        #endregion SelectedSubscriptionContainerVM

		#region Publicly reachable attributes

		public List<LDeviceVM> LDevices { get; internal set; }

		#endregion Publicly reachable attributes

		#endregion Properties
    }
}
