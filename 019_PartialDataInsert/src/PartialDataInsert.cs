/*
 * Lets the user pull chosen elements from an external ICF file into an existing IED, then undoes
 * the change if the result is not accepted. The module subscribes to PartialInsIEDEvent on the UI
 * thread. For each event it asks for a file, validates and loads it, and shows the selection view.
 * If the user confirms, it calls PartialInsert. PartialInsert clones the target IED as a backup
 * and turns off the AUTO_RELATEDELEMENTS option. It then runs the insertion on a BackgroundWorker
 * while a modal status dialog lists progress messages. When the worker finishes, shared state is
 * put back and a data refresh event is published.
 */
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;
using Microsoft.Win32;
using PartialDataInsert.ViewModels;
using PartialDataInsert.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Data_Loader;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.ResourceLibrary.Views;
using Xceed.Wpf.Toolkit;
using System.Windows.Input;
using System.Windows;
using System.Reflection;
using System.ComponentModel;

namespace PartialDataInsert
{
    public partial class PartialDataInsert
    {
        private static readonly IEventAggregator eventAggregator = UnitySingleton.Container.Resolve<IEventAggregator>();
        public static void PartialInsert(MainViewModel mainVM)
        {
            // Keys are the POU models of entries whose IsChecked is exactly true; a null flag
            // counts as unchecked, and a null list gives an empty dictionary.
            Dictionary<Pou, IED> pouDictionary = mainVM.PouList == null ? new Dictionary<Pou, IED>() : mainVM.PouList.Where(pou => pou.IsChecked == true).ToDictionary(p => p.PouModel, p => p.IED);


            List<DataUnit> elemsToInsert = mainVM.GetElementsToInsert().Select(el => el.Model).ToList();

            IED targetIED = mainVM.TargetIED;

            // Captured so cleanup puts back the value held before the insertion started.
            SCL externalSCL = DataSource.ExternalSCL;

            var inserter = new DataInsert(targetIED, true);
            // The old value is kept so cleanup can restore it after the option is forced to
            // "false" for the whole run.
            string autorelatedelementsOld = ApplicationOptionsManager.AppOptionsManager.GetOptionValue("AUTO_RELATEDELEMENTS");
            ApplicationOptionsManager.AppOptionsManager.SetOptionValue("AUTO_RELATEDELEMENTS", "false");
            Mouse.OverrideCursor = Cursors.Wait;
            if (elemsToInsert.Any())
            {
                inserter.AddMessage(UITextLookupConverter.Traduccion("PartInsWarning") + Constants.NewLineString);
            }

            // Marks where this run's errors start. For example, with 5 entries before and 8 after,
            // cleanup copies entries 5, 6 and 7 into the status list.
            int warnCount = CentralConsoleAndErrorManager.ContErrores.Count;


            // Invoked from RunWorkerCompleted before ea.Error is checked, so options, cursor and
            // external SCL are restored whether the work succeeded or threw.
            Action cleanUpOperations = () =>
            {
                DataSource.ExternalSCL = externalSCL;

                inserter.BusyIndicator.IsBusy = false;
                Mouse.OverrideCursor = null;
                inserter.AddMessage(Constants.NewLineString);
                for (var i = warnCount; i < CentralConsoleAndErrorManager.ContErrores.Count; i++)
                {
                    CentralConsoleAndErrorManager.privateErrorSet error = CentralConsoleAndErrorManager.ContErrores[i];
                    inserter.AddMessage(error.Message + error.Ref_IICFElement);
                }

                inserter.AddMessage(Constants.NewLineString + UITextLookupConverter.Traduccion("OrderAttributeNotUpdated") + ". " + UITextLookupConverter.Traduccion("MustBeRevised"));
                inserter.AddMessage(Constants.NewLineString + UITextLookupConverter.Traduccion("PartInsFinish"));
                ApplicationOptionsManager.AppOptionsManager.SetOptionValue("AUTO_RELATEDELEMENTS", autorelatedelementsOld);
                eventAggregator.GetEvent<IECDataRefreshEvent>().Publish(null);
            };

            //BACKUP IED

            IED backupIED = (IED)DataOperators.CloneDataUnit(targetIED, DataSource.ICF, 1, false).Single();

            // The related SCL is copied onto the backup too, so the undo path restores it along
            // with the IED.
            if (targetIED.RelatedSCL != null)
            {
                backupIED.RelatedSCL = DataOperators.CloneObject<SCL>(targetIED.RelatedSCL, false);
            }


            // The dialog displays the inserter's message list. The dialog's dispatcher and status
            // bar must be handed to the inserter before the worker starts, because cleanup resets
            // BusyIndicator.IsBusy.
            var statusViewer = new VentAvisoImport("PartInsStatus", inserter.ListaAvisosUsuario, true) { Width = 800, Height = 600 };
            inserter.UIDispatcher = statusViewer.Dispatcher;
            StatusBar.SetHasStatusBar(statusViewer, true);
            inserter.BusyIndicator = StatusBar.GetStatusBar(statusViewer);

            BackgroundWorker worker = new BackgroundWorker();
            // Runs on a thread-pool thread. An exception thrown here does not reach the caller's
            // catch block; BackgroundWorker passes it to RunWorkerCompleted as ea.Error.
            worker.DoWork += (o, ea) =>
            {
                inserter.PartialInsertSync(elemsToInsert, pouDictionary);

                if (mainVM.iecModelList.AnyAndNotNull())
                {
                    InsertIEC(mainVM, inserter);
                }

                if (mainVM.soeFrList.AnyAndNotNull())
                {
                    // Only the first checked SoE/FR entry is inserted; any later checked ones are
                    // ignored.
                    SoE_FRVM soe = mainVM.soeFrList.FirstOrDefault(s => s.IsChecked == true);
                    if (soe != null)
                    {
                        inserter.PartialInsertSync(soe.SoEFR, soe.Desc);
                    }
                }
            };

            worker.RunWorkerCompleted += (o, ea) =>
            {
                cleanUpOperations();
                if (ea.Error != null)
                {
                    // Appended after the finish message, since cleanup has already run.
                    inserter.AddMessage(Constants.NewLineString + UITextLookupConverter.Traduccion("InsertionFailed") + ": " + ea.Error.Message);
                }
            };

            inserter.BusyIndicator.IsBusy = true;
            worker.RunWorkerAsync();

            // ShowDialog blocks until the user closes the status window. Any result other than
            // true, including null, removes the modified IED and reinserts the backup clone.
            if (statusViewer.ShowDialog() != true)
            {
                // UNDO

                DataOperators.RemoveDataUnit(targetIED, true, true);
                DataOperators.InsertDataUnit(backupIED, false);
            }
        }

    }

