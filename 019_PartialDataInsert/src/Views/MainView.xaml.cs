/*
 * Modal dialog for the partial-insert view model, owned by the application's main window. Unless a
 * close action is already set, it installs one that accepts the dialog.
 */
using PartialDataInsert.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using Cymemex.Common.ResourceLibrary;

namespace PartialDataInsert.Views
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView : Window
    {
        public MainView(MainViewModel viewModel)
        {
            Owner = GlobalVariables.MainWindow;

            // A close action the caller already set is kept rather than replaced.
            if(viewModel.CloseAction == null)
            {
                viewModel.CloseAction = new Action(() => this.DialogResult = true);
            }

            this.DataContext = viewModel;
            InitializeComponent();
        }
    }
}
