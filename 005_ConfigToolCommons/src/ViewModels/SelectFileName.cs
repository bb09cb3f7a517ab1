/*
 * Base for view models that let the user choose one existing file through an open-file dialog,
 * leaving derived classes to decide what storing FileName does.
 */
using Microsoft.Win32;
using System.Windows.Input;
using Cymemex.Common.Infrastructure.ViewModel;
using Cymemex.Common.Infrastructure.Wpf.Commands;

namespace ConfigToolCommons.ViewModels
{
    public abstract class SelectFileName : ViewModelBase
    {
        public abstract string FileName { get; set; }
        public string Ext { get; set; }

        private ICommand _fileSelectCommand;

        public ICommand FileSelectCommand
        {
            get
            {
                return this._fileSelectCommand ?? (this._fileSelectCommand = new DelegateCommand(FileSelect));
            }
        }

        protected void FileSelect()
        {
            OpenFileDialog f = new OpenFileDialog();
            // Ext is used as the dialog filter, so it needs the "label|pattern" form; FilterIndex
            // 1 selects its first entry. Cancelling leaves FileName untouched.
            f.Filter = Ext;
            f.FilterIndex = 1;
            f.Multiselect = false;
            if (f.ShowDialog() == true)
            {
                FileName = f.FileName;
            }
        }
    }
}
