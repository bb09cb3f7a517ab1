// Stand-in for gong-wpf-dragdrop (GongSolutions.Wpf.DragDrop): the XAML namespace that names its attached properties.
using System.Windows.Markup;

[assembly: XmlnsDefinition("urn:gong-wpf-dragdrop", "GongSolutions.Wpf.DragDrop")]
[assembly: XmlnsPrefix("urn:gong-wpf-dragdrop", "dd")]
