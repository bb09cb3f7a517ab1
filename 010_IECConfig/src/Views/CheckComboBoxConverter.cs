using os = Xceed.Wpf.Toolkit;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace IECConfig.Views
{
    /// <summary>
    /// Convert the bound value to a string that will be displayed in the DataGridTemplateColumn.
    /// </summary>
    /// <remarks>
    /// Your converter must inherit from IMultiValueConverter.
    /// The values array is our two bindings: the CheckComboBox and the DataGridRow.DataContext.
    /// The CheckComboBox is cached in the class so that it can be used in ConvertBack.
    /// Also, we cache the DataGridRow.DataContext object because that value will need
    /// to be returned from ConvertBack.
    /// </remarks>
    public class CheckComboBoxConverter : IMultiValueConverter
    {
        /// <summary>
        /// Both fields hold the most recent Convert call's values, so one converter instance shared
        /// by several rows keeps only the last row's control.
        /// </summary>
        os.CheckComboBox control;
        object value;

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            control = values[0] as os.CheckComboBox;
            value = values[1];

            // The row value is shown as its string form; null shows as null.
            return value?.ToString();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Only update the ctrl if the DropDown is closed...Otherwise, you could get 
            // unexpected behaviour as the user is changing options.
            if (!control.IsDropDownOpen)
                value = control.SelectedValue;

            // Index 0 matches the CheckComboBox binding and gets no value back; only the second
            // binding receives the result.
            return new object[] { null, value };
        }
    }
}
