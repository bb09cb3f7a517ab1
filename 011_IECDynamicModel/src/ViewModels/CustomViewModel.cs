/*
 * Tree-node base for the editor's view models, holding a parent link, an untyped child list and
 * selection and expansion flags that raise change notifications. Structural edits (add, remove,
 * reorder, relocate) push their inverse onto MainViewModel.UndoRedo before touching the child
 * lists, so undo replays the opposite call with the captured index and parent. ApplyChanges walks
 * the tree depth-first, and CustomViewModel<T> adds a typed Model for nodes backed by a data
 * object.
 */
using System.Runtime.CompilerServices;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.Infrastructure.Services;
using Cymemex.Common.Infrastructure.ViewModel;
using Cymemex.Common.Infrastructure.Wpf;
using static Cymemex.Common.Infrastructure.Wpf.Controls.MultiSelectTreeView;

namespace IECDynamicModel.ViewModels
{
    public abstract class CustomViewModel<T> : CustomViewModelBase, IModel<T>
    {
        public abstract T Model { get; }
    }

    public abstract class CustomViewModelBase : ViewModelBase, ISelectable
    {
        private bool _isSelected;
        private System.Collections.IList _children;
        private bool _isExpanded;

        public CustomViewModelBase Parent { get; set; }
        public IEDVM ParentIED { get; protected set;}

        public System.Collections.IList Children
        {
            get { return _children; }
            set
            {
                _children = value;
                OnPropertyChanged(nameof(Children));
            }
        }

        /// <summary>
        /// Needs Parent and its Children to be set; IList.IndexOf gives -1 when this node is not in
        /// that list.
        /// </summary>
        public int Index => Parent.Children.IndexOf(this);

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }

            set
            {
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }

            set
            {
                _isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
        }

        bool _isEnabled = true;
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }

            set
            {
                _isEnabled = value;
            }
        }

        public virtual bool CanEdit => true;
        public virtual bool CanBeRemoved => true;

        /// <summary>
        /// Recurses into every child; a null Children list ends the walk, and a child that is not a
        /// CustomViewModelBase makes the foreach cast throw.
        /// </summary>
        public virtual void ApplyChanges()
        {
            if(Children != null)
            {
                foreach (CustomViewModelBase vm in Children)
                {
                    vm.ApplyChanges();
                }
            }
        }

        public void Addchild(CustomViewModelBase child, int? index = null)
        {
            // Undo of an add removes the child; Children must already exist, a null index appends
            // and a value inserts there.
            MainViewModel.UndoRedo.Push(p => p.Remove(), child, "RemoveElement");
            child.Parent = this;
            if (index == null)
                Children.Add(child);
            else
                Children.Insert((int)index, child);
        }

        public void Remove()
        {
            // The position is captured before removal so undo reinserts into the same slot; Parent
            // is left set because the undo action uses it, and RemoveOperations runs only after
            // detachment.
            int index = Parent.Children.IndexOf(this);
            MainViewModel.UndoRedo.Push(p => Parent.Addchild(p, index), this, "Add Element");
            Parent.Children.Remove(this);
            RemoveOperations();
        }

        public virtual void RemoveOperations(bool generalOperations=true)
        {

        }

        public void Reorder(int newIndex)
        {
            // The original index is saved so undo lands back in the original
            // slot.
            int index = Index;
            MainViewModel.UndoRedo.Push(Reorder, index, "Reorder");
            Parent.Children.Move(Index, newIndex);
        }

        public virtual void Relocate(int newIndex, CustomViewModelBase newParent)
        {
            // Old index and parent are captured first so undo moves the node back; newIndex counts
            // positions in newParent after this node has left its old list.
            var index = Index;
            var oldParent = Parent;
            MainViewModel.UndoRedo.Push(p => Relocate(index, oldParent), this, "Move");
            Parent.Children.Remove(this);
            newParent.Children.Insert(newIndex, this);
            Parent = newParent;
        }

        protected void AddCIDLoadingError(string message)
        {
            MainViewModel.ErrorsLoadingCID.AddUnique(message);
        }
    }
}
