/*
 * Resizes the control to fit its content: after forcing a layout pass, SetSize walks every child
 * of ButtonContainer and takes the furthest right and bottom edge reached by any child. It then
 * gives both ButtonContainer and the control itself that size.
 */
using System.Windows;
using System.Windows.Controls;

namespace CYMEMEX.DrameNia.Editor
{
    /// <summary>
    /// Interaction logic for PassButton.xaml
    /// </summary>
    public partial class PassButton : UserControl
    {
        public void SetSize()
        {
            UpdateLayout();
          
            double maxWidth = 0;
            double maxHeight = 0;
          
            double thisLeft, thisTop;
            Size elementSize = new Size();
            // The layout passes run before anything is measured, so that ActualWidth and
            // ActualHeight hold current values for the fallback below.
            ButtonContainer.UpdateLayout();
            
            for (int i = 0; i < ButtonContainer.Children.Count; i++)
            {         
              (ButtonContainer.Children[i] as FrameworkElement).UpdateLayout();

              thisLeft = Canvas.GetLeft(ButtonContainer.Children[i]);
              thisTop = Canvas.GetTop(ButtonContainer.Children[i]);
              // Canvas.GetLeft and GetTop return NaN when no position was set, so such a child
              // counts as sitting at the origin.
              if (double.IsNaN(thisLeft)) thisLeft = 0;
              if (double.IsNaN(thisTop)) thisTop = 0;
                
              if(ButtonContainer.Children[i] is TextBlock)
              {
                // TextBlock children are measured by MiscText.GetTextSize rather than by their
                // Width and Height.
                elementSize = MiscText.GetTextSize(ButtonContainer.Children[i] as TextBlock);
              }
              else
              {
                elementSize.Width = (ButtonContainer.Children[i] as FrameworkElement).Width;
                elementSize.Height = (ButtonContainer.Children[i] as FrameworkElement).Height;
                // Width and Height are NaN when they are left on auto; the rendered size is used
                // instead.
                if (double.IsNaN(elementSize.Width)) elementSize.Width = (ButtonContainer.Children[i] as FrameworkElement).ActualWidth;
                if (double.IsNaN(elementSize.Height)) elementSize.Height = (ButtonContainer.Children[i] as FrameworkElement).ActualHeight;
              }
              // The extent is measured from the origin, not from the leftmost child: a child at
              // left 10 with width 50 reaches 60, and a child at left 0 with width 40 leaves the
              // maximum at 60.
              maxWidth = System.Math.Max(maxWidth, elementSize.Width + thisLeft);
              maxHeight = System.Math.Max(maxHeight, elementSize.Height + thisTop);
          }
          // With no children, both sizes end up 0.
          ButtonContainer.Width = Width = maxWidth;
          ButtonContainer.Height = Height = maxHeight;
        }
    }
}
