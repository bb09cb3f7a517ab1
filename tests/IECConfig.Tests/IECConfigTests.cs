/*
 * The tests build IECConfig view models over an IED whose SCL is deserialized from the inline SCD.
 * They then check both what the view models list and how edits change the underlying SCL or SoE_FR
 * objects. Every test loads its own IED, so edits never carry over between tests. Tests that build
 * IECInfo first register a new IEventAggregator in the shared UnitySingleton container.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.Infrastructure.DependencyInjection;
using IECConfig.ViewModels;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using Xunit;

namespace IECConfig.Tests
{
    /// <summary>
    /// The editors whose paths run under Mono: those that don't reach MainViewModel (its FloatingView field is a
    /// WPF Window, so the type can't load here) nor 029's Constants/GlobalVariables.
    /// </summary>
    public class IECConfigTests
    {
        // IED1 (the one configured) and a publisher PUB on LAN1; LAN2 is empty.
        private const string Scd = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<SCL xmlns=""http://www.iec.ch/61850/2003/SCL"" version=""2007"" revision=""B"">
  <Header id=""scd"" />
  <Communication>
    <SubNetwork name=""LAN1"" type=""8-MMS"">
      <ConnectedAP iedName=""IED1"" apName=""S1"" />
      <ConnectedAP iedName=""PUB"" apName=""P1"">
        <GSE ldInst=""LD0"" cbName=""gcb1"" />
      </ConnectedAP>
    </SubNetwork>
    <SubNetwork name=""LAN2"" type=""8-MMS"" />
  </Communication>
  <IED name=""IED1"" manufacturer=""M"" type=""T"">
    <Services>
      <ConfDataSet max=""10"" maxAttributes=""20"" />
      <ConfReportControl max=""5"" />
      <GOOSE max=""4"" />
    </Services>
    <AccessPoint name=""S1"">
      <Server>
        <Authentication />
        <LDevice inst=""LD0"">
          <LN0 lnClass=""LLN0"" inst="""" lnType=""LLN0_T"" desc=""General"">
            <DataSet name=""DS1"" desc=""Status"">
              <FCDA ldInst=""LD0"" prefix="""" lnClass=""XCBR"" lnInst=""1"" doName=""Pos"" daName=""stVal"" fc=""ST"" />
            </DataSet>
            <ReportControl name=""rcb01"" datSet=""DS1"" rptID=""rcb01"" confRev=""1"" desc=""Report 1"" />
            <GSEControl name=""gcb01"" datSet=""DS1"" appID=""G1"" confRev=""1"" desc=""GOOSE 1"" />
          </LN0>
          <LN lnClass=""XCBR"" inst=""1"" lnType=""XCBR_T"" prefix="""" />
        </LDevice>
      </Server>
    </AccessPoint>
  </IED>
  <DataTypeTemplates>
    <LNodeType id=""LLN0_T"" lnClass=""LLN0"" />
    <LNodeType id=""XCBR_T"" lnClass=""XCBR"" />
  </DataTypeTemplates>
</SCL>";

        /// <summary>
        /// Each call deserializes the SCD again, so every test works on separate model objects.
        /// </summary>
        private static IED LoadIED()
        {
            // CIDLoader's own type can't load under Mono (029's Constants hold WPF brushes): map the file as it does.
            using (var reader = new StringReader(Scd))
                return new IED { RelatedSCL = (SCL)new XmlSerializer(typeof(SCL)).Deserialize(reader) };
        }

        /// <summary>
        /// A plain IFCDA with settable properties; the drop test fills only FCDAPath.
        /// </summary>
        private class DraggedFCDA : IFCDA
        {
            public string FCDAPath { get; set; }
            public string Description { get; set; }
            public tFCEnum FC { get; set; }
            public string LDInst { get; set; }
            public string Prefix { get; set; }
            public string LNClass { get; set; }
            public string Inst { get; set; }
            public string DOName { get; set; }
            public string DAName { get; set; }
            public string DOcdc { get; set; }
        }

        [Fact]
        public void IecTree_GroupsTheIEDsDataSetsAndControlBlocksUnderTheirEditorsGroups()
        {
            // RegisterInstance replaces the container's earlier default IEventAggregator, so each
            // test gets a new one.
            UnitySingleton.Container.RegisterInstance<IEventAggregator>(new EventAggregator());
            IED ied = LoadIED();
            // One measurement group is added so that the SoE group has exactly one child.
            ied.SoE_FR = new SoE_FR { MeasGroups = new MeasGroups { MeasGroup = new List<MeasGroup> { new MeasGroup("3", "Currents") } } };

            var root = new IECInfo(ied);

            // The node 018's tree shows under the IED: each child is what IECConfigModule routes to an editor.
            var ds = Assert.IsType<IECElementVM>(Assert.Single(root.Datasets.Children));
            Assert.Same(ied.RelatedSCL.IED[0].AccessPoint[0].Server[0].LDevice[0].LN0.DataSet[0], ds.Element);
            // The description joins the LDevice inst, the LN0 desc and the DataSet desc: "LD0:
            // General - Status".
            Assert.Equal("LD0: General - Status", ds.Desc);
            Assert.IsType<tReportControl>(((IECElementVM)Assert.Single(root.RCB.Children)).Element);
            Assert.IsType<tGSEControl>(((IECElementVM)Assert.Single(root.GOOSEOUT.Children)).Element);
            // The SCD has no sampled-value elements or services, and the SMVIN group is null
            // rather than empty.
            Assert.Null(root.SMVIN);
            Assert.Contains(root.Communications.Children.Cast<GenericElementGroupVM>(), g => g.Id == "SubNetworks");
            Assert.Equal("Currents", ((GenericElementVM)Assert.Single(root.SoEMEAsGroups.Children)).Desc);
        }

        [Fact]
        public void IecTree_SkipsSettingAndLogControlsThatTheServicesDoNotOffer()
        {
            UnitySingleton.Container.RegisterInstance<IEventAggregator>(new EventAggregator());
            IED ied = LoadIED();
            var ln0 = ied.RelatedSCL.IED[0].AccessPoint[0].Server[0].LDevice[0].LN0;
            // The Services section offers report, GOOSE and dataset services but neither setting
            // groups nor logs. These two controls are added to LN0 only to show that their groups
            // stay null.
            ln0.SettingControl = new tSettingControl { numOfSGs = 2 };
            ln0.LogControl = new[] { new tLogControl { name = "log01", datSet = "DS1" } };

            var root = new IECInfo(ied);

            Assert.Null(root.SGCB);
            Assert.Null(root.LCB);
            Assert.IsType<tReportControl>(((IECElementVM)Assert.Single(root.RCB.Children)).Element);
        }

        [Fact]
        public void SoEMeasGroups_AddTakesTheFirstFreeIdAndRemoveDropsTheSignalsReferences()
        {
            UnitySingleton.Container.RegisterInstance<IEventAggregator>(new EventAggregator());
            IED ied = LoadIED();
            var signal = new Signal();
            signal.Event.AdditionalInfo = new AdditionalInfo { Meas = new List<Meas> { new Meas(1), new Meas(2) } };
            // Groups 1 and 3 exist, so the first free id is 2.
            ied.SoE_FR = new SoE_FR
            {
                MeasGroups = new MeasGroups { MeasGroup = new List<MeasGroup> { new MeasGroup("1", "A"), new MeasGroup("3", "C") } },
                Signals = new Signals { SignalsList = new List<Signal> { signal } }
            };
            SoEMEAsGroupsVM groups = new IECInfo(ied).SoEMEAsGroups;

            groups.AddElementCommand.Execute(null);

            MeasGroup added = ied.SoE_FR.MeasGroups.MeasGroup.Last();
            Assert.Equal(2, added.Id);
            // The generated description pads the id to two digits.
            Assert.Equal("MEAGroup02", added.Desc);
            Assert.Equal(3, groups.Children.Count);

            ((GenericElementVM)groups.Children.Last()).RemoveElementCommand.Execute(null);

            Assert.DoesNotContain(added, ied.SoE_FR.MeasGroups.MeasGroup);
            // Removing group 2 also drops Meas(2) from the signal that referenced it, leaving only
            // group 1.
            Assert.Equal(new byte[] { 1 }, signal.Event.AdditionalInfo.Meas.Select(m => m.Group));
        }

        [Fact]
        public void MeasGroup_DroppedFCDAsBecomeMeasurementsAtTheDropIndex()
        {
            var group = new MeasGroup("1", "G1");
            group.Meas.Add(new Mea { Path = "@LD0/MMXU1.A.phsA.cVal.mag.f" });
            group.Meas.Add(new Mea { Path = "@LD0/MMXU1.A.phsC.cVal.mag.f" });
            // The group view model is built with a parent group named SoEMEAGroups.
            var editor = new MeasGroupVM(new GenericElementVM(group, new GenericElementGroupVM(null, "SoEMEAGroups", "SoEMEAGroups")));

            // IECDataGridVM.Drop hands data that is no grid row to ApplyDragValues (IDropInfo itself is WPF-bound).
            editor.ApplyDragValues(1, new List<IFCDA> { new DraggedFCDA { FCDAPath = "LD0/MMXU1.A.phsB.cVal.mag.f" } });

            // The dropped path is inserted at index 1, between phsA and phsC, and gains the same
            // "@" prefix as the stored paths.
            Assert.Equal(new[] { "@LD0/MMXU1.A.phsA.cVal.mag.f", "@LD0/MMXU1.A.phsB.cVal.mag.f", "@LD0/MMXU1.A.phsC.cVal.mag.f" },
                group.Meas.Select(m => m.Path));
            // The row at drop index 1 reports Index 1.
            Assert.Equal(1, ((MeaVM)editor.ItemsList[1]).Index.Value);
        }

        [Fact]
        public void SubNetworks_AddNamesANewSubnetAndDeleteRemovesTheSelectedOnes()
        {
            IED ied = LoadIED();
            var editor = new SubNetWorksVM(ied);
            Assert.Equal(new[] { "LAN1", "LAN2" }, editor.ItemsList.Cast<SubNetWorksVM.SNWVM>().Select(s => s.Model.name));

            editor.AddItemCommand.Execute(null);
            // With LAN1 and LAN2 present, the added subnet is named Subnet03.
            Assert.Equal("Subnet03", ied.RelatedSCL.Communication.SubNetwork.Last().name);

            // (Deleting one that holds access points is refused through CentralConsoleAndErrorManager, which
            // can't load under Mono.)
            editor.SelectedGridRows = editor.ItemsList.Cast<SubNetWorksVM.SNWVM>().Where(s => s.Model.name == "LAN2").ToList();
            // LAN2 is chosen because it holds no ConnectedAP.
            editor.DeleteElementsCommand.Execute(null);

            Assert.Equal(new[] { "LAN1", "Subnet03" }, ied.RelatedSCL.Communication.SubNetwork.Select(s => s.name));
            // Both the SCL model and the editor's list drop LAN2 and keep the new subnet.
            Assert.Equal(new[] { "LAN1", "Subnet03" }, editor.ItemsList.Cast<SubNetWorksVM.SNWVM>().Select(s => s.Model.name));
        }

        [Fact]
        public void AccessPoints_ShowAnAccessPointWithoutGatewayAndKeepTheMissingAddressReadOnly()
        {
            IED ied = LoadIED();
            // The address has only an IP and a subnet mask entry, with no gateway entry.
            ied.RelatedSCL.Communication.SubNetwork[0].ConnectedAP[0].Address = new[]
            {
                new tP { type = "IP", Value = "10.0.0.1" },
                new tP { type = "IP-SUBNET", Value = "255.255.255.0" }
            };

            var editor = new CommunicationSettingsVM(ied);

            var ap = Assert.IsType<CommunicationSettingsVM.ConnectedAPVM>(Assert.Single(editor.Items));
            var ip = ap.Children.Cast<IECAttributeVM>().Single(a => a.Desc == "Ip");
            var gateway = ap.Children.Cast<IECAttributeVM>().Single(a => a.Desc == "Gateway");
            Assert.Equal("10.0.0.1", ip.Value);
            Assert.False(ip.IsReadOnly);
            Assert.Null(gateway.Value);
            // An attribute with no matching address entry is null and read-only, while Ip stays
            // editable.
            Assert.True(gateway.IsReadOnly);
            Assert.Equal("LAN1", ap.Children.Cast<IECAttributeVM>().Single(a => a.Desc == "Subnetwork").Value);
        }

        [Fact]
        public void PublisherAPs_ListOtherIEDsAccessPointsAndMoveThemToAnotherSubnetwork()
        {
            IED ied = LoadIED();
            var editor = new PublisherConnectedAPsVM(ied);
            // IED1 is the configured IED and is not listed; only PUB's access point appears.
            var pub = Assert.Single(editor.ItemsList.Cast<PublisherConnectedAPsVM.PublisherConnectedAPVM>());
            // The text is built from the GSE entry as ldInst, "/LLN0.", then cbName.
            Assert.Equal("LD0/LLN0.gcb1", pub.ControlBlocks());

            // LAN3 is not in the SCD, so moving the access point there creates that subnetwork.
            pub.ChangeSubNet("LAN3", ied);

            var subnets = ied.RelatedSCL.Communication.SubNetwork;
            // The access point is taken out of LAN1, which keeps only IED1.
            Assert.Equal(new[] { "IED1" }, subnets.Single(s => s.name == "LAN1").ConnectedAP.Select(ap => ap.iedName));
            Assert.Equal("P1", subnets.Single(s => s.name == "LAN3").ConnectedAP.Single().apName);
            Assert.Equal("LAN3", Assert.Single(editor.ItemsList.Cast<PublisherConnectedAPsVM.PublisherConnectedAPVM>()).SubNetWork.name);
        }

        [Fact]
        public void CustomInternalAddresses_AcceptAPublishedAttributeOfAnyType()
        {
            // With the custom internal-address option the address is typed in, so no Signal resource exists.
            var resources = new InternalResources("InternalResources", null, null, isCustomInternalResource: true);

            // A type check against a custom internal resource accepts "BOOLEAN".
            Assert.True(resources.CheckTypeMatch("BOOLEAN"));
        }

        [Fact]
        public void SoESignal_AdditionalInfoThatDoesNotParseKeepsTheStoredMeasurements()
        {
            var signal = new Signal();
            signal.Event.AdditionalInfo = new AdditionalInfo { Meas = new List<Meas> { new Meas(1), new Meas(2) } };
            var row = new SignalVM(null, signal);
            // The string shows the signal's measurement groups joined by commas.
            Assert.Equal("1,2", row.AdditionalInfo);

            row.AdditionalInfo = "1,x";

            // "x" does not parse, so the stored groups stay 1 and 2 and the string still shows
            // "1,2".
            Assert.Equal(new byte[] { 1, 2 }, signal.Event.AdditionalInfo.Meas.Select(m => m.Group));
            Assert.Equal("1,2", row.AdditionalInfo);
        }
    }
}
