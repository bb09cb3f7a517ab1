using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using CYMEMEX.ConfigTool.CFPImporter;
using Cymemex.Common.Infrastructure.Interfaces;
using Cymemex.Common.ResourceLibrary;

namespace ConfigTool.CommanControllers
{
    /// <summary>
    /// File > Import > CFP: a CPT file (a model's CFP with the name of its profile) chosen by the user, through the
    /// CFPImporter module.
    /// </summary>
    public class ImportCFPCommandController : CommandController
    {
        public static readonly RoutedUICommand ImportCFP = new RoutedUICommand("Import CFP", "ImportCFP", typeof(ImportCFPCommandController));

        public ImportCFPCommandController(IShell shell) : base(shell)
        {
        }

        protected override RoutedCommand Command
        {
            get { return ImportCFP; }
        }

        protected override MenuItem MenuItem
        {
            get { return Shell.StandardMenuBar.MenuImportCFP; }
        }

        /// <summary>The importer is there once its module has started.</summary>
        protected override bool CanExecute(object parameter)
        {
            return ImportCFPclass.CFPImporter != null;
        }

        protected override void Execute(object parameter)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog { Filter = Constants.DialgoFileFormats_CPT, Multiselect = false };
            if (openFileDialog.ShowDialog() == true)
            {
                ImportCFPclass.CFPImporter.ImportCPT(openFileDialog.FileName);
            }
        }
    }
}
