/*
 * A window that steps through a catalog one element at a time, in class, group and element order,
 * drawing each figure over a dark gray rectangle of its declared size. The three index fields form
 * a cursor into the catalog. The arrow handlers move that cursor, remove the old figure and
 * rectangle, and then call ShowCatalogElementData to rebuild the view. Back/Front swaps which of
 * the two shapes is on top by giving it the next value of a z-index counter that only ever grows.
 * Dragging an element onto the canvas replaces the canvas content with that element and its id.
 */
namespace CYMEMEX.DrameNia.Editor { public partial class ShowCatalog : System.Windows.Window {
  #region Class Variables

  /// <summary>
  /// Cursor position: class index, then group index within that class, then element index within
  /// that group.
  /// </summary>
  private      int                           idxClass;
  private      int                           idxGroup;
  private      int                           idxElem;
  private      Cymemex.Common.ResourceLibrary.SVG.Catalog genCat;
  private      Cymemex.Common.ResourceLibrary.SVG.AnyGraphFigure elemGraf;
  private      System.Windows.Shapes.Rectangle             rect;
  /// <summary>
  /// Z-index counter. Each raise uses the current value and then increments it, so the shape just
  /// raised sits above everything raised before.
  /// </summary>
  private      int                           contZ;
  /// <summary>
  /// True when the figure was the last shape raised (it is on top), false when the rectangle was.
  /// </summary>
  private      bool                          flgLastFig;
  #endregion

