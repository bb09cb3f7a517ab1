using System.Collections.Generic;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.Infrastructure.ViewModel;

namespace EldeRo.ViewModels
{
    public abstract class CustomViewModelBase : ViewModelBase, ISelectable
    {
        #region Fields
        private bool? _isSelected = false;
        #endregion

        public ISelectable Parent { get; set; }

        public IList<ISelectable> Children { get; set; }

        /// <summary>
        /// Gets/sets the state of the associated UI toggle (ex. CheckBox).
        /// The return value is calculated based on the check state of all
        /// child FolderVMs that have the same parent.
        /// Setting this property to true or false
        /// will set all children to the same check state.
        /// </summary>
        public virtual bool? IsSelected
        {
            get => _isSelected;
            set => SetIsChecked(value, true, true);
        }

        public void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
        {
            // Returns early when nothing changes; this also stops the parent and child updates
            // from recursing forever.
            if (value == _isSelected)
                return;

            _isSelected = value;

            // A null state (mixed) is never pushed down to children, and children do not notify
            // the parent back, which avoids re-entry while they are being set.
            if (updateChildren && _isSelected.HasValue && Children != null)
                Children.ForEach(c => c.SetIsChecked(_isSelected, true, false));

            if (updateParent && Parent != null)
                Parent.VerifyCheckState();

            OnPropertyChanged("IsSelected");
        }

        // Recursive
        public void VerifyCheckState()
        {
            // Children all equal gives that value, any difference gives null, and no children
            // leaves this item unchanged.
            bool? state = null;
            if (Children == null)
                return;
            for (int i = 0; i < Children.Count; ++i)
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
            // updateChildren is false so children keep their mixed states; the call then continues
            // up to the root.
            SetIsChecked(state, false, true); // Marcar padre (recursivo)
        }
    }

}
