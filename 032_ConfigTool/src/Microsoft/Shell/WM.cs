namespace Microsoft.Shell
{
    /// <summary>
    /// The Windows messages (WM_*) that a NativeMethods.MessageHandler receives, by their Win32 values.
    /// </summary>
    internal enum WM
    {
    }
}
