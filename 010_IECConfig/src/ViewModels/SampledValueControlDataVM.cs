/*
 * Builds the editable data attributes of one sampled value control block: name, description, SMV
 * identifier, data set and number of ASDUs. Changes to the name, description, identifier and ASDU
 * count first snapshot the model. The old copy and the updated model then go to
 * UpdateSampledValueControlReferences. A data set change instead asks the model to remove its
 * control block references.
 */
using Microsoft.Practices.Unity;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Xceed.Wpf.Toolkit;
using Cymemex.Common.Infrastructure.Wpf;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ICFDataManager.Operators;
using System;
using System.ComponentModel;
using System.Linq;

namespace IECConfig.ViewModels
{
    public class SampledValueControlDataVM : IECDataViewModel, IItem
    {
        private readonly bool isCbNameFixed;
        private readonly bool isDatSetFixed;

        public SampledValueControlDataVM(SampledValueControlVM sampledValueControlVM, tSampledValueControl sampledValueControl)
            : base()
        {
            Desc = "Sampled Value Control Block (MSVCB)";
            // The name and data set become read-only when the service settings mark them Fix. A
            // null SMVSettings leaves the name and data set editable.
            this.isCbNameFixed = MainViewModel.ParentIED.Services.SMVSettings?.cbName == tServiceSettingsNoDynEnum.Fix;
            this.isDatSetFixed = MainViewModel.ParentIED.Services.SMVSettings?.datSet == tServiceSettingsEnum.Fix;

            Model = sampledValueControl;

            Parent = sampledValueControlVM;

            LoadData();
        }

        internal void LoadData()
        {
            var ln0 = Parent.LDevice.LN0;

            // Offers only data sets whose FCDAs all pass IsSVA against the first IED and the data
            // type templates. A data set with null FCDA is also offered, while one with a single
            // failing FCDA is left out.
            var datasetValues = ln0.DataSet == null ? Enumerable.Empty<string>() : ln0.DataSet.Where(ds => ds.FCDA == null || ds.FCDA.All(
                    fcda => fcda.IsSVA(MainViewModel.IED.RelatedSCL.IED[0], MainViewModel.IED.RelatedSCL.DataTypeTemplates))).Select(ds => ds.name);


            // When the matching fixed flag is set, no setter is passed, which keeps the attribute
            // read-only.
            var changeSMVName = isCbNameFixed ? null : new SetValue((val) => ChangeSMVName(val));
            var changeDataset = isDatSetFixed ? null : new SetValue((val) => ChangeSMVDataset(val));

            var changeSMVDesc = new SetValue((val) => ChangeSMVDesc(val));
            var changeSMVId = new SetValue((val) => ChangeSMVId(val));
            var changeNumASDU = new SetValue((val) => ChangenofASDU(val));

            Children.Add(new IECAttributeVM("SMVName", () => Model.name, changeSMVName, 
                val => CheckString(val, @"[A-Za-z][0-9A-Za-z_]*", 1), 32, 1));
            
            Children.Add(new IECAttributeVM("Description", () => Model.desc, changeSMVDesc));
            // The pattern accepts only printable ASCII from space to tilde, so "SV 01" passes and
            // a string with an accented letter fails.
            Children.Add(new IECAttributeVM("SMVIdentifier", () => Model.smvID, changeSMVId, 
                val => CheckString(val, @"^[ -~]+$", 1), 129, 1) { BType="VisString" });
            Children.Add(new IECAttributeVM("DataSet", () => Model.datSet, changeDataset, datasetValues));
            Children.Add(new IECAttributeVM("NumberOfASDUs", () => Model.nofASDU, changeNumASDU, 
                val => CheckLimits(val, max:2, min:1)));
        }

        public SampledValueControlVM Parent { get; private set; }
        public tSampledValueControl Model { get; protected set; }

        private void ChangeSMVName(object value)
        {
            // The clone keeps the values from before the change, so the reference update receives
            // both the old and the updated block.
            var oldSMVValue = DataOperators.CloneObject(Model);
            Model.Name = value.ToString();
            oldSMVValue.UpdateSampledValueControlReferences(Model, MainViewModel.IED, Parent.LDevice.inst);
        }

        private void ChangeSMVDesc(object value)
        {
            var oldSMVValue = DataOperators.CloneObject(Model);
            Model.desc = value.ToString();
            oldSMVValue.UpdateSampledValueControlReferences(Model, MainViewModel.IED, Parent.LDevice.inst);
        }
        private void ChangeSMVId(object value)
        {
            var oldSMVValue = DataOperators.CloneObject(Model);
            Model.SmvID = value.ToString();
            oldSMVValue.UpdateSampledValueControlReferences(Model, MainViewModel.IED, Parent.LDevice.inst);
        }
        private void ChangeSMVDataset(object value)
        {
            // A null value clears the data set name. The last argument is true only when the new
            // name is non-empty.
            var newDataSet = value?.ToString();
            Model.DatSet = newDataSet;
            Model.RemoveControlBlockReferences(Parent.LDevice.inst, MainViewModel.IED, !string.IsNullOrEmpty(newDataSet));
        }

        private void ChangenofASDU(object value)
        {
            var oldSMVValue = DataOperators.CloneObject(Model);
            // Convert.ToUInt32 turns "2" into 2 and throws for text that is not a number.
            Model.nofASDU = Convert.ToUInt32(value);
            oldSMVValue.UpdateSampledValueControlReferences(Model, MainViewModel.IED, Parent.LDevice.inst);
        }

    }
}
