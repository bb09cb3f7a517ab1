/*
 * Wraps a logical device and lists its LN0 goose controls, or its sampled-value controls when
 * goose is false. Controls with an empty or whitespace dataset name are left out, so a datSet of "
 * " yields no entry.
 */
using Cymemex.Common.ICFDataManager.ModelsCID;
using System.Collections.Generic;
using System.Linq;

namespace GooseInTree.ViewModels
{
    public class LDeviceVM : CustomViewModelBase
    {
        public LDeviceVM(tLDevice lDevice, IEDVM ied, bool goose = true)
        {
            Model = lDevice;
            Parent = ied;
            if(goose)
            {
                // IEDVM only calls this for devices whose GSEControl is non-null.
                Controls = lDevice.LN0.GSEControl.Where(gse => !string.IsNullOrWhiteSpace(gse.datSet)).Select(gse => new ControlVM(gse, this, ied)).ToList();
            }
            else
            {
                Controls = lDevice.LN0.SampledValueControl.Where(svc => !string.IsNullOrWhiteSpace(svc.datSet)).Select(svc => new ControlVM(svc, this, ied)).ToList();
            }
        }

        #region properties
        public tLDevice Model { get; private set; }

        public IList<ControlVM> Controls { get; private set; }
        #endregion
    }
}
