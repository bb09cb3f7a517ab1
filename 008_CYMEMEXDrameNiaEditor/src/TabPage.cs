/*
 * Builds and manages the visual host for one editor page: a scroll viewer wraps a viewbox, which
 * wraps a white border, which wraps a canvas holding the drawing surface of a DrawingPage. The
 * constructor works out the header margins, either from the page definition or from a linked SVG
 * border string. It uses them to offset the surface inside the canvas and to size the frame that
 * zooming adds around the page. Zoom is applied by resizing the viewbox. Leaving the view with the
 * mouse saves modified pages of the active block, and the border colour is switched so the page
 * edge stays visible against white content.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using Cymemex.Common.ResourceLibrary;
using Xceed.Wpf.Toolkit;

namespace CYMEMEX.DrameNia.Editor
{
    public class TabPage
    {
        #region // campos privados
        private ScrollViewer _scrollViewBox;
        private Viewbox _viBox;
        /// <summary>
        /// Extra width and height around the page area used by SetZoomVal: 4 for the 2-pixel border
        /// on both sides plus the left and right (or top and bottom) header margins.
        /// </summary>
        double marcoX;
        double marcoY;
        private Border _drPageBorder;
        private Canvas _canvasBorder;
        private DrawingPage _drPage;
        private ReglasPantalla _ReglaPagina;
        private GridDeFondo _Grid;
        private ButtonsStat _ButStat;
        /// <summary>
        /// Zoom as a percentage, so 100 shows the page at its natural size.
        /// </summary>
        private double _ZoomLevelVal = 100;
        private BlockPagesContainer _homeBlockContainer;
        private PagesContainer _homeContainer;
        private TabItem _hostTabItem;
        #endregion

        #region // propiedades

        public TabItem hostTabItem
        {
            get { return _hostTabItem; }
            set { _hostTabItem = value; }
        }

        public BlockPagesContainer homeBlockContainer
        {
            get
            {
                return _homeBlockContainer;
            }
        }

        public PagesContainer homePagesContainer
        {
            get
            {
                return _homeContainer;
            }
        }

        public ScrollViewer drawingViewer
        {
            get
            {
                return _scrollViewBox; 
            }
        }

        public DrawingPage drawingPage
        {
            get
            {
                return _drPage;
            }
            set
            {
                _drPage = value;
            }
        }

        public double zoomLevelVal
        {
            get { return _ZoomLevelVal; }
            // Setting the zoom resizes the viewbox at once through SetZoomVal.
            set { _ZoomLevelVal = value; SetZoomVal(); }
        }

        public ReglasPantalla reglaPagina
        {
            get { return _ReglaPagina; }
        }

        public GridDeFondo grid
        {
            get { return _Grid; }
        }

        public ButtonsStat butStat
        {
            get { return _ButStat; }
        }

        public Canvas canvasBorder
        {
            get { return _canvasBorder; }
        }

        public bool WarningIconsActive
        {
            get
            {
                // Inverted flag: warning icons count as active while the toggle state is false,
                // and the setter stores the negation.
                return(!_ButStat.ToggleWarningButtonStat);
            }
            set
            {
                _ButStat.ToggleWarningButtonStat = !value;
            }
        }

        #endregion
        #region // creacion de la pagina

        public TabPage(PageDefinition pDef, BlockPagesContainer ancestorBlock, PagesContainer parent, Cymemex.Common.ICFDataManager.Models.SVG linkedSVG)
        {
            // se crean los contenedores de páginas y margenes de trabajo
            _homeBlockContainer = ancestorBlock; 
            _homeContainer = parent;
            _scrollViewBox = new ScrollViewer();
            _scrollViewBox.MouseLeave += new MouseEventHandler(scrollViewBox_MouseLeave);
            RenderOptions.SetBitmapScalingMode(_scrollViewBox, BitmapScalingMode.NearestNeighbor);
            _scrollViewBox.SnapsToDevicePixels = true;
            _scrollViewBox.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            _scrollViewBox.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            _scrollViewBox.Background = Brushes.White;
            _viBox = new Viewbox();
            RenderOptions.SetBitmapScalingMode(_viBox, BitmapScalingMode.NearestNeighbor);
            _viBox.SnapsToDevicePixels = true;
            _viBox.VerticalAlignment = VerticalAlignment.Center;
            _viBox.HorizontalAlignment = HorizontalAlignment.Center;
            _viBox.Margin = new Thickness(2, 2, 2, 2);
            _canvasBorder = new Canvas();
            _canvasBorder.Background = Brushes.White;
            _canvasBorder.Width = pDef.Width;
            _canvasBorder.Height = pDef.Height;
            // Header margins start at zero; with a linked SVG that has no border string they stay
            // zero and the header is left unchanged.
            Thickness border = new Thickness(0,0,0,0);
            // creacion y define el tamaño de la página
            if (linkedSVG == null)
            {
                Size drSize = new Size(pDef.Width, pDef.Height);
                System.Windows.Point p = new System.Windows.Point(0, 0);
                // Without an SVG, the converter fills the border margins by reference from the
                // page size and header.
                CYMEMEX_HMI_Converters.Size2SizeWithHeader(pDef.Width, pDef.Height, pDef.Header, ref border, ref drSize, ref p);
            }
            else
            {
                // With an SVG border string, that string is parsed into the margins and its result
                // replaces the page header before the pageBorder is built.
                if (linkedSVG._border != null)
                    pDef.Header = CYMEMEX_HMI_Converters.String2Border(linkedSVG._border, ref border);

            }
            pageBorder pborder = new pageBorder(pDef.Header, border); 
            _drPageBorder = new Border(); 
            _drPageBorder.BorderThickness = new Thickness(2, 2, 2, 2);
            _drPageBorder.BorderBrush = Brushes.White;
            _drPageBorder.Background = Brushes.White;
           

 // The page receives this TabPage as its owner, along with the header margins wrapped in pborder.
 _drPage = new DrawingPage(this, pDef.PageType, pDef.PageSubType, pDef.Name, pDef.Resolution, pborder); 
            _drPage.pageSubType = pDef.PageSubType;
            if (linkedSVG != null) _drPage.Svg = linkedSVG;
            // crea las reglas y la superficie del dibujo 
            Size gridSize = new Size(_drPage.drawingSize.Width, _drPage.drawingSize.Height);
            _ReglaPagina = new ReglasPantalla(gridSize);
            // Rulers start hidden and are placed at the surface origin so they line up with the
            // drawing coordinates.
            _ReglaPagina.Hide();
            _drPage.drSurface.Children.Add(_ReglaPagina.Get());
            Canvas.SetLeft(_ReglaPagina.Get(), 0);
            Canvas.SetTop(_ReglaPagina.Get(), 0);
            // The container's default grid step is truncated to an int for the background grid.
            _Grid = new GridDeFondo(((int)_homeContainer.DefaultGridStep), _drPage);
            _ButStat = new ButtonsStat();
            _canvasBorder.Children.Add(_drPage.drSurface);
            // The surface is shifted by the left and top margins so the header area surrounds it
            // inside the canvas.
            Canvas.SetLeft(_drPage.drSurface, border.Left);
            Canvas.SetTop(_drPage.drSurface, border.Top);
            _viBox.Child = _drPageBorder;
            _drPageBorder.Child = _canvasBorder;
            _scrollViewBox.Content = _viBox;
            _scrollViewBox.UpdateLayout();
            // For example, left and right margins of 20 give marcoX = 4 + 20 + 20 = 44.
            marcoX = 4 + border.Left + border.Right;
            marcoY = 4 + border.Top + border.Bottom; 
        }

        /// <summary>
        /// Releases the drawing page and nulls it; calling it again is harmless because of the null
        /// check.
        /// </summary>
        public void Clear()
        {
            if (_drPage != null)
            {
                _drPage.Clear(); 
                _drPage = null;
            }
        }

        /// <summary>
        /// Leaving the view persists every modified page of the active block; any exception from
        /// saving is ignored so mouse handling continues.
        /// </summary>
        private void scrollViewBox_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                _homeBlockContainer.SaveAllModifiedPagesActiveBlock2GlobalData();

            }
            catch
            { }
        }


    #endregion
    #region // metodos

    public void SetZoomVal()
    {        
        try
        {
            // Example: page height 600, marcoY 4 and zoom 150 give (4 + 600) * 150 / 100 = 906. If
            // the page has been cleared, the exception is swallowed and the size stays as it was.
            _viBox.Height = (marcoY + _drPage.pageSize.Height) * _ZoomLevelVal / 100;
            _viBox.Width = (marcoX + _drPage.pageSize.Width) * _ZoomLevelVal / 100;
        }
        catch{}
    }

        public void AdjustBorderColor()
        {
            try
            {
                // cambia el color de la página si lo que está por fuera es color blanco para poder ver
                // los limites aunque dentro de la página sea color blanco.
                if ((_drPage.drSurface.Background.ToString().StartsWith("#00")) || (_drPage.drSurface.Background.ToString().EndsWith("FFFFFF")))
                {
                    _canvasBorder.Background = Brushes.Black;
                    _drPageBorder.BorderBrush = Brushes.Black;
                    _drPage.drSurface.Background = Brushes.White;
                }
                else
                {
                    // Any other surface colour already contrasts with a white surround.
                    _canvasBorder.Background = Brushes.White;
                    _drPageBorder.BorderBrush = Brushes.White;
                }
            }
            catch
            { }
        }


        #endregion
    }
}
