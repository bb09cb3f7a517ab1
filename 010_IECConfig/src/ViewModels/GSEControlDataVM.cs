/*
 * Builds the general rows of a GOOSE control block (name, description, GOOSE ID and data set),
 * each bound to the tGSEControl model taken from the parent GSEControlVM. Name and data set become
 * read-only when the IED's GSE service settings mark cbName or datSet as Fix. Name, description
 * and GOOSE ID changes copy the model first and pass the old and new states to ExtMthds, so
 * references elsewhere in the IED follow the edit. A data set change goes through
 * RemoveControlBlockReferences instead.
 */
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.ICFDataManager.Operators;
using System.Collections.Generic;
using System.Linq;

namespace IECConfig.ViewModels
{
    public class GSEControlDataVM : IECDataViewModel, IItem
    {
        private readonly bool isCbNameFixed;
        private readonly bool isDatSetFixed;

        public GSEControlDataVM(GSEControlVM GSEControlVM)
        {
            Desc = "GOOSEControlBlock";
            Model = GSEControlVM.Model;
            Parent = GSEControlVM;
            isCbNameFixed = MainViewModel.ParentIED.Services.GSESettings?.cbName == tServiceSettingsNoDynEnum.Fix;
            isDatSetFixed = MainViewModel.ParentIED.Services.GSESettings?.datSet == tServiceSettingsEnum.Fix;
            LoadData();
        }
        /// <summary>
        /// Method creates all of the data of GSEControlBlock(5/5)
        /// </summary>
        internal void LoadData()
        {
            // Only data sets whose FCDAs all carry a functional constraint allowed for GOOSE
            // control blocks are offered. A data set with no FCDA list is offered as well, and a
            // logical node without data sets yields an empty list.
            List<tFCEnum> allowedfcs = ExtMthdsICF.GetAllowedFCsForGCBs(MainViewModel.IED);
            IEnumerable<string> dataSetNames = Parent.LN.DataSet == null ? Enumerable.Empty<string>() :
                from ds in Parent.LN.DataSet
                where ds.FCDA == null || ds.FCDA.All(fcda => allowedfcs.Contains(fcda.fc))
                select ds.name;
            // A new name must match the identifier pattern and must not appear among the names of
            // the GOOSE control blocks in the same logical node, a list that includes this block's
            // own name.
            CheckValue UniqueNameChecker = (val) => CheckString(val, @"[A-Za-z][0-9A-Za-z_]*", 1) &&
            CheckUniqueness(val.ToString(), Parent.LN.GSEControl.Select(gsec => gsec.name), null);
            SetValue GCBNameSetter = isCbNameFixed ? null : (val) => ChangeGCBName(val);
            SetValue DataSetSetter = isDatSetFixed ? null : (val) => ChangeGCBDataset(val);
            SetValue DescSetter = (val) => ChangeGCBDesc(val);
            SetValue AppIDSetter = (val) => ChangeGCBAppId(val);

            Children.Add(new IECAttributeVM("GOOSEName", () => Model.name, GCBNameSetter, UniqueNameChecker, 32, 1));
            Children.Add(new IECAttributeVM("Description", () => Model.desc, DescSetter, (val) => CheckString(val, @"[A-Za-z][0-9A-Za-z_]*", 1)));
            Children.Add(new IECAttributeVM("GOOSE ID", () => this.Model.appID, AppIDSetter,
                (val) => CheckString(val, @"^[ -~]+$", 1)));
            Children.Add(new IECAttributeVM("DataSet", () => Model.datSet, DataSetSetter, dataSetNames));
        }
        public tGSEControl Model { get; protected set; }
        public GSEControlVM Parent { get; private set; }
        private void ChangeGCBName(object value)
        {
            // The copy taken before the change keeps the old values, which ExtMthds receives
            // together with the edited model.
            tGSEControl oldModel = DataOperators.CloneObject(this.Model, false);
            this.Model.Name = value.ToString();
            ExtMthds.UpdateGSEControlReferences(oldModel, this.Model, MainViewModel.IED, Parent.LDevice.inst);

        }
        private void ChangeGCBDataset(object value)
        {
            string dataset = value == null ? null : value.ToString();
            this.Model.DatSet = dataset;
            // The last argument tells whether a data set is now assigned; choosing none passes
            // false.
            ExtMthds.RemoveControlBlockReferences(this.Model, Parent.LDevice.inst, MainViewModel.IED, !string.IsNullOrEmpty(dataset));
        }
        private void ChangeGCBDesc(object value)
        {
            tGSEControl oldModel = DataOperators.CloneObject(this.Model, false);
            this.Model.desc = value.ToString();
            ExtMthds.UpdateGSEControlReferences(oldModel, this.Model, MainViewModel.IED, Parent.LDevice.inst);
        }

        private void ChangeGCBAppId(object value)
        {
            tGSEControl oldModel = DataOperators.CloneObject(this.Model, false);
            this.Model.appID = value.ToString();
            ExtMthds.UpdateGSEControlReferences(oldModel, this.Model, MainViewModel.IED, Parent.LDevice.inst);

        }
    }
}
