using IECConfig.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace IECConfig.Views
{
    /// <summary>
    /// Allows to select a data template for IEC61850 dataset button.
    /// </summary>
    public class ButtonTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ButtonTemplate { get; set; }
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Any item that is not an IECDataViewModel, null included, throws here instead of
            // getting no button.
            if ((item as IECDataViewModel).ShowInWindow)
            {
                return ButtonTemplate;
            }
            return null;
        }
    }
}
