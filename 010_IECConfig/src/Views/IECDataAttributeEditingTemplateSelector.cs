/*
 * Chooses the editing template for an IECAttributeVM: enumerations first, then VisString or
 * unknown BType as text, split by IsReadOnly into an editable or display-only template, then BType
 * prefixes for booleans, integers and floats, else text. A null item or one that is not an
 * IECAttributeVM gets NullTemplate.
 */
using IECConfig.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace IECConfig.Views
{
    /// <summary>
    /// Allows to select a data template for IEC61850 attribute control while editing
    /// </summary>
    public class IECDataAttributeEditingTemplateSelector : DataTemplateSelector
    {
        public DataTemplate BoolTemplate { get; set; }
        public DataTemplate TextTemplate { get; set; }
        public DataTemplate TextBlockTemplate { get; set; }
        public DataTemplate IntTemplate { get; set; }
        public DataTemplate FloatTemplate { get; set; }
        public DataTemplate EnumTemplate { get; set; }
        public DataTemplate MultiEnumTemplate { get; set; }
        public DataTemplate NullTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            IECAttributeVM iecAttribute = item as IECAttributeVM;

            if (iecAttribute == null)
                return NullTemplate;

            if (iecAttribute.PossibleValues != null)
            {
                if (!iecAttribute.MultipleValues)
                    return EnumTemplate;
                else
                    return MultiEnumTemplate;
            }

            string bType = iecAttribute.BType;

            // The nested if/else is the whole body of this if, so every null BType returns here,
            // which keeps the StartsWith calls below from running on null.
            if (bType == null || bType.StartsWith("VisString"))

                if (!iecAttribute.IsReadOnly)
                    return TextTemplate;
                else
                    return TextBlockTemplate;


            // Prefixes let sized types match, e.g. "FLOAT32" yields FloatTemplate.
            if (bType.StartsWith("BOOLEAN"))
                return BoolTemplate;

            if (bType.StartsWith("INT"))
                return IntTemplate;

            if (bType.StartsWith("FLOAT"))
                return FloatTemplate;

            return TextTemplate;  // default
        }
    }
}
