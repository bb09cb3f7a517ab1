/*
 * Exposes trigger options as boolean attributes bound to a tTrgOps model. When isTrgOptionFix is
 * true every setter is null. The GeneralInterrogation attribute is added only when viewGIField is
 * true, which ReportControlVM passes.
 */
namespace IECConfig.ViewModels
{
    public class TrgOpsVM : IECDataViewModel, IItem
    {
        private bool viewGI;
        private bool isTrgOptFix;
        public IECDataViewModel Parent { get; private set; }
        public tTrgOps Model { get; protected set; }

        public TrgOpsVM(IECDataViewModel dataControlVM, tTrgOps trgOptions, bool isTrgOptionFix, bool viewGIField = false)
        {
            Desc = "TriggerOptions";
            Model = trgOptions;
            Parent = dataControlVM;
            isTrgOptFix = isTrgOptionFix;
            viewGI = viewGIField;

            LoadData();
        }

        internal void LoadData()
        {
            SetValue setdchg = isTrgOptFix ? null :
                (val) => Model.dchg = (bool)val;

            SetValue setqchg = isTrgOptFix ? null :
                (val) => Model.qchg = (bool)val;

            SetValue setdupd = isTrgOptFix ? null :
                (val) => Model.dupd = (bool)val;

            SetValue setperiod = isTrgOptFix ? null :
                (val) => Model.period = (bool)val;

            // The gi setter is built even when the attribute stays hidden, in which case it is
            // never used.
            SetValue setgi = isTrgOptFix ? null :
                (val) => Model.gi = (bool)val;

            Children.Add(new IECAttributeVM("DataChange",
                () => Model.dchg, setdchg));
            Children.Add(new IECAttributeVM("QualityChange",
                () => Model.qchg, setqchg));
            Children.Add(new IECAttributeVM("DataUpdate",
                () => Model.dupd, setdupd));
            Children.Add(new IECAttributeVM("integrity",
                () => Model.period, setperiod));

            // viewGIField defaults to false, so callers relying on the default get four options
            // rather than five.
            if (viewGI)
            {
                Children.Add(new IECAttributeVM("GeneralInterrogation",
                    () => Model.gi, setgi));
            }
        }
    }
}
