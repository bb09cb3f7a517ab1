/*
 * Exposes the four optional SMV fields of a control block (refresh time, sample rate, data set and
 * security) as boolean attributes bound straight to the options model.
 */
using Microsoft.Practices.Unity;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Xceed.Wpf.Toolkit;
using Cymemex.Common.Infrastructure.Wpf;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ICFDataManager.Operators;

namespace IECConfig.ViewModels
{
    public class SampledValueOptFieldsVM : IECDataViewModel, IItem
    {
        public SampledValueOptFieldsVM(IECDataViewModel dataControlVM, tSampledValueControlSmvOpts SampledOptions)
        {
            Desc = "SMVOpts";
            Model = SampledOptions;
            Parent = dataControlVM;
            LoadData();
        }

        internal void LoadData()
        {
            // When the IED's SMV settings mark optFields as Fix, every setter below is null and
            // all four fields become read-only. A null SMVSettings leaves them editable.
            bool isLocked = MainViewModel.ParentIED.Services.SMVSettings?.optFields == tServiceSettingsEnum.Fix;
            // Each setter casts the incoming value to bool, so the editor must supply a boolean.
            var ChangeSMVOptRefreshime = isLocked ? null : new SetValue((val) => Model.refreshTime = (bool)val);
            var ChangeSMVOptSampleRate = isLocked ? null : new SetValue((val) => Model.sampleRate = (bool)val);
            var ChangeSMVOptDataSet = isLocked ? null : new SetValue((val) => Model.dataSet = (bool)val);
            var ChangeSMVOptSecurity = isLocked ? null : new SetValue((val) => Model.security = (bool)val);

            Children.Add(new IECAttributeVM("SMVRefreshTimeOpt", () => Model.refreshTime, ChangeSMVOptRefreshime));
            Children.Add(new IECAttributeVM("SMVSampleRateOpt", () => Model.sampleRate, ChangeSMVOptSampleRate));
            Children.Add(new IECAttributeVM("SMVDataSet", () => Model.dataSet, ChangeSMVOptDataSet));
            Children.Add(new IECAttributeVM("Security", () => Model.security, ChangeSMVOptSecurity));

        }

        public IECDataViewModel Parent { get; private set; }
        public tSampledValueControlSmvOpts Model { get; protected set; }
    }
}
