using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Cymemex.Common.ICFDataManager.Models;

namespace IECDynamicModel.ViewModels
{
    /// <summary>
    /// Root of one data model tree: the IED of an SCL with its access points as children. The
    /// predefined model is built from the profile's ICD and has no targetIED; the user model is
    /// the target IED's own SCL, which the editor changes in place.
    /// </summary>
    public class IEDVM : CustomViewModel<tIED>
    {
        private readonly tIED model;

        /// <summary>
        /// The IED whose configuration (user DOIs, resources, SCL) the user model edits; null for
        /// the predefined model.
        /// </summary>
        public IED targetIED;
        public tDataTypeTemplates dataTypeTemplates;

        public IEDVM(tIED ied, tDataTypeTemplates dataTypeTemplates) : this(ied, dataTypeTemplates, null)
        {
        }

        public IEDVM(IED targetIED) : this(targetIED.RelatedSCL.IED[0], targetIED.RelatedSCL.DataTypeTemplates, targetIED)
        {
        }

        /// <summary>
        /// targetIED is set before the tree is built, because the DO view models look up the
        /// target's user DOIs while they are built.
        /// </summary>
        private IEDVM(tIED ied, tDataTypeTemplates dataTypeTemplates, IED targetIED)
        {
            model = ied;
            this.dataTypeTemplates = dataTypeTemplates;
            this.targetIED = targetIED;
            ParentIED = this;
            Children = new ObservableCollection<AccessPointVM>(ied.AccessPoint.Select(ap => new AccessPointVM(ap, this)));
        }

        public override tIED Model => model;

        public string Name => model.name;

        public IEnumerable<AccessPointVM> AccessPoints => Children.Cast<AccessPointVM>();
    }
}
