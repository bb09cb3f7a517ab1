/*
 * Wraps one logical device (tLDevice) for the editor tree, with LN0 held apart in a one-item
 * collection and the other logical nodes wrapped as LNodeVM children. Mapping onto a logical
 * device of a different IED pairs its nodes by prefix, class and instance and hands each pair to
 * LNodeVM.MapElement. Reordering is only allowed within the same IED. New nodes are built from an
 * LNodeEdition, filled from a dialog or a given class, and become either the new LN0 or an
 * undoable child. Validity, removal and apply operations run over every node in LNodes.
 */
using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.Services;
using Cymemex.Common.Infrastructure.UIHelpers;
using Cymemex.Common.Infrastructure.Wpf;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ResourceLibrary.Translation;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Cymemex.Common.ICFDataManager.ModelsCID;
using IECDynamicModel.Views;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ICFDataManager;
using System.Windows.Input;

namespace IECDynamicModel.ViewModels
{
    public class LDeviceVM : CustomViewModel<tLDevice>, IReorderable, ICanAddChild, IMapeable<LDeviceVM>
    {
        private tLDevice model;
        private LDeviceVM mapedLD;

        public LDeviceVM(tLDevice lDevice, AccessPointVM apVM)
        {
            model = lDevice;
            this.Parent = apVM;
            this.ParentIED = apVM.ParentIED;
            // LN0 lives as item 0 of this collection and the LN0 property reads and replaces that
            // item, so the collection must never be emptied.
            LN0asCollection = new ObservableCollection<LNodeVM>() { new LNodeVM(lDevice.LN0, this) };
            // Children is only built when the device has an LN list; the SyncCollection wraps each
            // tLN, cast to tAnyLN, in an LNodeVM.
            if (lDevice.LN != null)
                this.Children = new SyncCollection<LNodeVM, tAnyLN>(lDevice.LN.CastList<tLN, tAnyLN>(), ln => new LNodeVM(ln, this));
        }

        public override tLDevice Model
        {
            get { return model; }
        }

        public string Desc
        {
            // Shows inst, two spaces, then desc, or ldName when desc is null; e.g. inst "LD1",
            // desc null, ldName "Prot" gives "LD1  Prot". Setting it writes only desc.
            get { return this.Model.inst + "  " + (Model.desc ?? this.Model.ldName); }
            set
            {
                Model.desc = value;
                OnPropertyChanged("Desc");
            }
        }

        public string Inst
        {
            get { return this.Model.inst; }
            set
            {
                this.Model.inst = value;
                // Raises "Desc" because the display text is built from inst.
                OnPropertyChanged("Desc");
            }
        }

        public string LDName
        {
            get { return this.Model.ldName; }
            set
            {
                this.Model.ldName = value;
                OnPropertyChanged("Desc");
            }
        }

        public LDeviceVM MappedElement
        {
            get
            {
                return mapedLD;
            }

            set
            {
                mapedLD = value;
                OnPropertyChanged("MappedElement");
            }
        }

        public LNodeVM LN0
        {
            get
            {
                return LN0asCollection[0];
            }

            set
            {
                LN0asCollection[0] = value;
                // Writes the new node back into the tLDevice; the as-cast yields null for a model
                // that is not LN0.
                this.model.LN0 = value.Model as LN0;

            }
        }

        public ObservableCollection<LNodeVM> LN0asCollection { get; private set; }

        /// <summary>
        /// Children first, LN0 last, so code walking LNodes reaches LN0 after the others.
        /// </summary>
        public IEnumerable<LNodeVM> LNodes { get { return this.Children.ConcatSingle(LN0); } }

        public bool IsRootLD
        {
            // An LD counts as root when its LN0 has no "GrRef" DOI.
            get { return LN0.Model.GetDOI("GrRef") == null; }
        }

        public bool IsConfigValid
        {
            get { return LNodes.All(ln => ln.IsConfigValid); }
        }
        /// <summary>
        /// Only raises the notification so bindings re-read IsConfigValid;
        /// LNodeVM.CheckLNConfigured calls it after an edit.
        /// </summary>
        internal void CheckLDConfigured()
        {
            OnPropertyChanged("IsConfigValid");
        }

        public bool CanReorder(object source)
        {
            LDeviceVM sourceLD = source as LDeviceVM;
            return sourceLD != null && sourceLD.ParentIED == this.ParentIED;
        }
        public bool CanMapElement(object source)
        {
            LDeviceVM sourceLD = source as LDeviceVM;
            // The reverse of CanReorder: mapping needs an LD of another IED.
            return sourceLD != null && sourceLD.ParentIED != this.ParentIED;
        }

