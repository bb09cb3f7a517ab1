using System;
using System.Runtime.InteropServices;

namespace ConfigToolCommons
{
    /// <summary>
    /// Only for TextsUsedInApplication, a file of 005 compiled here: 005's public GlobalCommands
    /// can't be reached from this assembly, and, being internal, this one is seen by no other.
    /// </summary>
    internal static class GlobalCommands
    {
        [DllImport("user32.dll")]
        internal static extern bool EnableWindow(IntPtr hWnd, bool bEnable);
    }
}
