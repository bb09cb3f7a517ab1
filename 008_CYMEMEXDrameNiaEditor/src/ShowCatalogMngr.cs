/*
 * Static helpers that obtain a catalog and display it. A catalog comes from the default catalog
 * file, from a fresh read, or from SVG files the user picks. Display is either the one-by-one
 * ShowCatalog window or a grid layout on a page's drawing surface. Every canvas path ends in
 * ShowCatalogAtCanvas, which walks all classes, groups and elements and places each figure in the
 * next cell.
 */
using System.Windows;

namespace CYMEMEX.DrameNia.Editor { public static class ShowCatalogMngr {
  #region Methods
// show catalogs
  public static void ShowCatalogContent( Cymemex.Common.ResourceLibrary.SVG.Catalog   cat) {
    var w = new ShowCatalog( cat);
    // Shown modeless and topmost, so it stays visible while the editor remains usable.
    w.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
    w.Topmost = true;
    w.Show();
  }
  public static void ShowCatalogAtCanvas( Cymemex.Common.ResourceLibrary.SVG.Catalog   cat,
                                          DrawingSurface                    canvas,
                                          bool                              showFileName) {
    var left = 0.0;
    var top = 0.0;
    var topShift = 0.0;
    var topInc = 0.0;
    Cymemex.Common.ResourceLibrary.SVG.AnyGraphFigure g;
    var w = 720.0;       // width
    var h = 600.0;       // height
    var dw = 120.0;
    var dh = 60.0;
    // ww is the number of columns: 720 / 120 = 6 cells per row. Each cell is 120 by 60.
    var ww = w / dw;
    var wh = h / dh;
    // j counts elements across all classes and groups, so cells keep filling in sequence from one
    // group to the next.
    var j = 0;
    for( var i = 0; i < cat.CatalogoDeClases.Count; i++)
    for( var k = 0; k < cat.CatalogoDeClases[i].ListaDeGrupos.Count; k++)
    for( var m = 0; m < cat.CatalogoDeClases[i].ListaDeGrupos[k].ListElements.Count; m++) {
      // The text block is created for every element but added only when showFileName is true.
      var tb = new ExtendedTextBlock();
      g = new Cymemex.Common.ResourceLibrary.SVG.AnyGraphFigure( cat.CatalogoDeClases[i].ListaDeGrupos[k].ListElements[m]);
      g.ToolTip = cat.CatalogoDeClases[i].ListaDeGrupos[k].ListElements[m].ID;     // Tool tips
      if( showFileName) tb.Text = cat.CatalogoDeClases[i].ListaDeGrupos[k].ListElements[m].ID;
      canvas.Children.Add( g);
      // For example, j = 13 gives left = 5 + 120 * 1 = 125 and top = 5 + 60 * 2 = 125.
      left = 5 + dw * (j % ww);
      top = 5 + dh * System.Math.Floor( j / ww);
      // Past the 600 height, top wraps modulo h. For example, j = 60 gives 605, which wraps to 5,
      // the first row's position.
      if( top > h) {
        topInc = 20*System.Math.Floor( top / h);
        topShift = 10*System.Math.Floor( top / h);
        top %= h;
      }

      System.Windows.Controls.Canvas.SetTop( g, top);
      System.Windows.Controls.Canvas.SetLeft( g, left);
      if( showFileName) { canvas.Children.Add( tb);
        // The file-name label sits in the bottom 12 units of its cell.
        System.Windows.Controls.Canvas.SetTop( tb, top + dh - 12);
        System.Windows.Controls.Canvas.SetLeft( tb, left);
      }
      j++;
    }
  }
// public Methods
  public static void ShowCatalogElementsOneByOne( Cymemex.Common.ResourceLibrary.SVG.Catalog   ComponentCatalog) {
    // Reads the default catalog only if it has not been loaded yet. On failure it shows a message
    // but still goes on to display the catalog.
    if(ComponentCatalog.IsNotInitialized)
      if( ! Cymemex.Common.ResourceLibrary.SVG.Catalog_Mngr.ReadCatalog( ComponentCatalog, Cymemex.Common.ResourceLibrary.Constants.DefaultCatalogFullName))
        System.Windows.MessageBox.Show( "Error inicializando catálogo");
    ShowCatalogContent( ComponentCatalog);
  }
  public static void ShowCatalogElementsAtCanvas( Cymemex.Common.ResourceLibrary.SVG.Catalog   ComponentCatalog,
                                                  DrawingPage                       drPage) {
    if(ComponentCatalog.IsNotInitialized)
      if( ! Cymemex.Common.ResourceLibrary.SVG.Catalog_Mngr.ReadCatalog( ComponentCatalog, Cymemex.Common.ResourceLibrary.Constants.DefaultCatalogFullName))
        System.Windows.MessageBox.Show( "Error inicializando catálogo");
    ShowCatalogAtCanvas( ComponentCatalog, drPage.drSurface, false);
  }

  /// <summary>
  /// Always reads a new catalog from the default file, ignoring any catalog already loaded.
  /// </summary>
  public static void ReadNewCatAndShowElementsAtCanvas(DrawingPage drPage) {
    var cat = new Cymemex.Common.ResourceLibrary.SVG.Catalog();
    if(!Cymemex.Common.ResourceLibrary.SVG.Catalog_Mngr.ReadCatalog( cat, Cymemex.Common.ResourceLibrary.Constants.DefaultCatalogFullName))
        System.Windows.MessageBox.Show( "Error inicializando catálogo");
    ShowCatalogAtCanvas( cat, drPage.drSurface, false);
  }

  public static void OpenSVGFileAndShowConfig( DrawingPage                       drPage) {
    var cat = new Cymemex.Common.ResourceLibrary.SVG.Catalog();
    // Single selection: the file's raw text is dumped onto the surface, then its figures are
    // loaded and laid out on the same surface.
    if( Cymemex.Common.ResourceLibrary.SVG.SVG_Mngr.SelectSVGFilenames( false, out string[] fPaths)) {
       CYMEMEX_Misc.DumpFile2CanvasAsText( fPaths[0], drPage.drSurface);
       Cymemex.Common.ResourceLibrary.SVG.SVG_Mngr.LoadSVGFile2Catalog( fPaths[0], cat);
       ShowCatalogAtCanvas( cat, drPage.drSurface, false);
    }
  }
  public static void OpenSVGfilesAndShowAtCanvas( DrawingPage    drPage) {
    string[]  names;
    var cat = new Cymemex.Common.ResourceLibrary.SVG.Catalog();
    if( Cymemex.Common.ResourceLibrary.SVG.SVG_Mngr.SelectSVGFilenames( true, out names)) {
      var i = 0;
      // Loading stops at the first file that fails, but whatever loaded before it is still
      // displayed.
      for( i = 0; i < names.GetLength(0); i++) { if( ! Cymemex.Common.ResourceLibrary.SVG.SVG_Mngr.LoadSVGFile2Catalog( names[i], cat)) break; }
      ShowCatalogAtCanvas( cat, drPage.drSurface, false);
    }
  }
  #endregion Methods
} }
