/*
 * A 20 by 20 image showing a warning bitmap from the resource library, scaled uniformly and
 * centered, that records the ElemDibujo it belongs to and whether it is in use.
 */
using System;

using System.Windows;
using System.Windows.Media;

using System.Windows.Controls;

using Cymemex.Common.ResourceLibrary;

namespace CYMEMEX.DrameNia.Editor
{
  public class WarningIndicator : System.Windows.Controls.Image
  {
    public bool inUse;
    public ElemDibujo hostElemDib;
    public WarningIndicator(ElemDibujo host)
    {
      Width = 20;
      Height = 20;
      inUse = false;

      Source = CYMEMEX_HMI_ImgMngr.BitmapFromUri(new Uri("pack://application:,,,/Cymemex.Common.ResourceLibrary;component/Resources/Images/Admiration.png"));
      Stretch = Stretch.Uniform;
      VerticalAlignment = VerticalAlignment.Center;
      HorizontalAlignment = HorizontalAlignment.Center;
      hostElemDib = host;
    }
  }
}
