/*
 * Navigation group for report control blocks that can add them, up to the IED's ConfReportControl
 * maximum.
 */
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.Infrastructure.ExtensionMethods;

namespace IECConfig.ViewModels
{
    public class RCBGroupVM : IECElementGroupVM
    {
        public RCBGroupVM(IECInfo iecInfo, string id, string desc) : base(iecInfo, id, desc)
        {
        }

        public override bool Editable => true;

        public override void AddElement()
        {
            string ninst = GetNewInstance();
            // With one child the instance is 02, giving name and rptID rcb02 and DataSet Report
            // 02.
            tReportControl rep = new tReportControl(Name:"rcb" + ninst, DataSet:"Report " + ninst, rptID:"rcb" + ninst);
            // Requires SelectedLN and SelectedLD, since the block goes into the selected LN's
            // array and its view model uses both.
            SelectedLN.Model.ReportControl = SelectedLN.Model.ReportControl.AddToArray(rep);
            Children.Add(new IECElementVM(SelectedLD.Model, SelectedLN.Model, rep, this, Id));
        }

        protected override uint? MaxChildren => MainViewModel.ParentIED.Services.ConfReportControl.max;
    }
}
