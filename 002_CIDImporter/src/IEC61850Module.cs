/*
 * Turns a request to import a CID file for an IED into the selection dialog, and then into mapped
 * data when the user confirms. The constructor resolves the event aggregator from the Unity
 * singleton container and subscribes ImportCID to CIDImportEvent, so the wiring exists as soon as
 * the module is built. Initialize adds nothing. ImportCID loads an external SCL, builds a
 * MainViewModel from it, and shows any warnings gathered in MainViewModel's static error list. It
 * then opens MainView and passes the view model to MapDataToCPT when the dialog returns true.
 */
using System;
using System.Linq;
using System.Windows;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;
using Xceed.Wpf.Toolkit;
using ConfigToolCommons.Functions;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.ResourceLibrary.Views;
using Input = System.Windows.Input;
using CIDImporter.Operators;
using CIDImporter.ViewModels;
using CIDImporter.Views;

namespace CIDImporter
{
	[Module(ModuleName = "CIDImporter")]
	public class IEC61850Module : IModule
	{
		private const string RennonexNamespace = "www.rennonex.example";

		private readonly IEventAggregator eventAggregator;

		private readonly string openingCIDErrorMsg = UITextLookupConverter.Traduccion("Warnings");

		private readonly string duplicatedFCDAs = UITextLookupConverter.Traduccion("DuplicatedFCDAFound");

		private readonly string winTitleWarning = UITextLookupConverter.Traduccion("WinTitleWarning");

		public IEC61850Module()
		{
			eventAggregator = UnitySingleton.Container.Resolve<IEventAggregator>();
			// The handler runs on the UI thread because it sets the mouse cursor and opens
			// windows. keepSubscriberReferenceAlive keeps a strong reference, so the subscription
			// stays live even if nothing else holds the module.
			eventAggregator.GetEvent<CIDImportEvent>().Subscribe(ImportCID, ThreadOption.UIThread, keepSubscriberReferenceAlive: true);
		}

		public void Initialize()
		{
		}

		private void ImportCID(object ied)
		{
			// A payload that is not an IED, or is null, is ignored without any message.
			if (!(ied is IED iED))
			{
				return;
			}
			iED.SelectMe();
			try
			{
				SCL sCL = SolutionFunctions.LoadExternalCID();
				// A null SCL ends the import with no dialog and no error.
				if (sCL != null)
				{
					Input.Mouse.OverrideCursor = Input.Cursors.Wait;
					MainViewModel mainViewModel = new MainViewModel(sCL, iED, false);
					// DuplicatedFCDADetected and ErrorsLoadingCID are static members, read right
					// after the view model is built.
					if (MainViewModel.DuplicatedFCDADetected)
					{
						MainViewModel.ErrorsLoadingCID.Add(Environment.NewLine + duplicatedFCDAs);
					}
					if (MainViewModel.ErrorsLoadingCID.Any())
					{
						// The wait cursor is cleared for the modal warning, then set again because
						// MainView is still to be constructed.
						Input.Mouse.OverrideCursor = null;
						Window window = new VentAvisoImport(openingCIDErrorMsg, MainViewModel.ErrorsLoadingCID, false, "Ok");
						window.Owner = Application.Current.MainWindow;
						window.ShowDialog();
						Input.Mouse.OverrideCursor = Input.Cursors.Wait;
					}
					MainView mainView = new MainView(mainViewModel);
					Input.Mouse.OverrideCursor = null;
					// Only true, set by the dialog's button handler, leads to mapping; a cancelled
					// or closed dialog leaves the data unchanged.
					if (mainView.ShowDialog() == true)
					{
						MapDataToCPT.MapSelectedDataToCPT(mainViewModel);
					}
				}
			}
			catch (Exception)
			{
				Input.Mouse.OverrideCursor = null;
				Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("InsertionFailed"));
				GenericAppStatusInfo.Instance.UpdateAppStatus(string.Empty);
			}
		}
	}
}
