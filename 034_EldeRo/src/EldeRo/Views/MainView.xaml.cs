/*
 * A window that uses the given view model as its data context and closes as accepted when its
 * button is clicked.
 */
using System.Windows;
using System.Windows.Controls;
using EldeRo.ViewModels;

namespace EldeRo.Views
{
    /// <summary>
    /// MainView.xaml 的交互逻辑
    /// </summary>
    public partial class MainView : Window
    {
        public MainView(MainViewModel mainViewModel)
        {
            DataContext = mainViewModel;
            InitializeComponent();
        }

        private void ButtonClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog.
            DialogResult = true;
        }
    }
}
