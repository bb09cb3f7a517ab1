/*
 * Hosts the stereotyped groups. Pressing the mouse on an element bound to a StereotypedGroup
 * selects that group.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IEDFeatures.ViewModels;

namespace IEDFeatures.Views
{
    /// <summary>
    /// The stereotyped groups of the features that MainView shows (its MainViewModel).
    /// </summary>
    public partial class ComplexResource : UserControl
    {
        public ComplexResource()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Selects the group that the pressed element is bound to. An element whose DataContext is
        /// not a StereotypedGroup does nothing.
        /// </summary>
        private void StereotypedGroupPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var stereotypedGroup = ((FrameworkElement)sender).DataContext as StereotypedGroup;
            if (stereotypedGroup != null)
            {
                stereotypedGroup.Select();
            }
        }
    }
}
