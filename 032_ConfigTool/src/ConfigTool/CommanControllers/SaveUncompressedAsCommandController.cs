/*
 * Saves the open configuration without compression: the name comes from the Save as dialog,
 * checksums are set up, the model is written as XML, and the HMI's temporary images are copied
 * beside it. The result, success or failure, goes to the console and to a message box.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ConfigToolCommons;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure.Interfaces;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;

namespace ConfigTool.CommanControllers
{
    /// <summary>
    /// File > Save as uncompressed: the configuration as a plain ICF, its XML in the file the user names and the images
    /// of its HMI in the "images" folder beside it, where the ICF loader looks for them. The configuration keeps its
    /// own file.
    /// </summary>
    public class SaveUncompressedAsCommandController : CommandController
    {
        public static readonly RoutedUICommand SaveUncompressedAs = new RoutedUICommand("Save as uncompressed", "SaveUncompressedAs", typeof(SaveUncompressedAsCommandController));

        public SaveUncompressedAsCommandController(IShell shell) : base(shell)
        {
        }

        protected override RoutedCommand Command
        {
            get { return SaveUncompressedAs; }
        }

        protected override MenuItem MenuItem
        {
            get { return Shell.StandardMenuBar.MenuUnCompItemSaveAs; }
        }

        /// <summary>
        /// Disabled while no configuration is open.
        /// </summary>
        protected override bool CanExecute(object parameter)
        {
            return GlobalCommands.IsThereAnyConfigurationOpened();
        }

        protected override void Execute(object parameter)
        {
            // The same dialog as Save as, offering the configuration's file name with the ICF
            // extension; null means the user cancelled.
            string fileName = SaveAsCommandController.AskICFFileName();
            if (fileName == null)
            {
                return;
            }
            bool saved = SaveUncompressedICF(DataSource.ICF, fileName);
            // The translated result text is followed by the path, for example
            // "FileSavedSuccessfully" then the file name.
            string message = UITextLookupConverter.Traduccion(saved ? "FileSavedSuccessfully" : "FileSaveFAILED") + " " + fileName;
            CentralConsoleAndErrorManager.ToConsoleTimeStamp(message);
            Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, message, "", MessageBoxButton.OK, saved ? MessageBoxImage.Asterisk : MessageBoxImage.Exclamation);
        }

        private static bool SaveUncompressedICF(ICFModel icf, string fileName)
        {
            try
            {
                // Checksums are set up before writing, so the XML carries the current ones.
                Checksum.SetupAllCheksums(icf);
                // An existing file is overwritten, and UTF8Encoding(false) writes no byte order
                // mark.
                using (StreamWriter writer = new StreamWriter(fileName, false, new UTF8Encoding(false)))
                {
                    DataSource.SaveICFNode(writer, icf);
                }
                // GetFullPath resolves a relative name against the current folder, so the images
                // land beside the file actually written.
                string imagesFolder = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(fileName)), "images");
                // CreateDirectory leaves an existing folder as it is.
                Directory.CreateDirectory(imagesFolder);
                // Copies the temporary images folder's content into images.
                CYMEMEXFileMngr.CopyDirectoryContent2Directory(GlobalVariables.IToolTempImagesFolderPath, imagesFolder);
                return true;
            }
            catch (Exception e)
            {
                // Any exception, from writing or from copying, is reported as a developer error
                // with the file name. The XML may already be on disk when only the copy fails.
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("SaveUncompressedAs - Exception : " + e.Message + " (" + fileName + ")");
                return false;
            }
        }
    }
}
