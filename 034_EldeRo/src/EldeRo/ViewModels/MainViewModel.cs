/*
 * Builds a folder tree of IEDs grouped into five naming levels, shows its nested subfolders as
 * tabs with the root tab placed first, and gathers report data for the selected last-level
 * folders. Property changes on each non-root tab flow into TabPropertyChanged, which moves
 * SelectedTab when a tab is shown or hidden and hides a tab whose folder is fully unchecked.
 * GenerateReports first saves IHF data for the visible tabs and then rebuilds ReportData. Its
 * command is enabled only when a destination folder is set and at least one top-level subfolder is
 * not fully unchecked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.Infrastructure.Wpf.Commands;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.Infrastructure.ViewModel;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using System.Windows.Forms;

namespace EldeRo.ViewModels
{
    /// <summary>
    /// Main class, root class
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        private const string ManufacturerIdPath = "%$.Header.Info.IEDInfo.TechnicalData.Identification.Manufacturer%";
        internal const string IHFStructureFileName = "LiteratureLibrary.ihf";

        private readonly string userFolderPath = GlobalVariables.LocalAppDataFolder + @"ReportOptions\";
        
        internal MainViewModel()
        {
            // Each delegate names one folder level for an IED, from the top down: the constant
            // "Root", the IED type, the manufacturer value read from the attribute at
            // ManufacturerIdPath, the model family and the description.
            List<FolderNameDelegate> levelsDelegates = new List<FolderNameDelegate>()
                {
                                    x => "Root",
                                    x => x.IEDType,
                                    x => ((Attrib) DataOperators.GetReferencedElement(ManufacturerIdPath, x, false, true))._value,
                                    x => x.ModelFamily,
                                    x => x.Desc
                                };

            RootFolder = new FolderViewModelBase(levelsDelegates, DataSource.ICF.IEDs, Constants.ModelsDatabaseFolder, userFolderPath, null);

            // The handlers are attached before the root is inserted, so the root tab never raises
            // TabPropertyChanged.
            Tabs = RootFolder.Subfolders.GetChildren(f => f.Subfolders, true).ToList();

            foreach (var tab in Tabs)
            {
                tab.PropertyChanged += TabPropertyChanged;
            }

            // Inserting the root at index 0 gives the leftward search below a tab it always stops
            // at.
            Tabs.Insert(0, RootFolder);
        }

        private void TabPropertyChanged(Object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var tab = sender as FolderViewModelBase;
            if (tab == null) return;

            //Primera parte: Desactivación de un Tab

            if (e.PropertyName == "TabVisible")
            {
                //Activar el Tab si en ha sido si marcado
                if (tab.TabVisible)
                {
                    SelectedTab = tab;
                }

                //Seleccionar el Tab que hay a su izquierda si el que se ha 'des tabuleado' era el elegido
                if (SelectedTab == tab && !tab.TabVisible)
                {
                    // The search walks left to the nearest visible tab, or stops at index 0, the
                    // root, whatever its visibility. For example, with tabs [root, a (hidden), b],
                    // hiding selected b checks index 1, which is hidden, then stops at index 0 and
                    // selects the root.
                    int tabIndex = Tabs.IndexOf(tab);

                    while (tabIndex != 0)
                    {
                        tabIndex--;
                        if (Tabs[tabIndex].TabVisible) break;
                    }

                    SelectedTab = Tabs[tabIndex];
                }
            }

            //Segunda parte: eliminación de un Tab

            if (e.PropertyName == "IsSelected")
            {
                // Only a fully unchecked folder (false) hides its tab. A partly checked folder
                // (null) keeps its tab visible.
                if (tab.IsSelected == false)
                {
                    tab.TabVisible = false;
                }
            }
        }

        public FolderViewModelBase RootFolder { get; private set; }

        public List<FolderViewModelBase> Tabs { get; private set; }

        private string _destinationFolder;
        public string DestinationFolder
        {
            get { return _destinationFolder; }
            set
            {
                _destinationFolder = value;
                OnPropertyChanged("DestinationFolder");
            }
        }

        public IList<Tuple<string, IED, IHFData>> ReportData { get; private set; }

        private FolderViewModelBase _selectedTab;
        public FolderViewModelBase SelectedTab
        {
            get { return _selectedTab; }
            set
            {
                _selectedTab = value;
                OnPropertyChanged("SelectedTab");
            }
        }

        #region Commands

        /// <summary>
        /// used to select the reports pdf destination folder
        /// </summary>
        private DelegateCommand _selectDestinationFolderCommand;
        public ICommand SelectDestinationFolderCommand
        {
            get
            {
                return _selectDestinationFolderCommand ?? (_selectDestinationFolderCommand = new DelegateCommand(SelectDestinationFolder));
            }
        }

        /// <summary>
        /// Used for gererate the reports for all the selected relays
        /// </summary>
        private DelegateCommand _generateReportsCommand;
        public ICommand GenerateReportsCommand
        {
            get
            {
                return _generateReportsCommand ?? (_generateReportsCommand = new DelegateCommand(GenerateReports, CanGenerateReports));
            }
        }

        private void GenerateReports()
        {
            // Saving runs before any folder's used IHF data is read in the loop below.
            Tabs.Where(tab => tab.TabVisible).ForEach(folder => folder.SaveIHFData());

            ReportData = new List<Tuple<string, IED, IHFData>>();

            // Folders that are checked or partly checked (true or null) are reported. Single
            // requires each of them to hold exactly one IED, and it throws otherwise.
            foreach (var folder in RootFolder.GetLastLevelFolders().Where(s => s.IsSelected != false))
            {
                var data = new Tuple<string, IED, IHFData>(folder.Name, folder.IEDs.Single(), folder.GetUsedIHFData());
                ReportData.Add(data);
            }
        }

        private bool CanGenerateReports()
        {
            // This uses the same rule as the report loop: a top-level subfolder counts unless it
            // is fully unchecked.
            return (!string.IsNullOrEmpty(DestinationFolder) && RootFolder.Subfolders.Any(s => s.IsSelected != false));
        }

        private void SelectDestinationFolder()
        {
            var folderBrowserDialog = new FolderBrowserDialog()
            {
                SelectedPath = DestinationFolder
            };

            // The path is kept only when the dialog returns OK. On cancel, DestinationFolder keeps
            // its previous value.
            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                DestinationFolder = folderBrowserDialog.SelectedPath;
            }
        }
        #endregion
    }
}
