/*
 * Code-behind for the logical-nodes view. It starts a drag of the single selected logical node
 * when the mouse moves past the system threshold with the left button down, and only for an IED
 * whose SCL is edition 2.
 */
using GooseInTree.ViewModels;
using System;
using System.Windows;
using System.Windows.Input;
using Cymemex.Common.Infrastructure.Gui;
using Cymemex.Common.Infrastructure.Interfaces;
using Cymemex.Common.ICFDataManager.ModelsCID;

namespace GooseInTree.Views
{
    /// <summary>
    /// Interaction logic for LNodesView.xaml
    /// </summary>
    public partial class LNodesView : ViewControl, IView
    {
        private Point startPoint;

        private readonly MainViewModel mainVM;

        public LNodesView(MainViewModel mainViewModel) : base()
        {
            // Kept so the move handler can check the selected IED's SCL version.
            this.mainVM = mainViewModel;
            this.DataContext = mainViewModel;
            this.InitializeComponent();
        }

        #region event handlers
        private void LNodes_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            startPoint = e.GetPosition(null);
        }

        private void LNodesTree_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            Point mousePos = e.GetPosition(null);
            Vector diff = startPoint - mousePos;
            // The conditions are checked left to right, so the IED's SCL is only read while the
            // button is down and a logical node is selected.
            if (e.LeftButton == MouseButtonState.Pressed && LNodesTree.SelectedItem is LNodeVM lnm && mainVM.SelectedIED.RelatedSCL.IsVersion2())
            {
                if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    // Carries one LNodeVM under "FromLNodesTree", unlike the list sent by the
                    // goose view.
                    DataObject dataObject = new DataObject("FromLNodesTree", lnm);
                    DragDrop.DoDragDrop(LNodesTree, dataObject, DragDropEffects.Copy | DragDropEffects.Move);
                }
            }
            // Every move is marked handled, even when no drag starts.
            e.Handled = true;
        }
        #endregion
    }
}
