using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using Cymemex.Common.ResourceLibrary.SVG;


namespace CYMEMEX.DrameNia.Editor
{
    // Ésta clase define la superficie de dibujo, hereda todo los elementos del canvas, y le añadimos algunos métodos de tal forma que permite controlar la superficie de dibujo.

    // En el sistema de coordenadas de WPF los ejes x e y son como sigue
    //     X+ -->
    //    Y+
    //    |
    //    v
    // 


    /// <summary>
    /// Estructura que define el SuperCanvas, es un lienzo extendido que permite la gestión de ZIndex, de forma que su caracerística principal es que podemos controlar el nivel de dibujo, 
    /// esto nos sirve para dibujar dibujos objetos o elementos de diferente ZIndex.
    /// Así podremos añadir nuevos elementos a la lista de objetos del lienzo delante o detrás de otros ya creados y la librería WPF, mediante las características del Canvas nos los ordenará.
    /// 
    /// </summary>
    public class DrawingSurface : Canvas
    {
        /// <summary>
        /// El diccionari es privat i només es pot manipular a partir dels mètodes d'aquesta classe.
        /// </summary>
        private Dictionary<int, object> DataObjDictionary;   // Dictionary de Values with Key
        public DrawingPage drPage
        {
            get { return pParentPage; }
        }

        // Variables para la gestión del ZIndex del canvas, Width i Height
        private int _MaxPosZ = 0;
        private int _MinPosZ = 0;
        DrawingPage pParentPage = null;


        public DrawingSurface()
            : base()
        {
            DataObjDictionary = new Dictionary<int, object>();
            // Pixel snapping and nearest-neighbour scaling keep lines and bitmaps sharp on the
            // pixel grid rather than smoothed.
            this.SnapsToDevicePixels = true;
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.NearestNeighbor);
        }

        public DrawingSurface(DrawingPage parentDP)
            : this()
        { 
            pParentPage = parentDP; 
        }

        public void Clear()
        {
            this.Children.Clear();
        }
        
        public void InitForGroups(double Width, double Height)
        {
            this.Visibility = System.Windows.Visibility.Visible;
            this.Background = Brushes.Transparent;
            this.VerticalAlignment = VerticalAlignment.Stretch;
            this.HorizontalAlignment = HorizontalAlignment.Stretch;

            this.ClipToBounds = true;

            this.Height = Height;
            this.Width = Width;

        }


        #region ZIndex
        /// <summary>
        /// Widens the tracked Z range so that later top or back placements go beyond every
        /// explicitly set index.
        /// </summary>
        public void SetAtZIndex(UIElement elemento, int ZIndex)
        {
            if (ZIndex > _MaxPosZ)
                _MaxPosZ = ZIndex;
            if (ZIndex < _MinPosZ)
                _MinPosZ = ZIndex;
            SetZIndex(elemento, ZIndex);
        }

        /// <summary>
        /// Shares the current maximum Z index without raising it, so the element can tie with the
        /// topmost one.
        /// </summary>
        public int SetAtHighZIndex(FrameworkElement element)
        {
            SetZIndex(element, _MaxPosZ);
            return _MaxPosZ;
        }

        /// <summary>
        /// The index grows by one each call, with a cap so the counter stops increasing beyond
        /// 32746.
        /// </summary>
        public int SetAtTopZIndex(FrameworkElement element)
        {
            if (_MaxPosZ < 32746)
                _MaxPosZ++;
            SetZIndex(element, _MaxPosZ);
            return _MaxPosZ;
        }
        /// <summary>
        /// The index falls by one each call and stops decreasing past -32747.
        /// </summary>
        public int SetAtBackZIndex(FrameworkElement element)
        {
            if (_MinPosZ > -32747)
                _MinPosZ--;
            SetZIndex(element, _MinPosZ);
            return _MinPosZ;
        }

        /// <summary>
        /// Avaluem si s'ha classificat algun element amb una propietat ZIndex diferent de 0
        /// 
        /// </summary>
        /// <returns></returns>
        public bool IsZPosInUse()
        {
            // Reports only that the tracked range moved away from 0. Indices set directly through
            // Canvas.SetZIndex are not tracked.
            if (_MaxPosZ!=0 || _MinPosZ!=0)
                return true;
            return false;
        }

        #endregion

        #region AnyGraphics Funcions


        public FrameworkElement DrawNewAnyGraphFigure(AnyFigure SelectedAnyFigure, double Scale)
        {
            AnyGraphFigure AnyGraphFigure = null;
            AnyGraphFigure = new AnyGraphFigure(SelectedAnyFigure);
            AnyGraphFigure.Scale = Scale;

            return AnyGraphFigure;
        }

        public FrameworkElement DrawNewAnyGraphFigure(AnyFigure SelectedAnyFigure, Brush fondo, Brush borde, bool monocromo)
        {
            AnyGraphFigure AnyGraphFigure = new AnyGraphFigure(SelectedAnyFigure, fondo, borde, monocromo );

            return AnyGraphFigure;
        }


        #endregion

        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
        }

    }
}
