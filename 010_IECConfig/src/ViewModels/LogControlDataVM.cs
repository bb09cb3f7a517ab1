/*
 * Builds the general rows of a log control block: log name, description, data set, integrity
 * period and reason code. All of them read from and write straight to the tLogControl shared with
 * the parent LogControlVM. Log name, data set and integrity period lose their setter when the
 * IED's log settings mark cbName, datSet or intgPd as Fix. Log name and data set are picked from
 * the names of the logs and data sets in the parent's logical node.
 */
using System.Collections.Generic;
using System.Linq;

namespace IECConfig.ViewModels
{
    public class LogControlDataVM : IECDataViewModel, IItem
    {

        private readonly bool isCbNameFixed;
        private readonly bool isIntgPdFixed;
        private readonly bool isDatSetFixed;
        public LogControlDataVM(LogControlVM GSEControlVM)
        {
            Desc = "LogControlBlock";
            Model = GSEControlVM.Model;
            Parent = GSEControlVM;
            isCbNameFixed = MainViewModel.ParentIED.Services.LogSettings.cbName == tServiceSettingsNoDynEnum.Fix;
            isIntgPdFixed = MainViewModel.ParentIED.Services.LogSettings.intgPd == tServiceSettingsEnum.Fix;
            isDatSetFixed = MainViewModel.ParentIED.Services.LogSettings.datSet == tServiceSettingsEnum.Fix;
            LoadData();
        }
        /// <summary>
        /// Method loads all the data of the LogControlBlock.
        /// </summary>
        internal void LoadData()
        {
            IEnumerable<string> dataSetNames = Parent.LN.DataSet == null ? Enumerable.Empty<string>() : Parent.LN.DataSet.Select(ds => ds.name);
            IEnumerable<string> logNames = Parent.LN.Log == null ? Enumerable.Empty<string>() : Parent.LN.Log.Select(log => log.name);
            // A data set passes only if no log control block in the same logical node already uses
            // it, and that list includes this block.
            CheckValue dataSetChecker = (val) => CheckUniqueness(val, Parent.LN.LogControl.Select(lc => lc.datSet), "Invalid value- dataSet must be unique");
            SetValue dataSetSetter = isDatSetFixed ? null : (val) => this.Model.DatSet = (val != null) ? val.ToString() : null;
            SetValue logNameSetter = isCbNameFixed ? null : (val) => this.Model.logName = (val != null) ? val.ToString() : null;
            // Convert.ToUInt32 turns a null entry into 0 and throws on a negative or non-numeric
            // one.
            SetValue IntgPdSetter = isIntgPdFixed ? null : (val) => this.Model.intgPd = System.Convert.ToUInt32(val);

            Children.Add(new IECAttributeVM("LogName", () => this.Model.logName, logNameSetter, logNames));
            Children.Add(new IECAttributeVM("Description", () => this.Model.desc, (val) => this.Model.desc = val.ToString()));
            Children.Add(new IECAttributeVM("DataSet", () => this.Model.datSet, dataSetSetter,
                dataSetNames, dataSetChecker));
            Children.Add(new IECAttributeVM("IntgPd", () => this.Model.intgPd, IntgPdSetter));
            Children.Add(new IECAttributeVM("reasonCode", () => this.Model.reasonCode, (val) => this.Model.reasonCode = (bool)val));
        }
        public tLDevice LDevice { get; private set; }
        public tLogControl Model { get; protected set; }
        public LogControlVM Parent { get; private set; }
    }
}
