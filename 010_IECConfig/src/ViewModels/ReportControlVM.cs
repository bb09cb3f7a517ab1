/*
 * Assembles the editor for one report control block in its LN. LoadData adds the configuration
 * revision and fills Items with the general data, trigger options, optional fields and client
 * reservation, in that order. Missing TrgOps and RptEnabled elements are created on the model
 * itself, so opening the editor changes the model it is given.
 */
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.ResourceLibrary.Translation;
using System.Collections.Generic;

namespace IECConfig.ViewModels
{
    public class ReportControlVM : IECDataViewModel, IGroup
    {
        public tAnyLN LN { get; protected set; } // the container

        public tReportControl Model { get; protected set; } // the model of reportControl

        public IList<IItem> Items { get; private set; }

        public ReportControlDataVM RptData { get; private set; }

        public TrgOpsVM TrgOps { get; private set; }

        public OptFieldsVM OptFields { get; private set; }

        public RptEnabledVM RptEnabled { get; private set; }

        public ReportControlVM(tReportControl reportControl, tAnyLN ln)
        {
            Model = reportControl;
            Desc = UITextLookupConverter.Traduccion("General Info");
            LN = ln;
            // This flag is set before LoadData because TrgOpsVM receives it there; the field
            // itself is declared at the end of the class.
            isTrOptionsFixed = MainViewModel.ParentIED.Services.ReportSettings.trgOps == tServiceSettingsEnum.Fix;
            LoadData();
        }

        internal void LoadData()
        {
            Attributes.Add(new IECAttributeVM("ConfigurationRevision",
                () => Model.confRev));

            Items = new List<IItem>();

            RptData = new ReportControlDataVM(this);
            Items.Add(RptData);
            // A missing TrgOps element is created here, as RptEnabled below, so the trigger options
            // editor has a model to bind to.
            if (Model.TrgOps == null)
            {
                Model.TrgOps = new tTrgOps();
            }
            TrgOps = new TrgOpsVM(this, Model.TrgOps, isTrOptionsFixed, true);
            Items.Add(TrgOps);
            // OptFields must exist before the Buffered setter in RptData runs, since that setter
            // reads OptFields.BufferOverflow.
            OptFields = new OptFieldsVM(this, Model.OptFields);
            Items.Add(OptFields);

            if (Model.RptEnabled == null)
            {
                Model.RptEnabled = new tRptEnabled();
            }
            RptEnabled = new RptEnabledVM(this, Model.RptEnabled);
            Items.Add(RptEnabled);
        }
        private readonly bool isTrOptionsFixed;
    }
}
