/*
 * Loads this resource dictionary, copies five of its data templates into static fields so code
 * without the dictionary can reach them, and opens an element's context menu when the right mouse
 * button is released over it.
 */
using System.Windows;
using System.Windows.Input;
using static System.Windows.Input.MouseButtonState;

using IEDFeatures.ViewModels;
using System.Windows.Controls;

namespace IEDFeatures.Views.Resources
{
    /// <summary>
    /// Interaction logic for GridViewResources.xaml
    /// </summary>
    public partial class GridViewResources
    {
        /// <summary>
        /// These stay null until an instance is constructed, and each new instance overwrites them
        /// with its own templates.
        /// </summary>
        public static DataTemplate attribDT, compAttribsDT,
                                   listCompAttribsDT, dynListCompAttribsDT,
                                   showInWindowButtonDT;

        public GridViewResources()
        {
            InitializeComponent();

            // The attribute template uses an implicit type key and the others use string keys; a
            // missing key or non-template entry leaves the field null.
            attribDT = this[new DataTemplateKey(typeof(AttributeVM))] as DataTemplate;
            compAttribsDT = this["ComplexAttributeTemplate"] as DataTemplate;
            listCompAttribsDT = this["ListComplexAttributeTemplate"] as DataTemplate;
            dynListCompAttribsDT = this["DynamicListComplexAttributeTemplate"] as DataTemplate;
            showInWindowButtonDT = this["showInWindowButton"] as DataTemplate;
        }

        private void AttribContentControlBorder_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;
            if (fe.ContextMenu != null)
            {
                // Setting the placement target before opening positions the menu relative to the
                // clicked element.
                fe.ContextMenu.PlacementTarget = fe;
                fe.ContextMenu.IsOpen = true;
            }
        }
    }

}
