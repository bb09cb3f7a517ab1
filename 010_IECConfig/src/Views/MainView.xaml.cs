/*
 * Hosts the main view: the constructor binds the MainViewModel, and a load handler makes a
 * DataGrid take keyboard focus each time its ItemsSource changes.
 */
using System;
using IECConfig.ViewModels;
using System.Windows.Controls;
using System.Windows;
using System.ComponentModel;
using Cymemex.Common.Infrastructure.Gui;
using Cymemex.Common.Infrastructure.Interfaces;

namespace IECConfig.Views
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView : ViewControl, IView
    {
        public MainView(MainViewModel viewModel)
        {
            // Set before InitializeComponent so bindings created while the XAML loads resolve
            // against the view model.
            DataContext = viewModel;
            InitializeComponent();
        }

        private void ViewLoaded(object sender, RoutedEventArgs e)
        {
            var prop = DependencyPropertyDescriptor.FromProperty(DataGrid.ItemsSourceProperty, typeof(DataGrid));
            prop?.AddValueChanged(sender, ItemsSourcePropertyChanged);
        }

        private void ItemsSourcePropertyChanged(object sender, EventArgs e)
        {
            (sender as DataGrid).Focus();
        }
    }
}
