/*
 * Tree node for one program unit under a logic node; its IED is read from the grandparent, which
 * is the IED node.
 */
using Cymemex.Common.ICFDataManager.Models;

namespace PartialDataInsert.ViewModels
{
    public class PouVM : InsertableElementsVM
    {
        public PouVM(Pou pou, InsertableElementsVM logic) : base(logic)
        {
            PouModel = pou;
            Desc = pou.Name;
        }

        public Pou PouModel { get; private set; }

        public IED IED => Parent.Parent.Model as IED;
    }
}
