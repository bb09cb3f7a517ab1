/*
 * Builds the dialog's data from the loaded ICF model: one IEDVM per IED, plus a project-wide
 * ALLICF entry when there are two or more IEDs. It also sets a default destination folder and base
 * file name. When the project already has a saved path that is not a CID or CPT file, the folder
 * and name come from that path. Otherwise the name comes from the header's ConfigInfo/configName
 * attribute and the folder from Constants.RutaConfigFiles. If DataSource.ICF is null, IEDList and
 * ConfigFiles stay null. The view model also offers a folder picker and a generate command that is
 * enabled once any IED file has a name.
 */
using IEDFeatures.ViewModels;
using Microsoft.Win32;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Cymemex.Common.Infrastructure.Wpf.Commands;
using Cymemex.Common.ICFDataManager.Data_Loader;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.CentralError;

using System.Windows.Forms;
using Cymemex.Common.Infrastructure.ViewModel;

namespace SaveConfigFiles.ViewModels
{
    public class MainViewModel : ViewModelBase
    {
        #region Constructor
        public MainViewModel()
        {
            string fileName = string.Empty;
            string filePath = string.Empty;
            string fileExt = string.Empty;
            // Stays true unless the saved project path supplies both the name and the folder.
            bool forcefileName = true;

            ICFModel icfModel = DataSource.ICF;
            if (icfModel != null)
            {
                IEDList = new ObservableCollection<IEDVM>(icfModel.IEDs.Select(ied => new IEDVM(ied)));
                ConfigFiles = new ObservableCollection<ConfigFilesVM>();

                //Inicializa el fileName del FileName del File Path
                //Querrá decir que el ICF ya tiene un PATH asociado definido. No debe aparecer en el Browser una nueva ruta y la conservamos para guardar los ficheros
                if (ICF_Data.props.ProjectFileName !=null && !string.IsNullOrEmpty(ICF_Data.props.ProjectFileName))
                {
                    // A saved project path means the ICF was already stored somewhere, so its
                    // folder and base name are reused instead of defaults.
                    filePath = ICF_Data.props.ProjectFileName;
                    switch (CheckFile.GetTypeFromFileName(filePath))
                    {
                        // A CID or CPT project path supplies nothing, so the configName default
                        // below applies.
                        case Constants.fileType.CIDFile:
                        case Constants.fileType.CPTFile:
                            break;
                        default:
                            // Only the base name is kept from the file name; the folder part
                            // becomes the destination.
                            CYMEMEX_Path.SplitExtensionFromFilename(CYMEMEX_Path.ExtractFilenameFromFullPath(filePath), ref fileName, ref fileExt);
                            DestinationPath = CYMEMEX_Path.ExtractPathFromFullPath(filePath);

                            forcefileName = false;
                            break;
                    }

                }

                //Incluimos un fichero de multiple descarga para proyecto, si hay sólo un equipo, el fichero de descarga es único de cada producto
                if (forcefileName)
                {
                    // Single throws unless there is exactly one ConfigInfo group and exactly one
                    // attribute with Id "configName" in it.
                    fileName = DataSource.ICF.Header.Info.getAllChildren.OfType<Group>().Single(grp => grp.Name == "ConfigInfo").getAllChildren.OfType<Attrib>().Single(at=> at.Id != null && at.Id == "configName").Value.ToString() ?? string.Empty;
                    DestinationPath = Constants.RutaConfigFiles;
                }

                // The project-wide entry takes the base name computed above; a single IED gets no
                // such entry.
                if (IEDList.Count() > 1)
                {
                    ConfigFiles.Add(new ConfigFilesVM(Consts.ALLICF, fileName));
                }
            }



        }
        #endregion

        #region Properties
        private string _destinationPath;
        public string DestinationPath
        {
            get
            {
                return _destinationPath;
            }
            set
            {
                // Raises the change notice on every assignment, even when the value is the same.
                _destinationPath = value;
                OnPropertyChanged("DestinationPath");
            }
        }

        public bool hasMultipleIED
        {
            get
            {
                return (IEDList.Count() > 1);
            }
        }

        public ObservableCollection<ConfigFilesVM> ConfigFiles { get; set; }

        private ICommand _directorySelectCommand;
        public ICommand DirectorySelectCommand
        {
            get
            {
                if (_directorySelectCommand == null)
                    _directorySelectCommand = new DelegateCommand(DirectorySelect);
                return _directorySelectCommand;
            }
        }

        protected void DirectorySelect()
        {
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            // Opens a folder picker rooted at the desktop with the current destination selected;
            // cancelling leaves DestinationPath unchanged.
            fbd.Description = "Seleccion de ruta para guardar ";
            fbd.RootFolder = Environment.SpecialFolder.Desktop;
            fbd.SelectedPath = DestinationPath;

            if (fbd.ShowDialog() == DialogResult.OK)
            {
                DestinationPath = fbd.SelectedPath;
            }

        }

        public ObservableCollection<IEDVM> IEDList { get; set; }

        private ICommand _generateReportsCommand;
        /// <summary>
        /// Define un comando para generar los ficheros de configuración
        /// </summary>
        public ICommand GenerateReportsCommand
        {
            get
            {
                if (_generateReportsCommand == null)
                    _generateReportsCommand = new DelegateCommand(GenerateReports, CanGenerateReports);
                return _generateReportsCommand;
            }
        }
        private void GenerateReports()
        {

        }

        private bool CanGenerateReports()
        {
            // True as soon as any per-IED entry has a name. Example: two IEDs with all names blank
            // gives false, and one named CID gives true. The project-wide ALLICF entry in
            // ConfigFiles is not checked.
            return !IEDList.All(at => at.ConfigFiles.All(at1 => string.IsNullOrEmpty(at1.FileName)));
        }
        #endregion
    }
}
