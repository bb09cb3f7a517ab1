/*
 * Picks the template for one IECAttributeVM by testing its properties in a fixed order: a
 * PossibleValues list first, then the BType prefix, then the runtime type of Value, with
 * IntTemplate as the final fallback. The template properties are assigned from outside, and the
 * one returned is what the attribute is shown with.
 */
using IECConfig.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace IECConfig.Views
{
    /// <summary>
    /// Allows to select a data template for IEC61850 attribute control.
    /// </summary>
    public class IECAttributeTemplateSelector : DataTemplateSelector
    {
        public DataTemplate BoolTemplate { get; set; }
        public DataTemplate TextTemplate { get; set; }
        public DataTemplate IntTemplate { get; set; }
        public DataTemplate DecimalTemplate { get; set; }
        public DataTemplate FloatTemplate { get; set; }
        public DataTemplate EnumTemplate { get; set; }
        public DataTemplate MultiEnumTemplate { get; set; }
        public DataTemplate MACTemplate { get; set; }
        public DataTemplate IPv4Template { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            IECAttributeVM attrib = item as IECAttributeVM;

            if (item == null)
                return TextTemplate;

            // Enumerated choices are checked before BType, so an attribute with PossibleValues
            // gets an enum editor even when its BType starts with BOOLEAN or INT.
            if (attrib.PossibleValues != null)
            {
                if (!attrib.MultipleValues)
                    return EnumTemplate;
                else
                    return MultiEnumTemplate;
            }


            // Prefix matching lets sized variants share a template, e.g. a BType of "INT32" gives
            // IntTemplate.
            if (attrib.BType != null)
            {
                if (attrib.BType.StartsWith("BOOLEAN"))
                    return BoolTemplate;

                if (attrib.BType.StartsWith("FLOAT"))
                    return FloatTemplate;

                if (attrib.BType.StartsWith("INT"))
                    return IntTemplate;
            }


            if (attrib.Value is bool)
                return BoolTemplate;

            if (attrib.Value is decimal)
                return DecimalTemplate;

            // Reached only when no earlier rule matched; the MAC flag is tested before the IPv4
            // BType, so it takes priority.
            if (attrib.Value is string || (attrib.BType != null && attrib.BType.StartsWith("VisString") || attrib.BType=="ObjRef"))
            {
                if (attrib.IsMAC)
                    return MACTemplate;

                else if (attrib.BType == "IPv4")
                    return IPv4Template;

                else
                    return TextTemplate;
            }

            return IntTemplate;
        }
    }
}
