using Cymemex.Common.Infrastructure.ViewModel;

namespace GooseInTree.ViewModels
{
    /// <summary>
    /// Base of the nodes of the GOOSE-in/SMV-in tree and of the logical node tree: the node above this one,
    /// whether the node is shown, and the search for the nearest node above of a given type.
    /// </summary>
    public abstract class CustomViewModelBase : ViewModelBase
    {
        public CustomViewModelBase Parent { get; protected set; }

        private bool isVisible = true;
        /// <summary>
        /// True unless the node decides otherwise (an access point without report services).
        /// </summary>
        public bool IsVisible
        {
            get { return isVisible; }
            protected set
            {
                isVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }

        /// <summary>
        /// The nearest node of type T above this one; null when there is none.
        /// </summary>
        public T GetParent<T>() where T : class
        {
            if (Parent == null)
                return null;
            return Parent as T ?? Parent.GetParent<T>();
        }
    }
}
