/*
 * Code-behind for the shared show-in-window button: its DataContext, cast to IECDataViewModel and
 * null otherwise, becomes the static MainViewModel.MainVM's floating window content.
 */
using IECConfig.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace IECConfig.Views
{
    /// <summary>
    /// Interaction logic for CommonResources.xaml
    /// </summary>
    public partial class CommonResources : ResourceDictionary
    {
        private bool refreshing = false;

        private void ShowInWindowButtonClick(object sender, RoutedEventArgs e)
        {
            MainViewModel.MainVM.FloatingWindowDataContext = (sender as FrameworkElement).DataContext as IECDataViewModel;
        }
    }
}
