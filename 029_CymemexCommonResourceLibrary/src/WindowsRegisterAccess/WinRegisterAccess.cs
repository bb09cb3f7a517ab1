using Microsoft.Win32;

namespace Cymemex.Common.ResourceLibrary.WindowsRegisterAccess
{
    public static class WinRegisterAccess
    {
        /// <summary>
        /// The value valueName of the key keyPath under root (e.g. Registry.LocalMachine), as text;
        /// null when the key or the value is missing.
        /// </summary>
        public static string Read(string valueName, RegistryKey root, string keyPath)
        {
            using (RegistryKey key = root.OpenSubKey(keyPath))
            {
                object value = key == null ? null : key.GetValue(valueName);
                return value == null ? null : value.ToString();
            }
        }
    }
}
