/*
 * Turns a bound value into an int in both directions by parsing its text, so "12" gives 12, while
 * null, "" or "12a" gives null; the culture argument is not used.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace IEDCopyFromICFToICF.Views
{
    public class ToIntConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            int intValue;
            if (value != null && int.TryParse(value.ToString(), out intValue))
            {
                return intValue;
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            int intValue;
            if (value != null && int.TryParse(value.ToString(), out intValue))
            {
                return intValue;
            }
            return null;
        }
    }
}
