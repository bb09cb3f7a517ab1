/*
 * Picks the editing template for each attribute row from its basic type string. Items that are not
 * AttributeVM get TextBlockDataTemplate, and attributes whose model is hidden get an empty
 * template. The rest are matched first by prefix and then by exact name, and any unknown type
 * falls back to TextDataTemplate. The dynamic enum types get their editors only when the attribute
 * model supplies GetDynamicEnumValues.
 */
using IEDFeatures.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace IEDFeatures.Views
{
    public class AttributeEditingTemplateSelector : DataTemplateSelector
    {

        public DataTemplate TextBlockDataTemplate { get; set; }
        public DataTemplate TextDataTemplate { get; set; }
        public DataTemplate PassWordDataTemplate { get; set; }
        public DataTemplate BooleanDataTemplate { get; set; }
        public DataTemplate EnumDataTemplate { get; set; }
        public DataTemplate DynamicEnumDataTemplate { get; set; }
        public DataTemplate MultiSelectEnumTemplate { get; set; }
        public DataTemplate MultiSelectDynamicEnumDataTemplate { get; set; }
        public DataTemplate IntDataTemplate { get; set; }
        public DataTemplate FloatDataTemplate { get; set; }
        public DataTemplate ImageDataTemplate { get; set; }
        public DataTemplate EnumImageDataTemplate { get; set; }
        public DataTemplate ColorDataTemplate { get; set; }
        public DataTemplate FileDataTemplate { get; set; }
        public DataTemplate FolderDataTemplate { get; set; }
        public DataTemplate FontDataTemplate { get; set; }
        public DataTemplate IPv4DataTemplate { get; set; }
        public DataTemplate MACDataTemplate { get; set; }    
        public DataTemplate SelectModelDataTemplate { get; set; }
        /// <summary>
        /// A DataTemplate with no visual tree renders nothing, so hidden attributes take no visible
        /// content; one instance is shared across calls.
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




            // StartsWith needs a non-null BType, so every AttributeVM reaching this point must
            // carry a type string.
            string bType = vm.BType;
			// Prefix checks run before the switch, so for example "INT32U" and "INT8" both reach
			// IntDataTemplate. "MaskedVisString" does not start with "VisString", so the first
			// check never catches it.
			if (bType.StartsWith("VisString"))
			{
				return TextDataTemplate;
			}
			else if (bType.StartsWith("INT"))
			{
				return IntDataTemplate;
			}
			else if (bType.StartsWith("FLOAT"))
			{
				return FloatDataTemplate;
			}
			else if (bType.StartsWith("MaskedVisString"))
			{
				return PassWordDataTemplate;
			}
			else
			{
				switch (bType)
				{
					case "normalizedString":
						return TextDataTemplate;
					case "BOOLEAN":
						return BooleanDataTemplate;
					case "EnumType":
						return EnumDataTemplate;
					case "DynamicEnumType":
						// Without a value source the dynamic enum falls back to the text block
						// template rather than the dynamic enum editor.
						if (vm.ModelAtrib.GetDynamicEnumValues != null)
						{
							return DynamicEnumDataTemplate;
						}
						else
						{
							return TextBlockDataTemplate;
						}
					
					case "MSEnumType":
						return MultiSelectEnumTemplate;
					case "MSDynamicEnumType":
						// Same guard as the single-select dynamic enum: no GetDynamicEnumValues
						// means the text block template.
						if (vm.ModelAtrib.GetDynamicEnumValues != null)
						{
							return MultiSelectDynamicEnumDataTemplate;
						}
						else
						{
							return TextBlockDataTemplate;
						}
					case "tImage":
						return ImageDataTemplate;
					case "EnumImageType":
						return EnumImageDataTemplate;
					case "tColor":
						return ColorDataTemplate;
					case "tFile":
						return FileDataTemplate;
					case "tFolder":
						return FolderDataTemplate;
					case "tFont":
						return FontDataTemplate;
					case "tIPv4":
						return IPv4DataTemplate;
					case "tMAC":
						return MACDataTemplate;
					case "tIEDModel":
						return SelectModelDataTemplate;
					// Any exact name not listed, such as a new type string, is edited as plain
					// text.
					default:
						return TextDataTemplate;
				}
			}

        }
    }
}
