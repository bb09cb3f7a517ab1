/*
 * Chooses a column header template. The complex header goes only to complex, list-complex or
 * dynamic-list-complex attribute view models whose model is not flagged ShowInWindow "true". Null
 * and every other item get the normal header.
 */
using IEDFeatures.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace IEDFeatures.Views
{
    public class DataGridHeaderTemplateSelector : DataTemplateSelector
    {

        public DataTemplate NormalDataTemplate { get; set; }

        public DataTemplate ComplexDataTemplate { get; set; }



        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The cast runs before the type test, so any non-null item must derive from
            // CustomViewModelBase. For example, a ComplexAttributeVM with ShowInWindow "true" gets
            // NormalDataTemplate.
            if (item == null || ((CustomViewModelBase)item).Model.ShowInWindow == "true" || !(item is ComplexAttributeVM || item is ListComplexAttributeVM || item is DynamicListComplexAttributeVM ))
            {
                return NormalDataTemplate;
            }
            else
            {
                return ComplexDataTemplate;
            }

        }
    }
}
