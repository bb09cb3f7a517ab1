/*
 * Selects a display template for an attribute: a BType starting with BOOLEAN gets BoolTemplate;
 * anything else, including items that are not IECAttributeVM or have no BType, gets
 * TextBlockTemplate; a null item gets NullTemplate.
 */
using IECConfig.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace IECConfig.Views
{
    /// <summary>
    /// Allows to select a data template for IEC61850 attribute control.
    /// </summary>
    public class IECDataAttributeTemplateSelector : DataTemplateSelector
    {
        public DataTemplate BoolTemplate { get; set; }
        public DataTemplate TextBlockTemplate { get; set; }
        public DataTemplate NullTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {

            if (item == null)
                return NullTemplate;

            IECAttributeVM attrib = item as IECAttributeVM;

            // Testing BType for null here keeps the StartsWith call below from throwing.
            if (attrib == null || attrib.BType == null)
                return TextBlockTemplate;

            if (attrib.BType.StartsWith("BOOLEAN"))
                return BoolTemplate;

            return TextBlockTemplate;

        }
    }
}
