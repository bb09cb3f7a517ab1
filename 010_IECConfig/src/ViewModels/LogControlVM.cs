/*
 * Groups a log control block into two items, which share the same tLogControl model: the general
 * data rows from LogControlDataVM and the trigger options from TrgOpsVM. The trigger options are
 * read-only when the IED's log settings mark trgOps as Fix.
 */
using IECConfig.Views;
using Microsoft.Practices.Unity;
using Cymemex.Common.ICFDataManager.ModelsCID;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace IECConfig.ViewModels
{
    public class LogControlVM : IECDataViewModel, IGroup
    {
        private bool isTrOptionsFixed;
        public LogControlVM(tLogControl logControl, tLDevice ld, tAnyLN ln)
        {
            Desc = "Log Control Block";
            Model = logControl;
            LDevice = ld;
            LN = ln;
            isTrOptionsFixed = MainViewModel.ParentIED.Services.LogSettings.trgOps == tServiceSettingsEnum.Fix;
            LoadLogControl();
        }
        /// <summary>
        /// Method creates LogControlBlock.(1/5)
        /// </summary>
        internal void LoadLogControl()
        {
            Items = new List<IItem>();
            // LogControlDataVM reads Model and LN from this object in its constructor, so both
            // must be set before LoadLogControl runs.
            LogControlData = new LogControlDataVM(this);
            Items.Add(LogControlData);
            // A missing TrgOps element is created here so the trigger options editor has a model to
            // bind to; this changes the model just by opening it.
            if (this.Model.TrgOps == null)
            {
                this.Model.TrgOps = new tTrgOps();
            }
            LogControlTrgOptsData = new TrgOpsVM(this, this.Model.TrgOps, isTrOptionsFixed, false);
            Items.Add(LogControlTrgOptsData);
        }
        public tLDevice LDevice { get; private set; }
        public tAnyLN LN { get; protected set; }
        public tLogControl Model { get; protected set; }
        public IList<IItem> Items { get; private set; }
        public LogControlDataVM LogControlData { get; private set; }
        public TrgOpsVM LogControlTrgOptsData { get; private set; }

    }
}
