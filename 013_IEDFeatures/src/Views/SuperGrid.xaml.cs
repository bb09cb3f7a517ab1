/*
 * Keeps a header DataGrid and several child resource grids (one inside each generated item of
 * Grids) aligned column by column. On first load it builds one header column per shown attribute
 * of the group's dummy item. An idle dispatcher pass then sizes each header column to its widest
 * matching child column and hooks width-change listeners on both sides. Unload removes those
 * listeners and a later load re-adds them. The width handlers share the columnResizing flag so a
 * change pushed from one side is not echoed back, and every loop matches columns by their position
 * in Columns. Header sorting and reordering are pushed to each child grid, and drops on a header
 * add new rows to the selected group.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.Infrastructure.UIHelpers;
using Cymemex.Common.Infrastructure.Wpf.Controls;
using Cymemex.Common.ResourceLibrary.Varios;
using Cymemex.Common.TracerScreen;
using IEDFeatures._Library;
using IEDFeatures.ViewModels;
using Cymemex.Common.ICFDataManager.Models;
using System.Linq;
using Cymemex.Common.ICFDataManager.Operators;

namespace IEDFeatures.Views
{
    /// <summary>
    /// Interaction logic for SuperGrid.xaml
    /// </summary>
    public partial class SuperGrid : UserControl
    {
        #region Conctructors
        public SuperGrid()
        {
            TracerScreen.WriteLineTime("SuperGrid()");
            InitializeComponent();
        }
        #endregion

        #region . Fields .
        /// <summary>
        /// The SuperGroup above the data context, found on first load; its SelectedElement is
        /// observed and its MainVM decides whether dropped items may be added.
        /// </summary>
        SuperGroup superG;
        private StereotypedGroup stereoGroup;
        /// <summary>
        /// Snapshot of the resource controls whose containers existed when it was last built; it is
        /// rebuilt on first load and whenever a resource control loads after setup finished.
        /// </summary>
        IList<UserControlResources> childResourcesControls;
        /// <summary>
        /// Holds the observer registered on first load that calls HighlightSelectedElement whenever
        /// the SuperGroup's SelectedElement changes.
        /// </summary>
        private PropertyObserver<SuperGroup> _observer;
        /// <summary>
        /// While true, both width handlers return at once, so widths written by this control do not
        /// trigger mirroring back to the side they came from.
        /// </summary>
        bool columnResizing;
        /// <summary>
        /// Becomes true only at the end of the deferred setup in SuperGridLoaded; after that a
        /// reload just reattaches listeners, and late resource controls are wired one by one.
        /// </summary>
        bool supergridLoaded;
        #endregion

        #region Data Grid Events
        private void DataGridSorting(object sender, DataGridSortingEventArgs e)
        {
            // Marking the event handled stops the header grid's own sort, because the header has
            // no rows; only its direction glyph changes.
            e.Handled = true;

            DataGridColumn dataGridColumn = e.Column;

            // No direction or Descending becomes Ascending, and Ascending becomes Descending, so
            // repeated clicks toggle.
            ListSortDirection direction =
                (dataGridColumn.SortDirection != ListSortDirection.Ascending) ?
                    ListSortDirection.Ascending : ListSortDirection.Descending;

            dataGridColumn.SortDirection = direction;

            // One comparer instance is shared as CustomSort by every child view, so all groups
            // sort by the same column and direction.
            ItemComparer comparer = new ItemComparer(direction, dataGridColumn);

            foreach (UserControlResources item in childResourcesControls)
            {
                // Commit then cancel ends any open edit first, because a ListCollectionView
                // refuses a new sort while an add or edit transaction is open.
                item.ResourcesDG.CommitEdit();
                item.ResourcesDG.CancelEdit();
                item.ItemsView.CustomSort = comparer;
            }
        }
        #endregion

        #region Main Event Handlers
        void SuperGridLoaded(object sender, RoutedEventArgs e)
        {
            // A second Loaded follows an Unloaded that removed the listeners, so only they are
            // restored; the columns built the first time are kept.
            if (supergridLoaded)
            {
                Dispatcher.BeginInvoke(new Action(ReattachListeners), priority: DispatcherPriority.ContextIdle);
                return;
            }

            // The data context must be a StereotypedGroup that sits under a SuperGroup.
            stereoGroup = this.DataContext as StereotypedGroup;
            superG = stereoGroup.GetParent<SuperGroup>();

            // Captured before the early return, so sorting and UnselectAllCells can use it even
            // for a group without a dummy item; in that case supergridLoaded stays false.
            childResourcesControls = ChildResourcesControl.ToList();
            if (stereoGroup.DummyItem == null)
            {
                return;
            }

            // Headers come from the dummy item's children filtered by Model.Show, and this order
            // is the column position that the child grids are matched against.
            foreach (CustomViewModelBase att in stereoGroup.DummyItem.Children.Where(att => att.Model.Show))
            {
                // Path into a row's ChildrenDictionary by attribute name; for an attribute named X
                // the sort path becomes "ChildrenDictionary[X].Value".
                var binding = "ChildrenDictionary[" + att.Name + "]";


                var dataGridColumn = new CustomDataGridTemplateColumn
                {
                    Header = att
                };
                // The attribute is also stored in Tag, because reordering finds the matching child
                // column by this Tag and drag-and-drop reads it to find the target attribute.
                dataGridColumn.SetValue(FrameworkElement.TagProperty, att);
                dataGridColumn.SortMemberPath = binding + ".Value";
                HeaderGrid.Columns.Add(dataGridColumn);
            }


            //Tente que mude as colunas apenas depois das linhas carregadas, para n mudar as larguras apesar de ser mt ineficiente
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Subscribing to each child grid's items makes any later row change re-run the
                // width alignment.
                foreach (CustomDataGrid gridLines in childResourcesControls.Select(c => c.ResourcesDG))
                {
                    var dt = gridLines.ItemsSource as INotifyCollectionChanged;
                    if (dt != null)
                        dt.CollectionChanged += dt_CollectionChanged;
                }


                for (int i = 0; i < HeaderGrid.Columns.Count; i++)
                {
                    if (childResourcesControls.Any())
                    {
                        // Example: child columns 80 and 120 wide with a 100-wide header give 120,
                        // so the header gets Width 120 and every child column MinWidth 120.
                        var maxWidthBetweenColumns = childResourcesControls.Max(res => res.ResourcesDG.Columns[i].ActualWidth);
                        var widthHeader = HeaderGrid.Columns[i].ActualWidth;
                        maxWidthBetweenColumns = maxWidthBetweenColumns > widthHeader ? maxWidthBetweenColumns : widthHeader;

                        HeaderGrid.Columns[i].Width = maxWidthBetweenColumns;

                        foreach (var resDG in childResourcesControls.Select(c => c.ResourcesDG.Columns[i]))
                        {
                            resDG.MinWidth = maxWidthBetweenColumns;
                            // Listeners are attached only after the initial widths are written, so
                            // the setup writes do not run the handlers.
                            Helper.AddValueChanged(DataGridColumn.WidthProperty, resDG, ColumnWidthPropertyChanged);
                        }
                    }

                    Helper.AddValueChanged(DataGridColumn.WidthProperty, HeaderGrid.Columns[i], HeaderGridColumnWidthPropertyChanged);
                }
                supergridLoaded = true;
            }), priority: DispatcherPriority.ContextIdle);

            // When the selected element changes, the resource control holding that element's group
            // receives focus on it.
            _observer = new PropertyObserver<SuperGroup>(superG).RegisterHandler(n => n.SelectedElement, n => HighlightSelectedElement(n.SelectedElement));
        }

        /// <summary>
        /// Restores the same subscriptions that SuperGridUnloaded removes, using the existing
        /// snapshot and without recomputing any widths.
        /// </summary>
        private void ReattachListeners()
        {
            foreach (CustomDataGrid gridLines in childResourcesControls.Select(c => c.ResourcesDG))
            {
                var dt = gridLines.ItemsSource as INotifyCollectionChanged;
                if (dt != null)
                    dt.CollectionChanged += dt_CollectionChanged;
            }

            for (int i = 0; i < HeaderGrid.Columns.Count; i++)
            {
                foreach (var resDG in childResourcesControls.Select(c => c.ResourcesDG.Columns[i]))
                {
                    Helper.AddValueChanged(DataGridColumn.WidthProperty, resDG, ColumnWidthPropertyChanged);
                }
                Helper.AddValueChanged(DataGridColumn.WidthProperty, HeaderGrid.Columns[i], HeaderGridColumnWidthPropertyChanged);
            }
        }

        /// <summary>
        /// Any add, remove or reset in a child grid's items re-aligns every column.
        /// </summary>
        void dt_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            ArrangeColumnWidths();
        }

        void SuperGridUnloaded(object sender, RoutedEventArgs e)
        {
            // Deferred to ContextIdle like the setup; columns stay in place, and only the width
            // and collection listeners are detached so the next load can reattach them.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                //Limpar os listners dos eventos pq como é so pra visualizacao(nao usar o virtualzing estabilizing mode, as colunas tem que persistir)
                foreach (var resizes in HeaderGrid.Columns)
                {
                    Helper.RemoveValueChanged(DataGridColumn.WidthProperty, resizes, HeaderGridColumnWidthPropertyChanged);
                }

                foreach (var item in childResourcesControls.SelectMany(r => r.ResourcesDG.Columns))
                {
                    Helper.RemoveValueChanged(DataGridColumn.WidthProperty, item, ColumnWidthPropertyChanged);
                }

                foreach (CustomDataGrid gridLines in childResourcesControls.Select(c => c.ResourcesDG))
                {
                    var dt = gridLines.ItemsSource as INotifyCollectionChanged;
                    if (dt != null)
                        dt.CollectionChanged -= dt_CollectionChanged;
                }
            }), priority: DispatcherPriority.ContextIdle);
        }
        #endregion

        #region Column Resizing
        /// <summary>
        /// Unlike the first load, the header's own width is not considered: each header column gets
        /// exactly the widest matching child column, e.g. children 90 and 60 give header 90 and
        /// MinWidth 90 on both.
        /// </summary>
        void ArrangeColumnWidths()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Set for the whole loop so the width writes below are ignored by both handlers.
                columnResizing = true;
                for (int i = 0; i < HeaderGrid.Columns.Count; i++)
                {
                    var maxWidthBetweenColumns = childResourcesControls.Max(res => res.ResourcesDG.Columns[i].ActualWidth);
                    HeaderGrid.Columns[i].Width = maxWidthBetweenColumns;

                    foreach (var item in childResourcesControls.Select(c => c.ResourcesDG.Columns[i]))
                    { item.MinWidth = maxWidthBetweenColumns; }
                }
                columnResizing = false;
            }), priority: DispatcherPriority.ContextIdle);
        }

        /// <summary>
        /// Re-aligns only when a resource control becomes visible; becoming hidden changes nothing.
        /// </summary>
        void ResourcesControlIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue.Equals(true))
            {
                ArrangeColumnWidths();
            }
        }

        /// <summary>
        /// Header to children: the same position in every child grid gets the header's MinWidth and
        /// its actual width.
        /// </summary>
        void HeaderGridColumnWidthPropertyChanged(object sender, EventArgs e)
        {
            if (columnResizing) { return; }
            // Setting the flag before writing child widths stops ColumnWidthPropertyChanged from
            // writing back into the header.
            columnResizing = true;
            var senderDataGridColumn = sender as CustomDataGridTemplateColumn;


            // The position in Columns, not DisplayIndex, picks the child column; reordering
            // changes only DisplayIndex, so positions stay matched between header and children.
            int index = HeaderGrid.Columns.IndexOf(senderDataGridColumn);
            foreach (var item in childResourcesControls.Select(c => c.ResourcesDG.Columns[index]))
            {
                item.MinWidth = senderDataGridColumn.MinWidth;
                item.Width = senderDataGridColumn.ActualWidth;
            }
            columnResizing = false;
        }

        void ColumnWidthPropertyChanged(object sender, EventArgs e)
        {
            if (columnResizing) { return; }
            columnResizing = true;
            // Child to header and siblings: the header column at the same position takes this
            // column's actual width.
            var senderDataGridColumn = sender as CustomDataGridTemplateColumn;


            // Each child grid reports the column's position or -1, and Max keeps the real one,
            // e.g. -1, 2, -1 gives 2; if no grid holds it, ElementAtOrDefault(-1) returns null and
            // nothing changes.
            int index = childResourcesControls.Select(c => c.ResourcesDG.Columns.IndexOf(senderDataGridColumn)).DefaultIfEmpty(-1).Max();
            var join = HeaderGrid.Columns.ElementAtOrDefault(index);
            if (join != null)
            {
                join.Width = senderDataGridColumn.ActualWidth;

                // The resized column itself is excluded; its siblings at that position get only a
                // MinWidth equal to its actual width.
                foreach (var item in childResourcesControls.Select(c => c.ResourcesDG.Columns[index]).Except(senderDataGridColumn.AsEnumerable()))
                { item.MinWidth = senderDataGridColumn.ActualWidth; }
            }
            columnResizing = false;
        }
        #endregion

        #region Column Reordering
        void HeaderGridColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            DataGridColumn colunaEncontrada;
            // Get header of mirroring DataGrid based on tag
            object tag = e.Column.GetValue(FrameworkElement.TagProperty);
            foreach (var childResourcesControl in childResourcesControls)
            {
                // Tag is compared by reference, so every child grid must hold exactly one column
                // tagged with the same attribute object, or Single throws.
                colunaEncontrada = childResourcesControl.ResourcesDG.Columns.Single(col => col.GetValue(FrameworkElement.TagProperty) == tag);
                // The child column takes the header's new DisplayIndex, while its position in
                // Columns stays the same.
                colunaEncontrada.DisplayIndex = e.Column.DisplayIndex;
            }
        }
        #endregion

        #region . Properties .
        /// <summary>
        /// Walks Grids' items in order and lazily yields the resource control inside each generated
        /// container; callers use ToList to keep a snapshot.
        /// </summary>
        private IEnumerable<UserControlResources> ChildResourcesControl
        {
            get
            {
                foreach (var child in Grids.Items)
                {
                    // A group whose container has not been generated yet is skipped here.
                    var control = GetUserControlResourceFromGrids(child);
                    if (control != null)
                        yield return control;
                }
            }
        }
        private UserControlResources GetUserControlResourceFromGrids(object item)
        {
            return UIHelpers.GetVisualChild<UserControlResources>(Grids.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement);
        }
        #endregion

        #region . Methods .
        private void HighlightSelectedElement(CustomViewModelBase selected)
        {
            // The RsGroupVM above the selected element picks the resource control; only the first
            // control bound to that group is focused.
            var group = selected.GetParent<RsGroupVM>();
            foreach (UserControlResources child in childResourcesControls)
            {
                if (child.Group == group)
                {
                    child.SetFocusIn(selected);
                    break;
                }
            }
        }
        public void UnselectAllCells()
        {
            // Null before the first load has run, in which case there is nothing to unselect.
            if (childResourcesControls != null)
            {
                foreach (UserControlResources child in childResourcesControls)
                {
                    child.ResourcesDG.UnselectAllCells();
                }
            }
        }
        #endregion

        #region Drag and Drop
        void ResourcesDGPreviewDragOver(object sender, DragEventArgs e)
        {
            // Copy is allowed in only two cases; every other path ends with None, and the event is
            // always handled.
            var columnHeader = (DataGridColumnHeader)sender;
            var columnTag = columnHeader.Column.GetValue(FrameworkElement.TagProperty) as CustomViewModelBase;
            // The column's Tag attribute is matched to the dummy item's attribute by Name.
            var attributeToChange = stereoGroup.DummyItem.Attributes.SingleOrDefault(at => at.Name == columnTag.Name);

            if (attributeToChange != null && attributeToChange.AcceptsReferences)
            {
                if (e.Data.GetDataPresent("FromRefTree"))
                {
                    if (KeyboardStatus.CtrlDown)
                    {
                        List<DataUnit> newRef = ((IEnumerable<DataUnit>)e.Data.GetData("FromRefTree")).ToList();
                        var targetAttribParentIED = attributeToChange.ModelAtrib.GetParent<IED>();
                        // Only dropped units with Scope "IED" are checked, and each must have the
                        // same IED parent as the target attribute; other scopes pass.
                        if (newRef.Where(newr => newr.Scope == "IED").All(newr => newr.GetParent<IED>() == targetAttribParentIED))
                        {
                            stereoGroup.Select();
                            // A comma-separated list of accepted types, e.g. "A,B" accepts units
                            // typed A or B but rejects one typed C; "*" accepts all.
                            var suportedTypes = attributeToChange.ModelAtrib.reftype.Split(',');
                            if (attributeToChange.ModelAtrib.reftype == "*" || newRef.All(newr => suportedTypes.Contains(newr.type)))
                            {
                                // Dragging over already selects the group and writes the first
                                // dropped unit into the dummy item, even if the drop never
                                // happens.
                                stereoGroup.DummyItem.AttributeByName(attributeToChange.Name).SetValue(newRef.First()); //Precisa disto para validar os campos (tForBoolean)
                                if (superG.MainVM.AddItemCommand.CanExecute(newRef.Count()))
                                {
                                    e.Effects = DragDropEffects.Copy;
                                    e.Handled = true;
                                    return;
                                }
                            }
                        }
                    }
                }
                else if (e.Data.GetDataPresent("FromSCLTree") && attributeToChange.ModelAtrib.reftype == "tDatoCID")
                {
                    e.Effects = DragDropEffects.Copy;
                    e.Handled = true;
                    return;
                }
            }
            e.Effects = DragDropEffects.None;
            e.Handled = true;
        }

        void ResourcesDGPreviewDrop(object sender, DragEventArgs e)
        {
            // Collects only the rows really created by the clone, so undo/redo covers them and
            // nothing else.
            var inerted = new List<DataUnit>();

            if (e.Data.GetDataPresent("FromRefTree"))
            {
                var newReferences = (IEnumerable<DataUnit>)e.Data.GetData("FromRefTree");
                var columnHeader = (DataGridColumnHeader)sender;
                var columnTag = columnHeader.Column.GetValue(FrameworkElement.TagProperty) as CustomViewModelBase;
                var dummyItem = stereoGroup.DummyItem;

                foreach (var newRef in newReferences)
                {
                    // Each dropped unit is written in turn into the dummy item's attribute for
                    // this column, and the dummy model is then cloned once into the selected
                    // group.
                    dummyItem.Attributes.Single(at => at.Name == columnTag.Name).Value = newRef;
                    var wasadd = dummyItem.Model.CloneDataUnit(stereoGroup.SelectedGroup.Model, 1);
                    if (wasadd.Any())  //Se n der ele nao incluiu pq estava duplicado
                    { inerted.Add(wasadd[0]); }
                }
            }

            //Obterer UndoRedoCommand dos itens inseridos
            inerted.ForEach(item => item._userdata = "true");

            // SCL-tree items go to AddFCDAItem and are not put in the inserted list, so they are
            // not passed to the undo/redo call below.
            if (e.Data.GetDataPresent("FromSCLTree"))
            {
                var newReferences = (IEnumerable<IFCDA>)e.Data.GetData("FromSCLTree");
                IED61850Particular.AddFCDAItem(stereoGroup, newReferences);
            }
            MainViewModel.UndoRedo.InsertInUnDoRedoForAddElements(inerted);

            e.Handled = true;
        }
        #endregion

        private void TextGroupLostFocus(object sender, RoutedEventArgs e)
        {
            var txtBox = sender as TextBox;
            if (txtBox != null)
            {
                // The text box's DataContext must be an RsGroupVM; its text becomes the model's
                // Desc and the description is set read-only again.
                var rsGroup = (RsGroupVM)txtBox.DataContext;
                rsGroup.Model.Desc = txtBox.Text;
                rsGroup.DescIsRO = true;
            }
        }

        private void ResourcesControl_Loaded(object sender, EventArgs eventArgs)
        {
            // Before setup finishes, the first-load pass handles all controls, so this does
            // nothing and stays subscribed.
            if (supergridLoaded)
            {
                var resCont = sender as UserControlResources;
                if (resCont == null) { return; }

                (resCont.DataContext as RsGroupVM).Items.CollectionChanged += dt_CollectionChanged;
                childResourcesControls = ChildResourcesControl.ToList();

                for (int i = 0; i < HeaderGrid.Columns.Count; i++)
                {
                    var resDG = resCont.ResourcesDG.Columns[i];
                    // Each new column starts with the header's current width as its minimum, so it
                    // cannot be narrower than the existing columns.
                    resDG.MinWidth = HeaderGrid.Columns[i].ActualWidth;
                    Helper.AddValueChanged(DataGridColumn.WidthProperty, resDG, ColumnWidthPropertyChanged);
                }
                // Unsubscribing makes this wiring run once per resource control; later loads of it
                // rely on ReattachListeners.
                resCont.Loaded -= ResourcesControl_Loaded;
            }
        }
    }
}
