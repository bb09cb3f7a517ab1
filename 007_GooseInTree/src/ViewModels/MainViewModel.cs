using System.Collections.Generic;
using System.Linq;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.Infrastructure.ViewModel;

namespace GooseInTree.ViewModels
{
    /// <summary>
    /// Shared by the GOOSE-in/SMV-in view and the logical node view: the IEDs of the publishers' SCL (the
    /// external SCL unless one is given), the configured IED that is selected and whether its GOOSE inputs or
    /// its sampled value inputs are shown.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Whether the SCL of the selected IED is Edition 2 (2007B); the logical node tree is shown only then.
        /// </summary>
        public static bool SelectedIEDIsEd2 { get; private set; }

        #region properties
        /// <summary>
        /// The SCL the tree was built from.
        /// </summary>
        public SCL SCL { get; private set; }

        private IList<IEDVM> iEDs;
        /// <summary>
        /// The IEDs of the SCL; null until it is loaded, and set to null to have the next load build them
        /// again.
        /// </summary>
        public IList<IEDVM> IEDs
        {
            get { return iEDs; }
            set
            {
                iEDs = value;
                OnPropertyChanged("IEDs");
            }
        }

        private IED selectedIED;
        public IED SelectedIED
        {
            get { return selectedIED; }
            set
            {
                selectedIED = value;
                SelectedIEDIsEd2 = value != null && value.RelatedSCL.IsVersion2();
                OnPropertyChanged("SelectedIED");
            }
        }

        private bool? isGooseSelected;
        /// <summary>
        /// True: GOOSE control blocks are shown; false: sampled value control blocks; null: neither.
        /// </summary>
        public bool? IsGooseSelected
        {
            get { return isGooseSelected; }
            set
            {
                isGooseSelected = value;
                OnPropertyChanged("IsGooseSelected");
            }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Builds the IEDs of scl, or of the external SCL when scl is null. The same SCL is built again only
        /// after IEDs was cleared.
        /// </summary>
        public void LoadSCL(SCL scl = null)
        {
            scl = scl ?? DataSource.ExternalSCL;
            if (scl != SCL || IEDs == null)
            {
                SCL = scl;
                IEDs = scl?.IED?.Select(ied => new IEDVM(ied, scl)).ToList();
                if (IEDs != null)
                    SetLDevices();
            }
        }

        /// <summary>
        /// Shows under each IED its logical devices with GOOSE control blocks or with sampled value control
        /// blocks, as IsGooseSelected says; loads the SCL first when no IEDs are built.
        /// </summary>
        public void SetLDevices()
        {
            if (IEDs == null)
            {
                LoadSCL();
                return;
            }
            foreach (IEDVM ied in IEDs)
            {
                if (IsGooseSelected == null)
                    ied.LDevices = null;
                else
                    ied.LDevices = IsGooseSelected.Value ? ied.LDevicesGooseIn : ied.LDevicesSMVIn;
            }
        }
        #endregion
    }
}