    [Module(ModuleName = "PartialInserter")]
    public class PartialDataInsertModule : IModule
    {
        private readonly IEventAggregator eventAggregator;

        public PartialDataInsertModule()
        {
            eventAggregator = UnitySingleton.Container.Resolve<IEventAggregator>();
            // Passing UIThread makes the handler run on the UI thread, which it needs for dialogs
            // and the cursor. The last argument keeps a strong reference, so the subscription
            // outlives any other reference to the module.
            eventAggregator.GetEvent<PartialInsIEDEvent>().Subscribe(InsertData, ThreadOption.UIThread, true);
        }

        public void Initialize()
        {
        }

        private void InsertData(object ied)
        {
            // A payload that is not an IED yields a null target, which is passed on unchanged.
            var targetIED = ied as IED;
            var ofd = new OpenFileDialog { DefaultExt = "ICF", Filter = Constants.DialgoFileFormats_ICF};

            if (ofd.ShowDialog() == true)
            {
                try
                {
                    Mouse.OverrideCursor = Cursors.Wait;

                    ICFModel sourceICF;
                    MainViewModel mainViewModel;

                    using (var xmlHandler = new ICFFileHandler(ofd.FileName, true))
                    {
                        // Invalid files end the handler quietly; the using block still disposes
                        // the handler.
                        if (!xmlHandler.Validate())
                        {
                            Mouse.OverrideCursor = null;
                            return;
                        }

                        sourceICF = DataSource.GetExternalICFFromFile(xmlHandler);
                    }

                    // Only the text after the last backslash is passed, e.g. "C:\data\a.icf" gives
                    // "a.icf".
                    mainViewModel = new MainViewModel(sourceICF, targetIED, ofd.FileName.Split('\\').Last());

                    var partialInsertView = new MainView(mainViewModel);

                    Mouse.OverrideCursor = null;

                    // The result is true only when the view's CloseAction sets DialogResult.
                    if (partialInsertView.ShowDialog() == true)
                    {
                        CentralConsoleAndErrorManager.ThrowWarningDeveloper("---- Inicio insercion elementos");

                        PartialDataInsert.PartialInsert(mainViewModel);

                        CentralConsoleAndErrorManager.ThrowWarningDeveloper("---- Fin insercion elementos");
                    }
                }
                catch (Exception)
                {
                    // This catches failures in loading, in the selection view, or in
                    // PartialInsert's synchronous setup. It resets the cursor, shows a failure
                    // message over the main window and clears the status text.
                    Mouse.OverrideCursor = null;
                    Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("InsertionFailed"));
                    GenericAppStatusInfo.Instance.UpdateAppStatus(string.Empty);
                }
            }
        }
    }
}
