/*
 * Holds the output settings shared by total configuration file view models: a destination folder
 * picked from a folder browser, and a file name checked for forbidden characters and a .tcf
 * extension. It also carries the IED name, combined path and owning TCFVM, which derived classes
 * fill in. The file name setter validates through IsValidFilename, which reports problems in
 * message boxes, and adds .tcf when the name has no extension. Desc is set by derived classes and
 * only feeds the folder dialog's caption.
 */
using System;
using System.IO;
using System.Linq;
using Cymemex.Common.Infrastructure.ViewModel;
using System.Windows.Input;
using System.Windows;
using Xceed.Wpf.Toolkit;
using System.Windows.Controls;
using Microsoft.Win32;
using Cymemex.Common.Infrastructure.Wpf.Commands;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using ConfigToolCommons.Enums;

namespace ConfigToolCommons.ViewModels
{
    public abstract class TCFParams : ViewModelBase
    {
        private string _totalConfigurationFileName = string.Empty;
        private ICommand _selectDestinationFolderCommand;

        public string TotalConfigurationFileName
        {
            get { return _totalConfigurationFileName; }
            set
            {
                // Empty, unchanged or invalid names are silently ignored and the previous value is
                // kept; no change notification is raised either way. Example: "station" passes and
                // is stored as "station.tcf", while "station.xml" triggers the extension warning
                // and is dropped.
                if ((_totalConfigurationFileName != value) &&
                    (!String.IsNullOrEmpty(value)) &&
                    IsValidFilename(value)
                    )

                {
                    if (String.IsNullOrEmpty(Path.GetExtension(value)))
                    {
                        value += ".tcf";
                    }
                    _totalConfigurationFileName = value;
                }
            }
        }
        public ICommand SelectDestinationFolderCommand
        {
            get
            {
                return this._selectDestinationFolderCommand ?? (this._selectDestinationFolderCommand = new DelegateCommand(SelectDestinationFolder));
            }
        }
        protected void SelectDestinationFolder()
        {
            System.Windows.Forms.FolderBrowserDialog f = new System.Windows.Forms.FolderBrowserDialog();
            f.Description = "Seleccion de ruta para guardar " + Desc;
            f.RootFolder = Environment.SpecialFolder.Desktop;
            // The dialog opens at the current folder; only an OK result replaces it.
            f.SelectedPath = DestinationFolder;

            if (f.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                DestinationFolder = f.SelectedPath;
            }
        }


        private string _destinationFolder;
        public string DestinationFolder
        {
            get
            {
                return _destinationFolder;
            }
            set
            {
                _destinationFolder = value;
                OnPropertyChanged("DestinationFolder");
            }
        }

        public string Desc { get; set; }

        protected bool IsValidFilename(string fileName)
        {
            bool result = true;
            // Builds a character class from the escaped forbidden characters, so a match means at
            // least one of \ / : * ? " < > | occurs anywhere in the name.
            System.Text.RegularExpressions.Regex containsABadCharacter = new System.Text.RegularExpressions.Regex("[" + System.Text.RegularExpressions.Regex.Escape(@"\/:*?""<>|") + "]+");
            if (containsABadCharacter.IsMatch(fileName))
            {
                result = false;
            }

            if (!result || fileName.Contains(@"\"))
            {
                Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, Cymemex.Common.ResourceLibrary.Constants.ErrorCodes[(int)ErrorCodeEnum.ERROR_EDITCFG_INVALID_FILENAME_FORMAT].Traduccion() + ". " + "CannotContain".Traduccion() + @": \/:*?""<>|", "", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            string ext = System.IO.Path.GetExtension(fileName);

            // The extension check ignores case, so ".tcf" and ".TCF" both pass; a name with no
            // extension also passes because the setter adds one.
            if ((String.IsNullOrEmpty(ext)) || (ext.ToUpper() == ".TCF"))
            {
                return true;
            }

            Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, Cymemex.Common.ResourceLibrary.Constants.ErrorCodes[(int)ErrorCodeEnum.ERROR_EDITCFG_INVALID_FILENAME_FORMAT].Traduccion() + ": [" + ext + "]", "", MessageBoxButton.OK, MessageBoxImage.Hand);
            return false;
        }

        public string IEDName { get; set; }
        public string FullFileName { get; set; }
        public TCFVM Parent { get; set; }
    }
}
