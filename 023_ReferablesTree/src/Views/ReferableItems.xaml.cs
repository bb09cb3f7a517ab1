/*
 * Code-behind for the tree of referable items: it binds to the MainViewModel, starts drags,
 * applies the visibility filter and shows a wait cursor while expanded nodes build their children.
 * A left-button press records a start point. A later move with the button held starts a drag of
 * the selected visible nodes' models, but only once the pointer passes the system drag threshold
 * and only if all those nodes are referable. Expanding a node whose containers aren't generated
 * yet sets the wait cursor, and the cursor is restored when the last item of an items control
 * loads.
 */
using ReferablesTree.Commands;
using ReferablesTree.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Cymemex.Common.Infrastructure.Gui;
using Cymemex.Common.Infrastructure.Interfaces;
using Cymemex.Common.Infrastructure.Wpf.Controls;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure.UIHelpers;

namespace ReferablesTree.Views
{
  /// <summary>
  /// Interaction logic for ReferableItems.xaml
  /// </summary>
  public partial class ReferableItems : ViewControl, IView
  {
    private Point startPoint;
    private CollectionViewSource TreeViewItemsSource;
    private Predicate<object> iedFilter;
    private System.Windows.Input.Cursor oldCursor = null;


    public ReferableItems(MainViewModel viewModel)
    {
      // DataContext is set before InitializeComponent so bindings find the view model as soon as
      // the XAML loads.
      DataContext = viewModel;
      InitializeComponent();

      TreeViewItemsSource = (CollectionViewSource)Resources["TreeViewItemsSource"];
      iedFilter = new Predicate<object>(element => ((CustomViewModelBase)element).IsVisibleChecked);

    }

    private void Referables_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      startPoint = e.GetPosition(null);
    }

    private void Referables_PreviewMouseMove(object sender, MouseEventArgs e)
    {
      // Get the current mouse position
      Point mousePos = e.GetPosition(null);
      Vector diff = startPoint - mousePos;

      if (e.LeftButton == MouseButtonState.Pressed)
      {
        // With no selected visible item, All returns true, so a drag with an empty list can start.
        if (SelectedItemsVM.All(item => item.Referable == true))
        {
          if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance
            || Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
          {
            // Select is deferred, so the data object holds a query that is evaluated against the
            // selection whenever the drop target reads it.
            var dataList = SelectedItemsVM.Select(elem => elem.Model);
            DataObject data = new DataObject("FromRefTree", dataList);
            DragDrop.DoDragDrop(Referables, data, DragDropEffects.Move | DragDropEffects.Copy);
          }
        }
      }
      e.Handled = true;
    }

    private IEnumerable<CustomViewModelBase> SelectedItemsVM
    {
      get { return Referables.SelectedItems.Cast<CustomViewModelBase>().Where(item => item.Visible); }
    }

    /// <summary>
    /// This function is used to apply or remove the filter to the TreeView
    /// </summary>
    private void CheckBox_Click(object sender, RoutedEventArgs e)
    {
      // Each click sets the predicate that hides nodes whose IsVisibleChecked is false.
      TreeViewItemsSource.View.Filter = iedFilter;
    }
    
    private void Referables_Expanded(object sender, RoutedEventArgs e)
    {
      var treeViewItem = e.OriginalSource as TreeViewItem;
      if (treeViewItem != null && treeViewItem.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
      {
        // Saving the cursor only when the wait cursor isn't already set stops a second expansion
        // from saving the wait cursor as the one to restore.
        if (Mouse.OverrideCursor != Cursors.Wait)
        {
          oldCursor = Mouse.OverrideCursor;
          Mouse.OverrideCursor = Cursors.Wait;
        }
      }
      e.Handled = true;
    }

    private void TreeViewItemLoaded(object sender, RoutedEventArgs e)
    {
      TreeViewItem tvi = sender as TreeViewItem;

      ItemsControl pitems = ItemsControl.ItemsControlFromItemContainer(tvi);
      if (pitems != null)
      {
        int index_this = pitems.Items.IndexOf(tvi.Header);
        // Only the last item of its parent restores the cursor, taking its load as the sign that
        // the expanded node's children are in place.
        if (index_this == (pitems.Items.Count - 1))
        {
          MouseExt.SafeOverrideCursor(oldCursor);
        }
      }
      e.Handled = true;
    }

  }
}
