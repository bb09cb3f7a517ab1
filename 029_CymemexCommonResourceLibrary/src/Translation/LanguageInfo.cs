using System.Runtime.InteropServices;

namespace Cymemex.Common.ResourceLibrary.Translation
{
    /// <summary>
    /// This structure stores information about every language supported by 
    /// ZPlus Suite.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct LanguageInfo
    {
        /// <summary>
        /// "Spanish", "English", "Deutsch", etc.
        /// </summary>
        public string languageName;
        /// <summary>
        /// "Esp", "Eng", "Den", etc.
        /// </summary>
        public string languageCode;
        /// <summary>
        /// "Esp.gif", "Eng.gif", "Den.gif", etc.
        /// </summary>
        public string languageIcon;
        /// <summary>
        /// "000_Es", "000 En", "000_De", etc.
        /// </summary>
        public string zplusLanguageCode;
        /// <summary>
        /// If the language is a variation from a base language, speficies that base language.
        /// Used for recursive translation search in ZPlus.
        /// </summary>
        public string baseLanguageCode;
    }

}
