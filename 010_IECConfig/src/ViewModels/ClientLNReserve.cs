using Cymemex.Common.ICFDataManager.ModelsCID;

namespace IECConfig.ViewModels
{
    public partial class RptEnabledVM
    {
        public partial class ClientLNVM
        {
            private partial class ClientLNReserve
            {
                /// <summary>
                /// Shows the client logical node that the reservation holds, as
                /// "ied/ldInst/prefixLnClassInst" ("//" while it is empty). It has no setter: a logical
                /// node dropped from the tree fills it.
                /// </summary>
                public ClientLNReserve(ClientLNVM clientLNVM) : base("ClientLN", () => clientLNVM.Model.GetClientLNValue())
                {
                    Parent = clientLNVM;
                    Model = clientLNVM.Model;
                    BType = "VisString";
                }
            }
        }
    }
}
