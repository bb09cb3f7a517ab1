/*
 * Modal window that shows the catalog for selection; its DataContext is the Catalog, so bindings
 * reach the group tree.
 */
using System.Windows;
using ProfileInstaller.ViewModels;
using Cymemex.Common.ResourceLibrary;

namespace ProfileInstaller.Views
{
    public partial class MainView : Window
    {
        #region Constructor

        public MainView(Catalog catalog)
        {
            Owner = GlobalVariables.MainWindow;
            InitializeComponent();
            DataContext = catalog;
        }

        #endregion Constructor

        #region Methods

        private void ButtonClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window and makes ShowDialog return true, which
            // Launch needs before installing.
            DialogResult = true;
        }

        #endregion Methods
    }
}
