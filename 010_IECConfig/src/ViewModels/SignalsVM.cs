/*
 * Presents a sequence-of-events signal list as an editable, reorderable data grid. The constructor
 * indexes the measurement groups, builds a template row, adds acronym columns and then loads rows.
 * LoadData registers this instance as the static SignalsGroup shared by all rows, so only the
 * latest instance is current. It also wraps the model list in a SyncCollection of SignalVM rows.
 * Dropping FCDAs inserts one new signal per entry at the drop index, and each collection change
 * renumbers all rows.
 */
using Microsoft.Practices.ObjectBuilder2;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.Infrastructure.Wpf;
using Cymemex.Common.ICFDataManager.Models;

namespace IECConfig.ViewModels
{
    public class SignalsVM : IECDataGridVM, IDropValidation
    {
        /// <summary>
        /// Ordinals that received columns, in the order the columns were added.
        /// </summary>
        public readonly List<short> AvailableAcronyms = new List<short>();
        public readonly List<MeasGroup> MeasGroupList = new List<MeasGroup>();
        public SyncCollection<SignalVM, Signal> SignalsListVM;
        public readonly Dictionary<byte, string> MeasGroupsDict;

        public SignalsVM(SoE_FR soE_FR)
        {
            Desc = "SoESignals";
            Model = soE_FR.Signals;
            // ToDictionary throws if two measurement groups share an Id.
            MeasGroupsDict = soE_FR.MeasGroups.MeasGroup.ToDictionary( r=>r.Id, r=>r.Desc);
            MeasGroupList.AddRange(soE_FR.MeasGroups.MeasGroup);
            DummyVisible = false;
            // Template row; GenerateAcronymEventColumns inserts acronym attributes into its
            // children.
            this.Dummy = new Dummy(new SignalVM(), null);
            GenerateAcronymEventColumns();
            LoadData();
        }

        internal void LoadData()
        {
            SignalVM.SignalsGroup = this;

            foreach (var signalModel in Model.SignalsList)
            {
                // Signals lacking acronyms or with an invalid path get them recomputed before rows
                // are built, so each row's A/E pairs follow its path.
                if (signalModel.Acronyms == null || !signalModel.IsPathValid)
                    signalModel.SetAcronyms();
            }

            SignalsListVM = new SyncCollection<SignalVM, Signal>(Model.SignalsList, 
                signal=> new SignalVM(parent: this, signal: signal));
            SignalsListVM.CollectionChanged += SignalsListVM_CollectionChanged;

            OnPropertyChanged("ItemsList");
        }

        private void SignalsListVM_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // New rows get this grid as parent. Every row's Index is then refreshed, since
            // insertions, removals and moves shift positions.
            if (e.NewItems!=null)
            {
                foreach (var newItem in e.NewItems)
                {
                    ((SignalVM) newItem).Parent = this;
                }
            }
            SignalsListVM.ForEach(s => s.Index.UpdateValue());
        }
 
        public Signals Model { get; protected set; }

        public override bool CanUserAddRows { get { return true; } }

        public override bool CanDeleteItems { get { return true; } }

        public override bool CanReorderItems { get { return true; } }

        public override IList ItemsList { get { return SignalsListVM; } }

        public bool ValidateDragValues(object sourceElement)
        {
            return sourceElement is IEnumerable<IFCDA>;
        }
        
        /// <summary>
        /// Each new signal starts with all events on. index++ gives consecutive positions, so three
        /// FCDAs dropped at 4 fill positions 4, 5 and 6 in source order.
        /// </summary>
        public void ApplyDragValues(int index, object sourceElement)

        {
            (sourceElement as IEnumerable<IFCDA>).Select(f => new SignalVM(parent: this,
                signal: CreateSignal(f.FCDAPath), initializeEvents: true))
                .ForEach(newSg => SignalsListVM.Insert(index++, newSg));
            // Needed after insertion, because CreateSignal generates columns before its signal is
            // in the list, so that call cannot see the new ordinals.
            GenerateAcronymEventColumns();
        }

        public Signal CreateSignal(string path)
        {
            // Adds the same '@' prefix that SignalVM.Path adds.
            Signal signal = new Signal("@" + path);
            GenerateAcronymEventColumns();
            return signal;
        }

        public override void AddElements()
        {
            // Adds a blank row; the collection-changed handler sets its parent.
            SignalsListVM.Add(new SignalVM());
        }

        #region Dynamic Events Column

        /// <summary>
        /// Walks the distinct acronym ordinals of all signals in ascending order. An ordinal that
        /// already has an A column skips its two columns; otherwise A and E columns are inserted at
        /// the running position and the ordinal is recorded. With existing ordinals 1 and 3 and a
        /// new 2, ordinal 1 keeps 9–10 and 2 takes 11–12, moving 3 to 13–14.
        /// </summary>
        public void GenerateAcronymEventColumns()
        {
            // Acronym columns start after the fixed columns.
            short miBaseIndex = SignalVM.AcronymsColumnIndex;

            foreach (var ord in Model.SignalsList
                .Where(s => s.Acronyms != null)
                .SelectMany(s => s.Acronyms.AcronymVals, (s, ac) => ac.Ord)
                .Distinct().Select(ord => ord)
                .OrderBy(ord => ord))
            {
                // Acronym exists
                if (Dummy.Children.Any(ch => ch.Desc == "A" + ord))
                {
                    miBaseIndex += 2;
                    continue;
                }
                AvailableAcronyms.Add(ord);
                Dummy.Children.Insert(miBaseIndex++,
                    new IECAttributeVM("A" + ord, isReadOnly: false, btype: "VisString"));
                Dummy.Children.Insert(miBaseIndex++,
                    new IECAttributeVM("E" + ord, isReadOnly: false, btype: "VisString"));
            }
        }

        #endregion
    }
}
