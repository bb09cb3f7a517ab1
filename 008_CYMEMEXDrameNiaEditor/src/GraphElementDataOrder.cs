using System.Windows.Controls;
using System.Windows.Media;

namespace CYMEMEX.DrameNia.Editor
{
    /// <summary>
    /// The controls of one row of the ordering dialog. The text blocks and the image canvas exist
    /// from the start (the dialog hooks them and rewrites them when rows move); the check boxes are
    /// made by the dialog. SetOn/SetOff mark the row as selected or not.
    /// </summary>
    public class GraphElementDataOrder
    {
        public TextBlock TBId;
        public TextBlock TBName;
        public TextBlock TBDesc;
        public TextBlock TBInfo;
        public Canvas TBCanvas;
        public CheckBox ChkBoxSelected;
        public CheckBox ChkBoxEnabled;

        private static readonly Brush selectedBrush = Brushes.LightSkyBlue;

        public GraphElementDataOrder()
        {
            TBId = new TextBlock();
            TBName = new TextBlock();
            TBDesc = new TextBlock();
            TBInfo = new TextBlock();
            TBCanvas = new Canvas();
            TBCanvas.Height = 36;
            TBCanvas.Width = 120;
        }

        public void SetOn()
        {
            SetRowBackground(selectedBrush);
        }

        public void SetOff()
        {
            SetRowBackground(Brushes.Transparent);
        }

        private void SetRowBackground(Brush brush)
        {
            TBId.Background = brush;
            TBName.Background = brush;
            TBDesc.Background = brush;
            TBInfo.Background = brush;
        }
    }
}
