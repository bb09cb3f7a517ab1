/*
 * Wraps an SCL access point for the importer view. At construction it builds one ServerVM for each
 * server in the access point, and Model returns the wrapped access point.
 */
using System.Collections.Generic;
using System.Linq;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.ModelsCID;

namespace CIDImporter.ViewModels
{
    public class AccessPointVM: CustomViewModelBase<tAccessPoint>
    {
        private tAccessPoint model;
        private List<ServerVM> servers;

        public AccessPointVM(tAccessPoint tAccessPoint, IEDVM iedVM)
        {
            model = tAccessPoint;
            servers = tAccessPoint.Server
                .Select(s => new ServerVM(s, this))
                .ToList();
        }

        public override tAccessPoint Model
        {
            get { return (model); }
        }

    }
}
