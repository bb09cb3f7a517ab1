/*
 * Stores one config file path in a static field that ConfigFile reads and overwrites, shared by
 * all callers.
 */
namespace Cymemex.Common.ResourceLibrary
{
    public static class ContentXMLInfo
    {
        private static string _configFile = "";
        public static string ConfigFile
        {
            get
            {
                return _configFile;
            }
            set
            {
                _configFile = value;
            }
        }

    }
}
