/*
 * Holds a labelled group of items that the tree shows as a folder node. Both setters skip change
 * notification when the value is unchanged, and Items compares by reference.
 */
using System.Collections;
using Cymemex.Common.Infrastructure.ViewModel;

namespace ReferablesTree.ViewModels
{
  public class FolderItem : ViewModelBase
  {
    private string name;
    private IEnumerable items;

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
      // For example, a folder named Types gives "FolderItem: Types".
      return string.Format("{0}: {1}", GetType().Name, Name);
    }
  }
}
