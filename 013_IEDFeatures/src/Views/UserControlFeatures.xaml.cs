using IEDFeatures.ViewModels;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace IEDFeatures.Views
{
    /// <summary>
    /// Represents the main user control for IED Feature Manipulation.
    /// </summary>
    /// <remarks>
    /// This class contains a header for the control and utilizes a tree view to manage its features.
    /// </remarks>
    public partial class UserControlFeatures : UserControl
    {
        /// <summary>
        /// Null until Loaded runs, and stays null when the data context is not a MainViewModel.
        /// </summary>
        private MainViewModel mainViewModel; // Reference to the MainViewModel instance
        public UserControlFeatures()
        {
            InitializeComponent();
        }
        // Takes the MainViewModel from the data context
        public void SetupDesignTimeModel()
        {
            // Initializes the MainViewModel object
            mainViewModel = this.DataContext as MainViewModel;
        }
        // Picks up the view model once the control is loaded
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The data context is read here rather than in the constructor because an inherited
            // data context is only in place once the control is in the tree.
            SetupDesignTimeModel();

        }
    }
}
