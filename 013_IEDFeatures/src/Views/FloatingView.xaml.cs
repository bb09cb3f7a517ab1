using System.Windows;
using IEDFeatures.ViewModels;

namespace IEDFeatures.Views
{
    /// <summary>
    /// The window that shows one element of the features apart (MainViewModel.ShowInFloatingWindow).
    /// </summary>
    public partial class FloatingView : Window
    {
        public FloatingView(MainViewModel mainVM)
        {
            Owner = Application.Current.MainWindow;
            // At most 50 less than the owner, as the features dialogs.
            MaxHeight = Owner.ActualHeight - 50;
            MaxWidth = Owner.ActualWidth - 50;
            DataContext = mainVM;
            InitializeComponent();
            // The element is the tree's root, shown open.
            mainVM.FloatingWindowDataContext.IsExpanded = true;
            FloatingTree.ItemsSource = new[] { mainVM.FloatingWindowDataContext };
        }
    }
}
