/*
 * Checks private members of LogicBuild through reflection. Call invokes a member by name, and
 * Field then reads the flags or data that call left behind. The tests cover the template-function
 * parsers for signal masks, value masks, attribute pairs and table relations. They also cover
 * metaVar substitution and WriteValueToByteList, which appends a value's bytes to a list in the
 * layout its format names and reports with a bool whether the value fit.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure.DependencyInjection;
using LogicBuildSpace;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using Xunit;

namespace LogicBuildSpace.Tests
{
    /// <summary>
    /// The build engine's template syntax checks and its byte encoding. The build's own members are private and most of
    /// its paths reach 029's Constants/GlobalVariables or the model's DataSource, which can't load under Mono, so these
    /// tests call the members the template functions use, through reflection, on inputs that stay off those paths.
    /// </summary>
    public class LogicBuildTests
    {
        /// <summary>
        /// xUnit builds the class once per test, so each test gets its own LogicBuild. The flags
        /// and importDataSet read afterwards reflect only that test's calls.
        /// </summary>
        private readonly LogicBuild build;

        static LogicBuildTests()
        {
            // LogicBuild takes its event aggregator from the shared container when it is built, as the module does.
            UnitySingleton.Container.RegisterInstance<IEventAggregator>(new EventAggregator());
        }

        public LogicBuildTests()
        {
            build = new LogicBuild();
        }

        /// <summary>
        /// Picks the single method with this name and argument count, public or not, static or
        /// instance. Single throws if none or several match, and Invoke wraps anything the member
        /// throws in a TargetInvocationException.
        /// </summary>
        private object Call(string name, params object[] args)
        {
            MethodInfo method = typeof(LogicBuild).GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
                .Single(m => m.Name == name && m.GetParameters().Length == args.Length);
            return method.Invoke(build, args);
        }

        private T Field<T>(string name)
        {
            return (T)typeof(LogicBuild).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(build);
        }

        private bool Write(List<byte> bytes, string format, string value)
        {
            return (bool)Call("WriteValueToByteList", bytes, format, value);
        }

        [Fact]
        public void GetSignalMask_RejectsUnpairedBracesAndAnArgumentThatIsNotABraceList()
        {
            // "{A,B" opens a brace it never closes: the result is empty, UltimaOperFuncOK is
            // cleared and FalloLlaves is set.
            Assert.Equal("", Call("HazGetSignalMask", "GetSignalMask(#./Item#,{A,B)"));
            Assert.False(Field<bool>("UltimaOperFuncOK"));
            Assert.True(Field<bool>("FalloLlaves"));

            // The comma inside the path's predicate must not split the arguments. The second
            // argument, A, is not in braces, and that is the error flagged.
            Assert.Equal("", Call("HazGetSignalMask", "GetSignalMask(#./Item[@id='1,2']#,A)"));
            Assert.True(Field<bool>("ErrorSintacticoParamFunc"));
        }

        [Fact]
        public void ConvertIntoValueMask_RejectsATableEntryThatIsNotAValueFlagPair()
        {
            // The entry {off,0,1} has three items, not a value and a flag, so the whole call fails
            // even though {on,1} is well formed.
            Assert.Equal("", Call("HazConvertIntoValueMask", "ConvertIntoValueMask(#./Sig#,#./Attrib#,{{on,1},{off,0,1}})"));
            Assert.True(Field<bool>("ErrorSintacticoParamFunc"));
            Assert.False(Field<bool>("UltimaOperFuncOK"));
        }

        [Fact]
        public void AttribPairs_AreReadFromBracesKeepingCommasInsideQuotesAndPaths()
        {
            // Only the first comma splits name from value, so {name,X,Y} gives the value "X,Y".
            // Commas inside quotes or #...# paths split nothing, and those delimiters stay in the
            // values.
            var pairs = ((IEnumerable<OnTrigger.AttribInfo>)Call("GetAttribPairList", "{desc,'Bay, 1'},{ref,#./Group[@id='a,b']#},{name,X,Y}")).ToList();

            Assert.Equal(new[] { "desc", "ref", "name" }, pairs.Select(p => p.Name));
            Assert.Equal(new[] { "'Bay, 1'", "#./Group[@id='a,b']#", "X,Y" }, pairs.Select(p => p.Value));
        }

        [Fact]
        public void Values_AreEncodedByTheirFormat()
        {
            var bytes = new List<byte>();
            Assert.True(Write(bytes, "uint16", "0x1234"));
            Assert.True(Write(bytes, "int16", "-2"));
            Assert.True(Write(bytes, "UINT32", "70000"));
            Assert.True(Write(bytes, "byte", "true"));
            Assert.True(Write(bytes, "float", "1.5"));
            Assert.True(Write(bytes, "text", @"A\nB"));
            Assert.True(Write(bytes, "ucharArray4", "XY"));
            Assert.True(Write(bytes, "uchar", "Z"));

            // Little-endian trace: 0x1234 gives 34 12; -2 as int16 gives FE FF; 70000 is
            // 0x00011170, so 70 11 01 00, and the upper-case UINT32 is accepted; true as byte
            // gives 01.
            var expected = new List<byte> { 0x34, 0x12, 0xFE, 0xFF, 0x70, 0x11, 0x01, 0x00, 0x01 };
            expected.AddRange(BitConverter.GetBytes(1.5f));
            // The verbatim backslash-n becomes a single 0x0A with no terminator after B.
            // ucharArray4 pads XY with zeros to four bytes, and uchar writes Z as one byte.
            expected.AddRange(new byte[] { 0x41, 0x0A, 0x42, 0x58, 0x59, 0x00, 0x00, 0x5A });
            Assert.Equal(expected, bytes);
        }

        [Fact]
        public void ValuesThatDoNotFitTheirFormat_AreRejectedAndNothingIsWritten()
        {
            var bytes = new List<byte>();
            // Each case fails differently: 256 exceeds 255, 40000 exceeds 32767, 12.5 is not
            // whole, abc is not a number and the format is unknown. The empty list shows a failed
            // write appends no partial bytes.
            Assert.False(Write(bytes, "byte", "256"));
            Assert.False(Write(bytes, "int16", "40000"));
            Assert.False(Write(bytes, "uint16", "12.5"));
            Assert.False(Write(bytes, "int32", "abc"));
            Assert.False(Write(bytes, "unknownFormat", "1"));
            Assert.Empty(bytes);
        }

        [Fact]
        public void MetaVars_AreReplacedWhenTheNameHasSpacesAroundIt()
        {
            var metaVars = new metaVar();
            metaVars.Set("bay", "Bay 1");

            Assert.Equal("Name: Bay 1", metaVars.ResolveMetaVars("Name: $metaVar( bay )"));
        }

        [Fact]
        public void ArrayFormats_WriteTheMemoryBlockOfTheLastArrayFunctionOnlyWhenItSucceeded()
        {
            // Each IntMemBlock entry is written as a little-endian uint16, so 0x8001 gives 01 80
            // and 0x0002 gives 02 00.
            typeof(LogicBuild).GetField("IntMemBlock", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(build, new uint[] { 0x8001, 0x0002 });
            var bytes = new List<byte>();

            // The FAIL write returns false and adds nothing, so the four bytes asserted below come
            // from the OK write alone.
            Assert.False(Write(bytes, "uint16:array", "array:FAIL"));
            Assert.True(Write(bytes, "uint16:array", "array:OK"));

            Assert.Equal(new byte[] { 0x01, 0x80, 0x02, 0x00 }, bytes);
        }

        [Fact]
        public void SetTablesRelation_RelatesTheTablesByTheNamedFields()
        {
            DataSet data = Field<DataSet>("importDataSet");
            data.Tables.Add("Bays").Columns.Add("Bay");
            data.Tables.Add("Signals").Columns.Add("Bay");

            Assert.Equal("BaySignals", Call("HazSetTablesRelation", "SetTablesRelation(BaySignals,Bays,Signals,{Bay},{Bay})"));
            Assert.Same(data.Tables["Signals"].Columns["Bay"], data.Relations["BaySignals"].ChildColumns.Single());
        }

        [Fact]
        public void SetTablesRelation_ReadsTheParentFieldsWhenASpaceComesBeforeTheBraces()
        {
            DataSet data = Field<DataSet>("importDataSet");
            data.Tables.Add("Bays").Columns.AddRange(new[] { new DataColumn("Station"), new DataColumn("Bay") });
            data.Tables.Add("Signals").Columns.AddRange(new[] { new DataColumn("Station"), new DataColumn("Bay") });

            // The space before {Station,Bay} must not stop it being read as the parent field list,
            // and the fields keep their order in the relation.
            Assert.Equal("BaySignals", Call("HazSetTablesRelation", "SetTablesRelation(BaySignals,Bays,Signals, {Station,Bay},{Station,Bay})"));
            Assert.Equal(new[] { "Station", "Bay" }, data.Relations["BaySignals"].ParentColumns.Select(c => c.ColumnName));
        }
    }
}
