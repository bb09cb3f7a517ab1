/*
 * Base for the tree of selectable CID view models, where each node keeps a tri-state IsSelected in
 * step with its Children and its Parent. SetIsChecked pushes a new state down to enabled children
 * and then re-derives the node from them. It then asks the parent to re-derive itself through
 * VerifyCheckState, which climbs recursively toward the root.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.Infrastructure.IComparers;
using Cymemex.Common.Infrastructure.ViewModel;
using Cymemex.Common.ResourceLibrary.Varios;

namespace CIDImporter.ViewModels
{
    public abstract class CustomViewModelBase<T> : ViewModelBase, ISelectable
    {
        public abstract T Model { get; }

        protected void AddCIDLoadingError(string message)
        {
            MainViewModel.ErrorsLoadingCID.AddUnique(message);
        }

        public ISelectable Parent { get; set; }

        public IEDVM ParentIED { get; protected set; }
        public IList<ISelectable> Children { get; set; }

        protected bool? _isSelected = false;
        public virtual bool? IsSelected
        {
            get
            {
                return _isSelected;
            }

            set
            {
                SetIsChecked(value, true, true);
            }

        }

        public bool IsExpanded { get; set; }


        /// <summary>
        /// Returns early when the value is unchanged, which also ends the mutual recursion with
        /// VerifyCheckState once states settle.
        /// </summary>
        public void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
        {
            if (value == _isSelected)
            {
                return;
            }

            _isSelected = value;

            // A null (mixed) state is never pushed down. Children set here skip updating the
            // parent, and the node then recomputes itself, so a disabled unselected child turns a
            // request for true into null.
            if (updateChildren && _isSelected.HasValue && Children != null)
            {
                Children.Where(ch => ch.IsEnabled)
                    .ForEach(c => c.SetIsChecked(_isSelected, true, false));
                VerifyCheckState(false);
            }
                

            if (updateParent && Parent != null)
                Parent.VerifyCheckState(true);

            OnPropertyChanged("IsSelected");
        }

        /// <summary>
        /// If every child has the same value, the node takes it; any difference gives null, so
        /// children true, true, false yield null. An empty Children list also yields null, while a
        /// null list leaves the state untouched.
        /// </summary>
        public void VerifyCheckState(bool checkParent=true)
        {
            bool? state = null;
            if (Children == null)
                return;

            for (var i = 0; i < Children.Count; i++)
            {
                bool? current = Children[i].IsSelected;
                if (i == 0)
                {
                    state = current;
                }
                else if (state != current)
                {
                    state = null;
                    break;
                }
            }

            SetIsChecked(state, false, checkParent);
        }

        internal static NaturalStringComparer DescComparer = new NaturalStringComparer();

        private bool _isEnabled = true;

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

        
    }
}
