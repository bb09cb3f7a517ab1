/*
 * Receive-side entry for a command: keeps the command list from the item's command attribute and
 * lets the user pick a local folder for the results.
 */
using Cymemex.Common.ICFDataManager.Models;
using System.Linq;
using System.Windows.Forms;

namespace CommsManager.ViewModels
{
    internal class RXCommandVM : FileVM
    {
        const string parameterCommand = "command";
        string _resultVarInfo = string.Empty;
        public RXCommandVM(Item file)
            : base(file, null)
        {
            // The parent is null, so only the item's own attributes apply; the command text is
            // split on ';', giving an empty array when the attribute is missing.
            var comm = file.Attributes.SingleOrDefault(at => at.Name == parameterCommand);
            Command = comm == null ? new string[] { } : comm._value.Split(';');
        }

        #region IFileVM implementation
        protected override void FileSelect()
        {
            var f = new FolderBrowserDialog();
            f.Description = "Seleccion de ruta para guardar " + this.Desc;
            f.RootFolder = System.Environment.SpecialFolder.Desktop;
            f.SelectedPath = this.LocalFilePath;
            // Cancelling the dialog leaves LocalFilePath unchanged.
            if (f.ShowDialog() == DialogResult.OK)
                LocalFilePath = f.SelectedPath;
        } 
        #endregion

        public string[] Command { get; private set; }

        public string ResultVarInfo
        {
            get
            {
                return _resultVarInfo;
            }
            set
            {
                _resultVarInfo = value;
                OnPropertyChanged("ResultVarInfo");
            }
        }
    }
}
