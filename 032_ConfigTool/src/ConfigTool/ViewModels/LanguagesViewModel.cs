/*
 * Holds one language's code and name, copied from a LanguageInfo when it is built, and a selection
 * flag that raises its change notice only when the value actually changes.
 */
using Cymemex.Common.Infrastructure.ViewModel;
using Cymemex.Common.ResourceLibrary.Translation;

namespace ConfigTool.ViewModels
{
    /// <summary>
    /// One language of the Options > Language menu; IsSelected is its check mark.
    /// </summary>
    public class LanguagesViewModel : ViewModelBase
    {
        private bool isSelected;

        public LanguagesViewModel(LanguageInfo language)
        {
            languageCode = language.languageCode;
            languageName = language.languageName;
        }

        public string languageCode { get; private set; }

        public string languageName { get; private set; }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                // Setting the same value again raises no notice, so bindings are not refreshed for
                // nothing.
                if (isSelected != value)
                {
                    isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }
    }
}
