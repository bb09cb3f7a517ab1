using Cymemex.Common.ResourceLibrary.Varios;

namespace Cymemex.Common.ResourceLibrary.Translation
{
    /// <summary>
    /// Holds the texts of the language in use for the whole application. The shell sets
    /// LanguageDefn after loading a language file; every binding made by
    /// UITextLookupConverter.CreateBinding listens to it, so the shown texts follow the change.
    /// </summary>
    public class CommonViewModel : ModelBase
    {
        private static readonly CommonViewModel current = new CommonViewModel();

        public static CommonViewModel Current
        {
            get { return current; }
        }

        private UILanguageDefn _languageDefn;

        public UILanguageDefn LanguageDefn
        {
            get { return _languageDefn; }
            set
            {
                _languageDefn = value;
                OnPropertyChanged("LanguageDefn");
            }
        }
    }
}
