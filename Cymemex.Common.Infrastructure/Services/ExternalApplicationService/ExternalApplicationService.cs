using System.Diagnostics;
using System.IO;

namespace Cymemex.Common.Infrastructure.Services.ExternalApplicationService
{
    /// <summary>
    /// Runs the external tools (the settings editor, the command-line converter) to completion.
    /// </summary>
    public static class ExternalApplicationService
    {
        /// <summary>
        /// Starts <paramref name="exePath"/> with <paramref name="arguments"/> in its own folder and
        /// waits until it exits, so the files it writes can be read as soon as this returns.
        /// </summary>
        public static void LaunchExternalExe(string exePath, string arguments)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(exePath, arguments)
            {
                UseShellExecute = false,
                WorkingDirectory = Path.GetDirectoryName(Path.GetFullPath(exePath))
            };
            using (Process process = Process.Start(startInfo))
            {
                process.WaitForExit();
            }
        }
    }
}
