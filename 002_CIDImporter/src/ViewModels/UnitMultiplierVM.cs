using Cymemex.Common.Infrastructure.ViewModel;

namespace CIDImporter.ViewModels
{
    /// <summary>
    /// One unit of the file with the multiplier its measurements take in the configuration; the import writes the
    /// ord of that multiplier beside the IED's own one.
    /// </summary>
    public class UnitMultiplierVM : ViewModelBase
    {
        private string multiplierOrd;

        public UnitMultiplierVM(string unit, tEnumVal[] multipliers, string multiplierOrd)
        {
            Unit = unit;
            Multipliers = multipliers;
            this.multiplierOrd = multiplierOrd;
        }

        /// <summary>
        /// SIUnit literal, e.g. "V".
        /// </summary>
        public string Unit { get; private set; }

        /// <summary>
        /// The multiplier literals the file defines, to choose from.
        /// </summary>
        public tEnumVal[] Multipliers { get; private set; }

        public string MultiplierOrd
        {
            get { return multiplierOrd; }
            set
            {
                multiplierOrd = value;
                OnPropertyChanged("MultiplierOrd");
            }
        }
    }
}
