using ConfigTool.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cymemex.Common.ResourceLibrary;

namespace ImportExportBuildSpace
{
    /// <summary>
    /// Interaction logic for importexportbuild.xaml
    /// </summary>
    public partial class ventImportExportBuild : Window
    {
        double AnchoAnterior;

        /// <summary>
        /// Initializes a new instance of the <see cref="ventImportExportBuild"/> class.
        /// </summary>
        public ventImportExportBuild(ExportImportVM viewModel)
        {
            Owner = Application.Current.MainWindow;
            // DataContext is set before InitializeComponent so bindings resolve as the XAML loads.
            this.DataContext = viewModel;
            InitializeComponent();
            // The main application window stays disabled while this one is open. Every close path
            // here re-enables it before Close, and any new close path must do the same or the main
            // window stays unusable.
            ConfigToolCommons.GlobalCommands.EnableWindow(GlobalVariables.GetAppWindowHandler(), false);
        }

        /// <summary>
        /// EJECUTAR AL PULSAR EN LA VENTANA
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MoveWindowMgr(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// EJECUTAR AL PULSAR EN EL BOTON DE MINIMIZAR VENTANA
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WinMinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// button maximize window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WinMaximizeButton_Click(object sender, RoutedEventArgs e)
        {
            if (WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Normal;
                maximizeButton.Style = (Style)FindResource("maximizeButton");
                Width = AnchoAnterior;
            }
            else
            {
                // Width is saved before maximizing and restored when returning to normal, because
                // while maximized it is forced to the primary screen width.
                AnchoAnterior = Width;
                WindowState = WindowState.Maximized;
                maximizeButton.Style = (Style)FindResource("normalWindowButton");
                Width = SystemParameters.PrimaryScreenWidth;
            }
        }

        /// <summary>
        /// boton cerrar la ventana
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AppCloseButton_Click(object sender, RoutedEventArgs e)
        {
            ConfigToolCommons.GlobalCommands.EnableWindow(GlobalVariables.GetAppWindowHandler(), true);
            Close();
        }

        /// <summary>
        /// boton NO Export
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_Cancel(object sender, RoutedEventArgs e)
        {
            ConfigToolCommons.GlobalCommands.EnableWindow(GlobalVariables.GetAppWindowHandler(), true);
            Close();
        }

        /// <summary>
        /// export button for selected IED
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BotExportIEDSel_Click(object sender, RoutedEventArgs e)
        {
            // OverrideCursor applies to the whole application and stays Wait after this window
            // closes, until some code sets it back to null.
            Mouse.OverrideCursor = Cursors.Wait;
            ConfigToolCommons.GlobalCommands.EnableWindow(GlobalVariables.GetAppWindowHandler(), true);
            Close();
        }

        /// <summary>
        /// TRATAMIENTO DE CHECKALL
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UnChkIED_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unchecking any single device clears "All", so it no longer claims that every device
            // is selected.
            if (ChkSelTodos.IsChecked == true)
                ChkSelTodos.IsChecked = false;
        }
    }
}
