/*
 * A WPF binding converter that shows an element when the bound value is true and collapses it,
 * taking no layout space, when it is false.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Cymemex.Common.ResourceLibrary
{
  [ValueConversion(typeof(bool), typeof(Visibility))]
  public class bool2VisibilityConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // A null or non-bool value throws at this cast.
      if ((bool)value)
        return Visibility.Visible;
      return Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return value;
    }

  }
}
