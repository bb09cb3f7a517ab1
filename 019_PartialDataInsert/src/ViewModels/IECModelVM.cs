/*
 * Builds the IEC61850 subtree for one IED node, adding a logical-device node for each LDevice in
 * the first server of every access point that has a server.
 */
using System.Linq;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.ExtensionMethods;

namespace PartialDataInsert.ViewModels
{
    public class IECModelVM : InsertableElementsVM
    {
        public IED IED;
        public IECModelVM(InsertableElementsVM ied) : base(ied, "IEC61850")
        {
            IED = ied.Model as IED;
            // This must be set before the children are built, because each LNVM constructor reads
            // this static flag to decide whether to add an SMV group.
            LNVM.HasSMVOUT = IED.RelatedSCL.IED[0].Services.SMVsMax() != 0;
            var allaps = IED.RelatedSCL.IED[0].AccessPoint.Where(ap => ap.Server != null && ap.Server.AnyAndNotNull());
            foreach (var ap in allaps)
            {
                foreach (var ld in ap.Server[0].LDevice)
                {
                    Children.Add(new LDVM(ap, ld, this));
                }
            }
        }
    }
}
