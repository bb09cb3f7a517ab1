/*
 * WPF user control code-behind whose constructor just builds the XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using IEDFeatures;
using Cymemex.Common.Infrastructure;

namespace IEDFeatures.Views
{
    /// <summary>
    /// Interaction logic for GenericElementList.xaml
    /// </summary>
    public partial class GenericElementList : UserControl
    {
        public GenericElementList()
        {
            // Creates the elements declared in the XAML markup; without this call the control
            // would show nothing.
            InitializeComponent();

        }

    }

}
