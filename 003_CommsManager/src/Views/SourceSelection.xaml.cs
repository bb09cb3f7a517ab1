using System.Windows;
using CommsManager.ViewModels;

namespace CommsManager.Views
{
    /// <summary>
    /// Picks one of the folders a build left (its paths in SourcePathViewModel); OK records the choice
    /// and closes with DialogResult true.
    /// </summary>
    public partial class SourceSelection : Window
    {
        public SourceSelection(SourcePathViewModel sourcePathViewModel)
        {
            DataContext = sourcePathViewModel;
            InitializeComponent();
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
