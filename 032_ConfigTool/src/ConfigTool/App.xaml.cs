using System;
using System.Windows;
using Cymemex.Common.CentralError;
using Cymemex.Common.ResourceLibrary;

namespace ConfigTool
{
    /// <summary>
    /// The program's start. Without arguments it shows the shell; with arguments it runs one command of the command line
    /// (CLIMode) in the console it was started from and ends with the command's code as exit code.
    /// </summary>
    public partial class App : Application
    {
        private static readonly object cliModeEndLock = new object();
        private static bool cliModeEnded;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            GlobalVariables.SetAppDispatcher();
            GlobalVariables.CLIMode = e.Args.Length > 0;
            if (GlobalVariables.CLIMode)
            {
                ConsoleModeFuntions.AttachConsole(ConsoleModeFuntions.ATTACH_PARENT_PROCESS);
                ConsoleModeFuntions.SetConsoleOutputAndDisableEditMode();
                // The run's own folder (its log, its temporary files) is named after -app, so it is known before
                // anything writes there.
                GlobalVariables.AppId = GetArgumentValue(e.Args, "-app");
            }

            Bootstrapper bootstrapper = new Bootstrapper();
            bootstrapper.Run();

            if (!GlobalVariables.CLIMode)
            {
                MainWindow = bootstrapper.shell;
                MainWindow.Show();
                GlobalVariables.SetAppWindowHandler();
                return;
            }

            // A command that goes on after ProcessCLIMode returns (a transfer, a TCF build) ends through FinCLIModeEvent.
            CLIMode cliMode = new CLIMode();
            if (!cliMode.ProcessCLIMode(e.Args))
            {
                FinalizeCLIMode(cliMode.cliReturnErrorCode);
            }
        }

        /// <summary>
        /// Ends a command-line run with code (an int) as exit code: the run's log is appended to the shared log that
        /// GETICTLOGFILE hands out, the console gets its output and mode back, and the application shuts down. It is
        /// subscribed to FinCLIModeEvent, so it may come from any thread, and more than once when a failing step and the
        /// command both report the end: the first call ends the run.
        /// </summary>
        public static void FinalizeCLIMode(object code)
        {
            lock (cliModeEndLock)
            {
                if (cliModeEnded)
                {
                    return;
                }
                cliModeEnded = true;
            }

            int exitCode = Convert.ToInt32(code);
            CentralConsoleAndErrorManager.AddErrorsFromFile(GlobalVariables.LogErrorCLIMode, GlobalVariables.LogErrorCLIModeFinal);
            ConsoleModeFuntions.SetConsoleStandarOutput();
            ConsoleModeFuntions.Console_initial_mode();
            Current.Dispatcher.Invoke(new Action(() => Current.Shutdown(exitCode)));
        }

        /// <summary>
        /// The value after the switch (any case), or null when the switch is missing or followed by another switch.
        /// </summary>
        private static string GetArgumentValue(string[] args, string argumentSwitch)
        {
            int index = Array.FindIndex(args, a => a.Trim().Equals(argumentSwitch, StringComparison.OrdinalIgnoreCase));
            if (index >= 0 && index + 1 < args.Length && !args[index + 1].StartsWith("-"))
            {
                return args[index + 1];
            }
            return null;
        }
    }
}
