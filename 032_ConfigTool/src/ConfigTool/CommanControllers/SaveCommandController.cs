using System.Windows.Input;
using ConfigToolCommons;
using Cymemex.Common.ICFDataManager.Data_Loader;
using Cymemex.Common.Infrastructure.Interfaces;
using Cymemex.Common.ResourceLibrary;

namespace ConfigTool.CommanControllers
{
    /// <summary>
    /// File > Save (Ctrl+S): the configuration goes back to its ICF file; one read from another kind of file (or not
    /// read from a file) asks for its ICF file first.
    /// </summary>
    public class SaveCommandController : CommandController
    {
        public SaveCommandController(IShell shell) : base(shell)
        {
        }

        protected override RoutedCommand Command
        {
            get { return ApplicationCommands.Save; }
        }

        protected override bool CanExecute(object parameter)
        {
            return GlobalCommands.IsThereAnyConfigurationOpened();
        }

        protected override void Execute(object parameter)
        {
            string fileName = ICF_Data.props.ProjectFileName;
            if (string.IsNullOrEmpty(fileName) || CheckFile.GetTypeFromFileName(fileName) != Constants.fileType.ICF)
            {
                fileName = SaveAsCommandController.AskICFFileName();
                if (fileName == null)
                {
                    return;
                }
            }
            GlobalCommands.SaveICFFileCompressedAsCommand(fileName, true, true);
        }
    }
}
