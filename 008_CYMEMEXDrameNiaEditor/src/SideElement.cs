/*
 * Pairs an ElemDibujo with a side image element, which defaults to a yellow LED bitmap, along with
 * a position and an in-use flag. Width and Height report the element's size whatever its type.
 * SetImage swaps the element through GestionDibujos.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.SVG;

namespace CYMEMEX.DrameNia.Editor
{
  public class SideElement
  {
    bool _flgInUse;
    public Point _posSideElem;
    public ElemDibujo _hostEDib;
    public System.Windows.FrameworkElement _img;
    /// <summary>
    /// A bitmap Image reports its source height; an AnyGraphFigure reports its Height unless that
    /// is NaN, meaning unset, in which case its DefFigure size is used; anything else reports 10.
    /// </summary>
    public double Height
    {
      get
      {
        if (_img is Image)
          return (_img as Image).Source.Height;
        else if (_img is AnyGraphFigure)
        {
          if (Double.IsNaN((_img as AnyGraphFigure).Height))
            return (_img as AnyGraphFigure).DefFigure.Siz.Height;
          else
            return (_img as AnyGraphFigure).Height;
        }
        else
          return 10;
      }
    }
    public double Width
    {
      get
      {
        if (_img is Image)
          return (_img as Image).Source.Width;
        else if (_img is AnyGraphFigure)
        {
          if (Double.IsNaN((_img as AnyGraphFigure).Width))
            return (_img as AnyGraphFigure).DefFigure.Siz.Width;
          else
            return (_img as AnyGraphFigure).Width;
        }
        else
          return 10;
      }
    }
    public bool flgInUse { get { return _flgInUse; } set { _flgInUse = value; } }

    public SideElement(ElemDibujo relatedEDib)
    {
      _hostEDib = relatedEDib;
      _flgInUse = false;

      _posSideElem = new Point(-1, -1);

      Image newImg = new Image();
      newImg.Source = CYMEMEX_HMI_ImgMngr.BitmapFromUri(new Uri("pack://application:,,,/Cymemex.Common.ResourceLibrary;component/Resources/Images/YellowLed.png"));
      _img = newImg;
    }
    /// <summary>
    /// Definir el elemento imagen para la función, después de instanciar el SideElement
    /// </summary>
    public void SetImage(FrameworkElement img)
    {
      // HideSideImage runs while _img still holds the old element and ShowSideImage runs after the
      // swap, so each call sees the matching element.
      GestionDibujos.HideSideImage(_hostEDib);
      _img = img;
      GestionDibujos.ShowSideImage(_hostEDib, true);
    }
  }
}
