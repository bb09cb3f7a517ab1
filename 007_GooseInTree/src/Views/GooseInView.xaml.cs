/*
 * Code-behind for the goose/SMV input view. It binds the shared MainViewModel and starts a drag of
 * the selected FCDA items once the mouse has moved far enough with the left button held down.
 */
using GooseInTree.ViewModels;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Cymemex.Common.Infrastructure.Gui;
using Cymemex.Common.Infrastructure.Interfaces;

namespace GooseInTree.Views
{
    /// <summary>
    /// Interaction logic for GooseInView.xaml
    /// </summary>
    public partial class GooseInView : ViewControl, IView
    {
        private Point startPoint;

        public GooseInView(MainViewModel mainViewModel) : base()
        {
            this.DataContext = mainViewModel;
            this.InitializeComponent();
        }

        #region event handlers
        private void GooseFCDA_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Taken relative to the window, as is the later move position, so both points share
            // one frame.
            startPoint = e.GetPosition(null);
        }

        private void GooseFCDA_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            Point mousePos = e.GetPosition(null);
            Vector diff = startPoint - mousePos;
            if (e.LeftButton == MouseButtonState.Pressed && GooseFCDATree.SelectedItem != null)
            {
                // A selection that mixes FCDAs with other items starts no drag.
                if (GooseFCDATree.SelectedItems.All(it => it is FCDAVM))
                {
                    // A drag begins when either axis moves past the system minimum. For example, a
                    // 5-pixel horizontal move with a 4-pixel threshold starts it.
                    if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                        Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                    {
                        // Drop targets must accept the "FromGooseInTree" format, which carries a
                        // list of every selected FCDAVM.
                        if (new DataObject("FromGooseInTree", GooseFCDATree.SelectedItems.Cast<FCDAVM>().ToList()) is DataObject dataObject)
                        {
                            DragDrop.DoDragDrop(GooseFCDATree, dataObject, DragDropEffects.Copy | DragDropEffects.Move);
                        }
                    }
                }
            }
            // Every move is marked handled, whether or not a drag started.
            e.Handled = true;
        }
        #endregion
    }
}
