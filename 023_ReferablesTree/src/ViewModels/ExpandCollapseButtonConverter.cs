/*
 * Packs two bound values into an ExpandCollapseButtonParameter: the first as a control-type
 * string, the second parsed as a boolean. Boolean.Parse throws when that value isn't "True" or
 * "False" text.
 */
using System;
using System.Windows.Data;

namespace ReferablesTree.ViewModels
{
  public class ExpandCollapseButtonConverter : IMultiValueConverter
  {
    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return new ExpandCollapseButtonParameter() { ControlType = values[0] as string, Expanded = Boolean.Parse(values[1] as string) }; 
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }

  public class ExpandCollapseButtonParameter
  {
    public string ControlType { get; set; }
    public bool Expanded { get; set; }
  }
}
