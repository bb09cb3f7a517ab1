using System.Collections.Generic;
using System.Linq;
using Cymemex.Common.ICFDataManager.ModelsCID;

namespace GooseInTree.ViewModels
{
    /// <summary>
    /// A logical device reached through an access point of a client IED, with its logical nodes (LN0 first).
    /// </summary>
    public class LDeviceLNodesVM : CustomViewModelBase
    {
        public LDeviceLNodesVM(tLDevice lDevice, AccessPointVM accessPoint)
        {
            Model = lDevice;
            Parent = accessPoint;
            LNodes = lDevice.GetAllLNodes().Select(ln => new LNodeVM(ln, this)).ToList();
        }

        #region properties
        public tLDevice Model { get; private set; }

        public IList<LNodeVM> LNodes { get; private set; }
        #endregion
    }
}
