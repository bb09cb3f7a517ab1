/*
 * Tree node for one logical device. It is labelled with the access-point name and the LDevice
 * inst, and it holds one LNVM for each logical node the LDevice returns.
 */
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.Infrastructure.Wpf.Commands;

namespace PartialDataInsert.ViewModels
{
    public class LDVM : InsertableElementsVM
    {
        public tLDevice LD;
        public tAccessPoint AP;
        public LDVM(tAccessPoint ap, tLDevice ld, IECModelVM iECModelVM) : base(iECModelVM)
		{
            LD = ld;
            AP = ap;
            Desc = ap.name + " - " + ld.inst;
            foreach (var ln in ld.GetAllLNodes())
            {
                Children.Add(new LNVM(ln, this));
            }
        }
    }
}
