using System;
using System.Collections;
using System.Globalization;
using System.Windows.Data;

namespace IECDynamicModel.Views
{
    /// <summary>
    /// Shows several collections of a view model as one list of tree children (a logical device's
    /// LN0 and its other logical nodes); changes to each collection show through.
    /// </summary>
    public class CompositeCollectionConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            CompositeCollection collection = new CompositeCollection();
            foreach (object value in values)
            {
                if (value is IEnumerable items)
                    collection.Add(new CollectionContainer { Collection = items });
            }
            return collection;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
