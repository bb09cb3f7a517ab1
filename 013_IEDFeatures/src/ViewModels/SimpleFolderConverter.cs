/*
 * Merges several bound values into one flat list. A value whose position has a folder name in the
 * comma-separated converter parameter is wrapped in a FolderItem of that name, while a value with
 * no name is spliced in item by item. A non-enumerable value counts as a one-item collection.
 * Conversion runs one way only.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace IEDFeatures.ViewModels
{
    public class SimpleFolderConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Names are padded with empty strings to the number of values: a parameter of "Inputs,
            // ,Outputs" with four values gives folders for values 0 and 2 and splices values 1 and
            // 3.
            List<string> folderNames = (parameter as string ?? "").Split(',').Select(f => f.Trim()).ToList();
            while (values.Length > folderNames.Count)
                folderNames.Add(string.Empty);

            var items = new List<object>();

            for (int i = 0; i < values.Length; i++)
            {
                IEnumerable collection = values[i] as IEnumerable ?? new List<object> { values[i] };
                string name = folderNames[i];
                if (name != string.Empty)
                {
                    var folder = new FolderItem { Name = name, Items = collection };
                    items.Add(folder);
                }
                else
                    foreach (object o in collection)
                    {
                        items.Add(o);
                    }
            }

            return items;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("Cannot perform reverse-conversion");
        }
    }
}
