/*
 * Dialog bound to a MainViewModel; its button handler sets DialogResult to true, which closes the
 * dialog and tells the caller to start generating.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SaveConfigFiles.ViewModels;

namespace SaveConfigFiles.Views
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView : Window
    {
        public MainView(MainViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }

        private void ButtonClick(Object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

    }
}
