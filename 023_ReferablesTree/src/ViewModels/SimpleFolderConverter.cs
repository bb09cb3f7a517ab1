/*
 * Turns several bound values into one flat list for a tree, grouping each value under a folder
 * whose label comes from the comma-separated converter parameter. Labels pair with values by
 * position, and each label is trimmed. When a value's label is empty, its items are added directly
 * to the list instead of going into a folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;

namespace ReferablesTree.ViewModels
{
  public class SimpleFolderConverter : IMultiValueConverter
  {
    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      var labels = (parameter as string ?? "").Split(',').Select(f => f.Trim()).ToList();

      // Labels are padded so every value has one. For example, parameter "A" with three values
      // gives the labels "A", "" and "".
      while (values.Length > labels.Count)
      {
        labels.Add(string.Empty);
      }

      //Convert a list of object collections into a list of items and groups
      //Create a folder for any non-empty label
      List<object> ret = new List<object>();
      for (int i = 0; i < values.Length; i++)
      {
        var items = values[i] as IEnumerable;
        // A value that is not a collection is wrapped in a one-item list so both branches can
        // enumerate it.
        if (items == null)
        {
          items = new List<object>();
          ((List<object>)items).Add(values[i]);
        }

        var label = labels[i];
        if (label != string.Empty)
        {
          ret.Add(new FolderItem { Name = label, Items = items });
        }
        else
        {
          foreach (var item in items)
            ret.Add(item);
        }
      }

      return ret;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotSupportedException("Cannot perform reverse-conversion");
    }
  }

}
