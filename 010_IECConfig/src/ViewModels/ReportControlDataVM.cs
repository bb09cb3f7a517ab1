/*
 * Builds the editable attributes of a report control block from its tReportControl model. Each
 * setting that the IED's report settings mark Fix gets a null setter, decided once in the
 * constructor, while Description and Buffered always keep one. The Buffered setter reaches into
 * Parent.OptFields, so it only works once ReportControlVM has finished loading, since that object
 * is created after this one.
 */
using System;
using static Cymemex.Common.ICFDataManager.ModelsCID.ExtMthdsICF;
using static Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter;
using System.Linq;

namespace IECConfig.ViewModels
{
    public class ReportControlDataVM : IECDataViewModel, IItem
    {            
        public ReportControlVM Parent { get; private set; }
        public tReportControl Model { get; protected set; }

        private readonly bool isCbNameFixed;
        private readonly bool isIntgPdFixed;
        private readonly bool isRptIDFixed;
        private readonly bool isDatSetFixed;
        private readonly bool isBufTimeFixed;

        public ReportControlDataVM(ReportControlVM reportControlVM)
        {
            Desc = "ReportControlBlock";
            // cbName is compared against tServiceSettingsNoDynEnum while the other four use
            // tServiceSettingsEnum. All five flags are captured here, before LoadData reads them.
            isCbNameFixed = MainViewModel.ParentIED.Services.ReportSettings.cbName == tServiceSettingsNoDynEnum.Fix;
            isIntgPdFixed = MainViewModel.ParentIED.Services.ReportSettings.intgPd == tServiceSettingsEnum.Fix;
            isRptIDFixed = MainViewModel.ParentIED.Services.ReportSettings.rptID == tServiceSettingsEnum.Fix;
            isBufTimeFixed = MainViewModel.ParentIED.Services.ReportSettings.bufTime == tServiceSettingsEnum.Fix;
            isDatSetFixed = MainViewModel.ParentIED.Services.ReportSettings.datSet == tServiceSettingsEnum.Fix;
            Model = reportControlVM.Model;
            Parent = reportControlVM;

            LoadData();
        }

        internal void LoadData()
        {
            SetValue set = isCbNameFixed ? null :
                (val) => Model.Name = val.ToString()!;

            // The name must start with a letter, continue with letters, digits or underscores, and
            // not clash with the names of the report control blocks in the same LN; "rcb_1" fits
            // the pattern and "1rcb" does not.
            CheckValue rcbName = val => CheckString(val, @"[A-Za-z][0-9A-Za-z_]*", 1) &&
                                        CheckUniqueness(val.ToString(), Parent.LN.ReportControl.Select(rcb => rcb.name));

            CheckValue channelName = val => CheckString(val, @"[A-Za-z][0-9A-Za-z_]*", 1);

            var allowedfcs = MainViewModel.IED.GetAllowedFCsForRCBs();
            // Only datasets of this LN whose every FCDA has a functional constraint allowed for
            // report control blocks are offered, and a dataset with no FCDA list passes. For
            // example, a dataset with ST and MX members appears only if both are allowed. With no
            // datasets the list is empty.
            var options = Parent.LN.DataSet == null 
                          ? Enumerable.Empty<string>() 
                          : Parent.LN.DataSet.Where(ds => ds.FCDA == null || ds.FCDA.All(fcda => allowedfcs.Contains(fcda.fc))).Select(ds => ds.name);

            SetValue setDatSet = isDatSetFixed ? null :
                (val) => Model.DatSet = val.ToString()!;

            SetValue setBufTime = isBufTimeFixed ? null :
                (val) => Model.bufTime = Convert.ToUInt32(val);

            SetValue setRptID = isRptIDFixed ? null :
                (val) => Model.rptID = val.ToString()!;

            SetValue setIntgPd = isIntgPdFixed ? null :
                (val) => Model.intgPd = Convert.ToUInt32(val);

            Children.Add(new IECAttributeVM("BufTime",
                () => Model.bufTime, setBufTime));
            Children.Add(new IECAttributeVM("ReportName",
                () => Model.name, set, rcbName, 32, 1));
            Children.Add(new IECAttributeVM("Description",
                () => Model.desc, (val) => Model.desc = val.ToString()!, null, channelName));
            Children.Add(new IECAttributeVM("DataSet",
                () => Model.datSet, setDatSet, options));
            Children.Add(new IECAttributeVM("ReportIdentifier",
                () => Model.rptID, setRptID, null, 129, 1));
            Children.Add(new IECAttributeVM("IntgPd",
                () => Model.intgPd, setIntgPd));
            // Buffered always has a setter, whatever the report settings say, and it also updates
            // the optional fields through SetBufferedVal.
            Children.Add(new IECAttributeVM("Buffered",
                () => Model.buffered, val => SetBufferedVal(val)));
            }

            /// <summary>
            /// Turning buffering off also clears and locks BufferOverflow, since that field only
            /// applies to buffered reports; turning it on unlocks it, unless the optional fields
            /// are fixed, but leaves its value unchanged.
            /// </summary>
            private void SetBufferedVal(object val)
            {
                // The cast requires a boxed bool; anything else throws before the model or
                // BufferOverflow is changed.
                bool valBool = (bool)val;
                Model.buffered = valBool;
                //reset "BufferOverflow" value
                if (!valBool)
                    Parent.OptFields.BufferOverflow.Value = false;

                //lock the option "BufferOverflow" if the buffer is "false" or the optional fields are fixed
                Parent.OptFields.BufferOverflow.IsReadOnly = !valBool || MainViewModel.ParentIED.Services.ReportSettings.optFields == tServiceSettingsEnum.Fix;
        }
    }
}
