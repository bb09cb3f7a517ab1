using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Cymemex.Common.Infrastructure.Wpf;

namespace IECDynamicModel.ViewModels
{
    /// <summary>
    /// An access point of the IED; its children are the logical devices of its server, kept in
    /// step with the server's list, so removing, reordering or moving one changes the SCL too. An
    /// access point without a server has none.
    /// </summary>
    public class AccessPointVM : CustomViewModel<tAccessPoint>
    {
        private readonly tAccessPoint model;

        public AccessPointVM(tAccessPoint ap, IEDVM iedVM)
        {
            model = ap;
            Parent = iedVM;
            ParentIED = iedVM;
            tServer server = ap.Server?.FirstOrDefault();
            if (server != null)
            {
                if (server.LDevice == null)
                    server.LDevice = new List<tLDevice>();
                Children = new SyncCollection<LDeviceVM, tLDevice>(server.LDevice, ld => new LDeviceVM(ld, this));
            }
            else
                Children = new ObservableCollection<LDeviceVM>();
        }

        public override tAccessPoint Model => model;

        public string Name => model.name;

        public IEnumerable<LDeviceVM> LDevices => Children.Cast<LDeviceVM>();
    }
}
