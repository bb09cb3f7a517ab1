/*
 * Shows one data set of a logical node as an editable grid of its FCDA entries, with attributes
 * for the data set's name, description and owning node. The constructor makes sure an FCDA array
 * exists, then LoadData builds the rows and the attribute editors. Every change to the members
 * goes through LoadFCDAs(tFCDA[]), which records the old array for undo, replaces Model.FCDA and
 * rebuilds the rows. Drop and DeleteElements then flag the control blocks that name this data set
 * for a ConfRev update. When any of those blocks is a tControlWithIEDName, they also pass the
 * change on through the data set model.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using System.Collections.ObjectModel;
using GongSolutions.Wpf.DragDrop;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.ICFDataManager.Operators;

namespace IECConfig.ViewModels
{
    public class DataSetVM : IECDataGridVM, IDropValidation
    {
        private readonly tAnyLN lnode;
        /// <summary>
        /// Upper bound on the number of FCDA entries, taken from the parent IED's ConfDataSet
        /// service; only Drop checks it.
        /// </summary>
        private readonly uint maxFCDAs;
        /// <summary>
        /// Rebuilt in full by each LoadFCDAs call and exposed to the grid as ItemsList.
        /// </summary>
        private ObservableCollection<FCDAVM> fcdas;
        /// <summary>
        /// Null when the object is built from a data set, logical device and node directly.
        /// </summary>
        private IECElementVM iecElement;

        public DataSetVM(tDataSet dataSet, tLDevice ld, tAnyLN ln)
        {
            maxFCDAs = MainViewModel.ParentIED.Services.ConfDataSet.maxAttributes;
            Desc = "FCDAResGrp".Traduccion();
            Model = dataSet;
            // A data set read without members has no FCDA array; it gets an empty one, as a new
            // data set does.
            Model.FCDA = Model.FCDA ?? new tFCDA[0];
            lnode = ln;
            LDevice = ld;
            DummyVisible = false;
            Dummy = new Dummy(new FCDAVM(), null);
            LoadData();
        }

        public DataSetVM(IECElementVM iecElement) : this(iecElement.Element as tDataSet, iecElement.LD, iecElement.LN)
        {
            this.iecElement = iecElement;
        }

        internal void LoadData()
        {
            LoadFCDAs();

            // A name must start with a letter, followed only by letters, digits or underscores,
            // and must differ from the data set names in the same logical node.
            var checkName = new CheckValue(val => CheckString(val, @"[A-Za-z][0-9A-Za-z_]*") &&
                                                  CheckUniqueness(val.ToString(), lnode.DataSet.Select(ds => ds.name)));
            var setName = new SetValue(val => UpdateDatasetName(val.ToString()));

            var setDesc = new SetValue(val =>
            {
                UpdateDatasetDesc(val.ToString());
                // iecElement is set only by the IECElementVM constructor: a data set opened from
                // the data model view has no tree node whose text to refresh.
                iecElement?.UpdateDesc();
            });

            // Only the name and description have setters; the other four attributes are computed
            // from LDevice and lnode and are read-only.
            Attributes.Add(new IECAttributeVM("datset Name", ()=>Model.name, setName, checkName, maxLenght: 32));
            Attributes.Add(new IECAttributeVM("Description", () => Model.desc, setDesc));
            Attributes.Add(new IECAttributeVM("Logical Device", () => LDevice.inst));
            Attributes.Add(new IECAttributeVM("lnPrefix", () => lnode.GetlnPrefix()));
            Attributes.Add(new IECAttributeVM("lnClass", () => lnode.GetlnClass()));
            Attributes.Add(new IECAttributeVM("lnInst", () => lnode.GetLNodeInst()));
        }

        internal void LoadFCDAs(tFCDA[] newFCDAs)
        {
            // The current array is pushed together with this method before it is overwritten, so
            // the undo stack holds the state from before the change.
            MainViewModel.UndoRedo.Push(LoadFCDAs, Model.FCDA, "LoadFCDAs");
            Model.FCDA = newFCDAs;
            LoadFCDAs();
        }

        internal void LoadFCDAs()
        {
            // Rows wrap the same tFCDA objects as the model, and each row finds its index by
            // reference in Model.FCDA, so the rows match only the array they were built from.
            fcdas = new ObservableCollection<FCDAVM>(Model.FCDA.Select(fcda => new FCDAVM(this, fcda)));
            OnPropertyChanged("ItemsList");
        }

        public tDataSet Model { get; protected set; }

        public tLDevice LDevice { get; private set; }

        #region IDropTarget Members


        public override void Drop(IDropInfo dropInfo)
        {
            var fcdaVM = dropInfo.TargetItem as FCDAVM;

            // A drop onto empty grid space has no target row and appends at the end.
            var destIndex = fcdas.Count;
            tFCDA[] newFCDAs = null;
            if (fcdaVM != null)
            {
                // Example: dropping after the row at index 2 gives destIndex 3; dropping before it
                // gives 2.
                var inser = dropInfo.InsertPosition == RelativeInsertPosition.BeforeTargetItem ? 0 : 1;
                destIndex = (int) fcdaVM.Index.Value + inser;
            }

            // A collection of IFCDA from outside the grid is inserted as new entries; a single
            // FCDAVM row from this grid is moved.
            if (dropInfo.DragInfo.Data is IEnumerable<IFCDA>)
            {
                var tmpFCDAs = new List<tFCDA>();
                foreach (var fcda in dropInfo.DragInfo.Data as IEnumerable<IFCDA>)
                {
                    var newFCDA = new tFCDA
                    {
                        daName = string.IsNullOrEmpty(fcda.DAName) ? null : fcda.DAName,
                        doName = fcda.DOName,
                        fc = fcda.FC,
                        ldInst = fcda.LDInst,
                        lnClass = fcda.LNClass,
                        prefix = fcda.Prefix,
                        lnInst = fcda.Inst
                    };
                    tmpFCDAs.Add(newFCDA);
                }

                // The whole batch is checked at once: with 3 entries, a limit of 4 and 2 dropped,
                // 5 > 4 rejects the drop and nothing is inserted. Reaching exactly the limit is
                // allowed.
                if ((Model.FCDA.Count() + tmpFCDAs.Count()) > maxFCDAs)
                {
                    ThrowError("MaxElementsReached", Model.name);
                    return;
                }
                newFCDAs = Model.FCDA.InsertRange(destIndex, tmpFCDAs);
            }
            else
            {
                var fcdaSourceVM = dropInfo.DragInfo.Data as FCDAVM;
                // Dropping a row onto itself leaves newFCDAs null, so nothing changes.
                if (fcdaSourceVM != null && fcdaVM != fcdaSourceVM)
                {
                    newFCDAs = Model.FCDA.Move((int)fcdaSourceVM.Index.Value, destIndex);
                }
            }

            // When nothing was built (unknown data or a self-drop), no undo entry is pushed and no
            // control block is touched.
            if (newFCDAs == null) return;

            LoadFCDAs(newFCDAs);
            // Control blocks in this node are found by data set name; their ConfRev is flagged
            // because the data set's contents changed.
            var cbs = lnode.GetContainedCBs(Model.name);
            cbs.ForEach(cb => cb.ConfRevUpdate = true);
            if (cbs.OfType<tControlWithIEDName>().Any())
            {
                Model.AddFCDAs(cbs.OfType<tControlWithIEDName>(), MainViewModel.IED, LDevice.inst);
            }

        }


        /// <summary>
        /// Accepts only collections of IFCDA, and only when none of them matches an existing entry;
        /// a single duplicate rejects the whole collection.
        /// </summary>
        public bool ValidateDragValues(object sourceElement)
        {
            var fcdaSourceVM = sourceElement as IEnumerable<IFCDA>;

            if (fcdaSourceVM == null)
            {
                return false;
            }

            // An entry's key is its IEC path followed by its FC, so the same path with a different
            // FC counts as a different entry.
            var fcdas = Model.FCDA.Select(f => f.GetIECPathFromFCDA() + f.fc);
            return !fcdaSourceVM.Any(fcda => fcdas.Contains(fcda.FCDAPath + fcda.FC));
        }

        public void ApplyDragValues(int index, object sourceElement)
        {
        }

        #endregion

        public override bool CanDeleteItems => true;

        public override bool CanReorderItems => true;

        public override IList ItemsList => fcdas;

        /// <summary>
        /// An unchanged name returns before any cloning or reference update.
        /// </summary>
        protected void UpdateDatasetName(string newName)
        {
            if (newName.Equals(Model.name)) return;

            // The clone keeps the old state for UpdateDataSetReferences. The control blocks are
            // looked up by the old name, so they must be updated before Model.name changes.
            var oldTDataSet = DataOperators.CloneObject(Model);
            lnode.GetContainedCBs(Model.name).ForEach(cb => cb.DatSet = newName);
            Model.name = newName;

            oldTDataSet.UpdateDataSetReferences(Model, LDevice.inst, MainViewModel.IED);
        }

        protected void UpdateDatasetDesc(string newName)
        {
            if (newName.Equals(Model.desc)) return;

            // The same clone-then-update step as for renaming, so references see both the old and
            // the new description.
            var oldTDataSet = DataOperators.CloneObject(Model);
            Model.desc = newName;

            oldTDataSet.UpdateDataSetReferences(Model, LDevice.inst, MainViewModel.IED);
        }

        protected override void DeleteElements()
        {
            // The removed models are kept so that their references can be removed from the control
            // blocks after the array is replaced.
            var removedFCDAs =
                SelectedGridRows.Cast<FCDAVM>().Select(f => f.Model).ToList();
            //Remove FCDAs
            var updatedTFCDAs = Model.FCDA.Except(SelectedGridRows.Cast<FCDAVM>().Select(f => f.Model)).ToArray();

            LoadFCDAs(updatedTFCDAs);

            var cbs = lnode.GetContainedCBs(Model.name);
            cbs.ForEach(cb => cb.ConfRevUpdate = true);
            if (cbs.OfType<tControlWithIEDName>().Any())
            {
                Model.RemoveFCDAsReferences(removedFCDAs, cbs.OfType<tControlWithIEDName>(), LDevice.inst,
                    MainViewModel.IED.RelatedSCL);
            }
        }
    }
}
