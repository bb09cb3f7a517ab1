using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure.ViewModel;

namespace ConfigToolCommons.ViewModels.ForSCDView
{
    /// <summary>
    /// One IED of a substation (SCD/CID/IID) file, as listed in SCDView.
    /// </summary>
    public class IEDVM : ViewModelBase
    {
        private string _icdPath;

        public IEDVM(tIED ied)
        {
            ModelIED = ied;
        }

        /// <summary>The IED of the SCL model.</summary>
        public tIED ModelIED { get; private set; }

        /// <summary>
        /// The ICD file of the IED's model in the installed profiles ("" when the model is not
        /// installed). Looked up the first time it is asked for, since a compressed ICD is
        /// unpacked to the profiles temp folder on the way.
        /// </summary>
        public string ICDPath
        {
            get { return _icdPath ?? (_icdPath = ProfilesFunctions.GetICDFile(CIDOperators.GetModel(ModelIED))); }
        }

        /// <summary>What the list shows: name, model and description.</summary>
        public override string ToString()
        {
            string text = ModelIED.name + " (" + ModelIED.type + ")";
            return string.IsNullOrEmpty(ModelIED.desc) ? text : text + " - " + ModelIED.desc;
        }
    }
}
