using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;

namespace CYMEMEX.DrameNia.Editor
{
    /// <summary>
    /// A grid of the named WPF colours, one swatch each with its name in the tooltip; the
    /// clicked swatch's colour is SelectedColor.
    /// </summary>
    public class ColorGridBox : UniformGrid
    {
        public Color SelectedColor { get; private set; }

        public ColorGridBox()
        {
            Columns = 12;
            foreach (PropertyInfo pi in typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static))
            {
                Color color = (Color)pi.GetValue(null, null);
                Rectangle swatch = new Rectangle();
                swatch.Width = 16;
                swatch.Height = 16;
                swatch.Margin = new Thickness(1);
                swatch.Fill = new SolidColorBrush(color);
                swatch.Stroke = Brushes.Gray;
                swatch.ToolTip = pi.Name;
                swatch.MouseLeftButtonUp += (s, e) => SelectedColor = color;
                Children.Add(swatch);
            }
        }
    }
}
