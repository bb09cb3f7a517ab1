using System.Collections.ObjectModel;
using Cymemex.Common.ICFDataManager.Models;
using Xunit;

namespace Cymemex.Common.ICFDataManager.Tests
{
    public class DataUnitTests
    {
        private static Attrib NewAttrib(string defaultValue, string value)
        {
            return new Attrib { _defaultValue = defaultValue, _value = value };
        }

        // A template (dummy item) as IEDFeatures builds one: its Parent is a group of the tree, it is none
        // of the group's children, and its units have it as their TopMostParent.
        private static Attrib NewDummyAttrib(DataUnit parent, string defaultValue, string value)
        {
            Attrib attrib = NewAttrib(defaultValue, value);
            Item dummy = new Item { Attributes = new ObservableCollection<Attrib> { attrib }, Parent = parent };
            attrib.Parent = dummy;
            attrib.TopMostParent = dummy;
            return attrib;
        }

        [Fact]
        public void SetChildrenAttribsValueToDefaultValue_ReachesTheTemplatesBelowOnlyWithSetDummies()
        {
            Group root = new Group();
            Group group = new Group { Parent = root };
            Attrib own = NewAttrib("1", "edited");
            Attrib noDefault = NewAttrib(null, "edited");
            group.Attributes.Add(own);
            group.Attributes.Add(noDefault);
            root.Groups.Add(group);
            Attrib dummyBelow = NewDummyAttrib(group, "2", "edited");
            Attrib dummyElsewhere = NewDummyAttrib(new Group(), "3", "edited");

            root.SetChildrenAttribsValueToDefaultValue();
            Assert.Equal("1", own._value);
            Assert.Equal(string.Empty, noDefault._value);
            Assert.Equal("edited", dummyBelow._value);

            root.SetChildrenAttribsValueToDefaultValue(setDummies: true);
            Assert.Equal("2", dummyBelow._value);
            Assert.Equal("edited", dummyElsewhere._value);

            // The template's own reset (ResetDummy) needs no flag.
            dummyElsewhere.Parent.SetChildrenAttribsValueToDefaultValue();
            Assert.Equal("3", dummyElsewhere._value);
        }

        [Fact]
        public void ActionWithParameters_ListsItsChildrenWithoutThrowing()
        {
            // A header action's parameters are no data units, so they are no children in the tree.
            _Action action = new _Action();
            action.Pars.Add(new _Par { Id = "1", Valor = "x" });
            Assert.Empty(action.getAllChildren);
        }

        [Fact]
        public void AddSLDiagram_KeepsTheFirstDiagramOfAnHMIInItsList()
        {
            HMI hmi = new HMI();
            Assert.Empty(hmi.getAllChildren);
            SLDiagram sld = new SLDiagram(hmi);
            hmi.addSLDiagram(sld);

            Assert.Equal(new DataUnit[] { hmi.SLDList }, hmi.getAllChildren);
            Assert.Equal(new[] { sld }, hmi.SLDList.SLDs);
            Assert.Same(hmi.SLDList, sld.Parent);
            Assert.True(hmi.IsIDInUse(sld.ID, "SLD"));
        }

        [Fact]
        public void FillConvFuncInfoFilesetFormat_StoresTheParameterCountOfTheLine()
        {
            // id, DOI id, DAI name, table count, function, parameter count, then the parameters.
            Setting.SettingInfoDM settingInfo = new Setting.SettingInfoDM();
            settingInfo.AddDoi("D1", "setMag");
            Setting.FillConvFuncInfoFilesetFormat(new[] { "S1", "D1", "setMag", "1", "1", "2", "10", "3" }, ref settingInfo, 4);

            Assert.Equal("1", settingInfo.intdois[0].nFunConv);
            Assert.Equal(2, settingInfo.intdois[0].nparamsFunConv);
            Assert.Equal("10,3", settingInfo.intdois[0].paramFunconv);
        }
    }
}
