using System.Windows;
using CommsManager.ViewModels;

namespace CommsManager.Views
{
    /// <summary>
    /// The communications window: the device (or a model chosen by hand), its protocols, and for the
    /// protocol chosen its settings, the files to send and receive, the parameters and the log.
    /// </summary>
    internal partial class MainView : Window
    {
        public MainView(MainViewModel mainViewModel)
        {
            DataContext = mainViewModel;
            InitializeComponent();
        }
    }
}
