/*
 * Loads a small SCL document into GooseInTree's MainViewModel and checks the trees it builds.
 * These are a publisher's GOOSE and sampled value control blocks with their data set entries, the
 * reuse of the IED list on a repeated load, and the report client logical nodes of an access point
 * without a server. Parse maps the XML into SCL with XmlSerializer, and the tests hand the result
 * to LoadSCL.
 */
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using GooseInTree.ViewModels;
using Xunit;

namespace GooseInTree.Tests
{
    public class GooseInTreeTests
    {
        // A publisher (PUB: a GOOSE and a sampled value control block on one data set) and a report client
        // (HMI: an Ed2 access point holding a logical node, no server).
        private const string Scd = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<SCL xmlns=""http://www.iec.ch/61850/2003/SCL"" version=""2007"" revision=""B"">
  <Header id=""scd"" />
  <Communication>
    <SubNetwork name=""LAN1"" type=""8-MMS"">
      <ConnectedAP iedName=""PUB"" apName=""S1"">
        <GSE ldInst=""LD0"" cbName=""gcb1""><Address><P type=""APPID"">0001</P></Address></GSE>
      </ConnectedAP>
    </SubNetwork>
  </Communication>
  <IED name=""PUB"" manufacturer=""M"" type=""T"">
    <AccessPoint name=""S1"">
      <Server>
        <Authentication />
        <LDevice inst=""LD0"">
          <LN0 lnClass=""LLN0"" inst="""" lnType=""LLN0_T"">
            <DataSet name=""DS1"">
              <FCDA ldInst=""LD0"" prefix="""" lnClass=""XCBR"" lnInst=""1"" doName=""Pos"" daName=""stVal"" fc=""ST"" />
              <FCDA ldInst=""LD0"" prefix="""" lnClass=""XCBR"" lnInst=""1"" doName=""Pos"" daName=""q"" fc=""ST"" />
              <FCDA ldInst=""LD0"" prefix="""" lnClass=""XCBR"" lnInst=""1"" doName=""Pos"" fc=""ST"" />
            </DataSet>
            <GSEControl name=""gcb1"" datSet=""DS1"" appID=""GOOSE1"" confRev=""3"" />
            <GSEControl name=""gcb2"" appID=""GOOSE2"" />
            <SampledValueControl name=""msv1"" datSet=""DS1"" smvID=""SV1"" smpRate=""80"" nofASDU=""1""><SmvOpts /></SampledValueControl>
          </LN0>
          <LN lnClass=""XCBR"" inst=""1"" lnType=""XCBR_T"" prefix="""" />
        </LDevice>
      </Server>
    </AccessPoint>
  </IED>
  <IED name=""HMI"" manufacturer=""M"" type=""T"">
    <AccessPoint name=""AP1"">
      <Services><ClientServices bufReport=""true"" /></Services>
      <LN lnClass=""IHMI"" inst=""1"" lnType=""IHMI_T"" prefix="""" />
    </AccessPoint>
  </IED>
  <DataTypeTemplates>
    <LNodeType id=""LLN0_T"" lnClass=""LLN0""><DO name=""Mod"" type=""ENC_T"" /></LNodeType>
    <LNodeType id=""XCBR_T"" lnClass=""XCBR""><DO name=""Pos"" type=""DPC_T"" /></LNodeType>
    <LNodeType id=""IHMI_T"" lnClass=""IHMI""><DO name=""Mod"" type=""ENC_T"" /></LNodeType>
    <DOType id=""ENC_T"" cdc=""ENC""><DA name=""ctlModel"" fc=""CF"" bType=""Enum"" type=""ctlModelKind"" /></DOType>
    <DOType id=""DPC_T"" cdc=""DPC"">
      <DA name=""stVal"" fc=""ST"" bType=""Dbpos"" dchg=""true"" />
      <DA name=""q"" fc=""ST"" bType=""Quality"" qchg=""true"" />
      <DA name=""t"" fc=""ST"" bType=""Timestamp"" />
      <DA name=""ctlModel"" fc=""CF"" bType=""Enum"" type=""ctlModelKind"" />
    </DOType>
    <EnumType id=""ctlModelKind""><EnumVal ord=""0"">status-only</EnumVal></EnumType>
  </DataTypeTemplates>
</SCL>";

        private static SCL Parse(string xml)
        {
            // CIDLoader's own type can't load under Mono (029's Constants hold WPF brushes): map the file as it does.
            using (var reader = new StringReader(xml))
                return (SCL)new XmlSerializer(typeof(SCL)).Deserialize(reader);
        }

