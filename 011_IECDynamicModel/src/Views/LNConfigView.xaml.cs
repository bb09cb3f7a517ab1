using System.Windows;
using IECDynamicModel.ViewModels;

namespace IECDynamicModel.Views
{
    /// <summary>
    /// Dialog that adds or edits a logical node; ShowDialog returns true when the edition is
    /// accepted with OK (enabled while the edition has no errors).
    /// </summary>
    public partial class LNConfigView : Window
    {
        public LNConfigView(LNodeEdition lnEdition, string title)
        {
            this.DataContext = lnEdition;
            this.InitializeComponent();
            this.Title = title;
            if (Application.Current != null && Application.Current.MainWindow != this)
                this.Owner = Application.Current.MainWindow;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
