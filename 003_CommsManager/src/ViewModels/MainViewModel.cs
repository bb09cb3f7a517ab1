/*
 * Backs a view for choosing an IED and its model. The constructor fills a list from the loaded ICF
 * data, behind a placeholder entry. The model-selection command shows a family picker, reads the
 * picked IDF file and assigns its first IED's model type to SelectedModel. That setter then loads
 * the model's IDF file and swaps its first IED into the selected entry. MainVM holds the most
 * recently built instance.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Input;
using ConfigToolCommons;
using ConfigToolCommons.Views;
using Microsoft.Practices.ObjectBuilder2;
using Microsoft.Practices.Prism.Commands;
using Cymemex.Common.ICFDataManager;
using Cymemex.Common.ICFDataManager.Data_Loader;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure.UIHelpers;
using Cymemex.Common.Infrastructure.ViewModel;
using Cymemex.Common.ResourceLibrary;

namespace CommsManager.ViewModels
{
    class MainViewModel : ViewModelBase
    {
        public MainViewModel()
        {
            // Any code reading MainVM sees the most recently constructed instance, not necessarily
            // the one bound to a view.
            MainVM = this;
            // Index 0 holds a placeholder wrapping an empty IED, so real IEDs start at index 1.
            IEDList = new List<IEDViewModel>() { new IEDViewModel(new IED())};
            if (DataSource.ICF != null && DataSource.ICF.IEDs.Any())
            {
                DataSource.ICF.IEDs.ForEach(ied => IEDList.Add(new IEDViewModel(ied)));
                // When at least one IED was loaded, the first real one (index 1) is selected
                // instead of the placeholder.
                SelectedIED = IEDList[1];
            }
            else
            {
                SelectedIED = IEDList.FirstOrDefault();
            }          
        }
        public static MainViewModel MainVM { get; private set; }
        public List<IEDViewModel> IEDList { get; set; }
        
        private IEDViewModel _selectedIED;

        public IEDViewModel SelectedIED
        {
            get
            {
                return _selectedIED;
            }
            set
            {
                _selectedIED = value;
                // A Desc of "-" marks an IED whose model was swapped in by SelectedModel, and only
                // then is manual model choice enabled.
                IsManualModelEnabled = _selectedIED.Desc == "-";
                OnPropertyChanged("SelectedIED");
            }
        }
        private string selectedModel;

        public string SelectedModel
        {
            get
            {
                return selectedModel;
            }

            set
            {
                selectedModel = value;
                // The model name is turned into an IDF file path. If no file exists there, only
                // the name is stored and the selected IED stays as it was.
                var idfFile = ProfilesFunctions.GetIDFFile(value);
                if (File.Exists(idfFile))
                {
                    using (ICFFileHandler icfFileHandler = new ICFFileHandler(idfFile, true))
                    {
                        var externalIED = DataSource.GetExternalICFFromFile(icfFileHandler);
                        // The first IED of the loaded file replaces the selected entry's IED. Its
                        // Desc is set to "-" so the entry counts as model-based when it is
                        // selected again.
                        SelectedIED.Ied = externalIED.IEDs[0];
                        SelectedIED.Ied.Desc = "-";
                    }
                }
                OnPropertyChanged("SelectedModel");
            }
        }

        private bool isManualModelEnabled;
        public bool IsManualModelEnabled
        {
            get
            {
                return isManualModelEnabled;
            }

            set
            {
                isManualModelEnabled = value;
                OnPropertyChanged("IsManualModelEnabled");
            }
        }

        #region Commands
        public ICommand ModelSelectCommand
        {
            // A new command object is built on each read of the property.
            get { return new DelegateCommand(ModelSelect); }
        }

        protected void ModelSelect()
        {
            string idf = null;
            string fullFileNameAndPath = string.Empty;

            NewProjectNS selectedIED = null;
            // A null or false result is treated as no choice, and nothing else happens.
            bool? result = GlobalCommands.DisplayAndSelectIEDFamily(ref selectedIED, false);

            if (result.GetValueOrDefault())
            {
                // In this branch the path is IDFPath and the file name joined by plain
                // concatenation, so IDFPath must already end with a separator.
                if (!Constants.UseInstallableModelsMode)
                {
                    idf = selectedIED.IDF;
                    fullFileNameAndPath = selectedIED.IDFPath + idf;
                }
                else
                {
                    idf = selectedIED.IDF;
                    fullFileNameAndPath = selectedIED.IDFFullFileNameAndPath;
                }

                // The wait cursor stays until the file is read and the SelectedModel setter has
                // finished its own load.
                using (new OverrideCursor(Cursors.Wait))
                {
                    if (File.Exists(fullFileNameAndPath))
                    {
                        ICFModel icfFree = null;
                        using (ICFFileHandler icfFileHandlerIDF = new ICFFileHandler(fullFileNameAndPath))
                        {
                            icfFree = DataSource.GetExternalICFFromFile(icfFileHandlerIDF);
                        }

                        // Only the model type of the first IED is passed on. The setter then
                        // resolves and loads its own IDF file from that name.
                        SelectedModel = icfFree?.IEDs[0].ModelType;

                       
                    }
                }
            }
        }
        #endregion
    }
}
