/*
 * Tests the SCL model classes on a small CID held as a string: mapping it with XmlSerializer and
 * writing it back in the same element order, validating against the Ed2 schema, resolving paths
 * with SCLNavigator, checking FCDA and ExtRef references against the model, and copying values
 * between ICF attributes and DAIs with SyncIEDWithCID. Each test parses its own SCL from the Cid
 * text, so edits to the model stay within that test. Tests that go through SyncIEDWithCID first
 * put a dialog service that answers nothing into the shared Unity container.
 */
using System.IO;
using System.Linq;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ICFDataManager.Views;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Microsoft.Practices.Unity;
using System.Xml.Linq;
using System.Xml.Serialization;
using Cymemex.Common.XMLLibrary;
using Xunit;

namespace Cymemex.Common.ICFDataManager.Tests
{
    public class CIDLoaderTests
    {
        /// <summary>
        /// One IED whose LN0 holds dataset DS1 with one FCDA (XCBR 1, Pos, stVal, ST) that the
        /// templates back through XCBR_T and DPC_T, GOOSE control GCB1 over DS1 with a matching GSE
        /// address, and DOI Mod with ctlModel set to status-only and a nested SDI origin holding
        /// DAI orCat.
        /// </summary>
        private const string Cid = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<SCL xmlns=""http://www.iec.ch/61850/2003/SCL"" version=""2007"" revision=""B"">
  <Header id=""test"" toolID=""someTool"" />
  <Communication>
    <SubNetwork name=""LAN1"" type=""8-MMS"">
      <ConnectedAP iedName=""IED1"" apName=""S1"">
        <Address><P type=""IP"">10.0.0.10</P></Address>
        <GSE ldInst=""LD0"" cbName=""GCB1""><Address><P type=""APPID"">0001</P></Address></GSE>
      </ConnectedAP>
    </SubNetwork>
  </Communication>
  <IED name=""IED1"" manufacturer=""M"" type=""T"">
    <AccessPoint name=""S1"">
      <Server>
        <Authentication />
        <LDevice inst=""LD0"">
          <LN0 lnClass=""LLN0"" inst="""" lnType=""LLN0_T"">
            <DataSet name=""DS1"">
              <FCDA ldInst=""LD0"" prefix="""" lnClass=""XCBR"" lnInst=""1"" doName=""Pos"" daName=""stVal"" fc=""ST"" />
            </DataSet>
            <GSEControl name=""GCB1"" datSet=""DS1"" appID=""G1"" confRev=""1"" />
            <DOI name=""Mod""><DAI name=""ctlModel""><Val>status-only</Val></DAI><SDI name=""origin""><DAI name=""orCat""><Val>remote-control</Val></DAI></SDI></DOI>
          </LN0>
          <LN lnClass=""XCBR"" inst=""1"" lnType=""XCBR_T"" prefix="""" />
        </LDevice>
      </Server>
    </AccessPoint>
  </IED>
  <DataTypeTemplates>
    <LNodeType id=""LLN0_T"" lnClass=""LLN0""><DO name=""Mod"" type=""ENC_T"" /></LNodeType>
    <LNodeType id=""XCBR_T"" lnClass=""XCBR""><DO name=""Pos"" type=""DPC_T"" /></LNodeType>
    <DOType id=""ENC_T"" cdc=""ENC""><DA name=""ctlModel"" fc=""CF"" bType=""Enum"" type=""ctlModelKind"" /></DOType>
    <DOType id=""DPC_T"" cdc=""DPC""><DA name=""stVal"" fc=""ST"" bType=""Dbpos"" dchg=""true"" /></DOType>
    <EnumType id=""ctlModelKind""><EnumVal ord=""0"">status-only</EnumVal><EnumVal ord=""1"">direct-with-normal-security</EnumVal></EnumType>
  </DataTypeTemplates>
</SCL>";

        private static SCL Parse(string xml)
        {
            // CIDLoader deserializes with XmlSerializer(typeof(SCL)); its own type can't load under Mono (it reads 029's
            // Constants, which holds WPF brushes), so the test maps the file the same way.
            using (var reader = new StringReader(xml))
                return (SCL)new XmlSerializer(typeof(SCL)).Deserialize(reader);
        }

        [Fact]
        public void SclClasses_MapACidFileAndWriteItBack()
        {
            SCL scl = Parse(Cid);

            tIED ied = Assert.Single(scl.IED);
            Assert.Equal("IED1", ied.name);
            tLDevice ld = Assert.Single(ied.AccessPoint.Single().Server.Single().LDevice);
            Assert.Equal(tFCEnum.ST, ld.LN0.DataSet.Single().FCDA.Single().fc);
            // Items holds both the DAIs and the SDIs of the DOI; ctlModel is its only direct DAI.
            Assert.Equal("status-only", ld.LN0.DOI.Single().Items.OfType<tDAI>().Single().Val.Single().Value);

            var text = new StringWriter();
            // Written back with no namespace map and parsed again, the address, the control block
            // name and both LNodeTypes must survive.
            new XmlSerializer(typeof(SCL)).Serialize(text, scl);
            SCL again = Parse(text.ToString());

            Assert.Equal("10.0.0.10", again.Communication.SubNetwork.Single().ConnectedAP.Single().Address.Single().Value);
            Assert.Equal("GCB1", again.IED.Single().AccessPoint.Single().Server.Single().LDevice.Single().LN0.GSEControl.Single().name);
            Assert.Equal(2, again.DataTypeTemplates.LNodeType.Length);
        }

        // The test CID with a Private before the Header, a ReportControl without TrgOps, Text, Private and IEDName in the
        // GSEControl and AccessControl ending the LDevice; its GSE has no MinTime/MaxTime.
        private static XDocument CidWithPrivates()
        {
            XDocument doc = XDocument.Parse(Cid);
            XNamespace scl = doc.Root.Name.Namespace;
            // AddFirst makes the Private the first child of SCL, ahead of Header.
            doc.Root.AddFirst(new XElement(scl + "Private", new XAttribute("type", "cymemex_Info"), "kept"));
            XElement ld = doc.Descendants(scl + "LDevice").Single();
            // Add appends, so AccessControl follows both logical nodes.
            ld.Add(new XElement(scl + "AccessControl", "any"));
            // Placed right after DS1; once the GSEControl moves, LN0 reads DataSet, ReportControl,
            // DOI, GSEControl.
            ld.Descendants(scl + "DataSet").Single().AddAfterSelf(new XElement(scl + "ReportControl", new XAttribute("name", "RCB1"),
                new XAttribute("datSet", "DS1"), new XAttribute("rptID", "R1"), new XAttribute("confRev", "1"), new XElement(scl + "OptFields")));
            // The GSEControl goes after the DOI, where the schema puts it.
            XElement gcb = ld.Descendants(scl + "GSEControl").Single();
            gcb.Remove();
            // Text, Private and IEDName become the GSEControl's children in that order.
            gcb.Add(new XElement(scl + "Text", "goose"), new XElement(scl + "Private", new XAttribute("type", "cymemex_GCB"), "p"),
                new XElement(scl + "IEDName", "IED2"));
            // Appended last, so LN0 ends with the GSEControl after the DOI.
            ld.Element(scl + "LN0").Add(gcb);
            return doc;
        }

        /// <summary>
        /// One line per element in document order, indented one space per ancestor and named
        /// without namespace, so two documents compare equal when they have the same elements
        /// nested the same way, whatever their prefixes, attributes or text.
        /// </summary>
        private static string ElementsInOrder(XDocument doc)
        {
            return string.Join("\n", doc.Descendants().Select(e => new string(' ', e.Ancestors().Count()) + e.Name.LocalName));
        }

        [Fact]
        public void SclClasses_WriteACidBackWithTheSameElementsInOrder_AndTheEd2SchemaAcceptsIt()
        {
            // CIDLoader.SaveCID2File's path: the shared serializer over the model, with the SCL namespace as default.
            var ns = new XmlSerializerNamespaces();
            // The empty prefix makes the SCL namespace the default one, so the written elements
            // carry no prefix.
            ns.Add("", "http://www.iec.ch/61850/2003/SCL");
            ns.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");
            var text = new StringWriter();
            XDocument cid = CidWithPrivates();
            // The edited document goes through Parse, so the model itself must carry the added
            // Private, Text, IEDName, ReportControl and AccessControl elements.
            new XmlSerializer(typeof(SCL)).Serialize(text, Parse(cid.ToString()), ns);
            XDocument written = XDocument.Parse(text.ToString());

            // Equal listings mean nothing was dropped, added or reordered on the way through the
            // model.
            Assert.Equal(ElementsInOrder(cid), ElementsInOrder(written));

            // CIDFileHandler.Validate's check, against the schema shipped for version 2007 revision B.
            string schema = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Schema", "IEC61850", "Ed2", "SCL.xsd");
            Assert.True(new XmlSchemaValidator().ValidXmlDoc(cid, schema));
            Assert.True(new XmlSchemaValidator().ValidXmlDoc(written, schema));
            written.Root.Element(written.Root.Name.Namespace + "Header").Remove();
            // Without Header the schema must refuse the file, which shows the validator applies
            // it.
            Assert.False(new XmlSchemaValidator().ValidXmlDoc(written, schema));
        }

        [Fact]
        public void CheckFCDA_AcceptsAReferenceTheModelHoldsAndRejectsOthers()
        {
            SCL scl = Parse(Cid);
            tFCDA fcda = scl.IED[0].AccessPoint[0].Server[0].LDevice[0].LN0.DataSet[0].FCDA[0];

            // Accepted: the model has LN XCBR 1, and DPC_T gives Pos an stVal with fc ST.
            Assert.True(fcda.CheckFCDA(scl));
            // Refused: there is no XCBR with inst 2.
            Assert.False(new tFCDA { ldInst = "LD0", lnClass = "XCBR", lnInst = "2", doName = "Pos", daName = "stVal", fc = tFCEnum.ST }.CheckFCDA(scl));
            // Refused: DPC_T has no q attribute.
            Assert.False(new tFCDA { ldInst = "LD0", lnClass = "XCBR", lnInst = "1", doName = "Pos", daName = "q", fc = tFCEnum.ST }.CheckFCDA(scl));
        }

        private class NoDialogs : IUIWindowDialogService
        {
            /// <summary>
            /// Answers every dialog with false and shows nothing, so no window is needed.
            /// </summary>
            public bool? ShowDialog(DialogTypes type, string title, object datacontext) { return false; }
            public void Show(DialogTypes type, string title, object datacontext) { }
        }

        /// <summary>
        /// Path to the Mod DOI of LN0 in LD0; the tests below extend it to its DAIs and SDIs.
        /// </summary>
        private const string Mod = "IED/AccessPoint/Server/LDevice[@inst='LD0']/LN0/DOI[@name='Mod']";

        [Fact]
        public void SclNavigator_FindsDAIsAndNestedSDIsFromTheObjectItIsGiven()
        {
            var navigator = new SCLNavigator(Parse(Cid));

            // An @name step returns the attribute's string; other steps return the model object.
            Assert.Equal("IED1", navigator.SelectedObject("IED/@name"));
            tDAI ctlModel = Assert.IsType<tDAI>(navigator.SelectedObject(Mod + "/DAI[@name='ctlModel']"));
            // The program's paths name a nested SDI "DAI" (OnTriggerCID) or "SDI" (the sclpaths of the ICF).
            Assert.Equal("origin", Assert.IsType<tSDI>(navigator.SelectedObject(Mod + "/DAI[@name='origin']")).name);
            // Once the SDI is reached, the next step finds the DAI nested in it.
            Assert.Equal("orCat", Assert.IsType<tDAI>(navigator.SelectedObject(Mod + "/SDI[@name='origin']/DAI[@name='orCat']")).name);
            // A navigator built on a DAI resolves paths relative to it, so Val gives its value
            // object.
            Assert.Equal("status-only", Assert.IsType<tVal>(new SCLNavigator(ctlModel).SelectedObject("Val")).Value);
        }

        [Fact]
        public void InitializeCID_TakesAnAttribFromTheCidAndSyncCIDwithICFDataWritesItBack()
        {
            // The shell registers its dialog service before DataOperators is first used; the IED has its 61850 limits.
            UnitySingleton.Container.RegisterInstance<IUIWindowDialogService>(new NoDialogs());
            SCL scl = Parse(Cid);
            // The attribute is tied to the ctlModel DAI only by its SCL path; its value starts
            // unset.
            var attrib = new Attrib { Id = "ctlModel", Name = "ctlModel", _sclpath = Mod + "/DAI[@name='ctlModel']" };
            var limits = new Group { Id = "61850Limits" };
            // EnumValToCID is set to "text", and with it the new value is expected in the DAI as
            // the enumeration's text.
            limits.Attributes.Add(new Attrib { Id = "EnumValToCID", _value = "text" });
            var ied = new IED { Features = new Features { Id = "Features" } };
            ied.Features.Groups.Add(limits);
            ied.Features.Attributes.Add(attrib);
            ied.SetHierarchy();

            SyncIEDWithCID.InitializeCID(scl, ied);
            // InitializeCID copied the DAI's value into the attribute.
            Assert.Equal("status-only", attrib._value);

            attrib._value = "direct-with-normal-security";
            // After the attribute changes, the sync reports true and the DAI's value at index 0
            // holds the new text.
            Assert.True(SyncIEDWithCID.SyncCIDwithICFData(ied, scl));
            Assert.Equal("direct-with-normal-security", scl.IED[0].AccessPoint[0].Server[0].LDevice[0].LN0.DOI[0].GetDAI("ctlModel").GetValue(0));
        }

        [Fact]
        public void InitializeCID_LeavesTheValueOfAnAttribWhosePathEndsAtALogicalNode()
        {
            // Registered again because any of these tests may run first.
            UnitySingleton.Container.RegisterInstance<IUIWindowDialogService>(new NoDialogs());
            // The path stops at the XCBR logical node, which has no value to read.
            var attrib = new Attrib { Id = "XCBR1", Name = "XCBR1", _value = "on", _sclpath = "IED/AccessPoint/Server/LDevice[@inst='LD0']/LN[@lnClass='XCBR' and @inst='1']" };
            var ied = new IED { Features = new Features { Id = "Features" } };
            ied.Features.Attributes.Add(attrib);
            ied.SetHierarchy();

            SyncIEDWithCID.InitializeCID(Parse(Cid), ied);
            // The attribute keeps the value it already had.
            Assert.Equal("on", attrib._value);
        }

        [Fact]
        public void GetSourceFCDA_ExtRefToAWholeDO_FindsTheFCDAOfThatDO()
        {
            SCL scl = Parse(Cid);
            // No daName: the reference is to the whole Pos DO, reached through GOOSE control GCB1
            // in LD0.
            var extRef = new tExtRef
            {
                iedName = "IED1", ldInst = "LD0", prefix = "", lnClass = "XCBR", lnInst = "1", doName = "Pos",
                serviceType = tServiceType.GOOSE, serviceTypeSpecified = true, srcLDInst = "LD0", srcCBName = "GCB1"
            };

            tFCDA fcda = extRef.GetSourceFCDA(scl);

            // Same, not just equal: the FCDA instance inside DS1 is returned.
            Assert.Same(scl.IED[0].AccessPoint[0].Server[0].LDevice[0].LN0.DataSet[0].FCDA[0], fcda);
        }

        [Fact]
        public void GetDOIDictionary_LogicalNodeWithoutDOIs_StillIndexesTheOtherDOIs()
        {
            SCL scl = Parse(Cid);
            // Only LN0 has DOIs; the XCBR node has none.
            tDOI mod = scl.IED[0].AccessPoint[0].Server[0].LDevice[0].LN0.DOI[0];
            mod.SetIntId("ID_MOD");

            // Keyed by intId, so ID_MOD finds Mod even though XCBR contributes no DOI.
            ILookup<string, tDOI> dois = scl.IED[0].GetDOIDictionary();

            Assert.Same(mod, dois["ID_MOD"].Single());
        }

        [Fact]
        public void SetValue_SettingGroupPastTheLastValue_StoresTheOneBasedGroupNumber()
        {
            // A single value, for group 1.
            var dai = new tDAI { Val = new[] { new tVal { sGroup = 1, sGroupSpecified = true, Value = "10" } } };

            // Group index 2 lies past the only value, at index 0, so a value is added; the test
            // expects true and the new value stored with sGroup 3, the index plus one.
            Assert.True(dai.SetValue("30", 2));

            Assert.Equal(3u, dai.Val.Last().sGroup);
        }
    }
}