        public void MapElement(object source)
        {
            LDeviceVM sourceLD = source as LDeviceVM;
            // All node mappings share one undo transaction, since each LNodeVM.MappedElement set
            // pushes its own undo entry.
            using (new UndoTransaction(MainViewModel.UndoRedo, "MapElement", false))
            {
                using (new OverrideCursor(Cursors.Wait))
                {
                    this.MappedElement = sourceLD;
                    // A null source clears the mapping here and on every node below.
                    if (sourceLD == null)
                    {
                        this.LNodes.ForEach(d => d.MapElement(null));
                        return;
                    }

                    foreach (var sourceLNVM in sourceLD.LNodes)
                    {
                        // Nodes match on prefix+class+instance; source nodes with no match are
                        // skipped, and SingleOrDefault throws if two targets share a name.
                        var targetLNVM = this.LNodes.SingleOrDefault(ln => sourceLNVM.Model.GetPrefixlnClassInst() == ln.Model.GetPrefixlnClassInst());
                        if (targetLNVM != null)
                        {
                            targetLNVM.MapElement(sourceLNVM);
                        }

                    }
                }


            }
        }

        public void AddLNode(LNodeVM ln, int? index = null)
        {
            // The undo entry calls Remove on the node, so undoing the add takes it out again.
            MainViewModel.UndoRedo.Push<LNodeVM>(p => p.Remove(), ln, "AddLNode");
            if (index == null)
                this.Children.Add(ln);
            else
                this.Children.Insert(index.Value, ln);
        }

        public bool CanAddChild
        {
            get { return true; }
        }
        public IModel<object> AddChild()
        {
            LNodeEdition lnEdition = new LNodeEdition(this);
            LNConfigView dlg = new LNConfigView(lnEdition, UITextLookupConverter.Traduccion("Add") + " LNode");
            // ShowDialog returns bool?; any result but true, such as cancel, returns null and adds
            // nothing.
            if (dlg.ShowDialog() == true)
            {
                return AddChild(lnEdition);
            }
            return null;
        }

        public IModel<object> AddChild(LNClass lnCLass)
        {
            LNodeEdition lnEdition = new LNodeEdition(this);
            lnEdition.SelectedLNClass = lnCLass;
            return AddChild(lnEdition);
        }

        private IModel<object> AddChild(LNodeEdition lnEdition)
        {
            // Passes null as the existing type, unlike LNodeVM.ApplyEditionChanges, which passes
            // the node's current type.
            tLNodeType lnType = MainViewModel.AddUserLnNodeType(lnEdition.SelectedLNClassVM, null);
            tAnyLN ln;
            // LLN0 is created without instance or prefix.
            if (lnType.lnClass == "LLN0") ln = MainViewModel.SCL.NewLNode(lnType);
            else ln = MainViewModel.SCL.NewLNode(lnEdition.SelectedInst.ToString(), lnEdition.SelectedPrefix, lnType);
            ln.desc = lnEdition.SelectedLNDesc;
            foreach (tDOI doi in ln.DOI)
            {
                // Each DOI gets defaults from the class data object whose name equals the DOI name
                // after TrimEndDigits.
                LNodeEdition.DataObjectVM dataObjectVM = lnEdition.SelectedLNClassVM.DataObjectVMList.SingleOrDefault(d => d.Name == doi.name.TrimEndDigits());
                lnEdition.SetDefaultValues(doi, dataObjectVM);
            }

            LNodeVM aniLN = new LNodeVM(ln, this);
            LN0 ln0 = ln as LN0;
            // LN0 replaces the current one through the LN0 setter with no undo entry; other
            // classes go through AddLNode.
            if (ln0 != null)
                this.LN0 = new LNodeVM(ln0, this);
            else
                AddLNode(aniLN);
            ln.ConfigRevUpdate = true;
            
            return aniLN;
        }

        public override void RemoveOperations(bool generalOperations=true)
        {
            // Each node runs its own removal with false, then invalid FCDAs are purged from the
            // SCL once.
            this.LNodes.ForEach(ln=>ln.RemoveOperations(false));
            MainViewModel.SCL.RemoveInvalidFCDAs();
        }


        public override void ApplyChanges()
        {
            // For every DO of every node, SaveUserDOI runs before ApplyChanges.
            this.LNodes.SelectMany(ln => ln.DOs).ForEach(d =>
            {
                d.SaveUserDOI();
                d.ApplyChanges();
            });
        }




    }
}
