/*
 * Combines two bound values into one ExpandCollapseButtonParameter: the first is the control type
 * string, and the second is parsed as the expanded flag. Conversion runs one way only.
 */
using System;
using System.Windows.Data;


namespace IEDFeatures.ViewModels
{
    public class ExpandCollapseButtonConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // values[1] must be a string such as "True" or "false"; a non-string becomes null and
            // bool.Parse throws.
            return new ExpandCollapseButtonParameter {ControlType = values[0] as string, Expanded = bool.Parse(values[1] as string)};
        }

        public Object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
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
