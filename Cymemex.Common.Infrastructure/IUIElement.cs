using System.Windows;

namespace Cymemex.Common.Infrastructure
{
    /// <summary>
    /// A user-interface element seen only through its visibility.
    /// </summary>
    public interface IUIElement
    {
        Visibility Visibility { get; set; }
    }
}
