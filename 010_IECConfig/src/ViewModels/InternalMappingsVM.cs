using System.Collections.Generic;
using System.Linq;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure.Wpf;

namespace IECConfig.ViewModels
{
    public class InternalMappingsVM : BaseSubscriptionContainerVM
    {
        /// <summary>
        /// One shared dummy row serves all instances. It has no container and no ExtRefs.
        /// </summary>
        private static Dummy dummy = new Dummy(new InternalMapVM(null, null, null), null);

        public InternalMappingsVM(LNodeInternalVM ln)
            : base(ln)
        {
            LoadInternalMappings();
            Dummy = dummy;
        }

        internal void LoadInternalMappings()
        {
            if (LNode != null && LNode.Model.Inputs != null)
            {
                var internalExtRefs = LNode.Model.Inputs.ExtRef.Where(ext => !ext.serviceTypeSpecified).ToList();
                // Quality ExtRefs are recognised by daName "q" and then paired with value ExtRefs
                // below.
                var qextRefs = internalExtRefs.Where(extref => extref.daName == "q").ToList();

                foreach (var extRef in internalExtRefs.Where(extref => extref.daName != "q"))
                {
                    // A match needs the same doName and an address that starts with the value's
                    // address, for example "AB12;" with "AB12". If several candidates match, the
                    // one with the shortest address is taken. A matched quality ExtRef is removed
                    // so it is paired only once.
                    var qextRef = qextRefs.Where(extr =>
                        extr.doName.Equals(extRef.doName) && extr.intAddr.StartsWith(extRef.intAddr))
                        .OrderBy(extr => extr.intAddr.Length).FirstOrDefault();

                    if (qextRef != null)
                    {
                        qextRefs.Remove(qextRef);
                    }
                    Items.Add(new InternalMapVM(this, extRef, qextRef));
                }
            }
        }
    }
}
