/*
 * Lets the user pick which IED in the parent parameter's file this parameter refers to, either by
 * typing a name or through a button command. Both paths end in IEDSelect, which loads the parent's
 * FileName with CIDFileHandler, generates the SCL and hands it to SolutionFunctions. The resulting
 * name goes straight into the backing field and is announced as IEDName.
 */
using System;
using System.Windows.Input;
using Cymemex.Common.Infrastructure.ViewModel;
using static Cymemex.Common.ICFDataManager.ModelsCID.CIDLoader;
using ConfigToolCommons.Functions;
using Cymemex.Common.Infrastructure.Wpf.Commands;
using Xceed.Wpf.Toolkit;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using System.Windows;
using ConfigToolCommons.Enums;
using System.Windows.Controls;

namespace ConfigToolCommons.ViewModels
{
    public class ParameterIEDNameVM : ViewModelBase
    {
        private string _iedName = string.Empty;
        private ParameterVM Parent { get; set; }

        public ParameterIEDNameVM(ParameterVM obj)
        {
            Parent = obj;
        }

        public string IEDName
        {
            get
            {
                return _iedName;
            }

            set
            {
                // A changed value is passed to IEDSelect, which may replace it with the found
                // IED's name or clear it, so the stored name can differ from what was typed.
                if (_iedName != value)
                {
                    _iedName = value;
                    IEDSelect(_iedName);
                    OnPropertyChanged("IEDName");
                }
            }
        }

        private bool _isEnabledIEDName;

        public bool IsEnabledIEDName
        {
            get { return _isEnabledIEDName; }
            set
            {
                _isEnabledIEDName = value;
                OnPropertyChanged("IsEnabledIEDName");
            }
        }

        private ICommand _iedSelectCommand;

        public ICommand IEDSelectCommand
        {
            get
            {
                return this._iedSelectCommand ?? (this._iedSelectCommand = new DelegateCommand(IEDSelectFromButtom));
            }
        }

        protected void IEDSelectFromButtom()
        {
            // Passes no requested name, unlike the IEDName setter.
            IEDSelect(null);
        }

        public bool IEDSelect(string iedName)
        {
            // An empty FileName returns true with nothing changed; a set but missing file shows a
            // warning and returns false.
            if (!String.IsNullOrEmpty(Parent.FileName) && System.IO.File.Exists(Parent.FileName))
            {
                CIDFileHandler cidFH = new CIDFileHandler(Parent.FileName);
                var iedVM = SolutionFunctions.SelectedIEDFromSCD(cidFH.GenerateSCL(),iedName);
                if (iedVM != null)
                {
                    // Written to the field rather than the property so the setter does not run
                    // IEDSelect again.
                    _iedName = iedVM.ModelIED.name;
                }
                else
                {
                    Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, Cymemex.Common.ResourceLibrary.Constants.ErrorCodes[(int)ErrorCodeEnum.ERROR_EDITCFG_NO_ID_SELECTED].Traduccion(), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    // The name is cleared on failure, but this path raises no change notification.
                    _iedName = string.Empty;
                    return false;
                }
                OnPropertyChanged("IEDName");
            }
            else if (!String.IsNullOrEmpty(Parent.FileName))
            {
                Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, "WarningFileDoesntExists".Traduccion() + ": " + Parent.FileName, "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            return true;
        }
    }
}
