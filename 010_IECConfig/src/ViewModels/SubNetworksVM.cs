/*
 * Lists the SCL file's subnetworks as grid rows whose name, description and type can be edited.
 * The constructor keeps a subnetwork if it has no ConnectedAP list, or if one of its access points
 * names the first IED in the SCL; the kept subnetworks are sorted by name. Added subnetworks go
 * into both the grid and the SCL's Communication section. Deletion removes a subnetwork only if it
 * has no ConnectedAP list, and reports the others by name.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using IECConfig;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.Infrastructure.ExtensionMethods;

namespace IECConfig.ViewModels
{
    public class SubNetWorksVM : IECDataGridVM
    {
        private ObservableCollection<SNWVM> SNWS = new ObservableCollection<SNWVM>();

        public IED IED { get; protected set; }

        public class SNWVM : IECItemVM
        {
            /// <summary>
            /// Counter used to give Name, Desc and Type the ShowOrder values 1, 2 and 3.
            /// </summary>
            private ushort Order;
            private readonly tSubNetwork subnetwork;

            public SNWVM()
            {
                Children.Add(new IECAttributeVM("Name", true, "VisString"));
                Children.Add(new IECAttributeVM("Desc", true, "VisString"));
                Children.Add(new IECAttributeVM("Type", true, "VisString"));
            }

            public SNWVM(tSubNetwork subnetwork, IED ied)
            {
                Model = subnetwork;
                Desc = subnetwork.name;
                Order = 1;

                // Uniqueness is checked against all subnetworks of the communication section.
                var checkName = new CheckValue(val => CheckString(val, @"[A-Za-z][0-9A-Za-z_]*") &&
                                                      CheckUniqueness(val.ToString(), ied.RelatedSCL.GetAllSubnetworks().Select(ds => ds.name)));

                // Setters write straight into the tSubNetwork model, so an edit changes the SCL
                // data at once.
                Children.Add(new IECAttributeVM("Name", () => Model.name, val => Model.name = val.ToString(), checkName) { ShowOrder = Order++ });
                Children.Add(new IECAttributeVM("Desc", () => Model.desc, val => Model.desc = val.ToString()) { ShowOrder = Order++ });
                Children.Add(new IECAttributeVM("Type", () => Model.type, val => Model.type = val.ToString()) { ShowOrder = Order++ });
            }

            public tSubNetwork Model { get; protected set; }
        }
        /// <summary>
        /// The ‘IED’ constructor.
        /// </summary>
        /// <param name="ied">A reference to the owner IED instance</param>
        public SubNetWorksVM(IED ied)
        {
            IED = ied;

            DummyVisible = true;
            Dummy = new Dummy(new SNWVM(), null);
            Desc = "Communication settings";
            // Only the first IED of the related SCL is used for the access point match, so the SCL
            // must contain at least one IED.
            var iedTmp = ied.RelatedSCL.IED[0];

            // Subnetworks with no ConnectedAP list are always shown; the others are shown only
            // when an access point's iedName equals that IED's name.
            ied.RelatedSCL.GetAllSubnetworks().Where(sb => sb.ConnectedAP == null || (sb.ConnectedAP.AnyAndNotNull(ap=> ap.iedName == iedTmp.name))).OrderBy(sb => sb.name).ForEach(sn => SNWS.Add(new SNWVM(sn, ied)));

        }


        public override bool CanDeleteItems => false;
        public override bool CanAddItems => false;

        public override bool CanReorderItems => false;

        public override IList ItemsList => SNWS;

        #region GridManagement

        public override void AddElements()
        {
            // The new name is generated from the names already in Communication.SubNetwork, with
            // "Subnet" as its base.
            var newInst =
                GetNewInstance(
                    IED.RelatedSCL.Communication.SubNetwork.Select(at => at.name), "Subnet", 0);
            var newDS = new tSubNetwork() { name = newInst };
            IED.RelatedSCL.Communication.SubNetwork.Add(newDS);
            SNWS.Add(new SNWVM(newDS, IED));
        }

        protected override void DeleteElements()
        {
            // The selection is copied first, so removing rows from SNWS does not change the
            // sequence being looped over.
            foreach (var subNetwork in SelectedGridRows.Cast<SNWVM>().ToList())
            {
                //Check if any ConnectedAP is connected to the IED that implements this configuration
                if (subNetwork.Model.ConnectedAP == null)
                {
                    SNWS.Remove(subNetwork);
                    IED.RelatedSCL.Communication.SubNetwork.Remove(subNetwork.Model);
                }
                else
                {
                    // A subnetwork that still has a ConnectedAP list stays in the grid and the
                    // SCL, and an error naming it is raised.
                    ThrowError("Subnetwork not empty", subNetwork.Model.name);
                }
            }
        }

        #endregion
    }
}
