/*
 * Base for the tree view models: it keeps the selection flag with change notification and a Parent
 * link. It derives address parts such as LD instance, prefix, LN class, instance and CDC by
 * walking up the Parent chain with GetParent to the nearest ancestor of the needed type. DOName
 * and DAName are empty unless a subclass overrides them. Derived properties throw when the
 * required ancestor is absent, since GetParent then returns null.
 */
using System;
using static Cymemex.Common.Infrastructure.Wpf.Controls.MultiSelectTreeView;
using Cymemex.Common.Infrastructure.ViewModel;

namespace SCLDataTree.ViewModels
{
    public abstract class CustomViewModelBase: ViewModelBase, ISelectable
    {
        #region ISelectable
        public abstract string FCDAPath { get; }

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Notifies only on a real change, so setting the same value again raises no event.
                if(value != _isSelected)
                {
                    _isSelected = value;
                    this.OnPropertyChanged(nameof(this.IsSelected));
                }
            }
        }
        public bool IsExpanded { get; set; }
        #endregion

        public CustomViewModelBase Parent { get; protected set; }
        public virtual string LDInst => this.GetParent<LDeviceVM>().Model.inst;
        public virtual string Prefix => this.GetParent<LNodeVM>().Prefix;
        public virtual string LNClass => this.GetParent<LNodeVM>().LNClass;
        public virtual string Inst => this.GetParent<LNodeVM>().Inst;
        public virtual string DOName => string.Empty;
        public virtual string DAName => string.Empty;
        /// <summary>
        /// Uses this node when it is a DOVM, otherwise the nearest DOVM ancestor.
        /// </summary>
        public string DOcdc => (this as DOVM ?? this.GetParent<DOVM>()).DOType.cdc;
        /// <summary>
        /// Searches the parent and returns on successful search
        /// </summary>
        /// <typeparam name="T">Type of the parent to return</typeparam>
        /// <returns>The parent</returns>
        public T GetParent<T>() where T : class
        {
            // The node itself is never tested, only its ancestors; the root yields null.
            if(this.Parent == null)
                return null;
            return this.Parent as T ?? this.Parent.GetParent<T>();
        }
    }
}
