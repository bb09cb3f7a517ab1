/*
 * Checks what the import dialog's view model makes of a controller configuration built in memory
 * and a small substation description read through the XML serializer. Each test starts from the
 * Cid text, sometimes changed by string replacement, and from the tree that Controller builds. It
 * passes both to MainViewModel, then walks the view models from IED and logical device through
 * report control block and data set down to data object, asserting selection, positions and
 * invalid marks. One test also runs the mapping step on the chosen data object and checks the text
 * it produces and the indexes it rewrites on the signals.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using CIDImporter.Operators;
using CIDImporter.ViewModels;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ICFDataManager.Views;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Microsoft.Practices.Unity;
using Xunit;

namespace CIDImporter.Tests
{
    /// <summary>
    /// The tests share the process-wide container in UnitySingleton, so the dialog service is
    /// registered once for the class rather than once per test.
    /// </summary>
    public class CIDImporterTests
    {
        // BAY1 reports the position of its breaker (a DPC, FCDA on the whole data object) through rcb1.
        private const string Cid = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<SCL xmlns=""http://www.iec.ch/61850/2003/SCL"" version=""2007"" revision=""B"">
  <Header id=""cid"" />
  <IED name=""BAY1"" manufacturer=""M"" type=""T"">
    <AccessPoint name=""S1"">
      <Server>
        <Authentication />
        <LDevice inst=""CTRL"">
          <LN0 lnClass=""LLN0"" inst="""" lnType=""LLN0_T"">
            <DataSet name=""DS1"">
              <FCDA ldInst=""CTRL"" prefix="""" lnClass=""XCBR"" lnInst=""1"" doName=""Pos"" fc=""ST"" />
            </DataSet>
            <ReportControl name=""rcb1"" datSet=""DS1"" confRev=""1"" buffered=""true"" />
          </LN0>
          <LN lnClass=""XCBR"" inst=""1"" lnType=""XCBR_T"" prefix="""">
            <DOI name=""Pos""><DAI name=""d""><Val>Breaker</Val></DAI></DOI>
          </LN>
        </LDevice>
      </Server>
    </AccessPoint>
  </IED>
  <DataTypeTemplates>
    <LNodeType id=""LLN0_T"" lnClass=""LLN0""><DO name=""Mod"" type=""ENC_T"" /></LNodeType>
    <LNodeType id=""XCBR_T"" lnClass=""XCBR""><DO name=""Pos"" type=""DPC_T"" /></LNodeType>
    <DOType id=""ENC_T"" cdc=""ENC""><DA name=""ctlModel"" fc=""CF"" bType=""Enum"" type=""ctlModelKind"" /></DOType>
    <DOType id=""DPC_T"" cdc=""DPC"">
      <DA name=""stVal"" fc=""ST"" bType=""Dbpos"" />
      <DA name=""q"" fc=""ST"" bType=""Quality"" />
      <DA name=""t"" fc=""ST"" bType=""Timestamp"" />
      <DA name=""d"" fc=""DC"" bType=""VisString255"" />
      <DA name=""ctlModel"" fc=""CF"" bType=""Enum"" type=""ctlModelKind"" />
    </DOType>
    <EnumType id=""ctlModelKind""><EnumVal ord=""0"">status-only</EnumVal></EnumType>
  </DataTypeTemplates>
</SCL>";

        /// <summary>
        /// ShowDialog answers false and Show does nothing, so any prompt the import raises counts
        /// as declined and no window opens during a test.
        /// </summary>
        private class NoDialogs : IUIWindowDialogService
        {
            public bool? ShowDialog(DialogTypes type, string title, object datacontext) { return false; }
            public void Show(DialogTypes type, string title, object datacontext) { }
        }

        /// <summary>
        /// The runtime runs a static constructor once, before the class's first instance is made or
        /// its first static member is used.
        /// </summary>
        static CIDImporterTests()
        {
            // The shell registers its dialog service before any module runs; DataOperators resolves it when first used.
            UnitySingleton.Container.RegisterInstance<IUIWindowDialogService>(new NoDialogs());
        }

        /// <summary>
        /// Deserialize throws InvalidOperationException when the text doesn't fit the SCL mapping,
        /// so a broken replacement in a test fails at this point rather than in the assertions.
        /// </summary>
        private static SCL Parse(string xml)
        {
            // CIDLoader's own type can't load under Mono (029's Constants hold WPF brushes): map the file as it does.
            using (var reader = new StringReader(xml))
                return (SCL)new XmlSerializer(typeof(SCL)).Deserialize(reader);
        }

        /// <summary>
        /// Id and Name get the same text, and the value goes straight into the _value field.
        /// </summary>
        private static Attrib NewAttrib(string name, string value) => new Attrib { Id = name, Name = name, _value = value };

        /// <summary>
        /// The attributes are copied into a new ObservableCollection in the order they are given.
        /// </summary>
        private static Item NewItem(string tag, params Attrib[] attribs) => new Item { Tag = tag, Attributes = new ObservableCollection<Attrib>(attribs) };

        private static RsGroup NewRsGroup(string id, string name, string tag, params Item[] items)
        {
            // Items are appended to the group's own Items collection in argument order; with no
            // items the group stays empty.
            var group = new RsGroup { Id = id, Name = name, Tag = tag };
            items.ToList().ForEach(group.Items.Add);
            return group;
        }

        private static ResourceGroup NewResourceGroup(string id, params RsGroup[] groups)
        {
            // Groups are appended to the resource group's existing Groups collection in the order
            // given.
            var group = new ResourceGroup { Id = id };
            groups.ToList().ForEach(group.Groups.Add);
            return group;
        }

        private static ReferenceGroup NewReferenceGroup(string id, string name, string tag, ReferenceGroup[] refGroups, params ResourceGroup[] resGroups)
        {
            // A null refGroups means no child reference groups; resource groups are appended after
            // the children.
            var group = new ReferenceGroup { Id = id, Name = name, Tag = tag };
            (refGroups ?? new ReferenceGroup[0]).ToList().ForEach(group.ReferenceGroups.Add);
            resGroups.ToList().ForEach(group.ResourceGroups.Add);
            return group;
        }

        /// <summary>
        /// A controller that took BAY1 in an earlier import: BAY1 in its IED list (61850), rcb1 with the FCDA on Pos,
        /// single signals for Pos "off" and "on", and one for a value the file no longer gives.
        /// </summary>
        private static IED Controller(out Item[] signals)
        {
            // The Index values 7, 8 and 9 are the numbers the first test expects the mapping to
            // replace with 0 and 1 for the two Pos signals. The third signal names "Old", which
            // Pos in Cid doesn't have, so the import should list it as missing.
            signals = new[]
            {
                NewItem("CTRL/XCBR1.Pos.stVal/1", NewAttrib("Index", "7")),
                NewItem("CTRL/XCBR1.Pos.stVal/2", NewAttrib("Index", "8")),
                NewItem("CTRL/XCBR1.Old.stVal/0", NewAttrib("Index", "9")),
            };
            // The tag "rcb1" and the path "CTRL/XCBR1.Pos" equal the ReportControl name and the
            // FCDA's ldInst/lnClass+lnInst.doName in Cid. The first test expects this block to be
            // linked to its controller entry (RCBInICF).
            ReferenceGroup rcb = NewReferenceGroup("BRCB1", "BRCBRefGrp", "rcb1", new[]
            {
                NewReferenceGroup("Rpt", "Rpt", null, null, NewResourceGroup("FCDAs", NewRsGroup("FCDAGrp", "FCDAGrp", null, NewItem(null, NewAttrib("FCDAPath", "CTRL/XCBR1.Pos")))))
            });
            // The logical device name "CTRL" equals the LDevice inst in Cid.
            ReferenceGroup ld = NewReferenceGroup("LD1", "DispositivosLogicosRefGrp", null, new[] { rcb }, NewResourceGroup("Mandos", NewRsGroup("MandosGrp", "MandosGrp", null)));
            ld.Features = new Features();
            ld.Features.Attributes.Add(NewAttrib("NameDispositivoLogico", "CTRL"));

            var references = new References { Id = "References" };
            // BAY1 is entered twice: once in the plain IED list with id 3, and once as the 61850
            // group "IED3", tagged BAY1, that holds the logical device.
            references.ReferenceGroups.Add(NewReferenceGroup("IEDRefGrp", "IEDRefGrp", null, null,
                NewResourceGroup("IEDs", NewRsGroup("IEDGrp", "IEDGrp", null, NewItem(null, NewAttrib("IED_name", "BAY1"), NewAttrib("IED_id", "3"), NewAttrib("IED_control", "6"))))));
            references.ReferenceGroups.Add(NewReferenceGroup("IEDs61850RefGrp", "IEDs61850RefGrp", null, new[] { NewReferenceGroup("IED3", "IED61850RefGrp", "BAY1", new[] { ld }) }));

            // Every signal category holds an RsGroup tagged BAY1. The last test empties
            // SubstDigCounters and expects BAY1 to be invalid, so at least that group must be
            // present.
            var substDataBase = NewReferenceGroup("SubstDataBase", "SubstDataBase", null, new[]
            {
                NewReferenceGroup("SubstDigSig", null, null, null, NewResourceGroup("SubstSingleDig", NewRsGroup("g1", null, "BAY1", signals))),
                NewReferenceGroup("SubstMEAs", null, null, null, NewResourceGroup("SubstMEAs", NewRsGroup("g2", null, "BAY1"))),
                NewReferenceGroup("SubstDigCounters", null, null, null, NewResourceGroup("SubstDigCounters", NewRsGroup("g3", null, "BAY1"))),
                NewReferenceGroup("SubstDigCmds", null, null, null, NewResourceGroup("SubstDigCmdsResGrp", NewRsGroup("g4", null, "BAY1"))),
                NewReferenceGroup("SubstISMs", null, null, null, NewResourceGroup("SubstISMs", NewRsGroup("g5", null, "BAY1"))),
            });
            var resources = new Resources { Id = "Resources" };
            resources.ReferenceGroups.Add(substDataBase);

            return new IED { References = references, Resources = resources };
        }

        [Fact]
        public void ReimportOfACid_KeepsTheMappedReportAndSignalsAndRebuildsTheirTextCFG()
        {
            IED controller = Controller(out Item[] signals);

            var dialog = new MainViewModel(Parse(Cid), controller, false);

            IEDVM bay1 = Assert.Single(dialog.IEDList);
            Assert.False(bay1.InvalidIED);
            // Each Single call also asserts that exactly one element exists at that level.
            ReportControlVM rcb = bay1.LDevices.Single().LNodesWithRCB.Single().ReportControlBlocks.Single();
            Assert.NotNull(rcb.RCBInICF);
            FCDAVM fcda = rcb.DataSet.FCDAs.Single();
            Assert.True(fcda.IsSelected);
            Assert.Equal(true, rcb.IsSelected);
            // stVal values with a signal in the controller stay chosen; the signal of a value the file lacks is dropped.
            DAVM stVal = fcda.PointedDO.DAs.Single(da => da.Model.name == "stVal");
            // Only "off" and "on" are expected, the two stVal values whose signals have tags
            // ending in /1 and /2.
            Assert.Equal(new[] { "off", "on" }, stVal.ValuesForDai.Where(val => val.IsSelected).Select(val => val.Value));
            Assert.Equal(new[] { signals[2] }, bay1.SignalsMissingInCID);

            // The mapping is given the data object the FCDA points to and the instance that goes
            // with it; Map holds one entry per attribute it maps.
            var mapping = new MapDataToCPT.DataInsert();
            mapping.InsertDataInCPT(fcda.PointedDO, fcda.PointedDAI);

            // Position of the attribute in the data object, the enumerated values with their new signal indexes,
            // then quality and time referring to those signals.
            Assert.Equal(new[] { "stVal", "q", "t" }, mapping.Map.Select(m => m.DAName));
            Assert.Equal(new[] { "0,P,MS,2,1,0,2,1", "1,P,Q,MS,2,0,1", "2,P,T,MS,2,0,1" }, mapping.Map.Select(m => m.TextCFG));
            // After mapping, the first two signals carry Index 0 and 1 instead of 7 and 8.
            Assert.Equal(new[] { "0", "1" }, signals.Take(2).Select(s => s.GetAttribByName("Index")._value));
            Assert.Equal("RO", signals[0].GetAttribByName("Index").ValKind);
        }

        [Fact]
        public void ReimportOfACid_KeepsTheSignalsValuesOfAnAttributeThatIsNotChosenByDefault()
        {
            // ctlModel offers two values; only "direct-with-normal-security" has a signal in the controller.
            string cid = Cid.Replace(@"<EnumVal ord=""0"">status-only</EnumVal>",
                @"<EnumVal ord=""0"">status-only</EnumVal><EnumVal ord=""1"">direct-with-normal-security</EnumVal>");
            IED controller = Controller(out _);
            // GetReferencedElement takes a path written between % signs and returns the
            // single-signal resource group of the controller built above.
            RsGroup single = ((ResourceGroup)DataOperators.GetReferencedElement("%$.Resources.SubstDataBase.SubstDigSig.SubstSingleDig%", controller)).Groups.Single();
            single.Items.Add(NewItem("CTRL/XCBR1.Pos.ctlModel/1", NewAttrib("Index", "10")));

            var dialog = new MainViewModel(Parse(cid), controller, false);

            DAVM ctlModel = dialog.IEDList.Single().LDevices.Single().LNodesWithRCB.Single().ReportControlBlocks.Single()
                .DataSet.FCDAs.Single().PointedDO.DAs.Single(da => da.Model.name == "ctlModel");
            // ctlModel must be selected here because of the signal the controller already holds.
            Assert.Equal(true, ctlModel.IsSelected);
            Assert.Equal(new[] { "direct-with-normal-security" }, ctlModel.ValuesForDai.Where(val => val.IsSelected).Select(val => val.Value));
        }

        [Fact]
        public void PositionsInADataObjectWhoseSubObjectTheFileLeavesOut_CountOnlyTheAttributes()
        {
            // Pos's type starts with a sub object for which the file's instance of Pos holds no SDI.
            string cid = Cid.Replace(@"<DOType id=""DPC_T"" cdc=""DPC"">", @"<DOType id=""DPC_T"" cdc=""DPC""><SDO name=""sub"" type=""SUB_T"" />")
                .Replace(@"<EnumType ", @"<DOType id=""SUB_T"" cdc=""SPS""><DA name=""stVal"" fc=""ST"" bType=""BOOLEAN"" /></DOType><EnumType ");
            var dialog = new MainViewModel(Parse(cid), Controller(out _), false);
            DOVM pos = dialog.IEDList.Single().LDevices.Single().LNodesWithRCB.Single().ReportControlBlocks.Single().DataSet.FCDAs.Single().PointedDO;

            // With the SDO counted, stVal, q and t would be 1, 2 and 3. The expected 0, 1 and 2
            // show that a sub object without an SDI doesn't take a position.
            Assert.Equal(new[] { "0", "1", "2" }, new[] { "stVal", "q", "t" }.Select(name => pos.DAs.Single(da => da.Model.name == name).GetPosition()));
        }

        [Fact]
        public void SubObjectsBelowTheFirstLevel_TakeTheirSDIFromTheInstance()
        {
            // Pos's type has a sub object "sub", whose type has a sub object "inner"; the file's instance of Pos holds both SDIs.
            string cid = Cid.Replace(@"<DOType id=""DPC_T"" cdc=""DPC"">", @"<DOType id=""DPC_T"" cdc=""DPC""><SDO name=""sub"" type=""SUB_T"" />")
                .Replace(@"<EnumType ", @"<DOType id=""SUB_T"" cdc=""SPS""><SDO name=""inner"" type=""INNER_T"" /></DOType>" +
                    @"<DOType id=""INNER_T"" cdc=""SPS""><DA name=""d"" fc=""DC"" bType=""VisString255"" /></DOType><EnumType ")
                .Replace(@"<DOI name=""Pos"">", @"<DOI name=""Pos""><SDI name=""sub""><SDI name=""inner"" desc=""Inner part""><DAI name=""d""><Val>Deep</Val></DAI></SDI></SDI>");
            var dialog = new MainViewModel(Parse(cid), Controller(out _), false);
            DOVM pos = dialog.IEDList.Single().LDevices.Single().LNodesWithRCB.Single().ReportControlBlocks.Single().DataSet.FCDAs.Single().PointedDO;

            // Each level has exactly one sub object: sub under Pos and inner under sub.
            DOVM inner = pos.SDOs.Single().SDOs.Single();
            Assert.Equal("Inner part", inner.Desc);
            // The value comes from the instance's DAI ("Deep"), not from the type, which gives "d"
            // no value.
            Assert.Equal("Deep", inner.GetDAIOrDAValueinPath("d"));
        }

        [Fact]
        public void ImportIntoAControllerThatLacksTheIEDsCounterGroup_MarksTheIEDInvalid()
        {
            IED controller = Controller(out _);
            ((ResourceGroup)DataOperators.GetReferencedElement("%$.Resources.SubstDataBase.SubstDigCounters.SubstDigCounters%", controller)).Groups.Clear();

            var dialog = new MainViewModel(Parse(Cid), controller, false);

            Assert.True(Assert.Single(dialog.IEDList).InvalidIED);
        }
    }
}
