using System.Linq;
using System.Windows;
using Wizards.ViewModels;

namespace Wizards.Views
{
    /// <summary>
    /// The wizards of ConfigWizards.xml as a tree of check boxes (one checked per level); OK closes
    /// with true once a wizard is checked, and the manager launches the first one checked.
    /// </summary>
    public partial class MainView : Window
    {
        private readonly CWC cwc;

        public MainView(CWC cwc)
        {
            this.cwc = cwc;
            DataContext = cwc;
            InitializeComponent();
            if (Application.Current != null && Application.Current.MainWindow != this)
            {
                Owner = Application.Current.MainWindow;
            }
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (cwc.GetSelectedWizards().Any())
            {
                DialogResult = true;
            }
        }
    }
}
