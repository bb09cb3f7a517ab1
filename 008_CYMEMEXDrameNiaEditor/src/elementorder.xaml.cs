/*
 * Shows a window where the user can reorder a list of ElementDataOrder items and toggle their
 * Enabled flags. The constructor sorts the caller's list by Order. It then builds one fixed grid
 * row per item and a separate header grid. Three parallel collections, all indexed by row, hold
 * the state: _ElementList, _SelectionList and _GraphElementList. Row checkboxes and clicks on row
 * cells keep _SelectionList up to date. The Top, Up, Down and Bottom buttons rearrange
 * _ElementList and _SelectionList together, then UpdateGridData rewrites each fixed row's contents
 * and renumbers Order, while header widths are copied from the data grid whenever it resizes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;

namespace CYMEMEX.DrameNia.Editor
{
    /// <summary>
    /// Interaction logic for ElementOrder.xaml
    /// </summary>
    public partial class ElementOrder : Window
    {
        /// <summary>
        /// Margin shared by every header and data cell: 5 left, 2 top, 15 right, 2 bottom.
        /// </summary>
        private System.Windows.Thickness margenes = new System.Windows.Thickness(5, 2, 15, 2);
        private Grid genericGrid;
        private Grid titleGrid;
        /// <summary>
        /// Pixel height given to the single header row and to each data row.
        /// </summary>
        private int rowHeigh = 40;
        /// <summary>
        /// Added to a row's zero-based index to give both its displayed number and its Order value;
        /// 1 when the constructor receives base1, otherwise 0.
        /// </summary>
        private int baseOrder = 0;
        /// <summary>
        /// Same list object the caller passed in, so the sorting, reordering and Order renumbering
        /// done here are visible to the caller whichever button closes the window.
        /// </summary>
        private List<ElementDataOrder> _ElementList;
        /// <summary>
        /// One flag per row, index-aligned with _ElementList; checkbox handlers find their entry
        /// through the checkbox's Grid row.
        /// </summary>
        private List<bool> _SelectionList;
        public Brush ImagesBackground;
        /// <summary>
        /// Visual controls for each row, allocated once at the list's size; rows never move, only
        /// their contents are rewritten by UpdateRow.
        /// </summary>
        private GraphElementDataOrder[] _GraphElementList;
        /// <summary>
        /// True shows name, description and info columns with an Enabled header; false shows an
        /// object column with a picture header.
        /// </summary>
        private bool modePage = true;
        /// <summary>
        /// Widest image source width, computed in the constructor only when modePage is false;
        /// otherwise it stays -1. AddRow uses it as the image canvas width.
        /// </summary>
        private double max_width_image = -1;
        /// <summary>
        /// Number of header cells placed by AddTittleLine, and so the number of column widths
        /// AddjustTitleLineSize copies.
        /// </summary>
        private int tot_cols = 0;
        /// <summary>
        /// When true, the image/Enabled column is left out of both grids and out of every row.
        /// </summary>
        private bool IsSCU;

        /// <summary>
        /// Builds the whole window, and the order of steps matters. modePage and IsSCU must be set
        /// before PrepareGrid and AddTittleLine, because they decide which columns exist.
        /// InitializeComponent must come before any use of LBL_TITLE, the arrow buttons or
        /// GeneralLayout. The list must be sorted before rows are built, so that row i shows the
        /// i-th smallest Order.
        /// </summary>
        public ElementOrder(string tittleId, List<ElementDataOrder> elementList, Brush backGroundColor, bool base1, bool modePageOn, bool IsSCU_par)
        {
            Owner = System.Windows.Application.Current.MainWindow;
            if (base1) baseOrder = 1;
            Owner = System.Windows.Application.Current.MainWindow;
            modePage = modePageOn;
            // In non-page mode every element's Rep is read here, so each element needs an image.
            // The running maximum starts at -1, so the first width always replaces it.
            if (!modePage)
            {
                foreach (ElementDataOrder e in elementList)
                {
                    max_width_image = Math.Max(max_width_image, e.Rep.Source.Width);
                }
            }
            IsSCU = IsSCU_par;
            InitializeComponent();
            // The title text comes from a binding built from the tittleId key rather than from a
            // fixed string.
            System.Windows.Data.Binding myQueryBinding = UITextLookupConverter.CreateBinding(tittleId);
            LBL_TITLE.SetBinding(ContentControl.ContentProperty, myQueryBinding);
            ImagesBackground = backGroundColor;

            System.Windows.Controls.Image myImage;
            myImage = new Image();
            // Each move button gets an arrow image, loaded from the resource library assembly
            // through a pack URI.
            myImage.Source = CYMEMEX_HMI_ImgMngr.BitmapFromUri(new Uri("pack://application:,,,/Cymemex.Common.ResourceLibrary;component/Resources/Images/ArrowTop.png"));
            ButtomTop.Content = myImage;

            myImage = new Image();
            myImage.Source = CYMEMEX_HMI_ImgMngr.BitmapFromUri(new Uri("pack://application:,,,/Cymemex.Common.ResourceLibrary;component/Resources/Images/ArrowUp.png"));
            ButtomUp.Content = myImage;

            myImage = new Image();
            myImage.Source = CYMEMEX_HMI_ImgMngr.BitmapFromUri(new Uri("pack://application:,,,/Cymemex.Common.ResourceLibrary;component/Resources/Images/ArrowDown.png"));
            ButtomDown.Content = myImage;

            myImage = new Image();
            myImage.Source = CYMEMEX_HMI_ImgMngr.BitmapFromUri(new Uri("pack://application:,,,/Cymemex.Common.ResourceLibrary;component/Resources/Images/ArrowBottom.png"));
            ButtomBottom.Content = myImage;
            
            _SelectionList = new List<bool>();
            _GraphElementList = new GraphElementDataOrder[elementList.Count];

            _ElementList = elementList;
            // Sorts ascending by Order. List.Sort is not stable, so items with equal Order may
            // come out in either relative order. Example: Orders 7, 3, 9 sort to 3, 7, 9, and with
            // base1 the loop below renumbers them 1, 2, 3.
            _ElementList.Sort(CompareByOrder);

            PrepareGrid(GeneralLayout);
            tot_cols = AddTittleLine();
                      
            // Each pass renumbers Order to the row position, creates the row's control holder,
            // starts the row unselected and builds its cells at grid row i.
            for (int i = 0; i < _ElementList.Count; ++i)
            {
                _ElementList[i].Order = i + baseOrder;
                _GraphElementList[i] = new GraphElementDataOrder();
                _SelectionList.Add(false);
                AddRow(genericGrid, i, _GraphElementList[i], _ElementList[i]);
            }
            // Forces one layout pass so column ActualWidths exist; from then on, size changes of
            // the data grid re-align the header through genericGrid_SizeChanged.
            genericGrid.UpdateLayout();
            genericGrid.SizeChanged += new SizeChangedEventHandler(genericGrid_SizeChanged);
        }

        /// <summary>
        /// Convenience overload that numbers rows from 0.
        /// </summary>
        public ElementOrder(string tittleId, List<ElementDataOrder> elementList, Brush backGroundColor, bool modePageOn, bool IsSCU) :
            this(tittleId, elementList, backGroundColor, false, modePageOn, IsSCU)
        {
        }

        /// <summary>
        /// Keeps header columns as wide as the data columns every time the data grid changes size.
        /// </summary>
        void genericGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            AddjustTitleLineSize();
        }

        /// <summary>
        /// Comparison for List.Sort: returns negative, zero or positive as p1.Order is below, equal
        /// to or above p2.Order.
        /// </summary>
        public int CompareByOrder(ElementDataOrder p1, ElementDataOrder p2)
        {
            if (p1.Order > p2.Order) return 1;
            else
                if (p1.Order < p2.Order) return -1;
                else return 0;
        }

        /// <summary>
        /// Creates the data grid and the header grid and adds each to its container. Data columns
        /// are Auto, so they size to their content. Header columns keep the default star width
        /// until AddjustTitleLineSize overwrites the first tot_cols of them with pixel widths. The
        /// header grid always gets four more columns than the data grid: ten against six when IsSCU
        /// is false, nine against five otherwise.
        /// </summary>
        private void PrepareGrid(StackPanel generalContainer)
        {
            genericGrid = new Grid();
            titleGrid = new Grid();
            ColumnDefinition cd;
            cd = new ColumnDefinition();
            cd.Width = GridLength.Auto;
            genericGrid.ColumnDefinitions.Add(cd); //columna orden
            cd = new ColumnDefinition();
            titleGrid.ColumnDefinitions.Add(cd);
            cd = new ColumnDefinition();
            cd.Width = GridLength.Auto;
            genericGrid.ColumnDefinitions.Add(cd); //columna selected column
            cd = new ColumnDefinition();
            titleGrid.ColumnDefinitions.Add(cd);
            cd = new ColumnDefinition();
            cd.Width = GridLength.Auto;
            genericGrid.ColumnDefinitions.Add(cd); //columna nombre (texto)
            cd = new ColumnDefinition();
            titleGrid.ColumnDefinitions.Add(cd);
            cd = new ColumnDefinition();
            cd.Width = GridLength.Auto;
            genericGrid.ColumnDefinitions.Add(cd); //columna desc (texto)
            cd = new ColumnDefinition();
            titleGrid.ColumnDefinitions.Add(cd);
            cd = new ColumnDefinition();
            cd.Width = GridLength.Auto;
            genericGrid.ColumnDefinitions.Add(cd); //columna info (texto)
            cd = new ColumnDefinition();
            titleGrid.ColumnDefinitions.Add(cd);
            // The image column and its header twin exist only when IsSCU is false.
            if (!IsSCU)
            {
                cd = new ColumnDefinition();
                cd.Width = GridLength.Auto;
                genericGrid.ColumnDefinitions.Add(cd); //columna imagen (imagen)
                cd = new ColumnDefinition();
                titleGrid.ColumnDefinitions.Add(cd);
                cd.Width = GridLength.Auto;
            }
            // These trailing header columns have no data counterpart, and AddjustTitleLineSize
            // never resizes them.
            cd = new ColumnDefinition();
            titleGrid.ColumnDefinitions.Add(cd);

            cd = new ColumnDefinition();
            titleGrid.ColumnDefinitions.Add(cd);

            cd = new ColumnDefinition();
            titleGrid.ColumnDefinitions.Add(cd);

            cd = new ColumnDefinition();
            titleGrid.ColumnDefinitions.Add(cd);

            generalContainer.Children.Add(genericGrid);
            Titles.Children.Add(titleGrid);

        }

        /// <summary>
        /// Refreshes every fixed row after a reorder. Images are first detached from all rows. Then
        /// each row is renumbered and rebound to the element now at its position, using the flag
        /// from selectionList. Row i's Order becomes i + baseOrder, so with base 1 the element
        /// moved to the top gets Order 1.
        /// </summary>
        public void UpdateGridData(List<ElementDataOrder> elementList, List<bool> selectionList)
        {
            CleanImagesFromAllRows();
            for (int i = 0; i < _ElementList.Count; ++i)
            {
                _ElementList[i].Order = i + baseOrder;
                UpdateRow(i, _GraphElementList[i], _ElementList[i], selectionList[i]);
            }
        }

        /// <summary>
        /// Fills row 0 of the header grid and returns how many header cells it placed. The count is
        /// 3, plus 2 in page mode, plus 1 when IsSCU is false. For example, page mode without IsSCU
        /// gives 6, matching the six data columns, and non-page mode with IsSCU gives 3.
        /// </summary>
        private int AddTittleLine()
        {
            int col = 0;
            RowDefinition rd;
            rd = new RowDefinition();
            rd.Height = new GridLength(rowHeigh);
            titleGrid.RowDefinitions.Add(rd);
            TextBlock tbOrder = new TextBlock();
            tbOrder.Margin = margenes;
            tbOrder.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            // The header above the row-number column is left blank.
            tbOrder.Text = "";
            tbOrder.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            tbOrder.Background = System.Windows.Media.Brushes.Gainsboro;
            tbOrder.FontWeight = FontWeights.Bold;
            titleGrid.Children.Add(tbOrder);
            System.Windows.Controls.Grid.SetColumn(tbOrder, col);
            col++;
            System.Windows.Controls.Grid.SetRow(tbOrder, 0);

            TextBlock tbShortName = new TextBlock();
            tbShortName.Margin = margenes;
            tbShortName.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            tbShortName.Text = UITextLookupConverter.Traduccion("ShortSelection");
            tbShortName.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            tbShortName.Background = Brushes.Gainsboro;
            tbShortName.FontWeight = FontWeights.Bold;
            titleGrid.Children.Add(tbShortName);
            System.Windows.Controls.Grid.SetColumn(tbShortName, col);
            col++;
            System.Windows.Controls.Grid.SetRow(tbShortName, 0);

            TextBlock tbName = new TextBlock();
            tbName.Margin = margenes;
            tbName.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            // The third header reads Name in page mode and Object otherwise.
            if (modePage)
                tbName.Text = UITextLookupConverter.Traduccion("Name");
            else
                tbName.Text = UITextLookupConverter.Traduccion("Object");
            tbName.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            tbName.Background = Brushes.Gainsboro;
            tbName.FontWeight = FontWeights.Bold;
            titleGrid.Children.Add(tbName);
            System.Windows.Controls.Grid.SetColumn(tbName, col);
            col++;
            System.Windows.Controls.Grid.SetRow(tbName, 0);

            if (modePage)
            {
                TextBlock tbDesc = new TextBlock();
                tbDesc.Margin = margenes;
                tbDesc.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                tbDesc.Text = UITextLookupConverter.Traduccion("Description");
                tbDesc.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                tbDesc.Background = Brushes.Gainsboro;
                tbDesc.FontWeight = FontWeights.Bold;
                titleGrid.Children.Add(tbDesc);
                System.Windows.Controls.Grid.SetColumn(tbDesc, col);
                col++;
                System.Windows.Controls.Grid.SetRow(tbDesc, 0);
            }
            if (modePage)
            {
                TextBlock tbtype = new TextBlock();
                tbtype.Margin = margenes;
                tbtype.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                tbtype.Text = UITextLookupConverter.Traduccion("Type");
                tbtype.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                tbtype.Background = Brushes.Gainsboro;
                tbtype.FontWeight = FontWeights.Bold;
                titleGrid.Children.Add(tbtype);
                System.Windows.Controls.Grid.SetColumn(tbtype, col);
                col++;
                System.Windows.Controls.Grid.SetRow(tbtype, 0);
            }

            // The final header is labelled Enabled in page mode and picture otherwise, above the
            // last cell AddRow places in each row.
            if (!IsSCU)
            {
                TextBlock tbInfo = new TextBlock();
                tbInfo.Margin = margenes;
                tbInfo.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                if (modePage)
                    tbInfo.Text = UITextLookupConverter.Traduccion("Enabled");
                else
                    tbInfo.Text = UITextLookupConverter.Traduccion("picture");
                tbInfo.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                tbInfo.Background = Brushes.Gainsboro;
                tbInfo.FontWeight = FontWeights.Bold;
                titleGrid.Children.Add(tbInfo);
                System.Windows.Controls.Grid.SetColumn(tbInfo, col);
                col++;
                System.Windows.Controls.Grid.SetRow(tbInfo, 0);
            }

            return col;
        }

        /// <summary>
        /// Copies each data column's rendered width to the header column with the same index, so
        /// header text lines up over its column even though the two grids are separate. Only the
        /// first tot_cols columns are copied.
        /// </summary>
        private void AddjustTitleLineSize()
        {
            GridLength gl;
            for (int i = 0; i < tot_cols; ++i)
            {
                gl = new GridLength(genericGrid.ColumnDefinitions[i].ActualWidth);
                titleGrid.ColumnDefinitions[i].Width = gl;
            }
            titleGrid.UpdateLayout();
        }

        /// <summary>
        /// Adds grid row line and fills it left to right, advancing col after each cell. Which
        /// cells appear depends on modePage, IsSCU and whether elem has an image. The handlers
        /// later call Grid.GetRow on the clicked control to find its row, so every interactive cell
        /// gets its row set here.
        /// </summary>
        private void AddRow(Grid currGrid, int line, GraphElementDataOrder graphGridElem, ElementDataOrder elem)
        {
            int col = 0;
            RowDefinition rd;
            rd = new RowDefinition();
            rd.Height = new GridLength(rowHeigh);
            currGrid.RowDefinitions.Add(rd);
            TextBlock tbOrder = new TextBlock();
            tbOrder.Margin = margenes;
            tbOrder.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            tbOrder.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            // Shows the row position, not elem.Order. The number is not kept in graphGridElem, so
            // UpdateGridData never touches it: after a move the numbers stay put while the
            // contents change.
            tbOrder.Text = (line + baseOrder).ToString();
            tbOrder.Background = Brushes.AliceBlue;
            currGrid.Children.Add(tbOrder);
            System.Windows.Controls.Grid.SetColumn(tbOrder, col);
            col++;
            System.Windows.Controls.Grid.SetRow(tbOrder, line);

            graphGridElem.TBId.MouseDown += new MouseButtonEventHandler(TBId_MouseDown);

            graphGridElem.ChkBoxSelected = new CheckBox();
            graphGridElem.ChkBoxSelected.Margin = margenes;
            graphGridElem.ChkBoxSelected.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            graphGridElem.ChkBoxSelected.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            currGrid.Children.Add(graphGridElem.ChkBoxSelected);
            System.Windows.Controls.Grid.SetColumn(graphGridElem.ChkBoxSelected, col);
            col++;
            System.Windows.Controls.Grid.SetRow(graphGridElem.ChkBoxSelected, line);
            graphGridElem.ChkBoxSelected.Checked += new RoutedEventHandler(chkbox_Checked);
            graphGridElem.ChkBoxSelected.Unchecked += new RoutedEventHandler(chkbox_Unchecked);
            // Tag links the checkbox to its row's visuals, so the selection handlers can call
            // SetOn or SetOff on them.
            graphGridElem.ChkBoxSelected.Tag = graphGridElem;

            graphGridElem.TBName = new TextBlock();
            graphGridElem.TBName.Margin = margenes;
            graphGridElem.TBName.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            graphGridElem.TBName.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            graphGridElem.TBName.Text = elem.Name;
            currGrid.Children.Add(graphGridElem.TBName);
            System.Windows.Controls.Grid.SetColumn(graphGridElem.TBName, col);
            col++;
            System.Windows.Controls.Grid.SetRow(graphGridElem.TBName, line);
            // Clicking the name, description, info or image cell toggles this row's selection
            // checkbox through TBId_MouseDown.
            graphGridElem.TBName.MouseDown += new MouseButtonEventHandler(TBId_MouseDown);

            if (modePage)
            {
                graphGridElem.TBDesc = new TextBlock();
                graphGridElem.TBDesc.Margin = margenes;
                graphGridElem.TBDesc.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                graphGridElem.TBDesc.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                graphGridElem.TBDesc.Text = elem.Desc;
                currGrid.Children.Add(graphGridElem.TBDesc);
                System.Windows.Controls.Grid.SetColumn(graphGridElem.TBDesc, col);
                col++;
                System.Windows.Controls.Grid.SetRow(graphGridElem.TBDesc, line);
                graphGridElem.TBDesc.MouseDown += new MouseButtonEventHandler(TBId_MouseDown);

                graphGridElem.TBInfo = new TextBlock();
                graphGridElem.TBInfo.Margin = margenes;
                graphGridElem.TBInfo.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                graphGridElem.TBInfo.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                graphGridElem.TBInfo.Text = elem.Info;
                currGrid.Children.Add(graphGridElem.TBInfo);
                System.Windows.Controls.Grid.SetColumn(graphGridElem.TBInfo, col);
                col++;
                System.Windows.Controls.Grid.SetRow(graphGridElem.TBInfo, line);
                graphGridElem.TBInfo.MouseDown += new MouseButtonEventHandler(TBId_MouseDown);
            }

            if (!IsSCU)
            {
                // A row whose element has an image gets a scaled picture; a row without one gets
                // an Enabled checkbox instead.
                if (elem.Rep != null)
                {
                    Viewbox viewbox = new Viewbox();
                    viewbox.Height = graphGridElem.TBCanvas.Height;
                    // The viewbox and the canvas both take max_width_image, so all pictures share
                    // one width. Uniform stretch shrinks images taller than the canvas to fit,
                    // while shorter ones keep their native size.
                    viewbox.Width = graphGridElem.TBCanvas.Width = max_width_image;
                    if (elem.Rep.Source.Height > graphGridElem.TBCanvas.Height)
                        viewbox.Stretch = Stretch.Uniform;
                    else
                        viewbox.Stretch = Stretch.None;
                    elem.Rep.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    viewbox.Child = elem.Rep;
                    graphGridElem.TBCanvas.Children.Add(viewbox);
                    graphGridElem.TBCanvas.Background = ImagesBackground;
                    graphGridElem.TBCanvas.Margin = margenes;
                    graphGridElem.TBCanvas.MouseDown += new MouseButtonEventHandler(TBId_MouseDown);
                    graphGridElem.TBCanvas.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                    graphGridElem.TBCanvas.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    currGrid.Children.Add(graphGridElem.TBCanvas);
                    System.Windows.Controls.Grid.SetColumn(graphGridElem.TBCanvas, col);
                    col++;
                    System.Windows.Controls.Grid.SetRow(graphGridElem.TBCanvas, line);
                }
                else
                {
                    graphGridElem.ChkBoxEnabled = new CheckBox();
                    graphGridElem.ChkBoxEnabled.Margin = margenes;
                    graphGridElem.ChkBoxEnabled.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                    currGrid.Children.Add(graphGridElem.ChkBoxEnabled);
                    System.Windows.Controls.Grid.SetColumn(graphGridElem.ChkBoxEnabled, col);
                    col++;
                    System.Windows.Controls.Grid.SetRow(graphGridElem.ChkBoxEnabled, line);
                    graphGridElem.ChkBoxEnabled.IsChecked = elem.Enabled;
                    graphGridElem.ChkBoxEnabled.Checked += new RoutedEventHandler(chkboxEnabled_Checked);
                    graphGridElem.ChkBoxEnabled.Unchecked += new RoutedEventHandler(chkboxEnabled_Unchecked);
                    // Tag holds the row's current element (UpdateRow refreshes it), and the Enabled
                    // handlers write to that element.
                    graphGridElem.ChkBoxEnabled.Tag = elem;
                }
            }

        }

        /// <summary>
        /// Rebinds a fixed row to another element. The selection and Enabled handlers are detached
        /// first, so setting IsChecked here does not run chkbox_Checked, which without Ctrl would
        /// uncheck every other row. It also keeps the handlers from writing Enabled into the
        /// element the row showed before. All handlers are reattached at the end. The Enabled box's
        /// handlers are touched only when the element has no image.
        /// </summary>
        private void UpdateRow(int line, GraphElementDataOrder graphGridElem, ElementDataOrder elem, bool isSelected)
        {
            graphGridElem.ChkBoxSelected.Checked -= chkbox_Checked;
            graphGridElem.ChkBoxSelected.Unchecked -= chkbox_Unchecked;
            if (elem.Rep == null)
            {
                graphGridElem.ChkBoxEnabled.Checked -= chkboxEnabled_Checked;
                graphGridElem.ChkBoxEnabled.Unchecked -= chkboxEnabled_Unchecked;
            }

            // Sets both the checkbox and the row highlight (SetOn/SetOff), because the handlers
            // that normally pair them are detached at this point.
            graphGridElem.ChkBoxSelected.IsChecked = isSelected;
            if (isSelected)
                graphGridElem.SetOn();
            else graphGridElem.SetOff();
            graphGridElem.TBId.Text = elem.ID;
            graphGridElem.TBName.Text = elem.Name;
            graphGridElem.TBDesc.Text = elem.Desc;
            graphGridElem.TBInfo.Text = elem.Info;
            if (elem.Rep != null)
            {
                Viewbox viewbox = new Viewbox();
                viewbox.Height = graphGridElem.TBCanvas.Height;
                viewbox.Width = graphGridElem.TBCanvas.Width;
                // Images wider than 120 or taller than 36 are scaled uniformly to fit. For
                // example, a 200 by 30 image is shrunk, while a 100 by 30 image stays at native
                // size.
                if (elem.Rep.Source.Width > 120.0 || elem.Rep.Source.Height > 36.0)
                    viewbox.Stretch = Stretch.Uniform;
                else
                    viewbox.Stretch = Stretch.None;
                viewbox.Child = elem.Rep;
                graphGridElem.TBCanvas.Children.Add(viewbox);
                graphGridElem.TBCanvas.Background = ImagesBackground;
            }
            else
            {
                // Tag moves to the new element before IsChecked is set, so later clicks write
                // Enabled to the element now shown in this row.
                graphGridElem.ChkBoxEnabled.Tag = elem;
                graphGridElem.ChkBoxEnabled.IsChecked = elem.Enabled;
            }
            graphGridElem.ChkBoxSelected.Checked += new RoutedEventHandler(chkbox_Checked);
            graphGridElem.ChkBoxSelected.Unchecked += new RoutedEventHandler(chkbox_Unchecked);
            if (elem.Rep == null)
            {
                graphGridElem.ChkBoxEnabled.Checked += new RoutedEventHandler(chkboxEnabled_Checked);
                graphGridElem.ChkBoxEnabled.Unchecked += new RoutedEventHandler(chkboxEnabled_Unchecked);
            }

        }

        /// <summary>
        /// Empties each row's image canvas before rows are rebound. Setting the viewbox's Child to
        /// null first releases elem.Rep from its old parent. A WPF element can have only one
        /// parent, so without this UpdateRow could not place the same image in a new viewbox. The
        /// canvas background goes back to white.
        /// </summary>
        private void CleanImagesFromAllRows()
        {
            for (int ii = 0; ii < _ElementList.Count; ++ii)
            {
                if (_GraphElementList[ii].TBCanvas.Children.Count > 0)
                {
                    ((_GraphElementList[ii].TBCanvas.Children[0] as Viewbox)).Child = null;
                    _GraphElementList[ii].TBCanvas.Children.Clear();
                    _GraphElementList[ii].TBCanvas.Background = System.Windows.Media.Brushes.White;
                }
            }
        }

        /// <summary>
        /// Clears the row's flag and highlight, finding the row through the checkbox's Grid row.
        /// Also runs when chkbox_Checked or the unselect-all button unchecks other rows.
        /// </summary>
        void chkbox_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox src = (sender as CheckBox);
            int line = Grid.GetRow(src);
            _SelectionList[line] = false;
            (src.Tag as GraphElementDataOrder).SetOff();
            genericGrid.UpdateLayout();
        }

        void chkbox_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox src = (sender as CheckBox);
            int sourceLine = Grid.GetRow(src);
            // Without either Ctrl key a new check is exclusive: every other row is unchecked,
            // which fires chkbox_Unchecked for each row that was checked. Holding Ctrl adds the
            // row to the selection.
            if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
            {
                //si no se esta apretando el ctrl des-selecciono el resto
                for (int i = 0; i < _ElementList.Count; ++i)
                    if (sourceLine != i)
                        _GraphElementList[i].ChkBoxSelected.IsChecked = false;
            }
            _SelectionList[sourceLine] = true;
            (src.Tag as GraphElementDataOrder).SetOn();
        }

        /// <summary>
        /// Tag is the element currently shown in the row, so the flag is written straight into the
        /// caller's ElementDataOrder.
        /// </summary>
        void chkboxEnabled_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox src = (sender as CheckBox);
            (src.Tag as ElementDataOrder).Enabled = true;
        }

        void chkboxEnabled_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox src = (sender as CheckBox);
            (src.Tag as ElementDataOrder).Enabled = false;
        }

        /// <summary>
        /// Shared by the row's text and image cells. It toggles that row's selection checkbox, so
        /// the Checked and Unchecked handlers, including the Ctrl rule, do the actual work. A null
        /// IsChecked counts as unchecked.
        /// </summary>
        void TBId_MouseDown(object sender, MouseButtonEventArgs e)
        {
            int line = -1;
            line = Grid.GetRow(sender as FrameworkElement);
            if (_GraphElementList[line].ChkBoxSelected.IsChecked == true)
                _GraphElementList[line].ChkBoxSelected.IsChecked = false;
            else
                _GraphElementList[line].ChkBoxSelected.IsChecked = true;
        }

        /// <summary>
        /// Stable partition: selected items first, then unselected ones, each group keeping its
        /// existing order, and the result is written back into both lists. Example: A, B*, C, D*
        /// becomes B*, D*, A, C. selectedElementList must have at least as many entries as
        /// elementList.
        /// </summary>
        public void AllSelectedTop(List<ElementDataOrder> elementList, List<bool> selectedElementList)
        {
            List<ElementDataOrder> listaAux = new List<ElementDataOrder>();
            List<bool> listaselectedElementListAux = new List<bool>();

            for (int i = 0; i < elementList.Count; ++i)
            {
                //agrego los selccionados
                if (selectedElementList[i])
                {
                    listaAux.Add(elementList[i]);
                    listaselectedElementListAux.Add(true);
                }
            }
            for (int i = 0; i < elementList.Count; ++i)
            {
                //agrego los no selccionados
                if (!selectedElementList[i])
                {
                    listaAux.Add(elementList[i]);
                    listaselectedElementListAux.Add(false);
                }
            }
            elementList.Clear();
            elementList.AddRange(listaAux);
            selectedElementList.Clear();
            selectedElementList.AddRange(listaselectedElementListAux);
        }

        /// <summary>
        /// Moves the selected items to the end, with both groups keeping their existing order. It
        /// collects selected and then unselected items from the back, then reverses the result.
        /// Example: A, B*, C, D* collects D, B, C, A and reverses to A, C, B*, D*.
        /// </summary>
        public void AllSelectedBottom(List<ElementDataOrder> elementList, List<bool> selectedElementList)
        {
            List<ElementDataOrder> listaAux = new List<ElementDataOrder>();
            List<bool> listaselectedElementListAux = new List<bool>();

            for (int i = elementList.Count - 1; i >= 0; --i)
            {
                //agrego los selccionados
                if (selectedElementList[i])
                {
                    listaAux.Add(elementList[i]);
                    listaselectedElementListAux.Add(true);
                }
            }

            for (int i = elementList.Count - 1; i >= 0; --i)
            {
                //agrego los no selccionados
                if (!selectedElementList[i])
                {
                    listaAux.Add(elementList[i]);
                    listaselectedElementListAux.Add(false);
                }
            }

            elementList.Clear();
            selectedElementList.Clear();

            for (int i = listaAux.Count - 1; i >= 0; --i)
            {
                elementList.Add(listaAux[i]);
                selectedElementList.Add(listaselectedElementListAux[i]);
            }
        }

        /// <summary>
        /// Moves every selected item up one place past an unselected neighbour, in one forward
        /// pass. When an unselected item is followed by a selected one, the selected item is
        /// emitted and the unselected one is copied into the next slot, marked unselected, so it
        /// keeps sliding down as the pass continues. Example: A, B*, C*, D gives B*, C*, A, D. A
        /// selected item already at index 0 stays there.
        /// </summary>
        public void AllSelectedUp(List<ElementDataOrder> elementList, List<bool> selectedElementList)
        {
            List<ElementDataOrder> listaAux = new List<ElementDataOrder>();
            List<bool> listaselectedElementListAux = new List<bool>();

            int i;
            for (i = 0; i < elementList.Count - 1; ++i)
            {
                if (!selectedElementList[i] && selectedElementList[i + 1])
                {
                    listaAux.Add(elementList[i + 1]);
                    listaselectedElementListAux.Add(selectedElementList[i + 1]);
                    elementList[i + 1] = elementList[i];
                    selectedElementList[i + 1] = false;
                }
                else
                {
                    listaAux.Add(elementList[i]);
                    listaselectedElementListAux.Add(selectedElementList[i]);
                }
            }
            // Appends the last slot, which the loop never emits. This reads index i even when the
            // loop did not run, so the list must hold at least one element.
            listaAux.Add(elementList[i]);
            listaselectedElementListAux.Add(selectedElementList[i]);

            elementList.Clear();
            elementList.AddRange(listaAux);
            selectedElementList.Clear();
            selectedElementList.AddRange(listaselectedElementListAux);
        }

        /// <summary>
        /// Mirror of AllSelectedUp, run from the end: each selected item moves down one place past
        /// an unselected neighbour. The result is built back to front and then reversed. Example:
        /// A, B*, C*, D collects C*, B*, D, A and becomes A, D, B*, C*.
        /// </summary>
        public void AllSelectedDown(List<ElementDataOrder> elementList, List<bool> selectedElementList)
        {
            List<ElementDataOrder> listaAux = new List<ElementDataOrder>();
            List<bool> listaselectedElementListAux = new List<bool>();

            for (int i = elementList.Count - 1; i > 0; --i)
            {
                if (!selectedElementList[i] && selectedElementList[i - 1])
                {
                    listaAux.Add(elementList[i - 1]);
                    listaselectedElementListAux.Add(selectedElementList[i - 1]);
                    elementList[i - 1] = elementList[i];
                    selectedElementList[i - 1] = false;
                }
                else
                {
                    listaAux.Add(elementList[i]);
                    listaselectedElementListAux.Add(selectedElementList[i]);
                }
            }
            // The loop never emits index 0, so it is appended last, which after the reversal puts
            // it first.
            listaAux.Add(elementList[0]);
            listaselectedElementListAux.Add(selectedElementList[0]);

            elementList.Clear();
            selectedElementList.Clear();
            for (int i = listaAux.Count - 1; i >= 0; --i)
            {
                elementList.Add(listaAux[i]);
                selectedElementList.Add(listaselectedElementListAux[i]);
            }
        }

        /// <summary>
        /// Lets the user drag the window. DragMove throws when the left mouse button is not down,
        /// and that exception is ignored.
        /// </summary>
        private void MoveWindowMgr(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DragMove();
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Each move button rearranges the shared lists and then redraws all rows from them through
        /// UpdateGridData.
        /// </summary>
        private void Button_Click_Top(object sender, RoutedEventArgs e)
        {
            AllSelectedTop(_ElementList, _SelectionList);
            UpdateGridData(_ElementList, _SelectionList);
        }

        private void Button_Click_Up(object sender, RoutedEventArgs e)
        {
            AllSelectedUp(_ElementList, _SelectionList);
            UpdateGridData(_ElementList, _SelectionList);
        }

        private void Button_Click_Down(object sender, RoutedEventArgs e)
        {
            AllSelectedDown(_ElementList, _SelectionList);
            UpdateGridData(_ElementList, _SelectionList);
        }

        private void Button_Click_Bottom(object sender, RoutedEventArgs e)
        {
            AllSelectedBottom(_ElementList, _SelectionList);
            UpdateGridData(_ElementList, _SelectionList);
        }

        /// <summary>
        /// Unchecking every row runs chkbox_Unchecked for each one, which clears its _SelectionList
        /// entry and its highlight.
        /// </summary>
        private void Button_Click_UnselectAll(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < _ElementList.Count; ++i)
                _GraphElementList[i].ChkBoxSelected.IsChecked = false;
        }


        /// <summary>
        /// DialogResult true tells a caller using ShowDialog that the order was accepted; the list
        /// itself has already been changed in place either way.
        /// </summary>
        private void Button_Click_OK(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Returns false to the caller; moves and Enabled changes already made stay in the caller's
        /// list.
        /// </summary>
        private void Button_Click_Cancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
