using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.Infrastructure.ViewModel;
using Cymemex.Common.Infrastructure.Wpf.Commands;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;

namespace ConfigTool.ViewModels
{
    /// <summary>
    /// The export window's data: the IEDs of the open configuration that the allowed types admit (onlyExportation: those
    /// with a format that exports on its own), each with its format and destination; Export asks for the export of every
    /// IED checked that has both (ExportIEDEvent).
    /// </summary>
    public class ExportImportVM : ViewModelBase
    {
        private readonly bool isExport;
        private DelegateCommand exportCommand;

        public ExportImportVM(bool isExport, Constants.allowedIedTypes allowedIedTypes)
        {
            this.isExport = isExport;
            IEDs = new ObservableCollection<ExportImportIEDInfoVW>();
            if (DataSource.ICF == null)
            {
                return;
            }
            foreach (IED ied in DataSource.ICF.IEDs.Where(ied => ied.Header?.SupportedExportFormats?.Formats != null))
            {
                ExportImportIEDInfoVW iedInfo = new ExportImportIEDInfoVW(ied);
                if (allowedIedTypes == Constants.allowedIedTypes.onlyExportation && !iedInfo.ExportTypes.Any())
                {
                    continue;
                }
                iedInfo.SelectedFormat = iedInfo.ExportTypes.FirstOrDefault();
                iedInfo.PropertyChanged += (sender, e) => { if (e.PropertyName == "IsChecked") OnPropertyChanged("AllSelected"); };
                IEDs.Add(iedInfo);
            }
        }

        public string Title
        {
            get { return UITextLookupConverter.Traduccion(isExport ? "Export" : "Import"); }
        }

        public ObservableCollection<ExportImportIEDInfoVW> IEDs { get; private set; }

        /// <summary>
        /// True while every IED is checked, so it follows the IEDs' boxes; setting it checks or unchecks every IED.
        /// </summary>
        public bool AllSelected
        {
            get { return IEDs.Any() && IEDs.All(i => i.IsChecked); }
            set
            {
                foreach (ExportImportIEDInfoVW iedInfo in IEDs)
                {
                    iedInfo.IsChecked = value;
                }
                OnPropertyChanged("AllSelected");
            }
        }

        public ICommand ExportCommand
        {
            get { return exportCommand ?? (exportCommand = new DelegateCommand(Export)); }
        }

        private void Export()
        {
            IEventAggregator eventAggregator = UnitySingleton.Container.Resolve<IEventAggregator>();
            foreach (ExportImportIEDInfoVW iedInfo in IEDs.Where(i => i.IsChecked && i.SelectedFormat != null && !string.IsNullOrEmpty(i.DestinationPath)))
            {
                eventAggregator.GetEvent<ExportIEDEvent>().Publish(new ExportInfo
                {
                    UnIED = iedInfo.Ied,
                    RutaDest = iedInfo.DestinationPath,
                    FormatoExport = iedInfo.SelectedFormat.format
                });
            }
            // The window set the wait cursor when it closed.
            System.Windows.Input.Mouse.OverrideCursor = null;
        }
    }
}