  public ShowCatalog( Cymemex.Common.ResourceLibrary.SVG.Catalog cat) { InitializeComponent();
    // With no catalog the window opens empty; the arrow and Back/Front buttons then do nothing
    // because genCat and rect stay null.
    if( cat == null) return;
    idxElem = idxGroup = idxClass = 0;
    genCat = cat;
    rect = new System.Windows.Shapes.Rectangle();
    ID_CANVAS.Background = System.Windows.Media.Brushes.WhiteSmoke;
    ID_CANVAS.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
    ID_CANVAS.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
    elView.Child = ID_CANVAS;
    contZ = 0;
    flgLastFig = true;
    // Assumes the first group of the first class holds at least one element.
    ShowCatalogElementData();
  }
  private void MoveWindowMgr( object sender, System.Windows.Input.MouseButtonEventArgs e) {
    this.DragMove();
  }
  private void butRight_Click( object sender, System.Windows.RoutedEventArgs e) {        
    if( genCat == null) return;
    // Moves to the next element within the group, then to the first element of the next group,
    // then to the first group of the next class. At the very last element it returns without
    // redrawing. For example, with 3 elements in the group and idxElem = 2, the cursor moves to
    // element 0 of group idxGroup+1, if that group exists.
    if( idxElem < genCat.CatalogoDeClases[idxClass].ListaDeGrupos[idxGroup].ListElements.Count - 1) idxElem++;
    else if( idxGroup < genCat.CatalogoDeClases[idxClass].ListaDeGrupos.Count - 1) { idxElem = 0; idxGroup++; }
    else if( idxClass < genCat.CatalogoDeClases.Count - 1) { idxElem = 0; idxGroup = 0; idxClass++; }
    else return;
    // The same rect object is added again by ShowCatalogElementData, so it must be removed first,
    // because WPF lets an element have only one parent.
    ID_CANVAS.Children.Remove( elemGraf);
    ID_CANVAS.Children.Remove( rect);
    ShowCatalogElementData();
  }
  private void butLeft_Click( object sender, System.Windows.RoutedEventArgs e) {
    if( genCat == null) return;
    // Mirrors butRight_Click. From the first element of a group it goes to the last element of the
    // previous group. From the first group of a class it goes to the last group, and that group's
    // last element, of the previous class.
    if( idxElem > 0) idxElem--;
    else if( idxGroup > 0) { idxGroup--;
      idxElem = genCat.CatalogoDeClases[idxClass].ListaDeGrupos[idxGroup].ListElements.Count - 1; }
    else if( idxClass > 0) { idxClass--;
      idxGroup = genCat.CatalogoDeClases[idxClass].ListaDeGrupos.Count - 1;
      idxElem = genCat.CatalogoDeClases[idxClass].ListaDeGrupos[idxGroup].ListElements.Count - 1; }
    else return;
    ID_CANVAS.Children.Remove( elemGraf);
    ID_CANVAS.Children.Remove( rect);
    ShowCatalogElementData();
  }
  private void ShowCatalogElementData() {
    elemGraf = new Cymemex.Common.ResourceLibrary.SVG.AnyGraphFigure( genCat.CatalogoDeClases[idxClass].ListaDeGrupos[idxGroup].ListElements[idxElem]);
    // The name and group labels change only when the new values are non-empty, so otherwise they
    // keep the previous element's text.
    if( ! string.IsNullOrEmpty( elemGraf.ID)) elName.Content = elemGraf.ID;
    if( ! string.IsNullOrEmpty( elemGraf.ClassID)) elGroup.Content = elemGraf.ClassID;
    // For example: "C = 0  G = 2  E = 5".
    elData.Content = "C = " + idxClass.ToString() + "  G = " + idxGroup.ToString() + "  E = " + idxElem.ToString();
    rect.StrokeThickness = 0.0;
    rect.Fill = System.Windows.Media.Brushes.DarkGray;
    // The rectangle is sized from the figure's declared size Siz, so it shows the area the figure
    // claims next to what it actually draws.
    rect.Width = elemGraf.DefFigure.Siz.Width;
    rect.Height = elemGraf.DefFigure.Siz.Height;
    ID_CANVAS.Children.Add( rect);
    System.Windows.Controls.Canvas.SetTop( rect, 0);
    System.Windows.Controls.Canvas.SetLeft( rect, 0);
    ID_CANVAS.Children.Add( elemGraf);
    System.Windows.Controls.Canvas.SetTop( elemGraf, 0);
    System.Windows.Controls.Canvas.SetLeft( elemGraf, 0);
    // contZ is higher than any z-index given before, so the new figure always lands above the
    // rectangle, which is why flgLastFig is set to true.
    System.Windows.Controls.Panel.SetZIndex( elemGraf, contZ++);
    flgLastFig = true;
    // Forces a layout pass, so that ActualWidth and ActualHeight hold the new figure's measured
    // size rather than stale values.
    UpdateLayout();
    elInfo.Content = "WH:" + elemGraf.Width.ToString() + ";" + elemGraf.Height.ToString() +
                     "   |   AWH:" + elemGraf.ActualWidth.ToString() + ";" + elemGraf.ActualHeight.ToString();
    elInfo2.Content = "S:" + elemGraf.DefFigure.Siz.ToString() + "   |   C:" + elemGraf.DefFigure.CalcSiz.ToString();
  }
  private void ID_CANVAS_DragEnter( object sender, System.Windows.DragEventArgs e) {
    string idName;
    var frElem = CYMEMEX_ImgMngr.GetFrameworkElementDropFromCatalog( e, out idName);
    // Clears everything, including the current figure and rectangle. The dragged element is placed
    // 20 units down, under an 8-point id label at the top.
    ID_CANVAS.Children.Clear();
    ID_CANVAS.Children.Add( frElem);
    System.Windows.Controls.Canvas.SetLeft( frElem, 0);
    System.Windows.Controls.Canvas.SetTop( frElem, 20);
    var tb = new System.Windows.Controls.Label();
    tb.FontSize = 8.0;
    tb.FontFamily = new System.Windows.Media.FontFamily( "Courier");
    tb.Content = idName;
    ID_CANVAS.Children.Add( tb);
    System.Windows.Controls.Canvas.SetLeft( tb, 0);
    System.Windows.Controls.Canvas.SetTop( tb, 0);
  }
  private void LBL_OK_Click( object sender, System.Windows.RoutedEventArgs e) {
    this.Close();
  }
  private void BackFront_Click( object sender, System.Windows.RoutedEventArgs e) {        
    if( rect == null) return;
    // Raises whichever shape is below. For example, with the figure on top at z = 3, a click gives
    // the rectangle z = 4; the next click gives the figure z = 5.
    if( flgLastFig) { System.Windows.Controls.Panel.SetZIndex( rect, contZ++); flgLastFig = false; }
    else { System.Windows.Controls.Panel.SetZIndex( elemGraf, contZ++); flgLastFig = true; }
  }
} }
