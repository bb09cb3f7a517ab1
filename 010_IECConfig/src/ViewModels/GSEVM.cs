/*
 * Builds the address rows of a GSE entry. It reuses the four rows made by a ControlBlockVM for the
 * same model and then adds MinTime and MaxTime rows. The time setters convert the entry to
 * decimal, store it only when it differs, and then refresh the control block address references
 * under the parent IED's name.
 */
using Cymemex.Common.ICFDataManager.ModelsCID;

namespace IECConfig.ViewModels
{
    public class GSEVM : IECDataViewModel, IItem
    {
        public GSEVM(GSEControlVM gseControlVM, tGSE gse, tLDevice ld)
        {
            Desc = "Address";
            Model = gse;
            Parent = gseControlVM;
            LDevice = ld;
            LoadData();
        }
        /// <summary>
        /// Method creates all of the data of GSE(4/5)
        /// </summary>
        internal void LoadData()
        {
            // ControlBlockVM adds its rows to its own Children, so they are copied here to show
            // them directly, while ControlBlockData keeps their owner.
            ControlBlockData = new ControlBlockVM(this, Model);
            foreach (IECDataViewModel item in ControlBlockData.Children)
            {
                Children.Add(item);
            }
            // Missing MinTime and MaxTime elements are created here, with the usual retransmission
            // times, so their editors have a model to bind to.
            if (Model.MinTime == null)
            {
                Model.MinTime = new tDurationInMilliSec { Value = 10 };
            }
            if (Model.MaxTime == null)
            {
                Model.MaxTime = new tDurationInMilliSec { Value = 2000 };
            }
            SetValue minTimeSetter = (val) => MinTime(val);
            Children.Add(new IECAttributeVM("MinTime(mseg)", () => this.Model.MinTime.Value, minTimeSetter));
            SetValue maxTimeSetter = (val) => MaxTime(val);
            Children.Add(new IECAttributeVM("MaxInterval(mseg)", () => this.Model.MaxTime.Value, maxTimeSetter));
        }
        private void MinTime(object value)
        {
            // A null entry is stored as 0, and text such as "20" converts to 20; a non-numeric
            // entry makes Convert.ToDecimal throw.
            decimal val = value == null ? 0 : System.Convert.ToDecimal(value);
            if (Model.MinTime.Value != val)
            {
                Model.MinTime.Value = val;
                ExtMthds.UpdateControlBlockAddressesReferences(this.Model, MainViewModel.ParentIED.name);
            }
        }
        private void MaxTime(object value)
        {
            decimal val = value == null ? 0 : System.Convert.ToDecimal(value);
            if (Model.MaxTime.Value != val)
            {
                Model.MaxTime.Value = val;
                ExtMthds.UpdateControlBlockAddressesReferences(this.Model, MainViewModel.ParentIED.name);
            }
        }
        public GSEControlVM Parent { get; private set; }
        public tGSE Model { get; protected set; }
        public ControlBlockVM ControlBlockData { get; private set; }
        public tLDevice LDevice { get; private set; }
    }
}
