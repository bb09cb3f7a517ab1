using System;
using System.Linq;
using Cymemex.Common.Infrastructure.Gui;
using Cymemex.Common.Infrastructure.Interfaces;
using IECDynamicModel.ViewModels;
using static Cymemex.Common.Infrastructure.Wpf.Controls.MultiSelectTreeView;

namespace IECDynamicModel.Views
{
    /// <summary>
    /// The IED's own data model, in the document region while the editor is open; the commands
    /// of the main view model act on what is selected in its tree.
    /// </summary>
    public partial class UserDefinedDMView : ViewControl, IView
    {
        private readonly MainViewModel mainViewModel;

        public UserDefinedDMView(MainViewModel mainViewModel)
        {
            this.mainViewModel = mainViewModel;
            this.DataContext = mainViewModel;
            this.InitializeComponent();
        }

        /// <summary>
        /// Every change of the tree's selection is handed on, also the one the tree makes itself
        /// when its selected item is removed (Remove, Undo).
        /// </summary>
        private void UserDefinedTree_SelectionChanged(object sender, EventArgs e)
        {
            mainViewModel.SelectedElements = UserDefinedTree.SelectedItems.OfType<ISelectable>().ToList();
        }
    }
}
