using System.Windows;

namespace ConfigTool
{
    /// <summary>The program's start.</summary>
    public partial class App : Application
    {
    }
}
