/*
 * A named group node for tree views: it holds a display Name and an untyped Items collection and
 * raises change notification only when a property gets a different value. Items is compared by
 * reference, so assigning the same collection again stays silent.
 */
using System.Collections;
using Cymemex.Common.Infrastructure.ViewModel;

namespace IEDFeatures.ViewModels
{
    public class FolderItem : ViewModelBase
    {
        string name;
        IEnumerable items;

        public string Name
        {
            get { return name; } 
            set 
            {
                if (value == name)
                    return;
                name = value;
                OnPropertyChanged("Name");
            }
        }

        public IEnumerable Items
        {
            get { return items; }
            set 
            {
                if (value == items)
                    return;
                items = value;
                OnPropertyChanged("Items");
            }
        }

        public override string ToString()
        {
            // Uses the runtime type name, so a FolderItem named "Inputs" shows as "FolderItem:
            // Inputs" and a subclass shows its own type name.
            return string.Format("{0}: {1}", GetType().Name, Name);
        }
    }
}
