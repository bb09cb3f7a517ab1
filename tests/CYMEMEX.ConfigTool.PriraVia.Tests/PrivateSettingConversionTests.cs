using System.Collections.Generic;
using System.Reflection;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using Xunit;

namespace CYMEMEX.ConfigTool.PriraVia.Tests
{
    /// <summary>
    /// A private setting's CID value is turned into the settings editor's form (GetPrivateSettingsInfo ->
    /// NormalizePrivateSettingValueFromCIDToZP -> ConvertValueCIDToZPFormat) before the exchange file is written. The
    /// rest of the exchange reaches 029's Constants/GlobalVariables, which can't load under Mono; these members don't.
    /// </summary>
    public class PrivateSettingConversionTests
    {
        static PrivateSettingConversionTests()
        {
            // The module's build engine takes its event aggregator from the shared container, as in the program.
            UnitySingleton.Container.RegisterInstance<IEventAggregator>(new EventAggregator());
        }

        private static string CidToZp(string cidValue, string funConv, string funParams, string storedZpValue)
        {
            Setting.SettingInfo info = new Setting.SettingInfo
            {
                acronym = "PRIV1",
                dataType = "OCTET2",
                zpDataType = "INT",
                numTablas = 1,
                nFunConv = funConv,
                paramFunconv = funParams,
                nparamsFunConv = (ushort)funParams.Split(',').Length,
                ValuesInZplusFormat = new List<string> { storedZpValue },
            };
            MethodInfo normalize = typeof(PriraVia).GetMethod("NormalizePrivateSettingValueFromCIDToZP", BindingFlags.NonPublic | BindingFlags.Static);
            return (string)normalize.Invoke(null, new object[] { cidValue, info, 0 });
        }

        [Fact]
        public void BitMoveKeepsTheStoredEditorValueAndSetsTheMovedBit()
        {
            // Bit 3 of the CID octets goes to bit 0 of the editor value "4".
            Assert.Equal("5", CidToZp("0800", "BITMOVE", "0,1,0,3", "4"));
        }

        [Fact]
        public void EnumeratedAndWordMoveConversionsGiveTheEditorValue()
        {
            // CID "0B00" is the second entry of the table, "2" in the editor.
            Assert.Equal("2", CidToZp("0B00", "CONVERSIONENUMERADA", "0,2,0A00,1,0B00,2", "null"));
            // Word 1 of the CID (0x0B) goes to word 0 of the stored editor value.
            Assert.Equal("112", CidToZp("0A0B", "WORDMOVE", "0,1,0,1", "0102"));
        }

        [Fact]
        public void WordMoveWithoutAStoredEditorValueGivesTheMovedWord()
        {
            // Each table starts as "null" in GetPrivateSettingsInfo, so this is the first read of every table.
            Assert.Equal("11", CidToZp("0A0B", "WORDMOVE", "0,1,0,1", "null"));
        }

        [Fact]
        public void MacAddressComesBackFromTheEditorAsItWasSent()
        {
            Setting.SettingInfo info = new Setting.SettingInfo { acronym = "MAC1", dataType = "OCTET6", zpDataType = "MAC", numTablas = 1 };
            string zp = (string)typeof(PriraVia).GetMethod("NormalizePrivateSettingValueFromCIDToZP", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { "001A2B3C4D0E", info, 0 });
            Assert.Equal("00-1A-2B-3C-4D-0E", zp);
            string cid = (string)typeof(PriraVia).GetMethod("ConvertAndNormalizeValue", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { zp, info, 0 });
            Assert.Equal("001A2B3C4D0E", cid);
        }
    }
}
