/*
 * Keeps a tree of view models in a three-state check: each node holds a nullable selection that is
 * pushed down to its Children and pulled up through its Parent. Setting IsSelected through the
 * property clears every child of the parent, so only one sibling stays selected. It then sets this
 * node, which cascades to its children, and has the parent recompute its own value.
 * VerifyCheckState recomputes a node as the common value of its children, or null when they
 * differ. A separate enabled flag is also exposed as its negation.
 */
using System.Collections.Generic;
using Cymemex.Common.Infrastructure.ViewModel;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using System.Xml.Serialization;

namespace Wizards.ViewModels
{
    public abstract class CustomViewModelBase : ViewModelBase, ISelectable
    {
        private bool? _isSelected = false;
        private bool _isEnabled;

        [XmlIgnore]
        public ISelectable Parent { get; set; }

        [XmlIgnore]
        public IList<ISelectable> Children { get; set; }

        [XmlIgnore]
        public IList<ISelectable> WizardChildren { get; set; }

        [XmlIgnore]
        public virtual bool? IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Needs a non-null Parent. Every child of the parent, this one included, is
                // cleared with updateParent false, so the parent is recomputed only once, after
                // this node is set.
                Parent.Children.ForEach(ch => ch.SetIsChecked(false, true, false));
                SetIsChecked(value, true, true);
                Parent.VerifyCheckState();
            }
        }

        public void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
        {
            // Returning when the value is unchanged ends the back-and-forth between parent and
            // children.
            if (value == _isSelected) return;
            _isSelected = value;

            // Null (mixed) is never pushed down, since it only describes children that differ.
            if (updateChildren && _isSelected.HasValue && Children != null)
                Children.ForEach(c => c.SetIsChecked(_isSelected, true, false));

            if (updateParent && Parent != null)
                Parent.VerifyCheckState();

            OnPropertyChanged("IsSelected");
        }

        /// <summary>
        /// Example: children true,true gives true, and true,false gives null. With no Children it
        /// returns unchanged. With an empty list, state stays null.
        /// </summary>
        public void VerifyCheckState()
        {
            bool? state = null;
            if (Children == null) return;
            for (int i = 0; i < Children.Count; i++)
            {
                bool? current = Children[i].IsSelected;
                if (i == 0)
                    state = current;
                else if (state != current)
                {
                    state = null;
                    break;
                }
            }
            // The children are not updated, so the computed value cannot overwrite mixed children.
            // The update still rises to further ancestors.
            SetIsChecked(state, false, true);
        }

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

        public bool IsNotEnabled
        {
            get
            {
                return !_isEnabled;
            }
        }
    }
}
