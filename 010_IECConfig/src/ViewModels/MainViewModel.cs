/*
 * Holds application-wide state in statics: the undo manager, the current IED with its resources
 * and SCL counterpart, and the latest MainViewModel instance. It also switches the selected view
 * model and manages a single floating window, whose data context is told when configuration in
 * that window is finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using IECConfig.Views;
using Microsoft.Practices.Prism.Commands;
using Cymemex.Common.Infrastructure.Services;
using Cymemex.Common.Infrastructure.ViewModel;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.ModelsCID;

namespace IECConfig.ViewModels
{
	public class MainViewModel:ViewModelBase
	{
		public static UndoRedoManager UndoRedo = new UndoRedoManager();
		private ViewModelBase selectedVM;
		private static IED ied;
		private IECDataViewModel floatingWindowDataContext;
		private FloatingView floatingWindow;
		public static IList<DataUnit> IedResources;

		public MainViewModel()
		{
			// Undo history is cleared and this instance becomes MainVM, so the most recently
			// constructed view model wins.
			UndoRedo.Clear();
			MainVM = this;
		}

		public static MainViewModel MainVM { get; private set; }

		public ViewModelBase SelectedVM
		{
			get { return selectedVM; }
			set
			{
				// Null assignments are ignored, which keeps the previous selection.
				if (value != null)
				{
					selectedVM = value;
					OnPropertyChanged("SelectedVM");
				}
			}
		}
	
		public static IED IED 
		{	
			get { return ied; }
			set
			{
				ied = value;
				// Setting IED rebuilds the resource list from all descendants with a non-empty
				// IntId, and also rebuilds ParentIED.
				IedResources = ied.Resources.GetAllChildrenDeep().Where(res => !string.IsNullOrEmpty(res.IntId)).ToList();
				ParentIED = ied.FindEquivalentInSCL() as tIED;
			}
		}

		public static tIED ParentIED { get; set; }

		public ICommand UndoCommand => new DelegateCommand(UndoRedo.Undo, UndoRedo.CanUndo);

		public ICommand RedoCommand => new DelegateCommand(UndoRedo.Redo, UndoRedo.CanRedo);


		#region Floating window

		public IECDataViewModel FloatingWindowDataContext
		{
			get { return floatingWindowDataContext; }
			set
			{
				if (floatingWindow != null)
				{
					// Closing raises Closed before the field is reassigned, so the old context is
					// the one that gets ConfigFinished.
					floatingWindow.Close();
				}

				floatingWindowDataContext = value;

				floatingWindow = new FloatingView(this);
				floatingWindow.Closed += FloatingWindow_Closed;
				floatingWindow.Show();
			}
		}

		private void FloatingWindow_Closed(object sender, EventArgs e)
		{
			if (FloatingWindowDataContext != null)
			{
				FloatingWindowDataContext.ConfigFinished();
			}
		}
		#endregion
	}
}
