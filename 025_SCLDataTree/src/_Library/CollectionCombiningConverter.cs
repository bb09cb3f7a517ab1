/*
 * Merges several bound collections into one CompositeCollection, each wrapped in a
 * CollectionContainer in binding order, so one ItemsSource lists them all; only one-way binding is
 * supported.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace SCLDataTree._Library
{
    public class CollectionCombiningConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            CompositeCollection c = new CompositeCollection();
            // Each value must be an ICollection; any other value makes the foreach cast throw.
            foreach (ICollection collection in values)
            {
                c.Add(new CollectionContainer() { Collection = collection });
            }
            return c;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
