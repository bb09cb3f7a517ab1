/*
 * A view model for one IED row in the export selection list. The constructor keeps only the IED's
 * stand-alone export formats. The SelectDestinationPath command expects SelectedFormat to be set
 * first. For a multi-file format it asks for a folder; for a single-file format it asks for a file
 * name. Either way, the result is stored in DestinationPath.
 */
using System;
using System.Collections.Generic;
using Microsoft.Practices.Unity;
using System.Windows.Input;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure.Wpf.Commands;
using Cymemex.Common.Infrastructure.ViewModel;
using Cymemex.Common.ICFDataManager.Operators;

namespace ConfigTool.ViewModels
{
    /// <summary>
    /// ViewModel con información de un IED para mostrar en la ventana de selección de IEDs
    /// para exportar
    /// </summary>
    public class ExportImportIEDInfoVW : ViewModelBase
    {
        /// <summary>
        /// Built lazily on the first read of SelectDestinationPath and reused on every later read.
        /// </summary>
        DelegateCommand selectDestinationPath;
       

        protected IED _ied;
        private bool _isChecked;
        private List<exportType> _exportFormats;
        private string _destinationPath;

        public exportType SelectedFormat { get; set; }

        /// <summary>
        /// Constructor de la clase
        /// </summary>
        /// <param name="ied">IED que queremos gestionar/mostrar</param>
        public ExportImportIEDInfoVW(IED ied)
        {
            this._ied = ied;
            _exportFormats = new List<exportType>();
            // Example: formats A (StandAlone "true", SingleFile true) and B (StandAlone "false")
            // leave only A in the list. The comparison is exact, so "True" is skipped.
            foreach (_Format fmt in ied.Header.SupportedExportFormats.Formats)
            {
                if (fmt.StandAlone == "true")
                    _exportFormats.Add(new exportType(fmt.Name, fmt.SingleFile));
            }
        }

        /// <summary>
        /// Nombre del IED asociado
        /// </summary>
        public virtual string IEDName
        {
            get { return DataOperators.GetIEDName_FromIED(_ied); }
        }

        /// <summary>
        /// Indica si el IED debe ser exportado.
        /// </summary>
        public bool IsChecked
        {

            get { return _isChecked; }
            set
            {

                // Raises the notification only on a real change, so setting the same value again
                // does not notify bound views.
                if (value != this._isChecked)
                {
                    this._isChecked = value;
                    this.OnPropertyChanged("IsChecked");
                }
            }
        }

        /// <summary>
        /// IED asociado
        /// </summary>
        public IED Ied
        {
            get { return _ied; }
        }

        public string DestinationPath
        {

            get
            {
                return _destinationPath;
            }
            set
            {
                // Unlike IsChecked, this setter always raises the notification, even when the
                // value is unchanged.
                _destinationPath = value;
                OnPropertyChanged("DestinationPath");
            }
        }

        public IEnumerable<exportType> ExportTypes
        {
            get { return _exportFormats; }
        }

        public ICommand SelectDestinationPath
        {
            get
            {
                return selectDestinationPath ?? (selectDestinationPath = new DelegateCommand(this.SelectDestination, this.CanSelectPath));
            }
        }
        /// <summary>
        /// Always returns true, so the command is always enabled, whatever the format or the
        /// checked state.
        /// </summary>
        private bool CanSelectPath()
        {
            return true;
        }
        private void SelectDestination()
        {
            // The format's singleFile flag picks the dialog: a folder browser when an export
            // writes several files, a save-file dialog when it writes one file.
            if (!SelectedFormat.singleFile)
            {
                System.Windows.Forms.FolderBrowserDialog _rutaAUsar = new System.Windows.Forms.FolderBrowserDialog();

                _rutaAUsar.ShowNewFolderButton = true;

                // The starting folder is chosen in this order: the current DestinationPath, then
                // the last folder chosen in any export, then the default config files folder.
                if (String.IsNullOrEmpty(DestinationPath))
                {
                    if (String.IsNullOrEmpty(Cymemex.Common.ResourceLibrary.GlobalVariables.LastSelectedExportFolder))
                    {
                        _rutaAUsar.SelectedPath = Cymemex.Common.ResourceLibrary.Constants.RutaConfigFiles;
                    }
                    else
                    {
                        _rutaAUsar.SelectedPath = Cymemex.Common.ResourceLibrary.GlobalVariables.LastSelectedExportFolder;

                    }
                }
                else
                {
                    _rutaAUsar.SelectedPath = DestinationPath;
                }
                _rutaAUsar.ShowNewFolderButton = true;

                System.Windows.Forms.DialogResult result = _rutaAUsar.ShowDialog();
                // Cancelling the dialog leaves both DestinationPath and the remembered folder
                // unchanged.
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    DestinationPath = _rutaAUsar.SelectedPath;
                    // The folder is kept globally so the next folder dialog opens here. Only the
                    // folder branch updates it; the file branch does not.
                    Cymemex.Common.ResourceLibrary.GlobalVariables.LastSelectedExportFolder = DestinationPath;
                }
            }
            else
            {
                string _selectedFullFilename= string.Empty;
                bool result=false;
                // The format name chooses the extension and filter passed to the save dialog. CMP
                // and CPT share the CPT settings. Any other name gets an empty extension and
                // filter.
                switch (SelectedFormat.format)
                {
                    case "CID":
                        result = Cymemex.Common.ResourceLibrary.CYMEMEXFileMngr.SaveAsDialog(ref _selectedFullFilename, Cymemex.Common.ResourceLibrary.Constants.DialogFileExt_CID, Cymemex.Common.ResourceLibrary.Constants.DialogFileFormats_CID, Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MenuItemSaveIn"), false);
                        break;
                    case "IID":
                        result = Cymemex.Common.ResourceLibrary.CYMEMEXFileMngr.SaveAsDialog(ref _selectedFullFilename, Cymemex.Common.ResourceLibrary.Constants.DialogFileExt_IID, Cymemex.Common.ResourceLibrary.Constants.DialogFileFormats_IID, Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MenuItemSaveIn"), false);
                        break;
                    case "CMP":
                    case "CPT":
                        result = Cymemex.Common.ResourceLibrary.CYMEMEXFileMngr.SaveAsDialog(ref _selectedFullFilename, Cymemex.Common.ResourceLibrary.Constants.CPTFileDotExtension, Cymemex.Common.ResourceLibrary.Constants.DialgoFileFormats_CPT, null, false);
                        break;
                    case "TCF":
                        result = Cymemex.Common.ResourceLibrary.CYMEMEXFileMngr.SaveAsDialog(ref _selectedFullFilename, Cymemex.Common.ResourceLibrary.Constants.DialogFileExt_TCF, Cymemex.Common.ResourceLibrary.Constants.DialogFileFormats_TCF, null, false);
                        break;
                    default:
                        result = Cymemex.Common.ResourceLibrary.CYMEMEXFileMngr.SaveAsDialog(ref _selectedFullFilename, "", "", null, false);
                        break;
                }
                // A false result keeps the previous DestinationPath, as a cancel does in the
                // folder branch.
                if (!result)
                    return;

                DestinationPath= _selectedFullFilename;
            }
        }

        /// <summary>
        /// Pairs an export format name with whether that format exports to a single file;
        /// SelectDestination reads both values.
        /// </summary>
        public class exportType
        {
            public string format { get; set; }

            public bool singleFile;
            public exportType(string formatName, bool exportToSingleFile)
            {
                format = formatName;
                singleFile = exportToSingleFile;
            }
        }
    }

}
