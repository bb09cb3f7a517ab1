// The texts that MainView.xaml shows as column headers, in the language in use.
using System.Windows.Markup;
using Cymemex.Common.ResourceLibrary.Translation;

// MainView.xaml names LocalizableStrings without a prefix, so its namespace joins the WPF one.
[assembly: XmlnsDefinition("http://schemas.microsoft.com/winfx/2006/xaml/presentation", "IEDPositionCopier.Views")]

namespace IEDPositionCopier.Views
{
    /// <summary>
    /// Each property gives the text of the key of its own name (UITextLookupConverter.Traduccion).
    /// </summary>
    public class LocalizableStrings
    {
        public static LocalizableStrings InstanceLocalizable { get; } = new LocalizableStrings();

        public string IEDPositionsTableIsChecked => UITextLookupConverter.Traduccion(nameof(IEDPositionsTableIsChecked));

        public string IEDName => UITextLookupConverter.Traduccion(nameof(IEDName));

        public string IEDId => UITextLookupConverter.Traduccion(nameof(IEDId));

        public string IEDNewName => UITextLookupConverter.Traduccion(nameof(IEDNewName));

        public string IEDNewId => UITextLookupConverter.Traduccion(nameof(IEDNewId));
    }
}
