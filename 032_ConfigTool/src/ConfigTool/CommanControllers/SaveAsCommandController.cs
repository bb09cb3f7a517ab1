using System.IO;
using System.Windows.Controls;
using System.Windows.Input;
using ConfigToolCommons;
using Cymemex.Common.ICFDataManager.Data_Loader;
using Cymemex.Common.Infrastructure.Interfaces;
using Cymemex.Common.ResourceLibrary;

namespace ConfigTool.CommanControllers
{
    /// <summary>
    /// File > Save as: the configuration goes to the ICF file the user names, which becomes its file.
    /// </summary>
    public class SaveAsCommandController : CommandController
    {
        public SaveAsCommandController(IShell shell) : base(shell)
        {
        }

        protected override RoutedCommand Command
        {
            get { return ApplicationCommands.SaveAs; }
        }

        protected override MenuItem MenuItem
        {
            get { return Shell.StandardMenuBar.MenuItemSaveAs; }
        }

        protected override bool CanExecute(object parameter)
        {
            return GlobalCommands.IsThereAnyConfigurationOpened();
        }

        protected override void Execute(object parameter)
        {
            string fileName = AskICFFileName();
            if (fileName != null)
            {
                GlobalCommands.SaveICFFileCompressedAsCommand(fileName, true, true);
            }
        }

        /// <summary>
        /// The ICF file to save to, offered under the name of the configuration's file; null when the user cancels.
        /// </summary>
        internal static string AskICFFileName()
        {
            string fileName = string.IsNullOrEmpty(ICF_Data.props.ProjectFileName) ? string.Empty : Path.ChangeExtension(ICF_Data.props.ProjectFileName, Constants.ICFFileDotExtension);
            return CYMEMEXFileMngr.SaveAsDialog(ref fileName, Constants.ICFFileDotExtension, Constants.DialgoFileFormats_ICF) ? fileName : null;
        }
    }
}
