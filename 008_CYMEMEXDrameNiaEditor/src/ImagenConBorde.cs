/*
 * Builds a clickable icon: an image inside a slightly larger rectangle that shows a border and
 * background while the pointer is over it. The visible content is the Figure canvas, not the
 * instance itself, and only the URI constructor builds it. Once SetClickFunc has run, each mouse
 * press swaps an optional alternate image with the main one. Disable and Enable dim or restore the
 * icon and detach or reattach the hover handlers.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Input;
using System.Windows.Controls;
using System.Collections.Generic;
using Cymemex.Common.ResourceLibrary;
using Translation = Cymemex.Common.ResourceLibrary.Translation;

namespace CYMEMEX.DrameNia.Editor
{
    internal class ImagenConBorde : Canvas
    {
        private Brush _ColorBorde = Brushes.Black;
        private Brush _ColorFondo = Brushes.DarkGray;
        /// <summary>
        /// Canvas that holds the rectangle and the current image; callers place it through Figure.
        /// </summary>
        private Canvas _Figure;
        private Image _imgClip;
        private Image _imgAltClip;

        private Rectangle rectang;
        /// <summary>
        /// True while the main image is shown, false while the alternate one is.
        /// </summary>
        private bool _FlgMainImg;

        public Brush colorBorde
        {
            get { return _ColorBorde; }
            set { _ColorBorde = value; }
        }

        public Brush colorFondo
        {
            get { return _ColorFondo; }
            set { _ColorFondo = value; }
        }


        public Canvas Figure
        {
            get { return _Figure; }
        }

        /// <summary>
        /// Leaves Figure and the rectangle null, so the other members need an instance made with
        /// the URI constructor.
        /// </summary>
        public ImagenConBorde()
        {
        }

        public ImagenConBorde(string ImageUri)
        {
            this._Figure = new Canvas();
            // The handlers take RoutedEventArgs, a base of MouseEventArgs, so they fit
            // MouseEventHandler.
            this._Figure.MouseEnter += new MouseEventHandler(PonerBorde);
            this._Figure.MouseLeave += new MouseEventHandler(QuitarBorde);
            this._imgAltClip = null;
            this._FlgMainImg = true;
            rectang = new Rectangle();
            rectang.Fill = Brushes.Transparent;
            rectang.Stroke = Brushes.Transparent;
            rectang.StrokeThickness = 1;

            this._imgClip = new Image();
            this._imgClip.Source = CYMEMEX_HMI_ImgMngr.BitmapFromUri(new Uri(ImageUri));
            // Being 4 px larger, with the image at (2,2), leaves a 2 px margin on each side where
            // the hover colours show. The bitmap's size is read here, so it must be loaded by now.
            rectang.Height = this._imgClip.Source.Height + 4;
            rectang.Width = this._imgClip.Source.Width + 4;
            this._Figure.Children.Add(this.rectang);
            Canvas.SetTop(this.rectang, 0);
            Canvas.SetLeft(this.rectang, 0);
            this._Figure.Children.Add(this._imgClip);
            Canvas.SetTop(this._imgClip, 2);
            Canvas.SetLeft(this._imgClip, 2);
        }
        public void SetAltImage(string ImageUri)
        {
            this._imgAltClip = new Image();
            this._imgAltClip.Source = CYMEMEX_HMI_ImgMngr.BitmapFromUri(new Uri(ImageUri));
        }
        public void SetToolTip(string newToolTip)
        {
            // The tooltip is set through the translation lookup binding, not as plain text.
            System.Windows.Data.Binding bindTT = Translation.UITextLookupConverter.CreateBinding(newToolTip);
            this._Figure.SetBinding(ToolTipProperty, bindTT);
        }
        public void SetClickFunc(MouseButtonEventHandler _Figure_MouseLeftButtonDown)
        {
            // CambiarIcono is subscribed first, so the icon toggles before the caller's handler
            // runs; each call adds another pair of handlers.
            this._Figure.MouseDown += new MouseButtonEventHandler(CambiarIcono);
            this._Figure.MouseDown += _Figure_MouseLeftButtonDown;
        }
        public void SetName(string newName)
        { this._Figure.Name = newName; }
        public void ActiveAltImage()
        {
            // Does nothing without an alternate image; otherwise it removes the current image and
            // adds the other one at the same (2,2) offset.
            if (_imgAltClip != null)
            {
                if (_FlgMainImg)
                {
                    _Figure.Children.Remove(_imgClip);
                    _Figure.Children.Add(_imgAltClip);

                    Canvas.SetTop(_imgAltClip, 2);
                    Canvas.SetLeft(_imgAltClip, 2);

                    _FlgMainImg = false;
                }
                else
                {
                    _Figure.Children.Remove(_imgAltClip);
                    _Figure.Children.Add(_imgClip);

                    Canvas.SetTop(_imgClip, 2);
                    Canvas.SetLeft(_imgClip, 2);

                    _FlgMainImg = true;
                }
            }
        }

        public void Disable()
        {
            this._Figure.Opacity = 0.4;
            this._Figure.IsEnabled = false;
            // New delegate instances still unsubscribe, because delegates compare equal by target
            // and method. Clearing the colours removes any highlight left from a hover.
            this._Figure.MouseEnter -= new MouseEventHandler(PonerBorde);
            this._Figure.MouseLeave -= new MouseEventHandler(QuitarBorde);
            rectang.Stroke = Brushes.Transparent;
            rectang.Fill = Brushes.Transparent;
        }

        public void Enable()
        {
            this._Figure.Opacity = 1;
            this._Figure.IsEnabled = true;
            // Each call adds one more pair of hover handlers, and Disable removes one pair per
            // call.
            this._Figure.MouseEnter += new MouseEventHandler(PonerBorde);
            this._Figure.MouseLeave += new MouseEventHandler(QuitarBorde);
        }

        protected void PonerBorde(object sender, RoutedEventArgs args)
        {
            rectang.Stroke = this._ColorBorde;
            rectang.Fill = this._ColorFondo;
        }

        protected void QuitarBorde(object sender, RoutedEventArgs args)
        {
            rectang.Stroke = Brushes.Transparent;
            rectang.Fill = Brushes.Transparent;
        }

        public void CambiarIcono(object sender, RoutedEventArgs args)
        {
            ActiveAltImage();
        }
    }
}
