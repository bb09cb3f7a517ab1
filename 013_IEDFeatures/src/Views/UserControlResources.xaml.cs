using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using IEDFeatures.ViewModels;

namespace IEDFeatures.Views
{
    /// <summary>
    /// The grid of the items of one group (its DataContext, an RsGroupVM). Its columns are those of
    /// the stereotyped group's template item, in the order of SuperGrid's header grid, and carry the
    /// same Tag objects.
    /// </summary>
    public partial class UserControlResources : UserControl
    {
        public UserControlResources()
        {
            InitializeComponent();
        }

        public RsGroupVM Group
        {
            get { return DataContext as RsGroupVM; }
        }

        /// <summary>
        /// The view the grid shows of the group's items (SuperGrid sorts it).
        /// </summary>
        public ListCollectionView ItemsView
        {
            get { return (ListCollectionView)CollectionViewSource.GetDefaultView(Group.Items); }
        }

        /// <summary>
        /// Selects and shows the cell of the row item that holds element (the column of the item's
        /// child that is or holds it).
        /// </summary>
        public void SetFocusIn(CustomViewModelBase element)
        {
            CustomViewModelBase child = element;
            while (child != null && !(child.Parent is ItemVM))
            {
                child = child.Parent;
            }
            var item = child == null ? element as ItemVM : (ItemVM)child.Parent;
            if (item == null)
            {
                return;
            }

            DataGridColumn column = ResourcesDG.Columns.FirstOrDefault(col =>
                child != null && col.GetValue(FrameworkElement.TagProperty) is CustomViewModelBase tag && tag.Name == child.Name)
                ?? ResourcesDG.Columns.FirstOrDefault();
            if (column == null)
            {
                return;
            }

            var cell = new DataGridCellInfo(item, column);
            ResourcesDG.ScrollIntoView(item, column);
            ResourcesDG.SelectedCells.Clear();
            ResourcesDG.SelectedCells.Add(cell);
            ResourcesDG.CurrentCell = cell;
            ResourcesDG.Focus();
        }

        private void UserControlResourcesLoaded(object sender, RoutedEventArgs e)
        {
            if (ResourcesDG.Columns.Count != 0 || Group == null)
            {
                return;
            }
            var stereotypedGroup = Group.GetParent<StereotypedGroup>();
            if (stereotypedGroup != null)
            {
                Helper.CreateDataGridColumns(ResourcesDG, stereotypedGroup.DummyItem);
            }
        }

        private void ResourcesDGSelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            if (Group != null)
            {
                Group.SetSelectedChildren(sender, e);
            }
        }
    }
}
