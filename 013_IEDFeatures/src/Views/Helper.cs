using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Cymemex.Common.Infrastructure.Wpf.Controls;
using IEDFeatures.ViewModels;
using IEDFeatures.Views.Resources;

namespace IEDFeatures.Views
{
    /// <summary>
    /// What the views share: the attribute an editor shows, the columns of the item grids, and the
    /// width listeners that keep the header grid and the group grids in step.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// The attribute that the editor shows (its DataContext); null for any other element.
        /// </summary>
        public static AttributeVM GetAttribVMFromUIElement(UIElement uiElement)
        {
            var element = uiElement as FrameworkElement;
            return element == null ? null : element.DataContext as AttributeVM;
        }

        /// <summary>
        /// One column per shown child of the template item, in its order: the cell shows the row's
        /// child of that name (ChildrenDictionary), the header and the Tag hold the template's child
        /// (paste, sort and the column moves find the column through it).
        /// </summary>
        public static void CreateDataGridColumns(DataGrid dataGrid, ItemVM dummyItem)
        {
            if (dummyItem == null)
            {
                return;
            }

            var headerTemplateSelector = dataGrid.TryFindResource("DataGridHeaderTemplateSelector") as DataTemplateSelector;
            var attribEditingTemplate = dataGrid.TryFindResource("attribEditingDT") as DataTemplate;
            foreach (CustomViewModelBase child in dummyItem.Children.Where(child => child.Model.Show))
            {
                var binding = "ChildrenDictionary[" + child.Name + "]";
                var column = new CustomDataGridTemplateColumn
                {
                    Header = child,
                    HeaderTemplateSelector = headerTemplateSelector,
                    Binding = new Binding(binding),
                    SortMemberPath = binding + ".Value",
                    CellTemplate = CellTemplate(child)
                };
                if (child is AttributeVM && child.Model.ShowInWindow != "true")
                {
                    column.CellEditingTemplate = attribEditingTemplate;
                }
                column.SetValue(FrameworkElement.TagProperty, child);
                dataGrid.Columns.Add(column);
            }
        }

        private static DataTemplate CellTemplate(CustomViewModelBase child)
        {
            if (child.Model.ShowInWindow == "true")
            {
                return GridViewResources.showInWindowButtonDT;
            }
            if (child is ComplexAttributeVM)
            {
                return GridViewResources.compAttribsDT;
            }
            if (child is ListComplexAttributeVM)
            {
                return GridViewResources.listCompAttribsDT;
            }
            if (child is DynamicListComplexAttributeVM)
            {
                return GridViewResources.dynListCompAttribsDT;
            }
            return GridViewResources.attribDT;
        }

        /// <summary>
        /// Calls handler whenever property changes on component.
        /// </summary>
        public static void AddValueChanged(DependencyProperty property, object component, EventHandler handler)
        {
            DependencyPropertyDescriptor.FromProperty(property, component.GetType()).AddValueChanged(component, handler);
        }

        public static void RemoveValueChanged(DependencyProperty property, object component, EventHandler handler)
        {
            DependencyPropertyDescriptor.FromProperty(property, component.GetType()).RemoveValueChanged(component, handler);
        }
    }
}
