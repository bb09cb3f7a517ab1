/*
 * Base for data-object tree nodes: holds the tDOType model and owning IED given at construction,
 * plus name, full name and an FCDAPath that only subclasses set.
 */
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure.Services;
using Cymemex.Common.Infrastructure.Wpf;

namespace IECDynamicModel.ViewModels
{
    public class BaseDOVM: CustomViewModel<tDOType>
    {
        protected tDOType model;

        public BaseDOVM(tDOType tDOType, IEDVM parentied = null)
        {
            model = tDOType;
            ParentIED = parentied;
        }

        public override tDOType Model => model;
        public string Name { get; set; }
        public string FullName { get; set; }
        public string FCDAPath { get; protected set; }
    }
}
