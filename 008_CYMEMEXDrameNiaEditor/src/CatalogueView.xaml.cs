/*
 * Builds the component catalogue panel. The constructor reads the default catalogue into
 * EditorConsola.ComponentCatalog and lays it out in a single-column Grid, which is placed in the
 * scroll viewer. Each class gets a dark red title row with a collapse icon, followed by rows of
 * fixed-width cells that each show one figure scaled into a Viewbox. Item rows are named after
 * their group ID and the icon after the class tag, so the click handler can match them by
 * stripping one leading character; MinimizeAllCatalog uses the same names to collapse every item
 * row at start-up. Cells highlight on hover, and a press followed by a move beyond the system drag
 * distance starts a copy drag that carries their figure.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.Infrastructure.Interfaces;
using Cymemex.Common.Infrastructure.Gui;
using CYMEMEX.DrameNia.Editor.Interfaces;
using System.Windows.Markup;
using Cymemex.Common.ResourceLibrary.SVG;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.TracerScreen;

namespace CYMEMEX.DrameNia.Editor
{
    /// <summary>
    /// Interaction logic for CatalogueView.xaml
    /// </summary>
    public partial class CatalogueView : ViewControl, IEditorConsolaView
    {
        /// <summary>
        /// Window-relative position of the last mouse press on a catalogue cell. It is set to
        /// (-1,-1) after a drag so the same press cannot start a second drag, because
        /// cbObjMouseMove requires both coordinates to be non-negative.
        /// </summary>
        private Point startDragPoint;
        //---------
        private Grid CatalogBoxSelectionGrid;
        /// <summary>
        /// Normal and hover backgrounds of item cells; the mouse-enter and mouse-leave handlers
        /// swap between these two.
        /// </summary>
        private Brush fondoElementoCatalogBox = Brushes.White;
        private Brush fondoElementoCatalogBoxSelected = Brushes.Lavender;

        /// <summary>
        /// Size in pixels of one item row; each row is split into numElemX equal cells across
        /// sizBoxX.
        /// </summary>
        private double sizBoxX = 140;
        private double sizBoxY = 30;

        /// <summary>
        /// Default number of cells per row. numElemX holds the value in force while a row is laid
        /// out and is rewritten before each row's cells are placed.
        /// </summary>
        private static int standarNumElemX = 5;
        private int numElemX = standarNumElemX;

        /// <summary>
        /// When true, item rows are collapsed once the catalogue is built, and each title icon
        /// starts on its alternate image.
        /// </summary>
        private bool flgInitMinimized = true;

        /// <summary>
        /// Width of title rows, wider than the 140-pixel item rows.
        /// </summary>
        private double canvasSizX = 160;

        public CatalogueView()
        {
            // The DataContext is assigned before InitializeComponent, so bindings created from the
            // XAML see the view model. The catalogue is built afterwards, once
            // CatalogueScrollViewer exists.
            this.DataContext = this.ViewModel;

            InitializeComponent();
            CreateCatalogContainer(CatalogueScrollViewer);
        }

        //******************************************************************************
        // Crea el envase del catalogo.
        //******************************************************************************
        public void CreateCatalogContainer(ScrollViewer scrlContainer)
        {
            // Reads the default catalogue into the shared EditorConsola.ComponentCatalog, builds
            // the grid rows from it and places the grid in the given scroll viewer.
            CatalogBoxSelectionGrid = new Grid();
            CatalogBoxSelectionGrid.Background = Brushes.Transparent;

            ColumnDefinition col0 = new ColumnDefinition();
            col0.Width = GridLength.Auto;
            CatalogBoxSelectionGrid.ColumnDefinitions.Add(col0);

            // The shared catalog is replaced before reading. If ReadCatalog returns false, the
            // method stops here: the shared catalog stays the object that was passed to
            // ReadCatalog, and the scroll viewer gets no content.
            EditorConsola.ComponentCatalog = new Catalog();
            bool result = Catalog_Mngr.ReadCatalog(EditorConsola.ComponentCatalog, Constants.DefaultCatalogFullName);

            if (result == false) return;

            AddCatalogItems2CatalogBox(EditorConsola.ComponentCatalog);
            scrlContainer.Content = CatalogBoxSelectionGrid;

            //27/04/20 Aquí llamamos a la función de inicio del sistema
            if (flgInitMinimized) MinimizeAllCatalog();

        }

        //******************************************************************************
        // Adds a separator row.
        //******************************************************************************
        private void AddTitleSep2CatalogBoxAtGridPos(string txt,
                                                     string FamilyTagID,
                                                     Grid gridCatbox,
                                                     int fila)
        {
            // Each title adds its own auto-height row definition, matching the one row per class
            // that AddCatalogItems2CatalogBox counts in fila.
            RowDefinition rowDf = new RowDefinition();
            rowDf.Height = GridLength.Auto;
            gridCatbox.RowDefinitions.Add(rowDf);

            Canvas tb_Canvas = new Canvas();
            tb_Canvas.Background = fondoElementoCatalogBox;
            tb_Canvas.Height = 18;
            tb_Canvas.VerticalAlignment = VerticalAlignment.Center;
            tb_Canvas.Width = canvasSizX;
            tb_Canvas.ClipToBounds = true;

            tb_Canvas.Background = Brushes.DarkRed;

            // Only a non-empty tag gets the collapse icon; with an empty tag the title row shows
            // text only.
            if (FamilyTagID != "")
            {

                ImagenConBorde imgb = new ImagenConBorde("pack://application:,,,/Cymemex.Common.ResourceLibrary;component/Resources/Images/Min.png");

                imgb.SetAltImage("pack://application:,,,/Cymemex.Common.ResourceLibrary;component/Resources/Images/Max.png");

                imgb.Name = "Min";
                tb_Canvas.Children.Add(imgb.Figure);
                Canvas.SetLeft(imgb.Figure, 2);
                Canvas.SetTop(imgb.Figure, 3);
                // Clicking the icon runs cbfMinimizeCatalog, which toggles every item row whose
                // name matches this icon's name.
                imgb.SetClickFunc(cbfMinimizeCatalog);
                // When starting minimized, the icon shows its alternate image so it matches the
                // rows that MinimizeAllCatalog collapses.
                if (flgInitMinimized) imgb.ActiveAltImage();

                // The name gets a leading underscore when the tag does not start with a letter,
                // mirroring the "Z_" prefix of item rows. Stripping one character from a row name
                // then gives this name: tag "79" gives icon "_79" and rows "Z_79".
                if (Char.IsLetter(FamilyTagID[0]))
                    imgb.SetName(FamilyTagID);
                else
                    imgb.SetName("_" + FamilyTagID);

                if (DebugLevel.Toolbox) TracerScreen.ConsoleWriteLine(tb_Canvas.Name);
            }


            TextBlock tb_txt = new TextBlock();
            // The label text comes through the translation lookup binding keyed by the class name
            // rather than being set directly.
            Binding bd = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.CreateBinding(txt);
            tb_txt.SetBinding(TextBlock.TextProperty, bd);
            tb_txt.FontFamily = new FontFamily("Arial");
            tb_txt.FontSize = 10;
            tb_txt.Background = Brushes.DarkRed;
            tb_txt.Foreground = Brushes.White;

            tb_txt.VerticalAlignment = VerticalAlignment.Center;
            tb_txt.HorizontalAlignment = HorizontalAlignment.Left;
            tb_Canvas.Children.Add(tb_txt);
            Canvas.SetLeft(tb_txt, 18);
            Canvas.SetTop(tb_txt, 3);

            // The title canvas is never given a Name, so its empty Name keeps it out of both
            // collapse handlers, which act only on names longer than one character.
            gridCatbox.Children.Add(tb_Canvas);
            Grid.SetRow(tb_Canvas, fila);
            Grid.SetColumn(tb_Canvas, 0);
        }

        //******************************************************************************
        // Adds catalog items to the catalog box.
        //******************************************************************************
        public void AddCatalogItems2CatalogBox(Catalog compCatalog)
        {
            // fila is the next free grid row. Each class takes one title row, then each group adds
            // the number of item rows it returns. Example: a class with one group of 7 figures at
            // 5 per row puts its title in row 0 and its items in rows 1 and 2; fila becomes 2, and
            // the loop's fila++ places the next title in row 3.
            int fila = 0;
            for (int cl = 0; cl < compCatalog.CatalogoDeClases.Count; fila++, cl++)
            {
                AddTitleSep2CatalogBoxAtGridPos(compCatalog.CatalogoDeClases[cl].ClassName,
                                                compCatalog.CatalogoDeClases[cl].ClassName,
                                                CatalogBoxSelectionGrid,
                                                fila);
                for (int gr = 0; gr < compCatalog.CatalogoDeClases[cl].ListaDeGrupos.Count; gr++)
                {
                    // Every group of a class gets the same ID: the class name with a "Z" prefix,
                    // or "Z_" when the name does not start with a letter. This is the name the
                    // title icon's handler looks for.
                    string groupTagID;
                    if (Char.IsLetter(compCatalog.CatalogoDeClases[cl].ClassName[0]))
                        groupTagID = "Z" + compCatalog.CatalogoDeClases[cl].ClassName;
                    else
                        groupTagID = "Z_" + compCatalog.CatalogoDeClases[cl].ClassName;


                    fila = fila + AddElementsFromCatList2CatalogBox(CatalogBoxSelectionGrid,
                                                                    fila,
                                                                    groupTagID,
                                                                    compCatalog.CatalogoDeClases[cl].ListaDeGrupos[gr].ListElements);
                }
            }
        }
        //******************************************************************************
        // Agrega los elementos de catalogo en el envase que los contiene en el editor
        //******************************************************************************
        private int AddElementsFromCatList2CatalogBox(Grid myCatBoxSelectionGrid,
                                                      int filaIni,
                                                      string GroupID,
                                                      List<AnyFigure> Figuras)
        {
            // Lays figures out numElemX per row, creating one canvas per row named GroupID, and
            // returns the number of rows added. Rows start at filaIni+1 because currFila is
            // incremented before it is used.
            AnyGraphFigure myFigure;
            RowDefinition rowDf;
            Canvas tb_Canvas, tb_CanvasAux;
            int j, i;
            int currFila = 0;

            for (j = 0; j < Figuras.Count; j = j + numElemX) //Tiene que ser el nº justo de elementos por fila de catalogo
            {
                tb_Canvas = new Canvas();
                tb_Canvas.Background = fondoElementoCatalogBox;
                tb_Canvas.Width = sizBoxX;
                tb_Canvas.Height = sizBoxY;
                tb_Canvas.Name = GroupID;
                tb_Canvas.VerticalAlignment = VerticalAlignment.Stretch;

                rowDf = new RowDefinition();
                rowDf.Height = GridLength.Auto;
                rowDf.Name = GroupID;
                myCatBoxSelectionGrid.RowDefinitions.Add(rowDf);

                // Four group IDs get 2 wider cells per row and all others get the standard 5, so
                // with sizBoxX at 140 a cell is 70 or 28 pixels wide. The loop step reads numElemX
                // after this assignment, so j advances by the same count the row just used.
                if (GroupID == "ZTRAFO" || GroupID == "ZAUT" || GroupID == "Z_79" || GroupID == "Z_90" )
                    numElemX = 2;
                else
                    numElemX = standarNumElemX;

                for (i = 0; i < numElemX && (j + i) < Figuras.Count; i++)
                {
                    // A hidden figure is skipped but keeps its slot. Cells are positioned by i, so
                    // the next figure is not shifted left, and a row holding only hidden figures
                    // is still added as an empty row.
                    if (!Figuras[j + i].Visibility)
                        continue;

                    tb_CanvasAux = new Canvas();
                    tb_CanvasAux.Background = fondoElementoCatalogBox;
                    tb_CanvasAux.Width = sizBoxX / numElemX;
                    tb_CanvasAux.Height = sizBoxY;
                    tb_CanvasAux.MouseEnter += cbSetColorFondoItemSelected; ;
                    tb_CanvasAux.MouseLeave += cbRestauraColorFondo; ;
                    tb_CanvasAux.ClipToBounds = true;

                    // The figure is kept in Tag so the drag handler can put it into the drag data.
                    tb_CanvasAux.Tag = Figuras[j + i];
                    // The press handler records the start point and the move handler starts the
                    // drag; the hover handlers only change the background.
                    tb_CanvasAux.PreviewMouseDown += cbObjPreviewMouseLeftButtonDown;
                    tb_CanvasAux.PreviewMouseMove += cbObjMouseMove;
                    tb_CanvasAux.ClipToBounds = true;

                    myFigure = new AnyGraphFigure(Figuras[j + i]);

                    Viewbox tb_viewbox = new Viewbox();

                    tb_viewbox.Stretch = Stretch.Uniform;
                    // The viewbox is inset 4 pixels on each side of its cell: 20 by 22 with 5
                    // cells per row, 62 by 22 with 2.
                    tb_viewbox.Width = sizBoxX / numElemX - 8;
                    tb_viewbox.Height = sizBoxY - 8;

                    tb_viewbox.Child = myFigure;
                    tb_viewbox.HorizontalAlignment = HorizontalAlignment.Center;
                    tb_viewbox.VerticalAlignment = VerticalAlignment.Center;

                    tb_CanvasAux.ToolTip = Figuras[j + i].ID;

                    tb_CanvasAux.Children.Add(tb_viewbox);
                    Canvas.SetLeft(tb_viewbox, 4);
                    Canvas.SetTop(tb_viewbox, 4);

                    tb_CanvasAux.HorizontalAlignment = HorizontalAlignment.Center;
                    tb_CanvasAux.VerticalAlignment = VerticalAlignment.Center;

                    tb_Canvas.Children.Add(tb_CanvasAux);
                    Canvas.SetLeft(tb_CanvasAux, i * (sizBoxX / numElemX));
                    Canvas.SetTop(tb_CanvasAux, 0);
                }

                currFila++;
                myCatBoxSelectionGrid.Children.Add(tb_Canvas);
                Grid.SetRow(tb_Canvas, currFila + filaIni);
                Grid.SetColumn(tb_Canvas, 0);
            }
            return (currFila);
        }
        //*******************************************************************************

        //******************************************************************************
        private void MinimizeAllCatalog()
        {
            // Collapses every child whose Name is longer than one character, which means the item
            // rows named by group ID; title canvases have no Name and stay visible.
            foreach (UIElement elem in CatalogBoxSelectionGrid.Children)
            {
                FrameworkElement elemName = elem as FrameworkElement;
                if (elemName.Name.Length > 1)
                {
                    elemName.Visibility = Visibility.Collapsed;
                }
            }
        }

        //******************************************************************************
        private void cbfMinimizeCatalog(object sender, MouseButtonEventArgs e)
        {
            // The sender is the icon's canvas. Its Name is compared with each row name minus the
            // first character, so icon "TRAFO" toggles the rows "ZTRAFO". Each matching row flips
            // between Collapsed and Visible on its own.
            var imgb = sender as Canvas;

            foreach (UIElement elem in CatalogBoxSelectionGrid.Children)
            {
                FrameworkElement elemName = elem as FrameworkElement;
                if (elemName.Name.Length > 1)
                {
                    if (elemName.Name.Substring(1) == imgb.Name)
                    {
                        if (elemName.Visibility == Visibility.Collapsed)
                            elemName.Visibility = Visibility.Visible;
                        else
                            elemName.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        //******************************************************************************
        //25-02-16
        private void cbSetColorFondoItemSelected(object sender, MouseEventArgs args)
        {
            // Hover highlight; cbRestauraColorFondo puts the normal background back when the mouse
            // leaves.
            var itemSelected = sender as Canvas;
            itemSelected.Background = fondoElementoCatalogBoxSelected;
        }
        //******************************************************************************
        //25-02-16
        private void cbRestauraColorFondo(object sender, MouseEventArgs args)
        {
            var itemSelected = sender as Canvas;
            itemSelected.Background = fondoElementoCatalogBox;
        }

        //******************************************************************************
        //25-02-16
        //Este es el código que se ejecuta en lugar de cbObjPreviewMouseMove
        private void cbObjPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Store the mouse position
            startDragPoint = e.GetPosition(null);
        }
        //******************************************************************************
        //25-02-16
        //Este es el código que sustituye a cbObjPreviewMouseMove, pues el evento de "Click" (DOWN)
        // ya se utiliza para provocar la inserción del componente desde el catálogo.
        //******************************************************************************
        private void cbObjMouseMove(object sender, MouseEventArgs e)
        {
            // Get the current mouse position
            Point currDragPoint = e.GetPosition(null);

            // Calculate the distance
            Vector diff = startDragPoint - currDragPoint;

            // If the mouse moved a significant distance on the screen while his button is pressed, start the drag.  
            if (e.LeftButton == MouseButtonState.Pressed &&
                this.startDragPoint.X >= 0 &&
                this.startDragPoint.Y >= 0 &&
                (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance))
            {
                // DoDragDrop blocks until the drop ends. The data carries the figure from Tag
                // under a custom format name, and the drop target has to ask for that name.
                var tb_Canvas = sender as Canvas;

                DataObject dragData = new DataObject("catalogElementFormat", tb_Canvas.Tag);
                DragDrop.DoDragDrop(tb_Canvas, dragData, DragDropEffects.Copy);

                // Those 2 lines avoid a nasty loop in case of a quick click and drop over the viewport
                startDragPoint.X = -1;
                startDragPoint.Y = -1;
            }
        }

    }

}
