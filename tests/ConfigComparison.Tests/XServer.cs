using System;
using System.Diagnostics;

namespace ConfigComparison.Tests
{
    /// <summary>
    /// Windows Forms controls need an X server under Mono: where none is named by DISPLAY, a virtual
    /// one (Xvfb) is started for the tests and stopped after them.
    /// </summary>
    public sealed class XServer : IDisposable
    {
        private readonly Process xvfb;

        public XServer()
        {
            if (Environment.OSVersion.Platform != PlatformID.Unix || !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
            {
                return;
            }
            // -displayfd 1 makes Xvfb choose a free display and print its number once it is ready.
            xvfb = Process.Start(new ProcessStartInfo("Xvfb", "-displayfd 1 -nolisten tcp")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            string display = xvfb.StandardOutput.ReadLine();
            Environment.SetEnvironmentVariable("DISPLAY", ":" + display.Trim());
        }

        public void Dispose()
        {
            if (xvfb != null && !xvfb.HasExited)
            {
                xvfb.Kill();
            }
        }
    }
}
