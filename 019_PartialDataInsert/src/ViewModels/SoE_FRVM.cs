/*
 * Tree node for an IED's SoE configuration. It holds that IED and its SoE_FR object, and it adds
 * no children.
 */
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ResourceLibrary.Translation;

namespace PartialDataInsert.ViewModels
{
    public class SoE_FRVM : InsertableElementsVM
    {
        public SoE_FR SoEFR;
        public IED IED;
        public SoE_FRVM(InsertableElementsVM ied) : base(ied, UITextLookupConverter.Traduccion("trl:SoEEvents"))
        {
            SoEFR = (ied.Model as IED).SoE_FR;
            IED = ied.Model as IED;
        }
    }
}
