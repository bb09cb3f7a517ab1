/*
 * Presents a MeasGroup as an editable grid of MeaVM rows, kept in step with the model's Meas list
 * through a SyncCollection. Rows can be added, deleted, reordered or created by dropping FCDAs.
 * Every change to the collection recomputes each row's Index.
 */
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure.Wpf;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Microsoft.Practices.ObjectBuilder2;

namespace IECConfig.ViewModels
{
    public class MeasGroupVM : IECDataGridVM, IDropValidation
    {
        public MeasGroupVM(GenericElementVM element)
        {
            this.element = element;
            Model = (MeasGroup)element.Element;

            Desc = "MEAs";
            DummyVisible = false;
            Dummy = new Dummy(new MeaVM(), null);
            LoadMeas();
        }

        internal void LoadMeas()
        {
            // This must run before the collection is built, because each new MeaVM reads its Index
            // position through this static group.
            MeaVM.MeasGroup = this;

            meas = new SyncCollection<MeaVM, Mea>(Model.Meas, mea => new MeaVM(mea));

            // UpdateDesc is called after the text is stored, so the element shows the new
            // description.
            var changeDesc = new SetValue((val) => { Model.Desc = val.ToString(); element.UpdateDesc(); });
            Attributes.Add(new IECAttributeVM("Description", () => Model.Desc, changeDesc, () => Model.IsDescValid));

            meas.CollectionChanged += Meas_CollectionChanged;
            // ItemsList now returns a new collection, so bound views are told to read it again.
            OnPropertyChanged("ItemsList");
        }

        private void Meas_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // One insert or removal shifts the position of every row after it, so every Index is
            // refreshed, not only the changed row.
            meas.ForEach(m => m.Index.UpdateValue());
        }

        public MeasGroup Model { get; protected set; }

        public override void AddElements()
        {
            meas.Add(new MeaVM(new Mea()));
        }

        public bool ValidateDragValues(object sourceElement)
        {
            return sourceElement is IEnumerable<IFCDA>;
        }

        /// <summary>
        /// Inserts one row per FCDA at consecutive positions, with each path prefixed by '@'.
        /// Dropping three FCDAs at index 2 fills positions 2, 3 and 4.
        /// </summary>
        public void ApplyDragValues(int index, object sourceElement)
        {
            (sourceElement as IEnumerable<IFCDA>).Select(f => new MeaVM(new Mea() { Path = "@" + f.FCDAPath })).ForEach(newm => meas.Insert(index++, newm));
        }

        private Cymemex.Common.Infrastructure.Wpf.SyncCollection<MeaVM, Mea> meas;
        private GenericElementVM element;

        public override bool CanUserAddRows { get { return true; } }
        public override bool CanDeleteItems { get { return true; } }
        public override bool CanReorderItems { get { return true; } }
        public override IList ItemsList { get { return meas; } }
    }
}
