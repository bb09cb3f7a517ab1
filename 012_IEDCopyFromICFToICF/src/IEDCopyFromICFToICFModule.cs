/*
 * Listens for a copy request carrying an IED, lets the user pick an ICF file, loads it and opens a
 * modal copy window for it. The constructor resolves the event aggregator from the shared Unity
 * container and subscribes CopyIED on the UI thread with a kept-alive reference, so all wiring
 * happens there and Initialize stays empty. CopyIED validates the chosen file before loading it,
 * and the wait cursor is cleared on every exit path.
 */
using IEDCopyFromICFToICF.ViewModels;
using IEDCopyFromICFToICF.Views;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Xceed.Wpf.Toolkit;
using Cymemex.Common.ICFDataManager.Data_Loader;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;

namespace IEDCopyFromICFToICF
{
    [Module(ModuleName = "IEDCopyFromICFToICFinCPT")]
    public class IEDCopyFromICFToICFModule : IModule
    {
        private readonly IEventAggregator eventAggregator;
        public IEDCopyFromICFToICFModule()
        {
            eventAggregator = UnitySingleton.Container.Resolve<IEventAggregator>();
            // The final true makes Prism keep a strong reference to the handler, so the
            // subscription outlives any outside reference to this module.
            eventAggregator.GetEvent<CallIEDCopierFromICFToICFEvent>().Subscribe(CopyIED, ThreadOption.UIThread, true);
        }

        private void CopyIED(object ied)
        {
            // The cast with as yields null when the payload is not an IED, and that null is passed
            // on to the view model.
            var IEDCopiado = ied as IED;
            var dialogo = new OpenFileDialog
            {
                DefaultExt = "ICF",
                Filter = Constants.DialgoFileFormats_ICF
            };

            var result = dialogo.ShowDialog();
            if (result == true)
            {
                try
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    ICFModel model;
                    using (ICFFileHandler icfHandler = new ICFFileHandler(dialogo.FileName, false))
                    {
                        // A file that fails validation ends the operation quietly, with no message
                        // shown.
                        if (!icfHandler.Validate())
                        {
                            Mouse.OverrideCursor = null;
                            return;
                        }
                        model = DataSource.GetExternalICFFromFile(icfHandler);
                    }

                    // The window gets only the file name, the text after the last backslash, so
                    // "C:\data\a.icf" becomes "a.icf".
                    var window = new IEDCopyFromICFToICF.Views.MainView(new IEDCopyFromICFToICF.ViewModels.MainViewModel(model, IEDCopiado, dialogo.FileName.Split('\\').Last()));
                    // The cursor is reset before ShowDialog, which blocks until the window closes.
                    Mouse.OverrideCursor = null;
                    window.ShowDialog();
                }
                catch (Exception)
                {
                    Mouse.OverrideCursor = null;
                    // Any exception from loading or building the window shows a translated failure
                    // message and clears the app status text.
                    Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("InsertionFailed"));
                    GenericAppStatusInfo.Instance.UpdateAppStatus(string.Empty);
                }
            }
        }

        public void Initialize() { }
    }
}
