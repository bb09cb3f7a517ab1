using System.Collections.ObjectModel;
using System.Linq;
using ConfigToolCommons.Views;
using Cymemex.Common.Infrastructure.ViewModel;
using Cymemex.Common.ResourceLibrary;

namespace ConfigToolCommons.ViewModels
{
    /// <summary>
    /// Data of the TCF window: the input files of a creation (SCD with its IED, the device's
    /// CID/IID/ICD, file set and DPF) or of an update (the TCF to update, and SCD, file set or DPF
    /// to update it with), and the destination file.
    /// </summary>
    public class TCFVM : ViewModelBase
    {
        public const int CREATE = 0;
        public const int UPDATE = 1;

        /// <summary>
        /// The TCF window open now; TCFFunctions closes it once the TCF has been written.
        /// </summary>
        public static TCFView TCFView { get; set; }

        public TCFVM(int mode)
        {
            IsCreateTCF = mode == CREATE;
            ParameterLists = new ObservableCollection<ParameterVM>();
            if (!IsCreateTCF)
            {
                ParameterLists.Add(new ParameterVM("TCF", Constants.DialogFileFormats_TCF));
            }
            ParameterLists.Add(new ParameterVM("SCD", Constants.DialogFileFormats_CID_IID_SCD, true));
            if (IsCreateTCF)
            {
                ParameterLists.Add(new ParameterVM("CID/IID/ICD", "CID/IID/ICD|*.cid;*.iid;*.icd"));
            }
            ParameterLists.Add(new ParameterVM("FileSET", Constants.DialogFileFormats_DevicePreferences));
            ParameterLists.Add(new ParameterVM("DPF", Constants.DialogFileFormats_DevicePreferences));
            TCFParams = new TCFParamsVM(this);
        }

        public bool IsCreateTCF { get; private set; }

        public ObservableCollection<ParameterVM> ParameterLists { get; private set; }

        /// <summary>Destination folder and name, and the command that creates or updates.</summary>
        public TCFParamsVM TCFParams { get; private set; }

        /// <summary>The file chosen for the parameter of that type; null when there is no such parameter.</summary>
        public string GetFileName(string type)
        {
            return ParameterLists.SingleOrDefault(p => p.Type == type)?.FileName;
        }
    }
}
