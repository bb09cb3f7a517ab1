/*
 * Dialog window bound to an SCDVM. It is owned by the application's main window and is capped at
 * that window's height, and its button closes it with a true result.
 */
using ConfigToolCommons.ViewModels.ForSCDView;
using System.Drawing.Printing;
using System.Windows;
using System.Windows.Controls;
using Cymemex.Common.ResourceLibrary;

namespace ConfigToolCommons.Views
{
    /// <summary>
    /// Interaction logic for SCDView.xaml
    /// </summary>
    public partial class SCDView : Window
    {
        public SCDView(SCDVM scdVm)
        {
            Owner = GlobalVariables.MainWindow;
            // Owner must be assigned first, because the height cap reads the owner's current
            // height.
            MaxHeight = Owner.ActualHeight;
            DataContext = scdVm;
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void ListBoxLoaded(object sender, RoutedEventArgs e)
        {
            (sender as FrameworkElement).Focus();
        }
    }
}
