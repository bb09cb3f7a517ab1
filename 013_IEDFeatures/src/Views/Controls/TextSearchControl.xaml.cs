using System.ComponentModel;
using System.Windows;

namespace IEDFeatures.Views.Controls
{
    /// <summary>
    /// The search window of MainView (Ctrl+F). MainView keeps one and shows it again, so closing it
    /// only hides it.
    /// </summary>
    public partial class TextSearchControl : Window
    {
        public TextSearchControl()
        {
            InitializeComponent();
            Activated += (s, e) => SearchTextBox.Focus();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }
    }
}
