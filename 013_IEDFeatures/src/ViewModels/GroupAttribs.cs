/*
 * Groups attribute view models for a tree view and tracks expansion and selection with change
 * notification. Children merges the four lists in a fixed order: plain, complex, list-complex and
 * then dynamic list-complex attributes.
 */
using ContinuousLinq;
using System.Collections.Generic;
using System.Linq;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure.ViewModel;

namespace IEDFeatures.ViewModels
{
    public class GroupAttribs : ViewModelBase
    {
        private bool _isExpanded = false;
        private bool _isSelected = false;

        public IList<AttributeVM> Attributes { get; set; }
        public IList<ComplexAttributeVM> ComplexAttributes { get; set; }
        public ReadOnlyContinuousCollection<ListComplexAttributeVM> ListComplexAttributes { get; set; }
        public IList<DynamicListComplexAttributeVM> DynamicListComplexAttributes { get; set; }

        /// <summary>
        /// The sequence is built again on each read, and all four lists must be non-null by then or
        /// LINQ throws. The property raises no notification of its own when the lists change.
        /// </summary>
        public virtual IEnumerable<CustomViewModelBase> Children
        {            
            get { return
                    Attributes.Cast<CustomViewModelBase>()
                        .Concat<CustomViewModelBase>(ComplexAttributes)
                        .Concat<CustomViewModelBase>(ListComplexAttributes)                        
                        .Concat<CustomViewModelBase>(DynamicListComplexAttributes);}
        }
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                // Notification is raised only on a real change, so setting the same value does not
                // trigger view updates.
                if (value != _isExpanded)
                {
                    _isExpanded = value;
                    OnPropertyChanged("IsExpanded");
                }
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }
    }
}
