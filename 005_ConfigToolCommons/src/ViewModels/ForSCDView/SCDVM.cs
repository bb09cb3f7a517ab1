using System;
using System.Collections.ObjectModel;
using System.Linq;
using Cymemex.Common.Infrastructure.ViewModel;

namespace ConfigToolCommons.ViewModels.ForSCDView
{
    /// <summary>
    /// The IEDs of a substation file, for picking one in SCDView.
    /// </summary>
    public class SCDVM : ViewModelBase
    {
        private IEDVM _selectedIED;

        /// <summary>
        /// The IED named defaultIEDName (case-insensitive) starts selected. Without it, a strict
        /// selection starts with the file's only IED, or none when it holds several, so nothing
        /// is taken for the user; otherwise the first IED starts selected.
        /// </summary>
        public SCDVM(SCL scd, bool strictSelection, string defaultIEDName = null)
        {
            IEDs = new ObservableCollection<IEDVM>((scd.IED ?? new tIED[0]).Select(ied => new IEDVM(ied)));

            if (!string.IsNullOrEmpty(defaultIEDName))
            {
                _selectedIED = IEDs.FirstOrDefault(ied => string.Equals(ied.ModelIED.name, defaultIEDName, StringComparison.OrdinalIgnoreCase));
            }
            if (_selectedIED == null)
            {
                _selectedIED = strictSelection ? (IEDs.Count == 1 ? IEDs[0] : null) : IEDs.FirstOrDefault();
            }
        }

        public ObservableCollection<IEDVM> IEDs { get; private set; }

        public IEDVM SelectedIED
        {
            get { return _selectedIED; }
            set
            {
                _selectedIED = value;
                OnPropertyChanged("SelectedIED");
            }
        }
    }
}
