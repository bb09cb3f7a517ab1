/*
 * Binds Open to the shell window; Execute first lets the user save the open configuration, then
 * asks for a file and opens it.
 */
using System.Windows.Input;
using Microsoft.Win32;
using ConfigToolCommons.Functions;
using Cymemex.Common.Infrastructure.Interfaces;
using Cymemex.Common.ResourceLibrary;

namespace ConfigTool.CommanControllers
{
    /// <summary>
    /// Open (Ctrl+O): the same as File > Open, a configuration or an IEC 61850 file chosen by the user.
    /// </summary>
    public class OpenCommandController : CommandController
    {
        /// <summary>
        /// With no MenuItem override, Run only adds the command binding.
        /// </summary>
        public OpenCommandController(IShell shell) : base(shell)
        {
        }

        protected override RoutedCommand Command
        {
            get { return ApplicationCommands.Open; }
        }

        protected override void Execute(object parameter)
        {
            // A cancel, or a chosen save that failed, keeps the open configuration and shows no
            // dialog.
            if (!ConfigurationMayBeReplaced())
            {
                return;
            }
            // FilterIndex is one-based, so the first filter of OpenFileFormats is preselected.
            OpenFileDialog openFileDialog = new OpenFileDialog { Filter = Constants.OpenFileFormats, FilterIndex = 1, Multiselect = false };
            if (openFileDialog.ShowDialog() == true)
            {
                SolutionFunctions.OpenConf(openFileDialog.FileName);
            }
        }
    }
}
