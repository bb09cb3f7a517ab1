using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using ConfigTool.Models;
using Cymemex.Common.ICFDataManager.Data_Loader;
using Cymemex.Common.Infrastructure.ViewModel;
using Cymemex.Common.ResourceLibrary.Translation;

namespace ConfigTool.ViewModels
{
    /// <summary>
    /// The shell's data: its title, the name of the open configuration, and for the menu the languages found (their
    /// list follows the language folder when it is read again).
    /// </summary>
    public class ShellViewModel : ViewModelBase
    {
        private string shellTitle;
        private ObservableCollection<LanguagesViewModel> languages;

        public ShellViewModel()
        {
            Model = new ShellModel((int)SystemParameters.WorkArea.Width, (int)SystemParameters.WorkArea.Height);
            UpdateLanguages();
            Model.Languages().CollectionChanged += (sender, e) => UpdateLanguages();
        }

        public ShellModel Model { get; private set; }

        public string ShellTitle
        {
            get { return shellTitle; }
            set
            {
                shellTitle = value;
                OnPropertyChanged("ShellTitle");
            }
        }

        /// <summary>The file name of the open configuration; empty while it has none.</summary>
        public string ProjectName
        {
            get { return string.IsNullOrEmpty(ICF_Data.props.ProjectFileName) ? string.Empty : Path.GetFileName(ICF_Data.props.ProjectFileName); }
        }

        public ObservableCollection<LanguagesViewModel> Languages
        {
            get { return languages; }
        }

        private void UpdateLanguages()
        {
            languages = new ObservableCollection<LanguagesViewModel>(Model.Languages().Select(language => new LanguagesViewModel(language)));
            OnPropertyChanged("Languages");
        }
    }
}