        [Fact]
        public void GooseAndSmvInputs_ShowThePublishersControlBlocksAndTheirDataSetEntries()
        {
            // IsGooseSelected is set before LoadSCL, so the first control list shows GOOSE blocks;
            // switching to SMV later takes an explicit SetLDevices.
            var vm = new MainViewModel { IsGooseSelected = true };
            vm.LoadSCL(Parse(Scd));

            IEDVM pub = vm.IEDs.Single(ied => ied.Model.name == "PUB");
            // gcb2 has no data set: it is not listed.
            ControlVM gcb = pub.LDevices.Single().Controls.Single();
            Assert.Equal("gcb1", gcb.Model.name);
            // RelatedConnectedAP and GSE come from the Communication section: ConnectedAP S1 of
            // PUB, which holds the GSE with cbName gcb1.
            Assert.Equal("S1", gcb.RelatedConnectedAP);
            Assert.Equal("gcb1", gcb.GSE.cbName);
            // All three rows of DS1 count, including the third, which has no daName and so stands
            // for a whole FCD.
            Assert.Equal(3, gcb.NumFCDAs);

            FCDAVM stVal = gcb.FCDAs[0], q = gcb.FCDAs[1], fcd = gcb.FCDAs[2];
            // IED, LDevice inst, prefix + lnClass + lnInst, doName and daName; the empty prefix
            // gives PUB/LD0/XCBR1.Pos.stVal.
            Assert.Equal("PUB/LD0/XCBR1.Pos.stVal", stVal.PublisherAssociatedData);
            Assert.Equal("Dbpos", stVal.AttribBType);
            Assert.True(q.IsQuality() && !stVal.IsQuality());
            Assert.Equal(stVal.FCDPath, q.FCDPath);
            // Read together, the three strings give appID, the control block reference (IED name
            // and LD inst joined, then LLN0.gcb1), the entry's position 0, the data set reference
            // and confRev 3, all separated by semicolons.
            Assert.Equal("GOOSE1;PUBLD0/LLN0.gcb1;0;PUBLD0/LLN0.DS1;3", stVal.SetRef + stVal.DSRef + stVal.ConfRev);

            // The FCD lists the attributes of its FC; they are entries of their own below it.
            Assert.Null(fcd.AttribBType);
            // The FCD's children come from DOType DPC_T: its ST attributes in template order,
            // without ctlModel, whose FC is CF.
            Assert.Equal(new[] { "stVal", "q", "t" }, fcd.FCDAs.Select(f => f.Model.daName));
            Assert.Same(fcd, fcd.FCDAs[2].ParentFCDVM);
            Assert.True(fcd.FCDAs[2].IsTimestamp());
            Assert.Equal(1, fcd.FCDAs[1].Position);
            Assert.Same(pub, fcd.FCDAs[1].GetParent<IEDVM>());
            Assert.Equal("stVal,q,t", fcd.GetGIGGIODAIsToAppend());
            // A child of the FCD carries position 2 in SetRef, which is the FCD's index in DS1,
            // not the child's own index 0.
            Assert.Equal("GOOSE1;PUBLD0/LLN0.gcb1;2", fcd.FCDAs[0].SetRef);

            vm.IsGooseSelected = false;
            // SetLDevices rebuilds the control list for the new selection; msv1 is the only SMV
            // control block.
            vm.SetLDevices();
            ControlVM msv = pub.LDevices.Single().Controls.Single();
            Assert.Equal("msv1", msv.Model.name);
            // The SCL has no SMV address for it.
            Assert.Null(msv.RelatedConnectedAP);
            // HMI's access point has no Server, so it gets no logical devices here.
            Assert.Empty(vm.IEDs.Single(ied => ied.Model.name == "HMI").LDevices);
        }

        [Fact]
        public void LoadSCL_BuildsTheSameSclAgainOnlyAfterTheTreeWasCleared()
        {
            SCL scl = Parse(Scd);
            var vm = new MainViewModel();
            vm.LoadSCL(scl);
            var first = vm.IEDs;

            // A second load of the same SCL leaves the existing collection in place while IEDs is
            // still set.
            vm.LoadSCL(scl);
            Assert.Same(first, vm.IEDs);

            vm.IEDs = null;
            vm.LoadSCL(scl);
            Assert.NotSame(first, vm.IEDs);
            Assert.Equal(2, vm.IEDs.Count);
        }

        [Fact]
        public void ReportClients_ShowTheLogicalNodesOfClientAccessPoints()
        {
            var vm = new MainViewModel();
            vm.LoadSCL(Parse(Scd));

            // Among report clients, only HMI is visible; PUB, whose access point has a server, is
            // not.
            Assert.False(vm.IEDs.Single(ied => ied.Model.name == "PUB").IsVisible);
            IEDVM hmi = vm.IEDs.Single(ied => ied.Model.name == "HMI");
            Assert.True(hmi.IsVisible);
            LNodeVM ln = Assert.IsType<LNodeVM>(hmi.AccessPoints.Single().Descendants.Single());
            Assert.Equal("AP1", ln.AccesPoint);
            // The IED name, an empty logical device part and prefix + lnClass + inst give
            // HMI//IHMI1.
            Assert.Equal("HMI//IHMI1", ln.ClientLN);
            Assert.Same(hmi, ln.parentIED);
        }
    }
}
