using System;
using System.Windows;
using System.Windows.Data;


namespace ReferablesTree._Library
{
  /// <summary>
  /// Pass-through converter that can be placed in a binding to inspect the values flowing through it.
  /// Usage: {Binding .....,Converter={StaticResource debugConverter}}
  /// </summary>
  public class DatabindingDebugConverter : IValueConverter
  {
        /// <summary>
        /// Values pass unchanged in both directions, so a breakpoint here shows each value without
        /// affecting the binding.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
          return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
          return value;
        }
    }
}
