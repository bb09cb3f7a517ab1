/*
 * Lists, as a grid, the access points of other IEDs found in the subnetworks of this IED's SCL,
 * one row per access point with its IED name, access point name, GSE and SMV control blocks and
 * subnetwork. Only the subnetwork cell is editable: picking a name moves the access point's model
 * into that subnetwork, creating it if needed, and the parent then rebuilds every row from the
 * SCL.
 */
using System.Collections.ObjectModel;
using System.Collections;
using Cymemex.Common.ICFDataManager.Models;
using System.Linq;
using Cymemex.Common.ICFDataManager.ModelsCID;
using System.Collections.Generic;
using Cymemex.Common.Infrastructure.ExtensionMethods;

namespace IECConfig.ViewModels
{
    public class PublisherConnectedAPsVM : IECDataGridVM
    {
        private ObservableCollection<PublisherConnectedAPVM> connectedAPs;
        public readonly IED IED;
        public PublisherConnectedAPsVM(IED ied) : base()
        {
            Desc = "Publisher Info";
            IED = ied;
            LoadConnectedAPs();
        }

        /// <summary>
        /// Rows come only from the SCL, so the grid offers no add, delete or reorder.
        /// </summary>
        public override bool CanDeleteItems => false;
        public override bool CanAddItems => false;
        public override bool CanReorderItems => false;

        public override IList ItemsList => connectedAPs;

        public void LoadConnectedAPs()
        {
            // Template row built with the parameterless constructor, whose four columns are
            // read-only VisString entries matching the real rows.
            Dummy = new Dummy(new PublisherConnectedAPVM(), null);
            // A new collection replaces the old, so ItemsList is raised at the end for bindings to
            // rebind.
            connectedAPs = new ObservableCollection<PublisherConnectedAPVM>();
            foreach (var subnet in ExtMthds.GetAllSubnetworks(IED.RelatedSCL))
            {
                // Skips null entries and those of the first IED in the SCL, leaving only other
                // devices' access points.
                foreach (var connectedAP in subnet.ConnectedAP.WhereNotNull().Where(at => at.iedName != this.IED.RelatedSCL.IED[0].name))
                {
                    connectedAPs.Add(new PublisherConnectedAPVM(this, connectedAP, subnet));
                }
            }            
            OnPropertyChanged("ItemsList");
        }

        public class PublisherConnectedAPVM : IECItemVM
        {
            public tSubNetwork SubNetWork { get; private set; }

            public PublisherConnectedAPVM() : base() 
            {
                Children.Add(new IECAttributeVM("IED Name", true, "VisString"));
                Children.Add(new IECAttributeVM("ConnectedAP", true, "VisString"));
                Children.Add(new IECAttributeVM("Control Blocks", true, "VisString"));
                Children.Add(new IECAttributeVM("Subnetwork", true, "VisString"));
            }

            public PublisherConnectedAPVM(PublisherConnectedAPsVM parent, tConnectedAP connectedAP, tSubNetwork subNetWork) : base()
            {
                Model = connectedAP;
                Desc = connectedAP.apName;
                SubNetWork = subNetWork;
                Parent = parent;
                var ied = parent.IED;
                // Subnetwork choices are the names of all subnetworks in the SCL, or none when the
                // SCL is missing.
                IEnumerable<string> nameSubnetworks = ied.RelatedSCL == null ? Enumerable.Empty<string>() : ExtMthds.GetAllSubnetworks(ied.RelatedSCL).Select(ds=>ds.name);
                SetValue setValue = val =>
                {                   
                    ChangeSubNet(val.ToString(), ied);
                };

                Children.Add(new IECAttributeVM("IED Name", () => Model.iedName));
                Children.Add(new IECAttributeVM("ConnectedAP", () => Model.apName));
                Children.Add(new IECAttributeVM("Control Blocks", () => ControlBlocks()));
                Children.Add(new IECAttributeVM("Subnetwork", () => SubNetWork.name, setValue, nameSubnetworks));

            }
                    
            public PublisherConnectedAPsVM Parent { get; private set; }

            /// <summary>
            /// Joins GSE then SMV control blocks as ldInst/LLN0.cbName, one per CRLF-separated
            /// line: GSE "LD0"/"gcb1" and SMV "LD1"/"msv1" give "LD0/LLN0.gcb1\r\nLD1/LLN0.msv1";
            /// with no blocks the result is an empty string.
            /// </summary>
            public string ControlBlocks()
            {
                string str = string.Empty;
                List<tControlBlock> cbs = new List<tControlBlock>();
                if (Model.GSE.AnyAndNotNull(at => true))
                    Model.GSE.ForEach(at => cbs.Add(at));

                if (Model.SMV.AnyAndNotNull(at => true))
                    Model.SMV.ForEach(at => cbs.Add(at));

                foreach (tControlBlock cb in cbs) 
                {
                    if (!string.IsNullOrEmpty(str)) str += "\r\n";
                    str += cb.ldInst + "/LLN0."+ cb.cbName;
                }
                return str;
            }

            /// <summary>
            /// Does nothing when the row has no subnetwork. The model is appended to the target,
            /// removed from the old subnetwork, and the parent reload then replaces this row with a
            /// fresh one.
            /// </summary>
            public void ChangeSubNet(string val, IED ied) 
            {
                var subnet = SubNetWork;
                if(subnet != null)
                {
                    var newSubnet = ied.RelatedSCL.Communication.SubNetwork.SingleOrDefault(s => s.name == val);
                    if (newSubnet == null)
                    {
                        newSubnet = new tSubNetwork() { name = val };
                        ied.RelatedSCL.Communication.SubNetwork.Add(newSubnet);
                    }
                    newSubnet.ConnectedAP = newSubnet.ConnectedAP.AddToArray(this.Model);                   
                    ExtMthds.RemoveConnectedAP(subnet, this.Model, ied.RelatedSCL);
                    SubNetWork = newSubnet;
                    Parent.LoadConnectedAPs();                    
                }                        
            }

            public tConnectedAP Model { get; set; }
        }
    }   
}
