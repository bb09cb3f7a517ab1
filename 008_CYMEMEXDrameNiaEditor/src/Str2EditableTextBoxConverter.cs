using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace CYMEMEX.DrameNia.Editor
{
    /// <summary>
    /// Passes the value through unchanged in both directions.
    /// </summary>
    [ValueConversion(typeof(string), typeof(string))]
    public class Str2EditableTextBoxConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Pushes the bound text into the EditableTextBlock given as ConverterParameter.
            if (parameter != null && parameter is EditableTextBlock) 
            {
                EditableTextBlock bind = parameter as EditableTextBlock;                
                // Skipped while the block is in edit mode, so text being typed is not overwritten.
                if (!bind.IsInEditMode) bind.Text = value != null ? value.ToString() : string.Empty; 
                
            }
            return value;
        }
           

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;                                    
        }
    }
}
