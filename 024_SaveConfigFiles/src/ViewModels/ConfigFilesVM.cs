/*
 * Describes one configuration file to be generated: its type code, extension, target file name and
 * the IsCompiled and IsCompiledError progress flags. One constructor builds the project-wide
 * entry, which has no parent IED. The other ties the entry to an IEDVM and takes the IED and
 * extension from it. The FileName setter rejects names containing / : * ? " < > | or longer than
 * 60 characters, reports them and keeps the old value. When the first name is typed for an IED
 * whose files are all unnamed, the setter asks the parent IEDVM to copy it into the other blank
 * entries.
 */
using IEDFeatures.ViewModels;
using System;
using System.Text.RegularExpressions;
using ConfigToolCommons;
using System.Windows.Input;
using Cymemex.Common.CentralError;
using Cymemex.Common.Infrastructure.Wpf.Commands;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.ResourceLibrary;
using System.Windows.Forms;
using Cymemex.Common.Infrastructure.ViewModel;
using Translation = Cymemex.Common.ResourceLibrary.Translation;

namespace SaveConfigFiles.ViewModels
{
    public class ConfigFilesVM:ViewModelBase
    {
        //empty AllIEDicfFile
        public ConfigFilesVM(string fileType,string fileName, string desc = null)
        {
            // Project-level entry: desc is not used, so Desc stays null, and the extension is ICF
            // whatever the type code.
            Type = fileType;
            Ext = "ICF";
            // Parent is still null at this point, so the setter only validates the name and never
            // spreads it to other entries.
            FileName = fileName;
        }

        public ConfigFilesVM(IEDVM iedVM, string fileType, string desc=null)
        {
            // Parent must be set before anything assigns FileName, because the setter checks it to
            // decide whether to spread the name.
            Parent = iedVM;
            Ied = iedVM.Ied;
            Type = fileType;
            // With no desc the raw type code is shown; otherwise desc is a translation key, for
            // example "Preferences" for the DPF entry.
            if (string.IsNullOrEmpty(desc))
            {
                Desc = fileType;
            }
            else
            {
                Desc = Translation.UITextLookupConverter.Traduccion(desc);
            }
            Ext = fileType;
        }

        public bool IsCompiled { get; set; }
        public bool IsCompiledError { get; set; }


        private string _fileName;
        public string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                // changeAll is worked out before _fileName changes, so it sees the names as they
                // were. Example: ICF and CID both blank, the user types "Bay1" into ICF, and
                // changeAll becomes true.
                bool changeAll = false;
                if (Parent != null && Parent.IsEmptyAllConfigFileNames() && !string.IsNullOrEmpty(value) ) changeAll = true;

                // A null or empty value skips both checks, so clearing a name always succeeds.
                if (!string.IsNullOrEmpty(value))
                {                    
                    if (!IsValidFilename(value))
                    {
                        // A rejected name leaves _fileName unchanged and raises no change notice;
                        // the error has already been reported through ThrowError.
                        return;
                    }

                    if (!IsValidLength(value))
                    {
                        return;
                    }
                }
                _fileName = value;

                //Es el primer nombre de fichero del equipo, se actualizan todos los demás campos en blanco por el mismo valor
                if (changeAll)
                {
                    // This re-enters the setter on each blank entry, but by then this entry has a
                    // name, so IsEmptyAllConfigFileNames is false and the spreading stops after
                    // one pass.
                    Parent.ChangeAllFileNames(value);
                }

                OnPropertyChanged(nameof(FileName));
            }
        }

        private ICommand _setDefaultCommand;
        public ICommand SetDefaultCommand
        {
            get
            {
                if (_setDefaultCommand == null)
                    _setDefaultCommand = new DelegateCommand(SetDefaultTemplate);
                return _setDefaultCommand;
            }
        }

        /// <summary>
        /// Clears the name through the setter, so no check runs and nothing spreads to the other
        /// entries.
        /// </summary>
        internal void SetDefaultTemplate()
        {
            FileName = string.Empty;
        }

        public IEDVM Parent { get; set; }
        public IED Ied { get; set; }
        public string Desc { get; set; }
        public string Type { get; set; }
        public string Ext { get; set; }

        /// <summary>
        /// Check the filename for invalid chars
        /// <param name="fileName"></param>
        /// <returns></returns>
        /// </summary>
        private bool IsValidFilename(string fileName)
        {
            bool isValid = true;
            // The character class matches any one of / : * ? " < > |, so a single such character
            // anywhere makes the name invalid.
            Regex r = new Regex("[\\/:*?\"<>|]+");
            if (r.IsMatch(fileName))
            {
                isValid = false;
            }
            if (!isValid)
            {
                ThrowError("Incorrect string", fileName);
            }
            return isValid;
        }

        /// <summary>
        /// Check the filename length
        /// <param name="fileName"></param>
        /// <returns></returns>
        /// </summary>
        private bool IsValidLength(string fileName)
        {
            bool isValid = true;
            // Up to 60 characters is accepted; a 61-character name fails.
            if (fileName.Length>60)
            {
                isValid = false;
            }
            if (!isValid)
            {
                ThrowError("Incorrect length", fileName);
            }
            return isValid;
        }

        protected void ThrowError(string messageKey, string sourceElement)
        {
            // The message is the translated key, two tabs, a hyphen and the offending name.
            CentralConsoleAndErrorManager.ThrowError(Translation.UITextLookupConverter.Traduccion(messageKey) + "\t\t -" + sourceElement);
        }
    }
}
