using Cymemex.Common.Infrastructure.Gui;
using Cymemex.Common.Infrastructure.Interfaces;
using IECDynamicModel.ViewModels;

namespace IECDynamicModel.Views
{
    /// <summary>
    /// The predefined data model of the IED's profile, in the navigation region while the editor
    /// is open.
    /// </summary>
    public partial class PredefinedDMView : ViewControl, IView
    {
        public PredefinedDMView(MainViewModel mainViewModel)
        {
            this.DataContext = mainViewModel;
            this.InitializeComponent();
        }
    }
}
