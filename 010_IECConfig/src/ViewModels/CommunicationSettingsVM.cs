/*
 * Presents the access points of the first IED in an SCL model as editable communication settings,
 * one item per connected access point, each showing its name, IP, subnet mask, gateway, redundancy
 * protocol and subnetwork. Address entries write straight into the SCL address elements. Changing
 * redundancy runs UpdateAP. UpdateAP looks up, in the IED's feature profile, the port paired with
 * this access point. With a protocol set, it merges that port's subnetwork into this one; with
 * None, it restores the port from the device's ICD profile. It then keeps the IED's RedProt
 * service in step, stores the new value and has the parent rebuild its item list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Windows;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.ModelsCID;
using System.Text.RegularExpressions;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.ICFDataManager.Operators;
using System;

namespace IECConfig.ViewModels
{

    /// <summary>
    /// Group whose Items are rebuilt from connectedAPs whenever a change may have altered the
    /// access point list.
    /// </summary>
    public class CommunicationSettingsVM : IECDataViewModel, IGroup
    {
        /// <summary>
        /// Taken once in the constructor and reused by every LoadConnectedAPs call.
        /// </summary>
        private IEnumerable<tConnectedAP> connectedAPs;
        public readonly IED IED;
        public CommunicationSettingsVM(IED ied) : base()
        {
            Desc = "Communication settings";
            IED = ied;

            // Always uses the name of the first IED in the related SCL, not a name taken from ied
            // itself.
            connectedAPs = ExtMthds.GetConnectedAP(ied.RelatedSCL, ied.RelatedSCL.IED[0].name);
            LoadConnectedAPs();
        }

        public IList<IItem> Items { get; private set; }

        public void LoadConnectedAPs()
        {
            // A new list replaces the old one, so the Items notification below is needed for
            // bindings to pick it up; earlier ConnectedAPVM objects are dropped.
            Items = new List<IItem>();

            foreach (var connAP in connectedAPs)
            {
                Items.Add(new ConnectedAPVM(this, connAP));
            }
            OnPropertyChanged("Items");
        }
       
        /// <summary>
        /// One access point row; its Children are attribute entries whose getters read Model at
        /// each call and whose setters, where given, write back into it.
        /// </summary>
        public class ConnectedAPVM : IECDataViewModel, IItem
        {
            public tRedProtEnum RedProt { get; set; }
            public tConnectedAP Model { get; set; }

            private CommunicationSettingsVM commsSettings;
            public ConnectedAPVM(CommunicationSettingsVM parent, tConnectedAP connectedAP) : base()
            {
                Model = connectedAP;
                Desc = connectedAP.apName;
                // RedProt is copied once here; UpdateAP changes Model.redProt, not this property,
                // and the Redundancy entry reads Model.
                RedProt = connectedAP.redProt;
                commsSettings = parent;
                var ied = commsSettings.IED;
                // SingleOrDefault throws if an access point holds two addresses of one type, and
                // yields null if it has none; the getters below then show null and the entry is
                // read-only.
                tP IP = Model.Address?.SingleOrDefault(adr => adr.type == ConstsAddress.IPtype);
                tP IPSUBNET = Model.Address?.SingleOrDefault(adr => adr.type == ConstsAddress.IPSubnetType);
                tP IPGATEWAY = Model.Address?.SingleOrDefault(adr => adr.type == ConstsAddress.IPGatewaytype);
                // The chosen enum name goes to UpdateAP, which parses it with Enum.Parse, so a
                // value that is not a tRedProtEnum name throws there.
                SetValue setValue = val =>
                {

                    UpdateAP(val.ToString(), Model, ied);
                    OnPropertyChanged("Redundancy");
                };

                // Choices offered for Redundancy: every tRedProtEnum name.
                var listPossibleValues = Enum.GetNames(typeof(tRedProtEnum));

                Children.Add(new IECAttributeVM("AccessPoint Name", () => Model.apName));
                // A null value is stored as an empty string rather than removing the address
                // element.
                Children.Add(new IECAttributeVM("Ip", () => IP?.Value, IP == null ? null : val => { IP.Value = val == null ? "" : val.ToString(); }) { BType = "IPv4" });
                Children.Add(new IECAttributeVM("Subnet", () => IPSUBNET?.Value, IPSUBNET == null ? null : val => { IPSUBNET.Value = val == null ? "" : val.ToString(); }) { BType = "IPv4" });
                Children.Add(new IECAttributeVM("Gateway", () => IPGATEWAY?.Value, IPGATEWAY == null ? null : val => { IPGATEWAY.Value = val == null ? "" : val.ToString(); }) { BType = "IPv4" });
                Children.Add(new IECAttributeVM("Redundancy", () => GetRedundancy(), setValue, listPossibleValues));
                // No setter is given, so the subnetwork is shown but cannot be changed from this
                // entry.
                Children.Add(new IECAttributeVM("Subnetwork", () => GetSubNet(ied)));

            }

            /// <summary>
            /// Reads Model.redProt at each call, so after UpdateAP raises the Redundancy
            /// notification the entry shows the new value.
            /// </summary>
            private string GetRedundancy() => Enum.GetName(typeof(tRedProtEnum), Model.redProt);

            /// <summary>
            /// Finds the subnetwork holding a connected AP with this row's name and the first IED's
            /// name; SingleOrDefault throws if two subnetworks hold it and yields null if none, so
            /// the entry shows null.
            /// </summary>
            private string GetSubNet(IED ied) => ExtMthds.GetSubnetworks(ied.RelatedSCL, ied.RelatedSCL.IED[0].name).SingleOrDefault(s => s.ConnectedAP.AnyAndNotNull(g => g.apName == this.Desc && g.iedName == ied.RelatedSCL.IED[0].name))?.name;
            
            /// <summary>
            /// Only an access point whose profile entry has Main set to "true" may change
            /// redundancy; any other gets ThrowError and keeps its value. With val "None" the
            /// partner port's access point is brought back from the ICD profile; with any other
            /// name the partner's subnetwork is merged into this one.
            /// </summary>
            public void UpdateAP(string val, tConnectedAP ap, IED ied)
            {
                var iedname = ied.RelatedSCL.IED[0].name;
                // Finds in the "ports" group the complex attribute whose AP attribute equals this
                // access point's name; Single throws if the group is missing or an entry lacks an
                // AP attribute, and SingleOrDefault throws on two matches.
                var complexAttrs =
                    ied.Features.Groups.Single(c => c.Id == "ports").ComplexAttributes.SingleOrDefault(cat => cat.Attributes.Single(at => at.Id == "AP").Value.Equals(ap.apName));
                if (complexAttrs == null) throw new Exception("IDF profile incomplete");
                if (complexAttrs.GetAttribByName("Main").Value.Equals("true"))
                {
                    // Associated holds the Id of the partner port entry in the same group; that
                    // entry's AP attribute names the access point that redundancy joins or splits
                    // off.
                    var lan = complexAttrs.GetAttribByName("Associated")._value;
                    var LineBoardcomplexAttribute = ied.Features.Groups.SingleOrDefault(grp => grp.Name == "ports").ComplexAttributes.SingleOrDefault(cat => cat.Id == lan);
                    if (LineBoardcomplexAttribute != null)
                    {
                        var apToRemove = LineBoardcomplexAttribute.GetAttribByName("AP").Value.ToString();

                        // Any protocol other than None: join the partner access point into this
                        // one.
                        if (val != Enum.GetName(typeof(tRedProtEnum), tRedProtEnum.None))
                        {
                            var subnet = ExtMthds.GetSubnetworks(ied.RelatedSCL, ied.RelatedSCL.IED[0].name).SingleOrDefault(s => s.ConnectedAP.AnyAndNotNull(g => g.apName == ap.apName && g.iedName == ied.RelatedSCL.IED[0].name));
                            if (subnet != null)
                            {
                                tConnectedAP connectedap = subnet.ConnectedAP.SingleOrDefault(a=>a.apName == ap.apName && a.iedName == ied.RelatedSCL.IED[0].name);
                                // The RedConn physical connection with Port set to lan is added
                                // only when none exists, so switching between protocols does not
                                // duplicate it.
                                if (!connectedap.PhysConn.AnyAndNotNull(p => p.type == "RedConn"))
                                {
                                    tPhysConn physConn = new tPhysConn() { type = "RedConn" };
                                    physConn.P = new[] {
                                        new tP_PhysConn() { type = "Port", Value = lan }
                                   };
                                    connectedap.PhysConn = connectedap.PhysConn.AddToArray(physConn);
                                }

                                var subnetToRemove = ExtMthds.GetSubnetworks(ied.RelatedSCL, ied.RelatedSCL.IED[0].name).SingleOrDefault(s => s.ConnectedAP.AnyAndNotNull(g => g.apName == apToRemove && g.iedName == ied.RelatedSCL.IED[0].name));
                                if (subnetToRemove != null)
                                {
                                    tConnectedAP connectedApToRemove = subnetToRemove.ConnectedAP.SingleOrDefault(a => a.apName == apToRemove && a.iedName == ied.RelatedSCL.IED[0].name);
                                    // The partner access point's control blocks are handed over to
                                    // this one before the partner's entries are removed below.
                                    UpdateGSEandSMV(connectedApToRemove, ap);
                                    // Other IEDs' access points on the partner's subnetwork are
                                    // appended to this access point's subnetwork, then every entry
                                    // of the partner's subnetwork is removed from the SCL.
                                    subnetToRemove.ConnectedAP.WhereNotNull().Where(at=>at.iedName != ied.RelatedSCL.IED[0].name).ForEach(at=> { subnet.ConnectedAP = subnet.ConnectedAP.AddToArray(at);});
                                    subnetToRemove.ConnectedAP.WhereNotNull().ForEach(at => { ExtMthds.RemoveConnectedAP(subnetToRemove, at, ied.RelatedSCL); });
                                }
                            }

                            // The IED's RedProt service is created only when absent, with each
                            // flag set when the profile's RedProt text contains hsr, prp or rstp;
                            // for example "prp,hsr" gives hsr and prp true and rstp false.
                            if (ied.RelatedSCL.IED.SingleOrDefault(i => i.name == iedname).Services.RedProt == null)
                            {
                                bool hsr = false, prp = false, rstp = false;
                                if (complexAttrs.GetAttribByName("RedProt")._value.Contains("hsr")) hsr = true;
                                if (complexAttrs.GetAttribByName("RedProt")._value.Contains("prp")) prp = true;
                                if (complexAttrs.GetAttribByName("RedProt")._value.Contains("rstp")) rstp = true;

                                tRedProt redprot = new tRedProt() { hsr = hsr, prp = prp, rstp = rstp };
                                ied.RelatedSCL.IED.SingleOrDefault(i => i.name == iedname).Services.RedProt = redprot;
                            }
                        }
                        else
                        {
                            // None: rebuild the partner access point from the device's ICD
                            // profile, reassigned to this IED's name.
                            var origSCL = ProfilesFunctions.LoadICD(ied.ModelType);
                            var origSubNet = origSCL.Communication.SubNetwork.SingleOrDefault(sn => sn.ConnectedAP.AnyAndNotNull(ap1 => ap1.apName == apToRemove));
                            var cs_orig = origSubNet.ConnectedAP.SingleOrDefault(s=>s.apName.Equals(apToRemove));
                            cs_orig.iedName = iedname;
                            var subnet = ied.RelatedSCL.Communication.SubNetwork.SingleOrDefault(i=>i.name == origSubNet.name);
                            if (subnet != null)
                            {
                                // If the target subnetwork already has an access point of this
                                // IED, ThrowError is raised and the method returns before redProt
                                // is changed.
                                if (subnet.ConnectedAP.Any(at=>at.iedName == iedname))
                                {
                                    ThrowError("This SubNetwork exists ", subnet.name);                                            
                                    return;                                        
                                }
                                subnet.ConnectedAP = subnet.ConnectedAP.AddToArray(origSubNet.ConnectedAP[0]);
                            }
                            else 
                            {
                                // With no subnetwork of that name, the whole subnetwork from the
                                // ICD profile is added.
                                ied.RelatedSCL.Communication.SubNetwork.Add(origSubNet);
                            }
                            
                            var subnetToRemove = ExtMthds.GetSubnetworks(ied.RelatedSCL, ied.RelatedSCL.IED[0].name).SingleOrDefault(aa => aa.ConnectedAP.AnyAndNotNull(bb => bb.apName == ap.apName && bb.iedName == ied.RelatedSCL.IED[0].name));

                            // Only the first connected AP of this access point's subnetwork loses
                            // its RedConn connection; subnetToRemove is null if no subnetwork
                            // holds this access point, and this line then throws.
                            if (subnetToRemove.ConnectedAP[0].PhysConn.AnyAndNotNull(p => p.type == "RedConn"))
                            {
                                tPhysConn physcon = subnetToRemove.ConnectedAP[0].PhysConn.SingleOrDefault(p => p.type == "RedConn");
                                subnetToRemove.ConnectedAP[0].PhysConn = subnetToRemove.ConnectedAP[0].PhysConn.DeleteFromArray(physcon);
                            }

                            if (ied.RelatedSCL.IED.SingleOrDefault(i => i.name == iedname).Services.RedProt != null)
                            {
                                // Counts this IED's access points whose redProt is not None; ap
                                // still holds its old value here, so a count of 1 means ap is the
                                // last one and the RedProt service is cleared. Example: two
                                // redundant access points give 2 and the service stays.
                                var devicesWithSameProt = ExtMthds.GetSubnetworks(ied.RelatedSCL, iedname).SelectMany(s => s.ConnectedAP).ToList().Where(apc =>
                                {
                                    if (apc.iedName == iedname)
                                    {
                                        if (apc.redProt != tRedProtEnum.None) return true;
                                    }
                                    return false;
                                }).Count();
                                if (devicesWithSameProt == 1) ied.RelatedSCL.IED.SingleOrDefault(i => i.name == iedname).Services.RedProt = null;
                            }
                        }
                    }
                    // Reached on both paths, and also when no partner entry was found; the
                    // Redundancy notification and the parent reload then refresh the view.
                    var newProt = (tRedProtEnum)Enum.Parse(typeof(tRedProtEnum), val);
                    ap.redProt = newProt;
                    // Marks redProt as present on the model, whatever the new value.
                    if (!ap.redProtSpecified) ap.redProtSpecified = true;
                    OnPropertyChanged("Redundancy");
                    commsSettings.LoadConnectedAPs();
                    return;
                }
                ThrowError("This Access Point has not redundancy", val.ToString());
            }

            /// <summary>
            /// Collects the GSE and then the SMV control blocks of aporigen, skipping absent
            /// arrays, and hands them with both access points and MainViewModel.IED to
            /// ExtMthds.UpdateCbsAPReferences.
            /// </summary>
            public void UpdateGSEandSMV(tConnectedAP aporigen, tConnectedAP apfinal)
            {
                List<tControlBlock> cbs = new List<tControlBlock>();
                if (aporigen.GSE.AnyAndNotNull(at => true))
                    aporigen.GSE.ForEach(at => cbs.Add(at));

                if (aporigen.SMV.AnyAndNotNull(at => true))
                    aporigen.SMV.ForEach(at => cbs.Add(at));

                ExtMthds.UpdateCbsAPReferences(aporigen, apfinal, MainViewModel.IED, cbs);
            }

            /// <summary>
            /// For each IED in DataSource.ICF.IEDs, moves the selected IED's access point named
            /// like ap from the subnetwork holding it to the subnetwork named val in that IED's
            /// SCL, creating that subnetwork when missing; SCLs where no subnetwork holds it are
            /// skipped.
            /// </summary>
            public void ChangeSubNet(string val, tConnectedAP ap, IED iedSelected) 
            {
                foreach(IED ied in DataSource.ICF.IEDs)
                {              
                    var subnetToRemove = ExtMthds.GetSubnetworks(ied.RelatedSCL, iedSelected.RelatedSCL.IED[0].name).SingleOrDefault(aa => aa.ConnectedAP.AnyAndNotNull(a1 => a1.apName == ap.apName && a1.iedName == iedSelected.RelatedSCL.IED[0].name));
                    if (subnetToRemove != null)
                    {
                        tConnectedAP cs = subnetToRemove.ConnectedAP.SingleOrDefault(aaa => aaa.apName == ap.apName && aaa.iedName == iedSelected.RelatedSCL.IED[0].name);  
                        var newSubnet = ied.RelatedSCL.Communication.SubNetwork.SingleOrDefault(s=>s.name == val);
                        if (newSubnet == null)
                        {
                            newSubnet = new tSubNetwork(){ name = val};
                            ied.RelatedSCL.Communication.SubNetwork.Add(newSubnet);
                        }
                        // The access point is added to the target subnetwork before it is removed
                        // from the source.
                        newSubnet.ConnectedAP = newSubnet.ConnectedAP.AddToArray(cs);
                        ExtMthds.RemoveConnectedAP(subnetToRemove, cs, ied.RelatedSCL);
                    }
                }                              
            }
           
        }
        /// <summary>
        /// Address type strings matched against tP.type in the ConnectedAPVM constructor.
        /// </summary>
        struct ConstsAddress
        {
            public const string IPtype = "IP";
            public const string IPSubnetType = "IP-SUBNET";
            public const string IPGatewaytype = "IP-GATEWAY";
        }
    }

}
