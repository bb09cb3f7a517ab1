using System.Collections.Generic;
using System.Linq;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.Infrastructure.IComparers;

namespace GooseInTree.ViewModels
{
    // derived from AccessPointType
    public class AccessPointVM : CustomViewModelBase
    {
        List<LNodeVM> LNodes;

        List<LDeviceLNodesVM> LDevices;

        public AccessPointVM(tAccessPoint ap, IEDVM iedvm)
        {
            Model = ap;
            Parent = iedvm;
            if (ap.Services != null && ap.Services.ClientServices != null)
            {
                // Access point services take precedence over the IED services. The IED-level flag
                // is only the fallback.
                IsVisible = ap.Services.ClientServices.bufReport || ap.Services.ClientServices.unbufReport;
            }
            // this WILL NOT WORK IN AN EARLY EDITION 2 version
            else
            {
                IsVisible = iedvm.ClientReportIED;
            } 

        }

        #region properties
        public tAccessPoint Model { get; private set; }

        #region public methodes
        protected internal void ProcessServers()
        {
            IEDVM iedvm = Parent as IEDVM;
            tAccessPoint ap = Model;
            if (IsVisible)
            {
                // FCnodes within report refs as well as report elements could be in an LNode
                if (ap.LN.AnyAndNotNull())
                {
                    LNodes = ap.LN
                        .Select(ln => new LNodeVM(ln, this)).ToList();
                }
                else if (ap.Server.AnyAndNotNull())
                {
                    // Only the first Server of the access point is used.
                    LDevices = ap.Server[0].LDevice
                        .Select(ld => new LDeviceLNodesVM(ld, this))
                            .OrderBy(ldev => ldev.Model.inst, new NaturalStringComparer()).ToList();
                }
                // ServerAt tunneling is meant to be used to read info of another ServerType object, namely the one identified by the apName
                // don't support recursion, so the affected other server must contain a server element
                else if (ap.ServerAt.AnyAndNotNull())
                {
                    // SingleOrDefault throws if two visible access points share this name. An
                    // access point hidden by the filter in IEDVM cannot be found here.
                    var apvm = iedvm.AccessPoints.SingleOrDefault(other => other.Model.name == ap.ServerAt[0].apName);
                    if (apvm != null && apvm.Model.Server.AnyAndNotNull())
                    {
                        // The borrowed devices are given this access point as their parent, not
                        // the one that owns them.
                        LDevices = apvm.Model.Server[0].LDevice
                            .Select(ld => new LDeviceLNodesVM(ld, this))
                                .OrderBy(ldev => ldev.Model.inst, new NaturalStringComparer()).ToList();
                    }
                }
            }
        }
        #endregion public methodes

        /// <summary>
        /// LNodes takes priority. When neither list is filled, this returns null.
        /// </summary>
        public IEnumerable<CustomViewModelBase> Descendants => LNodes == null ? LDevices : LNodes;
        #endregion
    }
}
