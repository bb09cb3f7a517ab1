/*
 * Imports PROCOME data from an ICF file into a chosen IED. The constructor resolves the event
 * aggregator from the Unity singleton container and subscribes to PROCOME2CPTImportEvent on the UI
 * thread. When that event fires with an IED payload, the handler selects the IED and asks the user
 * for an ICF file. It validates and loads the file, then hands the loaded model to
 * ImportDataToCPT.MapDataToCPT. Errors show a translated message and restore the status bar and
 * window, and the cursor and status text are cleared once a file has been chosen.
 */
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Win32;
using Microsoft.Practices.Unity;
using System;
using System.Windows;
using Xceed.Wpf.Toolkit;
using Cymemex.Common.ICFDataManager.Data_Loader;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using ConfigToolCommons;
using System.Windows.Input;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace ImportProcomeToCPT
{
    [Module(ModuleName = "ImportProcomeToCPT")]
    public class ImportProcomeModule : IModule
    {
        private readonly IEventAggregator eventAggregator;

        public ImportProcomeModule()
        {
            this.eventAggregator = UnityContainerExtensions.Resolve<IEventAggregator>(UnitySingleton.Container);

            // Passing true keeps a strong reference to this handler, so the subscription lasts
            // without anything else holding the module.
            this.eventAggregator.GetEvent<PROCOME2CPTImportEvent>().Subscribe(this.ImportPROCOME, ThreadOption.UIThread, true);
        }

        public void Initialize()
        {
        } // Do nothing...

        /// <summary>
        /// The payload arrives as object; anything that is not an IED is ignored without a message.
        /// </summary>
        private void ImportPROCOME(object ied)
        {
            var targetIED = ied as IED;
            if (targetIED == null)
            {
                return;
            }

            targetIED.SelectMe();

            OpenFileDialog dlg = new OpenFileDialog()
            {
                DefaultExt = "ICF",
                Filter = Constants.DialgoFileFormats_ICF
            };

            if (dlg.ShowDialog() == true)
            {
                ICFModel importICD = null;
                try
                {
                    {
                        Mouse.OverrideCursor = Cursors.Wait;
                        using (var fh = new ICFFileHandler(dlg.FileName, false))
                        {
                            // Returning here still runs the finally block, so the wait cursor is
                            // cleared even for a file that fails validation.
                            if (!fh.Validate())
                            {
                                return;
                            }

                            importICD = DataSource.GetExternalICFFromFile(fh);
                        }
                    }
                    if (importICD != null)
                    {
                        Operators.ImportDataToCPT.MapDataToCPT(importICD, targetIED);
                    }
                }

                catch (Exception)
                {                    
                    // MapDataToCPT disables the main window and shows the progress bar before its
                    // own try block, so this handler hides the bar and re-enables the window for
                    // exceptions that escape it.
                    MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("InsertionFailed"));

                    GenericAppStatusInfo.Instance.UpdateBarVisibility("Hidden");
                    GlobalCommands.EnableWindow(GlobalVariables.GetAppWindowHandler(), true);
                }

                finally
                {
                    Mouse.OverrideCursor = null;
                    GenericAppStatusInfo.Instance.UpdateAppStatus(string.Empty);
                }
            }
        }
    }
}
