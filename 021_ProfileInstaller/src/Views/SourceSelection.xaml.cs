using System.Windows;
using ProfileInstaller.ViewModels;
using Cymemex.Common.ResourceLibrary;

namespace ProfileInstaller.Views
{
    /// <summary>
    /// Interaction logic for SourceSelection.xaml
    /// </summary>
    public partial class SourceSelection : Window
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SourceSelection" /> class.
        /// </summary>
        public SourceSelection()
        {
            Owner = GlobalVariables.MainWindow;
            InitializeComponent();
        }

        private void ButtonClick(object sender, RoutedEventArgs e)
        {
            // The choice is kept in a static property that GetCatalog, ProcessFile and
            // Group.Initialize all read, so only one source mode exists at a time.
            MainViewModel.PathSelection = OnlineButton.IsChecked == true ? MainViewModel.PathSelectionModeEnum.Online : MainViewModel.PathSelectionModeEnum.Custom;
            DialogResult = true;
        }
    }
}
