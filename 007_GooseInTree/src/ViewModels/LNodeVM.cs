using Cymemex.Common.ICFDataManager.ModelsCID;

namespace GooseInTree.ViewModels
{
    /// <summary>
    /// A logical node of a client IED: dragged onto the ClientLN of a report control block, it gives the
    /// client's access point and its ClientLN reference.
    /// </summary>
    public class LNodeVM : CustomViewModelBase
    {
        /// <summary>
        /// The IED the logical node belongs to.
        /// </summary>
        public readonly IEDVM parentIED;

        /// <summary>
        /// The logical device of the node; null for a node placed directly in an access point.
        /// </summary>
        public readonly LDeviceLNodesVM parentLD;

        /// <summary>
        /// A logical node placed directly in an access point (Ed2 client without server).
        /// </summary>
        public LNodeVM(tAnyLN lNode, AccessPointVM accessPoint)
        {
            Model = lNode;
            Parent = accessPoint;
            parentIED = accessPoint.GetParent<IEDVM>();
        }

        public LNodeVM(tAnyLN lNode, LDeviceLNodesVM lDevice)
        {
            Model = lNode;
            Parent = lDevice;
            parentLD = lDevice;
            parentIED = lDevice.GetParent<IEDVM>();
        }

        #region properties
        public tAnyLN Model { get; private set; }

        /// <summary>
        /// Name of the access point through which the node is reached.
        /// </summary>
        public string AccesPoint => GetParent<AccessPointVM>().Model.name;

        /// <summary>
        /// The node as a report client: "iedName/ldInst/prefixLnClassInst", for example "HMI/LD0/IHMI1" (an
        /// empty ldInst for a node placed directly in an access point).
        /// </summary>
        public string ClientLN => new tClientLN
        {
            iedName = parentIED.Model.name,
            ldInst = parentLD?.Model.inst,
            prefix = Model.prefix,
            lnClass = Model.lnClass,
            lnInst = Model.inst
        }.GetClientLNValue();
        #endregion
    }
}
