/*
 * Builds one tree node per basic data attribute and, for complex basic types, recursively builds
 * child nodes from the DAType whose id equals the attribute's type, looked up in the static
 * MainViewModel.SCL, which must be loaded first. Path and DA name extend the parent's values with
 * this model's name. A node counts as allowed when its own path matches an allowed suffix or any
 * descendant is allowed.
 */
using System;
using System.Linq;
using static Cymemex.Common.Infrastructure.Wpf.Controls.MultiSelectTreeView;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.ModelsCID;

namespace SCLDataTree.ViewModels
{
    public class BDAVM : CustomViewModelBase, IFCDA
    {
        public tBDA Model { get; private set; }
        public bool IsAllowed
        {
            get
            {
                // A complex attribute that does not match itself stays allowed when any child,
                // checked recursively, is allowed.
                if(this.allowed)
                    return true;
                if(this.BDAs != null)
                    return this.BDAs.Any(d => d.IsAllowed);
                return false;
            }
        }
        private bool allowed;
        public override string FCDAPath => this.Parent.FCDAPath + "." + this.Model.name;
        public string Description { get; private set; }
        public tFCEnum FC => this.GetParent<DAVM>().FC;
        public override string DOName => Parent.DOName;
        public override string DAName => Parent.DAName + "." + this.Model.name;
        public System.Collections.Generic.IList<BDAVM> BDAs { get; private set; }
        public BDAVM(tBDA tBDA, CustomViewModelBase parent, string[] allowedDAs)
        {
            this.Model = tBDA;
            this.Parent = parent;
            // Parent must already be assigned, because FCDAPath reads it. A null list allows
            // everything; otherwise this is a plain suffix test, so path "X.mag.f" matches
            // "mag.f".
            this.allowed = allowedDAs == null || allowedDAs.Any(p =>
                this.FCDAPath.EndsWith(p));
            if(CIDOperators.ComplexDAbTypes.Contains(tBDA.bType))
            {
                // Single throws if no DAType, or more than one, has this id.
                var daType = MainViewModel.SCL.DataTypeTemplates.DAType.Single(dat => dat.id == tBDA.type);
                this.BDAs = daType.BDA.Select(bda => new BDAVM(bda, this, allowedDAs)).ToList();
            }
        }
    }
}
