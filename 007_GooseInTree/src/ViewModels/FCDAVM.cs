using System.Collections.Generic;
using System.Linq;
using Cymemex.Common.ICFDataManager.ModelsCID;

namespace GooseInTree.ViewModels
{
    /// <summary>
    /// An entry (FCDA) of the data set of a GOOSE or sampled value control block: what is dragged from the
    /// tree onto a subscription. An entry without daName (an FCD, a whole data object) lists below it the
    /// attributes of that FC and the sub data objects that hold some; those children have it as
    /// ParentFCDVM and are entries of their own, with daName (or doName) filled in.
    /// </summary>
    public class FCDAVM : CustomViewModelBase
    {
        public FCDAVM(tFCDA fcda, CustomViewModelBase parent)
        {
            Model = fcda;
            Parent = parent;
            if (string.IsNullOrEmpty(fcda.daName))
            {
                IEDVM ied = GetParent<IEDVM>();
                tDOType doType = fcda.GetDOTypeFromFCDA(ied.Model, ied.ParentSCL.DataTypeTemplates);
                FCDAs = new List<FCDAVM>();
                foreach (tUnNaming item in doType?.Items ?? new tUnNaming[0])
                {
                    if (item is tDA da && da.fc == fcda.fc)
                    {
                        FCDAs.Add(new FCDAVM(Child(doName: fcda.doName, daName: da.name), this));
                    }
                    else if (item is tSDO sdo)
                    {
                        var sub = new FCDAVM(Child(doName: fcda.doName + "." + sdo.name, daName: null), this);
                        if (sub.FCDAs.Any())
                            FCDAs.Add(sub);
                    }
                }
            }
        }

        private tFCDA Child(string doName, string daName)
        {
            return new tFCDA
            {
                ldInst = Model.ldInst,
                prefix = Model.prefix,
                lnClass = Model.lnClass,
                lnInst = Model.lnInst,
                doName = doName,
                daName = daName,
                fc = Model.fc
            };
        }

        #region properties
        public tFCDA Model { get; private set; }

        /// <summary>
        /// The entries below this one when it is an FCD; null for an attribute.
        /// </summary>
        public IList<FCDAVM> FCDAs { get; private set; }

        /// <summary>
        /// The FCD this entry was expanded from; null for an entry of the data set itself.
        /// </summary>
        public FCDAVM ParentFCDVM => Parent as FCDAVM;

        /// <summary>
        /// Index of this entry among its siblings (the data set of the control block, or the FCD it belongs
        /// to).
        /// </summary>
        public int Position => (ParentFCDVM?.FCDAs ?? GetParent<ControlVM>().FCDAs).IndexOf(this);

        /// <summary>
        /// The bType of the attribute (BOOLEAN, Dbpos, Quality, Timestamp...); null for an FCD or when the
        /// publisher's model doesn't hold it.
        /// </summary>
        public string AttribBType
        {
            get
            {
                IEDVM ied = GetParent<IEDVM>();
                return Model.GetDAFromFCDA(ied.Model, ied.ParentSCL.DataTypeTemplates)?.bType;
            }
        }

        /// <summary>
        /// LD, prefix, LN and DO of the entry: a value and its quality share it.
        /// </summary>
        public string FCDPath => Model.GetFCDPath();

        /// <summary>
        /// The published data as the subscriptions hold it: "iedName/ldInst/prefixLnClassLnInst.doName.daName",
        /// for example "IED1/LD0/XCBR1.Pos.stVal" (no ".daName" for an FCD).
        /// </summary>
        public string PublisherAssociatedData
        {
            get
            {
                string data = GetParent<IEDVM>().Model.name + "/" + Model.ldInst + "/" + Model.prefix + Model.lnClass + Model.lnInst + "." + Model.doName;
                if (!string.IsNullOrEmpty(Model.daName))
                    data += "." + Model.daName;
                return data;
            }
        }

        /// <summary>
        /// What identifies this entry in the messages of its control block: the message id (GOOSE id or
        /// smvID), the reference of the control block and the position in its data set, separated by ';',
        /// for example "GOOSE1;IED1LD0/LLN0.gcb1;4".
        /// </summary>
        public string SetRef
        {
            get
            {
                ControlVM control = GetParent<ControlVM>();
                return control.MessageID + ";" + control.CBRef + ";" + DataSetPosition;
            }
        }

        /// <summary>
        /// ";" and the reference of the data set, appended to SetRef when the subscriber checks it.
        /// </summary>
        public string DSRef => ";" + GetParent<ControlVM>().DataSetRef;

        /// <summary>
        /// ";" and the configuration revision of the control block, appended to SetRef when the subscriber
        /// checks it.
        /// </summary>
        public string ConfRev => ";" + GetParent<ControlVM>().Model.confRev;

        /// <summary>
        /// Position in the data set of the entry this one is or was expanded from.
        /// </summary>
        private int DataSetPosition => ParentFCDVM?.DataSetPosition ?? Position;
        #endregion

        #region public methods
        public bool IsQuality()
        {
            return AttribBType == "Quality";
        }

        public bool IsTimestamp()
        {
            return AttribBType == "Timestamp";
        }

        /// <summary>
        /// The attributes that a GOOSE input takes from this entry, comma separated: its daName, or for an
        /// FCD the names of the attributes listed directly below it.
        /// </summary>
        public string GetGIGGIODAIsToAppend()
        {
            if (FCDAs == null)
                return Model.daName;
            return string.Join(",", FCDAs.Where(fcda => fcda.FCDAs == null).Select(fcda => fcda.Model.daName));
        }
        #endregion
    }
}
