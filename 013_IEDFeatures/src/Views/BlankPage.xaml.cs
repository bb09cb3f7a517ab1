using System.Windows.Controls;

namespace IEDFeatures.Views
{
    /// <summary>
    /// The empty page of the document region.
    /// </summary>
    public partial class BlankPage : UserControl
    {
        public BlankPage()
        {
            InitializeComponent();
        }
    }
}
