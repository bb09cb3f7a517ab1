// Stand-in for AvalonDock 1.x (AvalonDock): where its panes' default looks live.
using System.Windows;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
