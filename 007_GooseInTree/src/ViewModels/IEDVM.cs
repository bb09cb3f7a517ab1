using Cymemex.Common.ICFDataManager.ModelsCID;
using System.Collections.Generic;
using System.Linq;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.Infrastructure.IComparers;

namespace GooseInTree.ViewModels
{
    public class IEDVM : CustomViewModelBase
    {
        public IEDVM(tIED ied, SCL scl)
        {
            Model = ied;
            ParentSCL = scl;
            // Only logical devices whose LN0 has GSEControl and that yield at least one control
            // with a dataset are kept. They are sorted naturally by inst, so "LD2" comes before
            // "LD10".
            LDevicesGooseIn = ied.GetAllLDevices().Where(ld => ld.LN0.GSEControl != null).Select(ld => new LDeviceVM(ld, this)).Where(ldgsevm => ldgsevm.Controls.Count > 0).OrderBy(ldev => ldev.Model.inst, new NaturalStringComparer()).ToList();
            // Same filter as goose, but on SampledValueControl, with goose set to false.
            LDevicesSMVIn = ied.GetAllLDevices().Where(ld => ld.LN0.SampledValueControl != null).Select(ld => new LDeviceVM(ld, this, false)).Where(ldgsevm => ldgsevm.Controls.Count > 0).OrderBy(ldev => ldev.Model.inst, new NaturalStringComparer()).ToList();
            // Without client services on the IED, ClientReportIED stays false.
            if (ied.Services != null && ied.Services.ClientServices != null)
            {
                ClientReportIED = ied.Services.ClientServices.bufReport || ied.Services.ClientServices.unbufReport;
            }
            // Only report-capable access points are kept. ProcessServers runs after AccessPoints
            // is assigned, because ServerAt lookups search this list.
            AccessPoints = ied.AccessPoint.Select(ap => new AccessPointVM(ap, this)).Where(ap => ap.IsVisible).ToList();
            AccessPoints.ForEach(ap => ap.ProcessServers());
            // The IED is visible when at least one access point supports reports.
            IsVisible = AccessPoints.Any();
        }

        #region properties
        public tIED Model { get; private set; }

        public SCL ParentSCL { get; private set; }

        /// <summary>
        /// REPORTS are found in access points. 
        /// To avoid overview ALL access points are checked for report parents.
        /// When at least one AccessPoint has a report element the IED is connected as client/server either bufferd/unbufferd
        /// </summary>
        public bool ClientReportIED { get; private set; }

        public IList<LDeviceVM> LDevicesGooseIn { get; private set; }

        public IList<LDeviceVM> LDevicesSMVIn { get; private set; }

        private IList<LDeviceVM> lDevices;
        public IList<LDeviceVM> LDevices
        {
            get
            {
                return lDevices;
            }
            set
            {
                lDevices = value;
                OnPropertyChanged("LDevices");
            }
        }

        public IList<AccessPointVM> AccessPoints { get; private set; }
        #endregion
    }
}
