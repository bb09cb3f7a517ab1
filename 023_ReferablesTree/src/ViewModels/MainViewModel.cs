using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure.ViewModel;

namespace ReferablesTree.ViewModels
{
  /// <summary>
  /// The referable items tree of the open configuration: ICF wraps the model's root, so the view
  /// lists its children (the IEDs and the header) at the top level.
  /// </summary>
  public class MainViewModel : ViewModelBase
  {
    private CustomViewModelBase _icf;

    public CustomViewModelBase ICF
    {
      get { return _icf; }
      private set
      {
        _icf = value;
        OnPropertyChanged(nameof(ICF));
      }
    }

    /// <summary>
    /// Rebuilds the tree from DataSource.ICF (none when no configuration is open). The old tree
    /// lets go of its models first, so the closed configuration no longer updates it.
    /// </summary>
    public void LoadData()
    {
      if (_icf != null)
      {
        _icf.UnLoad();
      }
      ICF = DataSource.ICF != null ? new CustomViewModelBase(DataSource.ICF, null) : null;
    }
  }
}
