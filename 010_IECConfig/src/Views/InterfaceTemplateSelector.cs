/*
 * Picks GroupTemplate for IGroup items and ItemTemplate for IItem items, returning null otherwise.
 */
using IECConfig.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace IECConfig.Views
{
    public class InterfaceTemplateSelector : DataTemplateSelector
    {
        public DataTemplate GroupTemplate { get; set; }
        public DataTemplate ItemTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Tested first, so an object implementing both interfaces gets GroupTemplate.
            if (item is IGroup)
                return GroupTemplate;

            if (item is IItem)
                return ItemTemplate;

            return null;
        }
    }
}
