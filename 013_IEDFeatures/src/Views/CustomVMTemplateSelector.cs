using IEDFeatures.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace IEDFeatures.Views
{
    /// <summary>
    /// Template selector that selects data templates based on the object's type
    /// </summary>
    public class CustomVMTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Data template to be used for attributes
        /// </summary>
        public DataTemplate AttributeDataTemplate { get; set; }

        /// <summary>
        /// Data template to be used for complex attributes
        /// </summary>
        public DataTemplate ComplexAttributeDataTemplate { get; set; }

        /// <summary>
        /// Data template to be used for items
        /// </summary>
        public DataTemplate ItemDataTemplate { get; set; }

        /// <summary>
        /// Data template to be used for complex items
        /// </summary>
        public DataTemplate ComplexItemDataTemplate { get; set; }

        public DataTemplate ListComplexAttributeDataTemplate { get; set; }

        public DataTemplate DynamicListComplexAttributeDataTemplate { get; set; }

        public DataTemplate GroupDataTemplate { get; set; }

        /// <summary>
        /// Template for buttons
        /// </summary>
        public DataTemplate ButtonDataTemplate { get; set; }

        /// <summary>
        /// Selects the template based on the passed item
        /// </summary>
        /// <param name="item"></param>
        /// <param name="container"></param>
        /// <returns></returns>
        public override DataTemplate SelectTemplate(
                    object item,
                    DependencyObject container)
        {
            // When ShowInWindow is "true", the button is chosen before any type check, provided a
            // button template is set. Without one, the item falls through to its type template.
            // The first matching type wins, so derived types must be listed before their bases.
            if (item == null) { return null; }

            if (item is CustomViewModelBase && ((CustomViewModelBase)item).Model.ShowInWindow == "true" && ButtonDataTemplate != null) { return ButtonDataTemplate; }

            else if (item is AttributeVM) { return AttributeDataTemplate; }
            else if (item is ComplexAttributeVM) { return ComplexAttributeDataTemplate; }

            else if (item is ItemVM) { return ItemDataTemplate; }
            else if (item is ComplexItemVM) { return ComplexItemDataTemplate; }

            else if (item is ListComplexAttributeVM) { return ListComplexAttributeDataTemplate; }
            else if (item is DynamicListComplexAttributeVM) { return DynamicListComplexAttributeDataTemplate; }

            else if (item is GroupVM) { return GroupDataTemplate; }
            else { return null;}
        }

    }
}
