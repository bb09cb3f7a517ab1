/*
 * Wraps a single SCL server element for the view-model tree, and Model returns the wrapped server.
 */
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.ModelsCID;

namespace CIDImporter.ViewModels
{
    public class ServerVM: CustomViewModelBase<tServer>
    {
        private tServer model;

        public ServerVM(tServer tServer, AccessPointVM accessPointVM)
        {
            model = tServer;
        }


        public override tServer Model
        {
            get { return (model); }
        }
    }
}
