/*
 * Builds a faint logo image that is pinned to the bottom-right corner, and hands it out through a
 * getter. The constructor never sets this control's Content, so callers must place the returned
 * image themselves.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Cymemex.Common.ResourceLibrary;

namespace CYMEMEX.DrameNia.Editor
{
    public class BitmapDeFondo : UserControl
    {
        private Image _ImgFondoLogo;

        public BitmapDeFondo()
        {
            _ImgFondoLogo = new Image();
            // The pack URI points into the referenced resource library assembly, not into this
            // project.
            _ImgFondoLogo.Source = CYMEMEX_HMI_ImgMngr.BitmapFromUri(new Uri(@"pack://application:,,,/Cymemex.Common.ResourceLibrary;component/Resources/Images/CYMEMEX.png"));
            // With no stretch, the logo keeps its own pixel size whatever the layout gives it.
            _ImgFondoLogo.Stretch = Stretch.None;
            _ImgFondoLogo.HorizontalAlignment = HorizontalAlignment.Right;
            _ImgFondoLogo.VerticalAlignment = VerticalAlignment.Bottom;
            _ImgFondoLogo.Margin = new Thickness(20);
            // At 0.2 opacity the logo stays mostly transparent.
            _ImgFondoLogo.Opacity = 0.2;
        }
        public Image GetImage
        {
            get { return _ImgFondoLogo; }
        }
    }
}
