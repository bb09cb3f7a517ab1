using System.Collections.Generic;
using System.Linq;
using Cymemex.Common.ICFDataManager.ModelsCID;

namespace GooseInTree.ViewModels
{
    /// <summary>
    /// A GOOSE (GSEControl) or sampled value (SampledValueControl) control block of a publisher, with the
    /// entries of its data set as children.
    /// </summary>
    public class ControlVM : CustomViewModelBase
    {
        public ControlVM(tControlWithIEDName control, LDeviceVM lDevice, IEDVM ied)
        {
            Model = control;
            Parent = lDevice;
            ParentIED = ied;
            DataSet = lDevice.Model.LN0.DataSet?.SingleOrDefault(ds => ds.name == control.datSet);
            // A data set that the SCL lacks leaves the control block without entries.
            FCDAs = DataSet?.FCDA == null ? new List<FCDAVM>() : DataSet.FCDA.Select(fcda => new FCDAVM(fcda, this)).ToList();
        }

        #region properties
        public tControlWithIEDName Model { get; private set; }

        public IEDVM ParentIED { get; private set; }

        public tDataSet DataSet { get; private set; }

        public IList<FCDAVM> FCDAs { get; private set; }

        /// <summary>
        /// Number of entries of the data set, that is of values the message carries.
        /// </summary>
        public int NumFCDAs => FCDAs.Count;

        /// <summary>
        /// The GOOSE id (appID) or the sampled value id (smvID).
        /// </summary>
        internal string MessageID => (Model as tGSEControl)?.appID ?? (Model as tSampledValueControl)?.smvID;

        /// <summary>
        /// Reference of the control block as this tool writes it: IED name and LD inst, then "/LLN0." and the
        /// block name, for example "IED1LD0/LLN0.gcb1".
        /// </summary>
        internal string CBRef => ParentIED.Model.name + LDInst + "/LLN0." + Model.name;

        /// <summary>
        /// Reference of the data set in the same form as CBRef.
        /// </summary>
        internal string DataSetRef => ParentIED.Model.name + LDInst + "/LLN0." + Model.datSet;

        /// <summary>
        /// The address (GSE or SMV) of this control block in the Communication section; null when the SCL has
        /// none for it.
        /// </summary>
        public tControlBlock GSE
        {
            get
            {
                SCL scl = ParentIED.ParentSCL;
                if (scl.Communication?.SubNetwork == null)
                    return null;
                if (Model is tGSEControl)
                    return scl.GetGSE(ParentIED.Model.name, LDInst, Model.name);
                return scl.GetSMV(ParentIED.Model.name, LDInst, Model.name);
            }
        }

        /// <summary>
        /// Name of the access point whose connected AP holds the address of this control block; null when
        /// there is none.
        /// </summary>
        public string RelatedConnectedAP
        {
            get
            {
                SCL scl = ParentIED.ParentSCL;
                if (scl.Communication?.SubNetwork == null)
                    return null;
                return scl.GetConnectedAP(ParentIED.Model.name, LDInst, Model.name)?.apName;
            }
        }

        private string LDInst => ((LDeviceVM)Parent).Model.inst;
        #endregion
    }
}
