/*
 * Binds the given MainViewModel and starts a drag of the selected tree items once the mouse moves
 * far enough with the left button held.
 */
using System;
using System.Linq;
using SCLDataTree.ViewModels;
using System.Windows;
using System.Windows.Input;
using Cymemex.Common.Infrastructure.Gui;
using Cymemex.Common.Infrastructure.Interfaces;
using System.Windows.Controls;
using Cymemex.Common.ICFDataManager.ModelsCID;

namespace SCLDataTree.Views
{
    /// <summary>
    /// Interaction logic for MainView.xaml
    /// </summary>
    public partial class MainView : ViewControl, IView
    {
        private Point startPoint;
        public MainView(MainViewModel viewModel)
        {
            DataContext = viewModel;
            InitializeComponent();
        }

        private void SCL_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Window-relative press position; the move handler measures the drag distance from it.
            startPoint = e.GetPosition(null);
        }

        private void SCL_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            Point mousePos = e.GetPosition(null);
            Vector diff = startPoint - mousePos;

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Drags only when every selected item is an IFCDA, such as a FC-filtered DO or a
                // DA; selecting a node or FC row blocks the drag.
                if(SCLTree.SelectedItems.All(s => s is IFCDA))
                {
                    if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                        Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                    {
                        var SCLDragElements = SCLTree.SelectedItems.Cast<IFCDA>();
                        // Drop targets read the items under the "FromSCLTree" format.
                        DataObject dragData = new DataObject("FromSCLTree", SCLDragElements);
                        // Initialize the drag & drop operation

                        DragDrop.DoDragDrop(SCLTree, dragData, DragDropEffects.Copy | DragDropEffects.Move);
                    }
                }               
            }
            // Marked handled on every move, whether or not a drag started.
            e.Handled = true;
        }
    }
}
