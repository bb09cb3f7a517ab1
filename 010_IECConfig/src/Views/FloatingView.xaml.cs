/*
 * A floating window owned by the main window and bound to the given MainViewModel. Its maximum
 * size is the owner's width and the owner's height less 50.
 */
using IECConfig.ViewModels;
using Cymemex.Common.ResourceLibrary;
using System.Windows;
using System.Windows.Controls;

namespace IECConfig.Views
{
    /// <summary>
    /// Interaction logic for FloatingView.xaml
    /// </summary>
    public partial class FloatingView : Window
    {
        public FloatingView(MainViewModel mainVM)
        {
            Owner = GlobalVariables.MainWindow;
            this.MaxHeight = Owner.ActualHeight - 50;
            this.MaxWidth = Owner.ActualWidth;
            this.DataContext = mainVM;
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Once loaded, the first laid-out size becomes the minimum size.
            this.MinWidth = this.ActualWidth;
            this.MinHeight = this.ActualHeight;
        }
    }
}
