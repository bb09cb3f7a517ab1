/*
 * Chooses the display template for an attribute row from its basic type string, using the same two
 * guards as the editing selector. Masked strings are matched by prefix and a fixed set of names by
 * exact match. Every other type falls to TextBlockDataTemplate, including numeric and plain string
 * types. Dynamic enum types are not checked for a value source here.
 */
using IEDFeatures.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace IEDFeatures.Views
{
    public class AttributeTemplateSelector : DataTemplateSelector
    {

        public DataTemplate TextBlockDataTemplate { get; set; }
        public DataTemplate PassWordDataTemplate { get; set; }
        public DataTemplate BooleanDataTemplate { get; set; }
        public DataTemplate ImageDataTemplate { get; set; }
        public DataTemplate EnumTextBlockDataTemplate { get; set; }
        public DataTemplate MultiSelectEnumTextBlockDataTemplate { get; set; }
        public DataTemplate DynamicEnumTextBlockDataTemplate { get; set; }
        public DataTemplate MultiSelectDynamicEnumTextBlockDataTemplate { get; set; }
        public DataTemplate ColorDataTemplate { get; set; }
        /// <summary>
        /// Empty template with no content, used so hidden attributes render nothing in their cell.
        /// </summary>
        private readonly DataTemplate emptyDataTemplate = new DataTemplate();

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {

            var vm = item as AttributeVM;

            if (vm == null)
            {
                return TextBlockDataTemplate;
            }
            if (!vm.Model.Show)
            {
                return emptyDataTemplate;
            }


            // Matched by prefix so any MaskedVisString variant is shown through the password
            // template rather than as readable text.
            if (vm.BType.StartsWith("MaskedVisString"))
            {
                return PassWordDataTemplate;
            }
            // Exact-name match only: for example "INT32" or "VisString64" reach the default branch
            // and show as a text block.
            switch (vm.BType)
            {
                case "BOOLEAN":
                    return BooleanDataTemplate;
                case "EnumType":
                    return EnumTextBlockDataTemplate;
                case "MSEnumType":
                    return MultiSelectEnumTextBlockDataTemplate;
                case "tImage":
                    return ImageDataTemplate;
                case "tColor":
                    return ColorDataTemplate;
                case "DynamicEnumType":
                    return DynamicEnumTextBlockDataTemplate;
                case "MSDynamicEnumType":
                    return MultiSelectDynamicEnumTextBlockDataTemplate;
                default:
                    return TextBlockDataTemplate;
            }
        }
    }
}
