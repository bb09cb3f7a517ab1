/*
 * Main view bound to MainViewModel that rebuilds its content panel whenever SuperG changes,
 * choosing sections from what the new value holds. It also sets the parent window's dialog result
 * from the confirm and cancel handlers. Ctrl+F opens one reusable text search window that shares
 * this view's data context.
 */
using IEDFeatures.ViewModels;
using IEDFeatures.Views.Controls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.Infrastructure.Gui;
using Cymemex.Common.Infrastructure.Interfaces;
using Cymemex.Common.Infrastructure.UIHelpers;

namespace IEDFeatures.Views
{
	/// <summary>
	/// InteractionLogic for MainView.xaml
	/// </summary>
	public partial class MainView
		:
		ViewControl, IView
    {
	
		/// <summary>
		/// Created lazily on the first Ctrl+F, then the same window instance is shown again on
		/// later presses.
		/// </summary>
		private TextSearchControl searhTool;
		private readonly MainViewModel mainViewModel;

		public MainView(MainViewModel viewModel)
		{
		
			// Set before InitializeComponent so XAML bindings resolve against the view model from
			// the start.
			this.DataContext = viewModel;
			this.mainViewModel = viewModel;

			this.InitializeComponent();
			mainViewModel.PropertyChanged+= this.MainVMPropertyChanged;
		}		   

		private void MainVMPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(mainViewModel.SuperG))
			{
				// Cleared first so controls built for a previous SuperG never remain alongside the
				// new ones.
				MainPresenter.Children.Clear();
				if (mainViewModel.SuperG.GridGroupVM != null)
				{
					// The return makes the tree grid exclusive: when GridGroupVM is set, no other
					// section is added, even if FixedGroup or StereotypedGroups exist.
					MainPresenter.AddToDockPanel(new TreeDataGrid(), Dock.Top);
					return;
				}
				else if (mainViewModel.SuperG.GenericElements != null)
				{
					MainPresenter.AddToDockPanel(new GenericElementList(), Dock.Top);
				}

				// Sections stack top-docked in the order added. For example, with GenericElements
				// and StereotypedGroups set and FixedGroup empty, the panel holds
				// GenericElementList and then ComplexResource.
				if (mainViewModel.SuperG.FixedGroup != null && mainViewModel.SuperG.FixedGroup.Children.Count() != 0)
				{
					MainPresenter.AddToDockPanel(new UserControlFeatures(), Dock.Top);
				}

				if (mainViewModel.SuperG.StereotypedGroups != null)
				{
					MainPresenter.AddToDockPanel(new ComplexResource(), Dock.Top);
				}
			}
		}
		

		/// <summary>
		/// When calling Confirm in the viewModel, window closes with "true" dialog result
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CloseParentWindowTrue(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult closes a window shown with ShowDialog and returns true to its
			// caller.
			this.TryFindParent<Window>().DialogResult = true;
		}

		/// <summary>
		/// When calling Cancel in the viewModel, window closes with "false" dialog result
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CloseParentWindowFalse(object sender, RoutedEventArgs e)
		{
			// Closes the dialog the same way, but returns false.
			this.TryFindParent<Window>().DialogResult = false;
		}

		private void Grid_KeyDown(object sender, KeyEventArgs e)
		{
			if (KeyboardStatus.CtrlDown && Keyboard.IsKeyDown(Key.F))
			{
				if (this.searhTool == null)
				{
					// Owned by the application main window and given this view's data context, so
					// the search works on the same view model.
					this.searhTool = new IEDFeatures.Views.Controls.TextSearchControl() { DataContext = this.DataContext, Owner = Application.Current.MainWindow };
				}
				this.searhTool.Show();
				this.searhTool.Focus();
			}
		}



	}

}
