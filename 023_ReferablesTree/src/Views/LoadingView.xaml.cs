/*
 * Code-behind for the loading view, which only loads its XAML content.
 */
using System.Windows.Controls;
using Cymemex.Common.Infrastructure.Gui;
using Cymemex.Common.Infrastructure.Interfaces;

namespace ReferablesTree.Views
{
  /// <summary>
  /// Interaction logic for LoadingView.xaml
  /// </summary>
  public partial class LoadingView : ViewControl, IView
  {
    public LoadingView()
    {
      InitializeComponent();
    }
  }
}
