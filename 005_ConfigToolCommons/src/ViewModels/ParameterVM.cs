using System.IO;

namespace ConfigToolCommons.ViewModels
{
    /// <summary>
    /// One input file of a TCF creation or update (Type "TCF", "SCD", "CID/IID/ICD", "FileSET" or
    /// "DPF"), picked with an open dialog filtered by Ext. The SCD file also carries the name of
    /// the IED to take from it.
    /// </summary>
    public class ParameterVM : SelectFileName
    {
        private string _fileName = string.Empty;

        public ParameterVM(string type, string ext, bool withIEDName = false)
        {
            Type = type;
            Ext = ext;
            if (withIEDName)
            {
                ParameterIEDName = new ParameterIEDNameVM(this);
            }
        }

        public string Type { get; private set; }

        /// <summary>Null for the parameters that name no IED.</summary>
        public ParameterIEDNameVM ParameterIEDName { get; private set; }

        /// <summary>
        /// The IED name can be typed or picked only while the file exists.
        /// </summary>
        public override string FileName
        {
            get { return _fileName; }
            set
            {
                if (_fileName == value) return;
                _fileName = value ?? string.Empty;
                OnPropertyChanged("FileName");
                if (ParameterIEDName != null)
                {
                    ParameterIEDName.IsEnabledIEDName = File.Exists(_fileName);
                }
            }
        }
    }
}
